/*
 * Loads the Dialogue scene from the story button and the Stage scene from the stage button; each
 * load replaces the current scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class DialogueSceneChanger : MonoBehaviour
{
    public Button storyButton;

    public Button stageButton;

    void Start()
    {
        storyButton.onClick.AddListener(ChangeDialogueScene);
        stageButton.onClick.AddListener(ChangeMapScene);
    }

    void ChangeDialogueScene()
    {
        SceneManager.LoadScene("Dialogue");
    }

    void ChangeMapScene()
    {
        SceneManager.LoadScene("Stage");
    }
}
