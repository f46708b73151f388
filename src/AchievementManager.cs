using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Persistent singleton that turns play events into one-time achievement unlocks.
/// </summary>
public class AchievementManager : MonoBehaviour
{
    /// <summary>
    /// Swap this to DummyAchievementBackend to log unlocks instead of sending them.
    /// </summary>
    private IAchievementBackend backend = new SteamAchievementBackend(); // 백엔드 바꾸기

    [Header("Viewpoint Spam (연타 판정)")]
    public float spamWindowSeconds = 1.5f;
    public int spamToggleCount = 10;
    
    [Header("Thresholds")]
    public int move50Target = 50;
    public float noMoveTargetSeconds = 27f;

    public float zoomHoldMinSeconds = 5f;
    public float zoomHoldMaxSeconds = 10f;

    [Header("Stage Clear Conditions")]
    public int initialMapToggleOffset = 2;           // 시점 교체 횟수 기본값 보정
    public int maxPilotToggleForAchievement = 2;     // 업적 달성 가능한 시점 변경 횟수 최대값 (2회 이하)
    public int minStageForBlueExceedsIndigo = 12;    // '인디고를 뛰어넘는 블루' 최소 스테이지
    public int minStageForNoCelestial = 12;          // '슈퍼 히어로 필요 없어' 최소 스테이지
    public int minStageForResonance = 6;             // '공명 속으로' 최소 스테이지
    public int resonanceMoveStreakTarget = 5;        // '공명 속으로' 연속 이동 횟수

    public static AchievementManager Instance { get; private set; }

    // 고유 업적 중복 잠금 방지
    private HashSet<string> unlocked = new HashSet<string>();
    private Queue<float> pilotToggleTimes = new Queue<float>();
    private int stagePilotToggleCount = 0;
    private int stageMoveCount = 0;
    private bool stageUsedCelestial = false;
    private float noMoveTimer = 0f;
    private float zoomHoldTimer = 0f;
    private int resonanceMoveStreak = 0;

    void Awake()
    {
        // 싱글톤 구현
        if (Instance != null && Instance != this)
        {
            // A second manager loaded with a new scene destroys itself so per-stage counters stay
            // in one instance.
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }
    
    void Update()
    {
        // Counts up every frame and is reset only by OnMoved or OnStageStart; once past 27 s it
        // keeps retrying, but TryUnlock stops repeats.
        noMoveTimer += Time.deltaTime;
        if (noMoveTimer >= noMoveTargetSeconds)
        {
            TryUnlock("ACH_API_AFK");
        }
    }
    
    public void OnStageStart()
    {
        stagePilotToggleCount = 0;
        stageMoveCount = 0;
        stageUsedCelestial = false;
        noMoveTimer = 0f;
        zoomHoldTimer = 0f;
        resonanceMoveStreak = 0;
        pilotToggleTimes.Clear();
    }

    public void OnStageClear()
    {
        // Subtracts toggles counted during stage setup. With offset 2 and 4 raw toggles the result
        // is 2, which still qualifies when the maximum is 2.
        stagePilotToggleCount = stagePilotToggleCount - initialMapToggleOffset; // 시작 시 한 번 보정 (초기값 보정)

        if (stagePilotToggleCount <= maxPilotToggleForAchievement && DataManager.Instance.nowPlayer.currentStage >= minStageForBlueExceedsIndigo) //12단계 이후 시점 변경 2회 이하
        {
            TryUnlock("ACH_API_BLUE_EXCEEDS_INDIGO");
        }

        if (DataManager.Instance.nowPlayer.currentStage >= minStageForNoCelestial && stageUsedCelestial == false) //12단계 이후 슈퍼 히어로 미사용
        {
            TryUnlock("ACH_API_NO_HELP_NEEDED");
        }
    }

    // Player.TogglePilot()에서 호출
    public void OnViewpointToggled()
    {
        // Counts every toggle for the stage-clear check, separate from the spam window below.
        stagePilotToggleCount++;

        // 연타 판정 (spamWindowSeconds 내 ON/OFF spamToggleCount회 이상만 연타로 간주함)
        float now = Time.unscaledTime; // TimeScale 영향 안 받게.
        // Unscaled time keeps the window measured in real seconds while the game is paused or
        // time-scaled.
        pilotToggleTimes.Enqueue(now);

        // 윈도우 밖 기록 제거
        while (pilotToggleTimes.Count > 0 && (now - pilotToggleTimes.Peek()) > spamWindowSeconds)
        {
            pilotToggleTimes.Dequeue();
        }

        // Ten toggles within 1.5 s qualify; older entries are dropped above, so the queue holds
        // only toggles inside the window.
        if (pilotToggleTimes.Count >= spamToggleCount)
        {
            TryUnlock("ACH_API_DIZZY");
        }
    }
    
    public void OnCelestialUsed()
    {
        stageUsedCelestial = true;
    }

    public void OnMoved(bool isResonating)
    {
        // The 50-move target is per stage because OnStageStart zeroes this count.
        stageMoveCount++;
        noMoveTimer = 0f;

        if (stageMoveCount >= move50Target) // 스테이지 마다 50회 이동 조건
        {
            TryUnlock("ACH_API_STAY_STILL");
        }
        
        if (isResonating)
        {
            resonanceMoveStreak++;
            if (resonanceMoveStreak >= resonanceMoveStreakTarget && DataManager.Instance.nowPlayer.currentStage >= minStageForResonance) // 5회 연속 공명 상태에서 이동 + 6단계 이상
            {
                TryUnlock("ACH_API_RESONANCE");
            }
        }
        else
        {
            // Any non-resonating move breaks the streak, so the five moves must be consecutive.
            resonanceMoveStreak = 0;
        }
    }

    /// <summary>
    /// Meant to be called once per frame so deltaTime accumulates into seconds held.
    /// </summary>
    public void UpdateZoomHold(bool isZoomActive)
    {
        if (isZoomActive)
        {
            zoomHoldTimer += Time.deltaTime;
            // Both bounds are exclusive: unlocks while held between 5 and 10 s. Holding past 10 s
            // without unlocking no longer counts until zoom is released.
            if (zoomHoldTimer > zoomHoldMinSeconds && zoomHoldTimer< zoomHoldMaxSeconds)
            {
                TryUnlock("ACH_API_SUN_AND_MOON");
            }
        }
        else
        {
            zoomHoldTimer = 0f;
        }
    }
    
    /// <summary>
    /// The set makes each id reach the backend at most once per session, even when callers fire
    /// every frame.
    /// </summary>
    private void TryUnlock(string id)
    {
        if (unlocked.Contains(id)) return;
        unlocked.Add(id);
        backend.Unlock(id);
    }
    
}
