/*
 * Holds the whole state of one card game: a deck, the players, a rotating queue of price tables, a
 * seeded random generator and round and action counters. A game is set up by building the deck
 * with setupStandardDeck, adding price tables, shuffling with the shared generator and then adding
 * players, each of whom draws from that deck. createFromRawData builds a new Game from
 * RawGameData, while setContent overwrites an existing one in place. Both resolve card ids through
 * an id-to-card map, so cards can refer to one another. calculateHash reduces the card layout to a
 * CRC32 string for comparing states, and calculateWinnerRanking orders players by victory points.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NPack.Interfaces;



namespace sanjuan
{
	public class Game
	{
		public List <Card> allCards;
		public GameOutput output;
		public Deck deck;
		public List <Player> players;
		public Queue <PriceTable> priceTables;
		public CardFactory cardFactory;
		public int roundCounter;
		/// <summary>
		/// Seeded with a MersenneTwister in the constructor; every deck shuffle, draw and
		/// price-table shuffle here uses it, so the same seed and the same call order reproduce the
		/// same deal.
		/// </summary>
		public System.Random random;
		/// <summary>
		/// Kept so deepCopy can construct its copy from the same seed.
		/// </summary>
		public int randomSeed;
		public Type type;
		/// <summary>
		/// Nothing in this class changes it; it is only copied in deepCopy and restored from
		/// RawGameData.
		/// </summary>
		public int actionSequenceNumber;

		public enum Type
		{
			LOCAL = 0,
			NETWORK_QUICK = 1,
			NETWORK_NORMAL = 2,
			TUTORIAL = 3,
		}
        
		/// <summary>
		/// Output starts as GameOutputNull, and SanityChecks.enableAll runs on every construction,
		/// including copies. The deck, players and price tables start empty, so setup or loading
		/// must fill them.
		/// </summary>
		public Game (Type type, CardFactory cardFactory, int seed)
		{
			allCards = new List <Card> ();
			this.type = type;
			this.random = new NPack.MersenneTwister (seed);
			this.randomSeed = seed;
			this.output = new GameOutputNull ();
			SanityChecks.enableAll();
			this.cardFactory = cardFactory;
			deck = new Deck ();
			players = new List <Player> ();
			priceTables = new Queue <PriceTable> ();
		}

		/// <summary>
		/// Averages this colour's price over every table in the queue, not just the current one;
		/// with the standard tables White gives (1+1+2+2+1)/5 = 1.4.
		/// </summary>
		public float getApproximatePrice(CardDefinition.Color color) {
			return (float)priceTables.Select((PriceTable t) => t.getPrice(color)).Average();
		}

		/// <summary>
		/// The head of the queue is the current table.
		/// </summary>
		public PriceTable getCurrentPriceTable ()
		{
			if (priceTables.Count == 0) {
				throw new Exception ("no prices available");
			}

			return priceTables.Peek ();
		}

		/// <summary>
		/// Moves the head to the tail, so tables cycle and none are lost; with five tables, five
		/// calls bring the first back to the head.
		/// </summary>
		public void switchToNextPriceTable ()
		{
			if (priceTables.Count == 0) {
				throw new Exception ("no prices available");
			} 

			PriceTable table = priceTables.Dequeue ();
			priceTables.Enqueue (table);
		}

		/// <summary>
		/// The argument order is blue, white, brown, black, silver, which is the same order
		/// deepCopy reads the prices in.
		/// </summary>
		public void addPriceTable (int bluePrice,
		                          int whitePrice,
		                          int brownPrice,
		                          int blackPrice,
		                          int silverPrive)
		{
			PriceTable table = new PriceTable ();
			table.setPrices (bluePrice,
			                whitePrice,
			                brownPrice,
			                blackPrice,
			                silverPrive);
			priceTables.Enqueue (table);
		}



		/// <summary>
		/// Needs a filled deck. It takes one Indigokueperei into the play area and draws four hand
		/// cards with the game's generator, so the order in which players are added decides who
		/// gets which cards.
		/// </summary>
		public Player setupAndAddStandartPlayer (int id, string name)
		{
			Player player = new Player (id, name);
			player.playArea.cards.Add (deck.searchAndRemoveCardFromDeck (CardDefinition.Type.Indigokueperei));
			player.hand.cards.AddRange (deck.drawCards (4, random));

			Log.instance ().write ("GAME", string.Format ("SETUP player id={0} hand={1} playarea={2}", 
													   id, 
													   player.hand.cards.Select ((c) => c.id).contentToString (),
														player.playArea.cards.Select ((c) => c.id).contentToString ()));
            
            
			players.Add (player);
			return player;
		}

		/// <summary>
		/// Builds 110 cards: 4 types × 2 = 8, then four groups of 23 (one type of 8 plus five of
		/// 3), and 10 at the end. deck.cards is cleared, but allCards is only appended to.
		/// </summary>
		public void setupStandardDeck (CardFactory factory)
		{
			deck.cards.Clear ();
            
			deck.createAndAddCards (factory, CardDefinition.Type.Zunfthalle, 2);
			deck.createAndAddCards (factory, CardDefinition.Type.Palast, 2);
			deck.createAndAddCards (factory, CardDefinition.Type.Triumphbogen, 2);
			deck.createAndAddCards (factory, CardDefinition.Type.Rathaus, 2);
            
			deck.createAndAddCards (factory, CardDefinition.Type.Reiter, 3);
			deck.createAndAddCards (factory, CardDefinition.Type.Bibliothek, 3);
			deck.createAndAddCards (factory, CardDefinition.Type.Silberschmelze, 8);
			deck.createAndAddCards (factory, CardDefinition.Type.Markthalle, 3);
			deck.createAndAddCards (factory, CardDefinition.Type.Siegessaeule, 3);
			deck.createAndAddCards (factory, CardDefinition.Type.Steinbruch, 3);
            
			deck.createAndAddCards (factory, CardDefinition.Type.Kaffeeroesterei, 8);
			deck.createAndAddCards (factory, CardDefinition.Type.Schreinerei, 3);
			deck.createAndAddCards (factory, CardDefinition.Type.Turm, 3);
			deck.createAndAddCards (factory, CardDefinition.Type.Kapelle, 3);
			deck.createAndAddCards (factory, CardDefinition.Type.Aquaedukt, 3);
			deck.createAndAddCards (factory, CardDefinition.Type.Praefektur, 3);
            
			deck.createAndAddCards (factory, CardDefinition.Type.Statue, 3);
			deck.createAndAddCards (factory, CardDefinition.Type.Tabakspeicher, 8);
			deck.createAndAddCards (factory, CardDefinition.Type.Brunnen, 3);
			deck.createAndAddCards (factory, CardDefinition.Type.Marktstand, 3);
			deck.createAndAddCards (factory, CardDefinition.Type.Kran, 3);
			deck.createAndAddCards (factory, CardDefinition.Type.Armenhaus, 3);
            
			deck.createAndAddCards (factory, CardDefinition.Type.Schwarzmarkt, 3);
			deck.createAndAddCards (factory, CardDefinition.Type.Handelsstation, 3);
			deck.createAndAddCards (factory, CardDefinition.Type.Zuckermuehle, 8);
			deck.createAndAddCards (factory, CardDefinition.Type.Schmiede, 3);
			deck.createAndAddCards (factory, CardDefinition.Type.Archiv, 3);
			deck.createAndAddCards (factory, CardDefinition.Type.Goldgrube, 3);
            
			// setupAndAddStandartPlayer takes one of these ten out of the deck for each player.
			deck.createAndAddCards (factory, CardDefinition.Type.Indigokueperei, 10);

			foreach (var card in deck.cards) {
				allCards.Add (card);
			}
		}

		/// <summary>
		/// Five fixed tables; their order only matters until they are shuffled.
		/// </summary>
		public void setupStandardPriceTable ()
		{
			priceTables.Clear ();
			addPriceTable(1, 1, 1, 2, 2);
			addPriceTable(1, 1, 2, 2, 3);
			addPriceTable(1, 2, 2, 3, 3);
			addPriceTable(1, 2, 2, 2, 3);
			addPriceTable(1, 1, 2, 2, 2);
       
		}

		/// <summary>
		/// Rebuilds the queue in shuffled order; this is the same as the second half of shuffle().
		/// </summary>
		public void shufflePriceTables ()
		{
			PriceTable[] tables = priceTables.ToArray ();
			Shuffle.shuffle (tables, random);
            
			priceTables.Clear ();
 
			foreach (var item in tables) {
				priceTables.Enqueue (item);
			}
						
		}

		/// <summary>
		/// Sorts a copy, so the players list keeps its order. The comparator returns -1 when a has
		/// more points, so the highest comes first; ties fall to handcardResCount. Points are
		/// recomputed on each comparison, and List.Sort is unstable, so fully tied players have no
		/// guaranteed order.
		/// </summary>
		public List <Player> calculateWinnerRanking ()
		{
			List <Player> ranking = new List <Player> ();

			ranking.AddRange (players);

			ranking.Sort ((Player a, Player b) =>
			{
				VictoryPointCalculator.VictoryPointDetails detailsA = VictoryPointCalculator.calculateDetails (a);
				VictoryPointCalculator.VictoryPointDetails detailsB = VictoryPointCalculator.calculateDetails (b);

				if (detailsA.sum > detailsB.sum) {
					return -1;
				}
				if (detailsA.sum < detailsB.sum) {
					return 1;
				}

				if (detailsA.handcardResCount > detailsB.handcardResCount) {
					return -1;
				}
				if (detailsA.handcardResCount < detailsB.handcardResCount) {
					return 1;
				}

				return 0;
			});


			return ranking;
		}

        

		/// <summary>
		/// Indexing [0] throws when there are no players.
		/// </summary>
		public Player calculateWinner ()
		{
			return calculateWinnerRanking () [0];
		}

		public int calculateVps (Player p)
		{
			return VictoryPointCalculator.calculate (p);
		}

		/// <summary>
		/// List.Contains uses Card's equality, checked against every player's hand.
		/// </summary>
		public bool isInHand (Card c)
		{
			foreach (var p in players) {
				if (p.hand.cards.Contains (c)) {
					return true;
				}
			}
            
			return false;
		}

		public bool isInPlayarea (Card c)
		{
			foreach (var p in players) {
				if (p.playArea.cards.Contains (c)) {
					return true;
				}
			}
			return false;
		}

		// card is in the hand or the play area
		public bool isInHandOrPlayarea (Card c)
		{
			return isInHand (c) || isInPlayarea (c);
		}

		public bool is2PlayerGame ()
		{
			return players.Count == 2;
		}

		/// <summary>
		/// The copy's generator restarts from randomSeed rather than continuing this game's
		/// sequence. Price tables are re-added in current queue order, so the current table stays
		/// at the head, and output is left at GameOutputNull.
		/// </summary>
		public Game deepCopy ()
		{
			Game copy = new Game (type, cardFactory, randomSeed);
			copy.roundCounter = roundCounter;
			copy.actionSequenceNumber = actionSequenceNumber;
            
			foreach (var table in priceTables) {
				copy.addPriceTable (table.getPrice (CardDefinition.Color.Blue),
				                   table.getPrice (CardDefinition.Color.White),
				                   table.getPrice (CardDefinition.Color.Brown),
				                   table.getPrice (CardDefinition.Color.Black),
				                   table.getPrice (CardDefinition.Color.Silver));
			}

			copy.deck = deck.deepCopy ();
            
			foreach (var player in players) {
				copy.players.Add (player.deepCopy ());
			}

			return copy;
		}

		/// <summary>
		/// Lazily yields only ids present in the map, so unknown ids are dropped silently instead
		/// of throwing.
		/// </summary>
		private static IEnumerable <Card> mapIdsToCards (Dictionary <int, Card> idCardMap, IEnumerable <int> ids)
		{
			foreach (int id in ids) {
				if (idCardMap.ContainsKey (id)) {
					yield return idCardMap [id];
				}
			}
		}

		/// <summary>
		/// Uses a fresh CardFactory, so findCardById on the result looks only at cards created
		/// here.
		/// </summary>
		public static Game createFromRawData (RawGameData gameData)
		{
 
			CardFactory factory = new CardFactory ();
			Game game = new Game ((Game.Type) gameData.type, factory, gameData.seed);
			Dictionary <int, Card> idCardMap = new Dictionary <int, Card> ();
			// The first pass creates every card so the second pass can resolve cardOnTop and
			// cardsBelow, whatever order the cards appear in.
			foreach (var cardData in gameData.cards) {
				Card card = factory.create ((CardDefinition.Type)cardData.type, cardData.id);
				idCardMap [cardData.id] = card;
				game.allCards.Add (card);
			}

			foreach (var cardData in gameData.cards) {
				Card card = idCardMap [cardData.id];
				// If the id is not in the map, cardOnTop is left as the factory made it.
				if (idCardMap.ContainsKey (cardData.cardOnTop)) {
					card.cardOnTop = idCardMap [cardData.cardOnTop];
				}
                
				// A cardsBelow list is only created when the data has entries.
				if (cardData.cardsBelow.Count > 0) {
					if (card.cardsBelow == null) {
						card.cardsBelow = new List <Card> ();
					}
					card.cardsBelow.AddRange (mapIdsToCards (idCardMap, cardData.cardsBelow));
				}
			}

			game.deck.cards.AddRange (mapIdsToCards (idCardMap, gameData.deckCards));
			game.deck.discardedCards.AddRange (mapIdsToCards (idCardMap, gameData.discardedCards));
			game.deck.removedCards.AddRange (mapIdsToCards (idCardMap, gameData.removedCards));

	
			foreach (var playerData in gameData.players) {
				Player player = new Player (playerData.id, playerData.name);
                
				player.alreadyUsedHisBibliothek = playerData.alreadyUsedHisBibliothek;
                
				player.color = (Player.Color)playerData.color;
				player.gouverner = playerData.gouverner;
				player.hand.cards.AddRange (mapIdsToCards (idCardMap, playerData.hand));
				player.playArea.cards.AddRange (mapIdsToCards (idCardMap, playerData.playArea));
				player.type = (Player.Type)playerData.type;
				player.victoryPointsOverbuildByCrane = playerData.victoryPointsOverbuildByCrane;
				// Phase numbers are cast directly to Effect.Phase.
				player.lastChosenPhases = playerData.lastChosenPhase.Select ((int x) => (Effect.Phase) x).ToList ();
				player.extendedTimeout = playerData.extendedTimeout;
				player.standartTimeout = playerData.standartTimeout;
                player.aiImage = playerData.aiImage;
				player.aiStrength = (AIPlayerFactory.Strength) playerData.aiStrength;
				
				game.players.Add (player);
			}

			game.priceTables.Clear ();
			foreach (var priceData in gameData.priceTable) {
				game.addPriceTable (priceData.blue, priceData.white, priceData.brown, priceData.black, priceData.silver);
			}

			game.roundCounter = gameData.roundCounter;
			game.actionSequenceNumber = gameData.actionSequenceNumber;

			// Validation runs after every field and the price tables are restored.
			SanityChecks.checkGame (game);

			return game;
		}

		/// <summary>
		/// Delegates to cardFactory rather than searching allCards.
		/// </summary>
		public Card findCardById (int id)
		{
			return cardFactory.findCardById (id);
		}

		/// <summary>
		/// Only play areas are searched, not hands; it throws if no player owns the card.
		/// </summary>
		public Player findPlayerOwnerByCardId (int cardId)
		{
			foreach (var player in players) {
				if (player.playArea.cards.Any ((Card card) => card.id == cardId)) {
					return player;
				}
			}

			throw new Exception ("player not found by card id: " + cardId);
		}

		public Player findPlayerById (int id)
		{
			foreach (var player in players) {
				if (player.id == id) {
					return player;
				}
			}

			throw new Exception ("player not found: " + id);
		}

		/// <summary>
		/// Cards are sorted by id in descending order (+1 when x.id &lt; y.id), so list order does
		/// not change the result. Each card appends id/type/top flag/below-list followed by ".";
		/// for example, id 7 with nothing on top and nothing below gives "7/&lt;type&gt;/0/{}."
		/// Null or empty lists give "{}".
		/// </summary>
		private string calculateHashHelperFromCardList (IEnumerable <Card> cards)
		{
			if (cards == null || cards.Count () == 0) {
				return "{}";
			}
           
			List <Card> sorted = new List<Card> (cards);
			sorted.Sort ((Card x, Card y) =>
			{
				if (x.id < y.id) {
					return +1;
				}
				if (x.id > y.id) {
					return -1;
				}
				return 0;
			});
            
			System.Text.StringBuilder sb = new System.Text.StringBuilder ();
			foreach (var card in sorted) {
				sb.Append (card.id);
				sb.Append ("/");
				sb.Append ((int) card.type);
				sb.Append ("/");

				// Only whether a card lies on top is recorded, not which card it is.
				sb.Append (card.cardOnTop == null ? "0" : "X");
				sb.Append ("/");
                
				// Recursion covers nested stacks of cards below.
				sb.Append (calculateHashHelperFromCardList (card.cardsBelow));
				sb.Append (".");
			}
            
			return sb.ToString ();
		}

		/// <summary>
		/// Covers player names and every card zone, but not price tables, counters or other player
		/// fields, so states that differ only in those hash equal.
		/// </summary>
		public string calculateHash ()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder ();
			foreach (var player in players) {
				sb.Append (player.name);
				sb.Append ("-");
                
				sb.Append (calculateHashHelperFromCardList (player.playArea.cards));
				sb.Append ("-");
                
				sb.Append (calculateHashHelperFromCardList (player.hand.cards));
				sb.Append ("-");
			}

			sb.Append (calculateHashHelperFromCardList (deck.cards));
			sb.Append ("-");
            
			sb.Append (calculateHashHelperFromCardList (deck.discardedCards));
			sb.Append ("-");
            
			sb.Append (calculateHashHelperFromCardList (deck.removedCards));
			sb.Append ("-");
            
            
			return Crc32.CRC32OfString (sb.ToString ());
		}

		/// <summary>
		/// Updates the state in place, keeping the existing Card and Player objects. Any mismatch
		/// in player count, card count or type throws before anything changes.
		/// </summary>
		public void setContent (RawGameData gameData)
		{

			if (gameData.players.Count != players.Count) {
				throw new Exception ("player numbers differ");
			}

			if (gameData.cards.Count != allCards.Count) {
				throw new Exception ("card numbers differ");
			}

			if (gameData.type != (int) type) {
				throw new Exception ("game type differs");
			}

			// The map comes from allCards, so an id in the data that allCards lacks throws
			// KeyNotFoundException at the lookup below.
			Dictionary <int, Card> idCardMap = new Dictionary <int, Card> ();
			foreach (var card in allCards) {
				idCardMap [card.id] = card;
			}

			foreach (var cardData in gameData.cards) {
				Card card = idCardMap [cardData.id];
				if (idCardMap.ContainsKey (cardData.cardOnTop)) {
					card.cardOnTop = idCardMap [cardData.cardOnTop];
				} else {
					// Unlike createFromRawData, an unresolved id clears the reference.
					card.cardOnTop = null;
				}
                
				// An existing list is reset even when the new data has no cards below.
				if (cardData.cardsBelow.Count > 0 || card.cardsBelow != null) {
					if (card.cardsBelow == null) {
						card.cardsBelow = new List <Card> ();
					}
					card.cardsBelow.Clear ();
					card.cardsBelow.AddRange (mapIdsToCards (idCardMap, cardData.cardsBelow));
				}
			}

			deck.cards.Clear ();
			deck.cards.AddRange (mapIdsToCards (idCardMap, gameData.deckCards));

			deck.discardedCards.Clear ();
			deck.discardedCards.AddRange (mapIdsToCards (idCardMap, gameData.discardedCards));

			deck.removedCards.Clear ();
			deck.removedCards.AddRange (mapIdsToCards (idCardMap, gameData.removedCards));


			foreach (var playerData in gameData.players) {
				// Players are matched by id, and findPlayerById throws if one is absent. Name and
				// player type are not overwritten.
				Player player = findPlayerById (playerData.id);
                
				player.alreadyUsedHisBibliothek = playerData.alreadyUsedHisBibliothek;
                
				player.color = (Player.Color)playerData.color;
				player.gouverner = playerData.gouverner;
				player.hand.cards.Clear ();
				player.hand.cards.AddRange (mapIdsToCards (idCardMap, playerData.hand));
				player.playArea.cards.Clear ();
				player.playArea.cards.AddRange (mapIdsToCards (idCardMap, playerData.playArea));
				player.victoryPointsOverbuildByCrane = playerData.victoryPointsOverbuildByCrane;
                
				player.lastChosenPhases = playerData.lastChosenPhase.Select ((int x) => (Effect.Phase) x).ToList ();
				player.extendedTimeout = playerData.extendedTimeout;
				player.standartTimeout = playerData.standartTimeout;
                player.aiImage = playerData.aiImage;
                player.aiStrength = (AIPlayerFactory.Strength)playerData.aiStrength;
				

			}

			priceTables.Clear ();
			foreach (var priceData in gameData.priceTable) {
				addPriceTable (priceData.blue, priceData.white, priceData.brown, priceData.black, priceData.silver);
			}
            
			roundCounter = gameData.roundCounter;
			actionSequenceNumber = gameData.actionSequenceNumber;
			SanityChecks.checkGame (this);
		}

		/// <summary>
		/// Shuffles the deck first and the price tables second; swapping the order changes which
		/// random numbers each step uses, and so changes the deal for a given seed.
		/// </summary>
		public void shuffle ()
		{
			deck.shuffleDeck (random);

			PriceTable[] tables = priceTables.ToArray ();
			priceTables.Clear ();
			Shuffle.shuffle (tables, random);

            foreach (var item in tables)
            {
                priceTables.Enqueue(item);
            }
			
		}
	}
}
