// The game screen on a phone ("Game_Small") and the prefabs it loads: the board, the info bar, the card flow,
// the card details, and the players' displays. Positions keep what can be tapped apart; one unit is a pixel.
using System;
using System.Collections.Generic;
using System.Linq;
using sanjuan;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// Builds the phone's game screen object by object and registers factories for the prefabs the
    /// game loads by resource path. Game_Small lays out the board first: deck and trash with their
    /// counters, the role table, the hand fans and the price table. It then links the output, play
    /// area, info bar and game loop to one another, and adds the card flow with its own layer and
    /// camera, the overlay, the card details, the tutorial objects and the achievement banner. The
    /// helpers return components that are already set up, and the caller places and links them. The
    /// order of roles fixes the order of every column of role buttons.
    /// </summary>
    static readonly Effect.Phase[] roles = { Effect.Phase.Aufseher, Effect.Phase.Baumeister, Effect.Phase.Goldsucher, Effect.Phase.Haendler, Effect.Phase.Ratsherr };

    /// <summary>
    /// The sprite takes its parent's layer, so the parent's camera draws it; with no parent it gets
    /// layer 0. It differs from the NGUI Sprite overload by taking the sprite name fifth. The size
    /// defaults to 50 by 50, and a collider is made only when asked for.
    /// </summary>
    static BatchedSprite Sprite(string name, Transform parent, float x, float y, string sprite, float w = 50, float h = 50, bool collider = false)
    {
        var go = Make(name, parent, x, y, parent != null ? parent.gameObject.layer : 0);
        var batched = go.AddComponent<BatchedSprite>();
        batched.spriteName = sprite;
        batched.originalSize = new Vector2(w, h);
        batched.shouldCreateCollider = collider;
        return batched;
    }

    /// A button with its label as a text child.
    static SimpleButton LabelButton(string name, Transform parent, float x, float y, string message, string label = "")
    {
        // Every label button gets the same 90 by 36 size, and an empty label still gets its text
        // child.
        var button = Button(name, parent, x, y, message);
        button.GetComponent<BatchedSprite>().originalSize = new Vector2(90, 36);
        MakeText("label", button.transform, 0, 0, label);
        return button;
    }

    /// <summary>
    /// The collider matches the 50 by 70 sprite, so a tap anywhere on the card hits it. The layer
    /// argument lets flow cards sit on the perspective layer.
    /// </summary>
    static PrefCard MakeCard(string name, Transform parent, int layer = 0)
    {
        var go = Make(name, parent, 0, 0, layer);
        var sprite = go.AddComponent<BatchedSprite>();
        sprite.originalSize = new Vector2(50, 70);
        go.AddComponent<BoxCollider>().size = new Vector3(50, 70, 1);
        var card = go.AddComponent<PrefCard>();
        card.cardSprite = sprite;
        AutoWire(card, false);
        // Each card gets its own influence marker object, made without a parent.
        card.prefabInfluenceMarker = Make("InfluenceMarker");
        return card;
    }

    public static void RegisterGamePrefabs()
    {
        // The two card paths build the same card. PrefCardFlow differs only in its layer, which
        // matches the flow camera's layer and the pool's cardPrefabResourceName set in Game_Small.
        Resources.Register("Prefabs/PrefCard", () => MakeCard("PrefCard", null).gameObject);
        Resources.Register("Prefabs/PrefCardFlow", () => MakeCard("PrefCard", null, ApplicationDefines.LAYER_PERSPECTIVE).gameObject);
        // Registered under a host path and loaded by Game_Small for the card details manager.
        Resources.Register("host/PrefDetailCard", () =>
        {
            var details = Make("PrefDetailCard").AddComponent<CardDetails>();
            AutoWire(details, false);
            return details.gameObject;
        });
        Resources.Register("Prefabs/PrefTimer", () =>
        {
            var timer = Make("PrefTimer").AddComponent<Timer>();
            timer.spriteNameGreen = "common_assets/timer_green";
            timer.spriteNameRed = "common_assets/timer_red";
            AutoWire(timer, false);
            return timer.gameObject;
        });
        Resources.Register("Prefabs/PrefRotatingClock", () => Sprite("PrefRotatingClock", null, 0, 0, "common_assets/rotating_clock").gameObject);
        Resources.Register("Prefabs/PrefIPhonePlayerDisplaySmall", () =>
        {
            var display = Make("PrefIPhonePlayerDisplaySmall").AddComponent<IPhonePlayerDisplaySmall>();
            display.gameObject.AddComponent<BoxCollider>().size = new Vector3(180, 80, 1);
            // Twelve card sprites start at x -80 and step by 15 up to x 85 (i = 11). At the
            // default width of 50 they overlap.
            display.cards = Enumerable.Range(0, 12).Select(i => Sprite("card" + i, display.transform, -80 + i * 15, -30, "")).ToList();
            // A parentless object with a renderer and a text mesh serves as the display's text
            // prefab.
            display.textPrefab = Make("Text");
            display.textPrefab.AddComponent<MeshRenderer>();
            display.textPrefab.AddComponent<TextMesh>();
            AutoWire(display, false);
            return display.gameObject;
        });
        Resources.Register("Prefabs/PrefIPhonePlayerDisplayLarge", () =>
        {
            var display = Make("PrefIPhonePlayerDisplayLarge").AddComponent<IPhonePlayerDisplayLarge>();
            display.cards = new List<PrefCard>();
            for (int i = 0; i < 12; i++)
            {
                var card = MakeCard("card" + i, display.transform);
                // Twelve full cards start at x -330 and step by 60 up to x 330 (i = 11), so
                // 50-wide cards leave gaps of 10.
                card.transform.localPosition = new Vector3(-330 + i * 60, -40, 0);
                card.gameObject.AddComponent<Positionator>();
                display.cards.Add(card);
            }
            display.textPrefab = Make("Text");
            display.textPrefab.AddComponent<MeshRenderer>();
            display.textPrefab.AddComponent<TextMesh>();
            AutoWire(display, false);
            return display.gameObject;
        });
    }

    /// <summary>
    /// One button per role, in the order of roles, at y + i * dy. With dy -45, five buttons run
    /// from y down to y - 180. Choose decides whether a button can select a phase: the info bar's
    /// table passes true and the board's table passes false. Each button's text is looked up under
    /// "role_detail_title_" plus the role's name.
    /// </summary>
    static List<PhaseButton> RoleButtons(Transform parent, float x, float y, float dy, bool choose)
    {
        return roles.Select((role, i) =>
        {
            var button = Button(role.ToString(), parent, x, y + i * dy);
            button.GetComponent<BatchedSprite>().originalSize = new Vector2(60, 40);
            MakeText("text", button.transform, 0, 0, Tr._("role_detail_title_" + role));
            var phase = button.gameObject.AddComponent<PhaseButton>();
            phase.phase = role;
            phase.canBeUsedToSelectPhase = choose;
            return phase;
        }).ToList();
    }

    /// <summary>
    /// A named group whose text child sits 60 above its centre, over the buttons placed at 0 and
    /// below.
    /// </summary>
    static GameObject Node(string name, Transform parent)
    {
        var node = Make(name, parent);
        MakeText("text", node.transform, 0, 60);
        return node;
    }

    static GameObject YesNoNode(string name, Transform parent)
    {
        var node = Make(name, parent);
        node.AddComponent<MeshRenderer>();
        node.AddComponent<TextMesh>();
        foreach (var answer in new[] { "yesButton", "noButton" })
        {
            // Yes sits at 0 and No at -50. Each sends its own info-bar message.
            var button = Button(answer, node.transform, 0, answer == "yesButton" ? 0 : -50, answer == "yesButton" ? "uiInfoBarYesButtonClick" : "uiInfoBarNoButtonClick");
            button.GetComponent<BatchedSprite>().originalSize = new Vector2(90, 36);
            button.gameObject.AddComponent<MeshRenderer>();
            button.gameObject.AddComponent<TextMesh>();
        }
        return node;
    }

    static InfoBarNew InfoBar(Transform ui, GameObject handFan)
    {
        var bar = Make("PrefInfoBarNew", ui, 300, 0).AddComponent<InfoBarNew>();
        // These positions are temporary. Game_Small calls BoardViews right after this, and
        // BoardViews moves the bar to z -250 and sets separate lower, upper and minimised
        // positions.
        bar.transform.localPosition = new Vector3(300, 0, -100);
        bar.upperPosition = bar.lowerPosition = new Vector3(300, 0, -100);
        bar.minimizedPosition = new Vector3(380, -230, -100);
        bar.standartOkContentMaxLineLength = 300;
        bar.background = Sprite("background", bar.transform, 0, 0, "common_assets/infobar_background").gameObject;
        bar.minimizeButton = Button("minimizeButton", bar.transform, 60, 110, "uiToggleMinimizeInfoBarClick").GetComponent<BatchedSprite>();
        bar.minimizeButton.originalSize = new Vector2(30, 30);
        bar.minimizeButton.GetComponent<SimpleButton>().spriteNormal = "common_assets/gfe_sj_common_playscreen_popup_minimize_button";
        // The glow starts as an empty object; BoardViews adds its sprite at the minimise button's
        // position.
        bar.minimizeButtonGlow = Make("minimizeButtonGlow", bar.transform);
        bar.handFan = handFan;
        bar.nextPlayerOverlay = Sprite("nextPlayerOverlay", bar.transform, 0, 0, "common_assets/next_player_overlay").gameObject;

        bar.phasenAuswahl = Make("Phasenauswahl", bar.transform);
        var table = Make("PrefPhaseTable", bar.phasenAuswahl.transform).AddComponent<PhaseTableInfoBar>();
        // These role buttons can choose a role. Starting at y 90 and stepping by -45, they run
        // down to y -90.
        table.phaseButtons = RoleButtons(table.transform, 0, 90, -45, true);

        // the yes/no questions write their texts while hidden: onto the node and the buttons themselves
        bar.bibliothek = YesNoNode("bibliothek", bar.transform);
        bar.kapelle = YesNoNode("kapelle", bar.transform);
        bar.gouverner = Node("gouverner", bar.transform);
        // The round text sits at 90, above the node's own text at 60.
        MakeText("round", bar.gouverner.transform, 0, 90);

        bar.baumeister = Node("baumeister", bar.transform);
        LabelButton("okButton", bar.baumeister.transform, 0, 0, "uiOkButtonClick");
        LabelButton("kranButton", bar.baumeister.transform, 0, -50, "uiCraneButtonClick", "Kran");
        var back = LabelButton("backButton", bar.baumeister.transform, 0, -100, "uiBackButtonClick", "Back");
        // Marked with the BACK special action.
        back.gameObject.AddComponent<SpecialActionButton>().enableOnThisAction = SpecialAction.BACK;
        Sprite("sprite", bar.baumeister.transform, 0, 120, "common_assets/gfe_sj_common_playscreen_popup_baumeister_icon");

        // The ok and continue buttons get no label.
        bar.standardWithOk = Node("standardWithOk", bar.transform);
        LabelButton("button", bar.standardWithOk.transform, 0, 0, "uiOkButtonClick");
        Sprite("sprite", bar.standardWithOk.transform, 0, 120, "");
        bar.nextPlayer = Node("nextPlayer", bar.transform);
        LabelButton("button", bar.nextPlayer.transform, 0, 0, "uiContinueButtonClick");
        bar.gameEnd = Node("gameEnd", bar.transform);
        LabelButton("button", bar.gameEnd.transform, 0, 0, "uiContinueButtonClick");
        return bar;
    }

    static void Game_Small()
    {
        var orthogonal = MainCamera();
        var tutorialCamera = MakeCamera("TutorialCamera", ApplicationDefines.LAYER_TUTORIAL, 2);
        var ui = Make("_UI");
        ui.AddComponent<SceneComponent>();

        // the board
        var deck = Sprite("PrefDeckSprite", ui.transform, -370, -150, "common_assets/deck", 50, 70);
        var deckCount = MakeText("deckCount", deck.transform, 0, 0);
        deckCount.gameObject.AddComponent<DeckCardCount>().type = DeckCardCount.Type.DECK;
        var trash = Sprite("PrefTrash", ui.transform, -370, -210, "common_assets/trash", 50, 70).gameObject.AddComponent<Trash>();
        var trashCount = MakeText("trashCount", trash.transform, 0, 0);
        trashCount.gameObject.AddComponent<DeckCardCount>().type = DeckCardCount.Type.TRASH;
        var phaseTable = Make("PrefPhaseTable", ui.transform, -370, 200).AddComponent<PhaseTable>();
        phaseTable.phaseButtons = RoleButtons(phaseTable.transform, 0, 0, -45, false);
        var handFan = Make("PrefHandFan", ui.transform, 0, -190).AddComponent<HandFan>();
        var sideHandFan = Make("PrefSideHandFan", ui.transform, 0, -110).AddComponent<CardFan>();
        var mainPlayerHand = Make("mainPlayerHand", ui.transform).AddComponent<HandDisplay>();
        // Placeholders for one, two and three opponents are pOpponent1_0, pOpponent2_0 and _1, and
        // pOpponent3_0 to _2. That makes six parentless objects, at x -200, 0 and 200 and y 180.
        for (int count = 1; count <= 3; count++)
        {
            for (int i = 0; i < count; i++)
            {
                Make("pOpponent" + count + "_" + i, null, -200 + i * 200, 180);
            }
        }

        var priceDisplay = Make("PrefIPhonePriceTable", ui.transform, 370, 220).AddComponent<IPhonePriceDisplay>();
        AutoWire(priceDisplay, false);
        // Five price sprites, one per price row.
        priceDisplay.spriteNames = new List<string> { "prices 1-1-1-2-2", "prices 1-1-2-2-2", "prices 1-1-2-2-3", "prices 1-2-2-2-3", "prices 1-2-2-3-3" };

        var screenObject = Make("GameScreen");
        var screen = screenObject.AddComponent<GameScreen>();
        screen.orthogonalCamera = orthogonal;
        screen.tutorialCamera = tutorialCamera;

        // The output and the play area hold references to each other. Both links are set before
        // the info bar is built.
        var output = Make("IPhoneGameOutput", ui.transform).AddComponent<IPhoneGameOutput>();
        var playArea = Make("IPhonePlayArea", ui.transform).AddComponent<IPhonePlayArea>();
        playArea.output = output;
        playArea.trash = trash;
        playArea.handFan = handFan;
        playArea.sideHandFan = sideHandFan;
        playArea.mainPlayerHand = mainPlayerHand;
        playArea.phaseTable = phaseTable;
        playArea.deck = deck.gameObject;
        output.playArea = playArea;
        output.priceDisplay = priceDisplay;
        output.infoBarNew = InfoBar(ui.transform, handFan.gameObject);
        // This must come after InfoBar, because BoardViews reads the bar's PhaseTableInfoBar
        // buttons and overrides the bar's positions.
        BoardViews(ui.transform, output.infoBarNew, phaseTable);
        output.spriteAufseher = "iphone/gfe_sj_iphone_playscreen_icon_aufseher";
        output.spriteBaumeister = "iphone/gfe_sj_iphone_playscreen_icon_baumeister";
        output.spriteGoldsucher = "iphone/gfe_sj_iphone_playscreen_icon_goldsucher";
        output.spriteHaendler = "iphone/gfe_sj_iphone_playscreen_icon_haendler";
        output.spriteRatsherr = "iphone/gfe_sj_iphone_playscreen_icon_ratsherr";
        output.spriteCardBackground = "card_icons/gfe_sj_common_playscreen_card_back";
        output.trashCardSpriteType = CardSpriteDefines.SpriteType.IPHONE_NORMAL;

        var loop = Make("GameLoop").AddComponent<GameLoop>();
        loop.infoBarNew = output.infoBarNew;
        loop.output = output;

        ui.AddComponent<SelectionManager>();

        // the card flow: a band of cards seen by its own camera
        int flowLayer = ApplicationDefines.LAYER_PERSPECTIVE;
        // The flow manager has no parent and sits on the perspective layer. Its camera sees that
        // layer, and the pool creates its cards from the flow card prefab on that layer.
        var flow = Make("FlowManager", null, 0, 0, flowLayer).AddComponent<FlowManager>();
        flow.inputCamera = MakeCamera("FlowCamera", flowLayer, 1);
        flow.cardPool = Make("CardPool", flow.transform, 0, 0, flowLayer).AddComponent<CardPool>();
        flow.cardPool.cardPrefabResourceName = "Prefabs/PrefCardFlow";
        flow.cardPool.isManuallyArranged = true; // the flow's cards are placed by their Flow components
        flow.gapSize = 70;
        LabelButton("uiCloseButtonClick", flow.transform, 300, 180, "uiCloseButtonClick", "Close");
        // This button lies on the board's UI rather than in the flow, so it can be tapped while
        // the flow is closed.
        LabelButton("uiFlowButtonClick", ui.transform, 160, -230, "uiFlowButtonClick", "Cards");

        var overlay = Make("Overlay").AddComponent<Overlay>();
        overlay.overlay = Make("overlay", overlay.transform);
        overlay.overlay.AddComponent<MeshRenderer>().enabled = false;
        // When enabled, the 800 by 480 collider covers the whole screen; it starts disabled, with
        // a hidden renderer.
        var blocker = overlay.overlay.AddComponent<BoxCollider>();
        blocker.size = new Vector3(800, 480, 1);
        blocker.enabled = false;
        IngameSettings(ui.transform);

        var details = Make("CardDetailsManager").AddComponent<CardDetailsManager>();
        // At z -300 the details stand in front of the opponent area at -280 and the info bar at
        // -250.
        details.transform.localPosition = new Vector3(0, 0, -300);
        details.prefabDetailCard = Resources.Load("host/PrefDetailCard") as GameObject;
        details.detailCardPosition = Make("detailCardPosition", details.transform);
        details.roleDetails = Make("roleDetails", details.transform);
        Make("image", details.roleDetails.transform).AddComponent<MeshRenderer>();
        MakeText("title", details.roleDetails.transform, 0, 100);
        MakeText("text1", details.roleDetails.transform, 0, 40);
        MakeText("text3", details.roleDetails.transform, 0, -40);
        // The role details and the full-screen collider start inactive.
        details.roleDetails.SetActive(false);
        details.collider = Make("collider", details.transform);
        details.collider.AddComponent<BoxCollider>().size = new Vector3(800, 480, 1);
        details.collider.SetActive(false);
        // The tutorial objects get the game loop; the achievement banner is added last.
        TutorialObjects(loop);
        AchievementBanner();
    }
}
