// The tutorial's part of the game screen on a phone: the tutorial prefab (TutorialMananger with its text bubbles,
// arrows and hands on the tutorial layer), the marker objects its iPhone script finds by name with position(...),
// the objects it finds by path (the field overlay, the menu button, the roles' markers), the trigger that opens
// the hand, the opponents' play area, and "screen": a finger's touch in the middle of the screen, for the steps
// that wait for any touch.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    /// Where the iPhone script puts its bubbles, arrows and hands, on a screen of 800 x 480 centred on 0, 0.
    static readonly Dictionary<string, Vector2> tutorialMarkers = new Dictionary<string, Vector2>
    {
        { "center", new Vector2(0, 0) }, { "centerRight", new Vector2(200, 0) }, { "left", new Vector2(-330, 110) },
        { "top", new Vector2(0, 200) }, { "bottom", new Vector2(0, -180) },
        { "leftTop", new Vector2(-150, 120) }, { "leftTopLeft", new Vector2(-300, 120) }, { "leftBottomLeft", new Vector2(-300, -40) },
        { "topLeft", new Vector2(-200, 180) }, { "topRight", new Vector2(0, 180) },
        { "handCenterRight", new Vector2(250, -150) }, { "handCenterUp", new Vector2(0, 100) }, { "enemyBuilding", new Vector2(-280, 150) },
        { "text1", new Vector2(-250, 100) }, { "t12", new Vector2(-150, 100) }, { "t11", new Vector2(-60, 100) },
        { "text2", new Vector2(250, 100) }, { "t21", new Vector2(150, 100) }, { "t22", new Vector2(60, 80) },
        { "text3", new Vector2(250, -60) }, { "t31", new Vector2(150, -60) }, { "t32", new Vector2(60, -40) },
        { "text4", new Vector2(-250, -60) }, { "t42", new Vector2(-150, -60) }, { "t41", new Vector2(-60, -90) },
        { "sp2", new Vector2(330, -40) }, { "handfan", new Vector2(0, -190) }, { "handfan2", new Vector2(0, -100) },
        { "l1", new Vector2(-200, -150) }, { "l2", new Vector2(-100, -150) }, { "r1", new Vector2(100, -150) }, { "r2", new Vector2(200, -150) },
        { "tabakspeicher", new Vector2(0, -20) }, { "decks", new Vector2(-370, -180) }, { "enemyCards", new Vector2(-200, 180) },
        { "archive", new Vector2(-100, 50) }, { "res1", new Vector2(-330, -10) }, { "res2", new Vector2(-270, -10) },
        { "indigo", new Vector2(350, 220) }, { "tabak", new Vector2(390, 220) }, { "sideHand", new Vector2(0, -110) },
        { "arrow", new Vector2(360, 110) }, { "menu", new Vector2(-370, -70) },
    };

    static GameObject TutorialPart(string name, int layer, bool text, string sprite = null)
    {
        var go = Make(name, null, 0, 0, layer);
        go.AddComponent<MeshRenderer>();
        if (text)
        {
            go.AddComponent<TextMesh>().characterSize = 10;
        }
        if (sprite != null)
        {
            go.AddComponent<BatchedSprite>().spriteName = sprite;
        }
        return go;
    }

    static void RegisterTutorialPrefab()
    {
        Resources.Register("host/PrefTutorialManager", () =>
        {
            int layer = ApplicationDefines.LAYER_TUTORIAL;
            var manager = Make("PrefTutorialManager").AddComponent<TutorialMananger>();
            manager.prefabText = TutorialPart("PrefTutorialText", layer, true);
            manager.prefabTextWithBackground = TutorialPart("PrefTutorialTextWithBackground", layer, true);
            var background = Make("background", manager.prefabTextWithBackground.transform, 0, 0, layer);
            background.transform.localPosition = new Vector3(0, 0, 1);
            background.AddComponent<MeshFilter>();
            background.AddComponent<MeshRenderer>();
            manager.prefabImage = TutorialPart("PrefTutorialImage", layer, false);
            manager.prefabImage.GetComponent<Renderer>().sharedMaterial = new Material();
            manager.prefabArrow = TutorialPart("PrefTutorialArrow", layer, false);
            manager.prefabArrow.AddComponent<MeshFilter>();
            var arrow = manager.prefabArrow.AddComponent<Arrow>();
            arrow.width = 30;
            arrow.leftBorder = arrow.rightBorder = 10;
            arrow.leftBorderUv = arrow.rightBorderUv = 0.25f;
            manager.prefabHand = TutorialPart("PrefTutorialHand", layer, false, "tutorial/hand");
            manager.prefabHandDouble = TutorialPart("PrefTutorialHandDouble", layer, false, "tutorial/hand_double");
            manager.prefabHandStatic = TutorialPart("PrefTutorialHandStatic", layer, false, "tutorial/hand_static");
            return manager.gameObject;
        });
    }

    /// The tutorial's objects of the game screen; the game loop gets the tutorial prefab.
    static void TutorialObjects(GameLoop loop)
    {
        RegisterTutorialPrefab();
        // the role cards' pictures that the role details show (the tutorial asks to look at one)
        foreach (var role in roles)
        {
            Resources.Register("rollenkarten_detail/gfe_sj_common_playscreen_role_card_detail_" + role.ToString().ToLower(), () => new Texture2D(256, 256));
        }
        loop.tutorialManagerPrefab = Resources.Load("host/PrefTutorialManager") as GameObject;

        var markers = Make("TutorialMarkers");
        foreach (var marker in tutorialMarkers)
        {
            Make(marker.Key, markers.transform, marker.Value.x, marker.Value.y);
        }
        var overlay = Sprite("PrefTutorialFieldOverlay", null, 0, 0, "tutorial/field_overlay", 800, 480);
        overlay.gameObject.AddComponent<MeshRenderer>();
        overlay.transform.localPosition = new Vector3(0, 0, -50);
        var ui = GameObject.Find("_UI").transform;
        if (ui.Find("PrefButtonBack") == null)
        {
            Button("PrefButtonBack", ui, -370, -70);
        }
        foreach (var table in new[] { "_UI/PrefPhaseTable", "_UI/PrefInfoBarNew/Phasenauswahl/PrefPhaseTable" })
        {
            foreach (Transform role in GameObject.Find(table).transform)
            {
                // the collider is there before the info bar first hides its roles, so that block(...) finds it
                role.gameObject.AddComponent<BoxCollider>().size = new Vector3(60, 40, 1);
                var marker = role.gameObject.AddComponent<TutorialMarker>();
                marker.markerSpriteName = "tutorial/marker";
                marker.deltaPosition = new Vector3(0, 0, -1);
            }
        }
        if (ui.Find("PrefHandTrigger") == null)
        {
            // taps on the hand fan beside its cards go to the fan: they open and close the hand
            var trigger = Make("PrefHandTrigger", ui, 0, -190);
            trigger.transform.localPosition = new Vector3(0, -190, 1);
            trigger.AddComponent<BoxCollider>().size = new Vector3(560, 80, 1);
            trigger.AddComponent<PassthroughTrigger>().passthroughClicks = true;
            trigger.AddComponent<AssignHandPassthroughTrigger>();
        }
        // a touch in the middle of the screen, seen by no camera of the game's input
        const int screenLayer = 30;
        MakeCamera("ScreenCamera", screenLayer, -1);
        Make("screen", null, 0, 0, screenLayer).AddComponent<BoxCollider>().size = new Vector3(10, 10, 1);
    }
}
