/*
 * Waits from Start for the Steam achievement manager to report ready, checking every half second
 * for up to ten seconds. Once it is ready, it fetches all achievements and the unlocked/total
 * progress from the helper and writes them to the console; on timeout it logs only a warning.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;

public class AchievementUI : MonoBehaviour
{
    void Start()
    {
        // Steam 초기화 대기 후 도전과제 로드
        StartCoroutine(LoadAchievementsWhenReady());
    }

    IEnumerator LoadAchievementsWhenReady()
    {
        float waitTime = 0f;
        float maxWaitTime = 10f; // 최대 10초 대기

        // Steam 초기화 대기
        while (waitTime < maxWaitTime)
        {
            if (SteamAchievementManager.Instance.IsReady)
            {
                LoadAndDisplayAchievements();
                yield break;
            }

            yield return new WaitForSeconds(0.5f);
            // The counter adds the requested delay rather than measured time, so the loop makes at
            // most 20 readiness checks.
            waitTime += 0.5f;
        }

        Debug.LogWarning("[Achievement] 시스템 초기화 타임아웃");
    }

    public void LoadAndDisplayAchievements()
    {
        // 모든 도전과제 가져오기
        List<AchievementData> achievements = SteamAchievementHelper.GetAllAchievements();

        // An empty list returns before progress is read, so no header is logged.
        if (achievements.Count == 0)
        {
            Debug.LogWarning("[Achievement] 불러온 도전과제가 없습니다.");
            return;
        }

        // 진행도 체크
        var (unlocked, total) = SteamAchievementHelper.GetProgress();

        Debug.Log($"========== 도전과제 목록 ==========");
        // The float cast avoids integer division: 3 of 12 prints 25.0% instead of 0.
        Debug.Log($"진행도: {unlocked}/{total} ({(float)unlocked / total * 100:F1}%)");
        Debug.Log($"================================");

        foreach (var achievement in achievements)
        {
            string status = achievement.isUnlocked ? "✅" : "❌";
            Debug.Log($"{status} {achievement.displayName}");
            Debug.Log($"   {achievement.description}");
        }

        Debug.Log($"================================");
    }
}
