/*
 * Runs the Haendler phase as a state machine. It switches to the next price table and shows it,
 * then serves queued players one at a time. For each player, play-area card effects adjust a
 * per-player Data, and cards that pass isFullProductionCard are collected. If there are any, the
 * player picks up to amountToSell of them. Each sold card's top card is discarded, and the prices
 * for their colors plus the Data bonuses set how many cards are drawn into the hand. When the
 * queue empties, the prices are hidden and the phase ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;


namespace sanjuan
{
    public class FSMHaendler : FSMPhase
	{
	    /// <summary>
	    /// The explicit numbers are what the constructor's casts turn into ints and back.
	    /// </summary>
	    public enum State
		{
			CHECK_FOR_GOODS = 0,
			END = 1,
			SELECT_NEXT_PLAYER = 2,
			SELL_GOODS = 3,
			START = 4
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
		/// Built per player from the queued privilege value, then changed by that player's card
		/// effects.
		/// </summary>
		protected PhaseHaendler.Data data;
		/// <summary>
		/// Play-area cards that pass isFullProductionCard, set in actionStartPlayer; these are the
		/// candidates offered for sale.
		/// </summary>
		protected List<Card> cardsWithStuffToSell;
		/// <summary>
		/// The chosen cards of the current sale, also handed to the output call that draws the new
		/// cards.
		/// </summary>
		protected IList<Card> soldGoodsFromHere;
		protected IList<Card> chosenCards;
		
		public FSMHaendler (int numberThisRound, Game game, Player firstPlayer, List<Player> otherPlayers, bool isBibliothekActive)
            : base(numberThisRound, game, firstPlayer, otherPlayers, isBibliothekActive)
		{
            FiniteStateMachine<State, Trigger>.castStateEnum2Int = x => (int) x;
            FiniteStateMachine<State, Trigger>.castStateInt2Enum = x => (State) x;
            FiniteStateMachine<State, Trigger>.castTriggerEnum2Int = x => (int) x;
            FiniteStateMachine<State, Trigger>.castTriggerInt2Enum = x => (Trigger)x;

			// CHECK_FOR_GOODS
			stateMachine.addStateEnterAction (State.CHECK_FOR_GOODS, delegate {
				stateMachine.notifyTrigger (Trigger.DO_CONTINUE);
			});
			stateMachine.addTransition(State.CHECK_FOR_GOODS, Trigger.DO_CONTINUE, delegate { return isSellable(); }, delegate { }, State.SELL_GOODS);
			stateMachine.addTransition(State.CHECK_FOR_GOODS, Trigger.DO_CONTINUE, delegate { return !isSellable(); }, delegate { }, State.SELECT_NEXT_PLAYER);
			
			
			// SELL_GOODS
			stateMachine.addStateEnterAction (State.SELL_GOODS, actionInitiateSellGoods);
			
			stateMachine.addTransition(State.SELL_GOODS, Trigger.DO_CHOOSE_CARDS, FiniteStateMachine<State, Trigger>.ALWAYS,
				delegate{
					// Each sold card pays the current price table's price for its own color, while
					// the card lying on top of it is discarded.
					soldGoodsFromHere = chosenCards;
					
					int gotMoney = 0;
					foreach (Card stuffCard in soldGoodsFromHere) {
						// sell goods, discard the good card lying on top
						Card blackmarketCard = stuffCard.cardOnTop;
						stuffCard.cardOnTop = null;
						this.game.deck.discardCard (blackmarketCard);
						
						int receivedMoney = this.game.getCurrentPriceTable().getPrice(stuffCard.color);
						gotMoney += receivedMoney;
					}
					
					// For example, two goods priced 1 and 2, with priceAdditionOnOneCard 1, a
					// threshold of 2 and drawCountAdditionalCards 1, give 1+2+1+1 = 5 cards.
					if (soldGoodsFromHere.Count > 0)
					{
						gotMoney += data.priceAdditionOnOneCard;
					}
					
					// With a threshold of 0, this branch also runs when nothing was sold.
					if (soldGoodsFromHere.Count >= data.drawCountAdditionalCardsConditionMinSellCount)
					{
						// draw cards according to data
						gotMoney += data.drawCountAdditionalCards;
						activateInfluencers(data.drawCountAdditionalCardsInfluencers);
					}
					// With no money the transition is not held and goes straight on. Otherwise it
					// waits for the draw animation, after which the cards join the hand.
					if (gotMoney > 0)
					{
						stateMachine.interruptStateChange();
						List<Card> cards = this.game.deck.drawCards(gotMoney, this.game.random);
						this.game.output.drawCardsToHandAndRemoveResources(activePlayer, cards, soldGoodsFromHere, delegate {
							activePlayer.hand.cards.AddRange(cards);
							stateMachine.continueStateChange ();
						}, true);
					}
				}, State.SELECT_NEXT_PLAYER);
			
			
			// SELECT_NEXT_PLAYER
			stateMachine.addStateEnterAction (State.SELECT_NEXT_PLAYER, delegate {
					actionSelectionNextPlayer();
				});
				
				stateMachine.addTransition(State.SELECT_NEXT_PLAYER, Trigger.DO_START_PLAYER, FiniteStateMachine<State, Trigger>.ALWAYS, delegate {
					actionStartPlayer();
				}, State.CHECK_FOR_GOODS);
			
			stateMachine.addTransition(State.SELECT_NEXT_PLAYER, Trigger.DO_END, FiniteStateMachine<State, Trigger>.ALWAYS, delegate {}, State.END);
			
			
			// END
			stateMachine.addStateEnterAction (State.END, delegate {
				actionEnd();
			});
			
			
			// START
			
			stateMachine.addTransition(State.START, Trigger.DO_START, FiniteStateMachine<State, Trigger>.ALWAYS, delegate {}, State.SELECT_NEXT_PLAYER);
        }
		
		protected void actionInitiateSellGoods() {
			// The player may pick none; a negative amountToSell is clamped to a maximum of 0.
			requestFromActivePlayerChooseCards(Player.ChoseCardType.Sell, 0, Math.Max(0, data.amountToSell), cardsWithStuffToSell.AsReadOnly());
		}
		
		protected bool isSellable() {
			return cardsWithStuffToSell.Count > 0;
		}
		
		protected void actionStart() {
			// The first player gets 2, or 3 with the Bibliothek, and all others get 1. This value
			// becomes each player's Data constructor argument.
			int priviledgeValue = 2;
			if (isBibliothekActive)
                priviledgeValue++;
			
			queuedPlayers.Clear();
			queuedPlayers.Add(new PlayerWithParameters(firstPlayer, priviledgeValue));
            foreach (Player player in otherPlayers)
            {
                queuedPlayers.Add(new PlayerWithParameters(player, 1));
			}
		
			// The price table is switched once per phase, before anyone sells, so every sale in
			// this phase reads the same table.
			game.switchToNextPriceTable();
			PriceTable pt = game.getCurrentPriceTable();
			game.output.showPrices(pt, delegate {
				game.output.firstPlayerInPhase (firstPlayer, Effect.Phase.Haendler, delegate {
					stateMachine.notifyTrigger(Trigger.DO_START);
				}, true);
			}, true);
		}
		
		protected void actionStartPlayer() {
			// find sell-able cards
			activePlayer.playArea.visit(delegate(Card card) {
				card.effect.executePhaseHaendler(activePlayer, card, data);
			});
			// The list is computed after the effects run, because the CHECK_FOR_GOODS guard and
			// the sell request both read it.
			cardsWithStuffToSell = activePlayer.playArea.cards.Where(c => c.isFullProductionCard()).ToList();
		}
		
		protected void actionSelectionNextPlayer() {
			resetPlayArea(activePlayer);
				
			if (queuedPlayers.Count > 0) {
				PlayerWithParameters item = queuedPlayers[0];
				activePlayer = item.player;
				data = new PhaseHaendler.Data(item.priviledgeValue);
	            queuedPlayers.RemoveAt(0);
	            stateMachine.notifyTrigger (Trigger.DO_START_PLAYER);
			} 
			else
			{
				// The prices are hidden before DO_END is sent, so END is entered only after the
				// hide callback.
				game.output.hidePrices (delegate {
					stateMachine.notifyTrigger (Trigger.DO_END);
				}, true);
			}
		}
		

		/// <summary>
		/// The machine must be in START before actionStart runs, because actionStart's final
		/// callback sends DO_START.
		/// </summary>
		public override void start ()
		{
			stateMachine.start (State.START);
			actionStart ();
		}
		
		/// <summary>
		/// The selection is stored before the trigger fires, because the SELL_GOODS transition
		/// reads chosenCards.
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
			// The saved amountToSell goes to the constructor that otherwise takes the privilege
			// value, and the other three fields are set after it.
			if (t["data"] != null)
			{
				data = new PhaseHaendler.Data(JsonUtils.intFromJsonData(t["data_amountToSell"]));
				data.priceAdditionOnOneCard = JsonUtils.intFromJsonData(t["data_priceAdditionOnOneCard"]);
				data.drawCountAdditionalCards = JsonUtils.intFromJsonData(t["data_drawCountAdditionalCards"]);
				data.drawCountAdditionalCardsConditionMinSellCount = JsonUtils.intFromJsonData(t["data_drawCountAdditionalCardsConditionMinSellCount"]);
			}
			else
				data = null;
			cardsWithStuffToSell = JsonUtils.cardsFromJsonData(game, t["cardsWithStuffToSell"]);
			soldGoodsFromHere = JsonUtils.cardsFromJsonData(game, t["soldGoodsFromHere"]);
			chosenCards = JsonUtils.cardsFromJsonData(game, t["chosenCards"]);
		}
		
		public override void toHashtable (Hashtable t)
		{
			base.toHashtable (t);
			// These key names must match the ones read in fromHashtable.
			t ["fsm"] = stateMachine.saveState().serializeToString();
			if (data != null)
			{
				t ["data"] = 1;
				t["data_amountToSell"] = data.amountToSell;
				t["data_priceAdditionOnOneCard"] = data.priceAdditionOnOneCard;
				t["data_drawCountAdditionalCards"] = data.drawCountAdditionalCards;
				t["data_drawCountAdditionalCardsConditionMinSellCount"] = data.drawCountAdditionalCardsConditionMinSellCount;
			}
			else
				t ["data"] = null;
			t ["cardsWithStuffToSell"] = JsonUtils.cardsToJsonData(cardsWithStuffToSell);
			t ["soldGoodsFromHere"] = JsonUtils.cardsToJsonData(soldGoodsFromHere);
			t ["chosenCards"] = JsonUtils.cardsToJsonData(chosenCards);
		}
	}
}
