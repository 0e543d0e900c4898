/*
 * Runs the Goldsucher phase as a state machine, serving queued players one at a time. For each
 * player, play-area card effects adjust a per-player Data, and the player draws the cards it
 * grants. If the Goldgrube flag is set, four more cards are drawn from the deck. If all four have
 * distinct costs, the player keeps one and the rest are discarded; otherwise all four are shown
 * and then discarded. Steps that animate hold the transition with interruptStateChange until the
 * output callback calls continueStateChange. toHashtable and fromHashtable save and restore the
 * machine state together with the phase fields.
 */
using System;
using System.Collections.Generic;
using System.Collections;


namespace sanjuan
{
    public class FSMGoldsucher : FSMPhase
	{
	    /// <summary>
	    /// The states carry explicit numbers because the casts set in the constructor turn them
	    /// into ints and back, so renumbering a state changes the integers those casts produce.
	    /// </summary>
	    public enum State
		{
			DRAW_CARDS = 0,
			END = 1,
			GOLDGRUBE_CHOSE_CARDS = 2,
			GOLDGRUBE_SHOW_CARDS = 3,
			SELECT_NEXT_PLAYER = 4,
			START = 5,
			GOLDGRUBE = 6,
			DISCARD_REMAINING = 7
		}
		
		public enum Trigger
		{
			DO_CONTINUE,
			DO_END,
			DO_START,
			DO_START_PLAYER,
			DO_CHOOSE_CARDS
		}
		
		
		private FiniteStateMachine<State, Trigger> stateMachine = new FiniteStateMachine<State, Trigger>();
		
		/// <summary>
		/// Per-player parameters, rebuilt in actionSelectionNextPlayer from the queued privilege
		/// value and then changed by card effects in actionStartPlayer; the field stays null until
		/// the first player is selected.
		/// </summary>
		protected PhaseGoldsucher.Data data;
		/// <summary>
		/// The four Goldgrube cards drawn in actionGoldgrube; they are shown or offered from the
		/// side hand, and whatever remains in them is discarded.
		/// </summary>
		protected ListCardCollection cardsToCheckCosts;
        /// <summary>
        /// The last selection handed back through _triggerChoseCardResult and read by the
        /// DO_CHOOSE_CARDS transitions.
        /// </summary>
        protected IList<Card> chosenCards;
		
		public FSMGoldsucher (int numberThisRound, Game game, Player firstPlayer, List<Player> otherPlayers, bool isBibliothekActive)
            : base(numberThisRound, game, firstPlayer, otherPlayers, isBibliothekActive)
		{
            // These conversion delegates are static, so every machine of these enum types shares
            // them, and each constructor call assigns them again.
            FiniteStateMachine<State, Trigger>.castStateEnum2Int = x => (int) x;
            FiniteStateMachine<State, Trigger>.castStateInt2Enum = x => (State) x;
            FiniteStateMachine<State, Trigger>.castTriggerEnum2Int = x => (int) x;
            FiniteStateMachine<State, Trigger>.castTriggerInt2Enum = x => (Trigger)x;

			// DRAW_CARDS
			stateMachine.addStateEnterAction (State.DRAW_CARDS, actionDrawCards);
			// The two DO_CONTINUE transitions have opposite guards on the Goldgrube flag, so
			// exactly one of the guards passes.
			stateMachine.addTransition(State.DRAW_CARDS, Trigger.DO_CONTINUE, delegate { return isGoldgrubeActive() == true; }, delegate { }, State.GOLDGRUBE);
			stateMachine.addTransition(State.DRAW_CARDS, Trigger.DO_CONTINUE, delegate { return !isGoldgrubeActive(); }, delegate { }, State.SELECT_NEXT_PLAYER);
			
			
			// END
			stateMachine.addStateEnterAction (State.END, delegate {
				actionEnd();
			});
			
			
			// GOLDGRUBE_CHOSE_CARDS
			stateMachine.addStateEnterAction (State.GOLDGRUBE_CHOSE_CARDS, actionInitiateChoseGoldgrubeCards);
			
			// When a card is kept, each chosen card moves to the hand and out of
			// cardsToCheckCosts, so the later move and discard only touch the rejected cards.
			stateMachine.addTransition(State.GOLDGRUBE_CHOSE_CARDS, Trigger.DO_CHOOSE_CARDS, FiniteStateMachine<State, Trigger>.ALWAYS,
				delegate {
					// stash the chosen cards
					foreach (Card card in chosenCards) {
						activePlayer.hand.cards.Add (card);
						cardsToCheckCosts.cards.Remove (card);
					}
					// Because the transition is held here, SELECT_NEXT_PLAYER is not entered until
					// both moves have finished and the deck discard has run in the last callback.
					stateMachine.interruptStateChange ();
					this.game.output.moveCards (activePlayer, chosenCards, OutputCardPositions.SIDEHAND, OutputCardPositions.HAND, delegate {
						this.game.output.moveCards (activePlayer, cardsToCheckCosts.cards, OutputCardPositions.SIDEHAND, OutputCardPositions.TRASH, 
											   delegate {
							this.game.deck.discardCards (cardsToCheckCosts.cards);
							stateMachine.continueStateChange ();
						}, true);
					}, true);
				}, State.SELECT_NEXT_PLAYER);
			
			
			// GOLDGRUBE
			stateMachine.addStateEnterAction (State.GOLDGRUBE, delegate {
				// The draw has to run before DO_CONTINUE, because the guards on the next
				// transitions count the costs in cardsToCheckCosts.
				actionGoldgrube();
				stateMachine.notifyTrigger (Trigger.DO_CONTINUE);
			});
			
			// For example, costs 1,2,3,4 give 4 distinct values for 4 cards and lead to the
			// choice, while costs 1,1,3,4 give 3 and lead to showing only.
			stateMachine.addTransition(State.GOLDGRUBE, Trigger.DO_CONTINUE, delegate { return isGoldgrubeDistinctCosts() == true; }, delegate { }, State.GOLDGRUBE_CHOSE_CARDS);
			stateMachine.addTransition(State.GOLDGRUBE, Trigger.DO_CONTINUE, delegate { return !isGoldgrubeDistinctCosts(); }, delegate { }, State.GOLDGRUBE_SHOW_CARDS);
			
			
			// GOLDGRUBE_SHOW_CARDS
			stateMachine.addStateEnterAction (State.GOLDGRUBE_SHOW_CARDS, delegate {
				actionShowGoldgrubeCards();
			});
			
			// Shown cards are never kept: the zero-card choice result only triggers moving all
			// four to the trash and discarding them.
			stateMachine.addTransition(State.GOLDGRUBE_SHOW_CARDS, Trigger.DO_CHOOSE_CARDS, FiniteStateMachine<State, Trigger>.ALWAYS,
				delegate {
					stateMachine.interruptStateChange();
					this.game.output.moveCards(activePlayer, cardsToCheckCosts.cards, OutputCardPositions.SIDEHAND, OutputCardPositions.TRASH, 
										  delegate {
						this.game.deck.discardCards(cardsToCheckCosts.cards);
						stateMachine.continueStateChange ();
					}, true);
				}, State.SELECT_NEXT_PLAYER);
			
			
			// SELECT_NEXT_PLAYER
			stateMachine.addStateEnterAction (State.SELECT_NEXT_PLAYER, delegate {
				actionSelectionNextPlayer();
			});
			
			// Card effects run during the move to DRAW_CARDS, so Data is already adjusted when
			// actionDrawCards reads cardsToDraw.
			stateMachine.addTransition(State.SELECT_NEXT_PLAYER, Trigger.DO_START_PLAYER, FiniteStateMachine<State, Trigger>.ALWAYS, delegate {
				actionStartPlayer();
			}, State.DRAW_CARDS);
			
			stateMachine.addTransition(State.SELECT_NEXT_PLAYER, Trigger.DO_END, FiniteStateMachine<State, Trigger>.ALWAYS, delegate {}, State.END);
			
			
			// START
			stateMachine.addTransition(State.START, Trigger.DO_START, FiniteStateMachine<State, Trigger>.ALWAYS, delegate {}, State.SELECT_NEXT_PLAYER);
        }
		
		/// <summary>
		/// In the winning case, the cards move from the deck to the side hand and the win is shown.
		/// The player must then pick exactly one of them (min 1, max 1).
		/// </summary>
		protected void actionInitiateChoseGoldgrubeCards() {
			game.output.moveCards(activePlayer, cardsToCheckCosts.cards, OutputCardPositions.DECK, OutputCardPositions.SIDEHAND, delegate {
				game.output.goldgrubeWin (activePlayer, true, delegate {
					requestFromActivePlayerChooseCards(Player.ChoseCardType.WinKeep, 1, 1, cardsToCheckCosts.cards.AsReadOnly());
				}, true);
			}, true);
		}
		
		
		protected void actionDiscardShownCards() {
			game.output.moveCards(activePlayer, cardsToCheckCosts.cards, OutputCardPositions.SIDEHAND, OutputCardPositions.TRASH, delegate {
				game.deck.discardCards(cardsToCheckCosts.cards);
			}, true);
		}
		
		/// <summary>
		/// Throws unless exactly four cards come back, so the cost check and the display always
		/// work on four cards.
		/// </summary>
		protected void actionGoldgrube() {
			int constGoldgrubeCardDraw = 4;
			cardsToCheckCosts = new ListCardCollection(game.deck.drawCards(constGoldgrubeCardDraw, game.random));
			if (cardsToCheckCosts.cards.Count != constGoldgrubeCardDraw)
				throw new Exception("wrong card count");
		}
		
		/// <summary>
		/// The losing case uses the same display path, but sends a Show request with zero cards to
		/// pick, so the player can only acknowledge.
		/// </summary>
		protected void actionShowGoldgrubeCards() {
			game.output.moveCards(activePlayer, cardsToCheckCosts.cards, OutputCardPositions.DECK, OutputCardPositions.SIDEHAND, delegate {
				game.output.goldgrubeWin (activePlayer, false, delegate {
					requestFromActivePlayerChooseCards(Player.ChoseCardType.Show, 0, 0, cardsToCheckCosts.cards.AsReadOnly());
				}, true);
			}, true);
		}
		
		
		/// <summary>
		/// If cardsToDraw is zero or negative, nothing is drawn and the machine continues at once.
		/// Otherwise the drawn cards join the hand only after their move animation ends.
		/// </summary>
		protected void actionDrawCards() {
			// draw cards according to data
			if (data.cardsToDraw > 0) {
				List<Card> cards = game.deck.drawCards (data.cardsToDraw, game.random);
				game.output.moveCards(activePlayer, cards, OutputCardPositions.DECK, OutputCardPositions.HAND, delegate {
					// place them in player's hand
					activePlayer.hand.cards.AddRange(cards);
					stateMachine.notifyTrigger (Trigger.DO_CONTINUE);
				}, true);
			} else {
				stateMachine.notifyTrigger (Trigger.DO_CONTINUE);
			}
		}
		
        protected bool isGoldgrubeActive() 
		{
            return data.isGoldgrubeActive;
        }
        
        /// <summary>
        /// True when no two of the drawn cards share a cost.
        /// </summary>
        protected bool isGoldgrubeDistinctCosts() {
			int uniqueValues = cardsToCheckCosts.countNumberOfDistinctCosts();
			return uniqueValues == cardsToCheckCosts.cards.Count; // only distinct cards
		}
		
		/// <summary>
		/// The queue holds the first player, then otherPlayers in their given order. The first
		/// player gets privilege 1, or 2 with the Bibliothek, and everyone else gets 0.
		/// </summary>
		protected void actionStart() {
			int priviledgeValue = 1;
			if (isBibliothekActive)
                priviledgeValue++;
			
			queuedPlayers.Clear();
			queuedPlayers.Add(new PlayerWithParameters(firstPlayer, priviledgeValue));
            foreach (Player player in otherPlayers)
            {
                queuedPlayers.Add(new PlayerWithParameters(player, 0));
			}
			
			game.output.firstPlayerInPhase (firstPlayer, Effect.Phase.Goldsucher, delegate {
				stateMachine.notifyTrigger (Trigger.DO_START);
			}, true);
		}
		
		protected void actionStartPlayer() {
			// give player 'goldsucher' power
			activePlayer.playArea.visit(delegate(Card card) {
				card.effect.executePhaseGoldsucher(activePlayer, card, data);
			});
		}
		
		/// <summary>
		/// Takes one player from the front of the queue per call, and the privilege value becomes
		/// that player's Data constructor argument. An empty queue sends DO_END instead.
		/// </summary>
		protected void actionSelectionNextPlayer() {
			resetPlayArea(activePlayer);
				
			if (queuedPlayers.Count > 0) {
				PlayerWithParameters item = queuedPlayers[0];
				activePlayer = item.player;
				data = new PhaseGoldsucher.Data(item.priviledgeValue);
	            queuedPlayers.RemoveAt(0);
	            stateMachine.notifyTrigger (Trigger.DO_START_PLAYER);
			} 
			else
			{
				stateMachine.notifyTrigger (Trigger.DO_END);
			}
		}
		

		/// <summary>
		/// The machine must be in START before actionStart runs, because actionStart's callback
		/// sends DO_START.
		/// </summary>
		public override void start ()
		{
			stateMachine.start (State.START);
			actionStart ();
		}
		
		/// <summary>
		/// Both Goldgrube states use this; whichever one is current takes the DO_CHOOSE_CARDS
		/// transition.
		/// </summary>
		protected override void _triggerChoseCardResult(IList<Card> chosenCards, SpecialAction specialAction)
        {
            this.chosenCards = chosenCards;
			stateMachine.notifyTrigger(Trigger.DO_CHOOSE_CARDS);
		}
		
		public override void fromHashtable (Hashtable t, Game game)
		{
			base.fromHashtable (t, game);
            stateMachine.loadState(FiniteStateMachine<State, Trigger>.Memento.unserializeFromString(t["fsm"].ToString()));
			// The "data" key is only a presence marker, and the values sit in separate keys. The
			// saved cardsToDraw goes to the same constructor that otherwise receives the privilege
			// value.
			if (t["data"] != null)
			{
				data = new PhaseGoldsucher.Data(JsonUtils.intFromJsonData(t["data_cardsToDraw"]));
				data.isGoldgrubeActive = (bool) t["data_isGoldgrubeActive"];
			}
			else
				data = null;
			chosenCards = JsonUtils.cardsFromJsonData(game, t["chosenCards"]);
			cardsToCheckCosts = t["cardsToCheckCosts"] != null ? new ListCardCollection(JsonUtils.cardsFromJsonData(game, t["cardsToCheckCosts"])) : null;
		}
		
		public override void toHashtable (Hashtable t)
		{
			base.toHashtable (t);
			// These key names must match the ones read in fromHashtable.
			t ["fsm"] = stateMachine.saveState().serializeToString();
			if (data != null)
			{
				t ["data"] = 1;
				t["data_cardsToDraw"] = data.cardsToDraw;
				t["data_isGoldgrubeActive"] = data.isGoldgrubeActive;
			}
			else
				t ["data"] = null;
			t ["chosenCards"] = JsonUtils.cardsToJsonData(chosenCards);
			t ["cardsToCheckCosts"] = JsonUtils.cardsToJsonData(cardsToCheckCosts != null ? cardsToCheckCosts.cards : null);
		}
	}
}
