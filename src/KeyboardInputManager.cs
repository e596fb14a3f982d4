/*
 * Each frame while timeScale is above zero, turns held keys into static events. W/S and A/D send
 * the Vertical or Horizontal axis along forward or right, Q and E rotate by +1 or -1, and Z and X
 * zoom by -1 or +1.
 */
using UnityEngine;

public class KeyboardInputManager : InputManager {
    public static event MoveInputHandler OnMoveInput;
    public static event RotateInputHandler OnRotateInput;
    public static event ZoomInputHandler OnZoomInput;

    void Update() {
        if(Time.timeScale > 0) {
            // W and S share one expression because the axis value carries the sign; holding both
            // raises the event twice in one frame.
            if (Input.GetKey(KeyCode.W)) {
                OnMoveInput?.Invoke(Vector3.forward * Input.GetAxis("Vertical"));
            }
            if (Input.GetKey(KeyCode.S)) {
                OnMoveInput?.Invoke(Vector3.forward * Input.GetAxis("Vertical"));
            }
    
            if (Input.GetKey(KeyCode.A)) {
                OnMoveInput?.Invoke(Vector3.right * Input.GetAxis("Horizontal"));
            }
            if (Input.GetKey(KeyCode.D)) {
                OnMoveInput?.Invoke(Vector3.right * Input.GetAxis("Horizontal"));
            }
            // roate
            if (Input.GetKey(KeyCode.E)) {
                OnRotateInput?.Invoke(-1f);
            }
            if (Input.GetKey(KeyCode.Q)) {
                OnRotateInput?.Invoke(1f);
            }
    
            // zoom
            if (Input.GetKey(KeyCode.Z)) {
                OnZoomInput?.Invoke(-1f);
            }
            if (Input.GetKey(KeyCode.X)) {
                OnZoomInput?.Invoke(1f);
            }
        }
        
    }
}
