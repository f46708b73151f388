using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Steamworks;

/// <summary>
/// Steam 도전과제 데이터를 담는 클래스
/// </summary>
[System.Serializable]
public class AchievementData
{
    /// <summary>
    /// The Steam API name of the achievement. It is also used as the display name when Steam has
    /// none.
    /// </summary>
    public string id;
    public string displayName;
    public string description;
    public bool isUnlocked;
    /// <summary>
    /// Unix time in seconds. It stays 0 while the achievement is locked.
    /// </summary>
    public uint unlockTime;
    
    public AchievementData(string id, string displayName, string description)
    {
        this.id = id;
        this.displayName = displayName;
        this.description = description;
        this.isUnlocked = false;
        this.unlockTime = 0;
    }
}

/// <summary>
/// Steam 도전과제 시스템 도우미 클래스
/// 여러 씬에서 독립적으로 동작합니다.
/// </summary>
public static class SteamAchievementHelper
{
    /// <summary>
    /// 도전과제 달성하기
    /// </summary>
    /// <param name="achievementId">Steamworks에서 설정한 도전과제 ID</param>
    /// <returns>성공 여부</returns>
    public static bool UnlockAchievement(string achievementId)
    {
        // Instance creates the manager on first use. Calls made before stats arrive return false,
        // empty or zero results.
        return SteamAchievementManager.Instance.UnlockAchievement(achievementId);
    }

    /// <summary>
    /// 도전과제 달성 여부 확인
    /// </summary>
    /// <param name="achievementId">Steamworks에서 설정한 도전과제 ID</param>
    /// <returns>달성 여부</returns>
    public static bool IsUnlocked(string achievementId)
    {
        return SteamAchievementManager.Instance.IsAchievementUnlocked(achievementId);
    }

    /// <summary>
    /// 모든 도전과제 목록 가져오기
    /// </summary>
    /// <returns>도전과제 데이터 리스트</returns>
    public static List<AchievementData> GetAllAchievements()
    {
        return SteamAchievementManager.Instance.GetAllAchievements();
    }

    /// <summary>
    /// 현재 달성한 도전과제 개수와 전체 개수 가져오기
    /// </summary>
    /// <returns>(달성한 개수, 전체 개수)</returns>
    public static (int unlocked, int total) GetProgress()
    {
        // Two separate passes over Steam data. Both counts are 0 until stats have been received.
        return (
            SteamAchievementManager.Instance.GetUnlockedCount(),
            SteamAchievementManager.Instance.GetTotalCount()
        );
    }
}

/// <summary>
/// Steam 도전과제 매니저 (싱글톤 오브젝트)
/// 
/// [사용 방법]
/// 1. 도전과제 달성: SteamAchievementHelper.UnlockAchievement("Boss");
/// 2. 달성 확인: SteamAchievementHelper.IsUnlocked("Boss");
/// 3. 씬 전환 시에도 유지됩니다.
/// </summary>
public class SteamAchievementManager : MonoBehaviour
{
    private static SteamAchievementManager _instance;
    /// <summary>
    /// Set only by a successful stats callback for this app. Every query that needs stats checks
    /// it.
    /// </summary>
    private bool _isInitialized;
    // Member Variables: Progress/User Achievement/Stat Tracking
    private HashSet<string> _unlockedAchievements = new HashSet<string>();
    // Member Variables: Steam Callbacks
    private Steamworks.Callback<UserStatsReceived_t> _userStatsReceivedCallback;

    /// <summary>
    /// 싱글톤 인스턴스 (자동 생성)
    /// </summary>
    public static SteamAchievementManager Instance
    {
        get
        {
            // Unity's == treats a destroyed object as null, so a destroyed manager is replaced by
            // a new one.
            if (_instance == null)
            {
                GameObject managerObj = new GameObject("SteamAchievementManager");
                _instance = managerObj.AddComponent<SteamAchievementManager>();
                DontDestroyOnLoad(managerObj);
            }
            return _instance;
        }
    }

    /// <summary>
    /// Steam 초기화 완료 여부
    /// </summary>
    public bool IsReady => _isInitialized && SteamManager.Initialized;

    #region Managing Steam Achievements

    /// <summary>
    /// Runs on entering Play Mode before any scene loads. It clears a static left from the previous
    /// session when domain reload is disabled.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void InitOnPlayMode()
    {
        _instance = null;
    }

    private void Awake()
    {
        // 이미 다른 인스턴스가 존재하면 이 중복 인스턴스는 즉시 파괴한다.
        if (_instance != null && _instance != this)
        {
            // '진짜' 매니저(_instance)는 이미 살아있습니다. (DDOL로 인해 유지됨)
            Debug.LogWarning("[SteamAchievementManager] ⚠️ 중복 인스턴스 감지 → Destroy. (이미 DDOL에 존재)");
            // Destroys the whole GameObject, including any other components on it.
            Destroy(gameObject);
            return;
        }

        // '진짜' 인스턴스입니다.
        _instance = this;

        // DontDestroyOnLoad only works on root objects, so the manager is detached first.
        transform.SetParent(null);
        DontDestroyOnLoad(gameObject); // ⬅️ 이 오브젝트(매니저)가 지워지지 않게 합니다.

        Debug.Log($"[SteamAchievementManager] ✅ DontDestroyOnLoad 등록 완료. 씬: {gameObject.scene.name}");

        // The callback is registered only while this object is referenced. Keeping it in a field
        // stops it from being garbage collected.
        _userStatsReceivedCallback = Steamworks.Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);

    }

    private IEnumerator Start()
    {
        // SteamManager 초기화 대기
        float timeout = 5f;
        float elapsed = 0f;

        // Uses unscaled time so the 5 second limit still runs when timeScale is 0.
        while (!SteamManager.Initialized && elapsed < timeout)
        {
            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }

        if (!SteamManager.Initialized)
        {
            Debug.LogWarning("[Steam Achievement] ⚠️ SteamManager 초기화 대기 시간 초과. Steam 실행 여부를 확인하세요.");
            // On timeout this component never requests stats, so it stays not ready for the
            // session.
            yield break;
        }

        // 도전과제 시스템 초기화
        InitializeAchievements();
    }

    private void OnDestroy()
    {
        // 이 오브젝트가 실제로 파괴될 때 어떤 씬에서 파괴되는지 확인
        if (_instance == this)
        {
            Debug.LogWarning($"[SteamAchievementManager] ❌ OnDestroy 호출됨! 파괴되는 씬: {gameObject.scene.name}");
            // Clearing the reference lets the next Instance access build a fresh manager.
            _instance = null; // 싱글톤 인스턴스 참조 제거
        }
    }

    // Method: Achievement Synchronization and Progress Refresh
    // Purpose: Requests the current Steam Stats for the user
    /// <summary>
    /// Steam Achievement 시스템 초기화
    /// </summary>
    private void InitializeAchievements()
    {
        if (!SteamManager.Initialized)
        {
            Debug.LogError("[Steam Achievement] ❌ SteamManager가 초기화되지 않았습니다!");
            return;
        }

        // A false result means only that the request could not be sent. The answer arrives later
        // in OnUserStatsReceived.
        if (!SteamUserStats.RequestCurrentStats())
        {
            Debug.LogError("[Steam Achievement] ❌ Stats 요청 실패!");
            return;
        }
    }

    // Method: Gets called back on Steam answer with stats on user
    private void OnUserStatsReceived(UserStatsReceived_t callback)
    {
        if (!SteamManager.Initialized)
        {
            Debug.LogWarning("[Steam Achievement] SteamManager 초기화 안됨 (콜백 시점)");
            return;
        }

        var appId = Steamworks.SteamUtils.GetAppID();
        // The callback fires for any stats request, so results for other games are ignored.
        if (callback.m_nGameID != appId.m_AppId)
        {
            Debug.LogWarning("[Steam Achievement] ⚠️ 다른 게임의 Stats 수신 (무시)");
            return;
        }

        if (callback.m_eResult == EResult.k_EResultOK)
        {
            // The cache is emptied on each successful load and refilled lazily as GetAchievement
            // confirms unlocks.
            _unlockedAchievements.Clear();
            _isInitialized = true;
        }
        else
        {
            Debug.LogError($"❌ [Steam Achievement] Stats 로드 실패: {callback.m_eResult}");
        }
    }
    #endregion

    #region Achievement Functions
    // Method: Achievement Functions - Unlocks a single achievement
    // Purpose: Sets Steam Achievement True and updates the cache
    /// <summary>
    /// 도전과제 달성하기
    /// </summary>
    /// <param name="achievementId">Steamworks에서 설정한 도전과제 ID</param>
    /// <returns>성공 여부</returns>
    public bool UnlockAchievement(string achievementId)
    {
        // 1. 기본 검사
        if (string.IsNullOrEmpty(achievementId))
        {
            Debug.LogError("[Steam Achievement] 도전과제 ID가 비어있습니다.");
            return false;
        }

        if (!SteamManager.Initialized)
        {
            Debug.LogWarning("[Steam Achievement] Steam이 초기화되지 않았습니다.");
            return false;
        }

        // 2. 초기화 확인
        if (!_isInitialized)
        {
            Debug.LogError("[Steam Achievement] Achievement 시스템이 초기화되지 않았습니다. InitializeAchievements()를 먼저 호출하세요.");
            return false;
        }

        // A false return here and below means nothing was changed. It does not always mean an
        // error.
        if (_unlockedAchievements.Contains(achievementId))
        {
            Debug.Log($"[Steam Achievement] '{achievementId}'는 이미 달성한 도전과제입니다.");
            return false;
        }

        // 3. Steam에서 현재 상태 확인
        bool isAlreadyUnlocked = false;
        // GetAchievement returns false for an ID the app does not define, so an unknown ID fails
        // here.
        if (Steamworks.SteamUserStats.GetAchievement(achievementId, out isAlreadyUnlocked))
        {
            if (isAlreadyUnlocked)
            {
                _unlockedAchievements.Add(achievementId); // 로컬 캐시 동기화
                Debug.Log($"[Steam Achievement] '{achievementId}'는 이미 Steam에서 달성되어 있습니다.");
                return false;
            }
        }
        else
        {
            Debug.LogError($"[Steam Achievement] '{achievementId}' 정보를 가져올 수 없습니다.");
            return false;
        }

        // 4. 도전과제 달성 처리
        if (!Steamworks.SteamUserStats.SetAchievement(achievementId))
        {
            Debug.LogError($"[Steam Achievement] '{achievementId}' 달성 실패.");
            return false;        
        }

            // 5. Steam 서버에 저장
            if (!Steamworks.SteamUserStats.StoreStats())
        {
            Debug.LogError($"[Steam Achievement] '{achievementId}' 저장 실패");
            return false;
        }

        // 6. 로컬 캐시 업데이트
        _unlockedAchievements.Add(achievementId);
        Debug.Log($"✅ [Steam Achievement] '{achievementId}' 달성 완료!");

        return true;
    }

    // Method: Achievement Functions - Checks unlock status
    // Purpose: Verifies if an achievement is unlocked
    /// <summary>
    /// 도전과제 달성 여부 확인
    /// </summary>
    /// <param name="achievementId">Steamworks에서 설정한 도전과제 ID</param>
    /// <returns>달성 여부</returns>
    public bool IsAchievementUnlocked(string achievementId)
    {
        // Returns false both for a locked achievement and when Steam is not running. Unlike
        // UnlockAchievement, it does not wait for _isInitialized.
        if (!SteamManager.Initialized) { return false; }

        // 로컬 캐시 확인
        if (_unlockedAchievements.Contains(achievementId)) { return true; }

        // Steam에서 확인
        bool unlocked = false;
        if (Steamworks.SteamUserStats.GetAchievement(achievementId, out unlocked))
        {
            if (unlocked)
            {
                _unlockedAchievements.Add(achievementId); // 캐시 동기화
                return true;
            }
        }

        return false;
    }

    // 도전과제 초기화 (테스트용)
    /// <summary>
    /// 도전과제 초기화
    /// </summary>
    public void ResetAllAchievements()
    {
        Debug.LogError($"[Steam Achievement] 도전과제 초기화는 에디터에서만 가능합니다.");
    }

    /// <summary>
    /// 도전과제 달성 여부 디버그 로그
    /// </summary>
    /// <param name="achievementId">Achievement ID</param>
    public void DebugLogAchievement(string achievementId)
    {
        if (!SteamManager.Initialized) { return; }

        bool pbAchieved = false;
        uint puUnlockTime = 0;
        if (Steamworks.SteamUserStats.GetAchievementAndUnlockTime(achievementId, out pbAchieved, out puUnlockTime))
        {
            Debug.Log($"[Debug] 도전과제: {achievementId}, 달성: {pbAchieved}, 시간: {puUnlockTime}");
        }
        else
        {
            Debug.LogError($"[Debug] 도전과제 '{achievementId}' 정보를 가져올 수 없습니다.");
        }
    }

    /// <summary>
    /// 모든 도전과제 데이터 가져오기
    /// </summary>
    /// <returns>도전과제 데이터 리스트</returns>
    public List<AchievementData> GetAllAchievements()
    {
        if (!SteamManager.Initialized || !_isInitialized)
        {
            Debug.LogWarning("[Steam Achievement] Achievement 시스템이 준비되지 않았습니다.");
            return new List<AchievementData>();
        }

        List<AchievementData> achievements = new List<AchievementData>();
        uint numAchievements = Steamworks.SteamUserStats.GetNumAchievements();

        for (uint i = 0; i < numAchievements; i++)
        {
            string achievementId = Steamworks.SteamUserStats.GetAchievementName(i);
            if (!string.IsNullOrEmpty(achievementId))
            {
                // 표시 이름과 설명 가져오기
                string displayName = Steamworks.SteamUserStats.GetAchievementDisplayAttribute(achievementId, "name");
                string description = Steamworks.SteamUserStats.GetAchievementDisplayAttribute(achievementId, "desc");

                AchievementData data = new AchievementData(
                    achievementId,
                    string.IsNullOrEmpty(displayName) ? achievementId : displayName,
                    string.IsNullOrEmpty(description) ? "" : description
                );

                // 달성 상태 확인
                bool pbAchieved = false;
                uint puUnlockTime = 0;
                // If this lookup fails, the entry is still listed as locked with time 0.
                if (Steamworks.SteamUserStats.GetAchievementAndUnlockTime(achievementId, out pbAchieved, out puUnlockTime))
                {
                    data.isUnlocked = pbAchieved;
                    data.unlockTime = puUnlockTime;
                }

                achievements.Add(data);
            }
        }

        // GetUnlockedCount queries Steam again rather than counting this list.
        Debug.Log($"[Steam Achievement] 도전과제 {achievements.Count}개 로드 (달성: {GetUnlockedCount()}/{numAchievements})");
        return achievements;
    }
    #endregion

    // Method: Achievement Utility Functions - Counts unlocked achievements
    // Purpose: Counts the number of unlocked achievements
    /// <summary>
    /// 현재 달성한 도전과제 개수 가져오기
    /// </summary>
    /// <returns>달성한 개수</returns>
    public int GetUnlockedCount()
    {
        if (!SteamManager.Initialized || !_isInitialized) { return 0; }

        int count = 0;
        uint numAchievements = Steamworks.SteamUserStats.GetNumAchievements();
        for (uint i = 0; i < numAchievements; i++)
        {
            string achievementId = Steamworks.SteamUserStats.GetAchievementName(i);
            if (!string.IsNullOrEmpty(achievementId))
            {
                bool unlocked = false;
                if (Steamworks.SteamUserStats.GetAchievement(achievementId, out unlocked))
                {
                    if (unlocked) { count++; }
                }
            }
        }

        return count;
    }

    /// <summary>
    /// 전체 도전과제 개수 가져오기
    /// </summary>
    /// <returns>전체 개수</returns>
    public int GetTotalCount()
    {
        if (!SteamManager.Initialized || !_isInitialized) { return 0; }

        // Cast from uint, matching the counts used by GetProgress.
        return (int)Steamworks.SteamUserStats.GetNumAchievements();
    }
}
