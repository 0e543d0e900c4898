/*
 * Shows a separate marker sprite at deltaPosition from this object and follows its position and
 * scale every frame. Start creates the marker hidden and without a collider. The marker shows only
 * while isVisible is set, this object is active and the marked sprite is visible, and it is
 * destroyed together with this object.
 */
using UnityEngine;

[RequireComponent(typeof(BatchedSprite))]
public class TutorialMarker : MonoBehaviour
{
    // set these two properties in the inspector
    public string markerSpriteName;
    public Vector3 deltaPosition;

    // if true, TutorialMarker is visible (respecting active state and visibility of the marked sprite)
    public bool isVisible;

    private BatchedSprite markerSprite = null;
    private BatchedSprite spriteThatGotMarked = null;


    // Use this for initialization
    void Start()
    {
        // The marker is a new root object, not a child, so refresh has to copy the position and
        // OnDestroy has to remove it.
        GameObject obj = new GameObject("tutorialMarker");
        markerSprite = obj.AddComponent<BatchedSprite>();
        markerSprite.shouldCreateCollider = false;
        markerSprite.transform.position = transform.position + deltaPosition;
        markerSprite.setSpriteAndKeepSize(markerSpriteName);
        markerSprite.setVisible(false);
        spriteThatGotMarked = GetComponent<BatchedSprite>();
        refresh();
    }

    void Update()
    {
        refresh();
    }

    /// <summary>
    /// This only stores the flag, and the marker changes on the next refresh from Update.
    /// </summary>
    public void setTutorialMarkVisible(bool isVisible)
    {
        this.isVisible = isVisible;
    }

    void OnDisable()
    {
        // Applies the same visibility rule as refresh, but leaves position and scale alone.
        if ( (markerSprite != null) && (markerSprite.gameObject != null) )
        markerSprite.setVisible( isVisible && gameObject.active && spriteThatGotMarked.isVisible() );
    }

    void OnEnable()
    {
        refresh();
    }

    void OnDestroy()
    {
        if (markerSprite != null)
        {
            Destroy(markerSprite.gameObject);
        }
    }

    void refresh()
    {
        // The marker is still null when OnEnable runs before Start.
        if (markerSprite != null)
        {
            markerSprite.transform.position = transform.position + deltaPosition;
            // Keep both scalings in sync.
            markerSprite.setScale(spriteThatGotMarked.getScale());
            markerSprite.setVisible(isVisible && gameObject.active && spriteThatGotMarked.isVisible());
        }
    }
}
