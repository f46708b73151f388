/*
 * Plays a scripted dialogue scene. Awake loads background sprites and a name-keyed cutscene cache
 * from Resources. Start picks the script file from the saved language number, parses it with
 * DialogueParser and passes the result to StartDialogue, which keeps only the lines for the
 * prologue or the current stage. Each ShowNextDialogue call then shows one line, switches
 * background, cutscene, character and music, and records the name and text for the log panel. Past
 * the last line, or on skip, the scene changes to "Credit" when the current stage is 0 and to
 * "Stage" otherwise.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Localization.Settings;


public class PrologueDialogue : MonoBehaviour
{
    private readonly string folderPath = "Background";
    private readonly string cutScenefolderPath = "CutScene";
    public CharacterManager characterManager;    // 캐릭터 관리 스크립트
    private SettingManager settingManager;
    public TextMeshProUGUI dialogueText;  // 대사 텍스트 UI
    public TextMeshProUGUI charactorText;    // 캐릭터 이름 텍스트 UI

    private DialogueParser dialogueParser;    // Dialogue 파일 (EP2Act1 Dialogue = "Script_KR";) / EP : 에피소드, Act : 스테이지

    private List<Dialogue> filteredDialogues;  // 에피소드, 스테이지별로 분류 대사리스트
    private int dialogueIndex; // 대사리스트 index

    public Button nextDialogueButton;   // 대사 넘기기 버튼

    public GameObject scrollViewPanel; // 스크롤뷰 길이가 유동적으로 변하면서 텍스트가 쌓일 스크롤뷰의 콘텐츠

    public Transform contentContainer; // 스크롤뷰의 콘텐츠
    public GameObject dialogueItemPrefab;  // 대사 표시하는 UI(대사UI, 캐릭터UI)

    public GameObject UIDIalogue; // 가시성이 on off될 플레이이 중일때 보여질 UI
    public TextMeshProUGUI UIDialogueText; // 가시성이 on off될 플레이이 중일때 보여질 UI의 대사
    public TextMeshProUGUI UICharactorText; // 가시성이 on off될 플레이이 중일때 보여질 UI의 캐릭터 이름

    public Image panelImage; // 컷씬 사진을 보여줄 이미지판
    public Image backgroundPanel; // 배경이미지
    Dictionary<string, Sprite> cache; // 컷씬 이미지 저장을 해놓고 불러올 수 있는 딕셔너리

    private Sprite[] backgrounds; // 배경 사진을 불러올 스프라이트 컬렉션

    /// <summary>
    /// Name and text of every line shown so far. They are appended together, so index i in both
    /// lists refers to the same line.
    /// </summary>
    public List<string> characterList;
    public List<string> storyList;

    /// <summary>
    /// Track currently playing, or 0 while music is stopped. ShowNextDialogue uses it to avoid
    /// restarting the same track.
    /// </summary>
    public int lastMusicNumber;
    public Button skipButton;


    private void Awake()
    {
        dialogueParser = GetComponent<DialogueParser>();
        backgrounds = Resources.LoadAll<Sprite>(folderPath);
        LoadAllCutSceneSprites();
        
        if (backgrounds == null || backgrounds.Length == 0)
        {
            Debug.LogWarning($"[{folderPath}] 경로에 스프라이트가 없습니다.");
        }
        
        settingManager = FindAnyObjectByType<SettingManager>();
        
        if (settingManager == null)
        {
            Debug.LogError("SettingManager를 찾을 수 없습니다!");
        }
    }

    private void Start()
    {
        if (scrollViewPanel != null)
        {
            scrollViewPanel.SetActive(false);
        }
        
        string dialogueFileName = "Script_KR"; // 기본값

        // 0 selects the Korean script and 1 the English one. Any other value keeps the Korean
        // default.
        switch (DataManager.Instance.nowPlayer.languageNum)
        {
            case 0:
                dialogueFileName = "Script_KR";
                break;
            case 1:
                dialogueFileName = "Script_EN";
                break;
        }

        Dialogue[] dialogues = dialogueParser.Parse(dialogueFileName);

        StartDialogue(dialogues);

        nextDialogueButton.onClick.AddListener(ShowNextDialogue);
        skipButton.onClick.AddListener(LoadScene);
    }

    // 대사 필터링 하기 (에피소드, 스테이지 별로)
    public void StartDialogue(Dialogue[] dialogues)
    {
        filteredDialogues = new List<Dialogue>();

        foreach (var d in dialogues)
        {
            
            // With the prologue flag set, only lines with stage 100 are kept; otherwise only lines
            // matching GetCurrentStage. For each kept line in the stage case, an achievement
            // unlock is requested when nowPlayer.currentStage is 21 or 0.
            if(DataManager.Instance.nowPlayer.isPrologue)
            {
                if (d.stage == 100)
                {
                    filteredDialogues.Add(d);
                }
            }
            else
            {
                if(d.stage == DataManager.Instance.GetCurrentStage())
                {
                    
                    if (DataManager.Instance.nowPlayer.currentStage == 21)
                    {
                        SteamAchievementHelper.UnlockAchievement("ACH_API_NORMAL_ENDING");
                        
                    }
                    else if(DataManager.Instance.nowPlayer.currentStage == 0)
                    {
                        SteamAchievementHelper.UnlockAchievement("ACH_API_HIDDEN_ENDING");
                    }
                
                    
                    filteredDialogues.Add(d);
                   
                }
            }
        }
        // Called after the loop, so the isPrologue check above still sees the flag's earlier
        // value.
        DataManager.Instance.ClearPrologue();
        
        // With no lines, dialogueIndex stays 0, so the first press of the next button ends the
        // scene.
        if (filteredDialogues.Count > 0)
        {
            dialogueIndex = 0;
            ShowNextDialogue();
        }
        else
        {
            Debug.Log("해당 episode와 act에 대한 대사가 없음");
        }
    }

    // 다음 대사 표시
    public void ShowNextDialogue()
    {
        // dialogueIndex points to the next line to show. Once it reaches the count, the scene ends
        // using the same rule as LoadScene.
        if (dialogueIndex >= filteredDialogues.Count)
        {
            if (DataManager.Instance.GetCurrentStage() == 0)
            {
                SceneManager.LoadScene("Credit");
            }
            else
            {
                SceneManager.LoadScene("Stage");
            }
            return;
        }
        
        // backgroundNumber 0 to 5 selects that entry of backgrounds. Any other value leaves the
        // current background in place.
        Dialogue d = filteredDialogues[dialogueIndex];

        // 배경 화면
        switch (d.backgroundNumber)
        {
            case 0:
                // 대사 넘길때 배경화면
                backgroundPanel.sprite = backgrounds[0];
                break;
            case 1:
                // 대사 넘길때 배경화면
                backgroundPanel.sprite = backgrounds[1];
                break;
            case 2:
                // 대사 넘길때 배경화면
                backgroundPanel.sprite = backgrounds[2];
                break;
            case 3:
                // 대사 넘길때 배경화면
                backgroundPanel.sprite = backgrounds[3];
                break;
            case 4:
                // 대사 넘길때 배경화면
                backgroundPanel.sprite = backgrounds[4];
                break;
            case 5:
                // 대사 넘길때 배경화면
                backgroundPanel.sprite = backgrounds[5];
                break;
        }

        // If a cutscene name has no loaded sprite, TryGetValue yields null and panelImage gets a
        // null sprite.
        if (d.cutScene[0] != null)
        {
            panelImage.gameObject.SetActive(true);

            cache.TryGetValue(d.cutScene[0], out Sprite sprite);
            panelImage.sprite = sprite;
        }

        // 첫번째 나레이션인 공백 반환 또는 개행 계산을 위한 첫번째 나레이션
        if(d.backgroundNumber == 0)
        {
            // Background 0 writes to the full-screen text fields and hides the in-play box. Every
            // other background uses the in-play box, hides the cutscene image and shows the
            // character given by d.number.
            UIDIalogue.SetActive(false);
            // The narrator name in either language is shown as an empty name label.
            if (d.name == "나레이션" || d.name == "Narration")
            {
                charactorText.text = "";
            }
            else
            {
                charactorText.text = d.name;
            }
            
            dialogueText.text = d.contexts;
            
            characterList.Add(d.name);
            storyList.Add(d.contexts);
            dialogueIndex++;
        }
        else
        {
            panelImage.gameObject.SetActive(false);
            UIDIalogue.SetActive(true);
            if (d.name == "나레이션" || d.name == "Narration")
            {
                UICharactorText.text = "";
            }
            else
            {
                UICharactorText.text = d.name;
            }
            UIDialogueText.text = d.contexts;
            
            characterList.Add(d.name);
            storyList.Add(d.contexts);
            
            characterManager.ShowCharacter(d.number);
            dialogueIndex++;
        }

        //  1~6번 경우만 음악 시작, 그 외에는 음악 정지
        if (d.musicNumber >= 1 && d.musicNumber <= 6)
        {
            // Only musicNumber 1 to 6 plays music, with the number used as the track name; for
            // example, 3 plays "3". Any other value stops music and resets lastMusicNumber.
            // Example: the sequence 2, 2, 0, 2 starts the track, keeps it running, stops it, then
            // starts it again.
            if (d.musicNumber != lastMusicNumber)
            {
                settingManager.PlayMusic(d.musicNumber.ToString());
                lastMusicNumber = d.musicNumber;
            }
        }
        else
        {
            settingManager.StopMusic();
            lastMusicNumber = 0;
        }
    }

    public void ShowAllDialogue()
    {
        // 기존 텍스트 제거
        foreach (Transform child in contentContainer)
        {
            Destroy(child.gameObject);
        }
        
        // Uses the shorter list's length, so indexing stays in range for both lists.
        int count = Mathf.Min(characterList.Count, storyList.Count);

        // 대사와 이름을 각 슬롯에 채워 넣기
        for (int i = 0; i < count; i++)
        {
            // Each slot needs children named "Name Text" and "Dialogue Text". A slot lacking
            // either one is left blank.
            GameObject newSlot = Instantiate(dialogueItemPrefab, contentContainer);

            TextMeshProUGUI nameText = newSlot.transform.Find("Name Text")?.GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI dialogueText = newSlot.transform.Find("Dialogue Text")?.GetComponent<TextMeshProUGUI>();

            if (nameText != null && dialogueText != null)
            {
                nameText.text = characterList[i];
                dialogueText.text = storyList[i];
            }
        }
    }


    // 메뉴바에 있는 스크립트 로그 버튼
    public void OnShowDialoguesButton()
    {
        scrollViewPanel.SetActive(true);
        ShowAllDialogue();
        // 0 is the bottom of the scroll range, so the log opens on the most recent lines.
        scrollViewPanel.GetComponent<ScrollRect>().verticalNormalizedPosition = 0;
    }

    // 나가기 버튼
    public void OnCloseButton()
    {
        scrollViewPanel.SetActive(false);
    }

    private void LoadAllCutSceneSprites()
    {
        cache = new Dictionary<string, Sprite>();

        // 폴더 내 모든 Sprite 리소스 로드
        Sprite[] allSprites = Resources.LoadAll<Sprite>(cutScenefolderPath);

        // Only the first sprite with a given name is kept, and later ones are only logged.
        // Cutscene names must therefore be unique within the folder.
        foreach (Sprite sprite in allSprites)
        {
            // 파일 이름을 키로 사용
            if (!cache.ContainsKey(sprite.name))
            {
                cache.Add(sprite.name, sprite);
            }
            else
            {
                Debug.LogWarning($"[CutSceneController] 중복된 스프라이트 이름 발견: {sprite.name}");
            }
        }
    }

    private void LoadScene()
    {
        if (DataManager.Instance.GetCurrentStage() == 0)
        {

            SceneManager.LoadScene("Credit");
            return;
        }

        SceneManager.LoadScene("Stage");
        return;
    }
}
