/*
 * Runs a one-off transition when either play button is clicked. During the prologue it fades out
 * and loads the Dialogue scene. Otherwise it plays the sky sound, fades out, moves the camera
 * vertically to the sky object's height along an easing curve, and then loads the Stage scene.
 * Each step is awaited through a nested coroutine, so they run strictly one after another.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class CameraHeightMover : MonoBehaviour
{

    private SettingManager settingManager;

    // 카메라가 이동하는 시간 (초)
    public float duration = 3f;

    // 이동 속도 곡선 (가속 또는 감속을 조절)
    public AnimationCurve easeOutCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    public UIFader fader;

    public GameObject skyObject;

    public float startHeight;

    /// <summary>
    /// Start overwrites this with the sky object's height, so a value set in the inspector does not
    /// last.
    /// </summary>
    public float targetHeight;

    public Button multiPlayButton;
    public Button singlePlayButton;

    private bool isSwitching;


    void Awake()
    {
        settingManager = Object.FindAnyObjectByType<SettingManager>();
         if (settingManager == null)
         {
             Debug.LogError("SettingManager를 찾을 수 없습니다!");
         }
    }

    void Start()
    {
        targetHeight = skyObject.transform.position.y;
        multiPlayButton.onClick.AddListener(SwitchingSky);
        singlePlayButton.onClick.AddListener(SwitchingSky);
    }

    private IEnumerator MoveCamera()
    {
        float elapsed = 0f;
        Vector3 startPosition = transform.position;
        Vector3 endPosition = new Vector3(startPosition.x, targetHeight, startPosition.z);

        // E.g. with duration 3 and 1.5 s elapsed, t is 0.5, which the default EaseInOut curve also
        // maps to 0.5, halfway there. If duration is 0 or less, the loop is skipped and the camera
        // jumps straight to the end.
        while (elapsed < duration)
        {
            // 경과 시간 계산
            elapsed += Time.deltaTime;

            // 보정 비율 계산 (0~1 사이 값)
            float t = Mathf.Clamp01(elapsed / duration);

            // 가속 및 감속 적용
            float adjustedT = easeOutCurve.Evaluate(t);

            // 카메라 위치 서서히 변경
            transform.position = Vector3.Lerp(startPosition, endPosition, adjustedT);

            yield return null;
        }

        // Snapping here means a custom curve that does not reach 1 at t = 1 still ends at
        // targetHeight.
        transform.position = endPosition;

    }

    void SwitchingSky()
    {
        // One transition at a time: a second press, on either button, waits for the scene change.
        if (isSwitching) return;
        // The flag is never reset here; the scene load ends the sequence.
        isSwitching = true;
        StartCoroutine(SkyTransitionSequence());

    }

    IEnumerator SkyTransitionSequence()
    {
        if (DataManager.Instance.nowPlayer.isPrologue)
        {
            yield return StartCoroutine(fader.FadeOut());
            SceneManager.LoadScene("Dialogue");
        }

        else
        {
            settingManager.SkySound();
            yield return StartCoroutine(fader.FadeOut());
            yield return StartCoroutine(MoveCamera());
            SceneManager.LoadScene("Stage");
        }
        
    }

}
