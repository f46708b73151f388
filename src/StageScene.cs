/*
 * On start, wires the stage and retry buttons and unlocks the beginner-struggle achievement every
 * time this object starts.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
public class StageScene: MonoBehaviour
{
    public Button stageButton;
    public Button retryButton;
    void Start()
    {
        stageButton.onClick.AddListener(ChangeMapScene);
        retryButton.onClick.AddListener(ChangeGameScene);
        SteamAchievementHelper.UnlockAchievement("ACH_API_BEGINNER_STRUGGLE");
    }
    void ChangeMapScene()
    {
        SceneManager.LoadScene("Stage");
    }
    void ChangeGameScene()
    {
        // Retry reloads MainGame without setting a stage, so the stored current stage is kept.
        SceneManager.LoadScene("MainGame");
    }
}
