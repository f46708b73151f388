/*
 * Greys out the option button once it is clicked, and makes it clickable again when the back
 * button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonDisable : MonoBehaviour
{
    public Button optionButton;
    public Button backButton;

    void Start()
    {
        optionButton.onClick.AddListener(Disable);
        backButton.onClick.AddListener(Enable);
    }

    void Disable()
    {
        optionButton.interactable = false; // 버튼 클릭 방지
    }

    void Enable()
    {
        optionButton.interactable = true;
    }
}
