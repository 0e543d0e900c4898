using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;


//this router takes wires all the network stuff in our game
public class MultiplayerGameRouter : MonoBehaviour
{
	/// <summary>
	/// Singleton created on demand by instance() and kept across scene loads.
	/// instanceWithoutInstantiate is for callers that must not create it.
	/// </summary>
	private static MultiplayerGameRouter _instance;
	
	private FSMPeer fsm;
	private sanjuan.Game game;
	private Dictionary<int, string> playerIdNameMap = new Dictionary<int, string>();
	private Dictionary<int, string> playerIdGcIdMap = new Dictionary<int, string>();
	private Dictionary<string, NetworkPlayer> gcIdNetworkPlayerMap = new Dictionary<string, NetworkPlayer>();

	private sanjuan.ChoseCardResult currentChooseCardResultCallback;
	private sanjuan.ChoosePhaseResult currentChoosePhaseResultCallback;
	private sanjuan.ChooseUseBibliothekNowResult currentChooseBibliothekCardResultCallback;
	private string storedJsonResyncSnapshot;
	private string storedJsonResyncSnapshotDebug;
	private CurrentRequestedInput currentRequestedInput;
	private static GUIStyle style;
	private bool packetGuiOpen;

	//singleton
	public static MultiplayerGameRouter instanceWithoutInstantiate()
	{
		return _instance;
	}
	
	public static MultiplayerGameRouter instance()
	{
		if (_instance == null)
		{
			var pGameObject = new GameObject ();
			DontDestroyOnLoad (pGameObject);
			pGameObject.name = "MultiplayerGameRouter";			
			_instance = pGameObject.AddComponent<MultiplayerGameRouter>();
		}
		
		return _instance;
	}
	
	public static void reset()
	{
		if (_instance != null)
		{
			// _instance is cleared at once rather than waiting for OnDestroy, so a following
			// instance() call builds a fresh router in the same frame.
			Destroy (_instance.gameObject);
			_instance = null;
		}
	}

	//updates actual player names from names stored in router
	private void updatePlayerNames()
	{
		// Names are kept in the map even without a game, so setup() can apply them once the game
		// exists.
		if (game != null)
		{
			foreach (var item in playerIdNameMap)
			{
				var p = game.findPlayerById(item.Key);
				if (p != null) p.name = item.Value; 
			}
		}
	}

	//player id name is stored independently from the player in the game and is sent ver separately because normal setup is not used
	public void setPlayerName(int playerId, string name)
	{
		playerIdNameMap [playerId] = name;
		updatePlayerNames ();
	}

	//called when host packet arrives
	public void startNetworkGame(NetworkMessageGame msgGame, NetworkMessageConfig msgConfig)
	{
		// Config arrays are indexed by position in gameData.players, not by player id.
		Log.instance().write("MULTIGAMERTR", string.Format("startNetworkGame"));
		//the big picture: host - AIs - human - human

		GameStartupConfig config = new GameStartupConfig();

		int localPlayerId = 0;
		foreach (var pair in msgConfig.playerIdGcIdMap) {
			if (pair.Value == NetworkManager.instance().getOwnGcId()) {
				localPlayerId = pair.Key;
			}
		}

		// Ids are handed out from 1, so localPlayerId stays 0 when the own gc id is not in the
		// map, and this peer then never hosts the AIs.
		var isHostingAi = msgConfig.aiHostingPlayerId == localPlayerId;

		Log.instance().write("MULTIGAMERTR", string.Format("startNetworkGame isHostingAi={0} localPlayerId={1}", isHostingAi, localPlayerId));

		foreach (var pair in msgConfig.playerIdGcIdMap) {
			bindPlayer(pair.Value, pair.Key);
		}

		for(int i=0; i < msgGame.gameData.players.Count; i++)
		{
			//check if player is AI then local or not
			//if i am the hoster, all non human players are mine

			var p = msgGame.gameData.players[i];
			var id = p.id;

			var isHuman = true;

			if(msgConfig.playerIdAIStrengthMap.ContainsKey(id))
			{
				//is AI
				config.aiStrengths[i] = msgConfig.playerIdAIStrengthMap[id];
				// AIs are recognised by the strength map alone. The images map must hold the same
				// ids, or this indexer throws.
				config.aiImages[i] = msgConfig.playerIdAiImagesMap[id];
				isHuman = false;

				Log.instance().write("MULTIGAMERTR", string.Format("AI PID={0} IM={1}", id, config.aiImages[i]));
			}

			if(msgConfig.playerIdGcIdMap.ContainsKey(id))
			{
				config.gamecenterPlayerIds[i] = msgConfig.playerIdGcIdMap[id];
			}

			config.playerColors[i] = (sanjuan.Player.Color)p.color;
			
			//am i playing this one?
			var isMine = false;
			if(isHuman && id == localPlayerId) //is one of mine?
			{
				isMine = true;
			}

			if(!isHuman && isHostingAi) //is one of mine?
			{
				isMine = true;
			}

			var type = ApplicationDefines.PlayerType.NONE;

			if(isHuman)
			{
				//human
				type = (isMine) ? ApplicationDefines.PlayerType.HUMAN_LOCAL : ApplicationDefines.PlayerType.HUMAN_REMOTE;
			}

			if(!isHuman)
			{
				//ai
				type = (isMine) ? ApplicationDefines.PlayerType.CPU_LOCAL : ApplicationDefines.PlayerType.CPU_REMOTE;
			}

			config.playerTypes[i] = type;

			Log.instance().write("MULTIGAMERTR", "XXX type = " + type);
			
			config.playerNames[i] = p.name;
		}
		
		
		//set starting player & game type
		for(int i=0; i < msgGame.gameData.players.Count; i++)
		{
			var p = msgGame.gameData.players[i];
			if(p.id == msgConfig.startingPlayerId)
			{
				// If no player has the starting id, startingPlayer keeps its default.
				config.startingPlayer = i;
			}
		}

		config.network = true;
		// Hosting is decided by gc id order among connected peers, not by who sent the game.
		config.hosting = isHighestNode();
		
		//hand the game over to the loader
		Registry.getInstance().setValue("useTimer", msgConfig.useTimer);
		// Handed over through the Registry to the game screen that is loaded next.
		Registry.getInstance().setValue("lastReceivedGameData", msgGame.gameData);
		Registry.getInstance().setValue("gameStartupConfig", config);

		Log.instance().write("MULTIGAMERTR", "MultiplayerGameRouter: DONE");
		Loading.showLoadingAndJumpToLevel (ApplicationDefines.getGameScreen());
	}

	public void tryToReconnect(string gcId)
	{
		//this method does nothing actually because we receive all messages all the time.
		//but for more high-level thinking in certain cases we might want to resume the game
		//in the main menu after we have been reconnected and this might be the
		//method thriggering that

		reconnectPlayers();
	}

	//stuff we may or may (not) receive at a time not allowed.
	//any (re)connect request, leaving request, kick request may be send at a slightly
	//non-valid time. but that is to the best of my knowledge, not urgent: hopefully the player won't
	//reconnect in that time. so i will just dissallow message receiving from disconnected/reconnected players.
	//this means the game must be resynced when the player becomes reconnected! (like in the started-late scenario)
	public bool isAllowedToReconnect(string gcId)
	{
		//we are saying that leaving/kicked-players are NEVER allowed to reconnect
		//they are replaced by AIs
		//only connect-kicked players are allowed to reconnect to the match.
		
		return !hasLeftTheGame (gcId) && ! wasKicked (gcId);
	}
	
	public bool hasLeftTheGame(string gcId)
	{
		// Lookups register the gc id, so any id checked here also becomes a recipient of
		// sendMessageToAll unless it has left or was kicked.
		var p = ensureNetworkPlayer (gcId);
		return p.hasLeftTheGame;
	}
	
	private bool wasKicked(string gcId)
	{
		var p = ensureNetworkPlayer (gcId);
		return p.isKicked;
	}
	
	//filter may filter out AIs
	public bool isHighestNode(System.Func<string, bool> filter)
	{
		// Every peer must reach the same answer: the peer whose gc id sorts first among connected
		// peers still allowed in. With an empty pool no peer acts as host until someone
		// reconnects.
		var pool = NetworkManager.instance().allConnectedPlayerIds().Where (gcId => isAllowedToReconnect(gcId) && filter(gcId));
		
		var pa = pool.ToArray();
		if (pa.Length == 0) return false; //this could be if all players disconnected. our player is likely in that category. we stay silent then. and wait for reconnect to fall through
		Array.Sort (pa);
		return NetworkManager.instance().getOwnGcId() == pa [0];
	}

	public bool isHighestNode()
	{
		return isHighestNode (arg => true);
	}
	
	/// <summary>
	/// Sent under the playerId bound by bindPlayer. If the own gc id was registered but never
	/// bound, that id is -1.
	/// </summary>
	protected void sendOwnName()
	{
		var name = GSP.Status.PlayerName;
		foreach (var item in gcIdNetworkPlayerMap) {
			if(item.Value.gcId == NetworkManager.instance().getOwnGcId())
			{
				var playerId = item.Value.playerId;
				Log.instance().write("MULTIGAMERTR", string.Format("GameRouter send name {0} for id {1}", name, playerId));
				sendMessageToAll(new NetworkMessageName(name, playerId));
			}
		}
	}
	
	//setup
	public void setup(sanjuan.Game game)
	{
		// Call once per game. Each call wraps the choosers again, which would add another tee and
		// send each choice twice.
		Log.instance().write("MULTIGAMERTR", "MultiplayerGameRouter: setup multiplayer router");
		this.game = game;
		updatePlayerNames ();

		//wire game in
		wrapPlayerChooseToSendBackToNetwork ();

		sendOwnName ();

	}

	void newMessageReceived(NetworkMessage msg)
	{
		// Messages from players who left or were kicked are dropped before the fsm. Before join or
		// host, fsm is null and messages are only logged.
		if(!isAllowedToReconnect(msg.senderGcId))
		{
			Log.instance().write("MULTIGAMERTR", "ignoring message from disconnected player " + msg.senderGcId);
			return;
		}
		
		Log.instance().write("MULTIGAMERTR", "---------> new message: " + msg.type);
		if(msg.type == NetworkMessage.Type.INTENTION)
		{
			var m = msg as NetworkMessageIntention;
			Log.instance().write("MULTIGAMERTR", string.Format("--------> Intent - intention {0}, participant: {1}", m.intention, m.gcId));
		}
		
		if(fsm != null)
		{
			fsm.processMessage(msg);
		}
	}
	
	
	public void sendNetworkMessageToPlayer(int playerId, NetworkMessage msg)
	{
		// Throws if the player id was never bound.
		NetworkManager.instance().sendNetworkMessageToGcId(playerIdGcIdMap[playerId], msg);
	}
	
	
	
	//"real players" are defined by gcs id and player ids are known to both players
	//(actually they may *think* they are differnet because of sync problems but thats no mind reading level)
	protected void bindPlayer(string gamecenterId, int playerId)
	{
		// Rebinding an id to a new gc id leaves the old gc id's NetworkPlayer with its previous
		// playerId.
		playerIdGcIdMap[playerId] = gamecenterId;
		
		//bind assert...
		var p = ensureNetworkPlayer (gamecenterId);
		p.playerId = playerId;
	}
	
	public string getGcId(sanjuan.Player player)
	{
		if (playerIdGcIdMap.ContainsKey (player.id))
		{
			return playerIdGcIdMap [player.id];
		} else return null;
	}
	
	private bool isPlayerLocal(int playerId)
	{
		return isPlayerLocal (game.findPlayerById(playerId));
	}

	private bool isPlayerLocal(sanjuan.Player player)
	{
		Log.instance().write("MULTIGAMERTR", "MultiplayerGameRouter: isPlayerLocal check id=" + player.id + " / " + player.type);
		// Only choices of local players are broadcast, so each choice is sent by the one peer that
		// runs that player.
		return player.type == sanjuan.Player.Type.LocalAI || player.type == sanjuan.Player.Type.LocalHuman;
	}
	
	private void sendChooseCardResult(sanjuan.Player player, IList<sanjuan.Card> chosenCards, sanjuan.SpecialAction specialAction)
	{
		if (isPlayerLocal (player)) {
			// The message carries the game's action sequence number at the time of the choice.
			var msg = new NetworkMessageChooseCards (game.actionSequenceNumber, player, chosenCards, specialAction);
			sendMessageToAll (msg);
		} else
		{
			Log.instance().write("MULTIGAMERTR", "MultiplayerGameRouter: net skipping choose cards due to non local player " + player.id);
		}
	}
	
	private void sendChooseUseBibliothekNowResult(sanjuan.Player player, bool useNow)
	{
		if (isPlayerLocal (player)) {
			var msg = new NetworkMessageChooseBibliothekNow (game.actionSequenceNumber, player, useNow);
			sendMessageToAll (msg);
		} else
		{
			Log.instance().write("MULTIGAMERTR", "MultiplayerGameRouter: net skipping choose bib due to non local player " + player.id);
		}
	}
	
	private void sendChoosePhaseResult(sanjuan.Player player, sanjuan.Effect.Phase chosenPhase)
	{
		if (isPlayerLocal (player)) {
			var msg = new NetworkMessageChoosePhase (game.actionSequenceNumber, player, chosenPhase);
			sendMessageToAll (msg);
		} else
		{
			Log.instance().write("MULTIGAMERTR", "MultiplayerGameRouter: net skipping choose phase due to non local player " + player.id);
		}
	}
	
	
	/// <summary>
	/// Each tee keeps the existing chooser and adds a broadcast. Locality is checked per choice, so
	/// a player that later becomes local starts sending without being wrapped again.
	/// </summary>
	protected void wrapPlayerToSendBack(sanjuan.Player p)
	{
		Log.instance().write("MULTIGAMERTR", "MultiplayerGameRouter: wrap player " + p);
		p.selectCards = new sanjuan.SelectCardTee (p.selectCards, (IList<sanjuan.Card> chosenCards, sanjuan.SpecialAction specialAction) => {
			Log.instance().write("MULTIGAMERTR", "MultiplayerGameRouter: wrapped send select cards: " + p);
			sendChooseCardResult (p, chosenCards, specialAction);
		});
		p.selectPhase = new sanjuan.SelectPhaseTee (p.selectPhase, (sanjuan.Effect.Phase phase) => {
			Log.instance().write("MULTIGAMERTR", "MultiplayerGameRouter: wrapped send select phase: " + p);
			sendChoosePhaseResult (p, phase);
		});
		p.useBibliothekNow = new sanjuan.UseBibliothekNowTee (p.useBibliothekNow, (bool useNow) => {
			Log.instance().write("MULTIGAMERTR", "MultiplayerGameRouter: wrapped send select usenow: " + p);
			sendChooseUseBibliothekNowResult (p, useNow);
		});
	}
	
	private void wrapPlayerChooseToSendBackToNetwork()
	{
		foreach(var p in game.players)
		{
			wrapPlayerToSendBack (p);
		}
	}
	
	
	//NETOWRK LAYER
	
	//any player that appears anywhere in our game is ensured to be registered here
	private NetworkPlayer ensureNetworkPlayer(string gcId)
	{
		// Entries start with playerId -1 and are never removed, so left and kicked flags last as
		// long as the router.
		if (!gcIdNetworkPlayerMap.ContainsKey (gcId)) {
			Log.instance().write("XXXX", gcId);
			gcIdNetworkPlayerMap.Add (gcId, new NetworkPlayer(gcId));
		}		
		return gcIdNetworkPlayerMap [gcId];
	}
	
	private class NetworkPlayer
	{
		public int playerId = -1;
		public bool isKicked = false;
		public bool hasLeftTheGame = false;
		
		public string gcId;
		
		public NetworkPlayer(string gcId)
		{
			this.gcId = gcId;
		}
		
		public bool isConnected
		{
			get {
				// A null or empty gc id is never connected.
				if (gcId != null && gcId.Length > 0) {
					return NetworkManager.instance ().allConnectedPlayerIds ().Contains (gcId);
				} else
					return false;
			}
		}
		
		public bool isKickable
		{
			//only human players are kickable, AI can't get
			//kicked, but they leave automatically when they're timer expired.
			get
			{
				// Uses the game held by GameLoop, not this router's game field.
				var p = GameLoop.instance.getGame().findPlayerById(playerId);
				return p.isHuman() && p.isRemote();
			}
		}

		public override string ToString ()
		{
			return string.Format ("pid={0} connected={1} kicked={2} left={3}", playerId, isConnected, isKicked, hasLeftTheGame);
		}
	}
	
	private void reconnectPlayers()
	{
		if (game != null) {
			foreach (var player in game.players) {
				if (playerIdGcIdMap.ContainsKey (player.id)) {
					var id = playerIdGcIdMap [player.id];
					if (ensureNetworkPlayer (id).isConnected) {
						continue;
					}
				}
			}
		}
	}
	
	private void playerDisconnected(string gcId)
	{
		// Players who were not connected when the match started are ignored.
		if (!(NetworkManager.instance ().initiallyConnectedPlayers.Contains (gcId))) {
			return;
		}
		
		if (fsm != null) {
			// The fsm is told before the PlayerLeft message goes out.
			fsm.notifyDisconnect ();
		}
		
		Log.instance().write("MULTIGAMERTR", string.Format ("player {0} disconnected so send left message", gcId));
		var msg = new NetworkMessagePlayerLeft (gcId, ensureNetworkPlayer (gcId).playerId);
		sendMessageToAll (msg); //send
	}
	
	private void playerConnected(string gcId)
	{
		if (!(NetworkManager.instance ().initiallyConnectedPlayers.Contains (gcId))) {
			return;
		}
		
		ensureNetworkPlayer (gcId);
	}
	
	void Start()
	{
		//these events can be connected whereever you want. just not during prefab start
		//because of the uninitializeable singleton.
		NetworkManager.instance().evPlayerConnected += playerConnected;
		NetworkManager.instance().evPlayerDisconnected += playerDisconnected;
		NetworkManager.instance().evInviteRequestWasReceived += inviteRequestWasReceived;
		NetworkManager.instance().evPlayerAuthenticated += reconnectPlayers;
		NetworkManager.instance().evNewMessageReceived += newMessageReceived;
		StartCoroutine (coTicker ());
	}
	
	private IEnumerator coTicker()
	{
		while (true) {
			
			if(fsm != null)
			{
				fsm.tick ();
			}
			
			// WaitForSeconds uses scaled time, so a timeScale of 0 also stops the fsm ticks.
			yield return new WaitForSeconds (
				0.2f);
		}
	}
	
	void OnDestroy()
	{
		StopAllCoroutines ();
		// Checked without instantiating, so teardown never creates a new NetworkManager.
		var networkManager = NetworkManager.instanceWithoutInstantiate ();
		if (networkManager != null)
		{
			NetworkManager.instance().evPlayerConnected -= playerConnected;
			NetworkManager.instance().evPlayerDisconnected -= playerDisconnected;
			NetworkManager.instance().evInviteRequestWasReceived -= inviteRequestWasReceived;
			NetworkManager.instance().evPlayerAuthenticated -= reconnectPlayers;
			NetworkManager.instance().evNewMessageReceived -= newMessageReceived;
		}
		
		// Only cleared when this is still the registered instance; reset may already have replaced
		// it.
		if (_instance == this) {
			_instance = null;
		}
	}
	
	private void inviteRequestWasReceived()
	{
		// An invite counts as accepted only with more than one connected player. The connected
		// list is stored only after the fsm has joined.
		if (NetworkManager.instance().numberOfAllConnectedPlayers() > 1)
		{
			Log.instance().write("MULTIGAMERTR", "invite received and accepted");
			Loading.showLoadingAndWait ();
			Registry.getInstance().setValue("isNetwork", true);
			instance().join (() => NetworkManager.instance().storeConnectedPlayerList());
		}
		else
		{
			Log.instance().write("MULTIGAMERTR", "invite cancelled");
		}
	}
	
	
	
	
	
	//interfaces for sending to remote players
	
	public sanjuan.SelectCards createRemoteSelectCards(sanjuan.Player player)
	{
		return new PlayerBoundSelectCards (player, this);
	}
	
	public sanjuan.SelectPhase createRemoteSelectPhase(sanjuan.Player player)
	{
		return new PlayerBoundSelectPhase (player, this);
	}
	
	public sanjuan.UseBibliothekNow createRemoteSelectBibliothekNow(sanjuan.Player player)
	{
		return new PlayerBoundSelectBibliothekNow (player, this);
	}
	
	//default input implementations (when i am host)	
	//player main input
	public void chooseCards(sanjuan.Player player, sanjuan.Player.ChoseCardType type, int minAmountToChoose,
	                        int maxAmountToChoose, IList<sanjuan.Card> fromCards,
	                        sanjuan.SpecialAction[] possibleSpecialActions, sanjuan.ChoseCardResult resultCallback)
	{
		// Host side for remote players: the request and callback are stored until a trigger method
		// delivers the answer. A new request of any kind replaces currentRequestedInput, while
		// callbacks are kept per kind.
		Log.instance().write("MULTIGAMERTR", "MultiplayerGameRouter: net choosing player " + player.name + " id=" + player.id +"(" + type + "): " + fromCards.contentToString ());
		currentChooseCardResultCallback = resultCallback;
		currentRequestedInput = new CurrentRequestedInput (player, type, minAmountToChoose, maxAmountToChoose, fromCards, possibleSpecialActions);
	}
	public void chooseUseBibliothekNow(sanjuan.Player player, sanjuan.ChooseUseBibliothekNowResult resultCallback)
	{
		Log.instance().write("MULTIGAMERTR", "MultiplayerGameRouter: net choosing player " + player.name + " id=" + player.id);
		currentChooseBibliothekCardResultCallback = resultCallback;
		currentRequestedInput = new CurrentRequestedInput (player);
	}
	public void choosePhase(sanjuan.Player player, List<sanjuan.Effect.Phase> possiblePhases, sanjuan.ChoosePhaseResult resultCallback)
	{
		Log.instance().write("MULTIGAMERTR", "MultiplayerGameRouter: net choosing player " + player.name + " id=" + player.id + ": " + possiblePhases.contentToString());
		currentChoosePhaseResultCallback = resultCallback;
		currentRequestedInput = new CurrentRequestedInput (player, possiblePhases);
	}
	
	
	
	
	/// <summary>
	/// Adapters that tie a player to the router, so remote players ask through the network.
	/// </summary>
	class PlayerBoundSelectPhase : sanjuan.SelectPhase
	{
		private sanjuan.Player player;
		private MultiplayerGameRouter router;
		
		public PlayerBoundSelectPhase(sanjuan.Player player, MultiplayerGameRouter router)
		{
			this.router = router;
			this.player = player;
		}
		
		public void choosePhase(List<sanjuan.Effect.Phase> possiblePhases, sanjuan.ChoosePhaseResult resultCallback){
			router.choosePhase(player, possiblePhases, resultCallback);
		}
	}
	
	class PlayerBoundSelectCards : sanjuan.SelectCards
	{
		private sanjuan.Player player;
		private MultiplayerGameRouter router;

		public PlayerBoundSelectCards(sanjuan.Player player, MultiplayerGameRouter router)
		{
			this.router = router;
			this.player = player;
		}
		
		public void chooseCards(sanjuan.Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose, 
		                        ReadOnlyCollection<sanjuan.Card> fromCards, sanjuan.SpecialAction[] possibleSpecialActions,
		                        sanjuan.ChoseCardResult resultCallback){
			router.chooseCards(player, type, minAmountToChoose, maxAmountToChoose, fromCards, possibleSpecialActions, resultCallback);
		}
	}
	
	class PlayerBoundSelectBibliothekNow : sanjuan.UseBibliothekNow
	{
		private sanjuan.Player player;
		private MultiplayerGameRouter router;

		public PlayerBoundSelectBibliothekNow(sanjuan.Player player, MultiplayerGameRouter router)
		{
			this.router = router;
			this.player = player;
		}
		
		public void chooseUseBibliothekNow(sanjuan.ChooseUseBibliothekNowResult resultCallback){
			router.chooseUseBibliothekNow(player, resultCallback);
		}
	}
	
	//main client input
	public void join(System.Action finishedCallback)
	{
		StartCoroutine (coJoin (finishedCallback));
	}
	
	IEnumerator coJoin(System.Action finishedCallback)
	{
		//wait until sharedgames plus manager is there for sure
		while(!GSP.IsMultiplayerRTAvailable || String.IsNullOrEmpty(GSP.MultiplayerRT.OwnParticipantId))
		{
			yield return new WaitForEndOfFrame();
		}
		
		// The fsm exists only once the service reports an own participant id, so messages received
		// earlier are dropped.
		fsm = new FSMPeer ();
		fsm.join ();
		
		if(finishedCallback != null)
		{
			finishedCallback.Invoke();
		}
	}
	
	public void host(GameStartupConfig config)
	{
		StartCoroutine (coHost (config));
	}
	
	IEnumerator coHost(GameStartupConfig config)
	{
		//wait until sharedgames plus manager is there for sure
		while(!GSP.IsMultiplayerRTAvailable || String.IsNullOrEmpty(GSP.MultiplayerRT.OwnParticipantId))
		{
			yield return new WaitForEndOfFrame();
		}
		
		//when somebody says we are host, we need to be one
		//he told us so, he should know.
		fsm = new FSMPeer ();
		fsm.host (config);
	}
	
	//client wants to cancel the game for any reason (connectivity loosefalls through here)
	//when host is cancelling game, they will be all cancelled. they are multicasted to all players.
	public void cancelGame()
	{
		Log.instance().write("MULTIGAMERTR", "cancel game");
		MainMenuScreen.showPopoupInMainMenu(Tr._("network_lost_title"), Tr._("network_lost_text"), Tr._("network_lost_button"));
		GameManager.leaveGame (true, false);
	}
	
	/// <summary>
	/// Any exception while applying the snapshot cancels the game instead of going on with partial
	/// state.
	/// </summary>
	public void resync(Hashtable fsmGameLoop, CurrentRequestedInput input)
	{
		Log.instance().write("MULTIGAMERTR", "resync request received");
		try
		{
			var loop = GameLoop.instance.getFsmGameLoop ();
			loop.setContent (fsmGameLoop);
			currentRequestedInput = input;

			//inform main game machine about whats the current state.
			Messenger.Broadcast<sanjuan.Game, CurrentRequestedInput> ("resyncGame", loop.game, input); //make sure this is robust
		}
		catch(Exception)
		{
			cancelGame();
		}
		//all the other stuff subscribes to this in different games,
		//we are changing the turn now to look for the actual player we received aggin
	}


	//when somebody told us an answer our player has done, we feed
	//him this answer. the other way round (sending to the network is
	//wired in by setup() and tries to figure out if we are responsible for that answer as well using isPlayerLocal()
	public void triggerChooseUseBibliothekNow(NetworkMessageChooseBibliothekNow msg)
	{
		// Local players' answers already reached the game through the tee. The pending input is
		// cleared before the callback runs, so a new request made inside the callback survives.
		if(!isPlayerLocal(msg.player) && currentChooseBibliothekCardResultCallback != null)
		{
			currentRequestedInput = null;
			currentChooseBibliothekCardResultCallback (msg.useNow);
		}		
	}

	public void triggerChooseCardResult(NetworkMessageChooseCards msg)
	{
		if(!isPlayerLocal(msg.player) && currentChooseCardResultCallback != null)
		{
			currentRequestedInput = null;
			currentChooseCardResultCallback (msg.chosenCards.Select(id => game.findCardById(id)).ToList(),
								(sanjuan.SpecialAction)msg.specialAction);
		}				
	}

	public void triggerChoosePhaseResult(NetworkMessageChoosePhase msg)
	{
		if(!isPlayerLocal(msg.player) && currentChoosePhaseResultCallback != null)
		{
			currentRequestedInput = null;
			currentChoosePhaseResultCallback ((sanjuan.Effect.Phase)msg.chosenPhase);
		}	
	}
	
	//what are we waiting for?
	public CurrentRequestedInput getCurrentRequestedInput()
	{
		return currentRequestedInput;
	}
	
	//host starts entire game by creating all objects
	public void setupAndSendConfiguredGame(GameStartupConfig config)
	{
		// Player ids run 1, 2, 3... over the used slots in slot order. Slots [HUMAN, NONE, CPU,
		// HUMAN] get ids 1, 2 and 3. Clients rely on this to match ids.
		Log.instance().write("MULTIGAMERTR", config.ToString ());
		var playerCount = config.playerCount ();

		var cardFactory = new sanjuan.CardFactory ();
		
		// The seed is drawn from 0 up to, but not including, Int32.MaxValue.
		game = new sanjuan.Game(sanjuan.Game.Type.NETWORK_NORMAL, cardFactory, UnityEngine.Random.Range(0, Int32.MaxValue));
		game.setupStandardDeck(cardFactory);
		game.setupStandardPriceTable ();
		game.shuffle ();
		
		var pidGcIdMap = new Dictionary<int, string>();
		var aiStrengthMap = new Dictionary<int, sanjuan.AIPlayerFactory.Strength>();
		var aiImagesMap = new Dictionary<int, int>();
		
		Log.instance().write("MULTIGAMERTR", string.Format("playercount={0}", playerCount));
		
		//for sending later (for the client to know which ids it are)
		var nextPlayerId = 1;

		for(int i=0; i < 4; i++) //arrays are filled up to 4, even if playercount really is less.
		{
			if (config.playerTypes[i] == ApplicationDefines.PlayerType.NONE)
				continue;

			var id = nextPlayerId++;

			var gcId = config.gamecenterPlayerIds[i];

			Log.instance().write("MULTIGAMERTR", string.Format("loop i={0} id={1} gc={2}", i, id, gcId));
			
			if(config.playerTypes[i] != ApplicationDefines.PlayerType.NONE)
			{
				//some IDs already known on the host
				//gamecenter IDs are known - for binding them to network participants
				//main rule: both device always need to use the same IDs!!!
				//but how do we map letters to ids? we just pick an id which is derived from the
				//location in the ID list.
				if(gcId != null && gcId.Length > 0){
					// Only players with a gc id are bound, so AIs and unnamed slots have no entry
					// in the map.
					pidGcIdMap[id] = gcId;
				}

				Log.instance().write("MULTIGAMERTR", "MGameRouter: PLAYER SETUP -> " + id );

				//create raw data
				var p = game.setupAndAddStandartPlayer(id, config.playerNames[i]);
				p.color = config.playerColors[i]; //use always the colors defined here
				
				if(config.playerTypes[i] == ApplicationDefines.PlayerType.CPU_LOCAL)
				{
					//sending AI info for AI player (doesn't make sense for remote players
					aiStrengthMap[id] = config.aiStrengths[i];
					aiImagesMap[id] = config.aiImages[i];
					p.aiStrength = config.aiStrengths[i];
					p.aiImage = config.aiImages[i];
					p.type = sanjuan.Player.Type.LocalAI;
				}
				
				if(config.playerTypes[i] == ApplicationDefines.PlayerType.CPU_REMOTE)
				{
					aiStrengthMap[id] = config.aiStrengths[i];
					aiImagesMap[id] = config.aiImages[i];
					p.aiStrength = config.aiStrengths[i];
					p.aiImage = config.aiImages[i];
					p.type = sanjuan.Player.Type.RemoteAI;
				}
				
			}
		}

		
		//send raw data
		var gameData = new NetworkMessageGame (game);
		// Game data goes out before the config; startNetworkGame needs both.
		sendMessageToAll(gameData);
		
		//send meta data
		var startingPlayerId = config.playerTypes.Take(config.startingPlayer + 1).Count(t => t != ApplicationDefines.PlayerType.NONE); // the id given to the starting slot's player above
		// The starting id counts used slots up to and including the starting slot, which must
		// itself be used. With startingPlayer 2 and the slots above, that gives 2. AIs are always
		// hosted by id 1, the first used slot.
		var aiHostingPlayerId = 1;
		var configMessage = new NetworkMessageConfig(startingPlayerId, aiHostingPlayerId, pidGcIdMap, aiStrengthMap, aiImagesMap, false); //starting player must be FIRST
		sendMessageToAll(configMessage);
	}

	public void setupAndSendRandomGame()
	{
		//spread random player id, player colors, and store connected players for reconnect
		var gcIds = NetworkManager.instance().allConnectedPlayerIds().ToList();
		// Ids 1..n follow the order of the connected list. Names stay "player N" until
		// setPlayerName delivers real ones.
		var playerCount = gcIds.Count;

		var cardFactory = new sanjuan.CardFactory ();
		
		game = new sanjuan.Game(sanjuan.Game.Type.NETWORK_QUICK, cardFactory, UnityEngine.Random.Range(0, Int32.MaxValue));
		game.setupStandardDeck(cardFactory);
		game.setupStandardPriceTable();
		game.shuffle();
		
		var config = new GameStartupConfig(); //default colors in here
		
		var pidGcIdMap = new Dictionary<int, string>();

		for(int i = 0; i < playerCount; i++)
		{
			var playerId = i + 1;
			
			Log.instance().write("MULTIGAMERTR", "MGameRouter: PLAYER SETUP -> " + playerId);
			var p = game.setupAndAddStandartPlayer(playerId, "player " + playerId);
			p.color = config.playerColors[i];

			pidGcIdMap[playerId] = gcIds[i];
		}
		
		var gameData = new NetworkMessageGame (game);
		sendMessageToAll(gameData);	
		
		// Random.Range with int bounds excludes the maximum, so this picks uniformly from 1 to
		// playerCount.
		var startingPlayerId = UnityEngine.Random.Range (1, playerCount + 1);
		var aiHostingPlayerId = 1; 
		
		
		//send individual network message configs with own regarding input id set
		foreach (var item in pidGcIdMap) {
			// Each peer gets the config directly at its own gc id rather than through
			// sendMessageToAll.
			var configMessage = new NetworkMessageConfig(startingPlayerId, aiHostingPlayerId, pidGcIdMap, new Dictionary<int, sanjuan.AIPlayerFactory.Strength>(), new Dictionary<int, int>(), true);
			NetworkManager.instance().sendNetworkMessageToGcId(item.Value, configMessage);
		}
	}
	
	
	public void playerTimerExpired(string gcId)
	{
		// Only broadcasts the kick. The kicked flag is set later, in handleKickingPlayer.
		if (!ensureNetworkPlayer (gcId).isKickable)
			return; //invalid socket event -- can only kick humans. AIs quit automatically
		
		sendMessageToAll (new NetworkMessageKick (gcId, ensureNetworkPlayer (gcId).playerId));
	}

	public void playerTimerExpired(sanjuan.Player player)
	{
		// Throws if the player was never bound to a gc id.
		var id = playerIdGcIdMap[player.id];

		//do not process timer events from broken players
		if (!ensureNetworkPlayer (id).isKickable)
			return; //invalid socket event -- can only kick humans. AIs quit automatically
		
		sendMessageToAll (new NetworkMessageKick (id, player.id));
	}

	//callback for me to propagate the "i got kicked" to jnet.cs (doesnt know if kicked or left actively)
	public void wasKickedFromTheGame()
	{
		MainMenuScreen.showPopoupInMainMenu(Tr._("popup_kicked_title"), Tr._("popup_kicked_text"), Tr._("popup_kicked_button")); //if you were kicked you can't host -- only after connection to another node. this needs mor refactoring
		GameManager.leaveGame (false, true);
	}
	
	//proposal implementation
	protected void replacePlayerByAi(int playerId)
	{
		// The order matters. Replacement installs new choosers, which are wrapped again before the
		// reply. The reply carries the own gc id so peers ignore their own echo.
		Log.instance().write("MULTIGAMERTR", "REPLACE1 " + playerId);
		var p = game.findPlayerById(playerId); //"reconnect" reuses concept of father class
		Log.instance().write("MULTIGAMERTR", "REPLACE2 " + p + "," + GameLoop.instance);
		GameLoop.instance.replacePlayerWithAi(p);
		Log.instance().write("MULTIGAMERTR", "REPLACE3 " + GameLoop.instance);
		wrapPlayerToSendBack (p); //AI players also have tees and choose callbacks - so they need wrapping.
		var reply = new NetworkMessageReplacePlayerByAi(p.id, NetworkManager.instance().getOwnGcId(), (int)p.aiStrength, p.aiImage);
		sendMessageToAll (reply);
		
		//take overr asker wait point from dead player if needed
		if (currentRequestedInput != null && currentRequestedInput.playerId == playerId) {
			// An AI taking over a player with an open question answers it through the stored
			// callbacks.
			rerequestInputFromNewlyBindAis(currentRequestedInput);
		}
		Log.instance().write("MULTIGAMERTR", "REPLACE4 " + p);
	}
	
	public void notifyFinishedLoading()
	{
		//technical preparations done - send this to all of them
		sendMessageToAll(new NetworkMessageFinishedLoading(NetworkManager.instance().getOwnGcId()));
	}
	
	public void reallyStartGame()
	{
		//actually execute what i was told to and set up ready loaded game now
		Log.instance().write("MULTIGAMERTR", "reallyStartGame gameLoop=" + GameLoop.instance);
		GameLoop.instance.startGame ();
		
		sendOwnName (); //extra packet here because of loading time
	}
	
	protected void rerequestInputFromNewlyBindAis(CurrentRequestedInput requestedInput)
	{		
		Log.instance().write("MULTIGAMERTR", "rerequestInputFromNewlyBindAis=" + requestedInput);
		
		Log.instance().write("MULTIGAMERTR", "currentChooseCardResultCallback=" + currentChooseCardResultCallback);
		Log.instance().write("MULTIGAMERTR", "currentChoosePhaseResultCallback=" + currentChoosePhaseResultCallback);
		Log.instance().write("MULTIGAMERTR", "currentChooseBibliothekCardResultCallback=" + currentChooseBibliothekCardResultCallback);
		
		currentRequestedInput = requestedInput;
		// Card ids are resolved against this router's game.
		var p = game.findPlayerById (currentRequestedInput.playerId);
		
		switch (currentRequestedInput.type) {
		case CurrentRequestedInput.Type.CHOOSE_CARDS:
			
			//reask whats needed
			p.chooseCards (currentRequestedInput.chooseCard_type,
			               currentRequestedInput.chooseCard_minAmountToChoose,
			               currentRequestedInput.chooseCard_maxAmountToChoose,
			               currentRequestedInput.chooseCard_fromCards.Select(id => game.findCardById(id)).ToList().AsReadOnly(),
			               currentRequestedInput.chooseCard_possibleSpecialActions,
			               currentChooseCardResultCallback);
			break;
		case CurrentRequestedInput.Type.CHOOSE_PHASE:
			p.choosePhase(currentRequestedInput.choosePhase_possiblePhases,
			              currentChoosePhaseResultCallback);
			break;
		case CurrentRequestedInput.Type.CHOOSE_USE_BIBLIOTHEK_NOW:
			p.chooseUseBibliothekNow(currentChooseBibliothekCardResultCallback);
			break;
		}
	}
	
	protected void replaceMissingPlayers()
	{
		//lowest connected id "hosts" the players now		
		var isHosingAi = isHighestNode ();

		// Only the node that sorts first replaces players. Remote AIs are replaced again here too,
		// so the node now hosting runs them.
		Log.instance().write("MULTIGAMERTR", "isHosingAi=" + isHosingAi);

		foreach (var p in game.players) {
			Log.instance().write("MULTIGAMERTR", "CURRENT PLAYER TYPES id=" + p.id + " type=" + p.type);
		}
		
		if (isHosingAi) {
			//left players, repeated replacing does not change much...
			foreach (var player in game.players) {
				if(player.isRemote())
				{
					// isAi is tested first, so remote AIs, which may have no gc id bound, never
					// reach the map lookup.
					if (player.isAi() || !isAllowedToReconnect(playerIdGcIdMap[player.id])) //is disconencted or already ai
					{
						replacePlayerByAi(player.id);
					}
				}
			}
		}
	}
	
	//this is the callback received by jnet.cs - i pretend that jnet.cs always connects before this and disconnects the remote player as well
	public void handleLeavingPlayer(string gcId, int playerId)
	{		
		//its solved individually... by not fsm
		//the binding will be removed by jnet.cs
		NetworkManager.instance().permanentlyRemoveConnectionToPlayer (gcId);
		
		// The connection is removed before this check, so it is also removed on repeated notices
		// that otherwise return early.
		if (ensureNetworkPlayer (gcId).hasLeftTheGame)
		{
			return; //already left, event only counts once, also includes race conditions for left-notification and host-leave-game behaviour
		}
		
		string playerName = "?";
		if(playerIdNameMap.ContainsKey(playerId))
		{
			playerName = playerIdNameMap[playerId];
		}
		
		// Must be set before replaceMissingPlayers, so the leaver is excluded from host choice and
		// counts as replaceable.
		ensureNetworkPlayer (gcId).hasLeftTheGame = true; //so that we don't disconnect him again and again
		replaceMissingPlayers (); //left ones will be handled lazily as well then, hosters must replace this one directly, non - hosters must be replaced indirectly when host is gone, and they are determined lazily
		
		//if any client disconnects he needs to remove current multiplayer connection
		//so its a pure GCP thing to observe it
		//but the gameloop needs its AIs to play the game
		//we cannot plug this into my own socket layer, since my connect / disconnect model focuzes on multiplayer games.
		//networkmanager theory says: connecting/disconnecting is "sending". game
		//could be seen as a "sending" component as well
		
		if (NetworkManager.instance ().isConnectedToMatch && !ensureNetworkPlayer (gcId).isKicked) {
			// No popup when this peer is itself off the match or the leaver was kicked, since the
			// kick already showed one.
			Log.instance().write("MULTIGAMERTR", string.Format("show leaving player popup gcid={0} playerid={1}", gcId, playerId));
			PopupManager.showAlertWithTitleMessageAndButton(Tr._("popup_other_leftgame_title"),
			                                                Tr._("popup_other_leftgame_text", playerName),
			                                                Tr._("popup_other_leftgame_button"),
			                                                () => {});
		} else {
			Log.instance().write("MULTIGAMERTR", string.Format("skipping leave popup because i left or the other one was kicked before connected={0} kicked={1} gcid={2}", NetworkManager.instance ().isConnectedToMatch, ensureNetworkPlayer(gcId).isKicked, gcId));
		}
	}
	
	//sony we are kicking you, i decided so because you haven't acted for too long
	public void handleKickingPlayer(string gcId, int playerId)
	{
		NetworkManager.instance().permanentlyRemoveConnectionToPlayer (gcId);
		
		if (ensureNetworkPlayer (gcId).isKicked) {
			return;
		}
		
		// Set before replaceMissingPlayers, for the same reason as the left flag.
		ensureNetworkPlayer (gcId).isKicked = true;
		
		var p = game.findPlayerById (playerId);		
		if (NetworkManager.instance ().isConnectedToMatch)
		{
			Log.instance().write("MULTIGAMERTR", string.Format("show kicking player popup gcid={0} playerid={1}", gcId, playerId));
			PopupManager.showAlertWithTitleMessageAndButton(Tr._("popup_other_kicked_title"), Tr._("popup_other_kicked_text", p.name), Tr._("popup_other_kicked_button"), () => {});
		} else {
			Log.instance().write("MULTIGAMERTR", "skipping kicking popup because i left");
		}
		replaceMissingPlayers (); //host might no longer be there because of me
	}
	
	
	//packet from now - ai soul. apply its aisoul to my eyes. substitute that almost playing AI by a real AI by now
	public void playerGotReplacedByAi(int playerId, string hosterGcId, sanjuan.AIPlayerFactory.Strength aiStrength, int aiImage)
	{	
		// The host already applied the replacement itself in replacePlayerByAi.
		if (hosterGcId == NetworkManager.instance().getOwnGcId()) //reply ignorance for my own messages
		{
			return;
		}
		
		// The name is rebuilt from strength and image, so every peer shows the same AI name.
		var p = game.findPlayerById (playerId);
		p.aiImage = aiImage;
		p.aiStrength = aiStrength;
		p.type = sanjuan.Player.Type.RemoteAI;

		//AI players adress the ai image as their name. I don't want this to break on older clients!!
		p.name = PlayerSlotDisplay.getAiName(p.aiStrength, aiImage); //store AI name as it would be generated when creating the game

		Log.instance().write("MULTIGAMERTR", string.Format("MGameRouter: player got replaced by ai: host={0} player={1}", hosterGcId, p.ToString()));
	}
	
	
	//HELPER to make messages into our game model - this as well as jnet = model
	public void sendMessageToAll(NetworkMessage msg)
	{
		//as a member/allowed to reconnect it is my mission to invite all other also allowed to participate
		var ids = gcIdNetworkPlayerMap.Keys.Where (gcId => isAllowedToReconnect (gcId));
		// Recipients are all gc ids registered so far that have not left and were not kicked. An
		// id never looked up receives nothing.
		NetworkManager.instance().sendNetworkMessageToGsIds(ids.ToArray(), msg);
	}
	
	//this must be called by whoever wants to end the game...
	//becuase this is the element that knows beetween real game and ai's
	//but it need not to be done explicitly: ESC on network - devices might
	//do that automatically when the game gets cancelled
	public void notifyLocalPlayerLeftGame()
	{
		var gcId = NetworkManager.instance().getOwnGcId();
		// Kicked players do not announce leaving; their kick was already broadcast.
		if (gcId != null && gcId.Length > 0 && (!wasKicked (gcId))) //this can be performed without knowing anything about GCP
		{
			var msg = new NetworkMessagePlayerLeft (gcId, ensureNetworkPlayer (gcId).playerId);
			sendMessageToAll (msg);
		}
	}
	
	//send game to respective reconnected player
	public sanjuan.Game getGame()
	{
		return game;
	}
	
	//store resync snapshot
	public void storeResyncSnapshot(CurrentRequestedInput currentRequestedInput)
	{
		//this is called from all players when resync is called!!!
		
		var loop = GameLoop.instance.getFsmGameLoop ();
		// Sequence number and hash let the receiver check the snapshot against its own state.
		NetworkMessageResync resyncMsg = new NetworkMessageResync (loop, loop.game.actionSequenceNumber, loop.game.calculateHash(), currentRequestedInput);
		Log.instance().write("MULTIGAMERTR", string.Format("store resync snapshot seq={0} hash={1}", resyncMsg.actionSequenceNumber, resyncMsg.gameHash));
		// Stored as JSON, so later game changes do not alter the snapshot. Nothing is sent if none
		// was stored.
		storedJsonResyncSnapshot = resyncMsg.toJson ();
		storedJsonResyncSnapshotDebug = string.Format("s={0} h={1} i={2}", resyncMsg.actionSequenceNumber, resyncMsg.gameHash, resyncMsg.currentRequestedInput);
	}
	
	public void sendStoredResyncSnapshot()
	{
		if(storedJsonResyncSnapshot != null && storedJsonResyncSnapshot.Length > 0)
		{
			var resyncMsg = new NetworkMessageResync ();
			resyncMsg.fromJson (storedJsonResyncSnapshot);
			Log.instance().write("MULTIGAMERTR", string.Format("send resync snapshot seq={0} hash={1}", resyncMsg.actionSequenceNumber, resyncMsg.gameHash));
			sendMessageToAll (resyncMsg);	
		}
	}
}
