using System.Collections.Generic;

namespace sanjuan
{
	/** @brief one card of the game: a building in a play area, a card in a hand or the deck, or a good lying on a production building */
	public class Card
	{
		/** @brief while false, effects evaluated for "what if" questions leave the visible influence markers alone */
		public static bool isInfluenceMarkersActive = true;

		public int id;
		public CardDefinition definition;
		/** @brief the good on a production building; null = none */
		public Card cardOnTop;
		/** @brief the cards deposited below a Kapelle; may be null */
		public List<Card> cardsBelow;
		/** @brief the cards paid for this building when it was built */
		public int effectiveCosts;

		private bool influencing;

		public Card(int id, CardDefinition definition)
		{
			this.id = id;
			this.definition = definition;
			this.effectiveCosts = definition.cost;
		}

		public CardDefinition.Type type { get { return definition.type; } }
		public CardDefinition.Color color { get { return definition.color; } }
		public CardDefinition.Special special { get { return definition.special; } }
		public int cost { get { return definition.cost; } }
		public int victoryPoints { get { return definition.victoryPoints; } }
		public Effect effect { get { return definition.effect; } }

		public bool isInfluencingCurrentSituation
		{
			get { return influencing; }
			set
			{
				if (isInfluenceMarkersActive)
				{
					influencing = value;
				}
			}
		}

		public int cardCountBelow
		{
			get { return cardsBelow == null ? 0 : cardsBelow.Count; }
		}

		public bool isProductionCard()
		{
			return definition.isProductionCard();
		}

		public bool isFullProductionCard()
		{
			return isProductionCard() && cardOnTop != null;
		}

		public void putCardBelow(Card card)
		{
			if (cardsBelow == null)
			{
				cardsBelow = new List<Card>();
			}
			cardsBelow.Add(card);
		}

		public Card deepCopy()
		{
			var copy = new Card(id, definition);
			copy.effectiveCosts = effectiveCosts;
			copy.influencing = influencing;
			copy.cardOnTop = cardOnTop == null ? null : cardOnTop.deepCopy();
			if (cardsBelow != null)
			{
				copy.cardsBelow = new List<Card>();
				foreach (var card in cardsBelow)
				{
					copy.cardsBelow.Add(card.deepCopy());
				}
			}
			return copy;
		}

		public override string ToString()
		{
			return string.Format("[{0} {1}{2}]", id, type, cardOnTop != null ? " +good" : "");
		}
	}
}
