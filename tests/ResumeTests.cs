/*
 * Plays a local game on the game screen until a human question is left open, then simulates a
 * restart and checks that the saved game comes back. ids and board turn the table into text, so
 * the board before and after the restart can be compared as strings. questions records each
 * request the GUI receives through Messenger listeners. The first test resets the engine, loads
 * bootstrap, starts a local game, answers the popup and checks the result, then plays to the end.
 * The second moves saved data between storage keys to check that a resumed tutorial game is saved
 * again under its own key.
 */
using System.Collections.Generic;
using System.Linq;
using sanjuan;
using UnityEngine;
using Xunit;

/// Save and resume: the game loop stores a local game at each question, and the main menu offers it again.
public class ResumeTests
{
    static string ids(IEnumerable<Card> cards)
    {
        // Each card is written as its id, then "+" and the id of the card on top, then "_" and the
        // number of cards below. For example, a card 12 with card 40 on it and two below gives
        // "12+40_2".
        return string.Join(",", cards.Select(c => c.id + (c.cardOnTop != null ? "+" + c.cardOnTop.id : "") + (c.cardCountBelow > 0 ? "_" + c.cardCountBelow : "")));
    }

    /// What the board shows: hands, buildings with their goods, the deck, the discards, the round and the governor.
    static string board(Game game)
    {
        // "*" marks the governor. Players are listed in game order, followed by deck, discards and
        // round.
        return string.Join(" | ", game.players.Select(p => p.id + (p.gouverner ? "*" : "") + " hand " + ids(p.hand.cards) + " buildings " + ids(p.playArea.cards)))
            + " | deck " + ids(game.deck.cards) + " | discards " + ids(game.deck.discardedCards) + " | round " + game.roundCounter;
    }

    /// Writes down each question the game loop asks the human.
    static List<string> questions()
    {
        var asked = new List<string>();
        // Both listeners record the player id and what was offered, so a question asked again
        // after the restart reads exactly like the original.
        Messenger.AddListener<Player, List<Effect.Phase>>("guiPlayerRequestChoosePhase", (p, phases) => asked.Add(p.id + " role " + string.Join(",", phases)));
        Messenger.AddListener<Player, Player.ChoseCardType, IList<Card>>("guiPlayerRequestChooseCards", (p, type, cards) => asked.Add(p.id + " " + type + " " + ids(cards)));
        return asked;
    }

    /// Plays the game screen until the human is asked for the sixth time, and leaves that question open.
    static GameScreenTests.Human playUntilTheSixthQuestion()
    {
        var human = new GameScreenTests.Human();
        human.listen();
        // The cap of 30 × 600 frames is 600 seconds of game time at 30 frames per second. The loop
        // stops as soon as phase and card requests reach six.
        for (int frame = 0; frame < 30 * 600 && human.phaseRequests + human.cardRequests < 6; frame++)
        {
            Engine.Step(1f / 30);
            human.answer();
        }
        // A further second passes with the sixth question unanswered, so the game loop has stored
        // the game at that question.
        StartTests.run(1f);
        return human;
    }

    [Fact]
    public void aGameLeftAtAQuestionIsResumedAfterARestartWithTheSameBoardAndQuestionAndPlaysOnToItsEnd()
    {
        GameScreenTests.loadGameScreen(GameScreenTests.config(ApplicationDefines.PlayerType.HUMAN_LOCAL, ApplicationDefines.PlayerType.CPU_LOCAL));
        var asked = questions();
        playUntilTheSixthQuestion();
        string left = board(GameLoop.instance.getGame());
        string open = asked.Last();

        // the program ends and starts again on the same data
        Engine.Reset();
        // Cleanup drops the listeners of the first run, including those from questions(), which is
        // why questions() and listen are called again below.
        Messenger.Cleanup();
        Application.LoadLevel("bootstrap");
        StartTests.run(0.5f);
        Messenger.Broadcast("uiStartLocalGame");
        StartTests.run(0.5f);
        // The popup's first button is answered. The assertions below expect the stored game to be
        // loaded onto Game_Small.
        GameScreenTests.tap("SystemPopup/buttonOne");
        asked = questions();
        var human = new GameScreenTests.Human();
        human.listen();
        StartTests.run(1f);

        Assert.Equal("Game_Small", Application.loadedLevelName);
        Assert.Equal(left, board(GameLoop.instance.getGame()));
        // Exactly one question arrives after the restart, and it is the one left open.
        Assert.Equal(new[] { open }, asked);
        Assert.All(GameLoop.instance.getGame().players.Skip(1), p => Assert.Equal(Player.Type.LocalAI, p.type));
        var taken = GameLoop.instance.getGame().players.SelectMany(p => p.lastChosenPhases).OrderBy(p => p).ToList();
        var table = (PhaseTable)Object.FindObjectOfType(typeof(PhaseTable));
        Assert.NotEmpty(taken);
        // The roles already taken this round must show as used buttons on the phase table,
        // compared as sorted lists.
        Assert.Equal(taken, table.phaseButtons.Where(b => b.used).Select(b => b.phase).OrderBy(p => p));
        // The cap of 30 × 3600 frames is one hour of game time. The loop ends once the human is
        // told the game ended.
        for (int frame = 0; frame < 30 * 3600 && human.endedGame == null; frame++)
        {
            Engine.Step(1f / 30);
            human.answer();
        }
        Assert.NotNull(human.endedGame);
        Assert.True(human.endedGame.roundCounter > 1);
    }

    [Fact]
    public void aResumedTutorialGameIsStoredAgainAtItsNextQuestion()
    {
        GameScreenTests.loadGameScreen(GameScreenTests.config(ApplicationDefines.PlayerType.HUMAN_LOCAL, ApplicationDefines.PlayerType.CPU_LOCAL));
        playUntilTheSixthQuestion();
        var storage = StorageManager.getInstance();
        // The saved game and input are copied from the restoreGame keys to the restoreTutorial
        // keys, and restoreGame_game is removed, so only a tutorial save exists.
        storage.setStringValue("restoreTutorial_game", storage.getStringValue("restoreGame_game"));
        storage.setStringValue("restoreTutorial_input", storage.getStringValue("restoreGame_input"));
        storage.removeValue("restoreGame_game");

        GameSerialization.loadLastState("restoreTutorial");
        // The tutorial key is removed right after loading. Its return after the run shows the
        // resumed game stored itself again at its next question, and the restoreGame key stays
        // absent.
        storage.removeValue("restoreTutorial_game");
        StartTests.run(1f);

        Assert.True(storage.hasValue("restoreTutorial_game"));
        Assert.False(storage.hasValue("restoreGame_game"));
    }
}
