// Stand-in for NGUI 2.x (Tasharen Entertainment's UI plugin): the widgets UIWidget, UILabel and UISprite, the atlas UIAtlas and the font UIFont.
//
// Nothing is drawn. A widget is a rectangle of localScale units (NGUI's pixels) placed around its transform by its
// pivot; UITable (Controls.cs) lays children out from these rectangles.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

/// Base of everything NGUI draws: a colour, a draw order (depth) and a pivot.
public abstract class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    [SerializeField] private Color mColor = Color.white;
    [SerializeField] private Pivot mPivot = Pivot.Center;
    [SerializeField] private int mDepth;
    [NonSerialized] protected bool mChanged = true;

    public Color color { get { return mColor; } set { if (mColor != value) { mColor = value; mChanged = true; } } }
    public Pivot pivot { get { return mPivot; } set { if (mPivot != value) { mPivot = value; mChanged = true; } } }
    /// Draw order within the panel: higher is drawn on top.
    public int depth { get { return mDepth; } set { if (mDepth != value) { mDepth = value; mChanged = true; } } }

    /// Size of the widget in units of its transform's scale (1 x 1 for a sprite).
    public virtual Vector2 relativeSize { get { return Vector2.one; } }

    /// Where the rectangle's top left corner lies, in relative units, for the pivot: (0, 0) for TopLeft, (-0.5, 0.5) for Center.
    public Vector2 pivotOffset
    {
        get
        {
            Vector2 v = Vector2.zero;
            if (mPivot == Pivot.Top || mPivot == Pivot.Center || mPivot == Pivot.Bottom) v.x = -0.5f;
            else if (mPivot == Pivot.TopRight || mPivot == Pivot.Right || mPivot == Pivot.BottomRight) v.x = -1f;
            if (mPivot == Pivot.Left || mPivot == Pivot.Center || mPivot == Pivot.Right) v.y = 0.5f;
            else if (mPivot == Pivot.BottomLeft || mPivot == Pivot.Bottom || mPivot == Pivot.BottomRight) v.y = 1f;
            return v;
        }
    }

    /// Asks for the widget to be rebuilt (here it only raises the changed flag).
    public virtual void MarkAsChanged() { mChanged = true; }

    /// Rounds the scale to whole pixels and puts the position on the pixel grid, as NGUI does.
    public virtual void MakePixelPerfect()
    {
        Vector3 scale = transform.localScale;
        int width = Mathf.RoundToInt(scale.x), height = Mathf.RoundToInt(scale.y);
        scale = new Vector3(width, height, 1f);
        Vector3 pos = transform.localPosition;
        pos.z = Mathf.RoundToInt(pos.z);
        if (width % 2 != 0 && (mPivot == Pivot.Top || mPivot == Pivot.Center || mPivot == Pivot.Bottom)) pos.x = Mathf.Floor(pos.x) + 0.5f;
        else pos.x = Mathf.Round(pos.x);
        if (height % 2 != 0 && (mPivot == Pivot.Left || mPivot == Pivot.Center || mPivot == Pivot.Right)) pos.y = Mathf.Ceil(pos.y) - 0.5f;
        else pos.y = Mathf.Round(pos.y);
        transform.localPosition = pos;
        transform.localScale = scale;
        mChanged = true;
    }
}

/// A text. Its scale is the font size; the text may hold NGUI colour codes ("[RRGGBB]", "[-]").
public class UILabel : UIWidget
{
    [SerializeField] private UIFont mFont;
    [SerializeField] private string mText = "";
    [SerializeField] private int mLineWidth;
    [SerializeField] private Color mEffectColor = Color.black;

    public UIFont font { get { return mFont; } set { if (mFont != value) { mFont = value; MarkAsChanged(); } } }
    public string text { get { return mText; } set { if (value == null) value = ""; if (mText != value) { mText = value; MarkAsChanged(); } } }
    /// Maximum width in pixels before the text wraps; 0 for no wrapping.
    public int lineWidth { get { return mLineWidth; } set { if (mLineWidth != value) { mLineWidth = value; MarkAsChanged(); } } }
    /// Colour of the shadow or outline.
    public Color effectColor { get { return mEffectColor; } set { if (mEffectColor != value) { mEffectColor = value; MarkAsChanged(); } } }

    private static readonly Regex colorCodes = new Regex(@"\[[0-9A-Fa-f]{6}\]|\[-\]");

    /// The printed size in font-size units, estimated: a character is half as wide as a line is high.
    public override Vector2 relativeSize
    {
        get
        {
            const float charWidth = 0.5f;
            string plain = colorCodes.Replace(mText, "");
            float scaleX = Mathf.Abs(transform.localScale.x);
            float maxWidth = mLineWidth > 0 && scaleX > 0f ? mLineWidth / scaleX : float.PositiveInfinity;
            float widest = 0f;
            int lines = 0;
            foreach (string line in plain.Split('\n'))
            {
                float width = 0f;
                lines++;
                foreach (string word in line.Split(' '))
                {
                    float w = word.Length * charWidth;
                    float next = width == 0f ? w : width + charWidth + w;
                    if (next > maxWidth && width > 0f) { widest = Mathf.Max(widest, width); lines++; width = w; }
                    else width = next;
                }
                widest = Mathf.Max(widest, width);
            }
            return new Vector2(Mathf.Max(widest, charWidth), Mathf.Max(lines, 1));
        }
    }
}

/// A sprite of an atlas, named by spriteName.
public class UISprite : UIWidget
{
    [SerializeField] private UIAtlas mAtlas;
    [SerializeField] private string mSpriteName = "";

    public UIAtlas atlas { get { return mAtlas; } set { if (mAtlas != value) { mAtlas = value; MarkAsChanged(); } } }
    public string spriteName { get { return mSpriteName; } set { if (value == null) value = ""; if (mSpriteName != value) { mSpriteName = value; MarkAsChanged(); } } }

    /// The atlas entry for spriteName, or null.
    public UIAtlas.Sprite GetAtlasSprite() { return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null; }

    /// Scales the sprite to the size of its atlas entry in pixels, then rounds as every widget does.
    public override void MakePixelPerfect()
    {
        UIAtlas.Sprite sp = GetAtlasSprite();
        if (sp != null)
        {
            Rect outer = mAtlas.ToPixels(sp.outer);
            Vector3 scale = transform.localScale;
            scale.x = Mathf.RoundToInt(outer.width) * (scale.x < 0f ? -1f : 1f);
            scale.y = Mathf.RoundToInt(outer.height) * (scale.y < 0f ? -1f : 1f);
            transform.localScale = scale;
        }
        base.MakePixelPerfect();
    }
}

/// A texture cut into named sprites.
public class UIAtlas : MonoBehaviour
{
    /// One sprite: its rectangle (outer) and the inner rectangle used for slicing, in the atlas' coordinates.
    [Serializable]
    public class Sprite
    {
        public string name = "Unity Bug";
        public Rect outer = new Rect(0f, 0f, 1f, 1f);
        public Rect inner = new Rect(0f, 0f, 1f, 1f);
    }

    /// Whether sprite rectangles are in pixels or in texture coordinates (0 to 1, origin bottom left).
    public enum Coordinates { Pixels, TexCoords }

    [SerializeField] private Material material;
    [SerializeField] private List<Sprite> sprites = new List<Sprite>();
    [SerializeField] private Coordinates mCoordinates = Coordinates.Pixels;

    public Material spriteMaterial { get { return material; } set { material = value; } }
    public List<Sprite> spriteList { get { return sprites; } set { sprites = value ?? new List<Sprite>(); } }

    /// Switching converts the rectangles of the sprites; that takes the material's texture, as in NGUI.
    public Coordinates coordinates
    {
        get { return mCoordinates; }
        set
        {
            if (mCoordinates == value) return;
            Texture tex = material != null ? material.mainTexture : null;
            if (tex == null) { Debug.LogError("Can't switch coordinates until the atlas material has a valid texture"); return; }
            mCoordinates = value;
            foreach (Sprite s in sprites)
            {
                if (value == Coordinates.TexCoords) { s.outer = ToTexCoords(s.outer, tex); s.inner = ToTexCoords(s.inner, tex); }
                else { s.outer = ToPixels(s.outer, tex); s.inner = ToPixels(s.inner, tex); }
            }
        }
    }

    public Sprite GetSprite(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        foreach (Sprite s in sprites) if (s != null && s.name == name) return s;
        return null;
    }

    /// The names of all sprites, sorted.
    public List<string> GetListOfSprites()
    {
        var list = new List<string>();
        foreach (Sprite s in sprites) if (s != null && !string.IsNullOrEmpty(s.name)) list.Add(s.name);
        list.Sort(StringComparer.Ordinal);
        return list;
    }

    /// A rectangle of this atlas in pixels (unchanged when the atlas is in pixels or has no texture).
    internal Rect ToPixels(Rect r)
    {
        Texture tex = material != null ? material.mainTexture : null;
        return mCoordinates == Coordinates.TexCoords && tex != null ? ToPixels(r, tex) : r;
    }

    private static Rect ToPixels(Rect r, Texture tex)
    {
        float xMin = Mathf.Round(r.xMin * tex.width), xMax = Mathf.Round(r.xMax * tex.width);
        float yMin = Mathf.Round((1f - r.yMax) * tex.height), yMax = Mathf.Round((1f - r.yMin) * tex.height);
        return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
    }

    private static Rect ToTexCoords(Rect r, Texture tex)
    {
        float w = tex.width, h = tex.height;
        return new Rect(r.xMin / w, 1f - r.yMax / h, r.width / w, r.height / h);
    }
}

/// A bitmap font; the game only hands it to labels.
public class UIFont : MonoBehaviour { }
