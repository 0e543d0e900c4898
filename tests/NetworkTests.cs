/*
 * Drives two ReliableNetworkLayer components wired through Link adapters that queue frames instead
 * of sending them. Each test thus chooses when frames arrive (deliver) and when unacknowledged
 * ones are resent (retransmit). Messages the layers hand on reach
 * NetworkManager.instance().evNewMessageReceived, which twoLayers records as "sender:text". Other
 * tests round-trip every message type through its bytes and exercise NetworkMessageStorage. The
 * router tests use reflection to set or read private fields of MultiplayerGameRouter and FSMPeer.
 * Most tests start the engine and turn off normal logging first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;
using sanjuan;
using UnityEngine;
using Xunit;

/// The network layers the online game rests on, without a second program: the reliable layer between two
/// layers, the messages' wire form, and the store the peer's state machine reads its messages from.
public class NetworkTests
{
    /// A link from one layer to another that holds the frames until delivered, with the context byte the
    /// game service adapter puts in front; it can lose the next frames.
    class Link : ReliableNetworkLayer.OutputAdapter
    {
        /// <summary>
        /// Returned by getOwnId; send stamps it as senderGcId, which is why received entries read
        /// "a:one".
        /// </summary>
        public string ownId;
        public ReliableNetworkLayer to;
        /// <summary>
        /// The number of upcoming sends to drop. Each dropped send counts it down by one, so lose =
        /// 1 loses exactly the next frame.
        /// </summary>
        public int lose;
        public readonly Queue<byte[]> frames = new Queue<byte[]>();

        public override void sendRawMessageToPeers(string id, byte[] buffer)
        {
            if (lose > 0)
            {
                lose--;
                return;
            }
            // new byte[1] is a single zero byte, put in front of the buffer as the context byte
            // before the frame is queued.
            frames.Enqueue(new byte[1].Concat(buffer).ToArray());
        }

        public override string getOwnId() { return ownId; }

        public void deliver()
        {
            // Frames go over oldest first. The loop checks Count again on every pass, so a frame
            // queued on this same link during delivery is delivered in the same call.
            while (frames.Count > 0)
            {
                to.MessageReceived(frames.Dequeue());
            }
        }
    }

    /// <summary>
    /// ab carries frames from a to b and ba from b to a. Acknowledgements that b sends for a's
    /// messages therefore travel through ba.
    /// </summary>
    static Link ab, ba;
    static ReliableNetworkLayer a, b;
    static List<string> received;

    static void twoLayers()
    {
        StartTests.startEngine(null);
        Log.instance().isNormalLogLevelEnabled = false;
        a = new GameObject("a").AddComponent<ReliableNetworkLayer>();
        b = new GameObject("b").AddComponent<ReliableNetworkLayer>();
        a.output = ab = new Link { ownId = "a", to = b };
        b.output = ba = new Link { ownId = "b", to = a };
        received = new List<string>();
        // Both layers report to the one NetworkManager instance, so received holds what either
        // side handed on, tagged with the sender. The handler casts to NetworkMessageText, so only
        // text messages are expected here.
        NetworkManager.instance().evNewMessageReceived += m => received.Add(m.senderGcId + ":" + ((NetworkMessageText)m).text);
    }

    /// A message's bytes as the network manager sends them: its type, then its JSON.
    static byte[] raw(NetworkMessage message)
    {
        // For example, a text message becomes the byte of its Type value followed by the UTF-8
        // bytes of its toJson output.
        return new[] { (byte)message.type }.Concat(Encoding.UTF8.GetBytes(message.toJson())).ToArray();
    }

    static void send(ReliableNetworkLayer from, string to, string text)
    {
        var message = new NetworkMessageText(text) { senderGcId = from.output.getOwnId() };
        from.sendToPeer(to, raw(message));
    }

    [Fact]
    public void theReliableLayerResendsWhatWasNotAcknowledgedAndHandsOnEachMessageOnceInOrder()
    {
        twoLayers();
        // The first frame a sends, "one", is lost; "two" still reaches b.
        ab.lose = 1;
        send(a, "b", "one");
        send(a, "b", "two");
        ab.deliver();
        Assert.Empty(received); // "two" came before "one": dropped

        // Nothing has been acknowledged yet, so this retransmit is expected to send "one" again,
        // and b can then hand on both messages.
        a.retransmit();
        ab.deliver();
        ba.lose = 1; // the first acknowledgement is lost: "one" comes again and is not handed on twice
        ba.deliver();
        // The acknowledgement of "one" was lost, so a still holds "one". The assertion below
        // checks that b hands it on only once, after "one" and "two".
        a.retransmit();
        ab.deliver();
        ba.deliver();
        Assert.Equal(new[] { "a:one", "a:two" }, received);

        a.retransmit();
        Assert.Empty(ab.frames); // everything was acknowledged
    }

    [Fact]
    public void messagesTheOtherSideSendsDoNotCountAsAcknowledgementsOfOwnMessages()
    {
        twoLayers();
        // a's "lost" is dropped. b's own messages x and y then reach a, and a's retransmit must
        // still resend "lost", as the last entry of received shows.
        ab.lose = 1;
        send(a, "b", "lost");
        send(b, "a", "x");
        send(b, "a", "y");
        ba.deliver();

        a.retransmit();
        ab.deliver();
        Assert.Equal(new[] { "b:x", "b:y", "a:lost" }, received);
    }

    static JToken normalized(JToken token)
    {
        // A string starting with "{" is taken as JSON written inside a string and is parsed and
        // normalized itself. This lets a nested object compare equal whether it was sent as an
        // object or as text.
        if (token.Type == JTokenType.String && ((string)token).StartsWith("{"))
        {
            return normalized(JToken.Parse((string)token));
        }
        if (token is JObject o)
        {
            // Properties are sorted by name at every object level, so property order does not
            // affect the comparison. Arrays are returned as they are, so objects inside arrays
            // keep their order.
            return new JObject(o.Properties().OrderBy(p => p.Name).Select(p => new JProperty(p.Name, normalized(p.Value))));
        }
        return token;
    }

    [Fact]
    public void everyMessageComesBackFromItsBytesAsItWasSent()
    {
        StartTests.startEngine(null);
        Log.instance().isNormalLogLevelEnabled = false;
        var game = CoreGameTests.newGame(7, AIPlayerFactory.Strength.EASY, AIPlayerFactory.Strength.EASY);
        var player = game.players[1];
        var cards = player.hand.cards.Take(2).ToList();
        var messages = new List<NetworkMessage>
        {
            new NetworkMessageEmpty(NetworkMessage.Type.PING, false),
            new NetworkMessageText("hello"),
            new NetworkMessageGame(game),
            new NetworkMessageChoosePhase(5, player, Effect.Phase.Haendler),
            new NetworkMessageChooseCards(6, player, cards, SpecialAction.CRANE),
            new NetworkMessageChooseBibliothekNow(7, player, true),
            new NetworkMessageConfig(2, 1, new Dictionary<int, string> { { 1, "alice" }, { 2, "bob" } },
                new Dictionary<int, AIPlayerFactory.Strength> { { 3, AIPlayerFactory.Strength.HARD } }, new Dictionary<int, int> { { 3, 2 } }, true),
            new NetworkMessageName("Bob", 2),
            new NetworkMessageState(game, 2),
            new NetworkMessageWaitingForSetup("bob"),
            new NetworkMessageReady("bob"),
            new NetworkMessageStartGame(),
            new NetworkMessageKick("bob", 2),
            new NetworkMessageFinishedLoading("bob"),
            new NetworkMessageReplacePlayerByAi(2, "alice", (int)AIPlayerFactory.Strength.MEDIUM, 3),
            new NetworkMessagePlayerLeft("bob", 2),
            new NetworkMessageIntention("bob", NetworkMessageIntention.Intention.JOIN),
            new NetworkMessageKeepAlive("bob", 12, game.calculateHash()),
            new NetworkMessageResync { fsmGameLoop = new Hashtable { { "state", 3 } }, actionSequenceNumber = 12, gameHash = "h",
                currentRequestedInput = new CurrentRequestedInput(player, Player.ChoseCardType.Build, 0, 1, cards, new[] { SpecialAction.CRANE }) },
            new NetworkMessageAck("bob", 9),
        };
        // There is one sample per message type: the distinct types must match the enum's length. A
        // type added to NetworkMessage.Type without a sample here fails this assertion.
        Assert.Equal(Enum.GetValues(typeof(NetworkMessage.Type)).Length, messages.Select(m => m.type).Distinct().Count());

        foreach (var sent in messages)
        {
            sent.senderGcId = "sender";
            var bytes = raw(sent);
            // The decoded message must have the same class and type, and its normalized JSON must
            // equal that of the message sent.
            var back = NetworkManager.convertRawBytesToNetworkMessage(bytes);
            Assert.Equal(sent.GetType(), back.GetType());
            Assert.Equal(sent.type, back.type);
            Assert.Equal(normalized(JToken.Parse(sent.toJson())).ToString(), normalized(JToken.Parse(back.toJson())).ToString());
        }
    }

    [Fact]
    public void theMessageStoreHandsOutMessagesByTypeOldestFirstAsThePeerReadsThem()
    {
        StartTests.startEngine(null);
        Log.instance().isNormalLogLevelEnabled = false;
        // Five messages are pushed oldest to newest: intentA, kick, old, intentB, current.
        var store = new NetworkMessageStorage();
        var intentA = new NetworkMessageIntention("a", NetworkMessageIntention.Intention.HOST);
        var kick = new NetworkMessageKick("b", 2);
        var old = new NetworkMessageChoosePhase { actionSequenceNumber = 3 };
        var intentB = new NetworkMessageIntention("b", NetworkMessageIntention.Intention.JOIN);
        var current = new NetworkMessageChoosePhase { actionSequenceNumber = 8 };
        foreach (var m in new NetworkMessage[] { intentA, kick, old, intentB, current })
        {
            store.pushMessage(m);
        }

        // Listing by type keeps push order and does not remove anything, since the same two
        // intentions are popped further down.
        Assert.Equal(new[] { intentA, intentB }, store.enumMessagesOfType<NetworkMessageIntention>(NetworkMessage.Type.INTENTION).ToList());
        // peek leaves kick in the store; popMessage returns it later.
        Assert.Same(kick, store.peekMessageOfType<NetworkMessageKick>(NetworkMessage.Type.KICK));
        Assert.True(store.hasMessageOfType(NetworkMessage.Type.KICK));
        // popping a type the store does not hold gives null.
        Assert.Null(store.popMessageOfType<NetworkMessageGame>(NetworkMessage.Type.GAME));

        // Removes only the CHOOSE_PHASE message with sequence number 3, which is below 5. current,
        // with 8, stays.
        store.removeMessagesWhere(m => m.type == NetworkMessage.Type.CHOOSE_PHASE && ((NetworkMessageChoosePhase)m).actionSequenceNumber < 5);
        var popped = new List<NetworkMessage>();
        // Popping by type while new messages are pushed during the loop must still yield both
        // intentions. The two READY messages pushed meanwhile stay in the store.
        foreach (var m in store.enumPopMessagesOfType<NetworkMessageIntention>(NetworkMessage.Type.INTENTION))
        {
            popped.Add(m);
            store.pushMessage(new NetworkMessageReady(m.senderGcId)); // new messages may come while the peer reads
        }
        Assert.Equal(new[] { intentA, intentB }, popped);
        Assert.Equal(2, store.countMessagesOfType(NetworkMessage.Type.READY));
        // popMessage takes the oldest message of any type: kick was pushed before current, and the
        // READY messages came last. That leaves two.
        Assert.Same(kick, store.popMessage());
        Assert.Same(current, store.popMessage());
        Assert.Equal(2, store.countMessages());
    }

    [Fact]
    public void theNetworkManagerMadeAgainOnTheNextMainMenuVisitStillHearsPlayersLeave()
    {
        StartTests.startEngine(Scenes.Build);
        Log.instance().isNormalLogLevelEnabled = false;
        Scenes.RegisterPrefabs();
        // Loading bootstrap and then MainMenu again gives the network manager a second creation.
        Application.LoadLevel("bootstrap");
        StartTests.run(0.5f);
        Application.LoadLevel("MainMenu"); // back from a game: the menu makes the network manager again
        StartTests.run(0.5f);

        // PeerLeft is a private static delegate field, read through reflection. The current
        // NetworkManager instance must be the target of one of its handlers.
        var peerLeft = (Delegate)typeof(GSP.MultiplayerRTEvents).GetField("PeerLeft", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Assert.Contains(peerLeft.GetInvocationList(), handler => handler.Target == (object)NetworkManager.instance());
    }

    [Fact]
    public void theHostedGameBeginsWithTheChosenSeatWhenASeatBeforeItIsEmpty()
    {
        StartTests.startEngine(null);
        Log.instance().isNormalLogLevelEnabled = false;
        var router = MultiplayerGameRouter.instance();
        StartTests.run(0.2f);
        string own = NetworkManager.instance().getOwnGcId();
        NetworkMessageConfig sent = null;
        // `as` yields null for any message that is not a config, and `?? sent` then keeps the last
        // config seen.
        NetworkManager.instance().evNewMessageReceived += m => sent = m as NetworkMessageConfig ?? sent;
        router.hasLeftTheGame(own); // the router sends to the players it knows: here only this one

        var setup = GameScreenTests.config(ApplicationDefines.PlayerType.HUMAN_LOCAL, ApplicationDefines.PlayerType.HUMAN_REMOTE,
            ApplicationDefines.PlayerType.NONE, ApplicationDefines.PlayerType.CPU_LOCAL);
        setup.gamecenterPlayerIds[0] = own;
        setup.gamecenterPlayerIds[1] = "bob";
        // The seat numbers count the empty seat 2, but the player ids do not: seats 0, 1 and 3
        // become players 1, 2 and 3. Seat 3 must therefore come out as starting player 3, with the
        // AI strength stored under id 3.
        setup.startingPlayer = 3;
        router.setupAndSendConfiguredGame(setup);

        Assert.Equal(3, sent.startingPlayerId); // the computer player of the last seat is the third player
        Assert.True(sent.playerIdAIStrengthMap.ContainsKey(3));
    }

    [Fact]
    public void aRouterResetForTheNextGameNoLongerTakesTheNetworksMessages()
    {
        StartTests.startEngine(null);
        Log.instance().isNormalLogLevelEnabled = false;
        var router = MultiplayerGameRouter.instance();
        StartTests.run(0.2f);
        var peer = new FSMPeer();
        // The router's private fsm field is set to a fresh peer, so the test can read that peer's
        // store after the reset.
        typeof(MultiplayerGameRouter).GetField("fsm", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(router, peer);

        MultiplayerGameRouter.reset();
        StartTests.run(0.2f);
        // The text message goes through ProcessMessage as raw bytes. The assertion below requires
        // the old peer's private store to stay empty.
        NetworkManager.instance().ProcessMessage(raw(new NetworkMessageText("hello") { senderGcId = "bob" }));

        var store = (NetworkMessageStorage)typeof(FSMPeer).GetField("messages", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(peer);
        Assert.Equal(0, store.countMessages());
    }

    [Fact]
    public void aStoredDecisionGoesOnlyToTheRequestOfThePlayerWhoMadeItWhenTheGameAsksForIt()
    {
        StartTests.startEngine(null);
        Log.instance().isNormalLogLevelEnabled = false;
        var router = MultiplayerGameRouter.instance();
        StartTests.run(0.2f);
        var game = CoreGameTests.newGame(7, AIPlayerFactory.Strength.EASY, AIPlayerFactory.Strength.EASY, AIPlayerFactory.Strength.EASY);
        Player alice = game.players[1], carmen = game.players[2];
        alice.type = Player.Type.RemoteHuman;
        carmen.type = Player.Type.RemoteAI;
        var peer = new FSMPeer();
        var machine = typeof(FSMPeer).GetField("stateMachine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(peer);
        // The peer's private state machine is started in PLAYING through reflection. The peer and
        // the game are then put into the router's private fields.
        machine.GetType().GetMethod("start").Invoke(machine, new object[] { FSMPeer.State.PLAYING });
        typeof(MultiplayerGameRouter).GetField("fsm", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(router, peer);
        typeof(MultiplayerGameRouter).GetField("game", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(router, game);

        var applied = new List<string>();
        // ask has the router build a remote card selection for p and request a Keep of exactly one
        // card from p's hand. When the selection completes, it records "name:card id".
        Action<Player> ask = p => router.createRemoteSelectCards(p).chooseCards(Player.ChoseCardType.Keep, 1, 1, p.hand.cards.AsReadOnly(), null,
            (cards, action) => applied.Add(p.name + ":" + cards[0].id));
        Action<Player> decide = p =>
        {
            // Each decision carries the game's current actionSequenceNumber and the first card of
            // the deciding player's hand.
            var message = new NetworkMessageChooseCards(game.actionSequenceNumber, p, p.hand.cards.Take(1).ToList(), SpecialAction.NOTHING) { senderGcId = "bob" };
            NetworkManager.instance().ProcessMessage(raw(message));
        };
        ask(carmen);
        decide(alice); // Alice's keep arrives before the game asks her
        decide(carmen);
        // Only Carmen was asked, so only her keep is applied. Alice's earlier keep is held until
        // she is asked.
        Assert.Equal(new[] { "p3:" + carmen.hand.cards[0].id }, applied);

        ask(alice);
        // After ask(alice) the test runs 0.3 s, and only then is Alice's stored decision expected
        // to appear.
        StartTests.run(0.3f);
        Assert.Equal(new[] { "p3:" + carmen.hand.cards[0].id, "p2:" + alice.hand.cards[0].id }, applied);
    }
}
