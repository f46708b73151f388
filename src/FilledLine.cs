using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FilledLine : MonoBehaviour
{
    [Tooltip("애니메이션에 걸리는 시간")]
    public float duration = 0.7f;

    [Tooltip("채워질 라인 이미지")]
    public Image[] targetImage;

    void Awake()
    {
        // 시작 시 이미지 비우고 Filled로 설정
        for (int i = 0; i < targetImage.Length; i++)
        {
            SetLineZero(i);
        }
        // This runs after every line is emptied and before Start, so the line that Start animates
        // begins at zero.
        CheckStageForLine();
    }

    private void Start()
    {
        StartCoroutine(WaitOneSecond());
        CheckFlag();
    }

    private void FillLine(int i)
    {
        StartCoroutine(Reveal(i));
    }

    IEnumerator Reveal(int i)
    {
        targetImage[i].fillOrigin = (int)Image.OriginHorizontal.Left;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // E.g. with duration 0.7 and 0.35 s elapsed, half the line is shown.
            targetImage[i].fillAmount = Mathf.Clamp01(elapsed / duration);
            yield return null;
        }

        targetImage[i].fillAmount = 1f;
    }

    private void CheckStageForLine()
    {
        if (DataManager.Instance.GetIsDrawLine())
        {
            if (DataManager.Instance.nowPlayer.maxStage> 12)
            {
                for (int i = 0; i < DataManager.Instance.nowPlayer.maxStage - 4; i++)
                {
                    SetLineFilled(i);
                }
            }
            else if (DataManager.Instance.nowPlayer.maxStage > 6)
            {
                for (int i = 0; i < DataManager.Instance.nowPlayer.maxStage - 3; i++)
                {
                    SetLineFilled(i);
                }
            }

            else
            {
                for (int i = 0; i < DataManager.Instance.nowPlayer.maxStage - 2; i++)
                {
                    Debug.Log("미리 채우기 실행");
                    SetLineFilled(i);
                }
            }
        }

        else
        {
            // Fills maxStage - 1 lines before stage 6, maxStage - 2 for stages 6 to 11, and
            // maxStage - 3 from stage 12 on. At maxStage 1 or below, the loop bound is at most
            // zero and nothing is filled.
            if (DataManager.Instance.nowPlayer.maxStage > 11)
            {
                for (int i = 0; i < DataManager.Instance.nowPlayer.maxStage - 3; i++)
                {
                    SetLineFilled(i);
                }
            }
            else if (DataManager.Instance.nowPlayer.maxStage > 5)
            {
                for (int i = 0; i < DataManager.Instance.nowPlayer.maxStage - 2; i++)
                {
                    SetLineFilled(i);
                }
            }
            else
            {
                for (int i = 0; i < DataManager.Instance.nowPlayer.maxStage - 1; i++)
                {
                    SetLineFilled(i);
                }
            }
        }

    }

    private void CheckFlag()
    {
        if (DataManager.Instance.GetIsDrawLine())
        {
            // Maps maxStage to the line ending at that stage; stages 1, 6 and 12, and values above
            // 21, animate nothing.
            switch (DataManager.Instance.nowPlayer.maxStage)
            {
                case 2:
                    FillLine(0);
                    break;
                case 3:
                    FillLine(1);
                    break;
                case 4:
                    FillLine(2);
                    break;
                case 5:
                    FillLine(3);
                    break;
                case 7:
                    FillLine(4);
                    break;
                case 8:
                    FillLine(5);
                    break;
                case 9:
                    FillLine(6);
                    break;
                case 10:
                    FillLine(7);
                    break;
                case 11:
                    FillLine(8);
                    break;
                case 13:
                    FillLine(9);
                    break;
                case 14:
                    FillLine(10);
                    break;
                case 15:
                    FillLine(11);
                    break;
                case 16:
                    FillLine(12);
                    break;
                case 17:
                    FillLine(13);
                    break;
                case 18:
                    FillLine(14);
                    break;
                case 19:
                    FillLine(15);
                    break;
                case 20:
                    FillLine(16);
                    break;
                case 21:
                    FillLine(17);
                    break;
                default:
                    break;

            }

            // Whenever the flag is set it is cleared here, even when no line was animated.
            DataManager.Instance.ClearIsDrawLine();
        }
    }

    /// <summary>
    /// SetLineZero and SetLineFilled both set the Filled type and horizontal method every time, so
    /// the images need not be set up that way in the inspector.
    /// </summary>
    void SetLineZero(int i)
    {
        targetImage[i].type = Image.Type.Filled;
        targetImage[i].fillMethod = Image.FillMethod.Horizontal;
        targetImage[i].fillOrigin = (int)Image.OriginHorizontal.Left;
        targetImage[i].fillAmount = 0f;
    }

    void SetLineFilled(int i)
    {
        targetImage[i].type = Image.Type.Filled;
        targetImage[i].fillMethod = Image.FillMethod.Horizontal;
        targetImage[i].fillOrigin = (int)Image.OriginHorizontal.Left;
        targetImage[i].fillAmount = 1f;
    }

    private IEnumerator WaitOneSecond()
    {
        yield return new WaitForSeconds(3f);
    }
}
