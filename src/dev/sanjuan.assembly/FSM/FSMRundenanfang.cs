/*
 * Runs the start-of-round phase as a state machine that visits each queued player in turn. For
 * each player it runs the round-start effects of the cards in their play area and, if a Kapelle
 * was activated, offers to deposit up to one hand card under it. It then makes the player discard
 * down to the hand limit before moving on. Card choices return asynchronously through
 * _triggerChoseCardResult, and output animations hold a transition with interruptStateChange until
 * their callback calls continueStateChange. The machine's state, the per-player data and the card
 * lists can be saved to and restored from a Hashtable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NPack.Interfaces;



namespace sanjuan
{
	public class FSMRundenanfang : FSMPhase
	{
		public enum Trigger
		{
			DO_CONTINUE,
			DO_END,
			DO_START,
			DO_START_PLAYER,
			DO_CHOOSE_CARDS,
		}

		public enum State
		{
			CHECK_KAPELLE,
			CHECK_LIMIT,
			SHOW_CARDS_TO_DISCARD,
			END,
			SELECT_NEXT_PLAYER,
			SHOW_CARDS_TO_DEPOSIT,
			START,
		}

		/// <summary>
		/// Transitions and enter actions are registered in the constructor; start() must be called
		/// before any trigger can move the machine out of START.
		/// </summary>
		private FiniteStateMachine < State, Trigger > stateMachine = new FiniteStateMachine < State, Trigger >();

		/// <summary>
		/// Rebuilt for each player in actionSelectionNextPlayer and handed to every card effect in
		/// actionStartPlayer, so isKapelle and the hand limit reflect what that player's cards set.
		/// </summary>
		protected PhaseRundenanfang.Data data;

		protected List <Card> pool;

		/// <summary>
		/// Set by _triggerChoseCardResult just before DO_CHOOSE_CARDS fires, then read by the
		/// deposit or discard transition that the trigger selects.
		/// </summary>
		protected IList <Card> chosenCards;


		public FSMRundenanfang(int numberOfThisRound,
							   Game game,
							   Player firstPlayer,
							   List <Player> otherPlayers)
			: base(numberOfThisRound,
				   game,
				   firstPlayer,
				   otherPlayers,
				   false) {
			// These converters are static on the generic type, so each construction reassigns them
			// for every machine using this State/Trigger pair.
			FiniteStateMachine < State, Trigger >.castStateEnum2Int = (x) => (int)x;
			FiniteStateMachine < State, Trigger >.castStateInt2Enum = (x) => (State)x;
			FiniteStateMachine < State, Trigger >.castTriggerEnum2Int = (x) => (int)x;
			FiniteStateMachine < State, Trigger >.castTriggerInt2Enum = (x) => (Trigger)x;


			{
				stateMachine.addTransition (State.START,
											Trigger.DO_START,
											FiniteStateMachine < State, Trigger >.ALWAYS,
				                            () => {
					actionStart ();
				},
				                            State.SELECT_NEXT_PLAYER);
			}


			{
				stateMachine.addStateEnterAction (State.SELECT_NEXT_PLAYER,
				                                  () => {
					actionSelectionNextPlayer ();
				});


				stateMachine.addTransition (State.SELECT_NEXT_PLAYER,
											Trigger.DO_START_PLAYER,
											FiniteStateMachine < State, Trigger >.ALWAYS,
				                            () => {
					actionStartPlayer ();
				},
				                            State.CHECK_KAPELLE);

				stateMachine.addTransition (State.SELECT_NEXT_PLAYER,
											Trigger.DO_END,
											FiniteStateMachine < State, Trigger >.ALWAYS,
				                            () => {
				       
				},
				                            State.END);
			}

			{
				stateMachine.addStateEnterAction (State.CHECK_KAPELLE,
				                                  () => {
					// Entering CHECK_KAPELLE fires DO_CONTINUE at once; the two guards below are
					// exact opposites, so only one of the two transitions can match.
					stateMachine.notifyTrigger (Trigger.DO_CONTINUE);
				});
                   
				stateMachine.addTransition (State.CHECK_KAPELLE,
											Trigger.DO_CONTINUE,
											() => {
					return isKapelle ();
				},
				                            () => {
				},
				                            State.SHOW_CARDS_TO_DEPOSIT);

				stateMachine.addTransition (State.CHECK_KAPELLE,
											Trigger.DO_CONTINUE,
											() => {
					return false == isKapelle ();
				},
				                            () => {
				},
				                            State.CHECK_LIMIT); // kapells not active
			}


			{
				stateMachine.addStateEnterAction (State.SHOW_CARDS_TO_DEPOSIT,
				                                  () => {
					actionInitiateShowCardsToDeposit ();
				});

				stateMachine.addTransition (State.SHOW_CARDS_TO_DEPOSIT,
											Trigger.DO_CHOOSE_CARDS,
											FiniteStateMachine < State, Trigger >.ALWAYS,
				                            () => {
                      
					// The deposit target is any Kapelle card in the active player's play area; the
					// exception guards against the flag being set without such a card.
					Card cardKapelle = activePlayer.playArea.findAnyOfType (CardDefinition.Type.Kapelle);
					if (cardKapelle == null) {
						throw new Exception ("if kapelle is active there must be atleast one");
					}
                       
					// The move to CHECK_LIMIT is held until the deposit animation finishes; the
					// callback then moves the cards under the Kapelle and out of the hand, and
					// resumes the transition.
					stateMachine.interruptStateChange ();
					this.game.output.depositCards (activePlayer, cardKapelle, chosenCards,
					() => {
						foreach (var card in chosenCards) {
							cardKapelle.putCardBelow (card);
							activePlayer.hand.cards.Remove (card);
						}
						stateMachine.continueStateChange ();
					}, true);
				},
				                            State.CHECK_LIMIT);
			}

			{
				stateMachine.addStateEnterAction (State.SHOW_CARDS_TO_DISCARD,
				                                  () => {
					actionInitiateShowCardsToDiscard ();
				});

				stateMachine.addTransition (State.SHOW_CARDS_TO_DISCARD,
											Trigger.DO_CHOOSE_CARDS,
											FiniteStateMachine < State, Trigger >.ALWAYS,
				                            () => {
					// Cards leave the hand before the animation starts, but they reach the deck's
					// discard pile only in the callback, just before the held transition resumes.
					foreach (var card in chosenCards) {
						activePlayer.hand.cards.Remove (card);
					}                  
					stateMachine.interruptStateChange ();
					this.game.output.moveCards (activePlayer, chosenCards,
                                           OutputCardPositions.HAND,
                                           OutputCardPositions.TRASH,
										   () =>
					{
						this.game.deck.discardCards (chosenCards);
						stateMachine.continueStateChange ();
					}, true);
				},
				                            State.CHECK_LIMIT);
			}

			{
				stateMachine.addStateEnterAction (State.CHECK_LIMIT,
				                                  () =>
				{
					stateMachine.notifyTrigger (Trigger.DO_CONTINUE);
                     
				});

				// CHECK_LIMIT can be reached twice per player, after the Kapelle step and again
				// after a discard; the second time the hand is within the limit, so it moves on to
				// SELECT_NEXT_PLAYER.
				stateMachine.addTransition (State.CHECK_LIMIT,
											Trigger.DO_CONTINUE,
											() =>
				{
					return isToManyCards ();

				},
				                            () => {
				},
				                            State.SHOW_CARDS_TO_DISCARD
				                            );

				stateMachine.addTransition (State.CHECK_LIMIT,
											Trigger.DO_CONTINUE,
											() =>
				{
					return isToManyCards () == false;

				},
				                            () => {
				},
				                            State.SELECT_NEXT_PLAYER
				                            );
			}

			{
				stateMachine.addStateEnterAction (State.END,
				                                  () => {
					actionEnd ();
				});
			}
		}


		protected bool isKapelle() {
			return data.isKapelleActive;
		}

		protected bool isToManyCards() {
			// Example: with 9 hand cards and a maximum of 7, 9 - 7 = 2, which is positive, so a
			// discard is needed; with 7 cards the result is 0, so none is needed.
			int numberToDiscard = activePlayer.countHandCards () - data.handCardMaximum;
			return numberToDiscard > 0;

		}


		protected void actionInitiateShowCardsToDeposit() {
			// Allows choosing between 0 and 1 cards; with an empty hand both bounds are 0.
			int amountToDeposit = Math.Min (1, activePlayer.countHandCards ());

			game.output.activePlayer (activePlayer,
			() =>
			{
				requestFromActivePlayerChooseCards (Player.ChoseCardType.Deposit,
				0, amountToDeposit, 
				activePlayer.hand.cards.AsReadOnly (),
				new SpecialAction [0]);
			}, true);
		}

		protected void actionInitiateShowCardsToDiscard() {
			// Minimum and maximum are equal, so the player must pick exactly the excess, for
			// example 2 of 9 cards when the limit is 7.
			int numberToDiscard = Math.Max (0, activePlayer.countHandCards () - data.handCardMaximum);
			game.output.activePlayer (activePlayer,
			() =>
			{
				requestFromActivePlayerChooseCards (Player.ChoseCardType.Discard,
				numberToDiscard, numberToDiscard, 
				activePlayer.hand.cards.AsReadOnly (),
				new SpecialAction [0]);
			}, true);
		}

		protected void actionStart() {
			// The queue order is firstPlayer, then otherPlayers in list order;
			// actionSelectionNextPlayer takes players from the front.
			queuedPlayers.Clear ();
			queuedPlayers.Add (new PlayerWithParameters (firstPlayer, 0));
			foreach (var player in otherPlayers) {
				queuedPlayers.Add (new PlayerWithParameters (player, 0));
			}
		}

		protected void actionStartPlayer() {
			// Each card's effect may change the shared data, for example setting isKapelleActive,
			// which the CHECK_KAPELLE guards read right after this transition.
			activePlayer.playArea.visit ((card) =>
			{
				card.effect.executePhaseRundenanfang (activePlayer, card, data);
			});
               
		}


		protected void actionSelectionNextPlayer() {
			// The outgoing active player's play area is reset before the next player is picked.
			resetPlayArea (activePlayer);

			if (queuedPlayers.Count > 0) {
				PlayerWithParameters item = queuedPlayers [0];
				activePlayer = item.player;
				// Each player starts with a fresh hand limit of 7 and the default Kapelle flag, so
				// one player's card effects don't carry over to the next.
				this.data = new PhaseRundenanfang.Data (7);
				queuedPlayers.RemoveAt (0);
				stateMachine.notifyTrigger (Trigger.DO_START_PLAYER);
				return;
			} else {
				stateMachine.notifyTrigger (Trigger.DO_END);
			}
		}


		/// <summary>
		/// DO_START fills the queue and enters SELECT_NEXT_PLAYER, whose enter action then picks
		/// the first player.
		/// </summary>
		public override void start ()
		{
			stateMachine.start (State.START);
			stateMachine.notifyTrigger (Trigger.DO_START);
		}
       

		protected override void _triggerChoseCardResult (IList<Card> chosenCards, SpecialAction specialAction)
		{
			// The list is stored before the trigger so that the transition action can read it.
			this.chosenCards = chosenCards;
			stateMachine.notifyTrigger (Trigger.DO_CHOOSE_CARDS);
		}

		public override void fromHashtable (System.Collections.Hashtable t, Game game)
		{
			base.fromHashtable (t, game);
			// The "data" key only flags whether the data fields were saved; its value is not
			// otherwise read.
			stateMachine.loadState(FiniteStateMachine<State, Trigger>.Memento.unserializeFromString(t["fsm"] as string));
			if (t ["data"] != null) {
				data = new PhaseRundenanfang.Data (JsonUtils.intFromJsonData(t ["data_handCardMaximum"]));
				data.isKapelleActive = (bool) t ["data_isKapelleActive"];
			} else {
				data = null;
			}

			pool = JsonUtils.cardsFromJsonData (game, t ["pool"]);
			chosenCards = JsonUtils.cardsFromJsonData (game, t ["chosenCards"]);
            
		}

		public override void toHashtable (System.Collections.Hashtable t)
		{
			base.toHashtable (t);
			// The Data object is flattened into a presence flag plus its two fields, matching what
			// fromHashtable reads back.
			t ["fsm"] = stateMachine.saveState().serializeToString();

			if (data != null) {
				t ["data"] = 1;
				t ["data_handCardMaximum"] = data.handCardMaximum;
				t ["data_isKapelleActive"] = data.isKapelleActive;
			} else {
				t ["data"] = null;
			}

			t ["pool"] = JsonUtils.cardsToJsonData (pool);
			t ["chosenCards"] = JsonUtils.cardsToJsonData (chosenCards);
		}
	}
}
