using UnityEngine;

/// <summary>
/// The main canvas, shown once the link animation has ended.
/// </summary>
public class MainCanvasUI : MonoBehaviour
{
    public CanvasGroup canvasGroup;

    public void StartSequence()
    {
        canvasGroup.alpha = 1f;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
    }
}
