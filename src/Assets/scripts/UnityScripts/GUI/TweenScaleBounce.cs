using UnityEngine;

/**
 * @brief NGUI tween of the local scale, from "from" to "to" with a bounce
 *
 * Over duration the scale grows past "to" (by about a tenth of the way), then settles on it.
 */
[AddComponentMenu("NGUI/Tween/Scale Bounce")]
public class TweenScaleBounce : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    // how far the curve overshoots (the "back" easing constant; 1.70158 is about 10%)
    private const float OVERSHOOT = 1.70158f;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        transform.localScale = from + (to - from) * bounce(factor);
    }

    // 0 at 0, 1 at 1, above 1 in between near the end
    private static float bounce(float t)
    {
        t -= 1f;
        return t * t * ((OVERSHOOT + 1f) * t + OVERSHOOT) + 1f;
    }
}
