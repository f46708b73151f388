using UnityEngine;
using UnityEngine.SceneManagement;
/// <summary>
/// Exposes a lobby load for use from the inspector, for example by a button event.
/// </summary>
public class SceneChanger : MonoBehaviour
{
    public void LoadLobbyScene()
    {
        SceneManager.LoadScene("LobbyScene");
    }
}
