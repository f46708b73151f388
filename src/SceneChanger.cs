using UnityEngine;
using UnityEngine.SceneManagement;
/// <summary>
/// Exposes a lobby load and a stage load for use from the inspector, for example by a button event.
/// </summary>
public class SceneChanger : MonoBehaviour
{
    public void LoadLobbyScene()
    {
        SceneManager.LoadScene("LobbyScene");
    }

    public void LoadStage(int stage)
    {
        DataManager.Instance.SetCurrentStage(stage);
        SceneManager.LoadScene("MainGame");
    }
}
