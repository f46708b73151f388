/*
 * Animates a zoom toward a target and back by blending the main camera's field of view and this
 * object's position and rotation over zoomDuration seconds. A small state machine stepped in
 * Update drives the blend. A zoom request records the current pose, computes a pose offset from
 * the target and starts ZoomingIn; when that finishes, the info panel is shown at the end of the
 * frame. StartZoomOut hides the panel and reverses the blend back to the recorded pose.
 */
using UnityEngine;
using System.Collections;
public class UnifiedCameraController : MonoBehaviour
{
    public static UnifiedCameraController instance;

    [Header("Zoom Settings")]
    public GameObject zoomPopupPanel; // UI panel (TMP + Button) for showing info
    public float zoomDuration = 1.0f;
    public float zoomFOV = 45f;

    private Camera cam;
    private float originalFOV;
    private Vector3 originalPosition;
    private Quaternion originalRotation;

    private enum CameraState { Idle, ZoomingIn, ZoomingOut }
    private CameraState currentState = CameraState.Idle;

    private float zoomTimer = 0f;
    private Vector3 zoomStartPos;
    private Quaternion zoomStartRot;
    private Vector3 zoomTargetPos;
    private Quaternion zoomTargetRot;

    private void Awake()
    {
        // Only the first instance is stored; later ones leave it unchanged.
        if (instance == null) instance = this;
    }
    void Start()
    {
        cam = Camera.main;

        // Save original FOV and transform
        originalFOV = cam.fieldOfView;
        originalPosition = transform.position;
        originalRotation = transform.rotation;
    }

    void Update()
    {
        switch (currentState)
        {
            case CameraState.ZoomingIn:
                zoomTimer += Time.deltaTime;
                // With zoomDuration 1 and 0.5 s elapsed, t is 0.5 and the field of view sits
                // halfway between originalFOV and zoomFOV.
                float zoomInT = Mathf.Clamp01(zoomTimer / zoomDuration);

                cam.fieldOfView = Mathf.Lerp(originalFOV, zoomFOV, zoomInT);
                transform.position = Vector3.Lerp(zoomStartPos, zoomTargetPos, zoomInT);
                transform.rotation = Quaternion.Slerp(zoomStartRot, zoomTargetRot, zoomInT);

                if (zoomInT >= 1.0f)
                {
                    currentState = CameraState.Idle;
                    StartCoroutine(ShowZoomPanelDelayed());
                }
                break;

            case CameraState.ZoomingOut:
                zoomTimer += Time.deltaTime;
                float zoomOutT = Mathf.Clamp01(zoomTimer / zoomDuration);

                cam.fieldOfView = Mathf.Lerp(zoomFOV, originalFOV, zoomOutT);
                // Zoom-out returns to the pose captured at the last zoom request, not the pose
                // saved in Start.
                transform.position = Vector3.Lerp(zoomTargetPos, zoomStartPos, zoomOutT);
                transform.rotation = Quaternion.Slerp(zoomTargetRot, zoomStartRot, zoomOutT);

                if (zoomOutT >= 1.0f)
                {
                    currentState = CameraState.Idle;
                }
                break;
        }
    }

    public void OnZoomButtonPressed(Transform zoomTarget)
    {
        if (currentState == CameraState.Idle && zoomTarget != null)
        {
            zoomStartPos = transform.position;
            zoomStartRot = transform.rotation;

            // The offset is in world space, so the camera ends 25 units along -Z and 2.5 up from
            // the target, whatever the target's rotation.
            Vector3 forwardOffset = new Vector3(0, 2.5f, -25f); // distance and height out
            zoomTargetPos = zoomTarget.position + forwardOffset;
            zoomTargetRot = Quaternion.LookRotation(zoomTarget.position - zoomTargetPos);

            zoomTimer = 0f;
            currentState = CameraState.ZoomingIn;
        }
        else if (currentState == CameraState.Idle && zoomPopupPanel.activeSelf)
        {
            // Reached only with a null target while idle and the panel is open.
            StartZoomOut();
        }
    }

    public void StartZoomOut()
    {
        // No state check here, so calling this mid zoom-in makes the next Update blend from the
        // target pose.
        zoomTimer = 0f;
        zoomPopupPanel.SetActive(false);
        currentState = CameraState.ZoomingOut;
    }

    private IEnumerator ShowZoomPanelDelayed()
    {
        // Shows the panel only after the final pose has been applied this frame.
        yield return new WaitForEndOfFrame(); // Let transform finish updating
        zoomPopupPanel.SetActive(true);
    }
}
