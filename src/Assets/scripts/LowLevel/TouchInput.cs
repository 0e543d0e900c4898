using UnityEngine;

/** @brief the touches of this frame, as the game reads them */
public static class TouchInput
{
    public struct Touch
    {
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public static int touchCount
    {
        get { return Input.touchCount; }
    }

    public static Touch GetTouch(int index)
    {
        var touch = Input.GetTouch(index);
        return new Touch { position = touch.position, deltaPosition = touch.deltaPosition, phase = touch.phase };
    }
}
