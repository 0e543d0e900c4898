/*
 * Keeps the fan's cards in a collection that pushes a fresh copy of itself, with the fan's
 * context, to the CardPool on the same object after every insert, removal or clear.
 */
using System.Collections.ObjectModel;
using UnityEngine;
using sanjuan;

/** @brief cards laid out beside the hand while a player chooses from them (drawn, shown or kept cards) */
[RequireComponent(typeof(CardPool))]
public class CardFan : MonoBehaviour
{
    /// <summary>
    /// Adding n cards one at a time refreshes the pool n times, while Clear refreshes it once.
    /// </summary>
    public class CardList : Collection<Card>
    {
        private readonly CardFan fan;

        public CardList(CardFan fan)
        {
            this.fan = fan;
        }

        protected override void InsertItem(int index, Card item)
        {
            base.InsertItem(index, item);
            fan.refresh();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            fan.refresh();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            fan.refresh();
        }
    }

    public AbstractCard.Context context = AbstractCard.Context.SIDEHAND;

    private CardList cardList;

    public CardList cards
    {
        get
        {
            if (cardList == null)
            {
                // Made on first access, because it needs this fan and a field initializer cannot
                // refer to this.
                cardList = new CardList(this);
            }
            return cardList;
        }
    }

    protected virtual void refresh()
    {
        var pool = GetComponent<CardPool>();
        pool.context = context;
        // The pool receives a copy, so later changes reach it only through another refresh.
        pool.cards = new System.Collections.Generic.List<Card>(cards);
    }
}
