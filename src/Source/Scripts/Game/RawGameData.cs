/*
 * Turns a running Game into plain ids and numbers and back to JSON. createFromGame copies the game
 * into the nested CardData, PlayerData and PriceData lists, storing cards only as ids and enums as
 * ints. toJson writes those fields into a Hashtable through toHashtable and encodes it with
 * SerializeHelper, and createFromJson decodes with SerializeHelper and reads the same keys back
 * through fromHashtable. The key names in toHashtable and fromHashtable must stay identical for a
 * round trip to work.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace sanjuan
{
	/** @brief a game as plain data (ids and numbers): what is stored, sent to the other players and compared */
	public class RawGameData
	{
		public class CardData
		{
			public int id;
			public int type;
			/** @brief the id of the good on this card; 0 = none */
			public int cardOnTop;
			public List<int> cardsBelow = new List<int>();
		}

		public class PlayerData
		{
			public int id;
			public string name;
			public bool alreadyUsedHisBibliothek;
			public int color;
			public bool gouverner;
			public List<int> hand = new List<int>();
			public List<int> playArea = new List<int>();
			public int type;
			public int victoryPointsOverbuildByCrane;
			public List<int> lastChosenPhase = new List<int>();
			public float extendedTimeout;
			public float standartTimeout;
			public int aiImage;
			public int aiStrength;
		}

		public class PriceData
		{
			public int blue, white, brown, black, silver;
		}

		public int type;
		public int seed;
		public int roundCounter;
		public int actionSequenceNumber;
		public List<CardData> cards = new List<CardData>();
		public List<int> deckCards = new List<int>();
		public List<int> discardedCards = new List<int>();
		public List<int> removedCards = new List<int>();
		public List<PlayerData> players = new List<PlayerData>();
		public List<PriceData> priceTable = new List<PriceData>();

		/// <summary>
		/// A null sequence becomes an empty list, so an absent collection is stored as [] rather
		/// than null; otherwise the ids keep the sequence's order.
		/// </summary>
		private static List<int> ids(IEnumerable<Card> cards)
		{
			return cards == null ? new List<int>() : cards.Select(c => c.id).ToList();
		}

		public static RawGameData createFromGame(Game game)
		{
			var data = new RawGameData();
			// Enums are stored as their int values, so reordering or inserting enum members
			// changes what previously stored data means.
			data.type = (int)game.type;
			data.seed = game.randomSeed;
			data.roundCounter = game.roundCounter;
			data.actionSequenceNumber = game.actionSequenceNumber;
			// Each card's own data is kept only here; deckCards, hands, play areas and cardsBelow
			// hold card ids, not copies of cards.
			foreach (var card in game.allCards)
			{
				data.cards.Add(new CardData {
					id = card.id,
					type = (int)card.type,
					cardOnTop = card.cardOnTop == null ? 0 : card.cardOnTop.id,
					cardsBelow = ids(card.cardsBelow)
				});
			}
			data.deckCards = ids(game.deck.cards);
			data.discardedCards = ids(game.deck.discardedCards);
			data.removedCards = ids(game.deck.removedCards);
			foreach (var player in game.players)
			{
				// lastChosenPhases and aiStrength become ints the same way the other enums do.
				data.players.Add(new PlayerData {
					id = player.id,
					name = player.name,
					alreadyUsedHisBibliothek = player.alreadyUsedHisBibliothek,
					color = (int)player.color,
					gouverner = player.gouverner,
					hand = ids(player.hand.cards),
					playArea = ids(player.playArea.cards),
					type = (int)player.type,
					victoryPointsOverbuildByCrane = player.victoryPointsOverbuildByCrane,
					lastChosenPhase = player.lastChosenPhases.Select(p => (int)p).ToList(),
					extendedTimeout = player.extendedTimeout,
					standartTimeout = player.standartTimeout,
					aiImage = player.aiImage,
					aiStrength = (int)player.aiStrength
				});
			}
			// One entry per price table, in the game's order; only these five colors are read, so
			// a price for any other color is not kept.
			foreach (var table in game.priceTables)
			{
				data.priceTable.Add(new PriceData {
					blue = table.getPrice(CardDefinition.Color.Blue),
					white = table.getPrice(CardDefinition.Color.White),
					brown = table.getPrice(CardDefinition.Color.Brown),
					black = table.getPrice(CardDefinition.Color.Black),
					silver = table.getPrice(CardDefinition.Color.Silver)
				});
			}
			return data;
		}

		/// <summary>
		/// The caller's table is filled rather than replaced, so keys it already holds stay unless
		/// overwritten. The int lists are stored by reference, so changing them in the table also
		/// changes this object.
		/// </summary>
		public void toHashtable(Hashtable t)
		{
			t["type"] = type;
			t["seed"] = seed;
			t["roundCounter"] = roundCounter;
			t["actionSequenceNumber"] = actionSequenceNumber;
			// Each card becomes a nested Hashtable whose keys must match the ones fromHashtable
			// reads.
			t["cards"] = cards.Select(c => new Hashtable {
				{ "id", c.id }, { "type", c.type }, { "cardOnTop", c.cardOnTop }, { "cardsBelow", c.cardsBelow }
			}).ToList();
			t["deckCards"] = deckCards;
			t["discardedCards"] = discardedCards;
			t["removedCards"] = removedCards;
			t["players"] = players.Select(p => new Hashtable {
				{ "id", p.id }, { "name", p.name }, { "alreadyUsedHisBibliothek", p.alreadyUsedHisBibliothek },
				{ "color", p.color }, { "gouverner", p.gouverner }, { "hand", p.hand }, { "playArea", p.playArea },
				{ "type", p.type }, { "victoryPointsOverbuildByCrane", p.victoryPointsOverbuildByCrane },
				{ "lastChosenPhase", p.lastChosenPhase }, { "extendedTimeout", p.extendedTimeout },
				{ "standartTimeout", p.standartTimeout }, { "aiImage", p.aiImage }, { "aiStrength", p.aiStrength }
			}).ToList();
			t["priceTable"] = priceTable.Select(p => new Hashtable {
				{ "blue", p.blue }, { "white", p.white }, { "brown", p.brown }, { "black", p.black }, { "silver", p.silver }
			}).ToList();
		}

		/// <summary>
		/// Converts each element of a decoded list with SerializeHelper.JObjectToHashtable; if the
		/// key is missing the value is null and Cast throws.
		/// </summary>
		private static IEnumerable<Hashtable> tables(object list)
		{
			return ((IEnumerable)list).Cast<object>().Select(SerializeHelper.JObjectToHashtable);
		}

		private static List<int> intList(object list)
		{
			return JsonUtils.toIntEnumerable(list).ToList();
		}

		private static float floatOf(object value)
		{
			// Convert.ToSingle accepts any numeric type the decoder produced, for example a double
			// 1.5 becomes 1.5f.
			return System.Convert.ToSingle(value);
		}

		/// <summary>
		/// Replaces every field with the table's values. The bool fields are unboxed directly, so a
		/// missing bool key throws instead of defaulting to false, while a missing name simply
		/// becomes null.
		/// </summary>
		public void fromHashtable(Hashtable t)
		{
			type = JsonUtils.intFromJsonData(t["type"]);
			seed = JsonUtils.intFromJsonData(t["seed"]);
			roundCounter = JsonUtils.intFromJsonData(t["roundCounter"]);
			actionSequenceNumber = JsonUtils.intFromJsonData(t["actionSequenceNumber"]);
			cards = tables(t["cards"]).Select(c => new CardData {
				id = JsonUtils.intFromJsonData(c["id"]),
				type = JsonUtils.intFromJsonData(c["type"]),
				cardOnTop = JsonUtils.intFromJsonData(c["cardOnTop"]),
				cardsBelow = intList(c["cardsBelow"])
			}).ToList();
			deckCards = intList(t["deckCards"]);
			discardedCards = intList(t["discardedCards"]);
			removedCards = intList(t["removedCards"]);
			players = tables(t["players"]).Select(p => new PlayerData {
				id = JsonUtils.intFromJsonData(p["id"]),
				name = (string)p["name"],
				alreadyUsedHisBibliothek = (bool)p["alreadyUsedHisBibliothek"],
				color = JsonUtils.intFromJsonData(p["color"]),
				gouverner = (bool)p["gouverner"],
				hand = intList(p["hand"]),
				playArea = intList(p["playArea"]),
				type = JsonUtils.intFromJsonData(p["type"]),
				victoryPointsOverbuildByCrane = JsonUtils.intFromJsonData(p["victoryPointsOverbuildByCrane"]),
				lastChosenPhase = intList(p["lastChosenPhase"]),
				extendedTimeout = floatOf(p["extendedTimeout"]),
				standartTimeout = floatOf(p["standartTimeout"]),
				aiImage = JsonUtils.intFromJsonData(p["aiImage"]),
				aiStrength = JsonUtils.intFromJsonData(p["aiStrength"])
			}).ToList();
			priceTable = tables(t["priceTable"]).Select(p => new PriceData {
				blue = JsonUtils.intFromJsonData(p["blue"]),
				white = JsonUtils.intFromJsonData(p["white"]),
				brown = JsonUtils.intFromJsonData(p["brown"]),
				black = JsonUtils.intFromJsonData(p["black"]),
				silver = JsonUtils.intFromJsonData(p["silver"])
			}).ToList();
		}

		/// <summary>
		/// Builds a fresh object, so nothing from an earlier load carries over.
		/// </summary>
		public static RawGameData createFromJson(string json)
		{
			var data = new RawGameData();
			data.fromHashtable(SerializeHelper.Decode(json));
			return data;
		}

		/// <summary>
		/// A fresh Hashtable is used, so the JSON holds exactly the keys toHashtable writes.
		/// </summary>
		public string toJson()
		{
			var t = new Hashtable();
			toHashtable(t);
			return SerializeHelper.Encode(t);
		}
	}
}
