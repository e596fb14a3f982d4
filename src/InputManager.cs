using UnityEngine;

/// <summary>
/// Declares the delegate signatures for camera move, rotate and zoom events that subclasses raise.
/// </summary>
public abstract class InputManager : MonoBehaviour {
    // Move Input Stuff
    public delegate void MoveInputHandler(Vector3 moveVector);

    // Rotate Input Stuff
    public delegate void RotateInputHandler(float rotateAmount);

    // Zoom Input Stuff
    public delegate void ZoomInputHandler(float zoomAmount);
}
