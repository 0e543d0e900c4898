using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Collections.ObjectModel;

namespace sanjuan
{
   /** @brief The base class of finite state machines triggering a single phase */
   public abstract class FSMPhase
   {
      public event Action evPhaseFinished;

      public ChooseCardsRequest currentChooseCardsRequest;
      
      // constructor parameters
      /** @brief the number of the round (increasingly numbered starting from 0) */
      protected int numberThisRound;
      /** @brief the player first reaching the turn threshold doing this phase */
      protected Player firstPlayer;
      /** @brief the other players in this phase who were not the first to reach the turn threshold */
      protected List<Player> otherPlayers;
      /** @brief the game object of this phase */
      protected Game game;
      /** @brief is true if the library privilege applies in this phase */
      protected bool isBibliothekActive;

      /** @brief player currently acting in this phase */
      protected Player activePlayer;

      /** @brief class for internal storing of a player with his privileges */
      protected class PlayerWithParameters
      {
         public PlayerWithParameters(Player player, int priviledgeValue)
         {
            this.player = player;
            this.priviledgeValue = priviledgeValue;
         }
         
         public Player player;
         /** @brief specified the privileges of the player */
         public int priviledgeValue;
      }
      protected List<PlayerWithParameters> queuedPlayers = new List<PlayerWithParameters>();

      public FSMPhase(int numberThisRound, Game game, Player firstPlayer, List<Player> otherPlayers, 
                             bool isBibliothekActive)
      {
         this.numberThisRound = numberThisRound;
         this.firstPlayer = firstPlayer;
         this.otherPlayers = otherPlayers;
         this.game = game;
         this.isBibliothekActive = isBibliothekActive;
      }

      /** @brief starts this finite state machine to trigger a game phase */
      public abstract void start();

      // removes the special flag for cards with influence from the given player 
      protected void resetPlayArea(Player player)
      {
         // A null player is ignored.
         if (player != null)
         {
            player.resetInfluenceFlagOnCardsInPlayArea();
         }
      }
      
      protected void actionEnd()
      {
         game.actionSequenceNumber++;
         
         // The phase counts as finished only once the prices are hidden and this callback runs.
         game.output.hidePrices(() =>
         {
            // Guards against raising the event with no subscribers.
            if (evPhaseFinished != null)
            {
               evPhaseFinished();
            }
         }, true);
      }

      protected void activateInfluencers(IEnumerable<Card> cards)
      {
         foreach (var card in cards)
         {
            card.isInfluencingCurrentSituation = true;
         }
      }

      /** @brief asks from one playe to chose cards */
      protected void requestFromActivePlayerChooseCards(Player.ChoseCardType type, int minAmountToChoose, int 
                                                           maxAmountToChoose, 
                                                        ReadOnlyCollection<Card> fromCards,
                                                        SpecialAction[] possibleSpecialActions = null)
      {
         // Default to an empty array so neither the output nor the player ever receives null.
         possibleSpecialActions = possibleSpecialActions ?? new SpecialAction[0];
         // Store the request before asking the player, since a player may answer synchronously
         // through the callback, which clears it again.
         currentChooseCardsRequest = new ChooseCardsRequest(type, minAmountToChoose, maxAmountToChoose, fromCards, possibleSpecialActions);
         
         // forward the choose cards notification also to the output
         game.output.notifyRequestChooseCards(activePlayer, type, minAmountToChoose, 
                                              maxAmountToChoose, fromCards, possibleSpecialActions);
            
         
         // forward the card choice to the call back provided in the constructor
         activePlayer.chooseCards(type, minAmountToChoose, maxAmountToChoose,
                                   fromCards, possibleSpecialActions,
                                   delegate(IList<Card> chosenCards, SpecialAction specialAction)
         {
            game.output.notifyDecisionChooseCards(activePlayer, chosenCards, specialAction);
            
            triggerChoseCardResult(chosenCards, specialAction);
         });
      }

      public void triggerChoseCardResult(IList<Card> chosenCards, SpecialAction specialAction)
      {
         game.actionSequenceNumber++;
         
         // Clear the request before dispatching, because the handler may issue a new request, and
         // clearing afterwards would erase it.
         currentChooseCardsRequest = null;
         _triggerChoseCardResult(chosenCards, specialAction);
      }
      
      protected abstract void _triggerChoseCardResult(IList<Card> chosenCards, SpecialAction specialAction);

      public virtual void fromHashtable(Hashtable t, Game game)
      {
         // Players are resolved through the game, so it must be set before the lookups below.
         Log.instance().assert(game != null, "playing without a game is stupid");
         this.game = game;
         firstPlayer = JsonUtils.playerFromJsonData(game, t["base_firstPlayer"]);
         otherPlayers = JsonUtils.playersFromJsonData(game, t["base_otherPlayers"]);
         activePlayer = JsonUtils.playerFromJsonData(game, t["base_activePlayer"]);
         var players = JsonUtils.playersFromJsonData(game, t["base_queuedPlayers_player"]);
         var priviledgeValues = JsonUtils.toIntEnumerable(t["base_queuedPlayers_priviledgeValue"]).toList();
         queuedPlayers.Clear();
         // Queued players are stored as two parallel lists paired by index, so the privilege list
         // must hold at least as many entries as the player list or indexing throws.
         for (int i = 0; i < players.Count; i++)
         {
            queuedPlayers.Add(new PlayerWithParameters(players[i], priviledgeValues[i]));
         }
         // Direct cast, so the stored value must be a boolean.
         isBibliothekActive = (bool) t["base_isBibliothekActive"];
         // Parsing via text accepts any stored numeric type whose text is an integer, not just a
         // boxed int.
         numberThisRound = int.Parse(t["base_numberThisRound"].ToString());
         var jsonChooseCards = t["base_currentChooseCardsRequest"];
         if (jsonChooseCards != null)
         {
            var chooseCardHashtable = SerializeHelper.JObjectToHashtable(jsonChooseCards);
            // A missing or unconvertible entry falls through and leaves no pending request.
            if (chooseCardHashtable != null)
            {
               currentChooseCardsRequest = new ChooseCardsRequest(game, chooseCardHashtable);
               return;
            }
         }
         
         // else
         currentChooseCardsRequest = null;
      }

      public virtual void toHashtable(Hashtable t)
      {
         t["base_firstPlayer"] = JsonUtils.playerToJsonData(firstPlayer);
         t["base_otherPlayers"] = JsonUtils.playersToJsonData(otherPlayers);
         t["base_activePlayer"] = JsonUtils.playerToJsonData(activePlayer);
         t["base_queuedPlayers_player"] = JsonUtils.playersToJsonData(queuedPlayers.Select(p => p.player));
         // Same order as the player list above, so fromHashtable can pair them by index.
         t["base_queuedPlayers_priviledgeValue"] = queuedPlayers.Select(x => x.priviledgeValue).ToArray();
         t["base_isBibliothekActive"] = isBibliothekActive;
         t["base_numberThisRound"] = numberThisRound;
         if (currentChooseCardsRequest != null)
         {
            var chooseCardHashtable = new Hashtable();
            currentChooseCardsRequest.toHashtable(chooseCardHashtable);
            t["base_currentChooseCardsRequest"] = chooseCardHashtable;
         }
         else
         {
            // Written explicitly so the key is always present and restores to no pending request.
            t["base_currentChooseCardsRequest"] = null;
         }
      }

      public override string ToString()
      {
         return string.Format("[active={0} first={1} other={2}]",  
           activePlayer, firstPlayer, otherPlayers.contentToString());
      }
   }
}
