/*
 * Runs whole games of the rules core without scenes. newGame builds a seeded deck, price table and
 * players; play gives each seat an AI and starts an FSMGameLoop; EndCatcher records started phases
 * and the end through the game's output and answers at once. The games are checked to end, rank
 * players by points and keep 110 cards across every place, also with a Monte Carlo AI close to the
 * end. Smaller tests cover the Monte Carlo search on a one-move game, restoring game data over a
 * chapel, a state machine whose enter action holds a change, and loop snapshots taken mid-choice
 * that must play on to the same end as the original.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using sanjuan;
using Xunit;

/// Games between AI players, joined as GameLoop joins the core.
public class CoreGameTests
{
    /// <summary>
    /// Both overrides call finished at once, so the loop goes on without any display; phases keeps
    /// every started phase in order.
    /// </summary>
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
        // Silences normal logging for the many games these tests run.
        Log.instance().isNormalLogLevelEnabled = false;
        var factory = new CardFactory();
        var game = new Game(Game.Type.LOCAL, factory, seed);
        game.setupStandardDeck(factory);
        game.setupStandardPriceTable();
        game.shuffle();
        // Only strengths.Length is used here: it sets the number of seats, with ids from 1 and
        // names p1, p2 and so on; the AIs themselves are made in play.
        for (int i = 0; i < strengths.Length; i++)
        {
            game.setupAndAddStandartPlayer(i + 1, "p" + (i + 1));
        }
        return game;
    }

    internal static FSMGameLoop play(Game game, EndCatcher output, params AIPlayerFactory.Strength[] strengths)
    {
        // One AI per strength, in seat order.
        return play(game, output, strengths.Select(AIPlayerFactory.createAI).ToArray());
    }

    internal static FSMGameLoop play(Game game, EndCatcher output, params AIPlayerBase[] ais)
    {
        var fsm = new FSMGameLoop();
        game.output = output;
        for (int i = 0; i < ais.Length; i++)
        {
            // AI i controls seat i, so there must be no more AIs than players.
            ais[i].controlPlayer(game.players[i], game, fsm);
            game.players[i].type = Player.Type.LocalAI;
        }
        // With every seat an AI and EndCatcher answering at once, the tests expect the game to
        // have ended when startGame returns.
        fsm.startGame(game, new List<Player>(game.players));
        return fsm;
    }

    /// every card is somewhere: deck, discard pile, hands, buildings, goods and chapels
    internal static int countCards(Game game)
    {
        // Goods and chapel cards lie on buildings, so they are added apart: a chapel with 3 cards
        // below plus a building holding one good give 2 + 1 + 3 = 6.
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
        // Some player reached twelve buildings.
        Assert.Contains(game.players, p => p.playArea.cards.Count >= 12);
        var ranking = game.calculateWinnerRanking();
        Assert.Equal(strengths.Length, ranking.Count);
        // The ranking must run from most points to fewest; equal neighbours pass.
        for (int i = 1; i < ranking.Count; i++)
        {
            Assert.True(game.calculateVps(ranking[i - 1]) >= game.calculateVps(ranking[i]));
        }
        Assert.Same(ranking[0], game.calculateWinner());
        // Every card must be in exactly one counted place.
        Assert.Equal(110, countCards(game));
        if (strengths.Length == 2)
        {
            // two players take three roles a round, then the governor passes
            int rounds = output.phases.Count(p => p == Effect.Phase.Rundenanfang);
            int roles = output.phases.Count(p => p != Effect.Phase.Rundenanfang);
            // e.g. 10 round starts allow 31 to 33 roles.
            Assert.InRange(roles, 3 * rounds + 1, 3 * rounds + 3);
        }
    }

    [Fact]
    public void theMonteCarloAISearchingToTheGamesEndPlaysItsLastRoundsToTheEnd()
    {
        var production = new[] { CardDefinition.Type.Zuckermuehle, CardDefinition.Type.Tabakspeicher, CardDefinition.Type.Kaffeeroesterei,
            CardDefinition.Type.Silberschmelze, CardDefinition.Type.Indigokueperei };
        for (int seed = 1; seed <= 6; seed++)
        {
            var game = newGame(seed, AIPlayerFactory.Strength.MEDIUM, AIPlayerFactory.Strength.MEDIUM);
            // eleven buildings: the searches of its last rounds meet the game's end
            game.players[0].playArea.cards.AddRange(Enumerable.Range(0, 10).Select(i => game.deck.searchAndRemoveCardFromDeck(production[i % 5])).ToList());
            var output = new EndCatcher();
            // The Monte Carlo AI in seat 0 searches while its run counter is below 50; seat 1 is a
            // medium AI.
            play(game, output, new AIPlayerMonteCarlo(run => run < 50), AIPlayerFactory.createAI(AIPlayerFactory.Strength.MEDIUM));

            Assert.Same(game, output.ended);
            Assert.Equal(110, countCards(game));
            var cards = game.deck.cards.Concat(game.deck.discardedCards).Concat(game.deck.removedCards)
                .Concat(game.players.SelectMany(p => p.hand.cards.Concat(p.playArea.cards))).ToList();
            // Each card found in a place must be the very instance the id lookup returns, and no
            // id may appear twice.
            Assert.All(cards, c => Assert.Same(game.findCardById(c.id), c));
            Assert.Equal(cards.Count, cards.Select(c => c.id).Distinct().Count());
        }
    }

    /// a game of one move: "win" ends it won, "play" leaves a game whose one move ends it lost
    class OneMove : MonteCarloSearchableGame<string>
    {
        /// <summary>
        /// The moves joined: "" at the start, then "win" or "play", then "playon".
        /// </summary>
        string played = "";

        public MonteCarloSearchableGame<string> copy() { return new OneMove { played = played }; }
        /// <summary>
        /// A finished game offers no moves; after "play" only "on" is left.
        /// </summary>
        public IEnumerable<string> listPossibleActions() { return isFinished() ? new string[0] : played == "" ? new[] { "play", "win" } : new[] { "on" }; }
        public void applyAction(string action) { played += action; }
        public bool isFinished() { return played == "win" || played == "playon"; }
        public float endValue() { return played == "win" ? 1 : -1; }
        /// <summary>
        /// Any simulation counts as a loss.
        /// </summary>
        public float simluateToTheEnd() { return -1; }
    }

    [Fact]
    public void theMonteCarloSearchCountsEveryVisitOfAFinishedGameAndTakesTheWinningMove()
    {
        Log.instance().isNormalLogLevelEnabled = false;
        var search = new MonteCarloSearchTree<string, OneMove>.MonteCarloSearch(new OneMove());

        // Only "win" is worth 1; "play" leads to "playon", worth -1, so 100 runs must pick "win".
        Assert.Equal("win", search.searchNextBestAction(run => run < 100));
    }

    [Fact]
    public void gameDataWithNoCardsBelowTheChapelTakesBackTheCardsThatLayBelowItHere()
    {
        var game = newGame(4, AIPlayerFactory.Strength.EASY, AIPlayerFactory.Strength.EASY);
        var player = game.players[0];
        var chapel = game.deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Kapelle);
        player.playArea.cards.Add(chapel);
        // The data sent holds the chapel with nothing below; the hash matches that state.
        var sent = RawGameData.createFromGame(game);
        string hash = game.calculateHash();
        var deposited = player.hand.cards[0];
        // The first hand card is moved under the chapel after the snapshot.
        chapel.putCardBelow(deposited);
        player.hand.cards.Remove(deposited);

        // Restoring the data must undo the move: nothing below, the card back in hand, and the
        // hash as before.
        game.setContent(sent);

        Assert.Equal(0, chapel.cardCountBelow);
        Assert.Contains(deposited, player.hand.cards);
        Assert.Equal(hash, game.calculateHash());
    }

    enum Lamp { Off, On, Dim }
    enum Press { Button }

    [Fact]
    public void aStateChangeHeldByAnEnterActionGoesOnWithTheWaitingTriggersWhenContinued()
    {
        var machine = new FiniteStateMachine<Lamp, Press>();
        machine.addTransition(Lamp.Off, Press.Button, FiniteStateMachine<Lamp, Press>.ALWAYS, () => { }, Lamp.On);
        machine.addTransition(Lamp.On, Press.Button, FiniteStateMachine<Lamp, Press>.ALWAYS, () => { }, Lamp.Dim);
        // Entering On interrupts the change, so the second press waits instead of moving On to
        // Dim.
        machine.addStateEnterAction(Lamp.On, () => machine.interruptStateChange());
        machine.start(Lamp.Off);
        machine.notifyTrigger(Press.Button);
        machine.notifyTrigger(Press.Button);
        Assert.Equal(Lamp.On, machine.state);

        // Continuing runs the waiting press, On to Dim.
        machine.continueStateChange();

        Assert.Equal(Lamp.Dim, machine.state);
    }

    /// <summary>
    /// Each seat takes the first of these roles that is offered.
    /// </summary>
    static readonly Effect.Phase[] preference =
        { Effect.Phase.Baumeister, Effect.Phase.Ratsherr, Effect.Phase.Aufseher, Effect.Phase.Haendler, Effect.Phase.Goldsucher };

    /// the same choices for the same situation: build the most expensive card, otherwise as RuleTests.plain
    static IList<Card> policy(RuleTests.Ask a) =>
        a.type == Player.ChoseCardType.Build ? a.from.OrderByDescending(c => c.cost).Take(a.max).ToList() : RuleTests.plain(a);

    /// <summary>
    /// Fixed answers to every seat's card and role questions, so the original and its copies decide
    /// alike.
    /// </summary>
    static void drive(Game game, EndCatcher output)
    {
        game.output = output;
        foreach (var p in game.players)
        {
            RuleTests.answer(p, policy);
            // First throws if none of the preferred roles is possible.
            p.selectPhase = new SelectPhaseDelegate((possible, done) => done(preference.First(possible.Contains)));
        }
    }

    /// <summary>
    /// Names with points, the round counter and the game hash joined by semicolons; equal strings
    /// mean the same end.
    /// </summary>
    static string result(FSMGameLoop loop) =>
        string.Join(";", loop.game.players.Select(p => p.name + ":" + loop.game.calculateVps(p)))
        + ";" + loop.game.roundCounter + ";" + loop.game.calculateHash();

    /// held in the builder's payment, the councillor's pool (cards in no hand nor deck) and the round start
    [Theory]
    [InlineData(Player.ChoseCardType.PayWith)]
    [InlineData(Player.ChoseCardType.Keep)]
    [InlineData(Player.ChoseCardType.Deposit)]
    public void aSnapshotTakenWhileAHumanChoosesPlaysOnToTheSameEnd(Player.ChoseCardType holdAt)
    {
        // Two seats; newGame ignores the strength values.
        var game = newGame(5, new AIPlayerFactory.Strength[2]);
        var output = new EndCatcher();
        drive(game, output);
        RuleTests.Ask held = null;
        ChoseCardResult resume = null;
        var human = game.players[0];
        human.playArea.cards.Add(game.deck.searchAndRemoveCardFromDeck(CardDefinition.Type.Kapelle));
        // Kept so every other question still goes to the answers drive installed.
        var asNormal = human.selectCards;
        human.type = Player.Type.LocalHuman;
        human.selectCards = new SelectCardsDelegate((type, min, max, from, specials, done) =>
        {
            // From round 3 on, the first question of the wanted type is held: done is stored, not
            // called, so startGame returns with the loop waiting.
            if (held == null && type == holdAt && game.roundCounter >= 3)
            {
                held = new RuleTests.Ask(type, min, max, from.ToList(), specials);
                resume = done;
                return;
            }
            asNormal.chooseCards(type, min, max, from, specials, done);
        });
        var loop = new FSMGameLoop();
        loop.startGame(game, new List<Player>(game.players));
        // Fails if the game ended before such a question came.
        Assert.NotNull(held);

        var table = new Hashtable();
        loop.toHashtable(table);
        // Three copies, one per way of taking a snapshot: from the table, by deepCopy, and from
        // the table after Encode and Decode.
        var copies = new List<FSMGameLoop> { new FSMGameLoop(), loop.deepCopy(), new FSMGameLoop() };
        copies[0].fromHashtable(table);
        copies[2].fromHashtable(SerializeHelper.Decode(SerializeHelper.Encode(table)));

        // a snapshot keeps the seed, not the generator's state: the copies restart it
        game.random = new NPack.MersenneTwister(game.randomSeed);
        // Answering the held question lets the original play to its end.
        resume(policy(held), SpecialAction.NOTHING);
        Assert.Same(game, output.ended);
        foreach (var copy in copies)
        {
            // Each copy must stand at the same question, with the same bounds and card ids.
            var request = copy.getCurrentChooseCardsRequest();
            Assert.Equal((held.type, held.min, held.max), (request.type, request.minAmountToChoose, request.maxAmountToChoose));
            Assert.Equal(held.from.Select(c => c.id), request.fromCards.Select(c => c.id));
            var copyOutput = new EndCatcher();
            // Copies get the same answers as the original.
            drive(copy.game, copyOutput);
            copy.triggerChooseCardResult(policy(new RuleTests.Ask(request.type, request.minAmountToChoose,
                request.maxAmountToChoose, request.fromCards.ToList(), request.possibleSpecialActions)), SpecialAction.NOTHING);
            Assert.Same(copy.game, copyOutput.ended);
            Assert.Equal(result(loop), result(copy));
            Assert.Equal(110, countCards(copy.game));
        }
    }
}
