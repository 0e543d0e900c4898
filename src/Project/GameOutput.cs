/*
 * Defines the presentation side of the game as an abstract sink that game code reports events to.
 * Most members take a finished continuation and a really flag, and handing control back happens
 * only by calling finished; GameOutputStoppingAtRound withholds that call to stop the flow. The
 * notifyRequest and notifyDecision members carry no continuation, so they report the choices
 * players are asked for and the choices they make without pacing anything.
 */
using System.Collections.Generic;
using UnityEngine;

namespace sanjuan
{
    public abstract class GameOutput
    {

        /// <summary>
        /// From here through goldgrubeWin, each event gets a finished continuation. An
        /// implementation that never invokes it keeps control from being handed back, and one that
        /// throws before invoking it aborts the event.
        /// </summary>
        public abstract void moveCards(Player player, IList<Card> cards, OutputCardPositions from, OutputCardPositions to, System.Action finished, bool really);
        public abstract void produce(Player player, IList<Card> ontoThese, System.Action finished, bool really);
        public abstract void drawCardsToHandAndRemoveResources(Player player, IList<Card> cards, IList<Card> removeResources, System.Action finished, bool really);
        public abstract void activePlayer(Player player, System.Action finished, bool really);
        public abstract void startPhase(Effect.Phase phase, System.Action finished, bool really);
        public abstract void notifyGouverner(Player player, System.Action finished, bool really);
        public abstract void newRound(System.Action finished, bool really);
        /// <summary>
        /// overBuildCard and buildCard receive both the cards leaving the hand and the hand as it
        /// was before removal, giving an output the before-state as well as the change.
        /// </summary>
        public abstract void overBuildCard(Player player, Card buildThis, IList<Card> removeFromHand, IList<Card> removeResource, Card overbuildThis, IList<Card> playersHandPriorRemovingCards, System.Action finished, bool really);
        public abstract void buildCard(Player player, Card buildThis, IList <Card> removeFromHand, IList<Card> removeResource, IList<Card> playersHandPriorRemovingCards, System.Action finished, bool really);
        public abstract void depositCards(Player player, Card depositOntoThis, IList<Card> cardsToDeposit, System.Action finished, bool really);
        public abstract void choosePhase(Player player, Effect.Phase phase, System.Action finished, bool really);
        public abstract void movePhasesBack(System.Action finished, bool really);
        public abstract void showPrices(PriceTable prices, System.Action finished, bool really);
        public abstract void hidePrices(System.Action finished, bool really);
        public abstract void firstPlayerInPhase(Player firstPlayer, Effect.Phase phase, System.Action finished, bool really);
        public abstract void availablePhases(List<Effect.Phase> availablePhases, System.Action finished, bool really);
        public abstract void startRound(int roundCounter, System.Action finished, bool really);
        public abstract void endRound(System.Action finished, bool really);
        public abstract void gameEnd(Game game, System.Action finished, bool really);
        public abstract void startGame(Game game, System.Action finished, bool really);
        public abstract void goldgrubeWin(Player player, bool isWinning, System.Action finished, bool really);

        /// <summary>
        /// Request notifications announce that a player must choose a phase, cards, or whether to
        /// use the Bibliothek now, along with the allowed options and limits. They return nothing
        /// and take no continuation.
        /// </summary>
        public abstract void notifyRequestChoosePhase(Player player, List<Effect.Phase> possiblePhases);
        public abstract void notifyRequestChooseCards(Player player, Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose, IList<Card> fromCards, SpecialAction[] possibleSpecialActions);
        public abstract void notifyRequestChooseUseBibliothekNow(Player player);

        /// <summary>
        /// Decision notifications report the choice that was made, one for each of the three
        /// request kinds above.
        /// </summary>
        public abstract void notifyDecisionChoosePhase(Player player, Effect.Phase chosenPhase);
        public abstract void notifyDecisionChooseCards(Player player, IList<Card> chosenCards, SpecialAction specialAction);
        public abstract void notifyDecisionChooseUseBibliothekNow(Player player, bool useNow);
    }
}
