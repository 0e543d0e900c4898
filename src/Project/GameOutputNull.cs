/*
 * Implements the output sink with no visible effect, so the game can run without presentation.
 * Every member that receives a finished continuation invokes it at once and synchronously, before
 * returning, and ignores the really flag and every other argument; the six notification members do
 * nothing. Because the continuation runs inside the call, the caller's next step runs on the same
 * stack, and a subclass can change the pacing of a single event by overriding just that member.
 */
using System.Collections.Generic;
using UnityEngine;


namespace sanjuan
{
    public class GameOutputNull: GameOutput
    {
        /// <summary>
        /// No state is needed; subclasses such as GameOutputStoppingAtRound add their own fields
        /// and call this constructor implicitly.
        /// </summary>
        public GameOutputNull()
        {
        }


        /// <summary>
        /// A null finished throws NullReferenceException here, as in every sibling member, since
        /// none of them checks it.
        /// </summary>
        public override void produce(Player player, IList<Card> ontoThese, System.Action finished, bool really)
        {
            finished();
        }


        public override void moveCards(Player player, IList<Card> cards, OutputCardPositions from, OutputCardPositions to, System.Action finished, bool really)
        {
            finished();
        }


        public override void drawCardsToHandAndRemoveResources(Player player, IList<Card> cards, IList<Card> removeResources, System.Action finished, bool really)
        {
            finished();
        }


        public override void activePlayer(Player player, System.Action finished, bool really)
        {
            finished();
        }


        public override void startPhase(Effect.Phase phase, System.Action finished, bool really)
        {
            finished();
        }


        public override void notifyGouverner(Player player, System.Action finished, bool really)
        {
            finished();
        }


        public override void newRound(System.Action finished, bool really)
        {
            finished();
        }


        /// <summary>
        /// Overbuilding is acknowledged like any other build: the card lists are neither read nor
        /// stored.
        /// </summary>
        public override void overBuildCard(Player player, Card buildThis, IList<Card> removeFromHand, IList<Card> removeResource, Card overbuildThis, IList<Card> playersHandPriorRemovingCards, System.Action finished, bool really)
        {
            finished();
        }


        public override void buildCard(Player player, Card buildThis, IList <Card> removeFromHand, IList<Card> removeResource, IList<Card> playersHandPriorRemovingCards, System.Action finished, bool really)
        {
            finished();
        }


        public override void depositCards(Player player, Card depositOntoThis, IList<Card> cardsToDeposit, System.Action finished, bool really)
        {
            finished();
        }


        public override void choosePhase(Player player, Effect.Phase phase, System.Action finished, bool really)
        {
            finished();
        }

        public override void movePhasesBack(System.Action finished, bool really)
        {
            finished();
        }

        public override void showPrices(PriceTable prices, System.Action finished, bool really)
        {
            finished();
        }

        public override void hidePrices(System.Action finished, bool really)
        {
            finished();
        }

        public override void firstPlayerInPhase(Player firstPlayer, Effect.Phase phase, System.Action finished, bool really)
        {
            finished();
        }

        /// <summary>
        /// startRound is the member GameOutputStoppingAtRound overrides to withhold finished from a
        /// chosen round on; here every round continues.
        /// </summary>
        public override void startRound(int roundCounter, System.Action finished, bool really)
        {
            finished();
        }

        public override void availablePhases(List<Effect.Phase> availablePhases, System.Action finished, bool really)
        {
            finished();
        }

        public override void endRound(System.Action finished, bool really)
        {
            finished();
        }

        public override void gameEnd(Game game, System.Action finished, bool really)
        {
            finished();
        }

        public override void startGame(Game game, System.Action finished, bool really)
        {
            finished();
        }

        /// <summary>
        /// The outcome is reported without reading isWinning, so wins and losses continue the same
        /// way.
        /// </summary>
        public override void goldgrubeWin(Player player, bool isWinning, System.Action finished, bool really)
        {
            finished();
        }

        /// <summary>
        /// Notifications return without touching their arguments, so request and decision reporting
        /// does nothing here.
        /// </summary>
        public override void notifyRequestChoosePhase(Player player, List<Effect.Phase> possiblePhases)
        {
        }

        public override void notifyRequestChooseCards(Player player, Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose, IList<Card> fromCards, SpecialAction[] possibleSpecialActions)
        {
        }

        public override void notifyRequestChooseUseBibliothekNow(Player player)
        {
        }

        public override void notifyDecisionChoosePhase(Player player, Effect.Phase chosenPhase)
        {
        }

        public override void notifyDecisionChooseCards(Player player, IList<Card> chosenCards, SpecialAction specialAction)
        {
        }

        public override void notifyDecisionChooseUseBibliothekNow(Player player, bool useNow)
        {
        }
    }
}
