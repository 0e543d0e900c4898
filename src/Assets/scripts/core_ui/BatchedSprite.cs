using UnityEngine;

/**
 * @brief a sprite from the game's atlases, drawn as a quad of its original size times its scale
 *
 * The art is a blank placeholder of originalSize; the sprite's name is what shows which picture it is.
 * Unless told otherwise it gets a box collider of its size, so that it can be tapped.
 */
public class BatchedSprite : MonoBehaviour
{
    public string spriteName;
    public Vector2 originalSize = new Vector2(100, 100);
    public bool shouldCreateCollider = true;

    private float scale = 1f;
    private bool visible = true;
    private bool dynamic;

    private void Start()
    {
        if (shouldCreateCollider && GetComponent<Collider>() == null)
        {
            gameObject.AddComponent<BoxCollider>();
        }
        refreshCollider();
    }

    private void refreshCollider()
    {
        var box = GetComponent<BoxCollider>();
        if (box != null && shouldCreateCollider)
        {
            box.size = new Vector3(getSize().x, getSize().y, 1f);
            box.enabled = visible;
        }
    }

    public void setVisible(bool isVisible)
    {
        visible = isVisible;
        refreshCollider();
    }

    public bool isVisible()
    {
        return visible;
    }

    /** @brief a dynamic sprite moves a lot and is kept out of the static batch */
    public void setDynamic(bool isDynamic)
    {
        dynamic = isDynamic;
    }

    /** @brief another picture, at the original size */
    public void resetSprite(string name)
    {
        spriteName = name;
        scale = 1f;
        refreshCollider();
    }

    /** @brief another picture, scaled as this one was */
    public void setSpriteAndKeepScaling(string name)
    {
        spriteName = name;
        refreshCollider();
    }

    /** @brief another picture, at the size this one had */
    public void setSpriteAndKeepSize(string name)
    {
        spriteName = name;
        refreshCollider();
    }

    public void setScale(float newScale)
    {
        scale = newScale;
        refreshCollider();
    }

    public float getScale()
    {
        return scale;
    }

    public Vector2 getOriginalSize()
    {
        return originalSize;
    }

    public Vector2 getSize()
    {
        return originalSize * scale;
    }
}
