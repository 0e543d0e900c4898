/*
 * Loads the Game_Small scene from bootstrap with a GameStartupConfig put in the Registry, then
 * drives it with Messenger broadcasts and taps. Human listens for the loop's questions and answers
 * them two seconds later through the UI messages a tapping player would send, so a human seat
 * plays to the end. Other tests check the starting slot, the popup asked before producing or
 * selling nothing, card details on a double tap, Flow's spacing, a popup opened from a popup, the
 * info bar's place, and a card's influence marker.
 */
using System.Collections.Generic;
using System.Linq;
using sanjuan;
using UnityEngine;
using Xunit;

/// The game screen as the host builds it, with a human seat answered through the game loop's own inputs.
public class GameScreenTests
{
    /// Answers the human's questions as a player taps: the first role offered; the fewest cards allowed,
    /// taken from those that may be chosen, then OK, and yes if asked whether to do so; yes to the library;
    /// continue where asked.
    internal class Human
    {
        public int phaseRequests, cardRequests;
        public Game endedGame;
        /// <summary>
        /// Set by the listeners and cleared when answered; askedAt holds the time of the latest
        /// question.
        /// </summary>
        bool phaseAsked, cardsAsked;
        float askedAt;
        int minimum;

        public void listen()
        {
            Messenger.AddListener<Player, List<Effect.Phase>>("guiPlayerRequestChoosePhase", (p, phases) => { phaseAsked = true; askedAt = Time.time; phaseRequests++; });
            Messenger.AddListener<Player, Player.ChoseCardType, IList<Card>>("guiPlayerRequestChooseCards", (p, type, cards) => { cardsAsked = true; askedAt = Time.time; cardRequests++; });
            // The least number of cards the current selection allows.
            Messenger.AddListener<SelectionManager.SelectionInfo>("uiSelectionInfoUpdate", info => minimum = info.minAmount);
            Messenger.AddListener<Game>("gameEnd", g => endedGame = g);
        }

        public void answer()
        {
            // Waits two seconds after the latest question so the screen can open its panels.
            if (Time.time - askedAt < 2f)
            {
                return;
            }
            if (phaseAsked)
            {
                phaseAsked = false;
                // The first phase of the pending request.
                Messenger.Broadcast("uiClickPhase", GameLoop.instance.getFsmGameLoop().getCurrentChoosePhaseRequest().possiblePhases[0]);
            }
            else if (cardsAsked)
            {
                cardsAsked = false;
                var game = GameLoop.instance.getGame();
                // Focused cards are those that may be chosen; the first minimum of them are
                // selected, so minimum 0 selects none.
                var focused = game.allCards.Where(c => SelectionManager.instance.getCardSelectionState(c) == SelectionManager.SelectionState.Focused).ToList();
                foreach (var card in focused.Take(minimum))
                {
                    SelectionManager.instance.setCardSelectionState(card, SelectionManager.SelectionState.FocusedAndSelected);
                }
                Messenger.Broadcast("uiOkButtonClick");
                if (SystemPopup.instance.gameObject.activeSelf)
                {
                    tap("SystemPopup/buttonTwo"); // yes to a move that does not use the whole role
                }
            }
            // Sent on every call past the delay, question or not.
            Messenger.Broadcast("uiInfoBarYesButtonClick");
            Messenger.Broadcast("uiContinueButtonClick");
        }
    }

    internal static GameStartupConfig config(params ApplicationDefines.PlayerType[] types)
    {
        var config = new GameStartupConfig();
        for (int i = 0; i < types.Length; i++)
        {
            // Names run p0, p1 and so on; every seat gets the easy strength.
            config.playerTypes[i] = types[i];
            config.playerNames[i] = "p" + i;
            config.aiStrengths[i] = AIPlayerFactory.Strength.EASY;
        }
        return config;
    }

    internal static void loadGameScreen(GameStartupConfig config, bool tutorial = false)
    {
        StartTests.startEngine(Scenes.Build);
        Log.instance().isNormalLogLevelEnabled = false;
        Scenes.RegisterPrefabs();
        Application.LoadLevel("bootstrap");
        StartTests.run(0.5f);
        Registry.getInstance().setValue("isNetwork", false);
        Registry.getInstance().setValue("isTutorial", tutorial);
        // Set before loading Game_Small; the tests below show it takes its seats and starting
        // player from gameStartupConfig.
        Registry.getInstance().setValue("gameStartupConfig", config);
        Application.LoadLevel("Game_Small");
        StartTests.run(0.1f);
    }

    [Fact]
    public void aHumanAndAnAiPlayTheGameScreenToTheEnd()
    {
        loadGameScreen(config(ApplicationDefines.PlayerType.HUMAN_LOCAL, ApplicationDefines.PlayerType.CPU_LOCAL));
        var human = new Human();
        human.listen();
        // Up to an hour of game time at 30 frames a second.
        for (int frame = 0; frame < 30 * 3600 && human.endedGame == null; frame++)
        {
            Engine.Step(1f / 30);
            human.answer();
        }

        Assert.NotNull(human.endedGame);
        Assert.Contains(human.endedGame.players, p => p.playArea.cards.Count >= 12);
        // More than three of each kind of question shows the human seat really played.
        Assert.True(human.phaseRequests > 3);
        Assert.True(human.cardRequests > 3);
        Assert.Equal(Player.Type.LocalHuman, human.endedGame.players[0].type);
        Assert.Equal(Player.Type.LocalAI, human.endedGame.players[1].type);
    }

    [Fact]
    public void theStartingPlayerChosenBySlotBeginsWhenASlotBeforeItIsEmpty()
    {
        var setup = config(ApplicationDefines.PlayerType.HUMAN_LOCAL, ApplicationDefines.PlayerType.NONE, ApplicationDefines.PlayerType.CPU_LOCAL);
        setup.startingPlayer = 2;
        loadGameScreen(setup);
        StartTests.run(1f);

        var governor = GameLoop.instance.getGame().players.Single(p => p.gouverner);
        // Starting player 2 must make the seat with id 3 governor, so the empty slot 1 neither
        // shifts ids nor the starting seat.
        Assert.Equal(3, governor.id);
    }

    /// Takes the role as governor, with one card that could be chosen, and presses OK with none chosen: the question comes first.
    static ChooseCardsRequest okWithNothingChosenAsksFirst(Effect.Phase role, Player.ChoseCardType type, System.Action<Game> before)
    {
        var setup = config(ApplicationDefines.PlayerType.HUMAN_LOCAL, ApplicationDefines.PlayerType.CPU_LOCAL);
        setup.startingPlayer = 0;
        loadGameScreen(setup);
        // Ten seconds for the screen to reach the human's role choice.
        StartTests.run(10f);
        // before can change the game first, e.g. put a good on a building.
        before(GameLoop.instance.getGame());
        Messenger.Broadcast("uiClickPhase", role);
        StartTests.run(3f);
        var request = GameLoop.instance.getFsmGameLoop().getCurrentChooseCardsRequest();
        // The request must offer exactly one card.
        Assert.Equal((type, 1), (request.type, request.fromCards.Count));

        Messenger.Broadcast("uiOkButtonClick"); // the info bar's "Produce nothing" or "Sell nothing"
        StartTests.run(1f);
        Assert.True(SystemPopup.instance.gameObject.activeSelf);
        Assert.Equal(Tr._("stupid_turn_popup_message"), GameObject.Find("SystemPopup/text").GetComponent<TextMesh>().text);
        // The request still stands: the popup comes before any answer is sent.
        Assert.Same(request, GameLoop.instance.getFsmGameLoop().getCurrentChooseCardsRequest());
        return request;
    }

    [Fact]
    public void producingNothingWhileABuildingCouldProduceAsksFirstAndGoesOnWithYes()
    {
        var request = okWithNothingChosenAsksFirst(Effect.Phase.Aufseher, Player.ChoseCardType.Produce, game => { });

        tap("SystemPopup/buttonTwo");
        StartTests.run(2f);
        // After yes a new request follows, and the offered building still holds no good.
        Assert.NotSame(request, GameLoop.instance.getFsmGameLoop().getCurrentChooseCardsRequest());
        Assert.Null(request.fromCards[0].cardOnTop);
    }

    [Fact]
    public void sellingFewerGoodsThanCouldBeSoldAsksFirst()
    {
        // A good drawn onto the first building makes one sellable.
        okWithNothingChosenAsksFirst(Effect.Phase.Haendler, Player.ChoseCardType.Sell,
            game => game.players[0].playArea.cards[0].cardOnTop = game.deck.drawCard(game.random));
    }

    internal static void tap(string path)
    {
        InputTests.touch(ScreenView.FindTapPoint(path).Value);
    }

    [Fact]
    public void aDoubleTapOnAHandCardShowsItsNameTextsAndPointsAndATapClosesThem()
    {
        loadGameScreen(config(ApplicationDefines.PlayerType.HUMAN_LOCAL, ApplicationDefines.PlayerType.CPU_LOCAL));
        StartTests.run(3f);
        // A hand card bound to a card; its object name gives its tap path under the hand fan.
        var prefCard = Object.FindObjectsOfType(typeof(PrefCard)).Cast<PrefCard>().First(c => c.context == AbstractCard.Context.HAND && c.card != null);
        var card = prefCard.card;
        string path = "_UI/PrefHandFan/" + prefCard.name;

        tap(path);
        // Two taps in a row make the double tap.
        tap(path);
        StartTests.run(0.5f);

        var details = Object.FindObjectsOfType(typeof(CardDetails)).Cast<CardDetails>().Single();
        Assert.Equal(Tr._(card.type + "_name"), details.textName.text);
        Assert.Equal(Tr._(card.type + "_title"), details.textTitle.text);
        Assert.Equal(card.cost.ToString(), details.textCostRight.text);
        // Zero victory points show as a question mark.
        Assert.Equal(card.victoryPoints == 0 ? "?" : card.victoryPoints.ToString(), details.textVictoryPointsNumber.text);
        Assert.True(GameManager.isPaused());

        tap("CardDetailsManager/collider");
        StartTests.run(0.5f);
        Assert.False(details.gameObject.activeSelf);
        Assert.False(GameManager.isPaused());
    }

    [Fact]
    public void cardsNewToTheBandStartAtTheirPlacesInTheList()
    {
        StartTests.startEngine(scene => { });
        var model = new GameObject("model").AddComponent<Flow>();
        model.gapSize = 70;
        var objects = new List<GameObject> { model.gameObject, new GameObject("a"), new GameObject("b") };

        Flow.syncWithList(objects);
        Engine.Step(1f / 30);

        // With gap 70, positions are index times gap after one frame: 0, 70, 140.
        Assert.Equal(new[] { 0f, 70f, 140f }, objects.Select(o => o.transform.position.x));
    }

    [Fact]
    public void aPopupThatAPopupsButtonOpensStaysOnTheScreen()
    {
        loadGameScreen(config(ApplicationDefines.PlayerType.HUMAN_LOCAL, ApplicationDefines.PlayerType.CPU_LOCAL));
        // Yes on the first popup opens a second; it must not be hidden by the first one closing.
        PopupManager.showWithTwoButtons("", "first", "yes", () => PopupManager.showAlertWithTitleMessageAndButton("", "second", "ok", null), "no", null);
        StartTests.run(0.5f);

        tap("SystemPopup/buttonOne");
        StartTests.run(0.5f);

        Assert.True(SystemPopup.instance.gameObject.activeSelf);
        Assert.Equal("second", SystemPopup.instance.text.text);
    }

    [Fact]
    public void theInfoBarOpensAtItsOwnPlaceWhenTheRoleChoiceStandsAwayFromItsMiddle()
    {
        var setup = config(ApplicationDefines.PlayerType.HUMAN_LOCAL, ApplicationDefines.PlayerType.CPU_LOCAL);
        setup.startingPlayer = 0;
        loadGameScreen(setup);
        var bar = (InfoBarNew)Object.FindObjectOfType(typeof(InfoBarNew));
        // Moves the role choice 60 units up, away from the bar's middle.
        bar.phasenAuswahl.transform.localPosition = new Vector3(0, 60, 0);
        bool rolesOffered = false;
        Messenger.AddListener("guiChoosePhaseOpen", () => rolesOffered = true);
        // Steps until the role choice opens, for up to a minute.
        for (int frame = 0; frame < 30 * 60 && !rolesOffered; frame++)
        {
            Engine.Step(1f / 30);
        }
        StartTests.run(0.5f);

        Assert.True(rolesOffered);
        Assert.Equal(bar.lowerPosition, bar.transform.position);
    }

    [Fact]
    public void aCardWithoutAnActiveTextMarksThatItInfluencesTheSituation()
    {
        StartTests.startEngine(scene => { });
        var go = new GameObject("card");
        go.transform.position = new Vector3(100, 50, 0);
        var prefCard = go.AddComponent<PrefCard>();
        prefCard.cardSprite = go.AddComponent<BatchedSprite>();
        prefCard.prefabInfluenceMarker = new GameObject("InfluenceMarker");
        prefCard.card = new CardFactory().create(CardDefinition.Type.Schmiede);
        prefCard.card.isInfluencingCurrentSituation = true;
        prefCard.isVisible = true;

        prefCard.refresh();

        Assert.Equal(1, go.transform.childCount);
        // The marker is the only child, placed at the card's position with z lowered by 10: 100,
        // 50, 0 gives 100, 50, -10.
        Assert.Equal(new Vector3(100, 50, -10), go.transform.GetChild(0).position);
    }
}
