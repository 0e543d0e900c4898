/*
 * Holds the fixed data for one kind of card: its type, cost, victory points, name, color, special
 * category and effect. Whether a card is a production card or a violet card is worked out from the
 * special category alone, not from the color. The constructor sets every field, and two shared
 * static lists group the colors into production colors and the violet color.
 */
using System.Collections.Generic;

namespace sanjuan
{

public class CardDefinition
{
			/// <summary>
			/// No values are given explicitly, so each member takes its position from 0 to 28, as
			/// the trailing comments show; inserting or reordering members shifts every later
			/// number.
			/// </summary>
			public enum Type
			{
				Aquaedukt, 				// 0
				Archiv, 				// 1
				Armenhaus, 				// 2
				Bibliothek, 			// 3
				Brunnen, 				// 4
				Goldgrube, 				// 5
				Handelsstation, 		// 6
				Indigokueperei, 		// 7
				Kapelle, 				// 8
				Kaffeeroesterei,		// 9		
				Kran, 					// 10		
				Markthalle, 			// 11		
				Marktstand, 			// 12		
				Palast, 				// 13	
				Praefektur, 			// 14	
				Rathaus,				// 15			
				Reiter, 				// 16	
				Schwarzmarkt, 			// 17	
				Schmiede, 				// 18	
				Schreinerei, 			// 19	
				Silberschmelze, 		// 20	
				Siegessaeule, 			// 21	
				Statue, 				// 22	
				Steinbruch, 			// 23	
				Tabakspeicher, 			// 24	
				Turm, 					// 25	
				Triumphbogen, 			// 26	
				Zuckermuehle, 			// 27	
				Zunfthalle,				// 28			
			}
			public Type type;
			public bool isProductionCard()
			{
				return special == Special.Production;
			}

			/// <summary>
			/// This is the exact complement of isProductionCard, so Normal and Denkmal cards both
			/// count as violet, and every card is exactly one of the two kinds.
			/// </summary>
			public bool isVioletCard()
			{
				return special != Special.Production;
			}
			public int cost;
			public int victoryPoints;
			public string name;
			
			public enum Color
			{
				Blue, White, Brown, Black, Silver, Violet
			}
			
			public enum Special
			{
				Normal, Denkmal, Production
			}
			
			public Color color;
			
			public Effect effect;
			public Special special;
	

			/// <summary>
			/// These are static, mutable List instances shared by all readers; five colors are
			/// listed for production cards and one for violet cards.
			/// </summary>
			public static List<Color> ProductionCardColors = new List<Color>(new Color[] {Color.Blue, Color.White, Color.Brown, Color.Black, Color.Silver });
			public static List<Color> VioletCardColors = new List<Color>(new Color[] {Color.Violet });
			


		/// <summary>
		/// Nothing here checks that color agrees with special, so the caller keeps the two
		/// consistent.
		/// </summary>
		public CardDefinition(string name, Type type, Special special, int cost, int victoryPoints, Color color, Effect effect)
		{
			this.cost = cost;
			this.name = name;
			this.victoryPoints = victoryPoints;
			this.color = color;
			this.effect = effect;
			this.special = special;
			this.type = type;
		}
};

}
