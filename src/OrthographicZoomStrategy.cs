/*
 * Zooms an orthographic camera by changing orthographicSize, clamped at the given limit: size 5,
 * delta 2 and near limit 4 give max(3, 4) = 4. At the limit, calls return early.
 */
using UnityEngine;

public class OrthographicZoomStrategy : IZoomStrategy {
    public OrthographicZoomStrategy(Camera cam, float startingZoom) {
        cam.orthographicSize = startingZoom;
    }

    public void ZoomIn(Camera cam, float delta, float nearZoomLimit) {
        if (cam.orthographicSize == nearZoomLimit) {
            return;
        }

        cam.orthographicSize = Mathf.Max(cam.orthographicSize - delta, nearZoomLimit);
    }

    public void ZoomOut(Camera cam, float delta, float farZoomLimit) {
        if (cam.orthographicSize == farZoomLimit) {
            return;
        }

        cam.orthographicSize = Mathf.Min(cam.orthographicSize + delta, farZoomLimit);
    }
}
