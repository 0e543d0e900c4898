/*
 * Builds the end screen's summary of a finished game. generateFromGame walks the game's players,
 * takes each one's victory point breakdown from VictoryPointCalculator and a place from the game's
 * winner ranking, and then moves that place up past any better-ranked players it ties with. The
 * static instance starts as an empty summary; generateFromGame returns a new object and does not
 * fill that instance.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using sanjuan;

/** @brief the result of a finished game as the end screen shows it: each player's points by category and rank */
public class GameStatistics
{
    public class PlayerStatistics
    {
        public string name;
        public Player.Color color;
        public string avatarSpriteName;
        public Texture avatarTexture;
        /** @brief 0 for the winner; players who tie share a rank */
        public int rank;
        public int cardCount;
        public int resourceCount;
        public int sumVictoryPoints;
        public bool victoryPointTie;
        public int victoryPointsBuildings;
        public int victoryPointsKapelle;
        public int victoryPointsTriumphbogen;
        public int victoryPointsRathaus;
        public int victoryPointsZunfthalle;
        public int victoryPointsPalast;
    }

    public static GameStatistics instance = new GameStatistics();

    public List<PlayerStatistics> players = new List<PlayerStatistics>();

    public static GameStatistics generateFromGame(Game game)
    {
        var statistics = new GameStatistics();
        var ranking = game.calculateWinnerRanking();
        foreach (var player in game.players)
        {
            var details = VictoryPointCalculator.calculateDetails(player);
            // The place starts as the player's index in the ranking list, where 0 is first.
            int place = ranking.IndexOf(player);
            // For ranking A, B, C where B ties A and C ties B, B walks from 1 to 0 and C walks
            // from 2 to 0, so ties chain down the list.
            while (place > 0 && isTie(ranking[place - 1], player))
            {
                place--;
            }
            // resourceCount counts the play-area cards that carry another card on top.
            statistics.players.Add(new PlayerStatistics {
                name = player.name,
                color = player.color,
                avatarSpriteName = CommonPlayerDisplay.getAvatarImage(player),
                rank = place,
                cardCount = player.countHandCards(),
                resourceCount = player.playArea.cards.Count(c => c.cardOnTop != null),
                sumVictoryPoints = details.sum,
                victoryPointsBuildings = details.step0Buildings,
                victoryPointsKapelle = details.step1Kapelle,
                victoryPointsTriumphbogen = details.step22Triumphbogen,
                victoryPointsRathaus = details.step20Rathaus,
                victoryPointsZunfthalle = details.step21Zunfthalle,
                victoryPointsPalast = details.step3Palast,
            });
        }
        return statistics;
    }

    private static bool isTie(Player a, Player b)
    {
        var da = VictoryPointCalculator.calculateDetails(a);
        var db = VictoryPointCalculator.calculateDetails(b);
        // Players tie only when both the sum and handcardResCount are equal; otherwise the ranking
        // order stands.
        return da.sum == db.sum && da.handcardResCount == db.handcardResCount;
    }
}
