/*
 * Hides or shows the in-play dialogue UI and keeps the next-dialogue button visible only while
 * that UI is shown. The button is also hidden while the script log is open.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIOffScript : MonoBehaviour
{
    public Button UIOffButton;
    public Button scriptLogButton;
    public Button scriptBackButton;
    public Button nextButton;

    public GameObject UI;

 
    void Start()
    {
        UIOffButton.onClick.AddListener(UIOnOff);
        scriptLogButton.onClick.AddListener(NextButtonOff);
        scriptBackButton.onClick.AddListener(BackButton);
    }

    public void UIOnOff()
    {
        // Both are toggled together, so the next button is never clickable while the dialogue UI
        // is hidden.
        if (UI.activeSelf == true)
        {
            UI.SetActive(false);
            nextButton.gameObject.SetActive(false);
        }
        else if (UI.activeSelf == false)
        {
            UI.SetActive(true);
            nextButton.gameObject.SetActive(true);
        }
    }

    public void NextButtonOff()
    {
        nextButton.gameObject.SetActive(false);
    }

    public void BackButton()
    {
        // Closing the log makes the next button match the UI's current visibility again.
        if (UI.activeSelf == true)
        {
            nextButton.gameObject.SetActive(true);
        }
        else if (UI.activeSelf == false)
        {
            nextButton.gameObject.SetActive(false);
        }
    }

    public void NextButton()
    {
        if (UI.activeSelf == true)
        {
            nextButton.gameObject.SetActive(true);
        }
        else
        {
            nextButton.gameObject.SetActive(false);
        }
    }
}
