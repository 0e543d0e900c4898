/*
 * Draws a random card out of a list and removes it, which changes the caller's list. An empty list
 * yields null, and otherwise the index is random.Next() modulo the count.
 */
using System;
using System.Collections.Generic;

namespace sanjuan
{
	public class Cards
	{
        private Cards()
        {
        }

        public static Card drawRandomCard(List<Card> cards, System.Random random)
        {
            if (cards.Count == 0)
            {
                return null;
            }

            var index = random.Next() % cards.Count;
            var card = cards[index];
            cards.Remove(card);
            return card;
        }
	}
}
