/*
 * Keeps one instantiated card object per visible card in an assigned list and positions them.
 * Setting cards syncs at once, and Update syncs again each frame. Each sync creates objects for
 * new cards that pass cardFilter, destroys objects whose cards left the list or fail the filter,
 * and raises evListChanged only when something was added or removed. Unless isManuallyArranged is
 * set, arrangeCards then places every object through funArrange, which Start fills with an even
 * spread if none was given.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using sanjuan;

public class CardPool : MonoBehaviour
{
    public AbstractCard.Context context;

    public delegate void CallbackWithGameObject(GameObject o);

    public delegate void CallbackWithGameObjects(List<GameObject> objects);

    /// <summary>
    /// Maps a card's index and the total card count to that card's local position.
    /// </summary>
    public delegate Vector3 ArrangeFunc(int i, int count);

    /// <summary>
    /// Card to created object; lookups use the Card type's own equality.
    /// </summary>
    private Dictionary<Card, GameObject> cardObjectMap = new Dictionary<Card, GameObject>();

    private IList<Card> _cards;

    public IList<Card> cards
    {
        get { return this._cards; }
        set
        {
            this._cards = value;
            syncCardList();
        }
    }

    /// <summary>
    /// Null shows every card. It is checked on every sync, so a card that fails it later loses its
    /// object and gets a new one when it passes again.
    /// </summary>
    public Func<Card, bool> cardFilter;

    public ArrangeFunc funArrange;

    /// <summary>
    /// When true, Update keeps syncing but leaves positions to the caller.
    /// </summary>
    public bool isManuallyArranged;

    /// <summary>
    /// Raised after card and context are set on the new object but before its refresh.
    /// </summary>
    public event CallbackWithGameObject evObjectCreated;

    public event CallbackWithGameObjects evListChanged;

    public String cardPrefabResourceName = "Prefabs/PrefCard";

    private void Start()
    {
        if (funArrange == null)
        {
            funArrange = delegate(int i, int count)
                             {
                                 // The index range 0 to count-1 is spread over a span of count*100
                                 // centred on zero; three cards give a span of 300 from -150 to
                                 // 150.
                                 float cardWidthAndSpace = (float) count*100;
                                 float x = MathHelper.mapIntoRange(i, 0, count - 1, -cardWidthAndSpace/2, cardWidthAndSpace/2);
                                 return new Vector3(x, -0, -5);                                 
                             };
        }
    }

    protected bool isVisible(Card card)
    {
        if(cardFilter == null) return true;
        return cardFilter(card);
    }

    protected void syncCardList()
    {
        // Set whenever an object is created or destroyed; it gates evListChanged at the end.
        bool change = false;
        // any cards given
        if (this._cards != null)
        {
            // add new cards to client
            foreach (Card card in this._cards)
            {
                if(!isVisible(card))
                {
                    continue;
                }

                if (!cardObjectMap.ContainsKey(card))
                {
                    change = true;
                    // The prefab is loaded by resource path each time a card object is created.
                    GameObject goCard = (GameObject) GameObject.Instantiate(Resources.Load(this.cardPrefabResourceName));
                    goCard.transform.parent = this.gameObject.transform;
                    goCard.name = "Card_" + card.type;
                    AbstractCard cardScript = goCard.GetComponent<AbstractCard>();
                    cardScript.card = card;
                    cardScript.context = this.context;
                    this.cardObjectMap.Add(card, goCard);
                    if (evObjectCreated != null)
                    {
                        evObjectCreated(goCard);
                    }
                    cardScript.refresh();
                    if (goCard.GetComponent<PrefCard>() != null)
                    {
                        goCard.GetComponent<PrefCard>().isVisible = true;
                    }
                }
            }
            // remove deleted cards from client
            List<Card> deleteCard = new List<Card>();
            // Removals are collected first and applied after the loop, because a Dictionary cannot
            // be changed while it is enumerated.
            foreach (var entry in this.cardObjectMap)
            {
                // A card is removed when it is no longer in the list or no longer passes the
                // filter.
                if (!(_cards.Contains(entry.Key) && isVisible(entry.Key)))
                {
                    change = true;
                    Destroy(entry.Value);
                    deleteCard.Add(entry.Key);
                }
            }

            foreach (var card in deleteCard)
            {
                cardObjectMap.Remove(card);
            }
        }
            // no cards given, remove all cards from client
        else
        {
            // With no list, all objects are destroyed; change is set only if an object still
            // existed.
            foreach (var entry in this.cardObjectMap)
            {
                if (entry.Value != null)
                {
                    change = true;
                    Destroy(entry.Value);
                }
            }
            this.cardObjectMap.Clear();
        }

        // only call if something was added or removed
        if (change && this.evListChanged != null)
        {
            // Listeners receive every remaining object, not only the ones that changed.
            this.evListChanged(cardObjectMap.Values.toList());
        }
    }

    protected void arrangeCards()
    {
        if (funArrange != null)
        {
            int count = cardObjectMap.Count;
            int index = 0;
            // Order follows the dictionary's enumeration; entries holding null are skipped and
            // take no index.
            foreach (var entry in this.cardObjectMap)
            {
                if (entry.Value != null)
                {
                   entry.Value.transform.localPosition = funArrange(index, count);
                   index++;
                }
            }
        }
        else
        {
            // Used only when funArrange is null, which Start prevents unless it is cleared later.
            // Cards step 80 units along x from the pool's world position, applied as local
            // positions.
            Vector3 pos = this.transform.position;
            Vector3 gap = new Vector3(80, 0, 0);

            foreach (var entry in this.cardObjectMap)
            {
                if (entry.Value != null)
                {
                    entry.Value.transform.localPosition = new Vector3(pos.x, pos.y, pos.z);
                    pos += gap;
                }
            }
        }
    }

    private void Update()
    {
        syncCardList();
        if (!isManuallyArranged)
        {
            arrangeCards();
        }
    }

    /// <summary>
    /// Calls fun once for each object the pool currently tracks.
    /// </summary>
    public void visitObjects(Action<GameObject> fun)
    {
        foreach (var entry in this.cardObjectMap)
        {
            fun(entry.Value);
        }
    }
}
