using System.Collections.Generic;
using System.Linq;
using sanjuan;
using Xunit;

/// Games between AI players, joined as GameLoop joins the core.
public class CoreGameTests
{
    internal class EndCatcher : GameOutputNull
    {
        public Game ended;
        public List<Effect.Phase> phases = new List<Effect.Phase>();

        public override void gameEnd(Game game, System.Action finished, bool really)
        {
            ended = game;
            finished();
        }

        public override void startPhase(Effect.Phase phase, System.Action finished, bool really)
        {
            phases.Add(phase);
            finished();
        }
    }

    internal static Game newGame(int seed, params AIPlayerFactory.Strength[] strengths)
    {
        Log.instance().isNormalLogLevelEnabled = false;
        var factory = new CardFactory();
        var game = new Game(Game.Type.LOCAL, factory, seed);
        game.setupStandardDeck(factory);
        game.setupStandardPriceTable();
        game.shuffle();
        for (int i = 0; i < strengths.Length; i++)
        {
            game.setupAndAddStandartPlayer(i + 1, "p" + (i + 1));
        }
        return game;
    }

    internal static FSMGameLoop play(Game game, EndCatcher output, params AIPlayerFactory.Strength[] strengths)
    {
        var fsm = new FSMGameLoop();
        game.output = output;
        for (int i = 0; i < strengths.Length; i++)
        {
            AIPlayerFactory.createAI(strengths[i]).controlPlayer(game.players[i], game, fsm);
            game.players[i].type = Player.Type.LocalAI;
        }
        fsm.startGame(game, new List<Player>(game.players));
        return fsm;
    }

    /// every card is somewhere: deck, discard pile, hands, buildings, goods and chapels
    internal static int countCards(Game game)
    {
        var inPlay = game.players.SelectMany(p => p.playArea.cards).ToList();
        return game.deck.cards.Count + game.deck.discardedCards.Count + game.deck.removedCards.Count
            + game.players.Sum(p => p.hand.cards.Count) + inPlay.Count
            + inPlay.Count(c => c.cardOnTop != null) + inPlay.Sum(c => c.cardCountBelow);
    }

    [Theory]
    [InlineData(1, AIPlayerFactory.Strength.EASY, AIPlayerFactory.Strength.MEDIUM)]
    [InlineData(2, AIPlayerFactory.Strength.HARD, AIPlayerFactory.Strength.EASY, AIPlayerFactory.Strength.MEDIUM)]
    [InlineData(3, AIPlayerFactory.Strength.MEDIUM, AIPlayerFactory.Strength.HARD, AIPlayerFactory.Strength.EASY, AIPlayerFactory.Strength.TUTORIAL)]
    public void aGameBetweenAIsRunsToItsEndAndRanksThePlayers(int seed, params AIPlayerFactory.Strength[] strengths)
    {
        var game = newGame(seed, strengths);
        var output = new EndCatcher();
        var fsm = play(game, output, strengths);

        Assert.Same(game, output.ended);
        Assert.True(fsm.isGameEnd());
        Assert.Contains(game.players, p => p.playArea.cards.Count >= 12);
        var ranking = game.calculateWinnerRanking();
        Assert.Equal(strengths.Length, ranking.Count);
        for (int i = 1; i < ranking.Count; i++)
        {
            Assert.True(game.calculateVps(ranking[i - 1]) >= game.calculateVps(ranking[i]));
        }
        Assert.Same(ranking[0], game.calculateWinner());
        Assert.Equal(110, countCards(game));
        if (strengths.Length == 2)
        {
            // two players take three roles a round, then the governor passes
            int rounds = output.phases.Count(p => p == Effect.Phase.Rundenanfang);
            int roles = output.phases.Count(p => p != Effect.Phase.Rundenanfang);
            Assert.InRange(roles, 3 * rounds + 1, 3 * rounds + 3);
        }
    }
}
