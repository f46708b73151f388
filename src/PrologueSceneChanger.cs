/*
 * Wires three buttons to scene loads. Each handler first records progress in DataManager and then
 * loads its scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
public class PrologueSceneChanger : MonoBehaviour
{
    public Button firstTutorialButton;
    public Button prologueButton;
    public Button secondTutorialButton;
    void Start()
    {
        firstTutorialButton.onClick.AddListener(ChangeFirstTutorial);
        prologueButton.onClick.AddListener(ChangePrologue);
        secondTutorialButton.onClick.AddListener(ChangeSecondTutorial);
    }
    void ChangeSecondTutorial()
    {
        DataManager.Instance.SetSecondTutoClear();
        // The current stage is set to 6 before loading. In MapUIFader, a currentStage of 6 to 11
        // opens the second map panel.
        DataManager.Instance.SetCurrentStage(6);
        SceneManager.LoadScene("TutorialKey");
    }
    void ChangePrologue()
    {
        DataManager.Instance.SetPrologue();
        SceneManager.LoadScene("Dialogue");
    }
    void ChangeFirstTutorial()
    {
        DataManager.Instance.SetFirstTutoClear();
        SceneManager.LoadScene("TutorialComponents");
    }
}
