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
    }

    /// Prints every active object that shows a text or a sprite, and marks what can be tapped with *.
    public static void Show()
    {
        Console.WriteLine("--- screen (" + Application.loadedLevelName + ") ---");
        foreach (var go in Engine.AllObjects().Where(o => o != null && o.activeInHierarchy))
        {
            var parts = new List<string>();
            var text = go.GetComponent<TextMesh>();
            if (text != null && Visible(text) && text.text.Length > 0)
            {
                parts.Add("\"" + text.text.Replace("\n", " ") + "\"");
            }
            var sprite = go.GetComponent<BatchedSprite>();
            if (sprite != null && sprite.isVisible() && !string.IsNullOrEmpty(sprite.spriteName))
            {
                parts.Add("[" + sprite.spriteName + "]");
            }
            var card = go.GetComponent<PrefCard>();
            if (card != null && card.card != null && SelectionManager.instance != null)
            {
                var state = SelectionManager.instance.getCardSelectionState(card.card);
                if (state == SelectionManager.SelectionState.Focused) parts.Add("(can choose)");
                if (state == SelectionManager.SelectionState.FocusedAndSelected) parts.Add("(chosen)");
            }
            if (parts.Count > 0 || (Tappable(go) && go.GetComponent<SimpleButton>() != null))
            {
                Console.WriteLine((Tappable(go) ? "* " : "  ") + PathOf(go) + ": " + string.Join(" ", parts));
            }
        }
    }

    static IEnumerable<GameObject> Named(string name)
    {
        return Engine.AllObjects().Where(o => o != null && o.activeInHierarchy
            && (o.name == name || ("/" + PathOf(o)).EndsWith("/" + name)));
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
            var camera = Engine.AllObjects().Where(o => o != null && o.activeInHierarchy)
                .Select(o => o.GetComponent<Camera>())
                .Where(c => c != null && c.enabled && (c.cullingMask & (1 << target.layer)) != 0)
                .OrderByDescending(c => c.depth).FirstOrDefault();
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
