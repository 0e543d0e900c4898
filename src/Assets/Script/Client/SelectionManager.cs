using System;
using System.Collections.Generic;
using System.Linq;
using sanjuan;
using UnityEngine;

/// <summary>
/// Handles the selection of cards on card column hovering.
/// </summary>
public class SelectionManager : MonoBehaviour
{
    private sanjuan.Player.ChoseCardType type;
    private int minAmountToChoose;
    private int maxAmountToChoose;
    private Player currentlySelectingPlayer;
    private List<Card> cards;
    private List<Card> disableTheseCards = new List<Card>();
    private Dictionary<Card, SelectionState> cardSelectionStates = new Dictionary<Card, SelectionState>();
    private AbstractCard.Context currentContext = AbstractCard.Context.UNKNOWN;
    
    public static SelectionManager instance;
    
    private bool isSelectionActive;

    public SelectionManager()
    {
    }

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        updateOkButton();

        Messenger.AddListener("uiSelectionButtonClick", () =>
        {
            toggleSelectionDisplay();
        });
        Messenger.AddListener("uiSelectionOpen", () =>
        {
            open();
        });

    }

    private bool isOpen()
    {
        // The display counts as open only while the flow manager shows this exact list instance,
        // so a different pool being open does not count.
        return FlowManager.instance.cardPool.cards == cards && FlowManager.instance.isOpen;
    }

    private void open()
    {
        Log.instance().writeWarning("OPEN");
        // Does nothing while this selection is already shown or when there are no cards to
        // display.
        if (!isOpen() && cards != null && cards.Count > 0)
        {
            FlowManager.instance.openWithCards(cards, currentContext);
            Messenger.Broadcast("sfxOpenCards");
        }
    }

    public void close()
    {
        if (isOpen())
        {
            FlowManager.instance.close();
            Messenger.Broadcast("sfxCloseCards");
        }
    }

    private void toggleSelectionDisplay()
    {
        if (isOpen()) close();
        else open();
    }

    protected void updateOkButton()
    {
        // first count selected cards
        var isValid = cards != null && isCurrentSelectionValid();
        Messenger.Broadcast("uiSetEnableOkButton", isValid);
        Messenger.Broadcast("uiSelectionInfoUpdate", new SelectionInfo(isValid, minAmountToChoose, maxAmountToChoose, countSelectedCards(), type));
    }

    public void setCardSelectionState(Card card, SelectionState state)
    {
        // With a maximum of zero every change is ignored.
        if (maxAmountToChoose == 0)
        {
            return;
        }
        // A single pick behaves like a radio choice: any earlier pick drops back to Focused before
        // the new state is stored.
        if (maxAmountToChoose == 1)
        {
            foreach (var c in cardSelectionStates.Keys.ToList())
            {
                if (cardSelectionStates[c] == SelectionState.FocusedAndSelected) cardSelectionStates[c] = SelectionState.Focused;
            }
        }

        // A pick beyond the maximum is ignored. For a maximum of 1 the count is already 0 after
        // the reset above, so the new pick replaces the old one.
        if (state == SelectionState.FocusedAndSelected && countSelectedCards() == maxAmountToChoose)
        {
            // skip
        }
        else
        {
            cardSelectionStates[card] = state;
        }

        Messenger.Broadcast("uiOpenInfoBar");

        updateOkButton();

        // For PayWith, once two full-production cards are picked, the remaining focused
        // full-production cards are reported as Unfocused until a pick is removed.
        if (type == Player.ChoseCardType.PayWith)
        {
            // LOGIC: if there are two selected then full-production cards that are NOT selected
            // will be disabled
            var selected = getCardsWithSelectionState(SelectionState.FocusedAndSelected).Where(c => c.isFullProductionCard());
            var focused = getCardsWithSelectionState(SelectionState.Focused).Where(c => c.isFullProductionCard());
            if (selected.Count() >= 2)
            {
                disableTheseCards = focused.ToList();
            }
            else
            {
                disableTheseCards.Clear();
            }
        }
    }

    public SelectionState getCardSelectionState(Card card)
    {
        // check whether this card is anybody elses
        bool enemyCard = false;
        // Cards owned by another player read as Normal unless enemy cards are set to be
        // highlighted.
        if (!ApplicationDefines.isEnemyCardsHighlighted())
        {
            foreach (var player in GameLoop.instance.getGame().players)
            {
                if (player != currentlySelectingPlayer && player.ownsCard(card))
                {
                    enemyCard = true;
                    break;
                }
            }
        }
        // if no selection, then just normal
        if (!isSelectionActive || card == null || enemyCard)
        {
            return SelectionState.Normal;
        }
        if (disableTheseCards != null && disableTheseCards.Contains(card))
        {
            return SelectionState.Unfocused;
        }
        // otherwise return the stored state of the card
        return cardSelectionStates.getValueWithDefault(card, SelectionState.Unfocused);
    }

    private int countSelectedCards()
    {
        return cardSelectionStates.Values.Where(s => s == SelectionState.FocusedAndSelected).Count();
    }

    public bool isCurrentSelectionValid()
    {
        int selectedCards = countSelectedCards();
        // Both bounds are inclusive; for example min 1 and max 2 is valid with 1 or 2 picks and
        // invalid with 0.
        return minAmountToChoose <= selectedCards && selectedCards <= maxAmountToChoose;
    }

    private IEnumerable<Card> getCardsWithSelectionState(SelectionState state)
    {
        return cardSelectionStates.Where(p => p.Value == state).Select(p => p.Key);
    }

    /// <summary>
    /// Gets the current selection. Gather all cards that are focused AND selected.
    /// </summary>
    /// <returns>
    /// The current selection.
    /// </returns>
    public List<Card> getCurrentSelection()
    {
        return getCardsWithSelectionState(SelectionState.FocusedAndSelected).ToList();
    }

    public void clearSelectionFocus()
    {
        Messenger.Broadcast("uiRemoveOverwritePlayersHandContent");
        currentlySelectingPlayer = null;
        currentContext = AbstractCard.Context.UNKNOWN;
        isSelectionActive = false;
        close();
        if (cards != null)
        {
            cards = null;
        }
        Messenger.Broadcast("uiClearSelectionFocus");
        cardSelectionStates.Clear();
        disableTheseCards.Clear();
        updateOkButton();
    }

    public void Update()
    {
        // Runs every frame, so listeners get the button and info state continuously, not only on
        // changes.
        updateOkButton();
        Messenger.Broadcast("uiNotifySelectionOpenStatus", isOpen());
    }

    /// <summary>
    /// Start the selection process. The player gets asked for a selection of one or more cards.
    /// </summary>
    /// <param name="type">
    /// Reason for the request such as PayWith or PullIn.
    /// See <see cref="sanjuan.Player.ChoseCardType" />
    /// </param>
    /// <param name="minAmountToChoose">
    /// Lower bound of the amount of cards to select.
    /// </param>
    /// <param name="maxAmountToChoose">
    /// Upper bound of the amount of cards to select.
    /// </param>
    /// <param name="cardsToChooseFrom">
    /// The cards that are selectable. This should be a DECK! Not a stack or list.
    /// </param>
    public void setSelectionFocus(Player player, Player.ChoseCardType type, int minAmountToChoose, int maxAmountToChoose, IList<Card> cardsToChooseFrom)
    {
        // Resets the previous selection and closes its display before the new one is set up.
        clearSelectionFocus();
        currentlySelectingPlayer = player;
        // Cards already in the player's play area or hand are left out of the opened display; hand
        // cards are shown through the hand overlay instead. If every card is such a card, open()
        // shows nothing.
        cards = cardsToChooseFrom.Where(card => !player.playArea.cards.Contains(card) && !player.hand.cards.Contains(card)).ToList();

        // if hand cards are part of the selection process we show the overwrite players hand cards mask
        if (type == Player.ChoseCardType.PayWith || cardsToChooseFrom.Any(card => player.hand.cards.Contains(card) == true))
        {
            // we need to construct the combined list of hands and deck cards with consequitive order
            var combinedList = new List<Card>(player.hand.cards);
            // Hand cards come first, followed by the remaining candidates in their given order,
            // each only once.
            foreach (var card in cardsToChooseFrom)
            {
                if (!combinedList.Contains(card))
                {
                    combinedList.Add(card);
                }
            }
            Messenger.Broadcast("uiOverwritePlayersHandContent", combinedList);
            Messenger.Broadcast("uiShowPlayersHand", player);

            // this is for both selecting yourself and your enemy
            currentContext = AbstractCard.Context.HAND;
        }
        else
        {
            // this is just for selecting the enemy's hand, because the enemy's hand is displayable
            // on center slot above the enemys indicator card
            currentContext = AbstractCard.Context.SIDEHAND;
        }

        this.type = type;
        this.minAmountToChoose = minAmountToChoose;
        this.maxAmountToChoose = maxAmountToChoose;
        Messenger.Broadcast("uiSetSelectionFocus", cardsToChooseFrom);
        cardSelectionStates.Clear();

        // When the number of candidates equals the minimum, all of them start selected. For
        // example, 3 cards with a minimum of 3 are all picked and already valid.
        bool preselectCards = cardsToChooseFrom.Count == minAmountToChoose;

        // For Show, cards start Unfocused rather than Focused.
        if (type == Player.ChoseCardType.Show)
        {
            foreach (var card in cardsToChooseFrom)
            {
                cardSelectionStates[card] = SelectionState.Unfocused;
            }
        }
        else
        {
            foreach (var card in cardsToChooseFrom)
            {
                cardSelectionStates[card] = preselectCards ? SelectionState.FocusedAndSelected : SelectionState.Focused;
            }
        }
        updateOkButton();
        // Until this flag is set, getCardSelectionState reports Normal for every card.
        isSelectionActive = true;
        open();
    }

    public struct SelectionInfo
    {
        public bool isValid;
        public int minAmount;
        public int maxAmount;
        public int currentAmount;
        public Player.ChoseCardType type;

        public SelectionInfo(bool isValid, int minAmount, int maxAmount, int currentAmount, Player.ChoseCardType type)
        {
            this.isValid = isValid;
            this.minAmount = minAmount;
            this.maxAmount = maxAmount;
            this.currentAmount = currentAmount;
            this.type = type;
        }
    }

    public enum SelectionState
    {
        Normal, Unfocused, Focused, FocusedAndSelected
    }
}
