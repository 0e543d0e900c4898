/*
 * Runs one player-by-player phase as a state machine. actionStart queues the first player with
 * privilege 2 (3 when isBibliothekActive) and the others with 1. For each player, the effects in
 * the play area fill a fresh PhaseAufseher.Data. If anything can be produced, the player chooses
 * cards, and each chosen card gets a drawn card on top. If the player produced enough, they then
 * draw cards. Output calls finish through callbacks that fire triggers, so each step waits for the
 * previous one. toHashtable and fromHashtable save and restore the machine state, the data and the
 * chosen cards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace sanjuan
{
	public class FSMAufseher : FSMPhase
	{
		protected PhaseAufseher.Data data = null;
		protected int amountProduced = 0;

		protected IList<Card> chosenCards = null;

		/// <summary>
		/// Enter actions registered below fire triggers, and those triggers move the machine
		/// through the transitions.
		/// </summary>
		protected FiniteStateMachine<State, Trigger> stateMachine = new FiniteStateMachine<State, Trigger>();

		public FSMAufseher(int numberThisRound,
			Game game, Player firstPlayer, List<Player> otherPlayers, bool isBibliothekActive) : base(numberThisRound, game, firstPlayer, otherPlayers, isBibliothekActive)
		{
			// These cast delegates are static on FiniteStateMachine<State, Trigger>, so every
			// machine of this generic type shares them.
			FiniteStateMachine<State, Trigger>.castStateEnum2Int = (State x) =>
			{
				return (int)x;
			};
			FiniteStateMachine<State, Trigger>.castStateInt2Enum = (int x) =>
			{
				return (State)x;
			};
			FiniteStateMachine<State, Trigger>.castTriggerEnum2Int = (Trigger x) =>
			{
				return (int)x;
			};
			FiniteStateMachine<State, Trigger>.castTriggerInt2Enum = (int x) =>
			{
				return (Trigger)x;
			};
	
			stateMachine.addTransition (State.START, Trigger.DO_START, FiniteStateMachine<State, Trigger>.ALWAYS, () => { }, State.SELECT_NEXT_PLAYER);
			stateMachine.addStateEnterAction (State.SELECT_NEXT_PLAYER, () => { this.actionSelectionNextPlayer (); });
			stateMachine.addTransition (State.SELECT_NEXT_PLAYER, Trigger.DO_START_PLAYER, FiniteStateMachine<State, Trigger>.ALWAYS, () => { }, State.CHECK_FOR_PRODUCTION);
			stateMachine.addTransition (State.SELECT_NEXT_PLAYER, Trigger.DO_END, FiniteStateMachine<State, Trigger>.ALWAYS, () => {}, State.END);
			stateMachine.addStateEnterAction (State.CHECK_FOR_PRODUCTION, () => { this.actionCheckForProduction (); });
			stateMachine.addTransition (State.CHECK_FOR_PRODUCTION, Trigger.DO_NO_PRODUCTION, FiniteStateMachine<State, Trigger>.ALWAYS, () => { }, State.SELECT_NEXT_PLAYER);
			stateMachine.addTransition (State.CHECK_FOR_PRODUCTION, Trigger.DO_SHOW_GOODS, FiniteStateMachine<State, Trigger>.ALWAYS, () => { }, State.WAIT_CHOOSE_GOODS);
			stateMachine.addStateEnterAction (State.WAIT_CHOOSE_GOODS, () => { this.actionInitiateChoseGoods (); });
			// The two guards split on how many cards were chosen. Choosing none skips production
			// and moves to the next player.
			stateMachine.addTransition (State.WAIT_CHOOSE_GOODS, Trigger.DO_CHOOSE_CARDS, () => {return chosenCards.Count > 0;}, () => { }, State.PRODUCE);
			stateMachine.addTransition (State.WAIT_CHOOSE_GOODS, Trigger.DO_CHOOSE_CARDS, () => {return chosenCards.Count <= 0;}, () => { }, State.SELECT_NEXT_PLAYER);
			stateMachine.addStateEnterAction (State.PRODUCE, () => { this.actionProduce (); });
			// The two guards are exact opposites, so DO_PRODUCTION_DONE always matches exactly one
			// transition.
			stateMachine.addTransition (State.PRODUCE, Trigger.DO_PRODUCTION_DONE, () => {return isBrunnenActive() && data.amountToDrawIfHighProduction > 0;}, () => { }, State.WAIT_FOR_DRAW_CARDS);
			stateMachine.addTransition (State.PRODUCE, Trigger.DO_PRODUCTION_DONE, () => {return (!(isBrunnenActive() && data.amountToDrawIfHighProduction > 0));}, () => { }, State.SELECT_NEXT_PLAYER);

			stateMachine.addStateEnterAction(State.WAIT_FOR_DRAW_CARDS, () => { this.actionInitiateDrawCards();});
			stateMachine.addTransition(State.WAIT_FOR_DRAW_CARDS, Trigger.DO_DRAW_CARDS, FiniteStateMachine<State, Trigger>.ALWAYS, ()=>{}, State.SELECT_NEXT_PLAYER);

			stateMachine.addStateEnterAction (State.END, () => { this.actionEnd (); });
		}

		/// <summary>
		/// The draw can return fewer cards than requested. The hand is only updated inside the
		/// output callback, before the trigger moves on.
		/// </summary>
		protected void actionInitiateDrawCards()
		{
			activateInfluencers(data.amountToDrawIfHighProductionInfluencers);
			var cards = game.deck.drawCards(data.amountToDrawIfHighProduction, game.random);
			game.output.moveCards(activePlayer, cards, OutputCardPositions.DECK, OutputCardPositions.HAND, () => 
			{
				activePlayer.hand.cards.AddRange(cards);
				stateMachine.notifyTrigger(Trigger.DO_DRAW_CARDS);
			}, true);
		}

		/// <summary>
		/// A card drawn from the deck becomes the good on each chosen card. If the deck and discard
		/// pile are empty, that card gets nothing and amountProduced does not grow. The method
		/// throws if a chosen card already holds a good.
		/// </summary>
		protected void actionProduce()
		{
			game.output.produce (activePlayer, chosenCards, () => 
			{
				foreach (var card in chosenCards) 
				{
					if (card.cardOnTop != null) 
					{
						throw new Exception ("ups there is already something produced here");
					}

					var draw = game.deck.drawCard (game.random);
					if (draw != null) 
					{
						card.cardOnTop = draw;
						amountProduced++;
					}
				}

				stateMachine.notifyTrigger (Trigger.DO_PRODUCTION_DONE);
			}, true);
		}

		protected void actionInitiateChoseGoods()
		{
			amountProduced = 0;
			// For example, amountToProduce 3 with two possible cards allows at most 2. The minimum
			// is 0, so the player may choose none.
			int atMostCardsToChoose = System.Math.Min (data.amountToProduce, data.possibleFreeProductionCards.Count);
			requestFromActivePlayerChooseCards (sanjuan.Player.ChoseCardType.Produce, 0, atMostCardsToChoose, data.possibleFreeProductionCards.AsReadOnly(), new SpecialAction[0]);
		}

		protected void actionCheckForProduction()
		{
			// Each card's effect adds into data, which must be the fresh object created in
			// actionSelectionNextPlayer.
			activePlayer.playArea.visit ((Card card) => card.effect.executePhaseAufseher (activePlayer, card, data));

			if (data.amountToProduce == 0) 
			{
				stateMachine.notifyTrigger (Trigger.DO_NO_PRODUCTION);
			} 
			else 
			{
				stateMachine.notifyTrigger (Trigger.DO_SHOW_GOODS);
			}
		}

		protected void actionSelectionNextPlayer()
		{
			// activePlayer is still the player who just finished when this runs, so their play
			// area is reset before the switch.
			resetPlayArea (activePlayer);

			if (queuedPlayers.Count > 0) 
			{
				var player = queuedPlayers[0];
				activePlayer = player.player;
				// Each player gets a new Data object, so values raised by one player's effects
				// never carry over to the next player.
				data = new PhaseAufseher.Data (player.priviledgeValue);
				queuedPlayers.RemoveAt (0);
				stateMachine.notifyTrigger (Trigger.DO_START_PLAYER);
			} 
			else 
			{
				stateMachine.notifyTrigger (Trigger.DO_END);
			}
		}

		protected bool isSomeThingToProduce()
		{
			// True only when data exists and both the production amount and the list of candidate
			// cards are above zero.
			return data != null && data.amountToProduce > 0 && data.possibleFreeProductionCards.Count > 0;
		}

		protected bool isBrunnenActive()
		{
			// For example, with a threshold of 2, two cards produced and one card to draw, this
			// returns true. With one card produced it returns false.
			return data != null && data.amountToDrawIfHighProduction > 0 && (amountProduced >= data.moreOrEqualsThanThisIsHighProduction);
		}

		protected void actionStart()
		{
			int priviledgeValue = 2;
			if (isBibliothekActive) 
			{
				priviledgeValue++;
			}

			queuedPlayers.Clear ();
			queuedPlayers.Add(new FSMPhase.PlayerWithParameters(firstPlayer, priviledgeValue));
			foreach (var player in otherPlayers) 
			{
				queuedPlayers.Add (new FSMPhase.PlayerWithParameters(player, 1));
			}

			game.output.firstPlayerInPhase (firstPlayer, Effect.Phase.Aufseher, () => 
			{
					stateMachine.notifyTrigger(Trigger.DO_START);
			}, true);
		}

		/// <summary>
		/// The machine must already be in START before the output callback in actionStart fires
		/// DO_START.
		/// </summary>
		public override void start()
		{
			stateMachine.start (State.START);
			actionStart ();
		}

		/// <summary>
		/// Stored before the trigger because the WAIT_CHOOSE_GOODS guards and actionProduce read
		/// chosenCards.
		/// </summary>
		protected override void _triggerChoseCardResult (IList<Card> chosenCards, SpecialAction specialAction)
		{
			this.chosenCards = chosenCards;
			stateMachine.notifyTrigger (Trigger.DO_CHOOSE_CARDS);
		}

		public override void fromHashtable (Hashtable t, Game game)
		{
			base.fromHashtable (t, game);
			stateMachine.loadState(FiniteStateMachine<State, Trigger>.Memento.unserializeFromString(t["fsm"].ToString()));
			// The "data" key only marks whether data existed when saved. The values themselves are
			// in the data_ keys.
			if (t["data"] != null) 
			{
				data = new PhaseAufseher.Data (JsonUtils.intFromJsonData(t["data_amountToProduce"]));
				data.amountToDrawIfHighProduction = JsonUtils.intFromJsonData(t["data_amountToDrawIfHighProduction"]);
				data.moreOrEqualsThanThisIsHighProduction = JsonUtils.intFromJsonData(t["data_moreOrEqualsThanThisIsHighProduction"]);
				data.possibleFreeProductionCards = JsonUtils.cardsFromJsonData (game, t["data_possibleFreeProductionCards"]);
			}
			else 
			{
				data = null;
			}

			amountProduced = JsonUtils.intFromJsonData(t["amountProduced"]);
			chosenCards = JsonUtils.cardsFromJsonData (game, t["chosenCards"]);

		}

		public override void toHashtable (Hashtable t)
		{
			base.toHashtable (t);

			t["fsm"] = stateMachine.saveState().serializeToString();
			if (data != null) 
			{
				// A non-null marker that fromHashtable checks before reading the data_ fields.
				t ["data"] = 1;
				t ["data_amountToProduce"] = data.amountToProduce;
				t ["data_amountToDrawIfHighProduction"] = data.amountToDrawIfHighProduction;
				t ["data_moreOrEqualsThanThisIsHighProduction"] = data.moreOrEqualsThanThisIsHighProduction;
				t ["data_possibleFreeProductionCards"] = JsonUtils.cardsToJsonData (data.possibleFreeProductionCards);
			}
			else 
			{
				t ["data"] = null;
			}

			t ["amountProduced"] = amountProduced;
			t ["chosenCards"] = JsonUtils.cardsToJsonData (chosenCards);
		}

		/// <summary>
		/// The cast delegates in the constructor convert states and triggers by their numeric
		/// value.
		/// </summary>
		public enum State
		{
			CHECK_FOR_PRODUCTION,
			END,
			PRODUCE,
			SELECT_NEXT_PLAYER,
			START,
			WAIT_CHOOSE_GOODS,
			WAIT_FOR_DRAW_CARDS,
		}

		public enum Trigger
		{
			DO_CHOOSE_CARDS,
			DO_DRAW_CARDS,
			DO_END,
			DO_NO_PRODUCTION,
			DO_PRODUCTION_DONE,
			DO_SHOW_GOODS,
			DO_START,
			DO_START_PLAYER,
		}
	}
}
