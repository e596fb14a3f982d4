/*
 * Drives the camera rig through simulated key presses over simulated frames and checks its
 * position, heading and orthographic zoom after each one. A scene holding an input manager, the
 * rig with a child main camera and an Options object is built first. The Options object is later
 * used to rescale the rig's speeds. Setting the time scale to zero at the end checks that held
 * keys no longer change the rig.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CameraTests
{
    // J4: W/A/S/D move the rig, Q/E turn it, Z/X zoom within limits; no input while paused; Options scales the speeds.
    [Fact]
    public void KeysMoveTurnAndZoomTheRigUntilPaused()
    {
        // Resets the shared play state so no keys, frames or time scale carry over from another
        // test.
        Play.Reset();
        CameraManager rig = null;
        Camera cam = null;
        Options options = null;
        Host.Load(() =>
        {
            // Creates the keyboard input component that the rig reads its axes from.
            new GameObject("Input").AddComponent<KeyboardInputManager>();
            rig = new GameObject("CameraRig").AddComponent<CameraManager>();
            // The tag lets Camera.main find this camera.
            var camObject = new GameObject("Main Camera") { tag = "MainCamera" };
            camObject.transform.SetParent(rig.transform, false);
            cam = camObject.AddComponent<Camera>();
            options = new GameObject("Options").AddComponent<Options>();
            // Disabling the component keeps Unity from calling its Start and Update, so it changes
            // the rig only through the direct SetCameraSpeed call below.
            options.enabled = false;
            // SetCameraSpeed writes to both the rig and this label, so both must be assigned.
            options.cameraManager = rig;
            options.cameraSpeedText = new GameObject("Speed").AddComponent<Text>();
        });
        // Before any input, the zoom already equals the rig's starting value.
        Assert.Equal(rig.startingZoom, cam.orthographicSize);

        // W alone moves it: the Vertical axis comes from the held key. A likewise through Horizontal.
        Input.SetKey(KeyCode.W, true);
        Play.Frames(10);
        Input.SetKey(KeyCode.W, false);
        // Ten frames at full speed give lateralSpeed times 0.2, so each frame is expected to last
        // 0.02 s.
        Assert.Equal(rig.lateralSpeed * 0.2f, rig.transform.position.z, 3);
        Input.SetKey(KeyCode.A, true);
        Play.Frames(10);
        Input.SetKey(KeyCode.A, false);
        Assert.Equal(-rig.lateralSpeed * 0.2f, rig.transform.position.x, 3);

        Input.SetKey(KeyCode.Q, true);
        Play.Frames(10);
        Input.SetKey(KeyCode.Q, false);
        // Q turns the rig toward positive yaw, at the same 0.2 s of travel.
        Assert.Equal(rig.rotateSpeed * 0.2f, rig.transform.eulerAngles.y, 2);

        // Turned, W moves along the rig's new heading, on the ground plane.
        var before = rig.transform.position;
        Input.SetKey(KeyCode.W, true);
        Play.Frames(1);
        Input.SetKey(KeyCode.W, false);
        var step = rig.transform.position - before;
        Assert.Equal(0f, step.y, 4);
        // After a turn of a small positive angle about y, forward has a positive sine and cosine,
        // so one W step raises both x and z.
        Assert.True(step.x > 0 && step.z > 0);

        float size = cam.orthographicSize;
        Input.SetKey(KeyCode.Z, true);
        Play.Frames(1);
        // One frame of Z shrinks the size by inOustSpeed times the frame time.
        Assert.Equal(size - rig.inOustSpeed * Play.Dt, cam.orthographicSize, 4);
        Play.Frames(200);
        Input.SetKey(KeyCode.Z, false);
        // Two hundred more frames would overshoot, so the size stops exactly at nearZoomLimit.
        Assert.Equal(rig.nearZoomLimit, cam.orthographicSize);

        // Options doubles the speeds from the ones the scene set.
        options.SetCameraSpeed(2f);
        // The factor multiplies the stored scene speeds, not the current ones, so calling it again
        // does not compound.
        Assert.Equal(rig.mainInQustSpeed * 2f, rig.inOustSpeed);
        Assert.Equal(rig.mainLateralSpeed * 2f, rig.lateralSpeed);
        Input.SetKey(KeyCode.X, true);
        Play.Frames(1);
        // X widens from the near limit at the doubled speed.
        Assert.Equal(rig.nearZoomLimit + rig.mainInQustSpeed * 2f * Play.Dt, cam.orthographicSize, 4);
        Play.Frames(200);
        Assert.Equal(rig.farZoomLimit, cam.orthographicSize);
        Input.SetKey(KeyCode.X, false);

        Time.timeScale = 0f;
        var pos = rig.transform.position;
        var rot = rig.transform.eulerAngles.y;
        Input.SetKey(KeyCode.W, true);
        Input.SetKey(KeyCode.Q, true);
        Input.SetKey(KeyCode.Z, true);
        Play.Frames(10);
        Assert.Equal(pos, rig.transform.position);
        Assert.Equal(rot, rig.transform.eulerAngles.y);
        // Z would shrink the view, so the size staying at farZoomLimit shows zoom input is ignored
        // at time scale zero.
        Assert.Equal(rig.farZoomLimit, cam.orthographicSize);
    }
}
