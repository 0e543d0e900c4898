/*
 * Runs one game as a finite state machine whose states cover round start, choosing a phase,
 * executing it, ending the round and ending the game. The constructor registers guarded
 * transitions and state-enter actions. Most enter actions call a game.output method with a
 * callback, and the callback fires the next trigger, so the loop advances only when the output
 * side calls back. Player decisions return through callbacks into the trigger methods. Each
 * executed phase runs in a sub-machine from FSMFactory whose evPhaseFinished event feeds back in.
 * The whole loop, including the running sub-phase and any pending request, can be written to and
 * rebuilt from a Hashtable.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using sanjuan;

namespace sanjuan
{
	public class FSMGameLoop
	{
		public enum State
		{
			CHOSE_PHASE,
			EXECUTE_PHASE,
			GAME_END,
			GAME_START,
			PHASE_AUFSEHER,
			PHASE_BAUMEISTER,
			PHASE_GOLDSUCHER,
			PHASE_HAENDLER,
			PHASE_RATSHERR,
			PHASE_END,
			ROUND_END,
			ROUND_START,
			PHASE_GOUVERNER,
			CHOOSE_USE_BIBLIOTHEK_NOW,
	        
		}
		
		public enum Trigger
		{
			DO_START_GAME, 
			DO_INITIATE_CHOSE_PHASE, 
			DO_CHOSE_PHASE, 
			DO_EXECUTE_PHASE,
			DO_FINISH_PHASE,
			DO_START_ROUND,
			DO_END_ROUND,
			DO_CONTINUE_ROUND,
			DO_CHOOSE_BIBLIOTHEK_NOW,
		}
		
		/// <summary>
		/// Holds the states, guarded transitions and enter actions that the constructor registers;
		/// the constructor replaces it with a fresh instance after the cast delegates are set.
		/// </summary>
		FiniteStateMachine<State,Trigger> stateMachine = new FiniteStateMachine<State, Trigger> ();
		public Game game;
		/// <summary>
		/// Non-null while a phase choice awaits the chooser's answer; read by
		/// getCurrentChoosePhaseRequest and serialized.
		/// </summary>
		protected ChoosePhaseRequest currentChoosePhaseRequest;
		/// <summary>
		/// Non-null while the Bibliothek question awaits an answer; it carries no data, so
		/// serialization stores only whether it exists.
		/// </summary>
		protected ChooseBibliothekNowRequest currentChooseBibliothekNowRequest;
		/// <summary>
		/// Starts as Nie, meaning no phase chosen yet; set in choosePhase and read by the
		/// EXECUTE_PHASE guards.
		/// </summary>
		protected Effect.Phase chosenPhase = Effect.Phase.Nie;
		protected Player playerChosingPhase;
		/// <summary>
		/// Phases still open this round: refilled with five at round start, and each chosen phase
		/// is removed.
		/// </summary>
		protected List<Effect.Phase> availablePhases = new List<Effect.Phase>();
		/// <summary>
		/// Seat order for the current round; moved left by one at every round end.
		/// </summary>
		protected List<Player> playerOrder = new List<Player> ();
		/// <summary>
		/// Counts picks taken this round and is used modulo playerOrder.Count to find the chooser;
		/// reset to 0 at round start and in the governor step.
		/// </summary>
		protected int currentActivePlayerIndex = 0;
		/// <summary>
		/// Whether the chooser's Bibliothek applies to the phase about to start; passed to
		/// FSMFactory.create.
		/// </summary>
		protected bool isBibliothekActive = false;
		/// <summary>
		/// Zero-based position of the next phase within the round; passed to the factory and gates
		/// the Bibliothek question.
		/// </summary>
		protected int numberOfNextPhase = 0;
		/// <summary>
		/// The sub-machine for the running phase. It is not cleared when that phase finishes, so it
		/// refers to the most recently started one.
		/// </summary>
		protected FSMPhase fsmCurrentPhase;
		protected FSMFactory.Type fsmCurrentPhaseType;
		
		public FSMGameLoop ()
		{
			// The generic machine converts states and triggers to and from int through these
			// static delegates. Being static, they are shared by every
			// FiniteStateMachine<State,Trigger>.
			FiniteStateMachine<State,Trigger>.castStateEnum2Int = x => (int)x;
			FiniteStateMachine<State,Trigger>.castStateInt2Enum = x => (State)x;
			FiniteStateMachine<State,Trigger>.castTriggerEnum2Int = x => (int)x;
			FiniteStateMachine<State,Trigger>.castTriggerInt2Enum = x => (Trigger)x;
						
			this.stateMachine = new FiniteStateMachine<State, Trigger>();
			
			// Each transition is registered with source state, trigger, guard, action and target.
			// Here the action resets the game counters on the way to ROUND_START.
			stateMachine.addTransition(State.GAME_START, Trigger.DO_START_GAME, FiniteStateMachine<State, Trigger>.ALWAYS
				, () => actionStartGame()
				, State.ROUND_START);
			stateMachine.addTransition(State.ROUND_START, Trigger.DO_INITIATE_CHOSE_PHASE, FiniteStateMachine<State, Trigger>.ALWAYS, () => {}, State.CHOSE_PHASE);
			// The enter action starts the round; its final output callback fires
			// DO_INITIATE_CHOSE_PHASE.
			stateMachine.addStateEnterAction(State.ROUND_START, () => actionStartRound());
			
			// Bibliothek availability is computed before the request, so isBibliothekActive refers
			// to the player making this pick.
			stateMachine.addStateEnterAction(State.CHOSE_PHASE, () => {
				actionCalculateBibliothekAvailability();
				actionInitiateChoosePhase();
			});
			// Two DO_CHOSE_PHASE transitions with opposite guards, so exactly one applies. The
			// detour asks about the Bibliothek only when canDecideToUseBibliothek holds.
			stateMachine.addTransition(State.CHOSE_PHASE, Trigger.DO_CHOSE_PHASE
				, ()=>canDecideToUseBibliothek()
				, () => {}, State.CHOOSE_USE_BIBLIOTHEK_NOW);
			stateMachine.addTransition(State.CHOSE_PHASE, Trigger.DO_CHOSE_PHASE
				, ()=>!canDecideToUseBibliothek()
				, () => {}, State.EXECUTE_PHASE);
			
			stateMachine.addStateEnterAction(State.CHOOSE_USE_BIBLIOTHEK_NOW, () => {
				requestFromFirstPlayerChooseUseBibliothekNow();
			});
			stateMachine.addTransition(State.CHOOSE_USE_BIBLIOTHEK_NOW, Trigger.DO_CHOOSE_BIBLIOTHEK_NOW
				,  FiniteStateMachine<State,Trigger>.ALWAYS
				, () => {},	State.EXECUTE_PHASE);
			
			stateMachine.addStateEnterAction(State.EXECUTE_PHASE, () => actionExecutePhase());
			
			// One transition per playable phase, keyed on chosenPhase. If chosenPhase matches none
			// of them, for example Nie, no guard holds.
			stateMachine.addTransition(State.EXECUTE_PHASE, Trigger.DO_EXECUTE_PHASE
				, () => isChosenPhase(Effect.Phase.Baumeister)
				, () => {}
				, State.PHASE_BAUMEISTER);
			stateMachine.addTransition(State.EXECUTE_PHASE, Trigger.DO_EXECUTE_PHASE
				, () => isChosenPhase(Effect.Phase.Aufseher)
				, () => {}
				, State.PHASE_AUFSEHER);
			stateMachine.addTransition(State.EXECUTE_PHASE, Trigger.DO_EXECUTE_PHASE
				, () => isChosenPhase(Effect.Phase.Goldsucher)
				, () => {}
				, State.PHASE_GOLDSUCHER);
			stateMachine.addTransition(State.EXECUTE_PHASE, Trigger.DO_EXECUTE_PHASE
				, () => isChosenPhase(Effect.Phase.Haendler)
				, () => {}
				, State.PHASE_HAENDLER);
			stateMachine.addTransition(State.EXECUTE_PHASE, Trigger.DO_EXECUTE_PHASE
				, () => isChosenPhase(Effect.Phase.Ratsherr)
				, () => {}
				, State.PHASE_RATSHERR);
			
			// ------ goldsucher -------
			stateMachine.addStateEnterAction(State.PHASE_GOLDSUCHER, () => actionStartPhase(FSMFactory.Type.GOLDSUCHER));
			stateMachine.addTransition(State.PHASE_GOLDSUCHER, Trigger.DO_FINISH_PHASE
				, FiniteStateMachine<State,Trigger>.ALWAYS
				, () => {}
				, State.PHASE_END);
				
			// ------ baumeister -------
			stateMachine.addStateEnterAction(State.PHASE_BAUMEISTER, () => actionStartPhase(FSMFactory.Type.BAUMEISTER));
			// Only the Baumeister phase can end the game: afterwards, isGameEnd decides between
			// GAME_END and PHASE_END.
			stateMachine.addTransition(State.PHASE_BAUMEISTER, Trigger.DO_FINISH_PHASE
				, () => !isGameEnd()
				, () => {}
				, State.PHASE_END);
			stateMachine.addTransition(State.PHASE_BAUMEISTER, Trigger.DO_FINISH_PHASE
				, () => isGameEnd()
				, () => {}
				, State.GAME_END);
				
			// ------ aufseher -------
			stateMachine.addStateEnterAction(State.PHASE_AUFSEHER, () => actionStartPhase(FSMFactory.Type.AUFSEHER));
			stateMachine.addTransition(State.PHASE_AUFSEHER, Trigger.DO_FINISH_PHASE
				, FiniteStateMachine<State,Trigger>.ALWAYS
				, () => {}
				, State.PHASE_END);
		
			// ------ ratsherr -------
			stateMachine.addStateEnterAction(State.PHASE_RATSHERR, () => actionStartPhase(FSMFactory.Type.RATSHERR));
			stateMachine.addTransition(State.PHASE_RATSHERR, Trigger.DO_FINISH_PHASE
				, FiniteStateMachine<State,Trigger>.ALWAYS
				, () => {}
				, State.PHASE_END);
			
			// ------ haendler -------
			stateMachine.addStateEnterAction(State.PHASE_HAENDLER, () => actionStartPhase(FSMFactory.Type.HAENDLER));
			stateMachine.addTransition(State.PHASE_HAENDLER, Trigger.DO_FINISH_PHASE
				, FiniteStateMachine<State,Trigger>.ALWAYS
				, () => {}
				, State.PHASE_END);

			// ------ phase end -------
			stateMachine.addStateEnterAction(State.PHASE_END, () => actionPhaseEnd());
			// Opposite guards again: either close the round or let the next player choose.
			stateMachine.addTransition(State.PHASE_END, Trigger.DO_CONTINUE_ROUND
				, () => isRoundFinished()
				, () => {}
				, State.ROUND_END);
			stateMachine.addTransition(State.PHASE_END, Trigger.DO_CONTINUE_ROUND
				, () => !isRoundFinished()
				, () => {}
				, State.CHOSE_PHASE);
			
			// ------ round end -------
			stateMachine.addStateEnterAction(State.ROUND_END, () => actionEndRound());
			// Between rounds the loop runs ROUND_END, then PHASE_GOUVERNER, then back to
			// ROUND_START.
			stateMachine.addTransition(State.ROUND_END, Trigger.DO_END_ROUND, FiniteStateMachine<State,Trigger>.ALWAYS
				, () => {}, State.PHASE_GOUVERNER);
			
			// ------ gouverner -------
			stateMachine.addStateEnterAction(State.PHASE_GOUVERNER, () => actionGourverner());
			stateMachine.addTransition(State.PHASE_GOUVERNER, Trigger.DO_START_ROUND, FiniteStateMachine<State,Trigger>.ALWAYS
				, () => {}, State.ROUND_START);
				
			// ------ game end -------
			stateMachine.addStateEnterAction(State.GAME_END, () => actionGameEnd());
		}
		
		/// <summary>
		/// Passes the choice to the next player and counts the phase. It then fires
		/// DO_CONTINUE_ROUND from inside the enter action, so the machine moves straight on to
		/// ROUND_END or CHOSE_PHASE.
		/// </summary>
		protected void actionPhaseEnd()
		{
			currentActivePlayerIndex ++;
			numberOfNextPhase++;
			game.actionSequenceNumber++;
			stateMachine.notifyTrigger(Trigger.DO_CONTINUE_ROUND);
			logCurrentState();
		}
		
		/// <summary>
		/// A 2-player round takes three picks: indices 0, 1, 2 map to players 0, 1, 0 through the
		/// modulo in getFirstPlayerForSubPhase. Other games take one pick per player.
		/// </summary>
		protected bool isRoundFinished()
		{
			if (game.is2PlayerGame()) {
				return (currentActivePlayerIndex >= 3);
			} else {
				return (currentActivePlayerIndex >= playerOrder.Count);
			}
		}
		
		/// <summary>
		/// True only if the chooser can activate the Bibliothek, the game has two players, and this
		/// is the round's first phase. In every other case the loop goes straight to EXECUTE_PHASE
		/// with the value computed on entering CHOSE_PHASE.
		/// </summary>
		protected bool canDecideToUseBibliothek ()
		{
			var firstPlayer = getFirstPlayerForSubPhase ();
			if (firstPlayer.canActivateBibliothek ()) {
				if (game.is2PlayerGame ()) {
					if (numberOfNextPhase == 0) {
						return true;
					}
				}
			}
			return false;
		}
		
		protected void logCurrentState ()
		{
		}
		
		/// <summary>
		/// Announces the chosen phase through output; the callback fires DO_EXECUTE_PHASE, which
		/// selects a PHASE_* state by chosenPhase.
		/// </summary>
		protected void actionExecutePhase ()
		{
			logCurrentState ();
			game.actionSequenceNumber++;
			SanityChecks.checkGame(game);
			game.output.startPhase (chosenPhase, () => {
				stateMachine.notifyTrigger (Trigger.DO_EXECUTE_PHASE);
			}, true);
		}
		
		/// <summary>
		/// Stores the chooser's ability as the default. In the 2-player first phase,
		/// triggerChooseUseBibliothekNow overwrites it with the player's answer.
		/// </summary>
		protected void actionCalculateBibliothekAvailability()
		{
			var firstPlayer = getFirstPlayerForSubPhase();
			
			isBibliothekActive = firstPlayer.canActivateBibliothek ();
		}
		
		/// <summary>
		/// The steps run in nested output callbacks. First it clears each player's chosen phases
		/// and Bibliothek use, then refills the five phases, then resets both counters and
		/// increments roundCounter, and finally fires the trigger.
		/// </summary>
		protected void actionStartRound ()
		{
			game.actionSequenceNumber++;
			game.output.newRound (() => {
				foreach (var p in game.players)
				{
					p.lastChosenPhases.Clear();
					p.alreadyUsedHisBibliothek = false;
				}
				availablePhases.Clear ();
				availablePhases.Add (Effect.Phase.Aufseher);
				availablePhases.Add (Effect.Phase.Baumeister);
				availablePhases.Add (Effect.Phase.Ratsherr);
				availablePhases.Add (Effect.Phase.Haendler);
				availablePhases.Add (Effect.Phase.Goldsucher);
				
				game.output.availablePhases (availablePhases, () => {
					currentActivePlayerIndex = 0;
	                numberOfNextPhase = 0;
	                game.roundCounter++;
				
					game.output.startRound (game.roundCounter, () => {
						// Stops a runaway game by throwing once roundCounter exceeds 100, before
						// the round's first choice.
						if (game.roundCounter > 100) {
							throw new System.Exception ("ohoh this game is far too long -> stop here");
						}
						stateMachine.notifyTrigger (Trigger.DO_INITIATE_CHOSE_PHASE);
					}, true);
				}, true);
			}, true);
		}
		
		/// <summary>
		/// Moves the first player to the end, e.g. [A,B,C] becomes [B,C,A]. Remove drops the first
		/// match, which is index 0; an empty list throws on the index access.
		/// </summary>
		protected void rotatePlayerOrder ()
		{
			var playerFirst = playerOrder [0];
			playerOrder.Remove (playerFirst);
			playerOrder.Add (playerFirst);
		}
		
	    protected void actionEndRound()
        {
	        game.actionSequenceNumber++;
	        game.output.endRound(() =>{
		        // Rotation happens before DO_END_ROUND, so the governor step already sees the new
		        // order.
		        rotatePlayerOrder();
				stateMachine.notifyTrigger(Trigger.DO_END_ROUND);
	        }, true);
        }
		
		protected bool isChosenPhase(Effect.Phase phase)
		{
			return chosenPhase == phase;
		}
		
		/// <summary>
		/// True as soon as any player has 12 or more cards in the play area; only consulted when a
		/// Baumeister phase finishes.
		/// </summary>
		public bool isGameEnd()
		{
			foreach (var p in game.players)
			{
				if (p.playArea.cards.Count >= 12) {
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Runs as the DO_START_GAME transition action, leaving actionSequenceNumber at 1 and
		/// roundCounter at 0.
		/// </summary>
		protected void actionStartGame ()
		{
	        game.roundCounter = 0;
	        game.actionSequenceNumber = 0;
			game.actionSequenceNumber = game.actionSequenceNumber + 1;
		}
		
		/// <summary>
		/// Records the pending request for the getter and serialization, then asks the chooser. The
		/// callback reports the decision and continues through triggerChoosePhaseResult; its
		/// parameter hides the chosenPhase field.
		/// </summary>
		protected void actionInitiateChoosePhase ()
		{
			game.actionSequenceNumber++;
			var firstPlayer = getFirstPlayerForSubPhase ();

			currentChoosePhaseRequest = new ChoosePhaseRequest(availablePhases);
			game.output.notifyRequestChoosePhase(firstPlayer, availablePhases);
			firstPlayer.choosePhase (availablePhases, new ChoosePhaseResult(chosenPhase=>{
				game.output.notifyDecisionChoosePhase(firstPlayer, chosenPhase);
				triggerChoosePhaseResult (chosenPhase);
			}));
		}

		/// <summary>
		/// Returns the other players in cyclic order after the chooser. With 3 players and index 4,
		/// the chooser is 4%3=1 and the others are (4+1)%3=2 then (4+2)%3=0.
		/// </summary>
		List<Player> getOtherPlayersInOrderForSubPhase()
		{
			var res = new List<Player>();
			var cnt = playerOrder.Count;
			for (int i = 0; i < cnt-1; i++)
			{
				var index = (currentActivePlayerIndex + i+1) % cnt;
				res.Add(playerOrder[index]);
			}
			return res;
		}
		
		protected Player getFirstPlayerForSubPhase()
		{
			// The modulo lets the index run past the count: the third pick of a 2-player round
			// uses index 2, which selects player 0.
			return playerOrder[currentActivePlayerIndex % playerOrder.Count];
		}
		
		/// <summary>
		/// Marks the Bibliothek as used before building the sub-machine. The finish handler is
		/// attached before start, so a phase that finishes during start still reaches
		/// finishCurrentPhase.
		/// </summary>
		protected void actionStartPhase (FSMFactory.Type type)
		{
			game.actionSequenceNumber++;
			var firstPlayer = getFirstPlayerForSubPhase ();
			var otherPlayers = getOtherPlayersInOrderForSubPhase();
			if (isBibliothekActive) {
				firstPlayer.markBibliothekAsUsed ();
			}
			fsmCurrentPhase = FSMFactory.create (numberOfNextPhase, type, game, firstPlayer, otherPlayers, isBibliothekActive);
			fsmCurrentPhaseType = type;
			fsmCurrentPhase.evPhaseFinished += () => finishCurrentPhase ();
			fsmCurrentPhase.start ();
		}

		/// <summary>
		/// After rotation, resets the index so the new first player becomes the only governor. It
		/// then runs a RUNDENANFANG sub-machine whose end fires DO_START_ROUND rather than
		/// DO_FINISH_PHASE.
		/// </summary>
		protected void actionGourverner()
		{
			game.actionSequenceNumber++;
			game.output.movePhasesBack (() => {
				game.output.startPhase (Effect.Phase.Rundenanfang, () => {
					currentActivePlayerIndex = 0;
					var firstPlayer = getFirstPlayerForSubPhase();
					var otherPlayers = getOtherPlayersInOrderForSubPhase();
					game.output.notifyGouverner (firstPlayer, () => {
						foreach (var p in game.players)
						{
							p.gouverner = false;
						}
						firstPlayer.gouverner = true;
						
						fsmCurrentPhase = FSMFactory.create (0, FSMFactory.Type.RUNDENANFANG , game, firstPlayer, otherPlayers, false);
						fsmCurrentPhase.evPhaseFinished += () => stateMachine.notifyTrigger(Trigger.DO_START_ROUND);
						fsmCurrentPhaseType = FSMFactory.Type.RUNDENANFANG;
						fsmCurrentPhase.start();
					}, true);
				}, true);
			}, true);
		}

		protected void actionGameEnd()
		{
			// GAME_END has no outgoing transitions. The empty callback fires nothing further, and
			// fewer than 11 rounds only prints a console line.
			game.actionSequenceNumber++;
			if (game.roundCounter < 11) {
				System.Console.WriteLine ("this is very very bad");
			}
			game.output.gameEnd (game, () => {}, true);
		}
	    
		//------------------------
		public void choosePhase (Effect.Phase phase)
		{
		    // Removing the phase keeps later choosers this round from picking it. Output shows the
		    // remaining phases, and its callback fires DO_CHOSE_PHASE.
		    game.actionSequenceNumber++;
			chosenPhase = phase;
			availablePhases.Remove (chosenPhase);
			game.output.availablePhases (availablePhases, () => stateMachine.notifyTrigger (Trigger.DO_CHOSE_PHASE), true);
		}
	    
		//------------------------
		public void resumeGame ()
		{
			// Only replays the start display through output. It fires no trigger, so progress
			// continues from the restored state and any pending request.
			game.output.startGame (game, () => {}, true);
		}
	    
		//------------------------
		public void startGame (Game game, List<Player> playersInCorrectOrder)
		{
		    // GAME_START has no enter action, so starting the machine before game is assigned runs
		    // nothing. DO_START_GAME fires only after the output callbacks.
		    stateMachine.start(State.GAME_START);
			this.game = game;
			logCurrentState ();
			playerOrder.Clear ();
			playerOrder.AddRange (playersInCorrectOrder);
			
			game.output.startGame (game, () => {
				// The first player in the given order is governor for the first round.
				playerOrder [0].gouverner = true;
				game.output.notifyGouverner (playerOrder [0], () => stateMachine.notifyTrigger (Trigger.DO_START_GAME), true);
			}, true);
		}
		
		public void finishCurrentPhase ()
		{
			// Called by a sub-machine's evPhaseFinished and moves the loop out of the current
			// PHASE_* state.
			game.actionSequenceNumber++;
			stateMachine.notifyTrigger (Trigger.DO_FINISH_PHASE);
		}
		
		//---------------------
		protected void requestFromFirstPlayerChooseUseBibliothekNow ()
		{
			// Same pattern as actionInitiateChoosePhase: record the request, ask the chooser, and
			// continue through triggerChooseUseBibliothekNow.
			game.actionSequenceNumber++;
			var firstPlayer = getFirstPlayerForSubPhase ();

			currentChooseBibliothekNowRequest = new ChooseBibliothekNowRequest();
			game.output.notifyRequestChooseUseBibliothekNow(firstPlayer);
			firstPlayer.chooseUseBibliothekNow (new ChooseUseBibliothekNowResult(useNow=>{
				game.output.notifyDecisionChooseUseBibliothekNow(firstPlayer, useNow);
				triggerChooseUseBibliothekNow (useNow);
			}));
		}
		
		public void setContent(Hashtable t)
		{
			// deserialize game
			FSMGameLoop tmp = new FSMGameLoop();
			// A temporary loop decodes the table. Only its game data is copied into this loop's
			// existing game; this loop's state, order and counters stay as they were.
			tmp.fromHashtable(t);
			
			game.setContent(RawGameData.createFromGame(tmp.game));
		}
		
		/// <summary>
		/// Order matters here. The game is rebuilt before any player lookups, so players resolve
		/// into the new game. The sub-machine is created empty, filled by its own fromHashtable,
		/// and then given the same finish handler that live wiring would attach for its type.
		/// </summary>
		public virtual void fromHashtable(Hashtable t)
		{
			// deserialize stateMachine.state
			stateMachine.loadState(FiniteStateMachine<State,Trigger>.Memento.unserializeFromString((t["fsm"] as string)));
			
			// deserialize game
			RawGameData rawGameData = new RawGameData();
			var gameEncoded = new Hashtable();
			SerializeHelper.Decode(t["game"], ref gameEncoded);
			rawGameData.fromHashtable(gameEncoded);
			game = Game.createFromRawData(rawGameData);
			
			chosenPhase = (Effect.Phase)JsonUtils.intFromJsonData (t["chosenPhase"]);
			playerChosingPhase = JsonUtils.playerFromJsonData (game, t["playerChosingPhase"]);
			playerOrder = JsonUtils.playersFromJsonData (game, t["playerOrder"]);
			isBibliothekActive = (bool)t["isBibliothekActive"];
			currentActivePlayerIndex = JsonUtils.intFromJsonData ( t["currentActivePlayerIndex"] );
			numberOfNextPhase = JsonUtils.intFromJsonData ( t["numberOfNextPhase"] );
			fsmCurrentPhaseType = (FSMFactory.Type)JsonUtils.intFromJsonData ( t["fsmCurrentPhaseType"] );
			if (t ["fsmCurrentPhase"] != null) {
				fsmCurrentPhase = FSMFactory.create (0
					, fsmCurrentPhaseType, null, null, null, false);
				fsmCurrentPhase.fromHashtable (SerializeHelper.JObjectToHashtable (t ["fsmCurrentPhase"]), game);
				if (fsmCurrentPhaseType == FSMFactory.Type.RUNDENANFANG) {
					fsmCurrentPhase.evPhaseFinished += () => stateMachine.notifyTrigger (Trigger.DO_START_ROUND);
				} else {
					fsmCurrentPhase.evPhaseFinished += () => finishCurrentPhase ();
				}
			} else {
				fsmCurrentPhase = null;
			}
			
			availablePhases = JsonUtils.castListFromJsonData<Effect.Phase> (t ["availablePhases"], x => (Effect.Phase)JsonUtils.intFromJsonData (x));
			if (t["currentChoosePhaseRequest"] != null) {
				currentChoosePhaseRequest = new ChoosePhaseRequest(SerializeHelper.JObjectToHashtable (t["currentChoosePhaseRequest"]));
			} else {
				currentChoosePhaseRequest = null;
			}
			if (t ["currentChooseBibliothekNowRequest"] != null) {
				currentChooseBibliothekNowRequest = new ChooseBibliothekNowRequest ();
			} else {
				currentChooseBibliothekNowRequest = null;
			}
		}
		
		public virtual void toHashtable(Hashtable t)
		{
			// serialize stateMachine.state
			t["fsm"] = stateMachine.saveState().serializeToString();
			
			// serialize game
			Hashtable gameEncoded = new Hashtable();
			RawGameData tmp = RawGameData.createFromGame(game);
			tmp.toHashtable(gameEncoded);
			t["game"] = gameEncoded;
			
			t ["chosenPhase"] = (int)chosenPhase;
			t ["playerChosingPhase"] = JsonUtils.playerToJsonData (playerChosingPhase);
			t ["playerOrder"] = JsonUtils.playersToJsonData (playerOrder);
			t ["isBibliothekActive"] = isBibliothekActive;
			t ["currentActivePlayerIndex"] = currentActivePlayerIndex;
			t ["numberOfNextPhase"] = numberOfNextPhase;
			t ["fsmCurrentPhaseType"] = (int)fsmCurrentPhaseType;
			if (fsmCurrentPhase != null) {
				var fsm = new Hashtable();
				fsmCurrentPhase.toHashtable(fsm);
				t ["fsmCurrentPhase"] = fsm;
			} else {
				t ["fsmCurrentPhase"] = null;
			}
			t ["availablePhases"] = JsonUtils.castListToJsonData<int> (availablePhases);
			if (currentChoosePhaseRequest != null) {
				Hashtable tmpReq = new Hashtable();
				currentChoosePhaseRequest.toHashtable (tmpReq);
				t ["currentChoosePhaseRequest"] = tmpReq;
			} else {
				t ["currentChoosePhaseRequest"] = null;
			}
			if (currentChooseBibliothekNowRequest != null) {
				// The Bibliothek request has no content, so any non-null marker is enough for
				// fromHashtable.
				t ["currentChooseBibliothekNowRequest"] = 1f;
			} else {
				t ["currentChooseBibliothekNowRequest"] = null; 
			}
		}
		
		public void triggerChooseCardResult(IList<Card> chosenCards, SpecialAction specialAction)
		{
			// Card choices go to the running sub-machine and are dropped when there is none.
			if (fsmCurrentPhase != null) {
				fsmCurrentPhase.triggerChoseCardResult (chosenCards, specialAction);
			}
		}
		
		public void triggerChoosePhaseResult (Effect.Phase chosenPhase)
		{
			currentChoosePhaseRequest = null;
			var firstPlayer = getFirstPlayerForSubPhase ();
			game.output.choosePhase (firstPlayer, chosenPhase, () => {
				firstPlayer.lastChosenPhases.Add(chosenPhase);
				choosePhase (chosenPhase);
			}, true);
		}
		
		public void triggerChooseUseBibliothekNow (bool useNow)
		{
			currentChooseBibliothekNowRequest = null;
			Log.instance().assert(getFirstPlayerForSubPhase().hasInPlay (CardDefinition.Type.Bibliothek), "has bib");
			isBibliothekActive = useNow;
			stateMachine.notifyTrigger (Trigger.DO_CHOOSE_BIBLIOTHEK_NOW);
		}
		
		public FSMGameLoop deepCopy()
		{
			// The copy is built by writing this loop to a Hashtable and reading it back. Its game
			// therefore comes from Game.createFromRawData, not from this loop's reference.
			var r = new FSMGameLoop ();
			var t = new Hashtable ();
			toHashtable (t);
			r.fromHashtable (t);
			return r;
		}
		
		public ChooseCardsRequest getCurrentChooseCardsRequest ()
		{
			// Returns null when there is no sub-machine or it has no pending card request.
			if (fsmCurrentPhase != null) {
				if (fsmCurrentPhase.currentChooseCardsRequest != null) {
					return fsmCurrentPhase.currentChooseCardsRequest;
				}
			}
			return null;
		}
		
		public ChoosePhaseRequest getCurrentChoosePhaseRequest ()
		{
			if (currentChoosePhaseRequest != null) {
				return currentChoosePhaseRequest;
			}
			return null;
		}
		
		public ChooseBibliothekNowRequest getCurrentChooseUseBibliothekNowRequest ()
		{
			if (currentChooseBibliothekNowRequest != null) {
				return currentChooseBibliothekNowRequest;
			}
			return null;
		}
		
		public override string ToString()
		{
			return string.Format ("[phase={0} {1}]", fsmCurrentPhaseType, fsmCurrentPhase != null ? fsmCurrentPhase : null);
		}
		
		public Effect.Phase getCurrentPhase()
		{
			// Maps the sub-machine type to its phase. Because fsmCurrentPhase is not cleared at
			// phase end, this reports the most recently started phase. It returns Nie only when
			// there is no sub-machine or the type is unlisted.
			if (fsmCurrentPhase != null) {
				switch (fsmCurrentPhaseType) {
				case FSMFactory.Type.AUFSEHER:
					return Effect.Phase.Aufseher;
				case FSMFactory.Type.BAUMEISTER:
					return Effect.Phase.Baumeister;
				case FSMFactory.Type.GOLDSUCHER:
					return Effect.Phase.Goldsucher;
				case FSMFactory.Type.HAENDLER:
					return Effect.Phase.Haendler;
				case FSMFactory.Type.RATSHERR:
					return Effect.Phase.Ratsherr;
				case FSMFactory.Type.RUNDENANFANG:
					return Effect.Phase.Rundenanfang;
				}
			}
			return Effect.Phase.Nie;
		}
	}
}
