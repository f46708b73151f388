/*
 * Plays the "Correct" sound effect on start, through the SettingManager that Awake looks up in the
 * scene.
 */
using TMPro;
using UnityEngine;

public class PlayCorrectSound : MonoBehaviour
{
    private SettingManager settingManager;

    private void Awake()
    {
        
        // 씬에서 SettingManager 찾기
        settingManager = FindAnyObjectByType<SettingManager>();

        if (settingManager == null)
        {
            Debug.LogError("SettingManager를 찾을 수 없습니다!");
            
        }
    }

    private void Start()
    {
        settingManager.PlaySFX("Correct");
    }
}
