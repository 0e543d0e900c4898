using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/**
 * @brief a card in the card band (the flow): it sits index gaps beside the band's centre and glides there;
 * the static methods move the whole band
 */
public class Flow : MonoBehaviour
{
    /** @brief the place in the band: 0 is the centre, 1 the next card to the right */
    public float index;
    public Vector3 basePosition;
    public float depth;
    public float gapSize;
    public float speed = 10f;

    private float target;
    private bool hasTarget;

    private static IEnumerable<Flow> all()
    {
        return FindObjectsOfType(typeof(Flow)).Cast<Flow>();
    }

    private Vector3 positionAt(float place)
    {
        // z grows with distance from the centre, so outer cards sit deeper. Place -2 with gapSize
        // 1.5 gives x -3 and z depth+2.
        return basePosition + new Vector3(place * gapSize, 0, depth + Mathf.Abs(place));
    }

    /** @brief glides to the place */
    public void moveTo(float place)
    {
        target = place;
        hasTarget = true;
    }

    private void Start()
    {
        // A moveTo made before Start keeps its target; otherwise the card rests where it is.
        if (!hasTarget)
        {
            target = index;
        }
        transform.position = positionAt(index);
    }

    private void Update()
    {
        // Clamp01 keeps the factor at most 1, so a long frame cannot overshoot the target.
        index = Mathf.Lerp(index, target, Mathf.Clamp01(Time.deltaTime * speed));
        // Lerp only approaches the target, so this snap ends the glide.
        if (Mathf.Abs(index - target) < 0.01f)
        {
            index = target;
        }
        transform.position = positionAt(index);
    }

    /** @brief the smallest and the largest place in the band; (0, -1) for an empty band */
    public static Tuple<float, float> findMinMaxIndex()
    {
        var flows = all().ToList();
        if (flows.Count == 0)
        {
            return new Tuple<float, float>(0, -1);
        }
        // Uses targets, not current places, so the result is where the band is heading.
        return new Tuple<float, float>(flows.Min(f => f.target), flows.Max(f => f.target));
    }

    /** @brief every object of the list takes part in the band */
    public static void syncWithList(List<GameObject> objects)
    {
        // Layout comes from any existing card. With none, new cards keep default fields, and a
        // gapSize of 0 stacks them.
        var model = all().FirstOrDefault();
        foreach (var obj in objects)
        {
            if (obj.GetComponent<Flow>() == null)
            {
                var flow = obj.AddComponent<Flow>();
                // New cards start at their list position; cards that already have a Flow keep
                // their place.
                flow.index = objects.IndexOf(obj);
                if (model != null)
                {
                    flow.basePosition = model.basePosition;
                    flow.depth = model.depth;
                    flow.gapSize = model.gapSize;
                }
            }
        }
    }

    /** @brief shifts the band by delta places; dragging follows the finger, else the band settles on the grid */
    public static void moveAll(float delta, bool dragging)
    {
        foreach (var flow in all())
        {
            flow.target += delta;
            if (dragging)
            {
                // While dragging, the place jumps to the target so cards follow without gliding.
                flow.index = flow.target;
            }
        }
        if (!dragging)
        {
            centerAndAdjustToGrid();
        }
    }

    /** @brief the band settles so that the card nearest the centre is on a whole place */
    public static void centerAndAdjustToGrid()
    {
        var nearest = findNearestToScreenCenter();
        if (nearest == null)
        {
            return;
        }
        // A target of 2.3 rounds to 2, so every card shifts by -0.3 and the gaps are kept.
        float shift = Mathf.Round(nearest.target) - nearest.target;
        foreach (var flow in all())
        {
            flow.target += shift;
        }
    }

    public static Flow findNearestToScreenCenter()
    {
        // Nearest by current place, not by target.
        return all().OrderBy(f => Mathf.Abs(f.index)).FirstOrDefault();
    }
}
