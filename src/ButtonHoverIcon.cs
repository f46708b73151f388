/*
 * Shows a hover icon while the pointer is over this UI element, but only while an assigned option
 * panel is inactive. The icon is hidden at start, on pointer exit and when the component is
 * disabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonHoverIcon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Tooltip("호버 시 표시할 이미지 오브젝트")]
    public GameObject hoverIcon;

    public GameObject optionPanel;

    void Start()
    {
        if (hoverIcon != null)
        {
            hoverIcon.SetActive(false);
        }
    }

    void OnDisable()
    {
        if (hoverIcon != null)
        {
            hoverIcon.SetActive(false);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // 마우스가 버튼에 올라오면 이미지 표시
        if (optionPanel != null && !optionPanel.activeSelf && hoverIcon != null)
        {
            hoverIcon.SetActive(true);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // 마우스가 버튼에서 벗어나면 이미지 숨김
        if (hoverIcon != null)
        {
            hoverIcon.SetActive(false);
        }
    }
}
