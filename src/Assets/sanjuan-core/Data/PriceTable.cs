/*
 * Keeps five sale prices indexed by the colour's enum number, answers the price for a colour and
 * compares tables by their prices.
 */
namespace sanjuan
{
	/** @brief one trading house tile: the cards a good of each colour sells for */
	public class PriceTable
	{
		private int[] prices = new int[5];

		public PriceTable()
		{
		}

		public PriceTable(int blue, int white, int brown, int black, int silver)
		{
			setPrices(blue, white, brown, black, silver);
		}

		public void setPrices(int blue, int white, int brown, int black, int silver)
		{
			prices = new int[] { blue, white, brown, black, silver };
		}

		public int getPrice(CardDefinition.Color color)
		{
			int index = (int)color;
			// A colour whose number is past the fifth slot sells for 0 rather than throwing.
			return index < prices.Length ? prices[index] : 0;
		}

		public override bool Equals(object obj)
		{
			var other = obj as PriceTable;
			if (other == null)
			{
				return false;
			}
			for (int i = 0; i < prices.Length; i++)
			{
				if (prices[i] != other.prices[i])
				{
					return false;
				}
			}
			return true;
		}

		public override int GetHashCode()
		{
			int hash = 0;
			foreach (var price in prices)
			{
				// Folds the prices in order with factor 31, so tables that are equal under Equals
				// get equal hashes: 1/1/1/2/2 gives 1, 32, 993, 30785 and then 954337.
				hash = hash * 31 + price;
			}
			return hash;
		}

		public override string ToString()
		{
			return string.Join("/", prices);
		}
	}
}
