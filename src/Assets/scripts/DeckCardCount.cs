/*
 * Keeps a TextMesh showing the size of either the draw deck or the discard pile of GameLoop's
 * game. Refresh messages and game events recount from the game. Patch messages instead add a delta
 * to the number currently displayed, so the shown count can run ahead of the real lists until the
 * next refresh.
 */
using UnityEngine;

using sanjuan;

public class DeckCardCount : MonoBehaviour {

	/// <summary>
	/// Chooses which pile this counter follows, and which patch and refresh messages it answers.
	/// </summary>
	public Type type;

    private TextMesh text;

    // Use this for initialization
    void Start () {
        text = gameObject.GetComponent<TextMesh>();
        refresh();
        
        Messenger.AddListener<int>("patchDeckCount", delegate(int delta) {
            if (type == Type.DECK)
            {
                // Patches build on the shown text, not the game, so they accumulate: "40", then -1
                // gives "39", then -1 gives "38".
                text.text = (cardCount() + delta).ToString();
            }
        });
        Messenger.AddListener<int>("patchTrashCount", delegate(int delta) {
            if (type == Type.TRASH)
            {
                text.text = (cardCount() + delta).ToString();
            }
        });
        
        Messenger.AddListener("refreshDeckCount", delegate() {
            if (type == Type.DECK)
            {
                refresh();
            }
        });
        Messenger.AddListener("refreshTrashCount", delegate() {
            if (type == Type.TRASH)
            {
                refresh();
            }
        });
        
        Messenger.AddListener<Player>("activePlayer", delegate (Player player)
        {
            refresh();
        });
        Messenger.AddListener<Game>("startGame", delegate (Game game)
        {
            refresh();
        });
        Messenger.AddListener<int>("startRound", delegate(int roundCounter) {
            refresh();
        });
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    private int cardCount() {
        // The precondition is that the text holds a plain integer; int.Parse throws otherwise.
        return int.Parse(text.text);
    }
    
    private void refresh() {
        // Before the game exists this does nothing, and the text keeps its current value.
        if ((text != null) && (GameLoop.instance != null) && (GameLoop.instance.getGame() != null))
        {
            // The count defaults to the draw deck, and TRASH replaces it with the discard pile.
            int count = GameLoop.instance.getGame().deck.cards.Count;
            if (type == Type.TRASH)
            {
                count = GameLoop.instance.getGame().deck.discardedCards.Count;
            }
            text.text = count.ToString();
        }
    }

    public enum Type {
        DECK,
        TRASH
    }
}
