/*
 * Keeps one music source across scene loads and starts it at the saved music volume, which needs
 * DataManager awake first; MusicVolume changes only the source, not the saved setting.
 */
using UnityEngine;

/// <summary>
/// Title music, created once by SceneInitializer and kept across scenes.
/// </summary>
public class LobbySoundManager : MonoBehaviour
{
    public static LobbySoundManager Instance { get; private set; }

    public AudioSource musicSource;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);

        musicSource.volume = DataManager.Instance.nowPlayer.musicSound;
        musicSource.Play();
    }

    public void MusicVolume(float volume)
    {
        musicSource.volume = volume;
    }
}
