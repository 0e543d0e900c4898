using UnityEngine;
using sanjuan;

/** @brief the main player's hand on the board: the cards the game has dealt to it */
public class HandFan : CardFan
{
    private Player owner;
    private bool visible = true;

    public HandFan()
    {
        context = AbstractCard.Context.HAND;
    }

    /** @brief whose hand it is: the fan then shows that player's hand cards */
    public Player player
    {
        get { return owner; }
        set
        {
            owner = value;
            cards.Clear();
            if (owner != null)
            {
                foreach (var card in owner.hand.cards)
                {
                    cards.Add(card);
                }
            }
        }
    }

    public bool isVisible
    {
        get { return visible; }
        set
        {
            visible = value;
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(visible);
            }
        }
    }

    protected override void refresh()
    {
        base.refresh();
        isVisible = visible;
    }
}
