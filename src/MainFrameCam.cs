/*
 * Makes a camera follow the object tagged targetTag and renders it into a RenderTexture shown on a
 * RawImage. The zoom moves between preset steps through the scroll wheel or by dragging an
 * indicator. Player.Instance.pilot selects which indicator is shown (1 for helian, any other value
 * for inotera), and the indicator is moved to the position for the current step. Each frame,
 * whether step 0 is active is sent to AchievementManager.UpdateZoomHold. Awake must find
 * SettingManager before Start runs, because ApplyZoom calls it.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Camera))]
public class MainFrameCam : MonoBehaviour
{
    [Header("추적 대상 태그")]
    public string targetTag = "Player";
    [Header("카메라 오프셋")]
    public Vector3 offset = new Vector3(0f, 0f, -10f);

    [Header("부드러운 움직임 속도")]
    [Range(0.01f, 1f)]
    public float smoothSpeed = 1f;

    [Header("줌 단계 (Orthographic Size 또는 Field of View)")]
    public float[] zoomSteps = new float[] { 2.5f, 4f, 5.5f };

    [Header("초기 줌 단계 인덱스 (0부터)")]
    [Range(0, 2)]
    public int initialZoomStep = 1;

    [Header("RenderTexture 설정")]
    [Tooltip("메인 프레임용 RawImage (없으면 줌 기능 비활성)")]
    public RawImage targetRawImage;

    [Header("줌 인디케이터 오브젝트")]
    public GameObject helianIndicator;
    public GameObject inoteraIndicator;
    [Tooltip("인덱스 0,1,2에 대응하는 로컬 또는 UI 포지션")]
    public Vector3[] indicatorPositions = new Vector3[]
    {
        new Vector3(880.1f, 17.8f, 0f),
        new Vector3(880.1f, -43.3f, 0f),
        new Vector3(880.1f, -104.4f, 0f)
    };

    /// <summary>
    /// Starting at -1 means that if Player did not exist at Start, the first Update that finds it
    /// still sees a pilot change and picks an indicator.
    /// </summary>
    private int prevPilot = -1;
    private Transform target;
    private GameObject activeIndicator;
    private Collider2D indicatorCollider;
    private SettingManager settingManager;
    private Camera cam;
    private int currentStep;
    private RenderTexture renderTexture;
    public bool isZoomActive;
    private bool isDraggingZoom;

    void Awake()
    {
        cam = GetComponent<Camera>();
        settingManager = FindAnyObjectByType<SettingManager>();
    }

    void Start()
    {
        FindTarget();
        SetupRenderTexture();

        // 초기 줌 단계 설정
        currentStep = Mathf.Clamp(initialZoomStep, 0, zoomSteps.Length - 1);
        ApplyZoom();
        
        if (Player.Instance != null)
        {
            prevPilot = Player.Instance.pilot;

            if (Player.Instance.pilot == 1)
            {
                if (helianIndicator != null)
                    helianIndicator.SetActive(true);

                if (inoteraIndicator != null)
                    inoteraIndicator.SetActive(false);

                activeIndicator = helianIndicator; // activeIndicator는 활성화된 인디케이터여야 함
            }
            else
            {
                if (helianIndicator != null)
                    helianIndicator.SetActive(false);

                if (inoteraIndicator != null)
                    inoteraIndicator.SetActive(true);

                activeIndicator = inoteraIndicator; // activeIndicator는 활성화된 인디케이터여야 함
            }
            
            if (activeIndicator != null)
            {
                indicatorCollider = activeIndicator.GetComponent<Collider2D>();
                // Places the newly chosen indicator at the position for the initial step.
                UpdateIndicatorPosition();
            }
        }
    }

    void LateUpdate()
    {
        // The search is retried every frame until an object with the tag exists.
        if (target == null)
            FindTarget();

        if (target != null)
        {
            Vector3 desiredPosition = target.position + offset;
            transform.position = Vector3.Lerp(transform.position, desiredPosition, smoothSpeed);
        }
    }

    void Update()
    {
        // 마우스 스크롤 휠을 줌 인 / 줌 아웃 입력으로 처리
        if (targetRawImage != null)
        {
            float scroll = Input.GetAxis("Mouse ScrollWheel");
            // Scrolling forward lowers the index, which zooms in. Only one step is taken per frame
            // whatever the scroll amount, and the check on targetRawImage means the wheel does
            // nothing without a RawImage.
            if (scroll > 0f && currentStep > 0)
            {
                currentStep--;
                ApplyZoom();
            }
            else if (scroll < 0f && currentStep < zoomSteps.Length - 1)
            {
                currentStep++;
                ApplyZoom();
            }
        }
        
        // The pilot is polled every frame; any change swaps the indicator once and records the new
        // value.
        if (Player.Instance != null && Player.Instance.pilot != prevPilot)
        {
            UpdatePilotIndicator();
            prevPilot = Player.Instance.pilot;
        }
        // 업적 발생용 줌인
        if(currentStep == 0){
            isZoomActive = true;
        }
        else{
            isZoomActive = false;
        }

        // UpdateZoomHold adds Time.deltaTime while the flag is true and resets on false, so it has
        // to be called every frame, not only when the zoom changes.
        AchievementManager.Instance?.UpdateZoomHold(isZoomActive);
    }

    void FindTarget()
    {
        GameObject player = GameObject.FindWithTag(targetTag);
        if (player != null)
            target = player.transform;
    }

    /// <summary>
    /// RawImage RectTransform 크기에 맞추어 RenderTexture 생성 및 할당
    /// </summary>
    void SetupRenderTexture()
    {
        // Without a RawImage no texture is created and the camera keeps its default output.
        if (targetRawImage == null) return;

        RectTransform rt = targetRawImage.rectTransform;
        int width = Mathf.RoundToInt(rt.rect.width);
        int height = Mathf.RoundToInt(rt.rect.height);
        // A rect of zero size, for example before layout has run, leaves the camera without a
        // texture.
        if (width <= 0 || height <= 0) return;

        // 이전 RT 해제
        if (cam.targetTexture != null)
            cam.targetTexture.Release();

        // 새로 생성
        renderTexture = new RenderTexture(width, height, 16);
        renderTexture.name = "RT_MainFrameCamera";
        // The texture matches the RawImage's pixel size, so it is shown 1:1, with a 16-bit depth
        // buffer.
        cam.targetTexture = renderTexture;

        // RawImage에 할당
        targetRawImage.texture = renderTexture;
    }

    void OnDestroy()
    {
        // 생성한 RT 해제
        if (renderTexture != null)
        {
            // Release frees the GPU memory and Destroy removes the texture object itself; a
            // RenderTexture created in code is not cleaned up when the scene unloads.
            renderTexture.Release();
            Destroy(renderTexture);
        }
    }

    void ApplyZoom()
    {
        // Every zoom change plays the slider sound, including the initial call from Start.
        settingManager.PlaySlider();
        if (cam.orthographic)
            cam.orthographicSize = zoomSteps[currentStep];
        else
            cam.fieldOfView = zoomSteps[currentStep];
        // 인디케이터 위치 업데이트
        UpdateIndicatorPosition();
    }

    /// <summary>
    /// 현재 줌 단계에 맞춰 인디케이터 UI 또는 월드 포지션 업데이트
    /// </summary>
    void UpdateIndicatorPosition()
    {
        // A length mismatch skips repositioning so that currentStep cannot index past
        // indicatorPositions.
        if (activeIndicator == null || indicatorPositions.Length != zoomSteps.Length)
            return;

        // UI(RectTransform) 기반
        RectTransform rt = activeIndicator.GetComponent<RectTransform>();
        if (rt != null)
        {
            // anchoredPosition is 2D, so the z of the stored position is ignored on UI objects.
            rt.anchoredPosition = new Vector2(indicatorPositions[currentStep].x, indicatorPositions[currentStep].y);
        }
        else
        {
            // 월드 기반
            activeIndicator.transform.localPosition = indicatorPositions[currentStep];
        }
    }
    
    void UpdatePilotIndicator()
    {
        if (Player.Instance == null)
            return;

        // 이전 인디케이터 비활성화
        if (activeIndicator != null)
            activeIndicator.SetActive(false);

        // Pilot에 따라 인디케이터 선택
        activeIndicator = Player.Instance.pilot == 1 ? helianIndicator : inoteraIndicator;
        if (activeIndicator != null)
        {
            activeIndicator.SetActive(true);
            indicatorCollider = activeIndicator.GetComponent<Collider2D>();
            UpdateIndicatorPosition();
        }
    }
    
    // 슬라이더 대신 드래그&드롭 사용하기 위한 메서드

    public void BeginDrag()
    {
        isDraggingZoom = true;
        settingManager.PlayButton();
    }

    public void DragTo(Vector2 localPoint)
    {
        // Drag events that arrive without a BeginDrag call first are ignored.
        if (!isDraggingZoom) return;

        // 인디케이터 y좌표로 단계 판정
        // 0단계: y >= -12.75
        // 1단계: -12.75 > y > -73.85
        // 2단계: y <= -73.85
        int step;
        // The thresholds are the midpoints between the default indicator heights: (17.8 + -43.3) /
        // 2 = -12.75 and (-43.3 + -104.4) / 2 = -73.85. A drop therefore selects the nearest
        // indicator slot; for example, y = -50 gives step 1.
        if (localPoint.y >= -12.75f)
            step = 0;
        else if (localPoint.y <= -73.85f)
            step = zoomSteps.Length - 1;
        else
            step = 1;

        // Applying the zoom only on a real step change keeps the sound from repeating on every
        // drag event.
        if (step != currentStep)
        {
            currentStep = step;
            ApplyZoom(); // 이미 함수로 만들어둔 줌 적용
        }
    }

    public void EndDrag()
    {
        isDraggingZoom = false;
    }
}
