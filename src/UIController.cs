/*
 * Drives the settings panel. It sets the volume sliders from saved values, fills the resolution
 * and language dropdowns with the saved entries selected, and applies the saved resolution on
 * every Start. Slider and dropdown changes are forwarded to SettingManager, DataManager and
 * LobbySoundManager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using System.Collections;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class UIController : MonoBehaviour
{
    private SettingManager settingManager;
    public Slider _musicSlider;
    public Slider _sfxSlider;
    public TMP_Dropdown resolutionDropdown; // 📌 해상도 선택 Dropdown
    public TMP_Dropdown languageDropdown; // 📌 언어 선택 Dropdown
    
    void Awake()
    {
        settingManager = FindAnyObjectByType<SettingManager>();
        
        if (settingManager == null)
        {
            Debug.LogError("SettingManager를 찾을 수 없습니다!");
        }
    }

    void Start()
    {
        StartCoroutine(DelayedUIUpdate());
        // 🔹 Slider 값 초기화
        _musicSlider.value = DataManager.Instance.nowPlayer.musicSound;
        _sfxSlider.value = DataManager.Instance.nowPlayer.sfxSound;

        // 🔹 Dropdown 옵션 추가
        if (resolutionDropdown != null)
        {
            resolutionDropdown.ClearOptions();
            resolutionDropdown.AddOptions(new List<string>
            {
                "1366 x 768",
                "1920 x 1080"
            });

            // Saved type 1 maps to index 0 (1366 x 768) and type 2 to index 1 (1920 x 1080). Any
            // other value leaves the dropdown's default selection.
            switch(DataManager.Instance.GetTypeOfResolution())
            {
                case 1:
                    resolutionDropdown.value = 0;
                    break;
                case 2:
                    resolutionDropdown.value = 1;
                    break;
            
            }

            // Added after the value is set above, so restoring the saved choice does not call
            // DropdownValueChanged.
            resolutionDropdown.onValueChanged.AddListener(delegate { DropdownValueChanged(resolutionDropdown); });
            
            
            
        }

        // 저장된 해상도를 항상 적용
        switch(DataManager.Instance.GetTypeOfResolution())
        {
            // Runs even when no resolution dropdown is assigned. The false argument keeps the
            // window out of fullscreen.
            case 1:
                Screen.SetResolution(1366, 768, false);
                break;
            case 2:
                Screen.SetResolution(1920, 1080, false);
                break;
        }

        if (languageDropdown != null)
        {
            languageDropdown.ClearOptions();
            languageDropdown.AddOptions(new List<string>
            {
                "한국어",
                "English"
            });

            // The language dropdown only shows the saved language; no change listener is attached
            // here.
            switch(DataManager.Instance.GetLanguageNum())
            {
                case 0:
                    languageDropdown.value = 0;
                    break;
                case 1:
                    languageDropdown.value = 1;
                    break;
            }
        }
    }
    
    IEnumerator DelayedUIUpdate()
    {
        yield return new WaitForSeconds(0.1f);
    }
    public void DropdownValueChanged(TMP_Dropdown dropdown)
    {
        // Reverses the mapping in Start: index 0 stores type 1 and index 1 stores type 2.
        switch(dropdown.value)
        {
            case 0:
                Screen.SetResolution(1366, 768, false);
                DataManager.Instance.SetTypeOfResolution(1);
                break;
            case 1:
                Screen.SetResolution(1920, 1080, false);
                DataManager.Instance.SetTypeOfResolution(2);
                break;
        }
    }

    public void MusicVolume()
    {
        settingManager.MusicVolume(_musicSlider.value);
        
        // The lobby music manager may be absent. When it exists, it gets the same music volume.
        if (LobbySoundManager.Instance != null)
        {
            LobbySoundManager.Instance.MusicVolume(_musicSlider.value);
        }
    }

    public void SFXVolume()
    {
        settingManager.SFXVolume(_sfxSlider.value);
    }
}
