/*
 * Finds the scene's SettingManager in Awake so that Start can begin the game background music.
 */
using UnityEngine;

public class KeySoundManager : MonoBehaviour
{
    private SettingManager settingManager;

    private void Awake()
    {
        settingManager = FindAnyObjectByType<SettingManager>();
    }

    public void Start()
    {
        settingManager.PlayGameBGM();
    }
}
