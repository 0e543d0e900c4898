/*
 * Returns the first cards of a deck's list as a new list without removing them; asking for more
 * cards than the deck holds throws, while exactly the deck's size is allowed.
 */
using System.Collections.Generic;
using System.Linq;

namespace sanjuan
{
    public static class DeckExtension
    {
        public static List<Card> peekCardsFromTop(this Deck deck, int numberOfCards) 
        {
            if (numberOfCards > deck.cards.Count)
            {
                throw new System.Exception("dont peek more than available");
            }
            return deck.cards.Take(numberOfCards).ToList();
        }
    }
}
