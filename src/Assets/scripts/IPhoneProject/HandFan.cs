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

    private bool handOpen;

    private void Start()
    {
        Messenger.AddListener<Player>("uiShowPlayersHand", p => { if (p == owner) handOpen = true; });
        Messenger.AddListener<Player>("uiHidePlayersHand", p => { if (p == owner) handOpen = false; });
    }

    /** @brief a tap on the fan, not on one of its cards (also passed on by a PassthroughTrigger), opens the hand or closes it */
    private void OnTouchClick(InputLayer.Hit hit)
    {
        if (owner != null && hit.gameObject.transform.parent != transform)
        {
            Messenger.Broadcast(handOpen ? "uiHidePlayersHand" : "uiShowPlayersHand", owner);
        }
    }

    protected override void refresh()
    {
        base.refresh();
        isVisible = visible;
    }
}
