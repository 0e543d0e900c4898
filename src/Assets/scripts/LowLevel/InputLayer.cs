/*
 * Follows one finger across frames in Update, keeping the object the touch began on, its start
 * point and time, and whether it slid off or long-pressed; hitTest picks the object through the
 * registered cameras, and send delivers each message. A click waits in lastClick for up to
 * DOUBLE_CLICK_TIME, so that a second click on the same object can become a double click. The
 * waiting single click is released at the top of Update, even while input is disabled or no finger
 * is down. Cameras must be added with addCamera before touches reach anything.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/**
 * @brief turns touches into messages to the object that was touched
 *
 * Each registered camera sees the colliders of one layer; the cameras are asked from the highest input depth
 * down, and the first collider hit gets (through SendMessageUpwards) OnTouchBegin, OnTouchLeft when the finger
 * slides off, OnTouchLongPress, OnTouchEnd, OnTouchClick when it lifts where it began, and then
 * OnTouchDoubleClick for a second click soon after or OnTouchSingleClick when none follows.
 */
public class InputLayer : MonoBehaviour
{
    public class Hit
    {
        public GameObject gameObject;
        public Camera camera;
        public Vector3 point;

        public override string ToString()
        {
            return string.Format("[hit {0} at {1}]", gameObject != null ? gameObject.name : "-", point);
        }
    }

    private class InputCamera
    {
        public Camera camera;
        public int layer;
        public int depth;
    }

    /// <summary>
    /// Both are in seconds and are compared with differences of Time.time.
    /// </summary>
    public const float DOUBLE_CLICK_TIME = 0.3f;
    public const float LONG_PRESS_TIME = 0.8f;

    /// <summary>
    /// Set by the last InputLayer to wake; OnDestroy clears it only if it still points at the
    /// object being destroyed.
    /// </summary>
    public static InputLayer instance;

    private readonly List<InputCamera> cameras = new List<InputCamera>();
    private bool active = true;

    private Hit touchHit;
    private Vector2 touchStart;
    private float touchStartTime;
    private bool touchLeft;
    private bool longPressed;
    private Hit lastClick;
    private float lastClickTime;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public void addCamera(Camera camera, int layer)
    {
        addCamera(camera, layer, 0);
    }

    /// <summary>
    /// Adding a camera again replaces its earlier entry, so each camera is listed at most once. The
    /// depth orders the search in hitTest: if a camera at depth 1 and one at depth 0 both hit
    /// something, the depth 1 camera's object wins.
    /// </summary>
    public void addCamera(Camera camera, int layer, int depth)
    {
        removeCamera(camera);
        cameras.Add(new InputCamera { camera = camera, layer = layer, depth = depth });
    }

    public void removeCamera(Camera camera)
    {
        cameras.RemoveAll(c => c.camera == camera);
    }

    /// <summary>
    /// Returns the first registered camera for that layer, or null when none sees it.
    /// </summary>
    public Camera findCameraByLayerNr(int layer)
    {
        var found = cameras.FirstOrDefault(c => c.layer == layer);
        return found != null ? found.camera : null;
    }

    public bool isActive()
    {
        return active;
    }

    public void enableInput()
    {
        active = true;
    }

    /// <summary>
    /// Dropping touchHit means a touch in progress gets no further messages, even after
    /// enableInput, until a new touch begins.
    /// </summary>
    public void disableInput()
    {
        active = false;
        touchHit = null;
    }

    /// <summary>
    /// Disabled cameras, destroyed cameras and cameras on inactive objects are skipped. Each ray is
    /// masked to its camera's one layer with 1 &lt;&lt; layer; layer 8, for example, gives the mask
    /// 256. Cameras of equal depth keep the order in which they were added.
    /// </summary>
    private Hit hitTest(Vector2 screenPosition)
    {
        foreach (var entry in cameras.OrderByDescending(c => c.depth))
        {
            if (entry.camera == null || !entry.camera.enabled || !entry.camera.gameObject.activeInHierarchy)
            {
                continue;
            }
            RaycastHit raycastHit;
            if (Physics.Raycast(entry.camera.ScreenPointToRay(screenPosition), out raycastHit, Mathf.Infinity, 1 << entry.layer))
            {
                return new Hit { gameObject = raycastHit.collider.gameObject, camera = entry.camera, point = raycastHit.point };
            }
        }
        return null;
    }

    /// <summary>
    /// SendMessageUpwards also reaches the object's parents, so a parent can react to taps on its
    /// children.
    /// </summary>
    private static void send(Hit hit, string message)
    {
        if (hit.gameObject != null)
        {
            hit.gameObject.SendMessageUpwards(message, hit, SendMessageOptions.DontRequireReceiver);
        }
    }

    private void Update()
    {
        // A click that no second click followed within DOUBLE_CLICK_TIME becomes a single click.
        if (lastClick != null && Time.time - lastClickTime > DOUBLE_CLICK_TIME)
        {
            send(lastClick, "OnTouchSingleClick");
            lastClick = null;
        }
        if (!active || Input.touchCount == 0)
        {
            return;
        }

        // Only the first touch counts; any other finger is ignored.
        var touch = Input.GetTouch(0);
        switch (touch.phase)
        {
        case TouchPhase.Began:
            touchHit = hitTest(touch.position);
            touchStart = touch.position;
            touchStartTime = Time.time;
            touchLeft = false;
            longPressed = false;
            if (touchHit != null)
            {
                send(touchHit, "OnTouchBegin");
            }
            break;
        case TouchPhase.Moved:
        case TouchPhase.Stationary:
            // Once the finger has slid off, the touch gets no more messages, not even at its end.
            if (touchHit == null || touchLeft)
            {
                break;
            }
            var over = hitTest(touch.position);
            if (over == null || over.gameObject != touchHit.gameObject)
            {
                touchLeft = true;
                // OnTouchLeft is sent without the Hit argument.
                touchHit.gameObject.SendMessageUpwards("OnTouchLeft", SendMessageOptions.DontRequireReceiver);
            }
            else if (!longPressed && Time.time - touchStartTime > LONG_PRESS_TIME)
            {
                longPressed = true;
                send(touchHit, "OnTouchLongPress");
            }
            break;
        case TouchPhase.Ended:
            if (touchHit == null || touchLeft)
            {
                touchHit = null;
                break;
            }
            // When the finger lifts over nothing, OnTouchEnd goes to the object the touch began
            // on.
            var end = hitTest(touch.position) ?? touchHit;
            send(end, "OnTouchEnd");
            // A click needs the same object at both ends, no long press, and a movement within the
            // click distance in pixels.
            bool clicked = end.gameObject == touchHit.gameObject && !longPressed
                && (touch.position - touchStart).magnitude <= ApplicationDefines.clickTouchMaxDistanceInPx();
            if (clicked)
            {
                send(end, "OnTouchClick");
                // Both clicks have already sent OnTouchClick, so a receiver sees two clicks before
                // the double click.
                if (lastClick != null && lastClick.gameObject == end.gameObject)
                {
                    send(end, "OnTouchDoubleClick");
                    lastClick = null;
                }
                else
                {
                    // A click on another object first releases the pending click as a single
                    // click.
                    if (lastClick != null)
                    {
                        send(lastClick, "OnTouchSingleClick");
                    }
                    lastClick = end;
                    lastClickTime = Time.time;
                }
            }
            touchHit = null;
            break;
        // A cancelled touch sends nothing, not even OnTouchEnd.
        case TouchPhase.Canceled:
            touchHit = null;
            break;
        }
    }
}
