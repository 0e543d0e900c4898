using UnityEngine;
using sanjuan;

/** @brief the main player's hand, opened when the game asks that player to choose from it */
public class HandDisplay : MonoBehaviour
{
    public Player player;
    public bool isOpen;

    private void Start()
    {
        Messenger.AddListener<Player>("uiShowPlayersHand", p => { if (p == player) isOpen = true; });
        Messenger.AddListener<Player>("uiHidePlayersHand", p => { if (p == player) close(); });
    }

    public void setPlayersHand(Player newPlayer)
    {
        player = newPlayer;
    }

    public void close()
    {
        isOpen = false;
    }
}
