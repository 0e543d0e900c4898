/*
 * Runs one peer of a networked match as a state machine. Peers first broadcast host or join
 * intentions and agree who hosts. Joiners then wait for the game setup, everyone loads, and in
 * play the peer handles choices, keep-alives, kicks, leavers and resyncs. Incoming messages are
 * pushed into a shared store by processMessage, and both that call and tick fire TICK, whose
 * guards inspect the store and whose actions consume it. tick also fires RESEND and TIMEOUT from
 * two timestamps, and host or join must set the intention and start the machine in
 * WAITING_FOR_INTENTIONS.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sanjuan;

public class FSMPeer
{
	public enum State
	{
		WAITING_FOR_INTENTIONS,
		WAITING_FOR_INTENTIONS_READY,
		READY_TO_JOIN,
		LOADING,
		PLAYING,
		KICKED,
		CANCLED,
		FINISHED
	}

	/// <summary>
	/// TICK comes from tick and processMessage, RESEND and TIMEOUT from the timers in tick,
	/// DISCONNECT from notifyDisconnect, and FINISHING_GAME from the gameEnd listener.
	/// </summary>
	public enum Trigger
	{
		TICK,
		RESEND,
		LOADING_FINISHED,
		TIMEOUT,
		DISCONNECT,
		FINISHING_GAME
	}

	/// <summary>
	/// Set by host and cleared by join; startHosting sends a random game when this is null.
	/// </summary>
	private GameStartupConfig preconfiguredGame;

	private NetworkMessageIntention.Intention intention;

	private FiniteStateMachine<State, Trigger> stateMachine = new FiniteStateMachine<State, Trigger>();

	/// <summary>
	/// Compared against NETWORK_RESEND_TIMEOUT in tick to pace RESEND triggers.
	/// </summary>
	private float lastResendTime;

	/// <summary>
	/// Reset whenever the match makes progress; once NETWORK_PEER_TIMEOUT passes without a reset,
	/// tick fires TIMEOUT, which cancels the game in every pre-game state.
	/// </summary>
	private float lastTimeoutTime;

	/// <summary>
	/// Inbox of received messages: guards read it, and transition actions or message handlers
	/// remove what they act on.
	/// </summary>
	private NetworkMessageStorage messages = new NetworkMessageStorage();

	private List<NetworkMessage> log = new List<NetworkMessage>();

	/// <summary>
	/// Keyed by gcId and filled only from KEEP_ALIVE messages during play, so a peer never heard
	/// from has no entry and is never timed out by handleInGameResend.
	/// </summary>
	public Dictionary<string, RemotePlayerState> gcIdStateMap = new Dictionary<string, RemotePlayerState>();

	public class RemotePlayerState
	{
		public string gcId;

		public string gameHash;

		public int actionSequenceNumber;

		public float lastKeepAliveTime;

		/// <summary>
		/// Counts keep-alives that repeated the stored sequence number; it drops back to 0 when a
		/// higher number arrives.
		/// </summary>
		public int numberOfPacketsWithoutSequenceChange;

		public override string ToString()
		{
			// The timeout column is computed on the fly as seconds since the last accepted
			// keep-alive.
			return string.Format("RemotePlayerState[gcid={0} seq={1} hash={2} timeout={3} eq={4}]", gcId, actionSequenceNumber, gameHash, UnityEngine.Time.time - lastKeepAliveTime, numberOfPacketsWithoutSequenceChange);
		}
	}

	public FSMPeer()
	{
		// These casts are static on the generic type, so they are shared by every
		// FiniteStateMachine<State, Trigger> and reassigned by each new FSMPeer.
		FiniteStateMachine<State, Trigger>.castStateEnum2Int = delegate(State x)
		{
			return (int)x;
		};
		FiniteStateMachine<State, Trigger>.castStateInt2Enum = delegate(int x)
		{
			return (State)x;
		};
		FiniteStateMachine<State, Trigger>.castTriggerEnum2Int = delegate(Trigger x)
		{
			return (int)x;
		};
		FiniteStateMachine<State, Trigger>.castTriggerInt2Enum = delegate(int x)
		{
			return (Trigger)x;
		};
		stateMachine.addStateEnterAction(State.WAITING_FOR_INTENTIONS, delegate
		{
			string ownGcId = NetworkManager.instance().getOwnGcId();
			MultiplayerGameRouter.instance().sendMessageToAll(new NetworkMessageIntention(ownGcId, intention));
			resetTimeout();
		});
		// While still waiting, the own intention is rebroadcast every resend interval.
		stateMachine.addTransition(State.WAITING_FOR_INTENTIONS, Trigger.RESEND, () => true, delegate
		{
			string ownGcId = NetworkManager.instance().getOwnGcId();
			MultiplayerGameRouter.instance().sendMessageToAll(new NetworkMessageIntention(ownGcId, intention));
		}, State.WAITING_FOR_INTENTIONS);
		// Moves on once distinct intentions from all connected players are stored, announcing
		// readiness with a READY message.
		stateMachine.addTransition(State.WAITING_FOR_INTENTIONS, Trigger.TICK, () => isIntentPresentFromEverybody(), delegate
		{
			string ownGcId = NetworkManager.instance().getOwnGcId();
			MultiplayerGameRouter.instance().sendMessageToAll(new NetworkMessageReady(ownGcId));
		}, State.WAITING_FOR_INTENTIONS_READY);
		stateMachine.addTransition(State.WAITING_FOR_INTENTIONS, Trigger.TIMEOUT, () => true, delegate
		{
			MultiplayerGameRouter.instance().cancelGame();
		}, State.CANCLED);
		stateMachine.addTransition(State.WAITING_FOR_INTENTIONS, Trigger.DISCONNECT, () => true, delegate
		{
			MultiplayerGameRouter.instance().cancelGame();
		}, State.CANCLED);
		// The hosting decision reads INTENTION and READY messages, so they are discarded only when
		// leaving; the timeout reset gives the next state a full window.
		stateMachine.addStateLeaveAction(State.WAITING_FOR_INTENTIONS_READY, delegate
		{
			messages.removeMessagesOfType(NetworkMessage.Type.INTENTION);
			messages.removeMessagesOfType(NetworkMessage.Type.READY);
			resetTimeout();
		});
		// In this state the intention, not READY, is what gets resent.
		stateMachine.addTransition(State.WAITING_FOR_INTENTIONS_READY, Trigger.RESEND, () => true, delegate
		{
			string ownGcId = NetworkManager.instance().getOwnGcId();
			MultiplayerGameRouter.instance().sendMessageToAll(new NetworkMessageIntention(ownGcId, intention));
		}, State.WAITING_FOR_INTENTIONS_READY);
		// This peer hosts when it is the highest-ranked host among several hosts, the only host,
		// or the highest-ranked joiner when nobody wants to host. For example, two hosts where
		// this one ranks lower fall to the next transition.
		stateMachine.addTransition(State.WAITING_FOR_INTENTIONS_READY, Trigger.TICK, () => isMsgPresentFromEverybody(NetworkMessage.Type.READY) && ((isIntentionToHost() && isOtherHosterPresent() && isHighestWithIntention()) || (isIntentionToHost() && !isOtherHosterPresent()) || (!isIntentionToHost() && !isOtherHosterPresent() && isHighestWithIntention())), delegate
		{
			startHosting();
		}, State.LOADING);
		// This guard is the exact complement of the one above under the same READY condition, so
		// once READY is in from everybody one of the two always fires.
		stateMachine.addTransition(State.WAITING_FOR_INTENTIONS_READY, Trigger.TICK, () => isMsgPresentFromEverybody(NetworkMessage.Type.READY) && ((isIntentionToHost() && isOtherHosterPresent() && !isHighestWithIntention()) || (!isIntentionToHost() && isOtherHosterPresent()) || (!isIntentionToHost() && !isOtherHosterPresent() && !isHighestWithIntention())), delegate
		{
		}, State.READY_TO_JOIN);
		stateMachine.addTransition(State.WAITING_FOR_INTENTIONS_READY, Trigger.TIMEOUT, () => true, delegate
		{
			MultiplayerGameRouter.instance().cancelGame();
		}, State.CANCLED);
		stateMachine.addTransition(State.WAITING_FOR_INTENTIONS_READY, Trigger.DISCONNECT, () => true, delegate
		{
			MultiplayerGameRouter.instance().cancelGame();
		}, State.CANCLED);
		stateMachine.addStateLeaveAction(State.READY_TO_JOIN, delegate
		{
			resetTimeout();
		});
		// A joiner needs both the CONFIG and the GAME message before it can load.
		stateMachine.addTransition(State.READY_TO_JOIN, Trigger.TICK, () => isGameSetupPresend(), delegate
		{
		}, State.LOADING);
		stateMachine.addTransition(State.READY_TO_JOIN, Trigger.TIMEOUT, () => true, delegate
		{
			MultiplayerGameRouter.instance().cancelGame();
		}, State.CANCLED);
		stateMachine.addTransition(State.READY_TO_JOIN, Trigger.DISCONNECT, () => true, delegate
		{
			MultiplayerGameRouter.instance().cancelGame();
		}, State.CANCLED);
		// FINISHED_LOADING messages matter only here, so they are dropped once loading ends.
		stateMachine.addStateLeaveAction(State.LOADING, delegate
		{
			messages.removeMessagesOfType(NetworkMessage.Type.FINISHED_LOADING);
		});
		// startGame pops the GAME and CONFIG messages that the joiner's guard waited for.
		stateMachine.addStateEnterAction(State.LOADING, delegate
		{
			startGame();
			resetTimeout();
		});
		stateMachine.addTransition(State.LOADING, Trigger.TIMEOUT, () => true, delegate
		{
			MultiplayerGameRouter.instance().cancelGame();
		}, State.CANCLED);
		stateMachine.addTransition(State.LOADING, Trigger.DISCONNECT, () => true, delegate
		{
			MultiplayerGameRouter.instance().cancelGame();
		}, State.CANCLED);
		// Play starts only after every connected player has reported that it finished loading.
		stateMachine.addTransition(State.LOADING, Trigger.TICK, () => isMsgPresentFromEverybody(NetworkMessage.Type.FINISHED_LOADING), delegate
		{
			MultiplayerGameRouter.instance().reallyStartGame();
		}, State.PLAYING);
		stateMachine.addStateEnterAction(State.PLAYING, delegate
		{
			resetTimeout();
			setupGameEndNotifier();
		});
		// The three TICK transitions in PLAYING split on the KICK queue. With no kicks, normal
		// messages are processed. Otherwise only the front kick is handled, so further kicks wait
		// for later ticks.
		stateMachine.addTransition(State.PLAYING, Trigger.TICK, () => messages.countMessagesOfType(NetworkMessage.Type.KICK) == 0, delegate
		{
			Log.instance().write("FSMPEER", "in game tick");
			processStandartIngameMessages();
		}, State.PLAYING);
		// A kick naming this peer ends its play in KICKED.
		stateMachine.addTransition(State.PLAYING, Trigger.TICK, () => messages.countMessagesOfType(NetworkMessage.Type.KICK) > 0 && messages.peekMessageOfType<NetworkMessageKick>(NetworkMessage.Type.KICK).gcId == NetworkManager.instance().getOwnGcId(), delegate
		{
			messages.popMessageOfType<NetworkMessageKick>(NetworkMessage.Type.KICK);
			MultiplayerGameRouter.instance().wasKickedFromTheGame();
		}, State.KICKED);
		// A kick naming someone else is handled and play continues.
		stateMachine.addTransition(State.PLAYING, Trigger.TICK, () => messages.countMessagesOfType(NetworkMessage.Type.KICK) > 0 && messages.peekMessageOfType<NetworkMessageKick>(NetworkMessage.Type.KICK).gcId != NetworkManager.instance().getOwnGcId(), delegate
		{
			NetworkMessageKick networkMessageKick = messages.popMessageOfType<NetworkMessageKick>(NetworkMessage.Type.KICK);
			MultiplayerGameRouter.instance().handleKickingPlayer(networkMessageKick.gcId, networkMessageKick.playerId);
		}, State.PLAYING);
		// In play, each resend interval sends a keep-alive and checks the remote timeouts.
		stateMachine.addTransition(State.PLAYING, Trigger.RESEND, () => true, handleInGameResend, State.PLAYING);
		stateMachine.addTransition(State.PLAYING, Trigger.FINISHING_GAME, () => true, delegate
		{
		}, State.FINISHED);
		// After the game ends, every tick drains the inbox so incoming messages do not pile up.
		stateMachine.addTransition(State.FINISHED, Trigger.TICK, () => true, delegate
		{
			while (messages.hasMessage())
			{
				messages.popMessage();
			}
		}, State.FINISHED);
	}

	/// <summary>
	/// Broadcasts this peer's sequence number and game hash, or 0 and an empty hash when there is
	/// no game yet. It then reports each remote whose last keep-alive is older than
	/// NETWORK_FRIENDLY_KICK_TIMEOUT.
	/// </summary>
	protected void handleInGameResend()
	{
		string ownGcId = NetworkManager.instance().getOwnGcId();
		int actionSequenceNumber = 0;
		string gameHash = string.Empty;
		if (MultiplayerGameRouter.instance().getGame() != null)
		{
			Game game = MultiplayerGameRouter.instance().getGame();
			actionSequenceNumber = game.actionSequenceNumber;
			gameHash = game.calculateHash();
		}
		MultiplayerGameRouter.instance().sendMessageToAll(new NetworkMessageKeepAlive(ownGcId, actionSequenceNumber, gameHash));
		int highestActionSequenceNumber = 0;
		foreach (KeyValuePair<string, RemotePlayerState> item in gcIdStateMap)
		{
			highestActionSequenceNumber = Math.Max(item.Value.actionSequenceNumber, highestActionSequenceNumber);
		}
		// This check runs on every resend, so a silent remote is reported again each interval
		// until its keep-alive time moves.
		foreach (KeyValuePair<string, RemotePlayerState> item in gcIdStateMap)
		{
			if (UnityEngine.Time.time - item.Value.lastKeepAliveTime > ApplicationDefines.NETWORK_FRIENDLY_KICK_TIMEOUT)
			{
				MultiplayerGameRouter.instance().playerTimerExpired(item.Key);
			}
		}
	}

	/// <summary>
	/// Handles messages in a fixed order: names, then pruning of stale choices, then at most one
	/// choice for the requested input. After that come leavers, AI replacements, keep-alives and
	/// resyncs. Handled messages are removed from the store.
	/// </summary>
	protected void processStandartIngameMessages()
	{
		Log.instance().write("FSMPEER", string.Format("processStandartIngameMessages count={0}", messages.countMessages()));
		foreach (NetworkMessageName nameMessage in messages.enumPopMessagesOfType<NetworkMessageName>(NetworkMessage.Type.NAME))
		{
			resetTimeout();
			MultiplayerGameRouter.instance().setPlayerName(nameMessage.playerId, nameMessage.name);
		}
		int currentActionSequenceNumber = MultiplayerGameRouter.instance().getGame().actionSequenceNumber;
		// Drops choice messages from past actions. For example, with the current sequence at 12, a
		// CHOOSE_PHASE message numbered 11 is removed, while ones numbered 12 or 13 stay.
		messages.removeMessagesWhere(delegate (NetworkMessage msg)
		{
			if (msg.type == NetworkMessage.Type.CHOOSE_BIBLIOTHEKNOW)
			{
				NetworkMessageChooseBibliothekNow networkMessageChooseBibliothekNow = (NetworkMessageChooseBibliothekNow)msg;
				return networkMessageChooseBibliothekNow.actionSequenceNumber < currentActionSequenceNumber;
			}
			if (msg.type == NetworkMessage.Type.CHOOSE_CARDS)
			{
				NetworkMessageChooseCards networkMessageChooseCards = (NetworkMessageChooseCards)msg;
				return networkMessageChooseCards.actionSequenceNumber < currentActionSequenceNumber;
			}
			if (msg.type == NetworkMessage.Type.CHOOSE_PHASE)
			{
				NetworkMessageChoosePhase networkMessageChoosePhase = (NetworkMessageChoosePhase)msg;
				return networkMessageChoosePhase.actionSequenceNumber < currentActionSequenceNumber;
			}
			return false;
		});
		CurrentRequestedInput currentRequestedInput = MultiplayerGameRouter.instance().getCurrentRequestedInput();
		Log.instance().write("FSMPEER", string.Format("processStandartIngameMessages reqInput={0}", currentRequestedInput));
		// With no input requested, choice messages stay stored for a later tick.
		if (currentRequestedInput != null)
		{
			switch (currentRequestedInput.type)
			{
			case CurrentRequestedInput.Type.CHOOSE_CARDS:
				if (messages.hasMessageOfType(NetworkMessage.Type.CHOOSE_CARDS))
				{
					// Only the first message from the requested player is taken. The list is built
					// before removeMessage changes the store, and other messages stay queued.
					foreach (NetworkMessageChooseCards chooseCardsMessage in messages.enumMessagesOfType<NetworkMessageChooseCards>(NetworkMessage.Type.CHOOSE_CARDS).Where(m => m.player == currentRequestedInput.playerId).Take(1).ToList())
					{
						resetTimeout();
						messages.removeMessage(chooseCardsMessage);
						MultiplayerGameRouter.instance().triggerChooseCardResult(chooseCardsMessage);
					}
				}
				break;
			case CurrentRequestedInput.Type.CHOOSE_USE_BIBLIOTHEK_NOW:
				if (messages.hasMessageOfType(NetworkMessage.Type.CHOOSE_BIBLIOTHEKNOW))
				{
					foreach (NetworkMessageChooseBibliothekNow bibliothekNowMessage in messages.enumMessagesOfType<NetworkMessageChooseBibliothekNow>(NetworkMessage.Type.CHOOSE_BIBLIOTHEKNOW).Where(m => m.player == currentRequestedInput.playerId).Take(1).ToList())
					{
						resetTimeout();
						messages.removeMessage(bibliothekNowMessage);
						MultiplayerGameRouter.instance().triggerChooseUseBibliothekNow(bibliothekNowMessage);
					}
				}
				break;
			case CurrentRequestedInput.Type.CHOOSE_PHASE:
				if (messages.hasMessageOfType(NetworkMessage.Type.CHOOSE_PHASE))
				{
					foreach (NetworkMessageChoosePhase choosePhaseMessage in messages.enumMessagesOfType<NetworkMessageChoosePhase>(NetworkMessage.Type.CHOOSE_PHASE).Where(m => m.player == currentRequestedInput.playerId).Take(1).ToList())
					{
						resetTimeout();
						messages.removeMessage(choosePhaseMessage);
						MultiplayerGameRouter.instance().triggerChoosePhaseResult(choosePhaseMessage);
					}
				}
				break;
			}
		}
		// A leave notice is ignored when it names this peer or when this peer has already left,
		// but it is popped either way.
		foreach (NetworkMessagePlayerLeft playerLeftMessage in messages.enumPopMessagesOfType<NetworkMessagePlayerLeft>(NetworkMessage.Type.PLAYER_LEFT))
		{
			string ownGcId = NetworkManager.instance().getOwnGcId();
			if (!(playerLeftMessage.gcId == ownGcId) && !MultiplayerGameRouter.instance().hasLeftTheGame(ownGcId))
			{
				resetTimeout();
				MultiplayerGameRouter.instance().handleLeavingPlayer(playerLeftMessage.gcId, playerLeftMessage.playerId);
			}
		}
		foreach (NetworkMessageReplacePlayerByAi replaceByAiMessage in messages.enumPopMessagesOfType<NetworkMessageReplacePlayerByAi>(NetworkMessage.Type.REPLACE_BY_AI))
		{
			MultiplayerGameRouter.instance().playerGotReplacedByAi(replaceByAiMessage.replacePlayerId, replaceByAiMessage.newHosterGcId, (AIPlayerFactory.Strength)replaceByAiMessage.aiStrength, replaceByAiMessage.aiImage);
			resetTimeout();
		}
		// Keep-alives with a lower sequence number than the stored one are ignored and do not
		// refresh lastKeepAliveTime. For example, with 5 stored, receiving 5 raises the counter, 7
		// resets it and stores 7, and 4 is dropped.
		foreach (NetworkMessageKeepAlive keepAliveMessage in messages.enumPopMessagesOfType<NetworkMessageKeepAlive>(NetworkMessage.Type.KEEP_ALIVE))
		{
			if (!gcIdStateMap.ContainsKey(keepAliveMessage.gcId))
			{
				gcIdStateMap[keepAliveMessage.gcId] = new RemotePlayerState
				{
					gcId = keepAliveMessage.gcId
				};
			}
			if (keepAliveMessage.actionSequenceNumber >= gcIdStateMap[keepAliveMessage.gcId].actionSequenceNumber)
			{
				if (gcIdStateMap[keepAliveMessage.gcId].actionSequenceNumber == keepAliveMessage.actionSequenceNumber)
				{
					gcIdStateMap[keepAliveMessage.gcId].numberOfPacketsWithoutSequenceChange++;
				}
				else
				{
					gcIdStateMap[keepAliveMessage.gcId].numberOfPacketsWithoutSequenceChange = 0;
					gcIdStateMap[keepAliveMessage.gcId].actionSequenceNumber = keepAliveMessage.actionSequenceNumber;
				}
				gcIdStateMap[keepAliveMessage.gcId].gameHash = keepAliveMessage.gameHash;
				gcIdStateMap[keepAliveMessage.gcId].lastKeepAliveTime = UnityEngine.Time.time;
			}
		}
		// A resync is applied only if the hash or sequence differs and the message is not behind.
		// For example, with a local sequence of 10, a message numbered 9 is ignored, while 10 with
		// a different hash is applied.
		foreach (NetworkMessageResync resyncMessage in messages.enumPopMessagesOfType<NetworkMessageResync>(NetworkMessage.Type.RESYNC))
		{
			Game game = MultiplayerGameRouter.instance().getGame();
			Log.instance().write("FSMPEER", string.Format("resync recv msg.hash={0} msg.seq={1} game.hash={2} game.seq={3}", resyncMessage.gameHash, resyncMessage.actionSequenceNumber, game.calculateHash(), game.actionSequenceNumber));
			if (resyncMessage.gameHash != game.calculateHash() || resyncMessage.actionSequenceNumber != game.actionSequenceNumber)
			{
				if (resyncMessage.actionSequenceNumber >= game.actionSequenceNumber)
				{
					Log.instance().write("FSMPEER", string.Format("resync to newer state input={0}", resyncMessage.currentRequestedInput));
					MultiplayerGameRouter.instance().resync(resyncMessage.fsmGameLoop, resyncMessage.currentRequestedInput);
				}
			}
		}
	}

	protected bool isGameSetupPresend()
	{
		if (messages.hasMessageOfType(NetworkMessage.Type.CONFIG))
		{
			return messages.hasMessageOfType(NetworkMessage.Type.GAME);
		}
		return false;
	}

	protected bool isIntentionToHost()
	{
		return intention == NetworkMessageIntention.Intention.HOST;
	}

	/// <summary>
	/// Counts distinct gcIds that sent HOST. When this peer itself intends to host, more than one
	/// is required, so one HOST id is discounted.
	/// </summary>
	protected bool isOtherHosterPresent()
	{
		List<string> hostGcIds = new List<string>();
		foreach (NetworkMessageIntention item in messages.enumMessagesOfType<NetworkMessageIntention>(NetworkMessage.Type.INTENTION))
		{
			if (item.intention == NetworkMessageIntention.Intention.HOST && !hostGcIds.Contains(item.gcId))
			{
				hostGcIds.Add(item.gcId);
			}
		}
		if (isIntentionToHost())
		{
			return hostGcIds.Count > 1;
		}
		return hostGcIds.Count > 0;
	}

    /// <summary>
    /// Distinct ids are counted per intention, and the total must exceed 1 and equal the number of
    /// connected players. For example, with 3 connected players, 3 distinct ids are needed.
    /// </summary>
    protected bool isIntentPresentFromEverybody()
    {
        List<string> hostGcIds = new List<string>();
        List<string> joinGcIds = new List<string>();
        foreach (NetworkMessageIntention item in messages.enumMessagesOfType<NetworkMessageIntention>(NetworkMessage.Type.INTENTION))
        {
            if (item.intention == NetworkMessageIntention.Intention.HOST && !hostGcIds.Contains(item.gcId))
            {
                hostGcIds.Add(item.gcId);
            }
            if (item.intention == NetworkMessageIntention.Intention.JOIN && !joinGcIds.Contains(item.gcId))
            {
                joinGcIds.Add(item.gcId);
            }
        }
        int intentCount = hostGcIds.Count + joinGcIds.Count;
        Log.instance().write("FSMPEER", string.Format("host cnt: {0}  --  join intents cnt: {1}  --  connected players cnt: {2}", hostGcIds.Count, joinGcIds.Count, NetworkManager.instance().numberOfAllConnectedPlayers()));
        return intentCount > 1 && intentCount == NetworkManager.instance().numberOfAllConnectedPlayers();
    }

	/// <summary>
	/// Counts stored messages of the type rather than distinct senders, with the same more-than-one
	/// and equal-to-connected-players rule.
	/// </summary>
	protected bool isMsgPresentFromEverybody(NetworkMessage.Type type)
	{
		int messageCount = messages.countMessagesOfType(type);
		return messageCount > 1 && messageCount == NetworkManager.instance().numberOfAllConnectedPlayers();
	}

	/// <summary>
	/// Returns the first stored intention from that id, and JOIN when it has none.
	/// </summary>
	protected NetworkMessageIntention.Intention getIntentionFromGcId(string gcId)
	{
		foreach (NetworkMessageIntention item in messages.enumMessagesOfType<NetworkMessageIntention>(NetworkMessage.Type.INTENTION))
		{
			if (item.gcId == gcId)
			{
				return item.intention;
			}
		}
		return NetworkMessageIntention.Intention.JOIN;
	}

	/// <summary>
	/// Ranks nodes only among peers whose intention matches this peer's own.
	/// </summary>
	protected bool isHighestWithIntention()
	{
		return MultiplayerGameRouter.instance().isHighestNode((string gcId) => getIntentionFromGcId(gcId) == intention);
	}

	protected void startGame()
	{
		NetworkMessageGame networkMessageGame = messages.popMessageOfType<NetworkMessageGame>(NetworkMessage.Type.GAME);
		NetworkMessageConfig networkMessageConfig = messages.popMessageOfType<NetworkMessageConfig>(NetworkMessage.Type.CONFIG);
		Log.instance().write("FSMPEER", string.Format("msgGame={0} msgConfig={1}", networkMessageGame, networkMessageConfig));
		Log.instance().write("FSMPEER", "START GAME");
		MultiplayerGameRouter.instance().startNetworkGame(networkMessageGame, networkMessageConfig);
	}

	/// <summary>
	/// Marks the own participant as host before sending either a random game or the preconfigured
	/// one.
	/// </summary>
	protected void startHosting()
	{
		Log.instance().write("FSMPEER", "start hosting");
		GSP.MultiplayerRT.SetHost(GSP.MultiplayerRT.OwnParticipantId);
		if (preconfiguredGame == null)
		{
            Log.instance().write("FSMPEER", "host random game");
			MultiplayerGameRouter.instance().setupAndSendRandomGame();
		}
		else
		{
			MultiplayerGameRouter.instance().setupAndSendConfiguredGame(preconfiguredGame);
		}
	}

	/// <summary>
	/// Both clocks are reset before starting so that the first tick neither resends nor times out
	/// at once.
	/// </summary>
	public void host(GameStartupConfig config)
	{
		Log.instance().write("FSMPEER", "######################## host");
		preconfiguredGame = config;
		intention = NetworkMessageIntention.Intention.HOST;
		lastResendTime = UnityEngine.Time.time;
		resetTimeout();
		stateMachine.start(State.WAITING_FOR_INTENTIONS);
	}

	public void join()
	{
		Log.instance().write("FSMPEER", "######################## join");
		preconfiguredGame = null;
		intention = NetworkMessageIntention.Intention.JOIN;
		lastResendTime = UnityEngine.Time.time;
		resetTimeout();
		stateMachine.start(State.WAITING_FOR_INTENTIONS);
	}

	public void resetTimeout()
	{
		lastTimeoutTime = UnityEngine.Time.time;
	}

	/// <summary>
	/// Firing TICK right after storing lets the state advance on the new message without waiting
	/// for the next tick.
	/// </summary>
	public void processMessage(NetworkMessage msg)
	{
		messages.pushMessage(msg);
		Log.instance().write("FSMPEER", "processMessage pre STATE MSG " + stateMachine.state);
		stateMachine.notifyTrigger(Trigger.TICK, true);
		Log.instance().write("FSMPEER", "processMessage post STATE MSG " + stateMachine.state);
	}

    /// <summary>
    /// Steps run in order: TICK, then RESEND if the resend interval passed, then TIMEOUT. The
    /// timeout clock is reset before TIMEOUT fires, so it fires at most once per interval.
    /// </summary>
    public void tick()
    {
        Log.instance().write("FSMPEER", "tick pre STATE " + stateMachine.state);
        stateMachine.notifyTrigger(Trigger.TICK, true);
        Log.instance().write("FSMPEER", "tick post STATE " + stateMachine.state);
        Log.instance().write("FSMPEER", string.Format("isIntentionToHost={0} isOtherHosterPresent={1} isHighestWithIntention={2}", isIntentionToHost(), isOtherHosterPresent(), isHighestWithIntention()));
        Log.instance().write("FSMPEER", messages.ToString());
        if (UnityEngine.Time.time - lastResendTime > ApplicationDefines.NETWORK_RESEND_TIMEOUT)
        {
            lastResendTime = UnityEngine.Time.time;
            stateMachine.notifyTrigger(Trigger.RESEND);
        }
        if (UnityEngine.Time.time - lastTimeoutTime > ApplicationDefines.NETWORK_PEER_TIMEOUT)
        {
            resetTimeout();
            stateMachine.notifyTrigger(Trigger.TIMEOUT);
        }
    }

	public override string ToString()
	{
		return string.Format("[state={0} initialised={1} msgs={2}]", stateMachine.state, stateMachine.initialised, messages.countMessages());
	}

	public void notifyDisconnect()
	{
		stateMachine.notifyTrigger(Trigger.DISCONNECT);
	}

	/// <summary>
	/// Returns a text dump of the stored messages, the log list and each remote player's state.
	/// </summary>
	public string MessagesToString()
	{
		string text = messages.ToString() + "\n------------\n" + new List<NetworkMessage>(log).contentToString() + "\n------------\n";
		foreach (KeyValuePair<string, RemotePlayerState> item in gcIdStateMap)
		{
			text = text + item.Value + "\n";
		}
		return text;
	}

	/// <summary>
	/// Subscribes to the gameEnd event and turns it into a FINISHING_GAME trigger, which moves
	/// PLAYING to FINISHED.
	/// </summary>
	private void setupGameEndNotifier()
	{
		Log.instance().write("MULTIGAMERTR", "setup end notifier");
		Messenger.AddListener<Game>("gameEnd", delegate (Game g)
		{
			Log.instance().write("MULTIGAMERTR", "game end notify received");
			if (stateMachine != null)
			{
				stateMachine.notifyTrigger(Trigger.FINISHING_GAME);
			}
		});
	}
}
