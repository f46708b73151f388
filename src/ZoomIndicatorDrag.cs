/*
 * Lets the player drag a collider-backed indicator to drive MainFrameCam's zoom. Mouse down and up
 * bracket the drag with BeginDrag and EndDrag, and each drag event passes the cursor position, in
 * the parent's local X/Y, to DragTo.
 */
using UnityEngine;

public class ZoomIndicatorDrag : MonoBehaviour
{
    [Tooltip("줌 로직이 있는 MainFrameCam 스크립트")]
    public MainFrameCam zoomController;

    private bool isDragging = false;

    void Start()
    {
        if (zoomController == null)
            zoomController = Camera.main?.GetComponent<MainFrameCam>();
    }

    void OnMouseDown() {
        isDragging = true;
        zoomController.BeginDrag();
    }

    void OnMouseUp() {
        isDragging = false;
        zoomController.EndDrag();
    }

    void OnMouseDrag() {
        if (!isDragging) return;

        // 마우스를 3D(월드 X/Y만 써서) 좌표로 변환
        Camera cam = Camera.main;
        if (cam == null) return;

        // ScreenToWorldPoint의 Z는, 카메라와 인디케이터 간 거리로 설정해야 함
        float dist = cam.WorldToScreenPoint(transform.position).z;
        Vector3 mousePos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, dist);
        Vector3 worldPos = cam.ScreenToWorldPoint(mousePos);

        // 부모가 있을 경우 로컬 좌표로 변환
        Vector3 localPos = transform.parent.InverseTransformPoint(worldPos);
        zoomController.DragTo(new Vector2(localPos.x, localPos.y));
    }
}
