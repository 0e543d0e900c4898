/*
 * Plays a phone game screen with two local humans and one AI, then checks what the board shows.
 * After the first human takes a role, the hand-over makes the second human the main player with
 * his own hand; a tap on an opponent opens his buildings and pauses the game until a tap on the
 * background closes them. runUntil steps frames for up to two minutes of game time, and tap sends
 * a began touch then an ended touch at a named object's tap point.
 */
using System;
using System.Linq;
using sanjuan;
using UnityEngine;
using Xunit;

/// Looking at the board on the phone's game screen: the hand-over between two humans, an opponent's buildings.
public class BoardViewTests
{
    static void runUntil(Func<bool> condition)
    {
        for (int frame = 0; frame < 30 * 120 && !condition(); frame++)
        {
            Engine.Step(1f / 30);
        }
        // Rechecked after the loop, so a timeout fails the test instead of going on.
        Assert.True(condition());
    }

    static void tap(string name)
    {
        // FindTapPoint returns a nullable; .Value throws if the name has no tap point.
        var touch = new Touch { position = ScreenView.FindTapPoint(name).Value, phase = TouchPhase.Began, tapCount = 1 };
        Engine.SetInput(new[] { touch });
        Engine.Step(1f / 30);
        // The same Touch is reused with its phase changed, so began and ended fall on one spot on
        // successive frames.
        touch.phase = TouchPhase.Ended;
        Engine.SetInput(new[] { touch });
        StartTests.run(0.5f);
    }

    static IPhonePlayArea startTwoHumansAndAnAi()
    {
        var setup = GameScreenTests.config(ApplicationDefines.PlayerType.HUMAN_LOCAL, ApplicationDefines.PlayerType.HUMAN_LOCAL, ApplicationDefines.PlayerType.CPU_LOCAL);
        // Slot 0 starts, so the first role choice belongs to the first human.
        setup.startingPlayer = 0;
        GameScreenTests.loadGameScreen(setup);
        runUntil(() => GameLoop.instance.infoBarNew.phasenAuswahl.activeSelf);
        return (IPhonePlayArea)UnityEngine.Object.FindObjectOfType(typeof(IPhonePlayArea));
    }

    [Fact]
    public void theHandOverTurnsTheBoardToTheNextHumanWithHisOwnHand()
    {
        var playArea = startTwoHumansAndAnAi();
        var bar = GameLoop.instance.infoBarNew;
        var players = GameLoop.instance.getGame().players;
        Messenger.Broadcast("uiClickPhase", Effect.Phase.Goldsucher);
        // Until the next-player prompt is answered the board still belongs to players[0] with his
        // hand hidden.
        runUntil(() => bar.nextPlayer.activeSelf);

        Assert.Same(players[0], playArea.getMainPlayer());
        Assert.False(playArea.handFan.gameObject.activeSelf);

        Messenger.Broadcast("uiContinueButtonClick");
        StartTests.run(0.5f);

        Assert.Same(players[1], playArea.getMainPlayer());
        var shown = playArea.handFan.GetComponentsInChildren<PrefCard>().Select(c => c.card);
        // Both sides are ordered by id, so the hand is compared regardless of its order in the
        // fan.
        Assert.Equal(players[1].hand.cards.OrderBy(c => c.id), shown.OrderBy(c => c.id));
        Assert.True(playArea.getPlayerDisplay(players[1]).isActive);
        Assert.False(playArea.getPlayerDisplay(players[2]).isActive);
    }

    [Fact]
    public void aTapOnAnOpponentShowsHisBuildingsWhileTheGameWaitsAndATapBesideClosesThem()
    {
        startTwoHumansAndAnAi();
        var area = (IPhoneOpponentPlayArea)Resources.FindObjectsOfTypeAll(typeof(IPhoneOpponentPlayArea)).First();
        var opponent = GameObject.Find("opponent1").GetComponent<IPhonePlayerDisplaySmall>();

        tap("opponent1");
        Assert.True(area.gameObject.activeSelf);
        Assert.True(GameManager.isPaused());
        Assert.Equal(opponent.player.playArea.cards, area.GetComponentsInChildren<PrefCard>().Select(c => c.card));

        tap("PrefIPhoneOpponentPlayArea/background");
        Assert.False(area.gameObject.activeSelf);
        Assert.False(GameManager.isPaused());
        // After closing, the opponent's display must be back at depth 0.
        Assert.Equal(0f, opponent.transform.position.z);
    }
}
