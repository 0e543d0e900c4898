/*
 * Keeps the card piles of a game as three queues: the draw pile, the discard pile and cards
 * removed from play. Drawing takes cards from the front of the draw pile, and when that pile is
 * empty the discard pile is shuffled in first. Discarding a card also discards every card stacked
 * on or below it. deepCopy copies each card of all three queues into a new Deck.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace sanjuan
{
	public class Deck : CardCollection
	{
		public Queue<Card> cards = null;
		public Queue<Card> discardedCards = null;
		public Queue<Card> removedCards = null;

		public Deck()
		{
			cards = new Queue<Card> ();
			discardedCards = new Queue<Card> ();
			removedCards = new Queue<Card> ();
		}

		public override IEnumerable<Card> getCards()
		{
			return cards;
		}

		public void removeFromGame(Card card)
		{
			removedCards.Enqueue (card);
		}

		/// <summary>
		/// The queue is copied to an array, shuffled there and enqueued again, so the new front of
		/// the queue is the first element of the shuffled array.
		/// </summary>
		public void shuffleDeck(System.Random random)
		{
			var array = cards.ToArray ();
			sanjuan.Shuffle.shuffle<Card> (array, random);
			cards.Clear ();
			foreach (var card in array)
			{
				cards.Enqueue (card);
			}
		}

		/// <summary>
		/// The shuffled discards go behind any cards still in the draw pile, and then the discard
		/// queue is emptied. An empty discard pile leaves both queues unchanged.
		/// </summary>
		public void shuffleDiscardedCardsIntoDeck(System.Random random)
		{
			if (discardedCards.Count == 0) 
			{
				return;
			}

			var array = discardedCards.ToArray ();
			sanjuan.Shuffle.shuffle<Card> (array, random);
			foreach (var card in array)
			{
				cards.Enqueue (card);
			}

			while (discardedCards.Count > 0) 
			{
				discardedCards.Dequeue ();
			}
		}

		/// <summary>
		/// Returns null only when both the draw pile and the discard pile are empty.
		/// </summary>
		public Card drawCard(System.Random random)
		{
			if (cards.Count == 0) 
			{
				shuffleDiscardedCardsIntoDeck (random);
			}

			if (cards.Count == 0) 
			{
				return null;
			} 
			else 
			{
				return cards.Dequeue ();
			}
		}

		/// <summary>
		/// The result can hold fewer than count cards. For example, count 3 with two cards left
		/// across both piles gives a list of two.
		/// </summary>
		public List<Card> drawCards(int count, System.Random random)
		{
			List<Card> cardList = new List<Card> ();
			for (int i = 0; i < count; ++i) 
			{
				var card = drawCard (random);
				if (card != null) 
				{
					cardList.Add (card);
				}
			}
			return cardList;
		}

		/// <summary>
		/// Recursive: the card on top and all cards below are discarded before the card itself, and
		/// their links are cleared so they do not stay attached to it.
		/// </summary>
		public void discardCard(Card c)
		{
			if (c.cardOnTop != null) 
			{
				discardCard (c.cardOnTop);
				c.cardOnTop = null;
			}

			if (c.cardsBelow != null) 
			{
				foreach (var card in c.cardsBelow) 
				{
					discardCard (card);
				}
				c.cardsBelow.Clear ();
			}

			discardedCards.Enqueue (c);
		}

		public void discardCards(IEnumerable<Card> cards)
		{
			foreach (var card in cards) 
			{
				discardCard (card);
			}
		}

		public void createAndAddCards(CardFactory factory, CardDefinition.Type type, int count)
		{
			for (int i = 0; i < count; ++i) 
			{
				var card = factory.create (type);
				cards.Enqueue (card);
			}
		}

		/// <summary>
		/// The queue is rebuilt without the found card and keeps the order of the other cards.
		/// Returns null, and changes nothing, when no card of that type is found.
		/// </summary>
		public Card searchAndRemoveCardFromDeck(CardDefinition.Type type)
		{
			Card card = findAnyOfType (type);
			if (card != null) 
			{
				Queue<Card> newCardsRow = new Queue<Card> ();
				foreach (var c in cards) 
				{
					if (c != card) 
					{
						newCardsRow.Enqueue (c);
					}
				}
				cards.Clear ();
				foreach (var c in newCardsRow) 
				{
					cards.Enqueue (c);
				}
			}
			return card;
		}

		public Deck deepCopy()
		{
			Deck newDeck = new Deck ();

			foreach (var card in cards) 
			{
				newDeck.cards.Enqueue (card.deepCopy());
			}
			foreach (var card in discardedCards) 
			{
				newDeck.discardedCards.Enqueue (card.deepCopy());
			}
			foreach (var card in removedCards) 
			{
				newDeck.removedCards.Enqueue (card.deepCopy());
			}
			
			return newDeck;
		}

	}
}
