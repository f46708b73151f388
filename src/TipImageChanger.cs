/*
 * Swaps a list of UI images to the sprite set for the language stored in DataManager, and wires a
 * two-option language dropdown to change it. Start shows the current language's images and selects
 * the matching option. Each dropdown change passes the new index to ChangeLanguage and then
 * redraws from DataManager, so the images follow only if that call updates the stored language.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class TipImageChanger : MonoBehaviour
{
    public ChangeLanguage changeLanguage;
    public TMP_Dropdown languageDropdown;
    [SerializeField]
    private List<Image> targetImages; // 변경할 이미지

    [System.Serializable]
    public class LanguageImageSet
    {
        [Tooltip("언어 이름 (예: 한국어, English...)")]
        public string languageName;
        [Tooltip("해당 언어에서 보여줄 이미지들 (순서대로 3개)")]
        public List<Sprite> sprites;
    }

    /// <summary>
    /// The list index is the language number, and each entry's sprites pair with targetImages by
    /// position.
    /// </summary>
    [Header("Sacred Scrolls (Index: 0=KR, 1=EN ...)")]
    [SerializeField]
    private List<LanguageImageSet> languageDataSheets;

    void Start()
    {
        // DataManager에 기록된 현재 마술의 언어를 화면에 현현
        RefreshManifestation();

        if (languageDropdown != null)
        {
            languageDropdown.ClearOptions();
            languageDropdown.AddOptions(new List<string> { "한국어", "English" });

            // Only 0 and 1 are mapped; any other number leaves the dropdown's default selection.
            if (DataManager.Instance.GetLanguageNum() == 0) languageDropdown.value = 0;
            else if (DataManager.Instance.GetLanguageNum() == 1) languageDropdown.value = 1;
            // The listener is added after the value is set, so the initial selection does not call
            // DropdownEvent.
            languageDropdown.onValueChanged.AddListener((value) => DropdownEvent());
        }
    }
    public void DropdownEvent()
    {
        changeLanguage.OnDropdownEvent(languageDropdown.value);
        RefreshManifestation();
    }

    public void RefreshManifestation()
    {
        if (DataManager.Instance == null)
        {
            Debug.LogError("데이터 매니저를 찾을 수 없습니다.");
            return;
        }

        int currentLangNum = DataManager.Instance.GetLanguageNum();

        // An unknown language number leaves the images unchanged.
        if (currentLangNum < 0 || currentLangNum >= languageDataSheets.Count)
        {
            Debug.LogWarning($"[Arcanum] {currentLangNum}번 언어에 해당하는 언어가 정의되지 않았습니다.");
            return;
        }

        var targetLanguageData = languageDataSheets[currentLangNum];

        for (int i = 0; i < targetImages.Count; i++)
        {
            // Extra images with no matching sprite keep their current sprite.
            if (i < targetLanguageData.sprites.Count)
            {
                targetImages[i].sprite = targetLanguageData.sprites[i];
            }
            else
            {
                Debug.LogWarning($"[Arcanum] {i}번째 이미지 슬롯에 현현할 스프라이트가 부족합니다.");
            }
        }
    }
}
