/*
 * Holds named music and sound-effect clips and plays them on two AudioSources. It keeps their
 * volumes in step with the values stored in DataManager.Instance.nowPlayer and saves on each
 * change. The PlayX methods are argument-free wrappers around PlaySFX and PlayMusic with fixed
 * names. QuitGame saves before quitting.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

/// <summary>
/// Name-to-clip pair. PlayMusic and PlaySFX search the arrays below for an exact name match.
/// </summary>
[System.Serializable]
public class Sound
{
    public string name;
    public AudioClip clip;
}

public class SettingManager : MonoBehaviour
{
    public GameObject settingScreen;

    public Sound[] musicSounds; // 배경음 리스트
    public Sound[] sfxSounds;   // 효과음 리스트
    public AudioSource musicSource; // 배경음 재생기
    public AudioSource sfxSource;   // 효과음 재생기

    private void Start()
    {
        // Restores the saved volumes when the scene starts.
        musicSource.volume = DataManager.Instance.nowPlayer.musicSound;
        sfxSource.volume = DataManager.Instance.nowPlayer.sfxSound;
    }

    public void PlayMusic(string name)
    {
        // Array.Find returns the first matching entry, so a duplicate name hides later entries. If
        // nothing matches, the method only logs and returns.
        Sound s = System.Array.Find(musicSounds, x => x.name == name);

        if (s == null)
        {
            Debug.Log("Sound not found");
            return;
        }

        // Replacing the clip and calling Play restarts playback from the beginning, even if the
        // same clip is already playing.
        musicSource.clip = s.clip; // 현재 재생 중인 클립을 s로 변경
        musicSource.Play(); // 재생
    }

    public void PlaySFX(string name)
    {
        Sound s = System.Array.Find(sfxSounds, x => x.name == name);

        if (s == null)
        {
            Debug.Log("Sound not found");
            return;
        }

        // PlayOneShot overlaps with clips already playing on sfxSource instead of cutting them
        // off.
        sfxSource.PlayOneShot(s.clip);
    }

    public void StopMusic()
    {
        musicSource.Stop();
    }

    public void MusicVolume(float volume)
    {
        musicSource.volume = volume;
        DataManager.Instance.nowPlayer.musicSound = volume;
        // Each call saves, so a slider wired to this method saves on every value change.
        DataManager.Instance.SaveData();
    }

    public void SFXVolume(float volume)
    {
        sfxSource.volume = volume;
        DataManager.Instance.nowPlayer.sfxSound = volume;
        DataManager.Instance.SaveData();
    }

    public void OpenSetting()
    {
        settingScreen.SetActive(true);
    }

    public void CloseSetting()
    {
        settingScreen.SetActive(false);
    }

    // BGM
    public void PlayGameBGM()
    {
        PlayMusic("GameBGM");
    }

    public void PlayCelBGM()
    {
        PlayMusic("CelBGM");
    }

    // SFX
    public void PlayStage()
    {
        PlaySFX("Stage");
    }

    public void PlaySphere()
    {
        PlaySFX("Sphere");
    }

    public void PlaySlider()
    {
        PlaySFX("Slider");
    }

    public void PlaySky()
    {
        PlaySFX("Sky");
    }

    public void PlayScope()
    {
        PlaySFX("Scope");
    }

    public void PlayRecord()
    {
        PlaySFX("Record");
    }

    public void PlayPerfect()
    {
        PlaySFX("Perfect");
    }

    public void PlayMark()
    {
        PlaySFX("Mark");
    }

    public void PlayClear()
    {
        PlaySFX("Clear");
    }

    public void PlayButton()
    {
        PlaySFX("Button");
    }

    public void PlayTeleport()
    {
        PlaySFX("Teleport");
    }

    public void PlayWarning1()
    {
        PlaySFX("Warning1");
    }

    public void PlayWarning2()
    {
        PlaySFX("Warning2");
    }

    public void PlayCorrect()
    {
        PlaySFX("Correct");
    }

    public void PlayIncorrect()
    {
        PlaySFX("Incorrect");
    }
    public void PlayResonance()
    {
        PlaySFX("Resonance");
    }
    public void PlayConnect()
    {
        PlaySFX("Connect");
    }
    public void PlayConnect_Fail()
    {
        PlaySFX("Connect_Fail");
    }
    IEnumerator ExecuteAfterDelay()
    {
        // Waits 0.8 seconds of scaled time before playing "Sky". SkySound runs this as a coroutine
        // on this component.
        yield return new WaitForSeconds(0.8f);
        PlaySky();
    }

    public void SkySound()
    {
        StartCoroutine(ExecuteAfterDelay());
    }
    

    public void QuitGame()
    {
        // Saving first writes the current settings and progress before the application exits.
        DataManager.Instance.SaveData();
        Application.Quit();
    }

    public void InitializeAllData()
    {
        DataManager.Instance.Initialize();
    }
}
