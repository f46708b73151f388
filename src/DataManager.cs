using System.IO;
using UnityEngine;

/// <summary>
/// Saved progress and settings, kept across scenes. nowPlayer is loaded at start and written on
/// every change; while isMulti is on, the progress getters read the merged multiplayer copy.
/// </summary>
public class DataManager : MonoBehaviour
{
    public static DataManager Instance { get; private set; }

    private const int LAST_STAGE = 21;
    private const int FIRST_LIGHT_STAGE = 12;
    private const string SAVE_FILE = "save.json";

    public PlayerData nowPlayer = new PlayerData();

    // 정답 시 Map이 넣는 발견 비율
    public float sunUseRatio;
    public float moonUseRatio;

    // 멀티플레이 병합 데이터
    public bool isMulti;
    public int multiMaxStage;
    private bool[] multiStageClear = new bool[22];
    private bool[] multiThirdStageLight = new bool[10];

    public bool isFirstTutoClear;
    public bool isSecondTutoClear;

    private string SavePath => Path.Combine(Application.persistentDataPath, SAVE_FILE);

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        LoadData();
    }

    private void LoadData()
    {
        if (File.Exists(SavePath))
        {
            nowPlayer = JsonUtility.FromJson<PlayerData>(File.ReadAllText(SavePath));
        }
        else
        {
            nowPlayer.musicSound = 1f;
            nowPlayer.sfxSound = 1f;
            Initialize();
        }
    }

    public void SaveData()
    {
        File.WriteAllText(SavePath, JsonUtility.ToJson(nowPlayer));
    }

    /// <summary>
    /// Starts a new game: prologue pending, pilot 1, first stage. Sound, resolution and language
    /// settings are kept.
    /// </summary>
    public void Initialize()
    {
        PlayerData old = nowPlayer;
        nowPlayer = new PlayerData
        {
            maxStage = 1,
            currentStage = 1,
            pilot = 1,
            isPrologue = true,
            isKeyAni = true,
            musicSound = old.musicSound,
            sfxSound = old.sfxSound,
            typeOfResolution = old.typeOfResolution,
            languageNum = old.languageNum
        };
        isMulti = false;
        SaveData();
    }

    public int GetCurrentStage()
    {
        return nowPlayer.currentStage;
    }

    public void SetCurrentStage(int stage)
    {
        nowPlayer.currentStage = stage;
        SaveData();
    }

    public int GetMaxStage()
    {
        return isMulti ? multiMaxStage : nowPlayer.maxStage;
    }

    public bool GetIsStageClear(int stage)
    {
        return isMulti ? multiStageClear[stage] : nowPlayer.isStageClear[stage];
    }

    /// <summary>
    /// The first clear of the newest stage opens the next one and flags its path line to be drawn.
    /// </summary>
    public void ClearStage(int stage)
    {
        nowPlayer.isStageClear[stage] = true;
        if (stage == nowPlayer.maxStage && stage < LAST_STAGE)
        {
            nowPlayer.maxStage++;
            nowPlayer.isDrawLine = true;
        }
        if (isMulti)
        {
            multiStageClear[stage] = true;
            if (stage == multiMaxStage && stage < LAST_STAGE) multiMaxStage++;
        }
        SaveData();
    }

    public bool IsHiddenStage()
    {
        return nowPlayer.currentStage == 0;
    }

    public float GetSunUseRatio()
    {
        return sunUseRatio;
    }

    public float GetMoonUseRatio()
    {
        return moonUseRatio;
    }

    /// <summary>
    /// Brightness of a third-chapter stage (12 to 21); in multiplayer a light either player has lit
    /// counts as lit.
    /// </summary>
    public float GetThirdStageLight(int stage)
    {
        float light = nowPlayer.thirdStageLight[stage - FIRST_LIGHT_STAGE];
        if (isMulti && multiThirdStageLight[stage - FIRST_LIGHT_STAGE] && light <= 0f) return 1f;
        return light;
    }

    public void SetThirdStageLight(int stage, float light)
    {
        nowPlayer.thirdStageLight[stage - FIRST_LIGHT_STAGE] = light;
        SaveData();
    }

    /// <summary>
    /// The real end opens once the last stage is cleared and every third-chapter light is lit.
    /// </summary>
    public void CheckRealEnd()
    {
        if (!GetIsStageClear(LAST_STAGE)) return;
        for (int stage = FIRST_LIGHT_STAGE; stage <= LAST_STAGE; stage++)
        {
            if (GetThirdStageLight(stage) <= 0f) return;
        }
        nowPlayer.isRealEnd = true;
        SaveData();
    }

    public void CopyStageArray(bool[] stageClear, bool[] thirdStageLight)
    {
        multiStageClear = (bool[])stageClear.Clone();
        multiThirdStageLight = (bool[])thirdStageLight.Clone();
    }

    public bool GetIsDrawLine()
    {
        return nowPlayer.isDrawLine;
    }

    public void ClearIsDrawLine()
    {
        nowPlayer.isDrawLine = false;
        SaveData();
    }

    public void SetPrologue()
    {
        nowPlayer.isPrologue = true;
        SaveData();
    }

    public void ClearPrologue()
    {
        nowPlayer.isPrologue = false;
        SaveData();
    }

    public void SetFirstTutoClear()
    {
        isFirstTutoClear = true;
    }

    public void SetSecondTutoClear()
    {
        isSecondTutoClear = true;
    }

    public int GetTypeOfResolution()
    {
        return nowPlayer.typeOfResolution;
    }

    public void SetTypeOfResolution(int type)
    {
        nowPlayer.typeOfResolution = type;
        SaveData();
    }

    public int GetLanguageNum()
    {
        return nowPlayer.languageNum;
    }

    public void SetLanguageNum(int languageNum)
    {
        nowPlayer.languageNum = languageNum;
        SaveData();
    }
}
