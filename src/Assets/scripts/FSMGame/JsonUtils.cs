/*
 * Turns cards and players into their ids and back through a given Game's lookups, and converts
 * lists of numbers and enums. Decoding therefore needs the game that owns those ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace sanjuan
{
	/** @brief converts between game objects and the plain values (ids, numbers, lists) kept in a Hashtable or JSON */
	public static class JsonUtils
	{
		public static int intFromJsonData(object value)
		{
			// Numbers parsed by SerializeHelper arrive as boxed Int64 values, which a plain (int)
			// cast would reject, so Convert.ToInt32 is used.
			return Convert.ToInt32(value);
		}

		public static IEnumerable<int> toIntEnumerable(object value)
		{
			if (value == null)
			{
				// A missing list reads as empty here, while castListFromJsonData gives null for
				// the same input.
				return Enumerable.Empty<int>();
			}
			return ((IEnumerable)value).Cast<object>().Select(intFromJsonData).ToList();
		}

		public static List<T> castListFromJsonData<T>(object value, Func<object, T> cast)
		{
			if (value == null)
			{
				return null;
			}
			return ((IEnumerable)value).Cast<object>().Select(cast).ToList();
		}

		/** @brief a list of T from any list; enums become their numbers */
		public static object castListToJsonData<T>(IEnumerable list)
		{
			if (list == null)
			{
				return null;
			}
			// Convert.ChangeType turns each enum into its underlying number, e.g. a SpecialAction
			// into an int for castListToJsonData<int>.
			return list.Cast<object>().Select(x => (T)Convert.ChangeType(x, typeof(T))).ToList();
		}

		public static Card cardFromJsonData(Game game, object value)
		{
			return value == null ? null : game.findCardById(intFromJsonData(value));
		}

		public static object cardToJsonData(Card card)
		{
			return card == null ? (object)null : card.id;
		}

		public static List<Card> cardsFromJsonData(Game game, object value)
		{
			return value == null ? null : toIntEnumerable(value).Select(game.findCardById).ToList();
		}

		public static object cardsToJsonData(IEnumerable<Card> cards)
		{
			return cards == null ? null : cards.Select(c => c.id).ToList();
		}

		public static Player playerFromJsonData(Game game, object value)
		{
			return value == null ? null : game.findPlayerById(intFromJsonData(value));
		}

		public static object playerToJsonData(Player player)
		{
			return player == null ? (object)null : player.id;
		}

		public static List<Player> playersFromJsonData(Game game, object value)
		{
			// Unlike cardsFromJsonData, a null value gives an empty list here, because
			// toIntEnumerable handles the null.
			return toIntEnumerable(value).Select(game.findPlayerById).ToList();
		}

		public static object playersToJsonData(IEnumerable<Player> players)
		{
			return players == null ? null : players.Select(p => p.id).ToList();
		}
	}
}
