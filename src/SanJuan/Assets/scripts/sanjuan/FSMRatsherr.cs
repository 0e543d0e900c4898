using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace sanjuan
{
   /// <summary>
   /// @brief The finite state machine FSMSanJuan.State.RATSHERR.
   /// This phase draws cards from the deck.
   /// 
   /// \li State 1 START 
   /// \li State 2 SELECT_NEXT_PLAYER 
   /// \li State 3 CHECK 
   /// \li State 4 SHOW_CARDS 
   /// \li State 5 CHOSE_CARDS 
   /// \li State 6 END 
   /// \dot
   ///	digraph NextPlayerFSM { 
   ///	rankdir=LR; 
   ///	START [shape=box,color="#00ff00"]; 
   ///	SELECT_NEXT_PLAYER [shape=box]; 
   ///	CHECK [shape=box]; 
   ///	SHOW_CARDS [shape=box]; 
   ///	CHOSE_CARDS [shape=Mdiamond]; 
   ///	END [shape=doublecircle,color="#00ff00"]; 
   ///	START -> SELECT_NEXT_PLAYER [label="DO_START"]; 
   ///	SELECT_NEXT_PLAYER -> CHECK [label="DO_START_PLAYER"]; 
   ///	SELECT_NEXT_PLAYER -> END [label="DO_END"]; 
   ///	CHECK -> SHOW_CARDS [label="DO_CONTINUE"]; 
   ///	CHECK -> SELECT_NEXT_PLAYER [label="DO_CONTINUE"]; 
   ///	SHOW_CARDS -> CHOSE_CARDS [label="DO_CONTINUE"]; 
   ///	CHOSE_CARDS -> SELECT_NEXT_PLAYER [label="DO_CHOOSE_CARDS"]; 
   ///	} 
   /// \enddot
   /// </summary>
   public class FSMRatsherr : FSMPhase
   {
      /** @brief the states the finite state machine can consist in */
      public enum State
      {
         CHOSE_CARDS = 0,
         END = 1,
         SELECT_NEXT_PLAYER = 2,
         SHOW_CARDS = 3,
         CHECK = 4,
         START = 5
      }
      /** @brief the triggers of the finite state machine */
      public enum Trigger
      {
         DO_CONTINUE = 0,
         DO_END = 1,
         DO_START = 2,
         DO_START_PLAYER = 3,
         DO_CHOOSE_CARDS = 4
      }
      /* map of { state -> all transition x => state for each transition x} */
      private FiniteStateMachine<State, Trigger> stateMachine = new FiniteStateMachine<State, Trigger>();
      
      protected PhaseRatsherr.Data data;
      protected List<Card> pool; // drawn and maybe from hand
      private List<Card> drawnCards; // just drawn
      protected IList<Card> chosenCards; // chosen from those to keep

      /** @brief constructor resetting the FSM */
      public FSMRatsherr(int numberOfThisRound, Game game, Player firstPlayer, List<Player> otherPlayers, bool isBibliothekActive)
         : base(numberOfThisRound, game, firstPlayer, otherPlayers, isBibliothekActive)
      {
         // define the cast as necessary
         FiniteStateMachine<State, Trigger>.castStateEnum2Int = (x) => ((int)x);
         FiniteStateMachine<State, Trigger>.castStateInt2Enum = (x) => ((State)x);
         FiniteStateMachine<State, Trigger>.castTriggerEnum2Int = (x) => ((int)x);
         FiniteStateMachine<State, Trigger>.castTriggerInt2Enum = (x) => ((Trigger)x);

         // define the states of this finite state machine
         stateMachine.addTransition(State.START, Trigger.DO_START, FiniteStateMachine<State, FSMRatsherr.Trigger>.ALWAYS, delegate(){}, State.SELECT_NEXT_PLAYER);
         	
         stateMachine.addStateEnterAction(State.SELECT_NEXT_PLAYER,  () => actionSelectionNextPlayer());
         stateMachine.addTransition(State.SELECT_NEXT_PLAYER, Trigger.DO_START_PLAYER, FiniteStateMachine<State, Trigger>.ALWAYS, delegate() { actionStartPlayer(); }, State.CHECK);
         stateMachine.addTransition(State.SELECT_NEXT_PLAYER, Trigger.DO_END, FiniteStateMachine<State, Trigger>.ALWAYS, delegate() {}, State.END);

         // do what has been indented(check) and decide where to continue
         stateMachine.addStateEnterAction(State.CHECK, () => stateMachine.notifyTrigger(Trigger.DO_CONTINUE));
         stateMachine.addTransition(State.CHECK, Trigger.DO_CONTINUE, () => isDrawSomething(), delegate(){}, State.SHOW_CARDS);
         stateMachine.addTransition(State.CHECK, Trigger.DO_CONTINUE, () => !isDrawSomething(), delegate(){}, State.SELECT_NEXT_PLAYER);

         // wait for the user to see the cards drawn
         stateMachine.addStateEnterAction(State.SHOW_CARDS, () => actionInitiateShowCards());
         stateMachine.addTransition(State.SHOW_CARDS, Trigger.DO_CONTINUE, FiniteStateMachine<State, Trigger>.ALWAYS, 
                                       delegate() {}, State.CHOSE_CARDS);
         
         stateMachine.addStateEnterAction(State.CHOSE_CARDS, () => actionInitiateChoseCards());
         stateMachine.addTransition(State.CHOSE_CARDS, Trigger.DO_CHOOSE_CARDS, FiniteStateMachine<State, Trigger>.ALWAYS,
                                   delegate(){ foreach (var card in chosenCards) 
                                               { 
                                                 if (!activePlayer.hand.cards.Contains(card))
                                                 {
                                                    activePlayer.hand.cards.Add(card);
                                                 }
                                                 pool.Remove(card);
                                               } // chosen cards to Hand
                                               // for special animation reasons: suspend resuming the state machine after move animations
                                               stateMachine.interruptStateChange();
                                               this.game.output.moveCards(activePlayer, chosenCards, OutputCardPositions.SIDEHAND, OutputCardPositions.HAND, delegate(){
                                               this.game.output.moveCards(activePlayer, pool, OutputCardPositions.SIDEHAND, OutputCardPositions.TRASH, delegate(){
                                                      this.game.deck.discardCards(pool);
                                                      pool.Clear();
                                                      stateMachine.continueStateChange();
                                               }, true);}, true);}
                                   , State.SELECT_NEXT_PLAYER);         
         
         stateMachine.addStateEnterAction(State.END, () => actionEnd());
      }
      
      /** @brief checks if cards are to be drawn and kept  */
      protected bool isDrawSomething()
      {
         return data.cardsToDraw > 0 && data.cardsToKeep > 0;
      }

      /** @brief initiates the animation of showing cards being drawn */
      protected void actionInitiateShowCards()
      {
         drawnCards = game.deck.drawCards(data.cardsToDraw, game.random);
         
         pool = new List<Card>();
         var handCardCopyForAnimation = new List<Card>(activePlayer.hand.cards);
         if (data.isAllowedToDiscardFromHand)
         {
            // discard your hand when you only discard one - blue print
            pool.AddRange(activePlayer.hand.cards);
            data.cardsToKeep += activePlayer.hand.cards.Count;
            activePlayer.hand.cards.Clear();
         }
         pool.AddRange(drawnCards);
         game.output.moveCards(activePlayer, drawnCards, OutputCardPositions.DECK, OutputCardPositions.SIDEHAND,
                          delegate()
                         {
                            if (data.isAllowedToDiscardFromHand)
                            {
                               game.output.moveCards(activePlayer, handCardCopyForAnimation, OutputCardPositions.HAND, OutputCardPositions.SIDEHAND,
                                                     ()=>stateMachine.notifyTrigger(Trigger.DO_CONTINUE), true);
                            }
                            else
                            {
                               stateMachine.notifyTrigger(Trigger.DO_CONTINUE);
                            }
                         }, true);
      }
      
      /** @brief initiates asking the player which of the cards drawn shuld be kept */
      protected void actionInitiateChoseCards()
      {
         int amount = Math.Min(pool.Count, data.cardsToKeep);
         requestFromActivePlayerChooseCards(Player.ChoseCardType.Keep, amount, amount, pool.AsReadOnly(), new SpecialAction[]{});
      }
      
      /** @brief call back by when the player has specified which of the shown cards should be kept */
      protected override void _triggerChoseCardResult(IList<Card> chosenCards, SpecialAction specialAction)
      {
         this.chosenCards = chosenCards;
         stateMachine.notifyTrigger(Trigger.DO_CHOOSE_CARDS); // continue with taking the chosen cards
      }


      /** @brief initiates this phase */
      protected void actionStart()
      {
         int priviledgeValue = 5;
         if (isBibliothekActive)
         {
            priviledgeValue += 3;
         }
         
         this.queuedPlayers.Clear();
         this.queuedPlayers.Add(new PlayerWithParameters(firstPlayer, priviledgeValue));
         foreach (Player player in otherPlayers)
         {
            this.queuedPlayers.Add(new PlayerWithParameters(player, 2));
         }
         
         game.output.firstPlayerInPhase(firstPlayer, Effect.Phase.Ratsherr, delegate()
                                        {
                                           stateMachine.notifyTrigger(Trigger.DO_START);
                                        }, true);
				}

      /** @brief applies the effects of the cards in the play area of the active player */
      protected void actionStartPlayer()
      {
         activePlayer.playArea.visit(delegate(Card card)
                                     {
                                        card.effect.executePhaseRatsherr(activePlayer, card, data);
                                     });
      }
      
      protected void actionSelectionNextPlayer()
      {
         resetPlayArea(activePlayer);
            
         SanityChecks.checkGame(game);

         if (queuedPlayers.Count > 0)
         {
            // start next player
            var par = queuedPlayers[0];
            activePlayer = par.player;
            data = new PhaseRatsherr.Data(par.priviledgeValue, 1);
            queuedPlayers.RemoveAt(0);
            stateMachine.notifyTrigger(Trigger.DO_START_PLAYER);
         } 
         else
         {
            stateMachine.notifyTrigger(Trigger.DO_END);
         }
      }

      /** @brief starts this finite state machhine */
      public override void start()
      {
         stateMachine.start(State.START);

         // initiates the phase
         actionStart();
      }

      /** @brief deserialisation of the state machine from a persistent storage */
      public override void fromHashtable(Hashtable t, Game game)
      {
         base.fromHashtable(t, game);

         stateMachine.loadState(FiniteStateMachine<State, Trigger>.Memento.unserializeFromString(t["fsm"].ToString()));

         if (t["data"] != null)
         {
            data = new PhaseRatsherr.Data(JsonUtils.intFromJsonData(t["data_cardsToDraw"]), JsonUtils.intFromJsonData(t["data_cardsToKeep"]));
            data.isAllowedToDiscardFromHand = (bool)t["data_isAllowedToDiscardFromHand"];
         }
         else
         {
            data = null;
         }
         
         pool = JsonUtils.cardsFromJsonData(game, t["pool"]);
         drawnCards = JsonUtils.cardsFromJsonData(game, t["drawnCards"]);
         chosenCards = JsonUtils.cardsFromJsonData(game, t["chosenCards"]);
      }

      /** @brief serialisation of the state machine to a persistent storage */
      public override void toHashtable(Hashtable t)
      {
         base.toHashtable(t);
         
         t["fsm"] = stateMachine.saveState().serializeToString();

         if (data != null)
         {
            t["data"] = 1;
            t["data_cardsToDraw"] = data.cardsToDraw;
            t["data_cardsToKeep"] = data.cardsToKeep;
            t["data_isAllowedToDiscardFromHand"] = data.isAllowedToDiscardFromHand;
         }
         else
         {
            t["data"] = null;
         }
         
         {
            t["pool"] = JsonUtils.cardsToJsonData(pool);
            t["drawnCards"] = JsonUtils.cardsToJsonData(drawnCards);
            t["chosenCards"] = JsonUtils.cardsToJsonData(chosenCards);
         }
      }
   }
}
