/*
 * Sets a windowed resolution from a preset list and points every CanvasScaler at one fixed
 * reference resolution, so the UI scale does not follow the preset. It keeps the view at a fixed
 * aspect by shrinking the camera's viewport rect into a centred letterbox. Awake gathers the
 * scalers and applies the initial preset. LateUpdate compares the screen size with the lastW/lastH
 * values that ApplyLetterbox records, and reapplies the letterbox whenever the window size
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Camera))]
public class MainCamera : MonoBehaviour
{
   // Serializable로 해상도 옵션 구조 정의
    [System.Serializable]
    public struct ResolutionOption
    {
        public string name;
        public int width;
        public int height;
    }

    [Header("지원 해상도 목록")]
    public ResolutionOption[] resolutions = new ResolutionOption[]
    {
        new ResolutionOption{ name = "FullHD", width = 1920, height = 1080 },
        new ResolutionOption{ name = "HD", width = 1366, height = 768 },
    };

    [Header("초기 해상도 인덱스")]
    public int initialIndex = 0;

    [Header("UI Reference Resolution (항상 고정)")]
    public Vector2 fixedReferenceResolution = new Vector2(1920, 1080);
    [Range(0f, 1f)]
    public float matchWidthOrHeight = 0.5f;

    [Header("Canvas Scalers (비워두면 자동 수집)")]
    public CanvasScaler[] canvasScalers;

    [Header("Letterbox(16:9 고정)")]
    public bool lockToAspect = true;
    public Vector2 targetAspect = new Vector2(16f, 9f);

    private Camera cam;
    /// <summary>
    /// The last screen size that was letterboxed; setting it to 0 forces the next LateUpdate
    /// comparison to see a change.
    /// </summary>
    private int lastW, lastH;

    void Awake()
    {
        cam = GetComponent<Camera>();
        if (canvasScalers == null || canvasScalers.Length == 0)
            canvasScalers = FindObjectsByType<CanvasScaler>(FindObjectsInactive.Include, FindObjectsSortMode.None);

        ApplyResolution(initialIndex);
        ApplyLetterbox();
    }

    void OnEnable()
    {
  
        ApplyLetterbox();
    }

    void OnValidate()
    {
        // Runs only in play mode, so inspector edits to lockToAspect or targetAspect take effect
        // right away.
        if (!Application.isPlaying) return;
        ApplyLetterbox();
    }

    void LateUpdate()
    {
        if (!lockToAspect) return;

        if (Screen.width != lastW || Screen.height != lastH)
            ApplyLetterbox();
    }

    /// <summary>
    /// 해상도 인덱스 적용
    /// - FullScreenMode.Windowed 고정 사용
    /// - CanvasScaler: ScaleWithScreenSize + 고정된 referenceResolution 및 matchWidthOrHeight
    /// </summary>
    public void ApplyResolution(int index)
    {
        if (resolutions == null || resolutions.Length == 0) return;
        // An out-of-range index falls back to the first preset instead of failing.
        if (index < 0 || index >= resolutions.Length) index = 0;

        ResolutionOption opt = resolutions[index];

        // ✅ Windowed 모드 고정
        Screen.SetResolution(opt.width, opt.height, false);

        // ✅ UI 스케일을 고정하려면 ReferenceResolution을 변경하지 않음
        if (canvasScalers != null)
        {
            foreach (var scaler in canvasScalers)
            {
                if (!scaler) continue;
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                scaler.referenceResolution = fixedReferenceResolution; // 고정!
                scaler.matchWidthOrHeight = matchWidthOrHeight;
            }
        }

        // 레터박스 즉시 갱신
        lastW = 0; lastH = 0;
        // Screen.width and Screen.height can still report the old size during this frame; the
        // LateUpdate size check reapplies the letterbox once the new size is in effect.
        ApplyLetterbox();

        Debug.Log($"[MainCamera] Resolution Applied: {opt.name} ({opt.width}x{opt.height}), Windowed, UIRef={fixedReferenceResolution}");
    }

    void ApplyLetterbox()
    {
        if (!cam) cam = GetComponent<Camera>();
        if (!lockToAspect)
        {
            // With the aspect lock off, the full viewport is restored so no earlier letterbox
            // remains.
            if (cam) cam.rect = new Rect(0, 0, 1, 1);
            return;
        }

        if (!cam) return;

        float targetAR = targetAspect.x / targetAspect.y;      // 16/9
        float screenAR = (float)Screen.width / Screen.height;

        // Example for a 2560x1080 window: screenAR is about 2.370 and targetAR about 1.778, so w =
        // 0.75 and x = 0.125, giving bars on the left and right.
        if (screenAR > targetAR)
        {
            // 창이 더 가로로 길어서 좌우 레터박스
            float w = targetAR / screenAR;
            float x = (1f - w) * 0.5f;
            cam.rect = new Rect(x, 0f, w, 1f);
        }
        else
        {
            // 창이 더 세로로 길어서 상하 레터박스
            float h = screenAR / targetAR;
            float y = (1f - h) * 0.5f;
            cam.rect = new Rect(0f, y, 1f, h);
        }

        lastW = Screen.width;
        lastH = Screen.height;
    }
}
