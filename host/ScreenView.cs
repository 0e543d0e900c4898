// What the screen shows, and where a finger must touch to hit an object.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class ScreenView
{
    static string PathOf(GameObject go)
    {
        string path = go.name;
        for (Transform t = go.transform.parent; t != null; t = t.parent)
        {
            path = t.gameObject.name + "/" + path;
        }
        return path;
    }

    static bool Visible(Component c)
    {
        var renderer = c.GetComponent<Renderer>();
        return renderer == null || renderer.enabled;
    }

    static bool Tappable(GameObject go)
    {
        var collider = go.GetComponent<Collider>();
        return collider != null && collider.enabled;
    }

    /// In front of a camera that sees it, or seen by none: what the game moves behind the cameras is away.
    static bool InFront(GameObject go)
    {
        var cameras = Engine.AllObjects().Where(o => o != null && o.activeInHierarchy).Select(o => o.GetComponent<Camera>())
            .Where(c => c != null && c.enabled && (c.cullingMask & (1 << go.layer)) != 0).ToList();
        return cameras.Count == 0 || cameras.Any(c => c.WorldToViewportPoint(go.transform.position).z > 0);
    }

    static string lastMessages = "";

    /// Prints what the info bar and the popups ask, each time it changes, as a player would read it.
    public static void PrintMessages()
    {
        var texts = Engine.AllObjects()
            .Where(o => o != null && o.activeInHierarchy && (PathOf(o).StartsWith("_UI/PrefInfoBarNew/") || PathOf(o).StartsWith("SystemPopup/")))
            .Select(o => o.GetComponent<TextMesh>())
            .Where(t => t != null && Visible(t) && t.text.Length > 0)
            .Select(t => t.text.Replace("\n", " "));
        string messages = string.Join(" | ", texts);
        if (messages != lastMessages)
        {
            lastMessages = messages;
            if (messages.Length > 0)
            {
                Console.WriteLine("[info] " + messages);
            }
        }
        string tutorial = string.Join(" | ", Engine.AllObjects().Where(o => o != null && o.activeInHierarchy && o.layer == ApplicationDefines.LAYER_TUTORIAL)
            .Select(o => o.GetComponent<TextMesh>()).Where(t => t != null && Visible(t) && t.text.Length > 0).Select(t => t.text.Replace("\n", " ")));
        if (tutorial != lastTutorial && (lastTutorial = tutorial).Length > 0)
        {
            Console.WriteLine("[tutorial] " + tutorial);
        }
    }

    static string lastTutorial = "";

    static bool IsNguiButton(GameObject go)
    {
        return go.GetComponent<UIButtonMessage>() != null || go.GetComponent<UICheckbox>() != null;
    }

    /// A button of the game (SimpleButton), of NGUI (UIButtonMessage, UICheckbox) or of the system popup.
    static bool IsButton(GameObject go)
    {
        return go.GetComponent<SimpleButton>() != null || IsNguiButton(go)
            || go.transform.parent != null && go.transform.parent.GetComponent<SystemPopup>() != null;
    }

    /// Marked with *: it has a collider, and its taps get through. NGUI buttons take them from UICamera; the
    /// others from the InputLayer, which views such as the rules switch off while they are shown.
    static bool Reachable(GameObject go)
    {
        return Tappable(go) && (IsNguiButton(go) || InputLayer.instance == null || InputLayer.instance.isActive());
    }

    /// The camera of the highest depth that sees the object's layer.
    static Camera CameraFor(GameObject target)
    {
        return Engine.AllObjects().Where(o => o != null && o.activeInHierarchy)
            .Select(o => o.GetComponent<Camera>())
            .Where(c => c != null && c.enabled && (c.cullingMask & (1 << target.layer)) != 0)
            .OrderByDescending(c => c.depth).FirstOrDefault();
    }

    /// An NGUI widget is shown when it is not transparent and its rectangle lies at least in part inside the view
    /// of the camera that sees its layer: a scrolled text shows the part in view.
    static bool OnScreen(UIWidget widget)
    {
        var camera = CameraFor(widget.gameObject);
        if (camera == null || widget.color.a <= 0f)
        {
            return false;
        }
        Vector2 size = widget.relativeSize, offset = widget.pivotOffset;
        float left = offset.x * size.x, top = offset.y * size.y;
        Vector3 a = camera.WorldToScreenPoint(widget.transform.TransformPoint(new Vector3(left, top - size.y, 0)));
        Vector3 b = camera.WorldToScreenPoint(widget.transform.TransformPoint(new Vector3(left + size.x, top, 0)));
        return Math.Max(a.x, b.x) > 0 && Math.Min(a.x, b.x) < UnityEngine.Screen.width
            && Math.Max(a.y, b.y) > 0 && Math.Min(a.y, b.y) < UnityEngine.Screen.height;
    }

    /// The texts and sprite names the object itself shows.
    static List<string> Parts(GameObject go)
    {
        var parts = new List<string>();
        var text = go.GetComponent<TextMesh>();
        if (text != null && Visible(text) && text.text.Length > 0)
        {
            parts.Add("\"" + text.text.Replace("\n", " ") + "\"");
        }
        var label = go.GetComponent<UILabel>();
        if (label != null && label.text.Length > 0 && OnScreen(label))
        {
            parts.Add("\"" + label.text.Replace("\n", " ") + "\"");
        }
        var sprite = go.GetComponent<BatchedSprite>();
        if (sprite != null && sprite.isVisible() && !string.IsNullOrEmpty(sprite.spriteName))
        {
            parts.Add("[" + sprite.spriteName + "]");
        }
        var uiSprite = go.GetComponent<UISprite>();
        if (uiSprite != null && uiSprite.spriteName.Length > 0 && OnScreen(uiSprite))
        {
            parts.Add("[" + uiSprite.spriteName + "]");
        }
        var card = go.GetComponent<PrefCard>();
        if (card != null && card.card != null && SelectionManager.instance != null)
        {
            var state = SelectionManager.instance.getCardSelectionState(card.card);
            if (state == SelectionManager.SelectionState.Focused) parts.Add("(can choose)");
            if (state == SelectionManager.SelectionState.FocusedAndSelected) parts.Add("(chosen)");
        }
        return parts;
    }

    /// The objects under an NGUI button: their widgets are shown on the button's line.
    static IEnumerable<GameObject> Below(GameObject go)
    {
        return go.GetComponentsInChildren<Transform>().Select(t => t.gameObject).Where(o => o != go && o.activeInHierarchy);
    }

    /// The active objects, each followed by the objects under it.
    static IEnumerable<GameObject> InHierarchyOrder()
    {
        var stack = new Stack<Transform>(Engine.AllObjects().Where(o => o != null && o.transform.parent == null)
            .Select(o => o.transform).Reverse());
        while (stack.Count > 0)
        {
            var t = stack.Pop();
            if (!t.gameObject.activeInHierarchy)
            {
                continue;
            }
            yield return t.gameObject;
            foreach (var child in t.Cast<Transform>().Reverse())
            {
                stack.Push(child);
            }
        }
    }

    /// Prints every active object that shows a text or a sprite, and marks what can be tapped with *.
    public static void Show()
    {
        Console.WriteLine("--- screen (" + Application.loadedLevelName + ") ---");
        foreach (var (go, path, number, parts) in Numbered())
        {
            Console.WriteLine((Reachable(go) ? "* " : "  ") + path + (number > 1 ? "#" + number : "") + ": " + string.Join(" ", parts));
        }
    }

    /// The objects `show` prints, each with its path, its number among those of that path, and what it shows.
    static IEnumerable<(GameObject go, string path, int number, List<string> parts)> Numbered()
    {
        var shown = new HashSet<GameObject>();
        var seen = new Dictionary<string, int>();
        foreach (var go in InHierarchyOrder().ToList())
        {
            if (shown.Contains(go) || !InFront(go))
            {
                continue;
            }
            var parts = Parts(go);
            bool button = Tappable(go) && IsButton(go);
            if (button && IsNguiButton(go))
            {
                foreach (var child in Below(go))
                {
                    parts.AddRange(Parts(child));
                    shown.Add(child);
                }
            }
            if (parts.Count > 0 || button)
            {
                string path = PathOf(go);
                seen[path] = seen.TryGetValue(path, out int count) ? count + 1 : 1;
                yield return (go, path, seen[path], parts);
            }
        }
    }

    /// The texts of the labels on and under the object.
    static IEnumerable<string> Texts(GameObject go)
    {
        return go.GetComponentsInChildren<UILabel>().Select(l => l.text)
            .Concat(go.GetComponentsInChildren<TextMesh>().Select(t => t.text));
    }

    /// Objects of that name or path end; else NGUI buttons that show that text.
    /// NAME#2 is the second object of that name, as `show` counts them.
    static IEnumerable<GameObject> Named(string name)
    {
        int hash = name.LastIndexOf('#');
        int nth = hash > 0 && int.TryParse(name.Substring(hash + 1), out int n) ? n : 0;
        if (nth > 0)
        {
            name = name.Substring(0, hash);
        }
        if (nth > 0)
        {
            return Numbered().Where(e => e.number == nth && (e.path == name || e.path.EndsWith("/" + name))).Select(e => e.go).Take(1);
        }
        var live = InHierarchyOrder().Where(o => InFront(o)).ToList();
        var named = live.Where(o => o.name == name || PathOf(o) == name || PathOf(o).EndsWith("/" + name)).ToList();
        return named.Count > 0 ? named : live.Where(o => IsButton(o) && Texts(o).Contains(name));
    }

    /// A screen point where a ray through the camera that sees the object's layer hits that object first.
    public static Vector2? FindTapPoint(string name)
    {
        var candidates = Named(name).Where(Tappable).ToList();
        if (candidates.Count == 0)
        {
            Console.WriteLine("nothing to tap named " + name);
            return null;
        }
        foreach (var target in candidates)
        {
            var camera = CameraFor(target);
            if (camera == null)
            {
                continue;
            }
            var bounds = target.GetComponent<Collider>().bounds;
            for (int i = 0; i <= 4; i++)
            {
                for (int j = 0; j <= 4; j++)
                {
                    var world = bounds.center + new Vector3(bounds.extents.x * (i - 2) / 2.5f, bounds.extents.y * (j - 2) / 2.5f, 0);
                    Vector3 screen = camera.WorldToScreenPoint(world);
                    RaycastHit hit;
                    if (Physics.Raycast(camera.ScreenPointToRay(screen), out hit, Mathf.Infinity, 1 << target.layer)
                        && hit.collider.gameObject == target)
                    {
                        return new Vector2(screen.x, screen.y);
                    }
                }
            }
        }
        Console.WriteLine(name + " is covered");
        return null;
    }
}
