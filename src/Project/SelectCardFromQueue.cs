/*
 * Chooses cards for a player from a queue of selectors filled in advance, using one selector per
 * card picked. Selectors can be queued by card, type, color or custom predicate. Each chooseCards
 * call consumes selectors in order, one per card, and leaves the rest for later calls. The result
 * goes back synchronously through the callback with no special action.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

namespace sanjuan
{
    public class SelectCardFromQueue: SelectCards
    {
        /// <summary>
        /// Selectors are consumed from the front, so the first one added is the first one applied.
        /// </summary>
        private List<CardSelector> queue = new List<CardSelector>();


        public SelectCardFromQueue()
        {

        }


        public bool isEmpty()
        {
            return queue.Count == 0;
        }


        public void addToQueue(CardSelector selector)
        {
            queue.Add(selector);
        }


        public void addToQueue(IEnumerable<Card> cards)
        {
            foreach (Card c in cards)
            {
                addToQueue(c);
            }
        }


        public void addToQueue(Card card)
        {
            // Matches only a card that compares == to this one.
            queue.Add (delegate(Card x){return x==card;});
        }


        public void addToQueue(CardDefinition.Type type)
        {
            queue.Add (delegate(Card x){return x.type == type;});
        }


        public void addToQueue(CardDefinition.Color color)
        {
            queue.Add (delegate(Card x){return x.color == color;});
        }




        public void chooseCards(Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose, ReadOnlyCollection<Card> fromCards, SpecialAction[] possibleSpecialActions, ChoseCardResult resultCallback) {

            List<Card> chosenCards = new List<Card>();
            // The minimum is not enforced: exactly max cards are picked, or all offered cards if
            // there are fewer. With max 3 and 2 cards offered, 2 are picked and 2 selectors are
            // consumed.
            int actualChooseCount = System.Math.Min(maxAmountToChoose, fromCards.Count);

            List<Card> cardChoicesLeft = new List<Card>();
            cardChoicesLeft.AddRange(fromCards);
            Log.instance().write("FROMQUEUE", "" + actualChooseCount + " from: " + fromCards.contentToString());
            Log.instance().write("FROMQUEUE", "min: " + minAmountToChoose + " max: " + maxAmountToChoose);
            Log.instance().write("FROMQUEUE", "queue: " + queue.Count);

            // now select cards by our queue's sortings
            for (int i=0; i<actualChooseCount; ++i)
            {
                // Running out of selectors partway through throws before the callback runs, and
                // the selectors already used in this call stay removed.
                if (queue.Count == 0)
                {
                    throw new System.Exception("you need to provide more cards to select");
                }

                CardSelector queueSelector = queue[0];
                List<Card> possibleChoiceCards = cardChoicesLeft.Where(delegate(Card c){ return queueSelector(c); }).ToList();

                // A selector that matches none of the remaining cards throws and stays at the head
                // of the queue.
                if (possibleChoiceCards.Count == 0)
                {
                    throw new System.Exception("your queue condition does not match any card");
                }
                // When a selector matches several cards, the first remaining card in offered order
                // wins.
                Card choice = possibleChoiceCards.Where(delegate(Card c){ return queueSelector(c); }).First();

                queue.RemoveAt(0);

                if (!cardChoicesLeft.Contains(choice))
                {
                    throw new System.Exception("you need to provide the correct cards to select");
                }

                chosenCards.Add(choice);
                // Removing the pick keeps a card from being chosen twice, so a later selector for
                // the same card fails.
                cardChoicesLeft.Remove(choice);
            }
                
            resultCallback(chosenCards, SpecialAction.NOTHING);
        }
    }
}
