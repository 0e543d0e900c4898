/*
 * Runs one match scene. On Start it picks a startup path: resume a saved state, a tutorial, a
 * local game or a network game. It then builds or restores the Game, binds each player to a
 * local-human, AI or remote input source, and hands the game to the FSMGameLoop. When the FSM asks
 * a local human for input, chooseCards, choosePhase or chooseUseBibliothekNow records a
 * CurrentRequestedInput, stores it for resume or resync, and shows the matching info bar. The
 * result callback waits in a field until a UI message (ok, crane, back or a phase click) uses it,
 * and the field is cleared before the callback runs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using sanjuan;

public class GameLoop : MonoBehaviour {
	
	/// <summary>
	/// Set in Awake, so each GameLoop that wakes overwrites it with itself.
	/// </summary>
	public static GameLoop instance;
	
	public InfoBarNew infoBarNew;
	
	public CommonGameOutput output;
	
	/// <summary>
	/// Read in Start from the Registry, or built as a default; it gives seating and player types,
	/// and its network flag decides how tryToStoreCurrentState saves.
	/// </summary>
	private GameStartupConfig config;
	
	/// <summary>
	/// Created in Start for new games or taken from the resume config in loadGameState;
	/// setupPlayerTypeAi passes it to each AI controller.
	/// </summary>
	private FSMGameLoop fsm;
	
	private Game game;
	
	/// <summary>
	/// Pending card-choice callback; while it is non-null, the ok, crane and back listeners may
	/// answer it. Set by startChooseCard and cleared in sendCurrentSelectionWithSpecialAction.
	/// </summary>
	private ChoseCardResult chooseCardsResultCallback;
	
	/// <summary>
	/// Pending phase-choice callback; choosePhase sets it only after the active-player display
	/// finishes, and doChoosePhase clears it.
	/// </summary>
	private ChoosePhaseResult choosePhaseResultCallback;
	
	/// <summary>
	/// The request now shown to a local player; it is stored for resume, read by doesTurnSeemStupid
	/// and the open-hand queries, and set to null once answered.
	/// </summary>
	private CurrentRequestedInput currentRequestedInput;
	
	/** the tutorialprefab is just always added so they are level independent */
	public GameObject tutorialManagerPrefab;
		
	/// <summary>
	/// Optional extra check for the ok button; it runs only after SelectionManager calls the
	/// selection valid, and a false result blocks the ok.
	/// </summary>
	public Func<bool> okButtonClickValid;
	
	private float lastHashUpdate;
	private String hash;
	
	/// <summary>
	/// The engine calls these per-player interfaces, and each forwards to GameLoop with the player
	/// it was built for, so one GameLoop serves every local human.
	/// </summary>
	class PlayerBoundSelectPhase: SelectPhase
	{
		private Player player;
		private GameLoop gameLoop;

		public PlayerBoundSelectPhase(Player player, GameLoop gameLoop)
		{
			this.gameLoop = gameLoop;
			this.player = player;
		}
		
		public void choosePhase(List<Effect.Phase> possiblePhases, ChoosePhaseResult resultCallback)
		{
			Log.instance().write("GAMELOOP", "GameLoop:choosePhase " + possiblePhases.contentToString());
			gameLoop.choosePhase(player, possiblePhases, resultCallback);
		}
	} 
	
	/// <summary>
	/// Same forwarding for the library prompt, whose only argument is the result callback.
	/// </summary>
	class PlayerBoundUseBibliothekNow: UseBibliothekNow {
		private Player player;
		private GameLoop gameLoop;
		
		public PlayerBoundUseBibliothekNow(Player player, GameLoop gameLoop)
		{
			this.gameLoop = gameLoop;
			this.player = player;
		}
		
		public void chooseUseBibliothekNow(ChooseUseBibliothekNowResult resultCallback) {
			gameLoop.chooseUseBibliothekNow(player, resultCallback);
		}
	}	
	
	/* cards as well as special choose */
	class PlayerBoundSelectCards: SelectCards
	{
	
		private Player player;
		private GameLoop gameLoop;

		public PlayerBoundSelectCards(Player player, GameLoop gameLoop)
		{
			this.gameLoop = gameLoop;
			this.player = player;
		}
		
		public void chooseCards(Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards, SpecialAction[] possibleSpecialActions, ChoseCardResult resultCallback)
		{
			Log.instance().write("GAMELOOP", "GameLoop:chooseCards " + fromCards.contentToString());
			// The ReadOnlyCollection is passed on as the IList<Card> parameter of
			// GameLoop.chooseCards.
			gameLoop.chooseCards(player, type, minAmountToChoose, maxAmountToChoose, fromCards, possibleSpecialActions, resultCallback);
		}
	}
	
	/// <summary>
	/// Special actions allowed for the open card request; startChooseCard refills it, sending a
	/// selection empties it, and Update broadcasts it every frame.
	/// </summary>
	List<SpecialAction> possibleSpecialActions = new List<SpecialAction>();

	void Awake ()
	{
		instance = this;
	}
	
	//called right after the members were setup
	private void setupPlayersFromExistingGamePlayersAndConfig() {
		// Each player's seat index is the position of its color in config.playerColors, and that
		// index picks the player type, AI strength and AI image. Example: colors Blue, Red,
		// Yellow, Green and a Yellow player give idx 2.
		foreach(Player p in game.players) {
			// Find Player in GameStartupConfig
			int idx = 0;
			foreach(Player.Color color in config.playerColors) {
				if(color == p.color) break;
				idx++;
			}
			ApplicationDefines.PlayerType setting = config.playerTypes[idx];

			Log.instance().write("GAMELOOP", "GameLoop: SETUP NET -> " +  p.id + " - " + setting);
			
			// A NONE seat leaves the player without any input binding.
			if(setting == ApplicationDefines.PlayerType.NONE) {
				continue;
			} 
			
			if(setting == ApplicationDefines.PlayerType.HUMAN_LOCAL) {
				setupPlayerTypeLocalHuman(p);
			}
			else if(setting == ApplicationDefines.PlayerType.HUMAN_REMOTE || setting == ApplicationDefines.PlayerType.CPU_REMOTE) {
				setupPlayerTypeRemote(p, setting == ApplicationDefines.PlayerType.HUMAN_REMOTE);
			}
			else 
			{ /* CPU_LOCAL*/
				Log.instance().write("GAMELOOP", "XXX setup ai " + idx + " " + config.aiStrengths[idx]);
				setupPlayerTypeAi(p, config.aiStrengths[idx], config.aiImages[idx]);
			}
		}
		
	}
	
	/// <summary>
	/// Used when resuming: the saved Player.type decides the binding instead of the startup config,
	/// and a local AI is rebuilt from the strength and image saved on the player.
	/// </summary>
	private void setupPlayersFromExistingGamePlayersOnly() {
		foreach(Player p in game.players) {
			switch(p.type) {
			case Player.Type.LocalHuman:
				Log.instance().write("GAMELOOP", String.Format("local human {0}", p));
				setupPlayerTypeLocalHuman(p);
				break;
			case Player.Type.RemoteHuman:
			case Player.Type.RemoteAI:
				Log.instance().write("GAMELOOP", String.Format("remote player {0} {1}", p.type, p));
				setupPlayerTypeRemote(p, p.isHuman());
				break;
			default:
				Log.instance().write("GAMELOOP", String.Format("local ai {0} {1} {2}", p.aiStrength, p.aiImage, p));
				setupPlayerTypeAi(p, p.aiStrength, p.aiImage);
				break;
			}
		}
	}
	
	/// <summary>
	/// Reports from the local human's side. If a local human won, it reports a win with the
	/// winner's victory points; otherwise it reports a loss with the first local human's points.
	/// With no local human nothing is reported.
	/// </summary>
	private void handleLeaderboardsAtGameEnd() {
		Log.instance().write("GAMELOOP", "handleLeaderboardsAtGameEnd");
		Player winner = game.calculateWinner();

		if(winner.type == Player.Type.LocalHuman) {
			Log.instance().write("GAMELOOP", "local winning leaderboard player found");
			LeaderboardManager.instance().reportGameWin(game.calculateVps(winner), game.players.Count);
		} else {
			// just check if there is a local player and if not add only minor points
			Player localPlayer = game.players.Where(p => p.type == Player.Type.LocalHuman).FirstOrDefault();
			if(localPlayer != null) {
				Log.instance().write("GAMELOOP", "winner is not local so that does not count as a win");
				LeaderboardManager.instance().reportGameLose(game.calculateVps(localPlayer), game.players.Count);
			} else {
				Log.instance().write("GAMELOOP", "oh oh no local player found!!! this should no happen so we skip counting");
			}
		}
	}
	
	/// <summary>
	/// Network path: rebuilds the game from received data, binds players by matching colors against
	/// the config, then registers the start and end events.
	/// </summary>
	void setupGameFromRawData(RawGameData gameData) {
		game = Game.createFromRawData(gameData);
		game.output = new CommonGameOutputOutputAdapter(output);

		setupPlayersFromExistingGamePlayersAndConfig();
		setupGameStartEndEvents();
	}
	
	/// <summary>
	/// Local humans get the PlayerBound adapters, so engine requests end up in this object's
	/// chooseCards, choosePhase and chooseUseBibliothekNow.
	/// </summary>
	void setupPlayerTypeLocalHuman(Player p) {
		p.selectCards = new PlayerBoundSelectCards(p, this);
		p.selectPhase = new PlayerBoundSelectPhase(p, this);
		p.useBibliothekNow = new PlayerBoundUseBibliothekNow(p, this);
		p.type = Player.Type.LocalHuman;
	}
	
	/// <summary>
	/// Creates a new AI for the strength and lets it control the player with the current game and
	/// fsm. A DelayedSelector child named after the strength then wraps the player. Strength and
	/// image are written back to the player, so a resume via
	/// setupPlayersFromExistingGamePlayersOnly can rebuild the same AI.
	/// </summary>
	public void setupPlayerTypeAi(Player p, AIPlayerFactory.Strength aiStrength, int aiImage) {
		// already exists as this is a reconnect
		AIPlayerBase localAi = AIPlayerFactory.createAI(aiStrength);
		localAi.controlPlayer(p, game, fsm);
		p.aiImage = aiImage;
				
		DelayedSelector selector = gameObject.createChildWith<DelayedSelector>("aiSelector" + aiStrength);
		selector.wrapPlayer(p);
		p.type = Player.Type.LocalAI;
		p.aiStrength = aiStrength; // save aistrength into player data
	}
	
	/// <summary>
	/// Remote players get their selectors from MultiplayerGameRouter; isHuman only decides which
	/// remote type is recorded.
	/// </summary>
	void setupPlayerTypeRemote(Player p, bool isHuman) {
		p.selectCards = MultiplayerGameRouter.instance().createRemoteSelectCards(p);
		p.selectPhase = MultiplayerGameRouter.instance().createRemoteSelectPhase(p);
		p.useBibliothekNow =  MultiplayerGameRouter.instance().createRemoteSelectBibliothekNow(p);
		p.type = isHuman ? Player.Type.RemoteHuman : Player.Type.RemoteAI;
	}
	
	
	
	/// <summary>
	/// Replays a stored request as if the FSM had just asked, on resume and on resync. Card ids are
	/// mapped back to Card objects of the current game. The new callbacks pass the result to the
	/// fsm trigger methods. A type not in the switch only stores the request.
	/// </summary>
	protected void rerequestInput(CurrentRequestedInput requestedInput) {
		this.currentRequestedInput = requestedInput;
		
		Player p = game.findPlayerById(currentRequestedInput.playerId);		
		
		switch(this.currentRequestedInput.type) {
		case CurrentRequestedInput.Type.CHOOSE_CARDS:
			this.chooseCards(p, 
				this.currentRequestedInput.chooseCard_type, 
				this.currentRequestedInput.chooseCard_minAmountToChoose, 
				this.currentRequestedInput.chooseCard_maxAmountToChoose, 
				this.currentRequestedInput.chooseCard_fromCards.Select((int id) => game.findCardById(id)).ToList(),
				this.currentRequestedInput.chooseCard_possibleSpecialActions,
				delegate(IList<Card> chosenCards, SpecialAction specialAction) {
					fsm.triggerChooseCardResult(chosenCards,specialAction);
				});
			break;
		case CurrentRequestedInput.Type.CHOOSE_PHASE:
			this.choosePhase(p,
				this.currentRequestedInput.choosePhase_possiblePhases,
				delegate(Effect.Phase chosenPhase) {
					fsm.triggerChoosePhaseResult(chosenPhase);
				});
			break;
		case CurrentRequestedInput.Type.CHOOSE_USE_BIBLIOTHEK_NOW:
			this.chooseUseBibliothekNow(p,
				delegate(bool useNow) {
          			fsm.triggerChooseUseBibliothekNow(useNow);
        		});
			break;
		}
	}
	

	/// <summary>
	/// Broadcasts newGame with the game, then registers the gameEnd listener. On game end the
	/// listener stores statistics under lastFinishedGameStatistics, reports to the leaderboard and
	/// shows the end popup, whose continue action broadcasts uiGotoEndScreen.
	/// </summary>
	void setupGameStartEndEvents() {
		Log.instance().write("GAMELOOP", "setupGameStartEndEvents");
		
		// newGame is often used for ontimeevents
		Messenger.Broadcast("newGame", game);
		
		Messenger.AddListener<Game>("gameEnd", (Game g) => {
			Registry.getInstance().setValue("lastFinishedGameStatistics", GameStatistics.generateFromGame(g));
			handleLeaderboardsAtGameEnd();
			
			infoBarNew.fadeEndGame(Tr._("popup_game_end"), Tr._("popup_game_end_continue"), () => {
				Messenger.Broadcast("uiGotoEndScreen");
			});					
		});		
	}
	
	/// <summary>
	/// Resume path: the game comes from the saved FSM, and players are rebound from their saved
	/// types. After 0.1 s the FSM resumes without redoing the initial setup and the saved request
	/// is replayed. After another 0.1 s the UI output restores its own state.
	/// </summary>
	public void loadGameState(GameResumeConfig resumeConfig) {
		Log.instance().write("GAMELOOP", "GameLoop: load game state");
		game = resumeConfig.fsm.game;
		game.output = new CommonGameOutputOutputAdapter(output);
		setupPlayersFromExistingGamePlayersOnly();
		setupGameStartEndEvents();

		Log.instance().write("GAMELOOP", "GameLoop: start game");
		fsm = resumeConfig.fsm;
		StartCoroutine(CoroutineHelper.Concat(this,
			CoroutineHelper.Wait(0.1f),
			CoroutineHelper.Call(() => {
				// fake fsm start to not redo initial setup
				fsm.resumeGame();
				
				// rerequest the stuff
				rerequestInput(resumeConfig.currentRequestedInput);
			}),
			CoroutineHelper.Wait(0.1f),
			CoroutineHelper.Call(() => {
				output.resumeState(resumeConfig);
			})
		));
	}
	
	
	/// <summary>
	/// A human gets an AI image of id modulo NUMBER_OF_AI_IMAGES_PER_STRENGTH and a matching AI
	/// name; the strength stored on the player is kept. Example: with 4 images per strength, player
	/// 6 gets image 2.
	/// </summary>
	public void replacePlayerWithAi(Player player) {
		// give the ai a random image for a human player
		if(player.isHuman()) {
			player.aiImage = player.id % ApplicationDefines.NUMBER_OF_AI_IMAGES_PER_STRENGTH;
			player.name = PlayerSlotDisplay.getAiName(player.aiStrength, player.aiImage);
		}
		setupPlayerTypeAi(player, player.aiStrength, player.aiImage);
	}
	


	/// <summary>
	/// Spawns the tutorial manager and passes it the config, then builds and starts the tutorial
	/// game in the same frame.
	/// </summary>
	private System.Collections.IEnumerator coStartupTutorial() {
		Instantiate(tutorialManagerPrefab);
		TutorialMananger.setupStartupConfig(config);
		setupTutorialGame();
		startGame();
		
		yield return null;
	}
	
	/// <summary>
	/// Like setupLocalGame, but the output also feeds TutorialGameOutput and the tutorial manager
	/// rearranges the deck after the shuffle. Each local AI is also registered with the tutorial
	/// manager.
	/// </summary>
	private void setupTutorialGame() {
		CardFactory cardFactory = new CardFactory();
		// The third argument is a fixed 0 here, where setupLocalGame passes a random value.
		game = new Game(Game.Type.TUTORIAL, cardFactory, 0);
		game.output = new ConcatGameOutput(new TutorialGameOutput(), new CommonGameOutputOutputAdapter(output));
		game.setupStandardDeck(cardFactory);
		game.setupStandardPriceTable();
		game.shuffle();

		TutorialMananger.instance.arrangeDeck(game.deck);

		// All four seats are checked and NONE seats are skipped; each player is added with seat
		// index plus one, so skipped seats leave gaps in those numbers.
		for(int i = 0; i < 4; i++) {
			ApplicationDefines.PlayerType setting = config.playerTypes[i];
			Log.instance().write("GAMELOOP", "GameLoop: PLAYER SETUP -> " + setting + " " + (i + 1));
			if(setting == ApplicationDefines.PlayerType.NONE) {
				continue;
			} 
	
			Player player = game.setupAndAddStandartPlayer(i + 1, config.playerNames[i]);
			player.color = config.playerColors[i];
			
			if(setting == ApplicationDefines.PlayerType.HUMAN_LOCAL) {
				setupPlayerTypeLocalHuman(player);
			}
			else if(setting == ApplicationDefines.PlayerType.HUMAN_REMOTE || setting == ApplicationDefines.PlayerType.CPU_REMOTE) {
                setupPlayerTypeRemote(player, setting == ApplicationDefines.PlayerType.HUMAN_REMOTE);
			}
			else 
			{ /* CPU_LOCAL*/
				setupPlayerTypeAi(player, config.aiStrengths[i], config.aiImages[i]);
				TutorialMananger.instance.setupAiPlayer(player, i);
			}
		}
		
		this.setupGameStartEndEvents();
	}
	
	/// <summary>
	/// Creates a local game with a random value from 0 to int.MaxValue as the third argument, the
	/// standard deck and price table, shuffled. Then it adds one player per seat that is not NONE
	/// and binds it by its configured type.
	/// </summary>
	private void setupLocalGame() {
		CardFactory cardFactory = new CardFactory();
		game = new Game(Game.Type.LOCAL, cardFactory, RandomHelper.next(0, int.MaxValue));
		game.output = new CommonGameOutputOutputAdapter(output);
		game.setupStandardDeck(cardFactory);
		game.setupStandardPriceTable();
		game.shuffle();

		for(int i = 0; i < 4; i++) {
			ApplicationDefines.PlayerType setting = config.playerTypes[i];
			Log.instance().write("GAMELOOP", "GameLoop: PLAYER SETUP -> " + setting + " " + (i + 1));
			if(setting == ApplicationDefines.PlayerType.NONE) {
				continue;
			} 
	
			Player player = game.setupAndAddStandartPlayer(i + 1, config.playerNames[i]);
			player.color = config.playerColors[i];
			
			if(setting == ApplicationDefines.PlayerType.HUMAN_LOCAL) {
				setupPlayerTypeLocalHuman(player);
			}
			else if(setting == ApplicationDefines.PlayerType.HUMAN_REMOTE || setting == ApplicationDefines.PlayerType.CPU_REMOTE) {
                setupPlayerTypeRemote(player, setting == ApplicationDefines.PlayerType.HUMAN_REMOTE);
			}
			else 
			{ /* CPU_LOCAL*/
				setupPlayerTypeAi(player, config.aiStrengths[i], config.aiImages[i]);
			}
		}
		
		this.setupGameStartEndEvents();
	}
	
	/// <summary>
	/// After 0.1 s, rotates the player list so the configured starting seat comes first, then
	/// starts the fsm with that order.
	/// </summary>
	public void startGame() {
		Log.instance().write("GAMELOOP", "GameLoop: start game");
		this.StartCoroutine(CoroutineHelper.Concat(this, 

		// simulate loading for a second
        CoroutineHelper.Wait(0.1f),
		

			CoroutineHelper.Call(() => {

					// NONE seats have no Player, so only filled seats before startingPlayer are
					// counted. Example: HUMAN_LOCAL, NONE, CPU_LOCAL, CPU_LOCAL with
					// startingPlayer 2 gives 1.
					int startPlayerIdx = config.playerTypes.Take(config.startingPlayer).Count(t => t != ApplicationDefines.PlayerType.NONE); // the slot index, counted among the seats taken
	
					Log.instance().write("GAMELOOP", "GameLoop: set starting player");
					List<Player> players = new List<Player>();
					players.AddRange(this.game.players);
					// Each pass moves the first player to the end: [A,B,C] with startPlayerIdx 1
					// becomes [B,C,A]. Only the copy is rotated, not game.players.
					while(startPlayerIdx > 0) {
						Player p = players[0];
						players.RemoveAt(0);
						players.Add(p);
						startPlayerIdx--;
					}
	
					Log.instance().write("GAMELOOP", "GameLoop: start fsm");
					// start it and wait until the program ends
					Loading.hideLoading();
					this.fsm.startGame(this.game, players);	
			})
		));
	}

	/// <summary>
	/// Registers the UI listeners, then reads the config and allows pausing only outside network
	/// games. A resumeConfig in the Registry is taken out and resumed; otherwise a new fsm is built
	/// and the tutorial, local or network startup coroutine runs.
	/// </summary>
	void Start() {
		Messenger.AddListener<Effect.Phase>("uiClickPhase", (Effect.Phase phase) => {
			// Phase clicks count only while a phase callback is pending; the requesting player's
			// hand is hidden before the choice is passed on.
			if(this.choosePhaseResultCallback != null) {

				Player currentRequestedForPlayer = this.game.findPlayerById(this.currentRequestedInput.playerId);	
				Messenger.Broadcast("uiHidePlayersHand", currentRequestedForPlayer);
				doChoosePhase(phase);
			}
		});
		
		Messenger.AddListener("uiCraneButtonClick", () => {
			 tryToDoSpecialAction(SpecialAction.CRANE);
		});
		
		Messenger.AddListener("uiBackButtonClick", () => {
			tryToDoSpecialAction(SpecialAction.BACK);
		});
		
		// Ok submits only while a card callback is pending and both SelectionManager and
		// okButtonClickValid accept the selection. A selection that doesTurnSeemStupid flags needs
		// confirmation first, and cancel leaves the request open. The selection is sent after the
		// info bar fades out.
		Messenger.AddListener("uiOkButtonClick", () => {
			if(this.chooseCardsResultCallback != null) {
				bool valid = SelectionManager.instance.isCurrentSelectionValid();

				if(valid && okButtonClickValid != null) {
					valid = okButtonClickValid();
				}

				if(valid) {
					if(doesTurnSeemStupid()) {
						PopupManager.showWithTwoButtons(
							Tr._("stupid_turn_popup_title"), 
							Tr._("stupid_turn_popup_message"), 
							Tr._("stupid_turn_popup_cancel"), null, 
							Tr._("stupid_turn_popup_ok"), () => {
								this.infoBarNew.fadeOut(() => {
									this.sendCurrentSelectionWithSpecialAction(SpecialAction.NOTHING);
								});
							});						
					} else {
						this.infoBarNew.fadeOut(() => {
							this.sendCurrentSelectionWithSpecialAction(SpecialAction.NOTHING);
						});
					}
					
				}
			}
		});
		

				
		// On resync, only requests for local players are replayed here; remote players get theirs
		// through the last action.
		Messenger.AddListener<Game, CurrentRequestedInput>("resyncGame", (Game game, CurrentRequestedInput input) => {
			// maybe we got a input request to rerequest
			if(input != null) {
				Player player = game.findPlayerById(input.playerId);

				// remote players will get their input rerequested by the last action
				// if the difference between the ai and the local player on the calling machine
				// is to smal... this can happen
				if(player.isLocal()) {
					Log.instance().write("GAMELOOP", "rerequest local player input");
					this.rerequestInput(input);
				}
			}
		});
		
		
		config = getGameStartupConfig();
		GameManager.isPauseAllowed = !config.network;
		GameManager.resetPause();
		if(Registry.getInstance().hasValue("resumeConfig")) {
			GameResumeConfig resumeConfig = Registry.getInstance().getValue("resumeConfig") as GameResumeConfig;
			GameManager.timeFactor = 1f;
			Messenger.Broadcast("uiNotifyPlayerCount", resumeConfig.fsm.game.players.Count);
			// Removed before loading, so a later Start takes the new-game path unless a new
			// resumeConfig is stored.
			Registry.getInstance().removeValue("resumeConfig");
			this.loadGameState(resumeConfig);
		} else {
			bool isTutorial = Registry.getInstance().getValueWithDefault<bool>("isTutorial", false);
			
			// Tutorial games run at time factor 1.5, all others at 1.
			if(isTutorial)
				GameManager.timeFactor = 1.5f;
			else
				GameManager.timeFactor = 1f;
			
			this.fsm = new FSMGameLoop();
			
			Messenger.Broadcast("uiNotifyPlayerCount", config.playerCount());
			if(!config.network) {
				if(isTutorial) {
					StartCoroutine(coStartupTutorial());
				} else {
					StartCoroutine(coStartupLocalGame());
				}
			} else {
				StartCoroutine(coStartupNetworkGame());
			}
		}
	}
	
	/// <summary>
	/// True for Build, Produce or Sell when fewer cards are selected than the smaller of the
	/// maximum and the number offered. Example: max 3, 2 offered and 1 selected gives 1 &lt; 2, so
	/// the confirmation popup shows.
	/// </summary>
	bool doesTurnSeemStupid() {
		if(this.currentRequestedInput.type == CurrentRequestedInput.Type.CHOOSE_CARDS) {
			if(this.currentRequestedInput.chooseCard_type == Player.ChoseCardType.Build ||
				this.currentRequestedInput.chooseCard_type == Player.ChoseCardType.Produce ||
				this.currentRequestedInput.chooseCard_type == Player.ChoseCardType.Sell)
			{
				if(SelectionManager.instance.getCurrentSelection().Count < Math.Min(this.currentRequestedInput.chooseCard_maxAmountToChoose,
					this.currentRequestedInput.chooseCard_fromCards.Count))
				{
					return true;	
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Reads the game data stored under lastReceivedGameData, sets up the game and hands it to the
	/// router. After one second it tells the router that loading has finished.
	/// </summary>
	System.Collections.IEnumerator coStartupNetworkGame() {
		Log.instance().write("GAMELOOP", "XXX coStartupNetworkGame");
		RawGameData gameData = Registry.getInstance().getValue("lastReceivedGameData") as RawGameData;

		setupGameFromRawData(gameData);
		
		MultiplayerGameRouter.instance().setup(game);
		
		yield return new WaitForSeconds(1f);
		
		MultiplayerGameRouter.instance().notifyFinishedLoading();
		
		yield return null;
	}

	System.Collections.IEnumerator coStartupLocalGame() {
		setupLocalGame();
		startGame();
		
		yield return null;
	}
	
	/// <summary>
	/// Ignored unless the action is in possibleSpecialActions and a card request is pending, so
	/// stray crane or back clicks do nothing. Otherwise the current selection is sent with the
	/// action after the fade-out.
	/// </summary>
	protected void tryToDoSpecialAction(SpecialAction action) {
		// only do it when the action is really needed
		if(possibleSpecialActions.Contains(action) && chooseCardsResultCallback != null) {
			Log.instance().write("GAMELOOP", "GameLoop: send special action: " + action);
			this.infoBarNew.fadeOut(() => {	
				this.sendCurrentSelectionWithSpecialAction(action);
			});
		}
	}
	
	/// <summary>
	/// Without a stored config, a two-player setup is returned: a local human in seat 0, a local
	/// CPU in seat 1 and the other seats NONE.
	/// </summary>
	protected GameStartupConfig getGameStartupConfig() {
		if(Registry.getInstance().hasValueOfType<GameStartupConfig>("gameStartupConfig")) {
			return Registry.getInstance().getValue("gameStartupConfig") as GameStartupConfig;
		} else {
			// just for debug reasons
			GameStartupConfig conf = new GameStartupConfig();
			conf.playerTypes[0] = ApplicationDefines.PlayerType.HUMAN_LOCAL;
			conf.playerTypes[1] = ApplicationDefines.PlayerType.CPU_LOCAL;
			conf.playerTypes[2] = ApplicationDefines.PlayerType.NONE;
			conf.playerTypes[3] = ApplicationDefines.PlayerType.NONE;
			conf.playerNames[0] = "sldkflskdf";
			conf.playerNames[1] = "cpu1";
			conf.playerNames[2] = "der gast";
			conf.playerNames[3] = String.Empty;
			
			conf.playerColors[0] = Player.Color.Blue;
			conf.playerColors[1] = Player.Color.Red;
			conf.playerColors[2] = Player.Color.Yellow;
			conf.playerColors[3] = Player.Color.Green;
			
			return conf;
		}
	}
	
	/// <summary>
	/// Takes the selection, clears the selection focus and the special actions, and broadcasts the
	/// empty list. The field is cleared before the saved copy is invoked, so a callback that opens
	/// a new request can set the field again without it being wiped.
	/// </summary>
	protected void sendCurrentSelectionWithSpecialAction(SpecialAction action) {
		List<Card> cards = new List<Card>();
		cards = SelectionManager.instance.getCurrentSelection();
		SelectionManager.instance.clearSelectionFocus();
		
		possibleSpecialActions.Clear();
		Messenger.Broadcast("uiPossibleSpecialActions", possibleSpecialActions);
		
		ChoseCardResult currentCallback = this.chooseCardsResultCallback;
		this.chooseCardsResultCallback = null;
		currentCallback(cards, action);
	}
	
	// INPUT STUFF ***********************************************************
	
	
	private void doChoosePhase(Effect.Phase phase) {
		// Clears the field first, and the saved callback runs only after the fade-out, so further
		// clicks during the fade find no pending callback.
		ChoosePhaseResult currentCallback = this.choosePhaseResultCallback;
		this.choosePhaseResultCallback = null;
		
		this.currentRequestedInput = null;
		this.infoBarNew.fadeOut(() => {
			currentCallback(phase);
		});
	}

	/// <summary>
	/// Runs once the active-player display finishes. Types that open the hand show it during the
	/// choice. The wrapped callback clears the current request; for those types it also hides the
	/// hand and waits one second before passing the result on.
	/// </summary>
	private void startChooseCard(Player player, Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose, IList<Card> fromCards, SpecialAction[] possibleSpecialActions, ChoseCardResult resultCallback)
	{
		if(isChooseTypeRequestingAnOpenHand(type)) {
			Messenger.Broadcast("uiShowPlayersHand", player);
		}

		SelectionManager.instance.setSelectionFocus(player, type, minAmountToChoose, maxAmountToChoose, fromCards);
		this.chooseCardsResultCallback = 
			delegate (IList<Card> chosenCards, SpecialAction specialAction) {
				this.currentRequestedInput = null;

				if(isChooseTypeRequestingAnOpenHand(type)) {
					StartCoroutine(CoroutineHelper.Concat(this,
						CoroutineHelper.Call(() => {
							Messenger.Broadcast("uiHidePlayersHand", player);
						}),
						CoroutineHelper.Wait(1f),
						CoroutineHelper.Call(() => {
							resultCallback(chosenCards, specialAction);
						})
					));
				} else {
					resultCallback(chosenCards, specialAction);
				}
			};
			

		// Build uses its own info bar, which shows the crane button only when CRANE is allowed;
		// other types use the generic bar with an ok button.
		this.possibleSpecialActions.Clear();
		this.possibleSpecialActions.AddRange(possibleSpecialActions);
		Log.instance().write("GAMELOOP", "GameLoop: special actions: " + possibleSpecialActions.contentToString());
		string text = getChooseCardStandardText(type, minAmountToChoose, maxAmountToChoose);
		if(type == Player.ChoseCardType.Build) {
			infoBarNew.fadeInBaumeister(possibleSpecialActions.Contains(SpecialAction.CRANE), text);
		} else {
			infoBarNew.fadeChooseCard(type, text, Tr._("button_standart_ok"), "uiOkButtonClick", "uiSetEnableOkButton");
		}
	}
	
	/// <summary>
	/// Builds the key infobar_&lt;type&gt;_text, or infobar_&lt;type&gt;_max0_text when max is 0,
	/// with min and max as format arguments. Example: Discard with max 2 gives
	/// infobar_Discard_text.
	/// </summary>
	protected string getChooseCardStandardText(Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose) {
		return Tr._("infobar_" + type + (maxAmountToChoose == 0 ? "_max0" : "") + "_text", minAmountToChoose, maxAmountToChoose);
	}
	
	/// <summary>
	/// These four types open the player's hand for the choice; every other type uses the plain
	/// selection.
	/// </summary>
	bool isChooseTypeRequestingAnOpenHand(Player.ChoseCardType type) {
		switch(type)
		{
		case Player.ChoseCardType.Discard:
		case Player.ChoseCardType.Build:
		case Player.ChoseCardType.PayWith:
		case Player.ChoseCardType.Deposit:
			return true;
		default:
			return false;
		}
	}	
	
	
	/// <summary>
	/// Local human card request: notifies the GUI, records the request and stores it for resume or
	/// resync. Then it shows the active player, and only after that opens the selection through
	/// startChooseCard.
	/// </summary>
	public void chooseCards(Player player, Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose, IList<Card> fromCards, SpecialAction[] possibleSpecialActions, ChoseCardResult resultCallback)
	{
		Messenger.Broadcast("guiPlayerRequestChooseCards", player, type, fromCards);
		
		this.currentRequestedInput = new CurrentRequestedInput(player, type, minAmountToChoose, maxAmountToChoose, fromCards, possibleSpecialActions);
		tryToStoreCurrentState(currentRequestedInput);
			
		this.game.output.activePlayer(player,
			() => {
				this.startChooseCard(player, type, minAmountToChoose, maxAmountToChoose, fromCards, possibleSpecialActions, resultCallback);
			}, true);
	}
	
	/// <summary>
	/// Shown at once without the active-player step; either button clears the request and reports
	/// true for now or false for later.
	/// </summary>
	public void chooseUseBibliothekNow(Player player, ChooseUseBibliothekNowResult resultCallback)
	{
		this.currentRequestedInput = new CurrentRequestedInput(player);
		tryToStoreCurrentState(currentRequestedInput);
		infoBarNew.fadeBibliothek(Tr._("infobar_bibliothek_text"), Tr._("infobar_bibliothek_now"), Tr._("infobar_bibliothek_later"), () => {
			this.currentRequestedInput = null;
			resultCallback.Invoke(true);
		}, () => {
			this.currentRequestedInput = null;
			resultCallback.Invoke(false);
		});
	}
	
	/// <summary>
	/// The callback is stored only after the active-player display, so uiClickPhase ignores earlier
	/// clicks.
	/// </summary>
	public void choosePhase(Player player, List<Effect.Phase> possiblePhases, ChoosePhaseResult resultCallback) {
		Messenger.Broadcast("guiPlayerRequestChoosePhase", player, possiblePhases);
		
		this.currentRequestedInput = new CurrentRequestedInput(player, possiblePhases);
		tryToStoreCurrentState(currentRequestedInput);
			
		this.game.output.activePlayer(player,
			() => {		
				this.choosePhaseResultCallback = resultCallback;
				// fade in this card selection
				infoBarNew.fadeInChoosePhase(possiblePhases);
			}, true);
	}

	/// <summary>
	/// Sends the list every frame, so listeners get the current actions without a separate change
	/// event.
	/// </summary>
	void Update()
	{
		Messenger.Broadcast("uiPossibleSpecialActions", possibleSpecialActions);
	}	
	
	/// <summary>
	/// Local games save the fsm together with the request through GameSerialization; network games
	/// hand the request to the router as a resync snapshot.
	/// </summary>
	void tryToStoreCurrentState(CurrentRequestedInput currentRequestedInput) {
		if(!config.network) {
			GameSerialization.storeCurrentState(fsm, currentRequestedInput);
		} else {
			MultiplayerGameRouter.instance().storeResyncSnapshot(currentRequestedInput);
		}
	}
	
	public Game getGame() {
		return game;
	}
	
	public FSMGameLoop getFsmGameLoop() {
		return fsm;
	}
	
	/// <summary>
	/// Before any fsm exists, Effect.Phase.Nie is returned.
	/// </summary>
	public Effect.Phase getCurrentPhase() {
		if(fsm != null) {
			return fsm.getCurrentPhase();
		} else {
			return Effect.Phase.Nie;
		}
	}
	void _OnGUI() {
		
	}

	public bool isCurrentInputChooseCard() {
		return currentRequestedInput != null && currentRequestedInput.type == CurrentRequestedInput.Type.CHOOSE_CARDS;
	}
	
	public bool isCurrentInputRequestingAnOpenHand() {
		return isCurrentInputChooseCard() && isChooseTypeRequestingAnOpenHand(currentRequestedInput.chooseCard_type);
	}

	/// <summary>
	/// Reopens the view for a pending card request: types that open the hand show the active
	/// player's hand, other types open the selection. Phase and library requests do nothing here.
	/// </summary>
	public void showCardSelectionIfNecessary()
	{
		if(isCurrentInputChooseCard()) {
			if(isCurrentInputRequestingAnOpenHand()) { 
				Messenger.Broadcast("uiShowActivePlayersHand");
			} else {
				Messenger.Broadcast("uiSelectionOpen");
			}
		}
	}
}
