/*
 * Abstract card container whose subclasses supply only getCards. Every query calls getCards again
 * and walks it in full, so results follow the current contents. The helpers build on each other:
 * findAnyOfType uses findAny, which uses filter; hasAny calls has for each type, and has counts
 * cards of one type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace sanjuan
{
	public abstract class CardCollection
	{
		// api
		public abstract IEnumerable<Card> getCards();

		/// <summary>
		/// Cards are visited in getCards order, and the callback runs only for cards the filter
		/// accepts.
		/// </summary>
		public void visitFiltered(CardFilter filterFun, CardAction callbackFun)
		{
			foreach(var card in getCards()) 
			{
				if(filterFun(card))
					callbackFun(card);
			}
		}

		public void visit(CardAction callbackFun)
		{
			foreach(var card in getCards()) 
			{
				callbackFun(card);
			}
		}


		public List<Card> filter(CardFilter filterFun)
		{
			var results = new List<Card>();
			
			foreach(var card in getCards()) 
			{
				if(filterFun(card))
					results.Add(card);
			}

			return results;
		}

		public Card findAnyOfType(CardDefinition.Type type)
		{
			return findAny((c) => c.type == type);
		}

		/// <summary>
		/// With no arguments this returns false; otherwise it may do one full count per type before
		/// a match.
		/// </summary>
		public bool hasAny(params CardDefinition.Type[] types)
		{
            foreach (CardDefinition.Type type in types)
			{
				if(has(type))
					return true;
			}
			return false;
		}
        
        public bool has(CardDefinition.Type type)
		{
			return countNumberOfType(type) > 0;
		}

		/// <summary>
		/// Each card is tested once against the list, so repeated types do not double count:
		/// passing (Kran, Kran) with two Kran cards gives 2.
		/// </summary>
		public int countNumberOfTypes(params CardDefinition.Type[] types)
		{
			var typesList = types.toList();
			return getCards().Where(c => typesList.Contains(c.type)).Count();
		}

		public int countNumberOfType(CardDefinition.Type type)
		{
			return getCards().Where(c => c.type == type).Count();
		}
		
		/// <summary>
		/// Only the number of distinct keys is returned and the per-cost tallies go unused: costs
		/// 1, 1, 3 give 2, and an empty collection gives 0.
		/// </summary>
		public int countNumberOfDistinctCosts()
		{
			var colCosts = new Dictionary<int,int>();
			foreach(var card in  getCards())
			{
				var cost = card.cost;
				if(colCosts.ContainsKey(cost))
				{
					colCosts[cost] = colCosts[cost] + 1;
				}
				else
				{
					colCosts[cost] = 1;
				}
			}
			return colCosts.Keys.Count;
		}
		
		/// <summary>
		/// The whole filtered list is built first, so the filter runs on every card even after a
		/// match; null means nothing matched.
		/// </summary>
		public Card findAny(CardFilter filterFun)
		{
			var list = filter(filterFun);
			if(list.Count > 0)
				return list[0];
			
			return null;
		}

		public delegate bool CardFilter(Card card);

		public delegate void CardAction(Card card);
	}
}
