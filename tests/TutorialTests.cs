/*
 * One test starts the tutorial on the game screen and reads its visible text bubbles from the
 * tutorial layer. It waits for each translated key in turn and advances with screen touches, hand
 * taps and UI broadcasts. It counts "chooseCards" broadcasts to show that an empty build is
 * refused and a chosen card is accepted. A second test checks that the tutorial's game output
 * still calls its continuations when no tutorial manager exists.
 */
using System.Collections.Generic;
using System.Linq;
using sanjuan;
using UnityEngine;
using Xunit;

/// The tutorial as the main menu starts it: the game loop instantiates the tutorial prefab on the game screen.
public class TutorialTests
{
    static string bubbles()
    {
        // Only active, non-empty TextMesh texts on the tutorial layer are joined, with newlines
        // turned into spaces, so a key's text can be matched as a substring.
        return string.Join(" | ", Engine.AllObjects().Where(o => o.activeInHierarchy && o.layer == ApplicationDefines.LAYER_TUTORIAL)
            .Select(o => o.GetComponent<TextMesh>()).Where(t => t != null && t.text.Length > 0).Select(t => t.text.Replace("\n", " ")));
    }

    static void waitFor(System.Func<bool> condition)
    {
        // The cap is 1800 frames, or 60 seconds of game time. Running out does not fail here; the
        // callers assert afterwards.
        for (int frame = 0; frame < 30 * 60 && !condition(); frame++)
        {
            Engine.Step(1f / 30);
        }
    }

    static void waitFor(string key)
    {
        // Newlines are replaced the same way as in bubbles, so multi-line translations still
        // match.
        string text = Tr._(key).Replace("\n", " ");
        waitFor(() => bubbles().Contains(text));
        Assert.Contains(text, bubbles());
    }

    /// A finger touches the middle of the screen.
    static void touch()
    {
        InputTests.touch(new Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2));
    }

    static void tapHand()
    {
        var trigger = GameObject.Find("PrefHandTrigger");
        // The Hit names the trigger itself, as a real tap on the hand would.
        trigger.SendMessage("OnTouchClick", new InputLayer.Hit { gameObject = trigger });
    }

    [Fact]
    public void theTutorialLeadsToTheFirstBuildingAndRefusesAnotherOne()
    {
        GameScreenTests.loadGameScreen(new GameStartupConfig { startingPlayer = -1 }, true);
        int chosen = 0;
        bool rolesOffered = false;
        // chosen stays 0 as long as the tutorial refuses the build.
        Messenger.AddListener<Player, IList<Card>, SpecialAction>("chooseCards", (p, cards, action) => chosen++);
        Messenger.AddListener("guiChoosePhaseOpen", () => rolesOffered = true);

        foreach (var key in new[] { "tutorial_welcome", "tutorial_players", "tutorial_buildings" })
        {
            waitFor(key);
            touch();
        }
        waitFor("tutorial_card_detail");
        GameObject.Find("mainPlayer/card0").GetComponent<PrefCard>().click();
        waitFor("tutorial_card_detail_close");
        ((CardDetailsManager)Object.FindObjectOfType(typeof(CardDetailsManager))).hideDetailView();
        waitFor("tutorial_victory_condition");
        touch();
        waitFor("tutorial_cards");
        tapHand();
        waitFor("tutorial_cards_close");
        tapHand();
        waitFor("tutorial_roles");
        touch();
        waitFor("tutorial_roles_action");
        touch();
        waitFor("tutorial_builder");
        // The Baumeister click is broadcast only once the phase choice has opened.
        waitFor(() => rolesOffered);
        Messenger.Broadcast("uiClickPhase", Effect.Phase.Baumeister);
        waitFor("tutorial_builder_choose");
        StartTests.run(2f);

        // OK with no card selected must bring up the error popup, send no chooseCards, and leave
        // the builder_choose bubble in place.
        Messenger.Broadcast("uiOkButtonClick");
        StartTests.run(2f);
        Assert.Equal(Tr._("tutorial_builder_error"), GameObject.Find("SystemPopup/text").GetComponent<TextMesh>().text);
        Assert.Equal(0, chosen);
        Assert.Contains(Tr._("tutorial_builder_choose"), bubbles());

        var human = GameLoop.instance.getGame().players[0];
        // Single throws unless the hand holds exactly one tobacco storage card.
        var tobacco = human.hand.cards.Single(c => c.type == CardDefinition.Type.Tabakspeicher);
        SelectionManager.instance.setCardSelectionState(tobacco, SelectionManager.SelectionState.FocusedAndSelected);
        Messenger.Broadcast("uiOkButtonClick");
        waitFor("tutorial_builder_discard");
        Assert.Equal(1, chosen);
        Assert.Equal(Tr._("tutorial_player"), human.name);
        // Every player after index 0 must use TUTORIAL strength.
        Assert.All(GameLoop.instance.getGame().players.Skip(1), p => Assert.Equal(AIPlayerFactory.Strength.TUTORIAL, p.aiStrength));
    }

    [Fact]
    public void theTutorialsGameOutputGoesOnWhenNoTutorialIsShown()
    {
        // With the singleton cleared there is no tutorial to show. Both continuations must run at
        // once, so the count is 2 right after the two calls.
        TutorialMananger.instance = null;
        int finished = 0;
        var output = new TutorialGameOutput();

        output.newRound(() => finished++, true);
        output.startPhase(Effect.Phase.Baumeister, () => finished++, true);

        Assert.Equal(2, finished);
    }
}
