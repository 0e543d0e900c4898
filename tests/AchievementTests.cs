/*
 * Runs whole scenes through the engine and checks what reaches the game service GSP.Status:
 * leaderboard scores and achievement percentages after a won game against an easy AI, the credits
 * achievement, and the popup shown when no service is set. The ask helper subscribes to a
 * GSP.Status event, sends the request and steps frames until the event hands over a list, which it
 * turns into a dictionary. scores and achievements are its two uses. gain subtracts a board's
 * score read before play from the one read after, so totals from earlier runs cancel out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sanjuan;
using UnityEngine;
using Xunit;

/// Achievements and leaderboards of the signed-in player, as the game screen reports them to the game service.
public class AchievementTests
{
    /// Waits for the game service's answer to a request, as the game does.
    static Dictionary<string, T> ask<T, W>(Action<Action<IEnumerable<W>>> subscribe, Action<Action<IEnumerable<W>>> unsubscribe, Action request, Func<W, string> key, Func<W, T> value)
    {
        // null means no answer yet; an empty but non-null list still ends the wait below.
        IEnumerable<W> answer = null;
        Action<IEnumerable<W>> heard = a => answer = a;
        // Subscribing before the request means an answer raised during request() itself is still
        // caught.
        subscribe(heard);
        request();
        // There is no frame cap here, so the wait lasts until the event fires.
        while (answer == null)
        {
            Engine.Step(1f / 30);
        }
        // The same delegate instance is removed, so handlers don't pile up on the event across
        // calls.
        unsubscribe(heard);
        // ToDictionary throws on a repeated key, so each category or identifier may appear only
        // once in the answer.
        return answer.ToDictionary(key, value);
    }

    static Dictionary<string, long> scores()
    {
        return ask<long, ScoreWrapper>(h => GSP.Status.ScoresForPlayerIdLoadedEvt += h, h => GSP.Status.ScoresForPlayerIdLoadedEvt -= h,
            () => GSP.Status.RetrieveScoresForPlayerId(GSP.Status.PlayerID, null), s => s.Category, s => s.Value);
    }

    static Dictionary<string, float> achievements()
    {
        return ask<float, AchievementWrapper>(h => GSP.Status.AchievementsLoadedEvt += h, h => GSP.Status.AchievementsLoadedEvt -= h,
            () => GSP.Status.LoadAchievements(), a => a.Identifier, a => a.PercentComplete);
    }

    static long gain(Dictionary<string, long> before, Dictionary<string, long> after, string board)
    {
        // A board missing from a dictionary counts as 0, so a board first posted by this game
        // gains its whole value: absent before and 35 after gives 35.
        return after.GetValueOrDefault(board) - before.GetValueOrDefault(board);
    }

    [Fact]
    public void aGameWonAgainstAnEasyAiPostsTheWinAchievementsAndAddsPointsGameAndWinToTheLeaderboards()
    {
        GameScreenTests.loadGameScreen(GameScreenTests.config(ApplicationDefines.PlayerType.HUMAN_LOCAL, ApplicationDefines.PlayerType.CPU_LOCAL));
        var game = GameLoop.instance.getGame();
        var human = game.players[0];
        // eleven monuments and palaces beside the indigo plant: the first builder's phase ends the game, and the human has won it
        var types = new[] { CardDefinition.Type.Reiter, CardDefinition.Type.Siegessaeule, CardDefinition.Type.Statue, CardDefinition.Type.Triumphbogen, CardDefinition.Type.Palast };
        // Up to fifteen searches, three per type; failed removals give null and are dropped. The
        // query is lazy, so the deck is searched only when ToList runs, and Take(11) stops it
        // after the eleventh card found.
        var buildings = types.SelectMany(t => Enumerable.Repeat(t, 3)).Select(t => game.deck.searchAndRemoveCardFromDeck(t)).Where(c => c != null).Take(11);
        human.playArea.cards.AddRange(buildings.ToList());
        // Read before play, so the leaderboard checks measure only this game's additions.
        var before = scores();
        var banner = GameObject.Find("AchievementPopup").GetComponent<AchievementPopup>();
        var bannerTexts = new HashSet<string>();
        var driver = new GameScreenTests.Human();
        driver.listen();
        // Up to 600 seconds of game time at 30 frames a second, stopping early once the driver has
        // heard gameEnd.
        for (int frame = 0; frame < 30 * 600 && driver.endedGame == null; frame++)
        {
            Engine.Step(1f / 30);
            driver.answer();
        }
        // Five more seconds with each frame's banner text recorded, since several messages may
        // show in turn.
        for (int frame = 0; frame < 30 * 5; frame++)
        {
            Engine.Step(1f / 30);
            bannerTexts.Add(banner.text.text);
        }

        Assert.Same(human, game.calculateWinner());
        int vps = game.calculateVps(human);
        Assert.True(vps > 30);
        var after = scores();
        Assert.Equal(vps, gain(before, after, "YOUR_LEADERBOARD_ID_1"));
        Assert.Equal(1, gain(before, after, "YOUR_LEADERBOARD_ID_2"));
        Assert.Equal(1, gain(before, after, "YOUR_LEADERBOARD_ID_3"));
        Assert.Equal(0, gain(before, after, "YOUR_LEADERBOARD_ID_4") + gain(before, after, "YOUR_LEADERBOARD_ID_5"));

        var counters = PlayerStorage.getCurrentlyAuthenticated();
        var posted = achievements();
        Assert.Equal(100f, posted["ACHIEVEMENT_ID_WIN_AI_EASY"]);
        Assert.False(posted.ContainsKey("ACHIEVEMENT_ID_WIN_AI_MEDIUM"));
        Assert.Equal(100f, posted["ACHIEVEMENT_ID_VPS_30"]);
        // The vps counter is compared with the percentage times ten, e.g. 250 stored points expect
        // 25, to 3 decimal places.
        Assert.Equal(counters.getIntValue("vps") / 10f, posted["ACHIEVEMENT_ID_VPS_TOTAL"], 3);
        Assert.True(counters.getIntValue("solo_wins") >= 1);
        Assert.Equal(counters.getIntValue("solo_wins"), posted["ACHIEVEMENT_ID_SOLO_WINS"], 3);
        // The win banner may still be waiting when the frames end, so queued texts count as shown.
        Assert.Contains(Tr._("achievement_win_ai_easy"), bannerTexts.Concat(banner.queuedAchievements));
    }

    [Fact]
    public void theCreditsShowAndPostTheirAchievement()
    {
        StartTests.startEngine(Scenes.Build);
        Scenes.RegisterPrefabs();
        Application.LoadLevel("bootstrap");
        StartTests.run(0.5f);
        // Per the assertions below, this broadcast leads to the Credits level and its achievement.
        Messenger.Broadcast("uiStartGarroza");
        StartTests.run(3f);

        Assert.Equal("Credits", Application.loadedLevelName);
        Assert.Equal(100f, achievements()["ACHIEVEMENT_ID_CREDITS"]);
        Assert.Contains("credits", GameObject.Find("AchievementPopup").GetComponent<AchievementPopup>().text.text);
    }

    [Fact]
    public void theAchievementsAskedForWhileTheGameServiceIsNotSetUpShowThatTheyNeedIt()
    {
        StartTests.startEngine(Scenes.Build);
        Scenes.RegisterPrefabs();
        Application.LoadLevel("bootstrap");
        StartTests.run(0.5f);
        // Reflection clears the static Status property, so the achievements request finds no
        // service.
        var status = typeof(GSP).GetProperty("Status");
        object service = status.GetValue(null);
        status.SetValue(null, null);
        try
        {
            Messenger.Broadcast("uiStartAchievements");
        }
        finally
        {
            // Restored in finally so a throwing broadcast still leaves the static service in place
            // for later tests.
            status.SetValue(null, service);
        }
        StartTests.run(0.5f);

        // The popup is checked after the service is back, so it must have been raised during the
        // broadcast.
        Assert.Equal(Tr._("popup_only_possible_with_gamecenter"), SystemPopup.instance.text.text);
    }
}
