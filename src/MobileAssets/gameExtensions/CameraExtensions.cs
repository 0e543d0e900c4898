/*
 * Camera extension helpers: the origin of the ray the camera casts through a screen point, and the
 * camera's pixel width and height returned as floats.
 */
using UnityEngine;

public static class CameraExtensions
{
    public static Vector3 screenToWorldPosition( this Camera camera, Vector2 screenPosition )
    {
        return camera.ScreenPointToRay( screenPosition ).origin;
    }

    public static float GetScreenWidth( this Camera camera )
    {
        return camera.pixelWidth;
    }

    public static float GetScreenHeight( this Camera camera )
    {
        return camera.pixelHeight;
    }
}
