using UnityEngine;

/// <summary>
/// C switches every listed canvas on or off and opens or closes the celestial overlay; the canvas
/// at initiallyDisabledIndex is the overlay's and starts off.
/// </summary>
public class CelestialCanvasToggle : MonoBehaviour
{
    public Canvas[] canvases;
    public int initiallyDisabledIndex;

    private void Start()
    {
        for (int i = 0; i < canvases.Length; i++)
        {
            canvases[i].enabled = i != initiallyDisabledIndex;
        }
    }

    private void Update()
    {
        if (!Input.GetKeyDown(KeyCode.C)) return;
        // A teleport blocks the overlay, so the canvases stay as they are.
        if (Player.Instance != null && Player.Instance.isTeleporting) return;

        foreach (Canvas canvas in canvases)
        {
            canvas.enabled = !canvas.enabled;
        }
        Celestial.instance.ToggleCelestial();
    }
}
