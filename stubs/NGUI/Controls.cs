// Stand-in for NGUI 2.x (Tasharen Entertainment's UI plugin): the controls UICheckbox, UITable, UIPanel, UIButton, UIButtonMessage, the event camera UICamera and the helper NGUITools.
//
// UIButtonMessage and UICheckbox react to two messages. OnClick comes from UICamera, NGUI's own event camera, as in
// NGUI: views such as the rules take their taps this way while they switch the game's InputLayer off. OnTouchClick
// is the game's InputLayer message (sent upwards from the collider hit), for widgets on a layer an InputLayer camera
// sees. InputLayer is a game class, so that handler takes the hit as an object: the engine's SendMessage hands the
// value to the method's one parameter, and any hit fits an object. A layer should be seen by one of the two only.
using System;
using System.Collections.Generic;
using UnityEngine;

/// A checkbox (NGUI 2.x; UIToggle in NGUI 3). In a radio group (radioButtonRoot) checking one unchecks the others.
public class UICheckbox : MonoBehaviour
{
    /// Shown (alpha 1) when checked, hidden (alpha 0) when not.
    public UISprite checkSprite;
    /// The state it takes at Start.
    public bool startsChecked = true;
    /// The checkboxes under this transform form a radio group.
    public Transform radioButtonRoot;

    [NonSerialized] private bool mChecked = true;
    [NonSerialized] private bool mStarted;

    public bool isChecked
    {
        get { return mChecked; }
        // A checked radio button cannot be unchecked directly: checking another one does that.
        set { if (radioButtonRoot == null || value || !mStarted) Set(value); }
    }

    private void Start()
    {
        mChecked = !startsChecked;
        mStarted = true;
        Set(startsChecked);
    }

    /// A tap toggles it.
    private void OnClick()
    {
        if (enabled) isChecked = !isChecked;
    }

    private void OnTouchClick(object hit) { OnClick(); }

    private void Set(bool state)
    {
        if (!mStarted)
        {
            mChecked = state;
            startsChecked = state;
            ShowCheck(state);
            return;
        }
        if (mChecked == state) return;
        if (radioButtonRoot != null && state)
            foreach (UICheckbox cb in radioButtonRoot.GetComponentsInChildren<UICheckbox>(true))
                if (cb != this && cb.radioButtonRoot == radioButtonRoot) cb.Set(false);
        mChecked = state;
        ShowCheck(state);
    }

    private void ShowCheck(bool state)
    {
        if (checkSprite == null) return;
        Color c = checkSprite.color;
        c.a = state ? 1f : 0f;
        checkSprite.color = c;
    }
}

/// Lays its children out in a grid, as NGUI's table does: each cell as large as the widgets under the child,
/// columns as wide as their widest cell, rows as high as their highest. columns = 0 puts all in one row.
public class UITable : MonoBehaviour
{
    public enum Direction { Down, Up }

    public int columns = 0;
    public Direction direction = Direction.Down;
    /// Space around every cell, in pixels.
    public Vector2 padding = Vector2.zero;
    /// Children in name order rather than in hierarchy order.
    public bool sorted = false;
    /// Inactive children take no cell.
    public bool hideInactive = true;

    [NonSerialized] private bool mStarted, mReposition;

    /// The children that get a cell, in order.
    public List<Transform> children
    {
        get
        {
            var list = new List<Transform>();
            foreach (Transform child in transform)
                if (child != null && (!hideInactive || child.gameObject.activeInHierarchy)) list.Add(child);
            if (sorted) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
            return list;
        }
    }

    private void Start()
    {
        mStarted = true;
        Reposition();
    }

    private void LateUpdate()
    {
        if (mReposition) Reposition();
    }

    /// Positions the children now; before the table's Start, at its Start.
    public void Reposition()
    {
        if (!mStarted) { mReposition = true; return; }
        mReposition = false;
        List<Transform> list = children;
        if (list.Count > 0) RepositionVariableSize(list);
    }

    private void RepositionVariableSize(List<Transform> list)
    {
        int rows = columns > 0 ? list.Count / columns + 1 : 1;
        int cols = columns > 0 ? columns : list.Count;
        var bounds = new Box[rows, cols];
        var colBounds = new Box[cols];
        var rowBounds = new Box[rows];

        int x = 0, y = 0;
        foreach (Transform t in list)
        {
            Box b = NGUIMath.RelativeWidgetBounds(t);
            Vector3 scale = t.localScale;
            b = new Box(Vector3.Scale(b.min, scale), Vector3.Scale(b.max, scale));
            bounds[y, x] = b;
            colBounds[x].Encapsulate(b);
            rowBounds[y].Encapsulate(b);
            if (++x >= columns && columns > 0) { x = 0; ++y; }
        }

        float xOffset = 0f, yOffset = 0f;
        x = y = 0;
        foreach (Transform t in list)
        {
            Box b = bounds[y, x], bc = colBounds[x], br = rowBounds[y];
            Vector3 pos = t.localPosition;
            pos.x = xOffset + b.extents.x - b.center.x;
            pos.x += b.min.x - bc.min.x + padding.x;
            float rowFit = (b.max.y - b.min.y - br.max.y + br.min.y) * 0.5f;
            if (direction == Direction.Down)
            {
                pos.y = -yOffset - b.extents.y - b.center.y;
                pos.y += rowFit - padding.y;
            }
            else
            {
                pos.y = yOffset + b.extents.y - b.center.y;
                pos.y -= rowFit - padding.y;
            }
            xOffset += bc.max.x - bc.min.x + padding.x * 2f;
            t.localPosition = pos;
            if (++x >= columns && columns > 0)
            {
                x = 0;
                ++y;
                xOffset = 0f;
                yOffset += br.max.y - br.min.y + padding.y * 2f;
            }
        }
    }
}

/// Groups the widgets drawn together; nothing to draw here.
public class UIPanel : MonoBehaviour { }

/// The button look (colours on hover and press); nothing to draw here.
public class UIButton : MonoBehaviour { }

/// Sends a message when tapped: functionName goes to target (or to its own object), with the button's object as the value.
public class UIButtonMessage : MonoBehaviour
{
    public GameObject target;
    public string functionName;

    /// Public here (NGUI 2.x has it private): the game also calls it as an Action (ClickByKey).
    public void Send()
    {
        if (string.IsNullOrEmpty(functionName)) return;
        if (target == null) target = gameObject;
        target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }

    /// A tap through UICamera.
    private void OnClick()
    {
        if (enabled) Send();
    }

    /// The game's tap message (InputLayer.Hit, taken as an object).
    private void OnTouchClick(object hit) { OnClick(); }
}

/// NGUI's event camera, on a camera that draws widgets: a touch that begins and ends on the same collider of a layer
/// the camera sees (and eventReceiverMask allows), without moving further than touchClickThreshold pixels, sends
/// OnClick to that collider's object. Of several UICameras the one of the highest depth that hits something wins.
[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour
{
    public int eventReceiverMask = -1;
    public float touchClickThreshold = 40f;

    private static readonly List<UICamera> list = new List<UICamera>();
    private static int mFrame = -1;
    private static GameObject mPressed;
    private static Vector2 mStart;

    private void OnEnable() { list.Add(this); }
    private void OnDisable() { list.Remove(this); }

    /// The object under the screen point, from the UICamera of the highest depth that hits one.
    private static GameObject Raycast(Vector2 point)
    {
        var cameras = list.FindAll(ui => ui != null && ui.enabled && ui.GetComponent<Camera>().enabled);
        cameras.Sort((a, b) => b.GetComponent<Camera>().depth.CompareTo(a.GetComponent<Camera>().depth));
        foreach (UICamera ui in cameras)
        {
            Camera cam = ui.GetComponent<Camera>();
            RaycastHit hit;
            if (Physics.Raycast(cam.ScreenPointToRay(point), out hit, Mathf.Infinity, cam.cullingMask & ui.eventReceiverMask))
                return hit.collider.gameObject;
        }
        return null;
    }

    private void Update()
    {
        if (mFrame == Time.frameCount || Input.touchCount == 0) return;
        mFrame = Time.frameCount;
        Touch touch = Input.GetTouch(0);
        if (touch.phase == TouchPhase.Began)
        {
            mPressed = Raycast(touch.position);
            mStart = touch.position;
        }
        else if (touch.phase == TouchPhase.Ended && mPressed != null)
        {
            GameObject pressed = mPressed;
            mPressed = null;
            if ((touch.position - mStart).magnitude <= touchClickThreshold && Raycast(touch.position) == pressed)
                pressed.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        }
        else if (touch.phase == TouchPhase.Canceled) mPressed = null;
    }
}

/// NGUI's helpers for building widgets from code.
public static class NGUITools
{
    /// A new child object of parent holding a UISprite of the atlas: drawn above the widgets already under parent,
    /// 100 x 100 until MakePixelPerfect, on the parent's layer.
    public static UISprite AddSprite(GameObject go, UIAtlas atlas, string spriteName)
    {
        int depth = -1;
        if (go != null) foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>()) depth = Mathf.Max(depth, w.depth);
        var child = new GameObject("Sprite");
        if (go != null)
        {
            Transform t = child.transform;
            t.parent = go.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            child.layer = go.layer;
        }
        UISprite sprite = child.AddComponent<UISprite>();
        sprite.depth = depth + 1;
        child.transform.localScale = new Vector3(100f, 100f, 1f);
        sprite.atlas = atlas;
        sprite.spriteName = spriteName;
        return sprite;
    }
}

/// An axis-aligned box; the default one is the point at the origin, which Encapsulate then grows (as Unity's Bounds do).
internal struct Box
{
    public Vector3 min, max;
    public Box(Vector3 min, Vector3 max) { this.min = min; this.max = max; }
    public Vector3 center { get { return (min + max) * 0.5f; } }
    public Vector3 extents { get { return (max - min) * 0.5f; } }
    public void Encapsulate(Vector3 p)
    {
        min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
        max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
    }
    public void Encapsulate(Box b) { Encapsulate(b.min); Encapsulate(b.max); }
}

internal static class NGUIMath
{
    /// The box around every widget under child (itself included, active objects only) in child's own space,
    /// or the point at the origin when there is none.
    public static Box RelativeWidgetBounds(Transform child)
    {
        UIWidget[] widgets = child.GetComponentsInChildren<UIWidget>();
        if (widgets.Length == 0) return new Box(Vector3.zero, Vector3.zero);
        bool first = true;
        Box box = default(Box);
        foreach (UIWidget w in widgets)
        {
            Vector2 size = w.relativeSize, offset = w.pivotOffset;
            float left = offset.x * size.x, top = offset.y * size.y;
            Vector3[] corners =
            {
                new Vector3(left, top - size.y, 0f), new Vector3(left, top, 0f),
                new Vector3(left + size.x, top, 0f), new Vector3(left + size.x, top - size.y, 0f),
            };
            foreach (Vector3 c in corners)
            {
                Vector3 p = child.InverseTransformPoint(w.transform.TransformPoint(c));
                if (first) { box = new Box(p, p); first = false; }
                else box.Encapsulate(p);
            }
        }
        return box;
    }

    /// NGUI's spring: the share of the way to go after deltaTime at that strength (per millisecond, 0.1% per unit of strength).
    public static float SpringLerp(float strength, float deltaTime)
    {
        if (deltaTime > 1f) deltaTime = 1f;
        int ms = Mathf.RoundToInt(deltaTime * 1000f);
        float perMs = Mathf.Clamp01(0.001f * strength);
        return 1f - (float)Math.Pow(1f - perMs, ms);
    }

    public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
    {
        float f = SpringLerp(strength, deltaTime);
        return from + (to - from) * f;
    }
}
