/*
 * Picks cards at random with a generator seeded at construction. It copies the offered cards into
 * a working list, draws picks from that list, and answers synchronously with no special action.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace sanjuan
{
    public class SelectCardsRandom: SelectCards
    {
        protected System.Random random;

        public SelectCardsRandom(int seed)
        {
            this.random = new System.Random(seed);
        }

        public void chooseCards(Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards, SpecialAction[] possibleSpecialActions, ChoseCardResult resultCallback) {

            List<Card> chosenCards = new List<Card>();
            List<Card> cardChoicesLeft = new List<Card>();
            cardChoicesLeft.AddRange(fromCards);

            int max = maxAmountToChoose;
            // Only deposit choices pick a random count, through RandomHelper between the given
            // limits; every other type aims for the maximum.
            if (type == Player.ChoseCardType.Deposit)
            {
                max = RandomHelper.next(minAmountToChoose, maxAmountToChoose);
            }
            // The count is capped by the number of cards offered, so max 4 from 3 cards picks 3.
            int actualChooseCount = System.Math.Min(max, cardChoicesLeft.Count);

            for (int i=0; i<actualChooseCount; ++i)
            {
                Card card = Cards.drawRandomCard(cardChoicesLeft, random);
                chosenCards.Add(card);
            }
                
            resultCallback(chosenCards, SpecialAction.NOTHING);
        }

    }
}
