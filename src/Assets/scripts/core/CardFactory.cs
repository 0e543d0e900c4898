/*
 * Builds and registers the card catalogue, then creates numbered card instances and looks them up
 * by id. The constructor fills a type-to-definition table once. Every created card is stored in an
 * id map, so findCardById and dump see the same cards that create handed out. Ids come from one
 * counter. The counter keeps running past any id a caller passes in explicitly, so later automatic
 * ids never reuse it.
 */
using System.Collections.Generic;
using System;

namespace sanjuan
{
	public class CardFactory
	{
		/// <summary>
		/// Next id handed out by create(type). It starts at 1 and is raised to one past any
		/// explicit id that create(type, id) receives.
		/// </summary>
		private int nextFreeId = 1;
		/// <summary>
		/// Catalogue of card templates, one per type. create looks up the template for a type here.
		/// </summary>
		private Dictionary<CardDefinition.Type, CardDefinition> definitions = new Dictionary<CardDefinition.Type, CardDefinition>();
		/// <summary>
		/// Every card created so far, keyed by id. A second create with the same id replaces the
		/// earlier entry.
		/// </summary>
		private Dictionary<int, Card> idCardMap = new Dictionary<int, Card>();

		public CardFactory()
		{
			// The catalogue is filled here, so getDefinition and create can be used right after
			// construction.
			init ();
		}

		private void addDefinition(CardDefinition definition)
		{
			// The indexer is used rather than Add, so a type registered twice keeps its last
			// definition instead of throwing.
			definitions [definition.type] = definition;
		}

		private void init()
		{
			// The clear comes first, so calling init again rebuilds the catalogue from scratch
			// rather than adding to it.
			definitions.Clear ();

			// production buildings
			addDefinition(new CardDefinition("Indigoküperei", CardDefinition.Type.Indigokueperei, CardDefinition.Special.Production, 1, 1, CardDefinition.Color.Blue,				new EffectProduce ("Besitzer produziert 1x Indigo")));
			// Each production building carries an EffectProduce. The violet buildings below carry
			// effects that take numeric amounts and, for some, a colour set that limits which
			// buildings the effect applies to.
			addDefinition(new CardDefinition("Zuckermühle", CardDefinition.Type.Zuckermuehle, CardDefinition.Special.Production, 2, 1, CardDefinition.Color.White,				new EffectProduce ("Besitzer produziert 1x Zucker")));
			addDefinition(new CardDefinition("Tabakspeicher", CardDefinition.Type.Tabakspeicher, CardDefinition.Special.Production, 3, 2, CardDefinition.Color.Brown,				new EffectProduce ("Besitzer produziert 1x Tabak")));
			addDefinition(new CardDefinition("Kaffeerösterei", CardDefinition.Type.Kaffeeroesterei, CardDefinition.Special.Production, 4, 2, CardDefinition.Color.Black,				new EffectProduce ("Besitzer produziert 1x Kaffee")));
			addDefinition(new CardDefinition("Silberschmelze", CardDefinition.Type.Silberschmelze, CardDefinition.Special.Production, 5, 3, CardDefinition.Color.Silver,				new EffectProduce ("Besitzer produziert 1x Silber")));

			// violet normal buildings
			addDefinition(new CardDefinition("Aquädukt", CardDefinition.Type.Aquaedukt, CardDefinition.Special.Normal, 3, 2, CardDefinition.Color.Violet,						new EffectIncreaseProduction("Besitzer produziert 1 Ware mehr", 1)));
			// Steinbruch and Schmiede share EffectCostReduction and differ only in their colour
			// set: VioletCardColors versus ProductionCardColors.
			addDefinition(new CardDefinition("Markthalle", CardDefinition.Type.Markthalle, CardDefinition.Special.Normal, 4, 2, CardDefinition.Color.Violet,						new EffectIncreateSellPrice("Besitzer erhält beim Verkauf für eine Ware 1 Karte mehr", 1)));
			addDefinition(new CardDefinition("Steinbruch", CardDefinition.Type.Steinbruch, CardDefinition.Special.Normal, 4, 2, CardDefinition.Color.Violet,						new EffectCostReduction("Besitzer zahlt beim Bau eines violetten Gebäudes 1 Karte weniger", 1, CardDefinition.VioletCardColors)));
			addDefinition(new CardDefinition("Handelsstation", CardDefinition.Type.Handelsstation, CardDefinition.Special.Normal, 2, 1, CardDefinition.Color.Violet,			new EffectIncreaseSell("Besitzer darf 1 Ware mehr verkaufen", 1)));
			addDefinition(new CardDefinition("Marktstand", CardDefinition.Type.Marktstand, CardDefinition.Special.Normal, 2, 1, CardDefinition.Color.Violet,					new EffectDrawAdditionalCardsOnSell("Besitzer erhält 1 Karte vom Stapel, wenn er mindestens 2 Waren verkauft")));
			addDefinition(new CardDefinition("Schreinerei", CardDefinition.Type.Schreinerei, CardDefinition.Special.Normal, 3, 2, CardDefinition.Color.Violet,					new EffectDrawAdditionalCardsOnBuild("Besitzer erhält 1 Karte vom Stapel, nachdem er ein violettes Gebäude gebaut hat")));
			addDefinition(new CardDefinition("Kapelle", CardDefinition.Type.Kapelle, CardDefinition.Special.Normal, 3, 2, CardDefinition.Color.Violet,							new EffectDepositCardsHere("Besitzer darf 1 Handkarte unter seine Kapelle legen (je 1 SP am Spielende)")));
			addDefinition(new CardDefinition("Schmiede", CardDefinition.Type.Schmiede, CardDefinition.Special.Normal, 1, 1, CardDefinition.Color.Violet,							new EffectCostReduction("Besitzer zahlt beim Bau eines Produktionsgebäudes 1 Karte weniger", 1, CardDefinition.ProductionCardColors)));

			// violet special buildings
			addDefinition(new CardDefinition("Statue", CardDefinition.Type.Statue, CardDefinition.Special.Denkmal, 3, 3, CardDefinition.Color.Violet,							new EffectNo("Denkmal (ohne besondere Funktion)")));
			// The three monuments here are the only entries flagged Special.Denkmal, and they are
			// given EffectNo.
			addDefinition(new CardDefinition("Reiter", CardDefinition.Type.Reiter, CardDefinition.Special.Denkmal, 5, 5, CardDefinition.Color.Violet,							new EffectNo("Denkmal (ohne besondere Funktion)")));
			addDefinition(new CardDefinition("Siegessäule", CardDefinition.Type.Siegessaeule, CardDefinition.Special.Denkmal, 4, 4, CardDefinition.Color.Violet,					new EffectNo("Denkmal (ohne besondere Funktion)")));
			addDefinition(new CardDefinition("Turm", CardDefinition.Type.Turm, CardDefinition.Special.Normal, 3, 2, CardDefinition.Color.Violet,										new EffectChangeHandMaximum("Besitzer darf bis zu 12 Karten auf der Hand haben", 12)));
			addDefinition(new CardDefinition("Goldgrube", CardDefinition.Type.Goldgrube, CardDefinition.Special.Normal, 1, 1, CardDefinition.Color.Violet,						new EffectDrawAndConditionalKeep("Besitzer deckt 4 Karten auf: haben sie verschiedene Baukosten, darf er eine beliebige davon behalten")));
			addDefinition(new CardDefinition("Präfektur", CardDefinition.Type.Praefektur, CardDefinition.Special.Normal, 3, 2, CardDefinition.Color.Violet,						new EffectKeepMoreCards("Besitzer behält von der Auswahl 1 Karte mehr", 1)));
			addDefinition(new CardDefinition("Armenhaus", CardDefinition.Type.Armenhaus, CardDefinition.Special.Normal, 2, 1, CardDefinition.Color.Violet,						new EffectDrawIfLessCards("Besitzer erhält 1 Karte vom Stapel, wenn er nach dem Bauen nur 0 oder 1 Karte auf der Hand hat", 1, 1)));
			addDefinition(new CardDefinition("Zunfthalle", CardDefinition.Type.Zunfthalle, CardDefinition.Special.Normal, 6, 0, CardDefinition.Color.Violet,					new EffectVictoryPointsForBuildings("Besitzer erhält 2 zusätzliche Siegpunkte für jedes Produktionsgebäude", CardDefinition.ProductionCardColors, 2)));
			addDefinition(new CardDefinition("Palast", CardDefinition.Type.Palast, CardDefinition.Special.Normal, 6, 0, CardDefinition.Color.Violet,								new EffectNo("Besitzer erhält 1 zusätzlichen Siegpunkt für jeweils 4 Siegpunkte")));
			addDefinition(new CardDefinition("Bibliothek", CardDefinition.Type.Bibliothek, CardDefinition.Special.Normal, 5, 3, CardDefinition.Color.Violet,						new EffectNo("Besitzer nutzt das Privileg seiner Rolle doppelt")));
			addDefinition(new CardDefinition("Brunnen", CardDefinition.Type.Brunnen, CardDefinition.Special.Normal, 2, 1, CardDefinition.Color.Violet,							new EffectDrawIfHighProduction("Besitzer erhält 1 Karte vom Stapel, wenn er wenigstens 2 Waren produziert", 1, 2)));
			addDefinition(new CardDefinition("Rathaus", CardDefinition.Type.Rathaus, CardDefinition.Special.Normal, 6, 0, CardDefinition.Color.Violet,							new EffectVictoryPointsForBuildings("Besitzer erhält 1 zusätzlichen Siegpunkt für jedes violette Gebäude", CardDefinition.VioletCardColors, 1)));
			addDefinition(new CardDefinition("Kran", CardDefinition.Type.Kran, CardDefinition.Special.Normal, 2, 1, CardDefinition.Color.Violet,									new EffectCrane("Besitzer darf ein eigenes Gebäude überbauen (und zahlt nur die Differenz)")));
			addDefinition(new CardDefinition("Triumphbogen", CardDefinition.Type.Triumphbogen, CardDefinition.Special.Normal, 6, 0, CardDefinition.Color.Violet,				new EffectTriumphbogen("Besitzer erhält für 1-2-3 eigene Denkmäler zusätzliche 4-6-8 Siegpunkte")));
			addDefinition(new CardDefinition("Archiv", CardDefinition.Type.Archiv, CardDefinition.Special.Normal, 1, 1, CardDefinition.Color.Violet,							new EffectChangeDiscardSourceToHand("Besitzer darf statt der erhaltenen Karten auch Handkarten abgeben")));
			addDefinition(new CardDefinition("Schwarzmarkt", CardDefinition.Type.Schwarzmarkt, CardDefinition.Special.Normal, 2, 1, CardDefinition.Color.Violet,				new EffectSchwarzmarkt("Besitzer darf 1 oder 2 beliebige Waren abgeben und spart dafür beim Bauen 1 oder 2 Karten")));
		}

		/// <summary>
		/// Uses the dictionary indexer directly, so a type missing from the catalogue throws
		/// KeyNotFoundException rather than returning null.
		/// </summary>
		public CardDefinition getDefinition(CardDefinition.Type type)
		{
			return definitions [type];
		}

		/// <summary>
		/// Creates a card with a caller-chosen id, which lets a saved or transmitted card be
		/// rebuilt under its known id. A type not in the catalogue raises an exception, and then no
		/// card is stored.
		/// </summary>
		public Card create(CardDefinition.Type type, int id)
		{
			if (definitions.ContainsKey (type)) 
			{
				// For example, with nextFreeId at 1, create(type, 10) sets it to 11, so the next
				// create(type) gets 11. An id lower than the counter leaves the counter unchanged.
				nextFreeId = Math.Max (nextFreeId, id + 1);

				var newCard = new Card (id, definitions[type]);
				// Registering the card makes it reachable through findCardById.
				idCardMap [id] = newCard;
				return newCard;
			} 
			else 
			{
				throw new Exception ("card type not defined: " + type);
			}
		}

		/// <summary>
		/// Creates a card with an automatic id by taking the counter's value and delegating to
		/// create(type, id).
		/// </summary>
		public Card create(CardDefinition.Type type)
		{
			int id = nextFreeId;
			// The counter advances before the delegate runs, so an id is used up even when the
			// type turns out to be undefined.
			nextFreeId++;

			return create (type, id);
		}

		/// <summary>
		/// Returns the instance stored by create. An unknown id raises an exception instead of
		/// returning null.
		/// </summary>
		public Card findCardById(int id)
		{
			if (idCardMap.ContainsKey (id)) 
			{
				return idCardMap [id];
			} 
			else 
			{
				throw new Exception ("card not found: " + id);
			}
		}

		/// <summary>
		/// Writes one log line per created card under the CARDFACTORY tag. The order follows the
		/// dictionary's enumeration.
		/// </summary>
		public void dump()
		{
			foreach(KeyValuePair<int, Card> kvp in idCardMap)
			{
				Log.instance().write("CARDFACTORY", new string[] { "DUMP " + kvp.Value });
			}
		}
	}
}
