using UnityEngine;

/// <summary>
/// The tip images canvas; map keys are ignored while it is shown.
/// </summary>
public class TipCanvasToggle : MonoBehaviour
{
    public Canvas imageCanvas;

    private void Start()
    {
        imageCanvas.enabled = false;
    }

    public void ShowTips()
    {
        imageCanvas.enabled = true;
    }

    public void HideTips()
    {
        imageCanvas.enabled = false;
    }
}
