using UnityEngine;

public static class CameraExtensions
{
    public static Vector3 screenToWorldPosition( this Camera camera, Vector2 screenPosition )
    {
        return camera.ScreenPointToRay( screenPosition ).origin;
    }
}
