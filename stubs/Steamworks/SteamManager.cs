// Stand-in for the Steam client's SteamManager helper: created on first use and kept across scenes;
// it runs the stand-in client's callbacks every frame.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    static SteamManager instance;

    public static bool Initialized
    {
        get
        {
            if (!SteamClient.Running) return false;
            if (instance == null)
            {
                var go = new GameObject("SteamManager");
                instance = go.AddComponent<SteamManager>();
                DontDestroyOnLoad(go);
            }
            return true;
        }
    }

    void Update() => SteamClient.RunCallbacks();
}
