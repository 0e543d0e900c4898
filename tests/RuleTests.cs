/*
 * Builds tables of n players through newGame, moves chosen cards from the deck into hands, onto
 * buildings or under them, and scripts every player's card requests with answer, which records
 * each request as an Ask. runPhase runs one role's phase machine from FSMFactory with the chosen
 * player first. The Bibliothek and game-end tests instead run a whole FSMGameLoop, with roles
 * scripting the phase choices. Cards are only ever moved, never created or dropped, and every test
 * ends by requiring countCards to still be 110.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sanjuan;
using Xunit;
using static CoreGameTests;
using T = sanjuan.CardDefinition.Type;
using Kind = sanjuan.Player.ChoseCardType;

/// The rules of each role, played through the phase machines with scripted players.
public class RuleTests
{
    /// <summary>
    /// A copy of one card request: its kind, the lowest and highest number of cards, the offered
    /// cards copied into a list, and the special actions offered.
    /// </summary>
    internal record Ask(Kind type, int min, int max, List<Card> from, SpecialAction[] specials);

    /// n players, each with his Indigo in play and an empty hand (the dealt cards went back to the deck)
    internal static Game table(int n, int seed = 7)
    {
        // An array of n default strengths gives n players. The loop then returns each player's
        // dealt cards to the back of the deck, leaving only the starting building.
        var game = newGame(seed, new AIPlayerFactory.Strength[n]);
        foreach (var p in game.players)
        {
            p.hand.cards.ForEach(game.deck.cards.Enqueue);
            p.hand.cards.Clear();
        }
        return game;
    }

    static Card take(Game g, T type)
    {
        // Takes a card of the type from anywhere in the deck. The assertion makes a type that has
        // run out fail here instead of later.
        var card = g.deck.searchAndRemoveCardFromDeck(type);
        Assert.NotNull(card);
        return card;
    }

    static List<Card> toHand(Game g, Player p, params T[] types)
    {
        var cards = types.Select(t => take(g, t)).ToList();
        p.hand.cards.AddRange(cards);
        return cards;
    }

    static List<Card> toPlay(Game g, Player p, params T[] types)
    {
        var cards = types.Select(t => take(g, t)).ToList();
        p.playArea.cards.AddRange(cards);
        return cards;
    }

    static List<Card> draw(Game g, Player p, int n)
    {
        // The cards are drawn with the game's own random source and added after what the player
        // already holds.
        var cards = g.deck.drawCards(n, g.random);
        p.hand.cards.AddRange(cards);
        return cards;
    }

    static void good(Game g, params Card[] buildings)
    {
        // Each building gets the first card of the deck as its good.
        foreach (var b in buildings) b.cardOnTop = g.deck.cards.Dequeue();
    }

    static Card inPlay(Player p, T type) => p.playArea.findAnyOfType(type);

    /// puts cards of these types on top of the deck, in this order
    static List<Card> onTop(Game g, params T[] types)
    {
        // The chosen cards are taken out first; the queue is then rebuilt with them in front and
        // the rest in its old order. For example, onTop(g, Statue, Indigokueperei) makes the deck
        // start with that Statue, then that Indigokueperei.
        var cards = types.Select(t => take(g, t)).ToList();
        var rest = g.deck.cards.ToList();
        g.deck.cards.Clear();
        cards.Concat(rest).ToList().ForEach(g.deck.cards.Enqueue);
        return cards;
    }

    /// produce and sell as much as allowed, otherwise choose as few as asked for, first cards first
    internal static IList<Card> plain(Ask a) =>
        a.from.Take(a.type == Kind.Produce || a.type == Kind.Sell ? a.max : a.min).ToList();

    internal static List<Ask> answer(Player p, Func<Ask, IList<Card>> choose) =>
        answer(p, a => (choose(a), SpecialAction.NOTHING));

    /// lets p answer every card request by choose, and records the requests
    internal static List<Ask> answer(Player p, Func<Ask, (IList<Card>, SpecialAction)> choose)
    {
        var asks = new List<Ask>();
        p.selectCards = new SelectCardsDelegate((type, min, max, from, specials, done) =>
        {
            var ask = new Ask(type, min, max, from.ToList(), specials);
            asks.Add(ask);
            var (cards, special) = choose(ask);
            done(cards, special);
        });
        return asks;
    }

    /// <summary>
    /// Answers requests of the given kind with exactly these cards, and every other request
    /// plainly.
    /// </summary>
    static Func<Ask, IList<Card>> pick(Kind kind, params Card[] cards) => a => a.type == kind ? cards : plain(a);

    /// one phase with `first` as the player who chose the role, the others after him in seat order
    static void runPhase(Game g, FSMFactory.Type type, Player first, bool bibliothek = false)
    {
        int i = g.players.IndexOf(first);
        // The others follow in seat order, wrapping round. For example, with four players and
        // first at index 2, the others are players 3, 0 and 1.
        var others = g.players.Skip(i + 1).Concat(g.players.Take(i)).ToList();
        var phase = FSMFactory.create(0, type, g, first, others, bibliothek);
        bool finished = false;
        phase.evPhaseFinished += () => finished = true;
        phase.start();
        Assert.True(finished);
    }

    /// <summary>
    /// Checks that the request has this kind and asks for one fixed number, then returns that
    /// number.
    /// </summary>
    static int amount(Ask a, Kind kind) { Assert.Equal(kind, a.type); Assert.Equal(a.min, a.max); return a.min; }

    [Fact]
    public void builderPaysCostLessPrivilegeAndColourReductionsAndCannotDoubleAVioletBuilding()
    {
        var g = table(4);
        var (p1, p2, p3, p4) = (g.players[0], g.players[1], g.players[2], g.players[3]);
        toPlay(g, p1, T.Steinbruch);
        toPlay(g, p2, T.Schmiede);
        toPlay(g, p3, T.Schmiede);
        toPlay(g, p4, T.Steinbruch, T.Kapelle);
        var bib = toHand(g, p1, T.Bibliothek)[0];
        var kaffee = toHand(g, p2, T.Kaffeeroesterei)[0];
        var aqua = toHand(g, p3, T.Aquaedukt)[0];
        var p4hand = toHand(g, p4, T.Kapelle, T.Silberschmelze, T.Indigokueperei);
        // p4 draws only two, so he holds five cards: the three types put in his hand plus two.
        foreach (var p in g.players) draw(g, p, p == p4 ? 2 : 3);
        var asks = new[] { pick(Kind.Build, bib), pick(Kind.Build, kaffee), pick(Kind.Build, aqua), pick(Kind.Build, p4hand[2]) }
            .Select((f, i) => answer(g.players[i], f)).ToList();

        runPhase(g, FSMFactory.Type.BAUMEISTER, p1);

        // Bibliothek 5 - privilege 1 - Steinbruch 1; Kaffeeroesterei 4 - Schmiede 1; Schmiede leaves violet alone
        Assert.Equal(new[] { 3, 3, 3, 1 }, asks.Select(a => amount(a[1], Kind.PayWith)));
        Assert.Equal(new[] { 3, 3, 3, 1 }, new[] { bib, kaffee, aqua, p4hand[2] }.Select(c => c.effectiveCosts));
        // a second Kapelle is never offered; Silberschmelze (5) is more than the 4 other cards can pay
        Assert.DoesNotContain(p4hand[0], asks[3][0].from);
        Assert.DoesNotContain(p4hand[1], asks[3][0].from);
        Assert.Contains(p4hand[2], asks[3][0].from);
        // p1 held 1 + 3 cards, built one and paid 3, leaving 0; p4 held 5, built the
        // Indigokueperei for 1, leaving 3. The discards add up to 3 + 3 + 3 + 1 = 10.
        Assert.Equal(new[] { 0, 0, 0, 3 }, g.players.Select(p => p.hand.cards.Count));
        // The play areas count the starting building, the buildings placed beforehand and the one
        // just built. For example, p4 ends with Indigokueperei, Steinbruch, Kapelle and the new
        // Indigokueperei.
        Assert.Equal(new[] { 3, 3, 3, 4 }, g.players.Select(p => p.playArea.cards.Count));
        Assert.Equal(10, g.deck.discardedCards.Count);
        Assert.Equal(110, countCards(g));
    }

    [Fact]
    public void craneOverbuildsAnOwnBuildingForTheDifferenceAndKeepsTheKapellePoints()
    {
        var g = table(2);
        var (p1, p2) = (g.players[0], g.players[1]);
        toPlay(g, p1, T.Kran, T.Tabakspeicher);
        toPlay(g, p2, T.Kran, T.Kapelle);
        var tabak = inPlay(p1, T.Tabakspeicher);
        var kapelle = inPlay(p2, T.Kapelle);
        // Two cards go under p2's Kapelle; they are the points the crane must keep after the
        // Kapelle is overbuilt.
        kapelle.putCardBelow(g.deck.cards.Dequeue());
        kapelle.putCardBelow(g.deck.cards.Dequeue());
        var (silber, tabak2) = (toHand(g, p1, T.Silberschmelze)[0], toHand(g, p1, T.Tabakspeicher)[0]);
        var zunft = toHand(g, p2, T.Zunfthalle)[0];
        draw(g, p1, 1);
        draw(g, p2, 3);
        (IList<Card>, SpecialAction) crane(Ask a, Card old, Card build) => a.type switch
        {
            Kind.Build when a.specials.Contains(SpecialAction.CRANE) => (new Card[0], SpecialAction.CRANE),
            Kind.OverBuild => (new[] { old }, SpecialAction.NOTHING),
            Kind.Build => (new[] { build }, SpecialAction.NOTHING),
            _ => (plain(a), SpecialAction.NOTHING),
        };
        var asks1 = answer(p1, a => crane(a, tabak, silber));
        var asks2 = answer(p2, a => crane(a, kapelle, zunft));

        runPhase(g, FSMFactory.Type.BAUMEISTER, p1);

        Assert.Equal(new[] { Kind.Build, Kind.OverBuild, Kind.Build, Kind.PayWith }, asks1.Select(a => a.type));
        Assert.DoesNotContain(inPlay(p1, T.Kran), asks1[1].from);
        Assert.DoesNotContain(tabak2, asks1[2].from); // the same type cannot replace itself
        Assert.Equal(1, amount(asks1[3], Kind.PayWith)); // 5 - privilege 1 - Tabakspeicher 3
        // Zunfthalle 6 - Kapelle 3 leaves 3 to pay, and p2 pays with the three cards drawn.
        Assert.Equal(3, amount(asks2[3], Kind.PayWith)); // 6 - Kapelle 3
        Assert.Same(silber, p1.playArea.cards[2]);
        Assert.Same(zunft, p2.playArea.cards[2]);
        // Both overbuilt buildings go to removedCards, not to the discards.
        Assert.Equal(new[] { tabak, kapelle }, g.deck.removedCards);
        Assert.Equal(2, p2.victoryPointsOverbuildByCrane);
        Assert.Equal(2, VictoryPointCalculator.calculateDetails(p2).step1Kapelle);
        // the cards below the Kapelle leave the game with it
        Assert.Equal(110, countCards(g) + kapelle.cardCountBelow);
    }

    [Fact]
    public void blackMarketPaysWithAtMostTwoGoods()
    {
        var g = table(2);
        var p1 = g.players[0];
        toPlay(g, p1, T.Schwarzmarkt, T.Zuckermuehle, T.Tabakspeicher);
        // The goods go on the production buildings in play-area order: the starting
        // Indigokueperei, then Zuckermuehle and Tabakspeicher.
        var goods = p1.playArea.cards.Where(c => c.isProductionCard()).ToArray();
        good(g, goods);
        var onGoods = goods.Select(b => b.cardOnTop).ToList();
        var hand = toHand(g, p1, T.Silberschmelze, T.Kaffeeroesterei, T.Statue);
        // Each PayWith request takes the next payment. A third request would find the queue empty,
        // so exactly two are expected.
        var payments = new Queue<IList<Card>>(new[] {
            new[] { hand[2] }.Concat(goods).ToList(),           // three goods: refused, asked again
            new List<Card> { hand[1], hand[2], goods[0], goods[1] } });
        var asks = answer(p1, a => a.type == Kind.Build ? new[] { hand[0] } : a.type == Kind.PayWith ? payments.Dequeue() : plain(a));
        answer(g.players[1], plain);

        runPhase(g, FSMFactory.Type.BAUMEISTER, p1);

        // Silberschmelze costs 5 - 1: two cards in hand and two goods make it buildable
        Assert.Contains(hand[0], asks[0].from);
        Assert.Equal(2, asks.Count(a => a.type == Kind.PayWith && a.min == 4));
        // The payment request offers every one of the three goods alongside the hand.
        Assert.Equal(goods, asks[1].from.Intersect(goods));
        Assert.Contains(hand[0], p1.playArea.cards);
        Assert.Empty(p1.hand.cards);
        // The two goods spent leave their buildings empty; the good left over stays on the
        // Tabakspeicher.
        Assert.Equal(new Card[] { null, null, onGoods[2] }, goods.Select(b => b.cardOnTop));
        Assert.Equal(new[] { hand[1], hand[2], onGoods[0], onGoods[1] }.OrderBy(c => c.id), g.deck.discardedCards.OrderBy(c => c.id));
        Assert.Equal(110, countCards(g));
    }

    [Fact]
    public void producerFillsEmptyProductionBuildingsAndBrunnenDrawsOnTwo()
    {
        var g = table(3);
        var (p1, p2, p3) = (g.players[0], g.players[1], g.players[2]);
        // The Tabakspeicher, the second card placed, is the one made full beforehand, so p1 has
        // only two empty production buildings to fill.
        var full = toPlay(g, p1, T.Zuckermuehle, T.Tabakspeicher, T.Brunnen)[1];
        good(g, full);
        toPlay(g, p2, T.Zuckermuehle, T.Aquaedukt, T.Brunnen);
        toPlay(g, p3, T.Zuckermuehle, T.Brunnen);
        var asks = g.players.Select(p => answer(p, plain)).ToList();

        runPhase(g, FSMFactory.Type.AUFSEHER, p1);

        // privilege 2, Aquaedukt 1 + 1, plain 1
        Assert.Equal(new[] { 2, 2, 1 }, asks.Select(a => a.Single().max));
        Assert.DoesNotContain(full, asks[0][0].from);
        Assert.Equal(new[] { 2, 2, 2 }, asks.Select(a => a[0].from.Count));
        // After producing, p1 has two new goods plus the Tabakspeicher good (3), p2 two and p3
        // one.
        Assert.Equal(new[] { 3, 2, 1 }, g.players.Select(p => p.playArea.cards.Count(c => c.isFullProductionCard())));
        // p1 and p2 each produced two goods and draw one card through Brunnen; p3 produced one and
        // draws nothing.
        Assert.Equal(new[] { 1, 1, 0 }, g.players.Select(p => p.hand.cards.Count)); // Brunnen: 2 goods or more
        Assert.Equal(110, countCards(g));
    }

    [Fact]
    public void traderSellsAtTheNextPriceTableWithMarkthalleHandelsstationAndMarktstand()
    {
        var g = table(3);
        var (p1, p2, p3) = (g.players[0], g.players[1], g.players[2]);
        g.setupStandardPriceTable(); // 11122, 11223, 12233, ...
        var b1 = p1.playArea.cards.Concat(toPlay(g, p1, T.Zuckermuehle, T.Silberschmelze, T.Tabakspeicher, T.Handelsstation)).ToList();
        var b2 = p2.playArea.cards.Concat(toPlay(g, p2, T.Kaffeeroesterei, T.Markthalle, T.Marktstand, T.Handelsstation)).ToList();
        var b3 = p3.playArea.cards.Concat(toPlay(g, p3, T.Zuckermuehle, T.Markthalle, T.Marktstand)).ToList();
        // The first four buildings of p1, the first two of p2 and the first two of p3 get goods;
        // b1, b2 and b3 start with the starting Indigokueperei.
        good(g, b1.Take(4).Concat(b2.Take(2)).Concat(b3.Take(2)).ToArray());
        var sell1 = new Card[] { b1[2], b1[3], b1[1] };
        // p1 sells the Silberschmelze, Tabakspeicher and Zuckermuehle goods when offered more than
        // one, p2 sells plainly only when offered more than one and otherwise nothing, and p3
        // sells only the Zuckermuehle good.
        var asks = new[] { a => a.from.Count > 1 ? sell1 : plain(a), a => a.from.Count > 1 ? plain(a) : new Card[0], pick(Kind.Sell, b3[1]) }.Select((f, i) => answer(g.players[i], f)).ToList();

        runPhase(g, FSMFactory.Type.HAENDLER, p1);

        Assert.Equal(new PriceTable(1, 1, 2, 2, 3), g.getCurrentPriceTable());
        // The maximum is 3 for p1 (privilege and Handelsstation), 2 for p2 (Handelsstation) and 1
        // for p3.
        Assert.Equal(new[] { 3, 2, 1 }, asks.Select(a => a.Single().max));
        // silver 3 + brown 2 + white 1; blue 1 + black 2 + Markthalle + Marktstand; white 1 + Markthalle
        Assert.Equal(new[] { 6, 5, 2 }, g.players.Select(p => p.hand.cards.Count));
        Assert.Equal(new[] { 1, 0, 1 }, g.players.Select(p => p.playArea.cards.Count(c => c.isFullProductionCard())));

        // New goods for p3's Zuckermuehle and p2's Indigokueperei. The second phase uses the next
        // price table, which the assertion below checks.
        good(g, b3[1], b2[0]);
        runPhase(g, FSMFactory.Type.HAENDLER, p1);

        Assert.Equal(new PriceTable(1, 2, 2, 3, 3), g.getCurrentPriceTable());
        Assert.Equal(2, asks[1].Count);
        // white now 2; selling nothing brings nothing, Markthalle or not
        Assert.Equal(new[] { 7, 5, 5 }, g.players.Select(p => p.hand.cards.Count));
        Assert.Equal(110, countCards(g));
    }

    [Fact]
    public void prospectorDrawsAndGoldgrubeKeepsOneOfFourOnlyWithDistinctCosts()
    {
        var g = table(2);
        var (p1, p2) = (g.players[0], g.players[1]);
        toPlay(g, p1, T.Goldgrube);
        toPlay(g, p2, T.Goldgrube);
        // The Statue is p1's privilege card. The next four have costs 1 to 4 for p1's Goldgrube;
        // the last four repeat a cost for p2's.
        var top = onTop(g, T.Statue,
            T.Indigokueperei, T.Zuckermuehle, T.Tabakspeicher, T.Kaffeeroesterei,
            T.Zuckermuehle, T.Zuckermuehle, T.Tabakspeicher, T.Kaffeeroesterei);
        var asks1 = answer(p1, pick(Kind.WinKeep, top[4]));
        var asks2 = answer(p2, plain);

        runPhase(g, FSMFactory.Type.GOLDSUCHER, p1);

        Assert.Equal(new[] { top[0], top[4] }, p1.hand.cards); // privilege 1, then the Goldgrube win
        Assert.Equal((Kind.WinKeep, 1, 1), (asks1[0].type, asks1[0].min, asks1[0].max));
        Assert.Equal(top.Skip(1).Take(4), asks1[0].from);
        // p2's four cards include two Zuckermuehlen with the same cost, so he only sees them,
        // through a Show request with min and max 0, and keeps nothing.
        Assert.Empty(p2.hand.cards);
        Assert.Equal((Kind.Show, 0, 0), (asks2[0].type, asks2[0].min, asks2[0].max));
        Assert.Equal(top.Skip(5), asks2[0].from);
        // Every revealed card except the one kept is discarded.
        Assert.Equal(top.Skip(1).Where(c => c != top[4]).OrderBy(c => c.id), g.deck.discardedCards.OrderBy(c => c.id));
        Assert.Equal(110, countCards(g));
    }

    [Fact]
    public void councillorDrawsFiveOrTwoKeepsOnePraefekturKeepsTwoArchivMayDiscardFromHand()
    {
        var g = table(3);
        var (p1, p2, p3) = (g.players[0], g.players[1], g.players[2]);
        toPlay(g, p2, T.Praefektur);
        toPlay(g, p3, T.Archiv);
        var old = draw(g, p3, 2);
        // The nine cards at the front of the deck after p3's draw. p1 draws five of them, p2 the
        // next two, p3 the last two.
        var top = g.deck.cards.Take(9).ToList();
        var asks = new[] { plain, plain, pick(Kind.Keep, top[7], top[8], old[0]) }.Select((f, i) => answer(g.players[i], f)).ToList();

        runPhase(g, FSMFactory.Type.RATSHERR, p1);

        Assert.Equal(top.Take(5), asks[0][0].from);
        Assert.Equal(top.Skip(5).Take(2), asks[1][0].from);
        Assert.Equal(old.Concat(top.Skip(7)), asks[2][0].from);
        // p3 holds two old cards and draws two new ones. With Archiv all four are offered, and he
        // keeps 2 + 1 = 3, discarding old[1].
        Assert.Equal(new[] { 1, 2, 3 }, asks.Select(a => amount(a.Single(), Kind.Keep)));
        Assert.Equal(new[] { top[0] }, p1.hand.cards);
        Assert.Equal(top.Skip(5).Take(2), p2.hand.cards);
        Assert.Equal(new[] { top[7], top[8], old[0] }.OrderBy(c => c.id), p3.hand.cards.OrderBy(c => c.id));
        Assert.Equal(top.Skip(1).Take(4).Append(old[1]).OrderBy(c => c.id), g.deck.discardedCards.OrderBy(c => c.id));
        Assert.Equal(110, countCards(g));
    }

    [Fact]
    public void roundStartDepositsUnderKapelleThenDiscardsDownToSevenOrTwelveWithTurm()
    {
        var g = table(3);
        var (p1, p2, p3) = (g.players[0], g.players[1], g.players[2]);
        var kapelle = toPlay(g, p1, T.Kapelle)[0];
        toPlay(g, p3, T.Turm);
        draw(g, p1, 8);
        draw(g, p2, 9);
        draw(g, p3, 13);
        // The card p1 puts under the Kapelle takes him from 8 cards to 7, so he discards nothing.
        var deposit = p1.hand.cards[3];
        var asks = new[] { pick(Kind.Deposit, deposit), plain, plain }.Select((f, i) => answer(g.players[i], f)).ToList();

        runPhase(g, FSMFactory.Type.RUNDENANFANG, p1);

        Assert.Equal((Kind.Deposit, 0, 1), (asks[0].Single().type, asks[0][0].min, asks[0][0].max));
        Assert.Equal(new[] { deposit }, kapelle.cardsBelow);
        Assert.Equal(2, amount(asks[1].Single(), Kind.Discard));
        Assert.Equal(1, amount(asks[2].Single(), Kind.Discard));
        // p2 discards 9 - 7 = 2. p3 has a Turm, so his limit is 12 and he discards 13 - 12 = 1.
        // The deposit is not counted as a discard, so three cards are discarded.
        Assert.Equal(new[] { 7, 7, 12 }, g.players.Select(p => p.hand.cards.Count));
        Assert.Equal(3, g.deck.discardedCards.Count);
        Assert.Equal(110, countCards(g));
    }

    class BibliothekAnswers : UseBibliothekNow
    {
        public Queue<bool> answers = new Queue<bool>();
        public int asked;
        /// <summary>
        /// Each question is counted and answered with the next queued value. A third question would
        /// find the queue empty.
        /// </summary>
        public void chooseUseBibliothekNow(ChooseUseBibliothekNowResult done) { asked++; done(answers.Dequeue()); }
    }

    /// each player takes these roles in turn; then the game waits
    internal static void roles(Player p, params Effect.Phase[] phases)
    {
        var queue = new Queue<Effect.Phase>(phases);
        // Once a player's list is used up, done is not called, so the game loop stops waiting and
        // startGame returns.
        p.selectPhase = new SelectPhaseDelegate((possible, done) => { if (queue.Count > 0) done(queue.Dequeue()); });
    }

    [Fact]
    public void bibliothekInTwoPlayerGameIsOfferedToTheGovernorOnceAndDoublesOnePrivilegeARound()
    {
        var g = table(2);
        var (p1, p2) = (g.players[0], g.players[1]);
        toPlay(g, p1, T.Bibliothek, T.Zuckermuehle, T.Tabakspeicher, T.Kaffeeroesterei);
        var bib = new BibliothekAnswers { answers = new Queue<bool>(new[] { false, true }) };
        p1.useBibliothekNow = bib;
        var asks = answer(p1, plain);
        answer(p2, plain);
        // Rounds alternate governors starting with p1. Round 1 is p1 Ratsherr, p2 Baumeister, p1
        // Aufseher; round 2 p2 Baumeister, p1 Ratsherr, p2 Goldsucher; round 3 p1 Haendler, p2
        // Ratsherr, p1 Aufseher. In round 4 p2 has no role left, so the loop waits.
        roles(p1, Effect.Phase.Ratsherr, Effect.Phase.Aufseher, Effect.Phase.Ratsherr, Effect.Phase.Haendler, Effect.Phase.Aufseher);
        roles(p2, Effect.Phase.Baumeister, Effect.Phase.Baumeister, Effect.Phase.Goldsucher, Effect.Phase.Ratsherr);

        new FSMGameLoop().startGame(g, new List<Player>(g.players));

        Assert.Equal(4, g.roundCounter);
        // asked only as governor in round 1 (no) and 3 (yes); round 1 uses it on his second role,
        // round 2 on his only role without asking
        Assert.Equal(2, bib.asked);
        // The Keep offers are Ratsherr in round 1 (5), Ratsherr with the Bibliothek in round 2
        // (8), and p2's Ratsherr in round 3, where p1 is not the chooser (2).
        Assert.Equal(new[] { 5, 8, 2 }, asks.Where(a => a.type == Kind.Keep).Select(a => a.from.Count));
        // The produce maximum is 3 in round 1, where the Bibliothek backs the Aufseher, and 2 in
        // round 3, where it went to the Haendler.
        Assert.Equal(new[] { 3, 2 }, asks.Where(a => a.type == Kind.Produce).Select(a => a.max));
        Assert.Equal(new[] { 3 }, asks.Where(a => a.type == Kind.Sell).Select(a => a.max));
        Assert.Equal(110, countCards(g));
    }

    [Fact]
    public void gameEndsAfterTheBuilderPhaseInWhichSomeoneHasTwelveBuildings()
    {
        var g = table(2);
        var (p1, p2) = (g.players[0], g.players[1]);
        // Five Zuckermuehlen and five Tabakspeicher plus the starting building give p1 11
        // buildings, so one more makes 12.
        toPlay(g, p1, Enumerable.Repeat(T.Zuckermuehle, 5).Concat(Enumerable.Repeat(T.Tabakspeicher, 5)).ToArray());
        var last = toHand(g, p1, T.Indigokueperei)[0];
        var p2build = toHand(g, p2, T.Indigokueperei)[0];
        draw(g, p2, 1);
        answer(p1, pick(Kind.Build, last));
        answer(p2, pick(Kind.Build, p2build));
        roles(p1, Effect.Phase.Baumeister, Effect.Phase.Aufseher);
        roles(p2, Effect.Phase.Haendler);
        var output = new EndCatcher();
        g.output = output;
        var loop = new FSMGameLoop();

        loop.startGame(g, new List<Player>(g.players));

        Assert.Same(g, output.ended);
        Assert.True(loop.isGameEnd());
        // Only the Baumeister phase was played, even though p1 still had Aufseher queued: the game
        // ends after the phase in which twelve was reached.
        Assert.Equal(new[] { Effect.Phase.Baumeister }, output.phases);
        Assert.Equal(12, p1.playArea.cards.Count);
        Assert.Contains(p2build, p2.playArea.cards); // the others still build in that phase
        Assert.Same(p1, g.calculateWinner());
        Assert.Equal(110, countCards(g));
    }

    [Fact]
    public void victoryPointsCountBuildingsKapelleRathausZunfthalleTriumphbogenAndPalast()
    {
        var g = table(2);
        var (p1, p2) = (g.players[0], g.players[1]);
        var monuments = toPlay(g, p1, T.Statue, T.Reiter, T.Siegessaeule);
        toPlay(g, p1, T.Triumphbogen, T.Zunfthalle, T.Rathaus, T.Palast, T.Kapelle, T.Zuckermuehle);
        // Three cards under the Kapelle give step1Kapelle its 3.
        for (int i = 0; i < 3; i++) inPlay(p1, T.Kapelle).putCardBelow(g.deck.cards.Dequeue());

        var d = VictoryPointCalculator.calculateDetails(p1);
        // Indigo 1 + Statue 3 + Reiter 5 + Siegessaeule 4 + Kapelle 2 + Zuckermuehle 1; 6-cost buildings 0
        Assert.Equal(16, d.step0Buildings);
        Assert.Equal(3, d.step1Kapelle);
        Assert.Equal(8, d.step20Rathaus);       // 8 violet buildings
        Assert.Equal(4, d.step21Zunfthalle);    // 2 production buildings
        Assert.Equal(8, d.step22Triumphbogen);  // 3 monuments
        Assert.Equal(9, d.step3Palast);         // 39 / 4
        // 16 + 3 + 8 + 4 + 8 + 9 = 48.
        Assert.Equal(48, g.calculateVps(p1));

        var bonus = new List<int>();
        foreach (var m in monuments)
        {
            p1.playArea.cards.Remove(m);
            // The removed monuments go back to the deck so the card count stays 110. With 2, 1 and
            // 0 monuments left, the Triumphbogen gives 6, 4 and 0.
            g.deck.cards.Enqueue(m);
            bonus.Add(VictoryPointCalculator.calculateDetails(p1).step22Triumphbogen);
        }
        Assert.Equal(new[] { 6, 4, 0 }, bonus);
        Assert.Equal(110, countCards(g));

        // a tie is broken by hand cards and goods
        var g2 = table(2);
        var (q1, q2) = (g2.players[0], g2.players[1]);
        good(g2, q1.playArea.cards[0]);
        draw(g2, q2, 2);
        // Both have only their starting building. q1's one good is fewer than q2's two hand cards,
        // so q2 ranks first. After q1 draws two, he has 3 against 2 and ranks first.
        Assert.Equal(new[] { q2, q1 }, g2.calculateWinnerRanking());
        draw(g2, q1, 2);
        Assert.Equal(new[] { q1, q2 }, g2.calculateWinnerRanking());
    }
}
