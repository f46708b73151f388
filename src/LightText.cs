/*
 * Runs once when this object starts. It reads the current stage from DataManager and marks it
 * cleared, then shows the stage title. For stages above 11 it also shows how much of the sun and
 * moon light remains, and the average of the two can unlock achievements and raise the stage's
 * stored best. Stages 5, 11 and 21 unlock chapter achievements. CheckRealEnd is called last, after
 * the clear and any new best have been recorded.
 */
using TMPro;
using UnityEngine;

public class LightText : MonoBehaviour
{
    public TMP_Text sunLightText;
    public TMP_Text moonLightText;

    public TMP_Text stageNumText;
    void Start()
    {
        int num = DataManager.Instance.GetCurrentStage();
        // ClearStage runs before any display work, so a stage number with no case below is still
        // recorded as cleared.
        DataManager.Instance.ClearStage(num);
        // Numbers outside 0 to 21 match no case and leave the title text unchanged.
        switch (num)
        {
            case 1:
                stageNumText.text = "1. 심판";
                break;
            case 2:
                stageNumText.text = "2. 태양";
                break;
            case 3:
                stageNumText.text = "3. 마법사";
                break;
            case 4:
                stageNumText.text = "4. 운명의 수레바퀴";
                break;
            case 5:
                stageNumText.text = "5. 세계";
                SteamAchievementHelper.UnlockAchievement("ACH_API_CHAPTER_1_CLEAR");
                break;
            case 6:
                stageNumText.text = "6. 연인";
                break;
            case 7:
                stageNumText.text = "7. 달";
                break;
            case 8:
                stageNumText.text = "8. 전차";
                break;
            case 9:
                stageNumText.text = "9. 힘";
                break;
            case 10:
                stageNumText.text = "10. 은둔자";
                break;
            case 11:
                stageNumText.text = "11. 정의";
                SteamAchievementHelper.UnlockAchievement("ACH_API_CHAPTER_2_CLEAR");
                break;
            case 12:
                stageNumText.text = "12. 여황제";
                break;
            case 13:
                stageNumText.text = "13. 황제";
                break;
            case 14:
                stageNumText.text = "14. 교황";
                break;
            case 15:
                stageNumText.text = "15. 죽음";
                break;
            case 16:
                stageNumText.text = "16. 고위 여사제";
                break;
            case 17:
                stageNumText.text = "17. 매달린 남자";
                break;
            case 18:
                stageNumText.text = "18. 악마";
                break;
            case 19:
                stageNumText.text = "19. 타워";
                break;
            case 20:
                stageNumText.text = "20. 별";
                break;
            case 21:
                stageNumText.text = "21. 절제";
                SteamAchievementHelper.UnlockAchievement("ACH_API_CHAPTER_3_CLEAR");
                break;
            case 0:
                stageNumText.text = "0. 바보";
                break;
        }
        // Light results apply only to stages 12 and up. Each percentage is what remains after use:
        // a use ratio of 0.25 gives (1 - 0.25) * 100 = 75.
        if (num > 11)
        {
            float newSunRatio = (1f - DataManager.Instance.GetSunUseRatio()) * 100f;
            float newMoonRatio = (1f - DataManager.Instance.GetMoonUseRatio()) * 100f;
            // The int cast truncates for display only, so 74.9 shows as 74, while the average
            // below uses the unrounded values.
            sunLightText.text = $"헬리안의 별의 밝기 : {(int)newSunRatio}%";
            moonLightText.text = $"이노테라의 별의 밝기 : {(int)newMoonRatio}%";
            float average = (newSunRatio + newMoonRatio) / 2;

            // The average is compared exactly, so only a value of precisely 100 or 0 unlocks
            // these.
            if (average == 100)
            {
                SteamAchievementHelper.UnlockAchievement("ACH_API_TEACHER_SMILE");
            }
            else if (average == 0)
            {
                SteamAchievementHelper.UnlockAchievement("ACH_API_TEACHER_SIGH");
            }
            // The stored value for a stage only rises, because a new average replaces it only when
            // strictly greater.
            if (DataManager.Instance.GetThirdStageLight(num) < average)
            {
                DataManager.Instance.SetThirdStageLight(num, average);
            }
        }
        DataManager.Instance.CheckRealEnd();
    }
}
