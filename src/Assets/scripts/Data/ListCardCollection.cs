using System.Collections.Generic;

namespace sanjuan
{
	/** @brief a card collection kept in a list: a player's hand and play area, or cards in hand during a phase */
	public class ListCardCollection : CardCollection
	{
		public List<Card> cards;

		public ListCardCollection()
		{
			cards = new List<Card>();
		}

		public ListCardCollection(IEnumerable<Card> cards)
		{
			this.cards = new List<Card>(cards);
		}

		public override IEnumerable<Card> getCards()
		{
			return cards;
		}
	}
}
