/*
 * Runs one builder phase as a finite state machine: each queued player in turn picks a building,
 * optionally a crane target to build over, then payment cards, after which two draw bonuses are
 * checked before the next player starts. The constructor wires states to enter actions and guarded
 * trigger transitions; the action methods ask the player or the output for something and later
 * fire a trigger from a callback, which moves the machine on. The fields are soft state shared
 * between states, such as the building to build, the crane target and the chosen cards, and the
 * save and load methods store and restore them. Calling start() first enters START and then queues
 * the players.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace sanjuan
{
	//FSM WORKING WITH PHASEBAUMEISTER
	//
	//ACTIONS which need independence to the original state
	//must run asynchron(later via Coroutine)
	//WHY? because from within the OnEnterState function
	//no other state function can be started or I need to be able to manipulated the stack

	//State.START
	//
	// Input:
	// - PRE:	NONE
	// 
	// Output

	//State.SELECT_NEXT_PLAYER: select building or stop
	//
	// Input:
	// - PRE:	NONE
	// 
	// Output:
	// - POST:	NONE

	//State.SELECT_BUILDING
	//
	// Input:
	// - PRE:	activePlayer should be set (activePlayer.id)
	// 
	// Output:
	// - POST:	"chosenCards"
	// - POST:	"chosenSpecialAction"
	// - POST:	buildMe set (if building was selected)
	// - POST:	data reset and recalculated

	//Some Action to calculate what a player can build
	//
	// Input:
	// - PRE:	activePlayer should be set (activePlayer.id)
	// 
	// Output:
	// - POST:	buildableBuildings set

	//The Action to start the selection
	//
	// Input:
	// - PRE:	buildableBuildings should be set
	// 
	// Output:
	// - POST:	"chosenCards"
	// - POST:	"chosenSpecialAction"

	//State.SELECT_PAYMENT
	//
	// Input:
	// - PRE:	activePlayer should be set (activePlayer.id)
	// - PRE:	data should be set (data_*)
	// 
	// Output:
	// - POST:	"chosenCard"
	// - POST:	buildMe should be set (buildMe_Id)
	// - POST:	selectedCardsToPayWith should be set (selectedCardsToPayWith_Ids)
	// - POST:	activePlayer is the same as above (activePlayer_Id)
	public class FSMBaumeister : FSMPhase
	{
		/// <summary>
		/// States of one builder phase; after paying, the path is CHECK_SCHREINEREI, then
		/// CHECK_ARMENHAUS, then SELECT_NEXT_PLAYER, each check state going through its DRAW_CARDS
		/// state only when its bonus applies.
		/// </summary>
		public enum State
		{
			ARMENHAUS_DRAW_CARDS,
			END,
			SCHREINEREI_DRAW_CARDS,
			SELECT_BUILDING,
			SELECT_OVERBUILD_BUILDING,
			SELECT_BUILDING_AGAIN_WITH_CRANE,
			SELECT_NEXT_PLAYER,
			SELECT_PAYMENT,
			CHECK_ARMENHAUS,
			CHECK_SCHREINEREI,
			START,
			PAY,
		}
		/// <summary>
		/// Triggers fired by the action callbacks and by _triggerChoseCardResult; every card choice
		/// arrives as DO_CHOOSE_CARDS, and the guards on the current state's transitions decide
		/// where it leads.
		/// </summary>
		public enum Trigger
		{
			DO_CONTINUE,
			DO_NEXT_STEP,
			DO_END,
			DO_START,
			DO_START_PLAYER,
			DO_CANCEL,
			DO_CHOOSE_CARDS,
		}
		//data_*
		protected PhaseBaumeister.Data data = null;
		//buildableBuildings
		protected List<Card> buildableBuildings = null;
		//buildMe
		protected Card buildMe = null;
		//overbuildThis
		protected Card overbuildThis = null;
		//useForPayment
		protected List<Card> useForPayment = null;
		//effectiveCost
		protected int effectiveCost;
		//selectedCardsToPayWith
		protected IList<Card> selectedCardsToPayWith = null;

		//chosenCards
		//
		// wird von außen hereingereicht
		protected IList<Card> chosenCards = null;
		//chosenSpecialAction
		//
		// wird von außen hereingereicht
		protected SpecialAction chosenSpecialAction;

		/// <summary>
		/// Its current state is saved as the "fsm" entry by toHashtable and restored by
		/// fromHashtable.
		/// </summary>
		private FiniteStateMachine<State,Trigger> stateMachine = new FiniteStateMachine<State,Trigger>();

	public FSMBaumeister(int numberThisRound,Game game,Player firstPlayer,List<Player> otherPlayers,bool isBibliothekActive) : base(numberThisRound,game,firstPlayer,otherPlayers,isBibliothekActive)
		{
			// These cast delegates are set through the type name, so they are shared by every
			// FiniteStateMachine<State,Trigger> and are set again each time a phase is
			// constructed.
			FiniteStateMachine<State,Trigger>.castStateEnum2Int = (x)=>{return (int) x;};
			FiniteStateMachine<State,Trigger>.castStateInt2Enum = (x)=>{return (State) x;};
			FiniteStateMachine<State,Trigger>.castTriggerEnum2Int = (x)=>{return (int) x;};
			FiniteStateMachine<State,Trigger>.castTriggerInt2Enum = (x)=>{return (Trigger) x;};

			// START only waits for DO_START, which actionStart fires from the callback of the
			// first-player output.
			stateMachine.addTransition(
				State.START,
				Trigger.DO_START,FiniteStateMachine<State,Trigger>.ALWAYS,()=>{/* empty */},
				State.SELECT_NEXT_PLAYER
			);
			
			//actionSelectionNextPlayer()
			stateMachine.addStateEnterAction(State.SELECT_NEXT_PLAYER,()=>{
				// Either starts the next queued player or ends the phase when the queue is empty.
				actionSelectionNextPlayer();
			});

			// actionStartPlayer recalculates the new player's data before SELECT_BUILDING's enter
			// action reads it.
			stateMachine.addTransition(
				State.SELECT_NEXT_PLAYER,
				Trigger.DO_START_PLAYER,FiniteStateMachine<State,Trigger>.ALWAYS,()=>{actionStartPlayer();},
				State.SELECT_BUILDING
			);
			stateMachine.addTransition(
				State.SELECT_NEXT_PLAYER,
				Trigger.DO_END,FiniteStateMachine<State,Trigger>.ALWAYS,()=>{/* empty */},
				State.END
			);

			// Reached after a crane target was picked; buildable cards are recalculated so that
			// the target's cost counts towards the budget.
			stateMachine.addStateEnterAction(State.SELECT_BUILDING_AGAIN_WITH_CRANE,()=>{
				actionCalculateBuildableBuildings();
				actionInitiateSelectBuildingWithCrane();
			});

			// regulär gewählt
			stateMachine.addTransition(
				State.SELECT_BUILDING_AGAIN_WITH_CRANE,
				Trigger.DO_CHOOSE_CARDS,() => {return this.chosenSpecialAction == SpecialAction.NOTHING && chosenCards.Count > 0;},() => {
					buildMe = null;
					if(chosenCards.Count>0) {
						buildMe = chosenCards[0];
					}
				},
				State.SELECT_PAYMENT
			);
			// oder zur Methode zurückgekehrt
			stateMachine.addTransition(
				State.SELECT_BUILDING_AGAIN_WITH_CRANE,
				Trigger.DO_CHOOSE_CARDS,() => {return this.chosenSpecialAction == SpecialAction.BACK;},() => {
					// BACK returns to the crane target selection, where a different building can
					// be picked.
					buildMe = null;
				},
				State.SELECT_OVERBUILD_BUILDING
			);
			// external: nothing selected
			stateMachine.addTransition(
				State.SELECT_BUILDING_AGAIN_WITH_CRANE,
				Trigger.DO_CHOOSE_CARDS, () => { return chosenCards.Count == 0; }, () => {
					// Choosing nothing ends this player's turn without building.
					buildMe = null;
					},
				State.SELECT_NEXT_PLAYER
			);

			// On entry the player's data is rebuilt, any crane target is dropped, the buildable
			// list is refreshed and the choice is requested, so BACK from the crane or payment
			// steps starts cleanly.
			stateMachine.addStateEnterAction(State.SELECT_BUILDING,()=>{
				recalculateActivePlayersData();
				actionResetOverbuild();
				actionCalculateBuildableBuildings();
				actionInitiateSelectBuilding();
				// Color-reduction influencers are cleared here and set again only in
				// actionInitiateSelectPayment when the chosen building's color has a reduction.
				foreach(var influencer in data.additionalCostReductionPerColorInfluencers) {
					influencer.isInfluencingCurrentSituation = false;
				}
			});
			
			// regulär gewählt
			stateMachine.addTransition(
				State.SELECT_BUILDING,
				Trigger.DO_CHOOSE_CARDS, () => { return this.chosenSpecialAction == SpecialAction.CRANE; }, () => {
					// Choosing the crane special action goes to the selection of a building to
					// build over instead of building.
					buildMe = null;
				},
				State.SELECT_OVERBUILD_BUILDING
			);
			// regulär gewählt
			stateMachine.addTransition(
				State.SELECT_BUILDING,
				Trigger.DO_CHOOSE_CARDS,() => {return chosenCards.Count>0;},() => {
					buildMe = null;
					if(chosenCards.Count>0) {
						buildMe = chosenCards[0];
					}
				},
				State.SELECT_PAYMENT
			);
			// external: nothing selected
			stateMachine.addTransition(
				State.SELECT_BUILDING,
				Trigger.DO_CHOOSE_CARDS, () => { return chosenCards.Count == 0; }, () => {
				},
				State.SELECT_NEXT_PLAYER
			);

			stateMachine.addStateEnterAction(State.SELECT_OVERBUILD_BUILDING,()=>{
				actionCrane();
			});
			// The player picked exactly one building to build over (actionCrane asks for 1 to 1
			// cards).
			stateMachine.addTransition(
				State.SELECT_OVERBUILD_BUILDING,
				Trigger.DO_CHOOSE_CARDS, () => { return this.chosenSpecialAction == SpecialAction.NOTHING; }, () => {
					overbuildThis = chosenCards.First();
					// The building to be replaced stops counting as influencing, and data is
					// recalculated without its effect, so for example a Bibliothek being built
					// over no longer adds privilege.
					overbuildThis.isInfluencingCurrentSituation = false;
					recalculateActivePlayersData(overbuildThis); // now we know what must be ignored
				},
				State.SELECT_BUILDING_AGAIN_WITH_CRANE
			);
			stateMachine.addTransition(
				State.SELECT_OVERBUILD_BUILDING,
				Trigger.DO_CHOOSE_CARDS, () => { return this.chosenSpecialAction == SpecialAction.BACK; }, () => {
				},
				State.SELECT_BUILDING
			);

			stateMachine.addStateEnterAction(State.SELECT_PAYMENT,()=>{
				actionInitiateSelectPayment();
			});
			// BACK from payment returns to SELECT_BUILDING, whose enter action also clears any
			// crane target.
			stateMachine.addTransition(
				State.SELECT_PAYMENT,
				Trigger.DO_CHOOSE_CARDS, () => { return this.chosenSpecialAction == SpecialAction.BACK ; }, () => {
				},
				State.SELECT_BUILDING
			);
			
			// If the chosen payment holds more goods than allowed, the player stays in
			// SELECT_PAYMENT and is asked again.
			stateMachine.addTransition(
				State.SELECT_PAYMENT,
				Trigger.DO_CHOOSE_CARDS, () => { return !isPaymentValid(chosenCards); }, () => {
					actionInitiateSelectPayment();
				},
				State.SELECT_PAYMENT
			);
			stateMachine.addTransition(
				State.SELECT_PAYMENT,
				Trigger.DO_CHOOSE_CARDS, () => { return isPaymentValid(chosenCards); }, () => {
					// The accepted payment is kept for actionPay, which runs on entering PAY.
					selectedCardsToPayWith = chosenCards.toList();
				},
				State.PAY
			);
			
			stateMachine.addStateEnterAction(State.PAY,()=>{
				actionPay();
			});
			stateMachine.addTransition(
				State.PAY,
				Trigger.DO_CONTINUE,FiniteStateMachine<State,Trigger>.ALWAYS,()=>{/* dummy */},
				State.CHECK_SCHREINEREI
			);
			
			// The enter action fires DO_NEXT_STEP right away, so the guard below is decided in the
			// same step.
			stateMachine.addStateEnterAction(State.CHECK_ARMENHAUS,()=>{
				// prevent one frame build up
				stateMachine.notifyTrigger(Trigger.DO_NEXT_STEP);
			});
			// The two guards are complements of each other, so exactly one of these transitions
			// applies.
			stateMachine.addTransition(
				State.CHECK_ARMENHAUS,
				Trigger.DO_NEXT_STEP,() => { return isArmenhaus(); },()=>{/* dummy */},
				State.ARMENHAUS_DRAW_CARDS
			);
			stateMachine.addTransition(
				State.CHECK_ARMENHAUS,
				Trigger.DO_NEXT_STEP,() => { return !isArmenhaus(); },()=>{/* dummy */},
				State.SELECT_NEXT_PLAYER
			);
			
			stateMachine.addStateEnterAction(State.ARMENHAUS_DRAW_CARDS,()=>{
				actionArmenhaus();
			});
			stateMachine.addTransition(
				State.ARMENHAUS_DRAW_CARDS,
				Trigger.DO_CONTINUE,FiniteStateMachine<State,Trigger>.ALWAYS,()=>{/* dummy */},
				State.SELECT_NEXT_PLAYER
			);
			
			// As with CHECK_ARMENHAUS, the check is decided at once by firing DO_NEXT_STEP from
			// the enter action.
			stateMachine.addStateEnterAction(State.CHECK_SCHREINEREI,()=>{
				// required to prevent a one frame build up
				stateMachine.notifyTrigger(Trigger.DO_NEXT_STEP);
			});
			
			// The two guards are complements of each other, so exactly one of these transitions
			// applies.
			stateMachine.addTransition(
				State.CHECK_SCHREINEREI,
				Trigger.DO_NEXT_STEP,() => { return isSchreinerei(); },()=>{/* dummy */},
				State.SCHREINEREI_DRAW_CARDS
			);
			stateMachine.addTransition(
				State.CHECK_SCHREINEREI,
				Trigger.DO_NEXT_STEP,() => { return !isSchreinerei(); },()=>{/* dummy */},
				State.CHECK_ARMENHAUS
			);
			
			stateMachine.addStateEnterAction(State.SCHREINEREI_DRAW_CARDS,()=>{
				actionSchreinerei();
			});
			stateMachine.addTransition(
				State.SCHREINEREI_DRAW_CARDS,
				Trigger.DO_CONTINUE,FiniteStateMachine<State,Trigger>.ALWAYS,()=>{/* dummy */},
				State.CHECK_ARMENHAUS
			);
			
			// actionEnd is defined by the base phase.
			stateMachine.addStateEnterAction(State.END,()=>{
				actionEnd();
			});
		}

		/// <summary>
		/// Draws the bonus cards when the player's hand is small enough; the hand is extended and
		/// DO_CONTINUE fired only in the output callback, so the move to the next player waits for
		/// it.
		/// </summary>
		protected void actionArmenhaus()
		{
			if(data.amountToDrawIfLessInHand>0) {
				activateInfluencers(data.amountToDrawIfLessInHandInfluencers);		
				List<Card> cards = game.deck.drawCards(data.amountToDrawIfLessInHand,game.random);

				game.output.moveCards(
					activePlayer,
					cards,
					OutputCardPositions.DECK,
					OutputCardPositions.HAND,
					()=>{
						activePlayer.hand.cards.AddRange(cards);
						stateMachine.notifyTrigger(Trigger.DO_CONTINUE);
					},
					really:true
				);
			} else {
				// With nothing to draw the trigger still has to fire, or the machine would stay in
				// ARMENHAUS_DRAW_CARDS.
				stateMachine.notifyTrigger(Trigger.DO_CONTINUE);
			}
		}

		protected bool isCraneAvailable()
		{
			return data.isCraneAvailable;			
		}

		/// <summary>
		/// Offers every card in the play area except crane cards as a target to build over, exactly
		/// one card, with BACK as the only special action.
		/// </summary>
		protected void actionCrane()
		{
				// list buildings that can be overbuild
				var buildings = activePlayer.playArea.cards.Where(c => c.type != CardDefinition.Type.Kran).ToList();

				// and let him choose
				requestFromActivePlayerChooseCards(
					Player.ChoseCardType.OverBuild,
					1,
					1,
					buildings.AsReadOnly(),
					new SpecialAction[] { SpecialAction.BACK }
				);
		}

		/// <summary>
		/// Draws one card for building a violet building; as in actionArmenhaus, the hand changes
		/// and the machine moves on only in the output callback.
		/// </summary>
		protected void actionSchreinerei()
		{
			activateInfluencers(data.amountToDrawIfVioletWasBuildInfluencers);
			List<Card> cards = game.deck.drawCards(1,game.random);

			game.output.moveCards(
				activePlayer,
				cards,
				OutputCardPositions.DECK,
				OutputCardPositions.HAND,
				()=>{
					activePlayer.hand.cards.AddRange(cards);
					stateMachine.notifyTrigger(Trigger.DO_CONTINUE);
				},
				really:true
			);
		}
		
		
		/// <summary>
		/// Pays for buildMe and puts it into the play area; a snapshot of the old hand is handed to
		/// the output along with the used cards and goods.
		/// </summary>
		protected void actionPay()
		{
			List<Card> oldPlayerHand = new List<Card>(activePlayer.hand.cards);

			// discard/reserve the payment cards; tucked goods are tucked under another card (but belong to the same player)
			List<Card> usedCards = new List<Card>();
			List<Card> usedGoods = new List<Card>();
			// A payment card that is a production building with a good pays with that good: the
			// card lying on it is discarded and the building stays. Any other payment card is a
			// hand card and is discarded from the hand.
			foreach(var paymentCard in selectedCardsToPayWith) {
				if(data.productionBuildingsWithGoodsForPayment.Contains(paymentCard)) {
					game.deck.discardCard(paymentCard.cardOnTop);
					paymentCard.cardOnTop = null;
					usedGoods.Add(paymentCard);
				} else {
					game.deck.discardCard(paymentCard);
					activePlayer.hand.cards.Remove(paymentCard);
					usedCards.Add(paymentCard);
				}
			}
			// The recorded cost is the number of cards actually paid, e.g. cost 4 with 2 in
			// reductions gives 2.
			buildMe.effectiveCosts = selectedCardsToPayWith.Count;
			// remove from hand!
			activePlayer.hand.cards.Remove(buildMe);

			if(overbuildThis!=null) {
				// The index is taken before the callback, so the new building takes the exact slot
				// of the one it replaces.
				int indexOfOverbuildThis = activePlayer.playArea.cards.FindIndex(c => c == overbuildThis);
				game.output.overBuildCard(
					activePlayer,
					buildMe, usedCards, usedGoods,
					overbuildThis,
					oldPlayerHand,
					()=>{
						// add building to playarea
						activePlayer.playArea.cards[indexOfOverbuildThis] = buildMe;
						game.deck.removeFromGame(overbuildThis);
						// A Kapelle built over keeps its points by adding the number of cards
						// below it to the player's crane total.
						if(overbuildThis.type == CardDefinition.Type.Kapelle) {
							activePlayer.victoryPointsOverbuildByCrane += overbuildThis.cardCountBelow;
						}
						stateMachine.notifyTrigger(Trigger.DO_CONTINUE);
					},
					really:true
				);
			} else {
				game.output.buildCard(
					activePlayer,
					buildMe, usedCards, usedGoods,
					oldPlayerHand,
					()=>{
						// add building to playarea
						activePlayer.playArea.cards.Add(buildMe);
						stateMachine.notifyTrigger(Trigger.DO_CONTINUE);						
					},
					really:true
				);
			}
		}

		/// <summary>
		/// Builds the payment offer and its cost; this needs buildMe and data to be set, and it
		/// throws when no building was chosen.
		/// </summary>
		protected void actionInitiateSelectPayment()
		{
			if(buildMe == null) {
				throw new Exception("its not possible to pay for nothing");
			}

			// list possible payments; (hand - buildMe) + productionBuildings with goods
			useForPayment = activePlayer.hand.filter((c) => {return c != buildMe;});
			if(data.maxGoodUsage>0) {
				if(data.productionBuildingsWithGoodsForPayment.Count>0) {
					useForPayment.AddRange(data.productionBuildingsWithGoodsForPayment);
				}
			}
			if(data.additionalCostReductionPerColor[buildMe.color] > 0) {
				activateInfluencers(data.additionalCostReductionPerColorInfluencers);
			}
			// The cost never goes below zero, e.g. cost 4, reduction 1 and a color reduction of 1
			// give 2; building over a cost-3 building then gives max(0, 2-3) = 0.
			effectiveCost = System.Math.Max(0,buildMe.cost-data.costReduction-data.additionalCostReductionPerColor[buildMe.color]);
			if(overbuildThis != null) {
				effectiveCost = System.Math.Max(0,effectiveCost-overbuildThis.cost);
			}
			// and let him choose amount of payment
			requestFromActivePlayerChooseCards(
				Player.ChoseCardType.PayWith,
				effectiveCost,
				effectiveCost,
				useForPayment.AsReadOnly(),
				new SpecialAction[] { SpecialAction.BACK }
			);
		}
		
		
		protected void actionResetOverbuild()
		{
			overbuildThis = null;
		}
		
		/// <summary>
		/// Unlike actionInitiateSelectBuilding it offers BACK instead of CRANE, and choosing zero
		/// cards is allowed.
		/// </summary>
		protected void actionInitiateSelectBuildingWithCrane()
		{
				// now list buildings that can be chosen
				// and let him choose
				requestFromActivePlayerChooseCards(
					Player.ChoseCardType.Build,
					0,
					1,
					buildableBuildings.AsReadOnly(),
					new SpecialAction[] { SpecialAction.BACK }
				);
		}
		
		protected void actionInitiateSelectBuilding()
		{
			// The crane action is offered only when an effect in the play area made it available.
			SpecialAction[] addSpecialActions = new SpecialAction[]{};
			if(isCraneAvailable()) {
				addSpecialActions = new SpecialAction[] { SpecialAction.CRANE };
			}
			// now list buildings that can be chosen
			// and let him choose
			requestFromActivePlayerChooseCards(
				Player.ChoseCardType.Build,
				0,
				1,
				buildableBuildings.AsReadOnly(),
				addSpecialActions
			);
		}

		
		/// <summary>
		/// Queues the first player and then the other players, each with privilege value 0, and
		/// fires DO_START once the output has shown the first player.
		/// </summary>
		protected void actionStart()
		{
			//init local
			//init the queue to iterate through all active players

			queuedPlayers.Clear();
			queuedPlayers.Add(new PlayerWithParameters(firstPlayer,0));
			foreach(var otherPlayer in otherPlayers) {
				queuedPlayers.Add(new PlayerWithParameters(otherPlayer,0));
			}
			game.output.firstPlayerInPhase(
				this.firstPlayer,
				Effect.Phase.Baumeister,
				()=>{
					stateMachine.notifyTrigger(Trigger.DO_START);
				},
				really:true
			);
		}

		/// <summary>
		/// The budget is the general cost reduction plus the most goods that may be used, plus the
		/// cost of a crane target; e.g. reduction 1, 1 good and a cost-2 target give 4.
		/// </summary>
		protected void actionCalculateBuildableBuildings()
		{
			int cost = data.costReduction;
			cost = cost + data.maxGoodUsage;
			if(overbuildThis != null) {
				cost = cost+overbuildThis.cost;
			}
			buildableBuildings = Rules.calculateBuildableCards(activePlayer,cost,data.additionalCostReductionPerColor);
			// When building over, cards of the same type as the target are removed from the
			// choice.
			if(overbuildThis != null) {
				// remove similar card from list because it can't draw an additional card
				buildableBuildings = buildableBuildings.Where((card) => { return card.type != overbuildThis.type;}).ToList() ;
			}
		}
		protected void actionStartPlayer()
		{
			//calculate new values for activePlayer
			//via effects
			recalculateActivePlayersData();
		}

		/// <summary>
		/// A fresh Data record starts from the given privilege value; card effects then add to it.
		/// </summary>
		protected void resetActivePlayersData(int priviledgeValue)
		{
			data = new PhaseBaumeister.Data(priviledgeValue);
		}
		/// <summary>
		/// Rebuilds data from the privilege value and the effects of the play area, leaving out
		/// ignoreThis so that a building being built over no longer counts.
		/// </summary>
		protected void recalculateActivePlayersData(Card ignoreThis = null)
		{
			//create record with default values
			bool isFirstPlayer = (activePlayer.id == firstPlayer.id);
			// The first player gets 1; with the Bibliothek bonus active and the Bibliothek not
			// being built over, 2.
			int priviledgeValue = 0;
			if(isFirstPlayer) {
				//for every blue card
				priviledgeValue++;

				// bibliothek bonus
				if(isBibliothekActive) {
					if(ignoreThis == null || ignoreThis.type != CardDefinition.Type.Bibliothek) {
						priviledgeValue++;
					}
				}
			}

			resetActivePlayersData(priviledgeValue);

			//execute each card within playarea with the record and update the values; 
			activePlayer.playArea.visit((card) => {
				if(ignoreThis==null || card.id != ignoreThis.id) {
					card.effect.executePhaseBaumeister(activePlayer,card,data,overbuildThis);
				}
			});
		}

		/// <summary>
		/// Resets the previous player's play area, then takes the player at the front of the queue
		/// and removes it; an empty queue ends the phase.
		/// </summary>
		protected void actionSelectionNextPlayer()
		{
			resetPlayArea(activePlayer);

			//IF player in queue then
			if(queuedPlayers.Count>0) {
				//dequeue
				PlayerWithParameters firstQueuedPlayer = queuedPlayers[0];
				this.activePlayer = firstQueuedPlayer.player;
				resetActivePlayersData(firstQueuedPlayer.priviledgeValue);
				queuedPlayers.RemoveAt(0);
				stateMachine.notifyTrigger(Trigger.DO_START_PLAYER);
			} else {
			//ELSE
				stateMachine.notifyTrigger(Trigger.DO_END);
			}
		}
		
		/// <summary>
		/// Only checks that no more goods than maxGoodUsage were chosen, e.g. with maxGoodUsage 1
		/// two goods are rejected; the number of cards is already fixed by the request.
		/// </summary>
		protected bool isPaymentValid(IList<Card> selectedCardsToPayWith)
		{
			var goodsAsCards = new ListCardCollection(selectedCardsToPayWith).filter((c) => {return data.productionBuildingsWithGoodsForPayment.Contains(c);});
			if(goodsAsCards.Count <= data.maxGoodUsage) {
				return true;
			}
			return false;
		}
		protected bool isBuildingSelected()
		{
			return buildMe != null;
		}

		protected bool isArmenhaus()
		{
			// True when the draw bonus exists and the hand holds at most
			// belowEqualThisAmountIsLess cards.
			return data.amountToDrawIfLessInHand>0 && !(activePlayer.countHandCards()> data.belowEqualThisAmountIsLess);
		}

		protected bool isSchreinerei()
		{
			// Reads buildMe, which is set on the way to PAY, the only path into CHECK_SCHREINEREI.
			return data.amountToDrawIfVioletWasBuild>0 && buildMe.color == CardDefinition.Color.Violet;
		}


		////////////////
		// interface //
		////////////////

		public override void start()
		{
			// The machine must be in START before actionStart, because the DO_START fired from its
			// callback is handled from START.
			stateMachine.start(State.START);
			actionStart();
		}

		///////////
		// hooks //
		///////////
		protected override void _triggerChoseCardResult(IList<Card> chosenCards,SpecialAction specialAction)
		{
			// The choice is stored before the trigger fires, because the guards and transition
			// actions read these fields.
			this.chosenCards = chosenCards;
			this.chosenSpecialAction = specialAction;
			stateMachine.notifyTrigger(Trigger.DO_CHOOSE_CARDS);
		}

		
		/////////////////////////////
		// save- and loadable game //
		/////////////////////////////
		public override void fromHashtable(Hashtable t,Game game)
		{
			base.fromHashtable(t,game);
			// The machine's state is restored first; the fields below are then set to match what
			// toHashtable wrote.
			stateMachine.loadState(FiniteStateMachine<State,Trigger>.Memento.unserializeFromString(t["fsm"].ToString()));
			
			// now these implementation specific soft state variables
			if(t["data"]!=null) {
				// The keys mirror toHashtable; the "data" entry only marks whether a record was
				// saved, and the influencer lists are not part of the saved data.
				data = new PhaseBaumeister.Data(JsonUtils.intFromJsonData(t["data_costReduction"]));
				data.additionalCostReductionPerColor = new Dictionary<CardDefinition.Color, int>();
				data.additionalCostReductionPerColor[CardDefinition.Color.Black] = JsonUtils.intFromJsonData(t["data_additionalCostReductionPerColor_Black"]);
				data.additionalCostReductionPerColor[CardDefinition.Color.Blue] = JsonUtils.intFromJsonData(t["data_additionalCostReductionPerColor_Blue"]);
				data.additionalCostReductionPerColor[CardDefinition.Color.Brown] = JsonUtils.intFromJsonData(t["data_additionalCostReductionPerColor_Brown"]);
				data.additionalCostReductionPerColor[CardDefinition.Color.Silver] = JsonUtils.intFromJsonData(t["data_additionalCostReductionPerColor_Silver"]);
				data.additionalCostReductionPerColor[CardDefinition.Color.White] = JsonUtils.intFromJsonData(t["data_additionalCostReductionPerColor_White"]);
				data.additionalCostReductionPerColor[CardDefinition.Color.Violet] = JsonUtils.intFromJsonData(t["data_additionalCostReductionPerColor_Violet"]);
				data.isCraneAvailable = (bool)t["data_isCraneAvailable"];
				data.amountToDrawIfVioletWasBuild = JsonUtils.intFromJsonData(t["data_amountToDrawIfVioletWasBuild"]);
				data.maxGoodUsage = JsonUtils.intFromJsonData(t["data_maxGoodUsage"]);
				data.amountToDrawIfLessInHand = JsonUtils.intFromJsonData(t["data_amountToDrawIfLessInHand"]);
				data.belowEqualThisAmountIsLess = JsonUtils.intFromJsonData(t["data_belowEqualThisAmountIsLess"]);

				data.productionBuildingsWithGoodsForPayment = JsonUtils.cardsFromJsonData(game,t["data_productionBuildingsWithGoodsForPayment"]);
			} else {
				data = null;
			}
			buildableBuildings = JsonUtils.cardsFromJsonData(game,t["buildableBuildings"]);
			buildMe = JsonUtils.cardFromJsonData(game,t["buildMe"]);
			overbuildThis = JsonUtils.cardFromJsonData(game,t["overbuildThis"]);
			useForPayment = JsonUtils.cardsFromJsonData(game,t["useForPayment"]);
			selectedCardsToPayWith = JsonUtils.cardsFromJsonData(game,t["selectedCardsToPayWith"]);
			effectiveCost = JsonUtils.intFromJsonData(t["effectiveCost"]);
			chosenCards = JsonUtils.cardsFromJsonData(game,t["chosenCards"]);
			chosenSpecialAction = (SpecialAction) JsonUtils.intFromJsonData(t["chosenSpecialAction"]);
		}

		/// <summary>
		/// Writes the machine state and all soft state fields; every key written here is read back
		/// by fromHashtable.
		/// </summary>
		public override void toHashtable(Hashtable t)
		{
			base.toHashtable(t);
			t["fsm"] = stateMachine.saveState().serializeToString();
			
			
			// now these implementation specific soft state variables

			if(data!=null) {
				t["data"] = 1;
				t["data_costReduction"] = data.costReduction;
				// Each of the six colors is written on its own key, so
				// additionalCostReductionPerColor must hold an entry for all six.
				t["data_additionalCostReductionPerColor_Black"] = data.additionalCostReductionPerColor[CardDefinition.Color.Black];
				t["data_additionalCostReductionPerColor_Blue"] = data.additionalCostReductionPerColor[CardDefinition.Color.Blue];
				t["data_additionalCostReductionPerColor_Brown"] = data.additionalCostReductionPerColor[CardDefinition.Color.Brown];
				t["data_additionalCostReductionPerColor_Silver"] = data.additionalCostReductionPerColor[CardDefinition.Color.Silver];
				t["data_additionalCostReductionPerColor_White"] = data.additionalCostReductionPerColor[CardDefinition.Color.White];
				t["data_additionalCostReductionPerColor_Violet"] = data.additionalCostReductionPerColor[CardDefinition.Color.Violet];
				t["data_isCraneAvailable"] = data.isCraneAvailable;
				t["data_maxGoodUsage"] = data.maxGoodUsage;
				t["data_amountToDrawIfVioletWasBuild"] = data.amountToDrawIfVioletWasBuild;
				t["data_amountToDrawIfLessInHand"] = data.amountToDrawIfLessInHand;
				t["data_belowEqualThisAmountIsLess"] = data.belowEqualThisAmountIsLess;

				t["data_productionBuildingsWithGoodsForPayment"] =JsonUtils.cardsToJsonData(data.productionBuildingsWithGoodsForPayment);
			} else {
				t["data"] = null;
			}
			t["buildableBuildings"] = JsonUtils.cardsToJsonData(buildableBuildings);
			t["buildMe"] = JsonUtils.cardToJsonData(buildMe);
			t["overbuildThis"] = JsonUtils.cardToJsonData(overbuildThis);
			t["useForPayment"] =  JsonUtils.cardsToJsonData(useForPayment);
			t["selectedCardsToPayWith"] =  JsonUtils.cardsToJsonData(selectedCardsToPayWith);
			t["effectiveCost"] = effectiveCost;
			t["chosenCards"] = JsonUtils.cardsToJsonData(chosenCards);
			// The special action is saved as its int value and cast back on load.
			t["chosenSpecialAction"] = (int) chosenSpecialAction;
		}
	}
}
