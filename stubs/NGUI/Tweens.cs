// Stand-in for NGUI 2.x (Tasharen Entertainment's UI plugin): the animators IgnoreTimeScale, UITweener, TweenColor, SpringPosition and SpringPanel.
//
// They run in Update, on the engine's frames. Time: a component counts from the frame after it was enabled (a
// frame in which it was enabled adds nothing); tweeners and SpringPanel take real time (Time.timeScale does
// not slow them), SpringPosition takes game time, as in NGUI.
using System;
using UnityEngine;

/// Base of the NGUI animators: the seconds that passed since the last frame, in real or game time.
public class IgnoreTimeScale : MonoBehaviour
{
    [NonSerialized] private int mLastFrame = -1;
    [NonSerialized] private float mLastRealTime;

    protected virtual void OnEnable()
    {
        mLastFrame = Time.frameCount;
        mLastRealTime = Time.realtimeSinceStartup;
    }

    /// Seconds since the previous call in an earlier frame, or since OnEnable; 0 for a second call in one frame.
    /// Real time unless scaled, when it is Time.deltaTime.
    protected float UpdateDelta(bool scaled)
    {
        if (Time.frameCount == mLastFrame) return 0f;
        mLastFrame = Time.frameCount;
        float rt = Time.realtimeSinceStartup, last = mLastRealTime;
        mLastRealTime = rt;
        if (scaled) return Time.deltaTime;
        return Time.timeScale > 0f ? Time.deltaTime / Time.timeScale : Mathf.Max(0f, rt - last);
    }

    protected float UpdateRealTimeDelta() { return UpdateDelta(false); }
}

/// Base of the tweens: a factor that runs from 0 to 1 over duration seconds (then, by style, stops, starts over or
/// turns back), shaped by method and handed to OnUpdate every frame. A tween that ends (style Once) disables itself.
public abstract class UITweener : IgnoreTimeScale
{
    public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut }
    public enum Style { Once, Loop, PingPong }

    public Method method = Method.Linear;
    public Style style = Style.Once;
    /// Real time (the default) or game time.
    public bool ignoreTimeScale = true;
    /// Seconds from 0 to 1.
    public float duration = 1f;

    [NonSerialized] private float mFactor;
    [NonSerialized] private float mDirection = 1f;

    /// The factor before method shapes it: 0 at the start, 1 at the end.
    public float tweenFactor { get { return mFactor; } }

    private void Update()
    {
        float delta = UpdateDelta(!ignoreTimeScale);
        float amountPerDelta = duration > 0f ? 1f / duration : 1000f;
        mFactor += amountPerDelta * delta * mDirection;
        const float eps = 1e-5f;

        if (style == Style.Loop)
        {
            if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
        }
        else if (style == Style.PingPong)
        {
            if (mFactor > 1f) { mFactor = 1f - (mFactor - Mathf.Floor(mFactor)); mDirection = -mDirection; }
            else if (mFactor < 0f) { mFactor = -mFactor; mFactor -= Mathf.Floor(mFactor); mDirection = -mDirection; }
        }

        if (style == Style.Once && (mFactor >= 1f - eps && mDirection > 0f || mFactor <= eps && mDirection < 0f))
        {
            mFactor = mDirection > 0f ? 1f : 0f;
            Sample(mFactor, true);
            // Nothing is told that the tween ended. NGUI's UITweener also calls its onFinished
            // delegate and the eventReceiver's callWhenFinished here.
            enabled = false;
        }
        else Sample(mFactor, false);
    }

    /// Applies the factor now, shaped by method.
    public void Sample(float factor, bool isFinished)
    {
        float val = Mathf.Clamp01(factor);
        switch (method)
        {
            case Method.EaseIn: val = 1f - (float)Math.Sin(0.5 * Math.PI * (1f - val)); break;
            case Method.EaseOut: val = (float)Math.Sin(0.5 * Math.PI * val); break;
            case Method.EaseInOut: val = val - (float)(Math.Sin(val * 2.0 * Math.PI) / (2.0 * Math.PI)); break;
            case Method.BounceIn: val = BounceLogic(val); break;
            case Method.BounceOut: val = 1f - BounceLogic(1f - val); break;
        }
        OnUpdate(val, isFinished);
    }

    private static float BounceLogic(float val)
    {
        if (val < 0.363636f) val = 7.5685f * val * val;
        else if (val < 0.727272f) { val -= 0.545454f; val = 7.5625f * val * val + 0.75f; }
        else if (val < 0.90909f) { val -= 0.818181f; val = 7.5625f * val * val + 0.9375f; }
        else { val -= 0.9545454f; val = 7.5625f * val * val + 0.984375f; }
        return val;
    }

    /// Back to the start (factor 0, or 1 when playing backwards), applied at once; the next frames play it again.
    public void Reset()
    {
        mFactor = mDirection < 0f ? 1f : 0f;
        Sample(mFactor, false);
    }

    /// The factor, shaped, to apply (from 0 to 1).
    protected abstract void OnUpdate(float factor, bool isFinished);
}

/// Tweens the colour of the first widget on or under its object (or, with no widget, of its renderer's material).
public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    [NonSerialized] private UIWidget mWidget;
    [NonSerialized] private bool mFound;

    public Color color
    {
        get
        {
            Find();
            if (mWidget != null) return mWidget.color;
            // A Light is ignored here. NGUI's TweenColor also reads and tweens the colour of a
            // light on the object.
            return renderer != null ? renderer.material.color : Color.black;
        }
        set
        {
            Find();
            if (mWidget != null) mWidget.color = value;
            else if (renderer != null) renderer.material.color = value;
        }
    }

    private void Find()
    {
        if (mFound && mWidget != null) return;
        mWidget = GetComponentInChildren<UIWidget>();
        mFound = true;
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        color = new Color(from.r + (to.r - from.r) * factor, from.g + (to.g - from.g) * factor,
                          from.b + (to.b - from.b) * factor, from.a + (to.a - from.a) * factor);
    }
}

/// Pulls the object's local position (or world position) towards target like a spring, every frame, and disables
/// itself once there (within 0.1% of the distance it had to go).
public class SpringPosition : IgnoreTimeScale
{
    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    public bool worldSpace = false;
    public bool ignoreTimeScale = false;

    [NonSerialized] private float mThreshold;

    protected override void OnEnable()
    {
        base.OnEnable();
        mThreshold = 0f;
    }

    private void Update()
    {
        float delta = UpdateDelta(!ignoreTimeScale);
        Vector3 current = worldSpace ? transform.position : transform.localPosition;
        if (mThreshold == 0f) mThreshold = (target - current).magnitude * 0.001f;
        current = NGUIMath.SpringLerp(current, target, strength, delta);
        if (mThreshold >= (target - current).magnitude)
        {
            current = target;
            enabled = false;
        }
        if (worldSpace) transform.position = current;
        else transform.localPosition = current;
    }
}

/// Scrolls a panel: pulls its local position towards target like a spring, in real time, and disables itself
/// once there (within 0.5% of the distance).
[RequireComponent(typeof(UIPanel))]
public class SpringPanel : IgnoreTimeScale
{
    public Vector3 target = Vector3.zero;
    public float strength = 10f;

    [NonSerialized] private float mThreshold;

    private void Update()
    {
        float delta = UpdateRealTimeDelta();
        Vector3 current = transform.localPosition;
        if (mThreshold == 0f) mThreshold = (target - current).magnitude * 0.005f;
        Vector3 after = NGUIMath.SpringLerp(current, target, strength, delta);
        if (mThreshold >= (after - target).magnitude)
        {
            after = target;
            enabled = false;
        }
        // Only the position moves here. NGUI's SpringPanel also moves the panel's clipRange back
        // by the same amount, so the clipped area stays put, and it updates a UIDraggablePanel's
        // scroll bars.
        transform.localPosition = after;
    }

    /// Starts (or retargets) the spring on the panel's object.
    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null) sp = go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.mThreshold = 0f;
        sp.enabled = true;
        return sp;
    }
}
