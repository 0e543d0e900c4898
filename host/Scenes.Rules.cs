// The rules view (loaded over the main menu or the game) and the credits.
//
// Both are NGUI screens: their buttons are UIButtonMessages that call StopLoading, and their taps come through
// NGUI's event camera (UICamera), since StopLoading switches the screen's InputLayer off while they are shown.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    /// An NGUI text, its top left corner at (x, y); its scale is the font size.
    static UILabel Label(string name, Transform parent, float x, float y, float size, string text = "")
    {
        var label = Make(name, parent, x, y, parent.gameObject.layer).AddComponent<UILabel>();
        label.pivot = UIWidget.Pivot.TopLeft;
        label.transform.localScale = new Vector3(size, size, 1);
        label.text = text;
        return label;
    }

    /// An NGUI sprite of width x height pixels, its top left corner at (x, y).
    static UISprite Sprite(string name, Transform parent, float x, float y, float width, float height, string sprite)
    {
        var widget = Make(name, parent, x, y, parent.gameObject.layer).AddComponent<UISprite>();
        widget.pivot = UIWidget.Pivot.TopLeft;
        widget.transform.localScale = new Vector3(width, height, 1);
        widget.spriteName = sprite;
        return widget;
    }

    /// An NGUI button: a sprite named after the function it calls on target with SendMessage.
    static UIButtonMessage NguiButton(string function, Transform parent, float x, float y, GameObject target)
    {
        var button = Sprite(function, parent, x, y, 100, 40, function).gameObject;
        var box = button.AddComponent<BoxCollider>();
        box.size = new Vector3(1, 1, 1);
        box.center = new Vector3(0.5f, -0.5f, 0);
        var message = button.AddComponent<UIButtonMessage>();
        message.target = target;
        message.functionName = function;
        return message;
    }

    static HeaderStyle Style(UIFont font, Color color)
    {
        return new HeaderStyle { m_Font = font, m_Font_3G = font, m_FontColor = color };
    }

    // ---- the rules: loaded additively by uiStartRules (main menu) and uiShowRules (game) ----

    static void Rules()
    {
        int layer = ApplicationDefines.LAYER_FORMATED_TEXT;
        var root = Make("Rules", null, 0, 0, layer);
        root.AddComponent<StopLoading>();

        // above the cameras of the screen it covers; it sees the rules' layer only, which no InputLayer camera sees
        var camera = MakeCamera("ScrollingCam", layer, 5, root.transform);
        camera.gameObject.tag = "ScrollingCam";
        camera.gameObject.AddComponent<UICamera>();
        var scrolling = camera.gameObject.AddComponent<ScrollableCamera>();
        scrolling.m_ScrollingVelocity = 1;

        // what VisualTextItem copies: under an inactive object, so only the copies are shown
        var templates = Make("Templates", root.transform, 0, 0, layer);
        templates.SetActive(false);
        var bodyFont = Make("RulesFont", templates.transform, 0, 0, layer).AddComponent<UIFont>();
        var headFont = Make("RulesHeaderFont", templates.transform, 0, 0, layer).AddComponent<UIFont>();
        var atlas = Make("RulesAtlas", templates.transform, 0, 0, layer).AddComponent<UIAtlas>();
        var blank = new List<UIAtlas.Sprite>();
        foreach (var role in new[] { "builder", "producer", "trader", "councillor", "prospector" })
        {
            blank.Add(new UIAtlas.Sprite { name = "rules_role_" + role, outer = new Rect(0, 0, 64, 64), inner = new Rect(0, 0, 64, 64) });
        }
        atlas.spriteList = blank;
        var textLabel = Label("TextLabel", templates.transform, 0, 0, 18);
        var sideImage = Make("TextWithSideImage", templates.transform, 0, 0, layer);
        Sprite("Image", sideImage.transform, 0, 0, 64, 64, "");
        Label("Text", sideImage.transform, 80, 0, 18);

        var panel = Make("TextPanel", root.transform, 0, 0, layer).AddComponent<UIPanel>();
        var contents = Make("Contents", root.transform, -390, 200, layer);
        contents.AddComponent<UITable>().columns = 1;

        var anchor = Make("AnchorButton", templates.transform, 0, 0, layer).AddComponent<RulesAnchorButton>();
        anchor.m_buttonLabel = Label("Label", anchor.transform, 22, 0, 18);
        anchor.m_button = anchor.gameObject.AddComponent<UIButton>();
        SetField(anchor, "m_textPanel", panel);
        anchor.gameObject.AddComponent<UIButtonMessage>().functionName = "ScrollToLink";
        var checkbox = anchor.gameObject.AddComponent<UICheckbox>();
        checkbox.startsChecked = false;
        checkbox.radioButtonRoot = contents.transform;
        checkbox.checkSprite = Sprite("Check", anchor.transform, 0, -2, 16, 16, "rules_contents_check");
        var box = anchor.gameObject.AddComponent<BoxCollider>();
        box.size = new Vector3(190, 24, 1);
        box.center = new Vector3(95, -12, 0);

        var textObject = Make("Text", panel.transform, -170, 200, layer);
        var table = textObject.AddComponent<UITable>();
        table.columns = 1;
        table.sorted = true;
        table.padding = new Vector2(0, 4);
        var text = textObject.AddComponent<VisualTextItem>();
        SetField(text, "m_xmlFile", "rules");
        SetField(text, "m_h1", Style(headFont, new Color(0.55f, 0.25f, 0.1f, 1)));
        SetField(text, "m_h2", Style(headFont, new Color(0.55f, 0.25f, 0.1f, 1)));
        SetField(text, "m_h3", Style(headFont, new Color(0.3f, 0.2f, 0.1f, 1)));
        SetField(text, "m_h4", Style(bodyFont, new Color(0.1f, 0.1f, 0.1f, 1)));
        SetField(text, "m_h5", Style(bodyFont, new Color(0.3f, 0.3f, 0.3f, 1)));
        SetField(text, "m_textMesh", textLabel);
        SetField(text, "m_TextWithSideImage", sideImage);
        SetField(text, "m_anchorButtonPrefab", anchor);
        text.rulesAnchorButtonsPanel = contents.transform;
        text.atlasList = new List<UIAtlas> { atlas };
        SetField(scrolling, "m_visualText", text);

        NguiButton("closeRulesMenu", root.transform, 340, 230, root);
        NguiButton("jumpToMainMenu", root.transform, 340, 180, root);
    }

    // ---- the credits: uiStartGarroza jumps here; the back button or the back key returns to the main menu ----

    static void Credits()
    {
        MainCamera().gameObject.AddComponent<UICamera>();
        var root = Make("Credits");
        root.AddComponent<SceneComponent>();
        root.AddComponent<StopLoading>();
        string[] lines =
        {
            "San Juan", "a card game for 2 to 4 players", "",
            "Game design: after the board game San Juan", "Programming: the San Juan team",
            "Graphics and sound: the San Juan team", "", "Thank you for playing!",
        };
        for (int i = 0; i < lines.Length; i++)
        {
            if (lines[i].Length > 0)
            {
                MakeText("line" + i, root.transform, -200, 180 - i * 40, lines[i]);
            }
        }
        var back = NguiButton("jumpToMainMenu", root.transform, 280, -180, root);
        back.gameObject.AddComponent<ClickByKey>().Key = KeyCode.Escape;
        AchievementBanner();
        root.AddComponent<CreditsScreen>();
    }
}
