using UnityEngine;

/// <summary>
/// Sits on the camera rig and moves, turns and zooms it from KeyboardInputManager's events while
/// enabled. Options scales the speeds from the main values the scene set.
/// </summary>
public class CameraManager : MonoBehaviour {
    public float lateralSpeed = 20f;
    public float inOustSpeed = 5f;
    public float rotateSpeed = 45f;
    public float startingZoom = 10f;
    public float nearZoomLimit = 5f;
    public float farZoomLimit = 20f;
    [HideInInspector] public float mainLateralSpeed;
    [HideInInspector] public float mainInQustSpeed;

    private IZoomStrategy zoomStrategy;
    private Camera cam;

    void Awake() {
        mainLateralSpeed = lateralSpeed;
        mainInQustSpeed = inOustSpeed;
        cam = Camera.main;
        zoomStrategy = new OrthographicZoomStrategy(cam, startingZoom);
    }

    void OnEnable() {
        KeyboardInputManager.OnMoveInput += UpdateFrameMove;
        KeyboardInputManager.OnRotateInput += UpdateFrameRotate;
        KeyboardInputManager.OnZoomInput += UpdateFrameZoom;
    }

    void OnDisable() {
        KeyboardInputManager.OnMoveInput -= UpdateFrameMove;
        KeyboardInputManager.OnRotateInput -= UpdateFrameRotate;
        KeyboardInputManager.OnZoomInput -= UpdateFrameZoom;
    }

    private void UpdateFrameMove(Vector3 moveVector) {
        Vector3 heading = transform.TransformDirection(moveVector);
        heading.y = 0f;
        transform.position += heading * lateralSpeed * Time.deltaTime;
    }

    private void UpdateFrameRotate(float rotateAmount) {
        transform.Rotate(Vector3.up, rotateAmount * rotateSpeed * Time.deltaTime, Space.World);
    }

    // Negative amounts (Z) zoom in, positive ones (X) zoom out.
    private void UpdateFrameZoom(float zoomAmount) {
        if (zoomAmount < 0f) {
            zoomStrategy.ZoomIn(cam, inOustSpeed * Time.deltaTime, nearZoomLimit);
        } else {
            zoomStrategy.ZoomOut(cam, inOustSpeed * Time.deltaTime, farZoomLimit);
        }
    }
}
