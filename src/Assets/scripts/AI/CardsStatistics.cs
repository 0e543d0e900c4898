/*
 * Tracks, for each card id, the round in which the card was first reported, and forgets any card
 * missing from a later report. From that it gives the age of a card, or of the oldest card of a
 * type. A card that leaves and comes back counts its age from its return.
 */
using System.Collections.Generic;
using System.Linq;

namespace sanjuan
{
	/** @brief remembers since which round each card has been in a hand */
	public class CardsStatistics
	{
		private readonly Dictionary<int, int> firstSeenRound = new Dictionary<int, int>();
		private readonly Dictionary<int, CardDefinition.Type> cardTypes = new Dictionary<int, CardDefinition.Type>();

		public void notifyCards(IEnumerable<Card> cards, int roundCounter)
		{
			var present = new HashSet<int>();
			foreach (var card in cards)
			{
				present.Add(card.id);
				// Only the first sighting is stored, so a card reported in rounds 3, 4 and 5 keeps
				// round 3 and is 2 rounds old at round 5.
				if (!firstSeenRound.ContainsKey(card.id))
				{
					firstSeenRound[card.id] = roundCounter;
					cardTypes[card.id] = card.type;
				}
			}
			foreach (var id in firstSeenRound.Keys.Where(id => !present.Contains(id)).ToList())
			{
				firstSeenRound.Remove(id);
				cardTypes.Remove(id);
			}
		}

		public int ageInRounds(Card card, int roundCounter)
		{
			int round;
			return firstSeenRound.TryGetValue(card.id, out round) ? roundCounter - round : 0;
		}

		/** @brief the age of the oldest card of this type */
		public int ageInRounds(CardDefinition.Type type, int roundCounter)
		{
			var rounds = firstSeenRound.Where(e => cardTypes[e.Key] == type).Select(e => roundCounter - e.Value);
			return rounds.DefaultIfEmpty(0).Max();
		}
	}
}
