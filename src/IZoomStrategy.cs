/*
 * Defines how a camera zooms in or out, bounded by a zoom limit.
 */
using UnityEngine;
public interface IZoomStrategy
{
    void ZoomIn(Camera cam, float delta, float nearZoomLimit);
    void ZoomOut(Camera cam, float delta, float farZoomLimit);
}
