/*
 * Slides the object between two local positions over animationTime seconds. Awake puts it at
 * awayPosition, and each toggle flips the target and restarts the move from wherever the object
 * is.
 */
using System.Collections;
using UnityEngine;

/** @brief moves its object between an away position and its base position and back, one way per toggle */
public class PositionPingPong : MonoBehaviour
{
    public Vector3 basePosition;
    public Vector3 awayPosition;
    public float animationTime = 0.5f;

    /// <summary>
    /// This starts false, which matches the away position that Awake sets.
    /// </summary>
    private bool atBase;

    private void Awake()
    {
        transform.localPosition = awayPosition;
    }

    public bool isAtBase()
    {
        return atBase;
    }

    public void toggle()
    {
        atBase = !atBase;
        // A second quick toggle turns back from the current position instead of running two moves
        // at once.
        StopAllCoroutines();
        StartCoroutine(move(atBase ? basePosition : awayPosition));
    }

    private IEnumerator move(Vector3 target)
    {
        Vector3 start = transform.localPosition;
        float startTime = Time.time;
        while (Time.time - startTime < animationTime)
        {
            transform.localPosition = Vector3.Lerp(start, target, (Time.time - startTime) / animationTime);
            yield return null;
        }
        // The loop ends before the fraction reaches 1, so this snaps exactly onto the target.
        transform.localPosition = target;
    }
}
