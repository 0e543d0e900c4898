/*
 * A debug panel for editing a player's cards directly. Messages "newGame" and "activePlayer" keep
 * track of the game, the target player and a target card list, which starts as that player's play
 * area. The GUI method toggles the panel, and blocks InputLayer input while it is open. One column
 * offers a spawn button for each card type. The other column lists the target cards with remove
 * buttons, and in the play area it adds -/+ buttons for production cards' top card and for
 * Kapelle's cards below. Every button that edits cards also switches off
 * SanityChecks.isCardCountCheckEnabled.
 */
using UnityEngine;
using System.Collections.Generic;
using sanjuan;

public class Cheat : MonoBehaviour {


    /// <summary>
    /// While true, "activePlayer" messages are ignored, so the player picked inside the panel stays
    /// selected.
    /// </summary>
    public bool open = false;
    /// <summary>
    /// Number of CardDefinition.Type values, used to size the spawn list's scrollable content.
    /// </summary>
    private int typesCount;
    private Game game;
    private Player activePlayer;
    /// <summary>
    /// The player's own hand or play-area list, not a copy: spawns and removals change game state
    /// at once. Hand versus play area is told apart later by reference equality against this field.
    /// </summary>
    private List<Card> cardsDestination;

    public Vector2 scrollPositionNew = Vector2.zero;
    public Vector2 scrollPositionCurrent = Vector2.zero;


	// Use this for initialization
	void Awake () {
        // A new game always restarts targeting the first player's play area.
        Messenger.AddListener<Game>("newGame", delegate (Game game)
        {
            this.game = game;
            activePlayer = game.players[0];
            cardsDestination = activePlayer.playArea.cards;
        });
        Messenger.AddListener<Player>("activePlayer", delegate (Player activePlayer)
        {
            if (!open)
            {
                this.activePlayer = activePlayer;
                cardsDestination = activePlayer.playArea.cards;
            }
        });

        typesCount = 0;
        foreach (var t in System.Enum.GetValues(typeof(CardDefinition.Type)))
        {
            typesCount += 1;
        }

    }

    private void _OnGUI()
    {
        // The button is drawn first and then the player check is made, so without a player the
        // click does nothing.
        if (GUI.Button(new Rect(350, 0, 80, 20), "Cheat") && activePlayer != null)
        {
            open = !open;
            if (open)
            {
                InputLayer.instance.disableInput();
            }
            else
            {
                InputLayer.instance.enableInput();
            }
        }
        if (open)
        {
            float rowH = 30;
            float col1W = 150;
            if (activePlayer != null)
            {
                Vector2 rowOffset = new Vector2(0, 0);
            
            
                // Content height is one row per type plus one spare row, e.g. 9 types × 30 = 270 +
                // 30 = 300 px inside a 280 px viewport.
                scrollPositionNew = GUI.BeginScrollView(new Rect(280, 30, col1W + 30, 280), scrollPositionNew, new Rect(0, 0, col1W + 10, rowH * (typesCount + 1)));
                foreach (var t in System.Enum.GetValues(typeof(CardDefinition.Type)))
                {
                    if (GUI.Button(new Rect(rowOffset.x, rowOffset.y, col1W, rowH), t.ToString()))
                    {
                    	spawnCardOfType((CardDefinition.Type)t);
                        SanityChecks.isCardCountCheckEnabled = false;
                    }
                    rowOffset = rowOffset + new Vector2(0, rowH);
                }
                GUI.EndScrollView();

                if (GUI.Button(new Rect(10, 30, col1W, rowH), "active player: " + activePlayer.name)) 
                {
                    // Cycles to the next player with wrap-around: with 3 players at index 2, (2 +
                    // 1) % 3 = 0. It keeps the same kind of destination, hand or play area.
                    int idx = game.players.IndexOf(activePlayer);
                    bool isHand = cardsDestination == activePlayer.hand.cards;
                    activePlayer = game.players[(idx + 1) % game.players.Count];
                    cardsDestination = isHand ? activePlayer.hand.cards : activePlayer.playArea.cards;
                }

                bool hand = cardsDestination == activePlayer.hand.cards;
                if (GUI.Button(new Rect(10, 30+rowH+10, col1W, rowH), "cards: " + (hand ? "hand" : "playarea")))
                {
                    if (hand)
                    {
                        cardsDestination = activePlayer.playArea.cards;
                    }
                    else
                    {
                        cardsDestination = activePlayer.hand.cards;
                    }
                }
                // Recomputed because the toggle above may have just swapped the list this frame.
                hand = cardsDestination == activePlayer.hand.cards;
                rowOffset = new Vector2(0, 0);
                scrollPositionCurrent = GUI.BeginScrollView(new Rect(10, 30 + rowH + 10 + rowH + 10, col1W + 100, 180), scrollPositionCurrent, new Rect(0, 0, col1W + 10, rowH * (cardsDestination.Count + 1)));
                // Removal is deferred: removing from cardsDestination inside the foreach would
                // invalidate its enumerator. After a click the loop breaks, so the rows below it
                // are not drawn this pass.
                Card removeCard = null;
                foreach (Card c in cardsDestination)
                {
                    if (GUI.Button(new Rect(rowOffset.x, rowOffset.y, col1W, rowH), c.ToString()))
                    {
                        removeCard = c;
                        SanityChecks.isCardCountCheckEnabled = false;
                        break;
                    }
                    // The top-card and below-card controls exist only in the play area, not in the
                    // hand.
                    if (!hand)
                    {
                        if (c.isProductionCard())
                        {
                            if (c.cardOnTop != null)
                            {
                                if (GUI.Button(new Rect(rowOffset.x + col1W + 5, rowOffset.y, 20, rowH), "-"))
                                {
                                    game.deck.discardCard(c.cardOnTop);
                                    c.cardOnTop = null;
                                    SanityChecks.isCardCountCheckEnabled = false;
                                }
                            }
                            // This is a separate check, not an else: after "-" clears cardOnTop,
                            // the "+" button is drawn in the same pass.
                            if (c.cardOnTop == null)
                            {
                                if (GUI.Button(new Rect(rowOffset.x + col1W + 25, rowOffset.y, 20, rowH), "+"))
                                {
                                    // If the draw yields null, nothing is placed, but the count
                                    // check is still switched off.
                                    Card draw = game.deck.drawCard(game.random);
                                    if (draw != null)
                                    {
                                        c.cardOnTop = draw;
                                    }
                                    SanityChecks.isCardCountCheckEnabled = false;
                                }
                            }
                        }
                        // Kapelle's "-" discards the oldest card below (index 0) before removing
                        // it from the list. Its "+" is always shown, with no upper limit.
                        if (c.type == CardDefinition.Type.Kapelle)
                        {
                            if (c.cardCountBelow > 0)
                            {
                                if (GUI.Button(new Rect(rowOffset.x + col1W + 5, rowOffset.y, 20, rowH), "-"))
                                {
                                    game.deck.discardCard(c.cardsBelow[0]);
                                    c.cardsBelow.RemoveAt(0);
                                    SanityChecks.isCardCountCheckEnabled = false;
                                }
                            }
                            if (GUI.Button(new Rect(rowOffset.x + col1W + 25, rowOffset.y, 20, rowH), "+"))
                            {
                                Card draw = game.deck.drawCard(game.random);
                                if (draw != null)
                                {
                                    c.putCardBelow(draw);
                                }
                                SanityChecks.isCardCountCheckEnabled = false;
                            }
                        }
                    }
                    rowOffset = rowOffset + new Vector2(0, rowH);
                }
                if (removeCard != null)
                {
                    cardsDestination.Remove(removeCard);
                }
                GUI.EndScrollView();
            }
        }
    }

    /// <summary>
    /// Does nothing until a game, player and target list exist. The new card from cardFactory is
    /// appended to the end of the target list.
    /// </summary>
    private void spawnCardOfType(CardDefinition.Type t)
    {
        if (game != null && activePlayer != null && cardsDestination != null)
        {
            SanityChecks.isCardCountCheckEnabled = false;
            cardsDestination.Add(game.cardFactory.create(t));
        }
    }
}
