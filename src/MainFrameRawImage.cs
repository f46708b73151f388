using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Forwards clicks on the rendered map image to the 2D tile colliders seen by mapCamera.
/// </summary>
[RequireComponent(typeof(RawImage))]
public class MainFrameRawImage : MonoBehaviour, IPointerClickHandler {
    [Header("맵 렌더링용 카메라")]
    [Tooltip("RawImage에 렌더된 맵을 찍는 Camera (Orthographic)")]
    public Camera mapCamera;

    [Header("타일 레이어")]
    [Tooltip("클릭 대상을 검사할 LayerMask")]
    public LayerMask tileLayerMask = ~0;

    private RectTransform rectTransform;
    private RawImage rawImage;

    private void Awake() {
        rectTransform = GetComponent<RectTransform>();
        rawImage = GetComponent<RawImage>();
        rawImage.raycastTarget = true;
    }

    public void OnPointerClick(PointerEventData eventData) {
        if (Player.Instance != null && Player.Instance.isTeleporting) {
            return;
        }

        if (mapCamera == null) return;

        // 화면 클릭 위치 → RawImage 로컬 좌표
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                rectTransform, eventData.position, eventData.pressEventCamera, out var localPoint))
            return;

        // RawImage의 pivot을 (0.5, 0.5)로 가정하고 계산 (프로젝트 기본값)
        Vector2 size = rectTransform.rect.size;
        // Local point to 0..1 UV, valid only for a centred pivot; e.g. width 200, local x -100
        // gives u 0, x 0 gives 0.5.
        Vector2 uv = new Vector2(
            (localPoint.x + size.x * 0.5f) / size.x,
            (localPoint.y + size.y * 0.5f) / size.y
        );

        // RawImage.uvRect(0~1)을 고려하여 실제 텍스처 픽셀로 변환
        var uvRect = rawImage.uvRect;
        // Maps into the uvRect sub-area; uvRect x 0.25, width 0.5 turns u 0.5 into 0.5.
        uv = new Vector2(uvRect.x + uv.x * uvRect.width, uvRect.y + uv.y * uvRect.height);

        // UV → 화면 픽셀 → 월드 좌표
        float px, py;
        if (mapCamera.targetTexture != null) {
            var rt = mapCamera.targetTexture;
            px = uv.x * rt.width;
            py = uv.y * rt.height;
        } else {
            px = uv.x * mapCamera.pixelWidth;
            py = uv.y * mapCamera.pixelHeight;
        }

        // Distance along the view axis for ScreenToWorldPoint, assuming the camera looks down +Z
        // from a negative Z position.
        float camDistZ = -mapCamera.transform.position.z;
        Vector3 screenPos = new Vector3(px, py, camDistZ);
        Vector3 worldPos = mapCamera.ScreenToWorldPoint(screenPos);

        // 타일 클릭 처리
        Collider2D col = Physics2D.OverlapPoint(worldPos, tileLayerMask);
        if (col != null) {
            var ch = col.GetComponent<TileClickHandler>();
            if (ch != null) {
                // Checked again because teleport state can change between the early return and
                // this point only through the calls above; kept as a guard before acting. Without
                // a player the handler itself reports it.
                if (Player.Instance == null || !Player.Instance.isTeleporting) {
                    ch.HandleClick();
                }
            }
        }
    }
}
