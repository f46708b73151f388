using UnityEngine;

/// <summary>
/// The main canvas, shown once the link animation has ended.
/// </summary>
public class MainCanvasUI : MonoBehaviour
{
    public CanvasGroup canvasGroup;

    public void StartSequence()
    {
        if (canvasGroup == null) canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 1f;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
    }
}
