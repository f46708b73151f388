using UnityEngine;
using UnityEngine.UI; // RawImage를 사용하기 위해 필요합니다.
using System.Collections; // Coroutine을 사용하기 위해 필요합니다.

public class CeleMapCam : MonoBehaviour
{
    [Header("강제 종횡비 설정 (가로:세로)")]
    [Tooltip("예: 16/9 = 1.777...")]
    public float targetAspect = 1.7777777777777777f; // 16/9 비율을 기본으로 설정

    [Header("AspectRatioFitter 모드")]
    public AspectRatioFitter.AspectMode aspectMode = AspectRatioFitter.AspectMode.FitInParent;

    [Header("UI에 표시할 RawImage (Celestial View)")]
    public RawImage targetRawImage;

    private Camera cam;
    private AspectRatioFitter fitter;

    void Awake()
    {
        cam = GetComponent<Camera>();
    }

    void Start()
    {
        // 카메라 종횡비 강제 설정
        cam.aspect = targetAspect;

        // UI 레이아웃이 확정될 때까지 한 프레임 대기 후 설정
        StartCoroutine(SetupRenderTextureDelayed());
    }

    /// <summary>
    /// Waits one frame so the rect holds its laid-out size; read during Start, it can still be
    /// zero.
    /// </summary>
    IEnumerator SetupRenderTextureDelayed()
    {
        // 한 프레임 대기하여 Canvas 레이아웃이 완전히 업데이트되도록 함
        yield return null;
        SetupRenderTexture();
    }

    /// <summary>
    /// Each early return leaves the camera's current target texture unchanged.
    /// </summary>
    void SetupRenderTexture()
    {
        if (targetRawImage == null)
        {
            Debug.LogWarning("CeleMapCam: targetRawImage가 할당되지 않았습니다.");
            return;
        }

        // AspectRatioFitter 컴포넌트 확인 및 추가
        fitter = targetRawImage.GetComponent<AspectRatioFitter>();
        if (fitter == null)
        {
            fitter = targetRawImage.gameObject.AddComponent<AspectRatioFitter>();
        }

        // AspectRatioFitter 설정
        fitter.aspectMode = aspectMode;
        // The fitter keeps this ratio on later layout changes, but the texture size is set only
        // once here.
        fitter.aspectRatio = targetAspect;

        // RawImage의 RectTransform을 가져와 실제 크기 확인 (레이아웃 업데이트 후)
        RectTransform rectTransform = targetRawImage.rectTransform;
        float rawImageWidth = rectTransform.rect.width;
        float rawImageHeight = rectTransform.rect.height;

        // 만약 RawImage 크기가 유효하지 않다면 설정을 진행하지 않음
        if (rawImageWidth <= 0 || rawImageHeight <= 0)
        {
            Debug.LogWarning("CeleMapCam: RawImage RectTransform 크기가 유효하지 않습니다. SetupRenderTexture를 건너뜁니다.");
            return;
        }

        // RawImage의 현재 실제 크기에 맞춰 RenderTexture 크기 설정
        // FitInParent 모드를 가정하고, 부모에 맞춰 RawImage의 크기를 강제 조정
        float newUIWidth = rawImageWidth;
        float newUIHeight = rawImageWidth / targetAspect;

        // Fits the largest targetAspect box inside the current rect: 800x300 at 16/9 gives height
        // 450, too tall, so it becomes 533x300.
        if (newUIHeight > rawImageHeight)
        {
            newUIHeight = rawImageHeight;
            newUIWidth = rawImageHeight * targetAspect;
        }

        // RawImage의 RectTransform 크기를 AspectRatioFitter의 제약 조건에 맞춰 강제 설정
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newUIWidth);
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newUIHeight);

        // A side under half a pixel rounds to 0, which the check below catches.
        int width = Mathf.RoundToInt(newUIWidth);
        int height = Mathf.RoundToInt(newUIHeight);

        // 만약 계산된 크기가 0 이하라면 생성하지 않음
        if (width <= 0 || height <= 0)
        {
            Debug.LogWarning($"CeleMapCam: 생성하려는 RenderTexture 크기({width}, {height})가 유효하지 않습니다.");
            return;
        }

        // 기존 RenderTexture가 있다면 해제
        if (cam.targetTexture != null)
        {
            // Frees the previous texture's GPU memory before a new one replaces it on the camera.
            cam.targetTexture.Release();
        }

        // 새로운 RenderTexture 생성 (depth는 16)
        // color format 기본값: ARGB32
        RenderTexture rt = new RenderTexture(width, height, 16);
        rt.name = "RT_CeleMap";

        // 카메라의 렌더 대상 설정
        cam.targetTexture = rt;

        // RawImage에 연결 (최종 설정)
        targetRawImage.texture = rt;
    }
}
