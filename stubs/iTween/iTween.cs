// Stand-in for iTween 2.0 (Bob Berkebile's tweening plugin for Unity): Hash, MoveTo, RotateBy, FadeTo and the enums EaseType and LoopType.
//
// As in iTween, a running tween is an iTween component on the object it animates, driven by the engine's frames
// in Update with Unity's scaled Time.deltaTime. The start values are taken when the tween starts (its Start, the
// frame after the call); after "time" seconds of frames the object is at the target. A new tween of the same kind
// (move, rotate, colour) on an object replaces the running one. At the end the method named "oncomplete" is sent
// (SendMessage, no receiver needed) to "oncompletetarget" (default: the animated object), with "oncompleteparams"
// as its value; with a loop type it is sent at the end of every pass.
//
// Keys (any case; int and double values count as float): MoveTo takes "x"/"y"/"z" (the other axes stay), or
// "position" (Vector3 or Transform), or "path" (Vector3[] or Transform[], followed as a Catmull-Rom spline; with
// "movetopath" true, the default, it first runs from where the object is to the first node), "islocal" (local
// position; default world). RotateBy takes "x"/"y"/"z" in full turns (0.5 = 180 degrees), around the world axes, or
// the object's own with "islocal". Both take "time" (seconds, default 1), "easetype" (EaseType or its name, default
// easeOutExpo), "looptype" (LoopType or its name, default none), "oncomplete", "oncompletetarget", "oncompleteparams".
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
    /// In iTween's order (the values of a serialized field are these indices).
    public enum EaseType
    {
        easeInQuad, easeOutQuad, easeInOutQuad,
        easeInCubic, easeOutCubic, easeInOutCubic,
        easeInQuart, easeOutQuart, easeInOutQuart,
        easeInQuint, easeOutQuint, easeInOutQuint,
        easeInSine, easeOutSine, easeInOutSine,
        easeInExpo, easeOutExpo, easeInOutExpo,
        easeInCirc, easeOutCirc, easeInOutCirc,
        linear, spring,
        easeInBounce, easeOutBounce, easeInOutBounce,
        easeInBack, easeOutBack, easeInOutBack,
        easeInElastic, easeOutElastic, easeInOutElastic,
        /// iTween has no curve for it in these tweens; it runs as linear.
        punch,
    }

    /// none: once; loop: starts over from the start; pingPong: runs back and forth.
    public enum LoopType { none, loop, pingPong }

    private enum Kind { Move, Rotate, Color }

    [NonSerialized] private bool launched, running, begun, reverse, isLocal;
    [NonSerialized] private Kind kind;
    [NonSerialized] private Hashtable args;
    [NonSerialized] private float time;
    [NonSerialized] private double elapsed;
    [NonSerialized] private EaseType easeType;
    [NonSerialized] private LoopType loopType;
    [NonSerialized] private Vector3 from, to;
    [NonSerialized] private Vector3[] spline;
    [NonSerialized] private Vector3 amount, applied;
    [NonSerialized] private float startAlpha, endAlpha;

    // ---- the calls ----

    /// A Hashtable of the key/value pairs given one after the other.
    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable(args.Length / 2);
        if (args.Length % 2 != 0)
        {
            Debug.LogError("Tween Error: Hash requires an even number of arguments!");
            return null;
        }
        for (int i = 0; i < args.Length - 1; i += 2) table.Add(args[i], args[i + 1]);
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Move); }

    public static void RotateBy(GameObject target, Hashtable args) { Launch(target, args, Kind.Rotate); }

    /// Fades to alpha over time seconds: the colour of the object's TextMesh, or else of its renderer's material;
    /// children too.
    public static void FadeTo(GameObject target, float alpha, float time)
    {
        if (target == null) return;
        Hashtable args = Hash("alpha", alpha, "time", time);
        foreach (Transform t in target.GetComponentsInChildren<Transform>(true)) Launch(t.gameObject, args, Kind.Color);
    }

    private static void Launch(GameObject target, Hashtable raw, Kind kind)
    {
        if (target == null) { Debug.LogError("iTween Error: no target object."); return; }
        Hashtable args = Clean(raw);
        foreach (iTween old in target.GetComponents<iTween>())
            if (old.running && old.kind == kind) old.Dispose();
        iTween tween = target.AddComponent<iTween>();
        if (tween == null) return;
        tween.kind = kind;
        tween.args = args;
        tween.time = Mathf.Max(0f, GetFloat(args, "time", 1f));
        tween.easeType = GetEnum(args, "easetype", EaseType.easeOutExpo);
        tween.loopType = GetEnum(args, "looptype", LoopType.none);
        tween.isLocal = GetBool(args, "islocal", false);
        tween.launched = tween.running = true;
    }

    // ---- the component ----

    private void Start()
    {
        if (running && !begun) Begin();
    }

    private void Update()
    {
        if (!launched) { Destroy(this); return; }   // a copy made by Instantiate
        if (!running) return;
        if (!begun) Begin();
        elapsed += Time.deltaTime;
        bool end = time <= 0f || elapsed + 1e-5 * Math.Max(1.0, time) >= time;
        float p = end ? 1f : (float)(elapsed / time);
        Apply(reverse ? 1f - p : p);
        if (end) Complete();
    }

    private void Begin()
    {
        begun = true;
        Vector3 current = isLocal ? transform.localPosition : transform.position;
        switch (kind)
        {
            case Kind.Move:
                from = to = current;
                object path = args["path"], position = args["position"];
                if (path != null) spline = MakeSpline(PathNodes(path), current, GetBool(args, "movetopath", true));
                else if (position is Transform pt) to = pt.position;
                else if (position is Vector3 pv) to = pv;
                else
                {
                    if (args.ContainsKey("x")) to.x = GetFloat(args, "x", 0f);
                    if (args.ContainsKey("y")) to.y = GetFloat(args, "y", 0f);
                    if (args.ContainsKey("z")) to.z = GetFloat(args, "z", 0f);
                }
                break;
            case Kind.Rotate:
                amount = new Vector3(GetFloat(args, "x", 0f), GetFloat(args, "y", 0f), GetFloat(args, "z", 0f)) * 360f;
                applied = Vector3.zero;
                break;
            case Kind.Color:
                startAlpha = GetAlpha();
                endAlpha = GetFloat(args, "alpha", GetFloat(args, "a", startAlpha));
                break;
        }
    }

    /// Puts the object where it is at p (0 to 1) of the way.
    private void Apply(float p)
    {
        // the ends exactly (some curves stop just short of 1), as iTween dials in the target at the end
        float f = p >= 1f ? 1f : p <= 0f ? 0f : Ease(easeType, p);
        switch (kind)
        {
            case Kind.Move:
                Vector3 pos = spline != null ? Interp(spline, Mathf.Clamp01(f)) : from + (to - from) * f;
                if (isLocal) transform.localPosition = pos;
                else transform.position = pos;
                break;
            case Kind.Rotate:
                Vector3 now = amount * f;
                Quaternion step = Quaternion.Euler(now - applied);
                if (isLocal) transform.localRotation = transform.localRotation * step;
                else transform.rotation = step * transform.rotation;
                applied = now;
                break;
            case Kind.Color:
                SetAlpha(startAlpha + (endAlpha - startAlpha) * f);
                break;
        }
    }

    private void Complete()
    {
        elapsed = 0;
        if (loopType == LoopType.none) Dispose();
        else if (loopType == LoopType.pingPong) reverse = !reverse;
        else Apply(0f);
        CallBack("oncomplete");
    }

    /// Stops the tween; the component goes at the end of the frame.
    private void Dispose()
    {
        running = false;
        Destroy(this);
    }

    private void CallBack(string name)
    {
        if (!(args[name] is string method)) return;
        GameObject target = args.ContainsKey(name + "target") ? args[name + "target"] as GameObject : gameObject;
        if (target == null) return;
        target.SendMessage(method, args[name + "params"], SendMessageOptions.DontRequireReceiver);
    }

    // ---- colour ----

    private float GetAlpha()
    {
        TextMesh text = GetComponent<TextMesh>();
        if (text != null) return text.color.a;
        Renderer r = GetComponent<Renderer>();
        return r != null ? r.material.color.a : 1f;
    }

    private void SetAlpha(float a)
    {
        TextMesh text = GetComponent<TextMesh>();
        if (text != null) { Color c = text.color; c.a = a; text.color = c; return; }
        Renderer r = GetComponent<Renderer>();
        if (r != null) { Color c = r.material.color; c.a = a; r.material.color = c; }
    }

    // ---- paths ----

    private static Vector3[] PathNodes(object path)
    {
        if (path is Vector3[] v) return v;
        if (path is Transform[] ts) return Array.ConvertAll(ts, t => t.position);
        if (path is IEnumerable<Vector3> e) return new List<Vector3>(e).ToArray();
        Debug.LogError("iTween Error: path must be a Vector3[] or a Transform[].");
        return new Vector3[0];
    }

    /// The control points of iTween's Catmull-Rom spline through the nodes (an extra point at each end).
    private static Vector3[] MakeSpline(Vector3[] nodes, Vector3 current, bool moveToPath)
    {
        var pts = new List<Vector3>(nodes);
        if (pts.Count == 0) pts.Add(current);
        if (moveToPath && current != pts[0]) pts.Insert(0, current);
        if (pts.Count == 1) pts.Add(pts[0]);
        var v = new Vector3[pts.Count + 2];
        pts.CopyTo(v, 1);
        int n = v.Length;
        v[0] = v[1] + (v[1] - v[2]);
        v[n - 1] = v[n - 2] + (v[n - 2] - v[n - 3]);
        if (v[1] == v[n - 2] && n > 4)
        {
            // a closed path: the ends continue into each other
            v[0] = v[n - 3];
            v[n - 1] = v[2];
        }
        return v;
    }

    private static Vector3 Interp(Vector3[] pts, float t)
    {
        int sections = pts.Length - 3;
        int i = Mathf.Min(Mathf.FloorToInt(t * sections), sections - 1);
        float u = t * sections - i;
        Vector3 a = pts[i], b = pts[i + 1], c = pts[i + 2], d = pts[i + 3];
        return 0.5f * ((-1f * a + 3f * b - 3f * c + d) * (u * u * u)
                     + (2f * a - 5f * b + 4f * c - d) * (u * u)
                     + (c - a) * u
                     + 2f * b);
    }

    // ---- arguments ----

    /// Keys in lower case; ints and doubles as floats (iTween's CleanArgs).
    private static Hashtable Clean(Hashtable raw)
    {
        var res = new Hashtable();
        if (raw == null) return res;
        foreach (DictionaryEntry e in raw)
        {
            object v = e.Value;
            if (v is int i) v = (float)i;
            else if (v is double d) v = (float)d;
            res[e.Key.ToString().ToLowerInvariant()] = v;
        }
        return res;
    }

    private static float GetFloat(Hashtable args, string key, float fallback)
    {
        object v = args[key];
        if (v is float f) return f;
        if (v is IConvertible c && !(v is string)) { try { return Convert.ToSingle(c); } catch (Exception) { } }
        return fallback;
    }

    private static bool GetBool(Hashtable args, string key, bool fallback)
    {
        object v = args[key];
        return v is bool b ? b : fallback;
    }

    private static T GetEnum<T>(Hashtable args, string key, T fallback) where T : struct
    {
        object v = args[key];
        if (v is T t) return t;
        if (v is string s && Enum.TryParse(s, true, out T parsed)) return parsed;
        return fallback;
    }

    // ---- easing (iTween's curves, from 0 at t = 0 to 1 at t = 1) ----

    private static float Ease(EaseType type, float t)
    {
        const float pi = Mathf.PI;
        switch (type)
        {
            case EaseType.easeInQuad: return t * t;
            case EaseType.easeOutQuad: return -t * (t - 2f);
            case EaseType.easeInOutQuad: t *= 2f; if (t < 1f) return 0.5f * t * t; t--; return -0.5f * (t * (t - 2f) - 1f);
            case EaseType.easeInCubic: return t * t * t;
            case EaseType.easeOutCubic: t--; return t * t * t + 1f;
            case EaseType.easeInOutCubic: t *= 2f; if (t < 1f) return 0.5f * t * t * t; t -= 2f; return 0.5f * (t * t * t + 2f);
            case EaseType.easeInQuart: return t * t * t * t;
            case EaseType.easeOutQuart: t--; return -(t * t * t * t - 1f);
            case EaseType.easeInOutQuart: t *= 2f; if (t < 1f) return 0.5f * t * t * t * t; t -= 2f; return -0.5f * (t * t * t * t - 2f);
            case EaseType.easeInQuint: return t * t * t * t * t;
            case EaseType.easeOutQuint: t--; return t * t * t * t * t + 1f;
            case EaseType.easeInOutQuint: t *= 2f; if (t < 1f) return 0.5f * t * t * t * t * t; t -= 2f; return 0.5f * (t * t * t * t * t + 2f);
            case EaseType.easeInSine: return 1f - (float)Math.Cos(t * pi / 2f);
            case EaseType.easeOutSine: return (float)Math.Sin(t * pi / 2f);
            case EaseType.easeInOutSine: return -0.5f * ((float)Math.Cos(pi * t) - 1f);
            case EaseType.easeInExpo: return (float)Math.Pow(2, 10 * (t - 1));
            case EaseType.easeOutExpo: return 1f - (float)Math.Pow(2, -10 * t);
            case EaseType.easeInOutExpo:
                t *= 2f;
                if (t < 1f) return 0.5f * (float)Math.Pow(2, 10 * (t - 1));
                t--; return 0.5f * (2f - (float)Math.Pow(2, -10 * t));
            case EaseType.easeInCirc: return 1f - (float)Math.Sqrt(1f - t * t);
            case EaseType.easeOutCirc: t--; return (float)Math.Sqrt(1f - t * t);
            case EaseType.easeInOutCirc:
                t *= 2f;
                if (t < 1f) return -0.5f * ((float)Math.Sqrt(1f - t * t) - 1f);
                t -= 2f; return 0.5f * ((float)Math.Sqrt(1f - t * t) + 1f);
            case EaseType.spring:
                t = Mathf.Clamp01(t);
                return ((float)Math.Sin(t * pi * (0.2f + 2.5f * t * t * t)) * (float)Math.Pow(1f - t, 2.2f) + t) * (1f + 1.2f * (1f - t));
            case EaseType.easeInBounce: return 1f - BounceOut(1f - t);
            case EaseType.easeOutBounce: return BounceOut(t);
            case EaseType.easeInOutBounce: return t < 0.5f ? (1f - BounceOut(1f - t * 2f)) * 0.5f : BounceOut(t * 2f - 1f) * 0.5f + 0.5f;
            case EaseType.easeInBack: { const float s = 1.70158f; return t * t * ((s + 1f) * t - s); }
            case EaseType.easeOutBack: { const float s = 1.70158f; t--; return t * t * ((s + 1f) * t + s) + 1f; }
            case EaseType.easeInOutBack:
            {
                const float s = 1.70158f * 1.525f;
                t *= 2f;
                if (t < 1f) return 0.5f * (t * t * ((s + 1f) * t - s));
                t -= 2f; return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
            }
            case EaseType.easeInElastic:
            {
                if (t <= 0f) return 0f;
                if (t >= 1f) return 1f;
                const float p = 0.3f, s = p / 4f;
                t -= 1f;
                return -((float)Math.Pow(2, 10 * t) * (float)Math.Sin((t - s) * (2f * pi) / p));
            }
            case EaseType.easeOutElastic:
            {
                if (t <= 0f) return 0f;
                if (t >= 1f) return 1f;
                const float p = 0.3f, s = p / 4f;
                return (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - s) * (2f * pi) / p) + 1f;
            }
            case EaseType.easeInOutElastic:
            {
                if (t <= 0f) return 0f;
                if (t >= 1f) return 1f;
                const float p = 0.3f, s = p / 4f;
                t = t * 2f - 1f;
                if (t < 0f) return -0.5f * ((float)Math.Pow(2, 10 * t) * (float)Math.Sin((t - s) * (2f * pi) / p));
                return (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - s) * (2f * pi) / p) * 0.5f + 1f;
            }
            default: return t;   // linear, punch
        }
    }

    private static float BounceOut(float t)
    {
        if (t < 1f / 2.75f) return 7.5625f * t * t;
        if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
        if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
        t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
    }
}
