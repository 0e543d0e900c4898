/*
 * Shows one card in a large detail view and reflects its selection state. Unity calls Update each
 * frame, which calls refresh and then updateGraphicIfNecessary. That method redraws texture and
 * texts only on the first draw, when a different card object is assigned, or when the selection
 * state differs from the one last drawn, kept in currentCard and currentVisibleSelection.
 * refreshSelection swaps materials for the state and, for FocusedAndSelected, starts the
 * coAnimateSwoosh coroutine. click toggles a card between Focused and FocusedAndSelected through
 * SelectionManager, and the next frame's redraw picks up the change.
 */
using System;
using UnityEngine;
using System.Collections;
using sanjuan;

public class CardDetails : AbstractCard
{
    public GameObject cardImage;
    public GameObject resourceIcon;

    public TextMesh textTitle;
    public TextMesh textCostRight;
    public TextMesh textName;
    public TextMesh textText;
    public TextMesh textVictoryPointsNumber;
    public TextMesh textVictoryPointsText;

    /// <summary>
    /// The card last drawn; it is compared by reference, so an equal but different card object
    /// still forces a redraw.
    /// </summary>
    private Card currentCard;
    /// <summary>
    /// False until the first draw, so the first frame with a card always draws it.
    /// </summary>
    private bool initialzed;

    public Texture overlayTexture;
    public Texture selectionTexture;
    public Material normalMaterial;
    public Material overlayMaterial;

    public float overlayTimeFactor;

    /// <summary>
    /// Hidden in Awake and shown again only by the FocusedAndSelected branch of refreshSelection.
    /// </summary>
    public GameObject glow;

    /// <summary>
    /// Cleared by every other selection branch, which also makes a running coAnimateSwoosh loop
    /// stop early.
    /// </summary>
    private bool swooshAnimationTriggered = false; // if overlaytexture animation is playing
    public float swooshSpeed; // speed of overlaytexture animation.

    /// <summary>
    /// When true, selectionState always reports Normal, so clicks change nothing and no overlay or
    /// glow is shown.
    /// </summary>
    public bool ignoreSelectionState;
    

    /// <summary>
    /// Raised on every click before the selection toggle, whatever the selection state.
    /// </summary>
    public event Action evClick;


    /// <summary>
    /// Falls back to Normal when there is no card or no SelectionManager, so callers never need a
    /// null check on the manager.
    /// </summary>
    private SelectionManager.SelectionState selectionState
    {
        get
        {
            if (ignoreSelectionState || card == null || SelectionManager.instance == null)
            {
                return SelectionManager.SelectionState.Normal;
            }
            return SelectionManager.instance.getCardSelectionState(card);
        }
    }

    /// <summary>
    /// Glow and resource icon start hidden; refreshSelection and updateGraphicIfNecessary turn them
    /// on later when needed.
    /// </summary>
    private void Awake()
    {
        this.glow.renderer.enabled = false;
        this.resourceIcon.renderer.enabled = false;
    }

    void Start()
    {
    }

    /// <summary>
    /// Only Focused and FocusedAndSelected are toggled; Normal and Unfocused fall through with only
    /// evClick raised. A Focused or FocusedAndSelected state implies SelectionManager.instance
    /// exists, because selectionState returns Normal otherwise.
    /// </summary>
    public void click()
    {
		if(evClick != null)
			evClick();

        switch (selectionState)
        {
            case SelectionManager.SelectionState.Focused:
                // first click: focus on, unfocus other cards
                SelectionManager.instance.setCardSelectionState(card, SelectionManager.SelectionState.FocusedAndSelected);
                Messenger.Broadcast("sfxSingleCardClick");
                break;

            case SelectionManager.SelectionState.FocusedAndSelected:
                // second click: unselect
                SelectionManager.instance.setCardSelectionState(card, SelectionManager.SelectionState.Focused);
                Messenger.Broadcast("sfxSingleCardClick");
                break;
        }

		if(SelectionManager.instance != null)
			Log.instance().write("SELCARDD", SelectionManager.instance.getCardSelectionState(card).ToString());
    }

    void Update()
    {
        refresh();
    }
    
    #region refresh

    /// <summary>
    /// Runs every frame from Update; it stays cheap because updateGraphicIfNecessary returns early
    /// unless something changed.
    /// </summary>
    public override void refresh()
    {
        //update card
        updateGraphicIfNecessary(card);
    }

    private void setGlowVisible(bool isVisible)
    {
    }

    /// <summary>
    /// Selection state last applied by refreshSelection; a mismatch with selectionState triggers a
    /// redraw.
    /// </summary>
    private SelectionManager.SelectionState currentVisibleSelection;

    /// <summary>
    /// The parameter shadows the card property; refresh passes that property in.
    /// </summary>
    private void updateGraphicIfNecessary(Card card)
    {
        bool isCardVisible = card != null;
        if (isCardVisible)
        {
            // The displayed card changed or got initialzed?
            if (!initialzed || !ReferenceEquals(card, currentCard) || currentVisibleSelection != selectionState)
            {
                // A card shown from the HAND context with another card on top is drawn face down
                // with the alternate texture and texts.
                bool isCardFaceDown = (context == Context.HAND && card.cardOnTop != null);

                initialzed = true;
                currentCard = card;

                // Re-activates the image in case the whole object was deactivated earlier while no
                // card was set.
                this.cardImage.SetActiveRecursively(true);
                // setup Texture

                refreshSelection();

                Texture cardTexture;
                if (isCardFaceDown)
                {
                    cardTexture = Resources.Load("card_detail/gfe_sj_playfield_card_detail_ressource_03") as Texture;
                }
                else
                {
                    cardTexture = Resources.Load(CardSpriteDefines.getPathToDetailTexture(card.type)) as Texture;
                }

                // If the texture fails to load, the previously shown texture stays in place.
                if (cardTexture != null)
                {
                    cardImage.renderer.material.mainTexture = cardTexture;
                }

                if (isCardFaceDown)
                {
                    textName.text = Tr._("schwarzmarkt_" + card.type + "_title");
                    textText.text = Tr._("schwarzmarkt_" + card.type + "_text");
                    textTitle.text = Tr._("Schwarzmarkt_title");

                    // The face-down side has no victory points or cost, so those text meshes are
                    // hidden rather than cleared.
                    textVictoryPointsNumber.renderer.enabled = false;
                    textVictoryPointsText.renderer.enabled = false;
                    textCostRight.renderer.enabled = false;
                }
                else
                {
                    textName.text = Tr._(card.type + "_name");

                    // Example: dynamic points with 0 stored show "?" with the plural key, exactly
                    // 1 shows "1" with the singular key, and 3 shows "3" with the plural key.
                    if (hasSpecialDynamicVictoryPoints() && card.victoryPoints == 0)
                    {
                        textVictoryPointsNumber.text = "?";
                        textVictoryPointsText.text = Tr._("victory_points");
                    }
                    else if (card.victoryPoints == 1)
                    {
                        textVictoryPointsNumber.text = card.victoryPoints.ToString();
                        textVictoryPointsText.text = Tr._("victory_point");
                    }
                    else
                    {
                        textVictoryPointsNumber.text = card.victoryPoints.ToString();
                        textVictoryPointsText.text = Tr._("victory_points");
                    }

                    textTitle.text = Tr._(card.type + "_title");
                    textCostRight.text = card.cost.ToString();
                    textText.text = Tr._(card.type + "_description");

                    textVictoryPointsNumber.renderer.enabled = true;
                    textVictoryPointsText.renderer.enabled = true;
                    textCostRight.renderer.enabled = true;
                }

                // we do not use the 3d-Vertex-Width because it is different in the edit-mode and game-mode :(
                TextMeshExtensions.wordWrapInPlace(textText, 250);
            }
        }

        // do we need to show optional 'resource icons'?
        if (resourceIcon != null && isCardVisible && 
            (card.cardOnTop != null) != resourceIcon.renderer.enabled &&
            context != AbstractCard.Context.HAND)
        {
            // Shown only outside HAND and only while a card lies on top; it is written only when
            // it differs from the current state.
            resourceIcon.renderer.enabled = (card.cardOnTop != null);
        }

        // do we need to show or hide this game object?
        if (gameObject.active != isCardVisible)
        {
            // With no card nothing above is drawn and the whole object is deactivated; a later
            // card makes it active again.
            this.gameObject.SetActiveRecursively(isCardVisible); 
        }
    }

    #endregion

    /// <summary>
    /// Scrolls the "_Decal" texture offset from y -0.4 toward 0.4 at swooshSpeed units per second,
    /// so a speed of 2 covers the 0.8 span in 0.4 seconds. When it ends, or when
    /// swooshAnimationTriggered is cleared, the decal scale is set to zero.
    /// </summary>
    private IEnumerator coAnimateSwoosh()
    {
        Vector2 offset = new Vector2(0.0f, -0.4f);
        while (swooshAnimationTriggered && offset.y < 0.4f)
        {
            offset = new Vector2(offset.x, Mathf.MoveTowards(offset.y, 0.4f, Time.deltaTime*swooshSpeed));
            cardImage.renderer.material.SetTextureOffset("_Decal", offset);
            yield return null;
        }

        // we removed the optional overlay-graphic temporarily, so that we don't 'see' the real overlay image when we play the 'select' animation
        cardImage.renderer.material.SetTextureScale("_Decal", Vector2.zero);
    }

    /// <summary>
    /// Every branch sets the material for its state. Only FocusedAndSelected leaves
    /// swooshAnimationTriggered set. Unfocused shows overlayTexture at zero offset instead of the
    /// selection decal.
    /// </summary>
    private void refreshSelection()
    {
        switch (selectionState)
        {
            case SelectionManager.SelectionState.Focused:
                if(glow != null) glow.renderer.enabled = false;
				swooshAnimationTriggered = false;
                cardImage.renderer.material = normalMaterial;
                this.setGlowVisible(true);
                break;
            case SelectionManager.SelectionState.Normal:
				if(glow != null) glow.renderer.enabled = false;
				swooshAnimationTriggered = false;
                cardImage.renderer.material = normalMaterial;
                this.setGlowVisible(false);
                break;
            case SelectionManager.SelectionState.Unfocused:
				if(glow != null) glow.renderer.enabled = false;
				swooshAnimationTriggered = false;
                cardImage.renderer.material = overlayMaterial;
                this.cardImage.renderer.material.SetTextureOffset("_Decal", Vector2.zero);
                this.cardImage.renderer.material.SetTexture("_Decal", overlayTexture);
                this.setGlowVisible(false);
                break;
            case SelectionManager.SelectionState.FocusedAndSelected:
            	if(glow != null) glow.renderer.enabled = true;
                cardImage.renderer.material = overlayMaterial;
                this.cardImage.renderer.material.SetTexture("_Decal", selectionTexture);

                // only if the card is active we do a fancy animation...
                if (selectionTexture != null && this.gameObject.active &&
                    !swooshAnimationTriggered)
                {
                    // Setting the flag before starting stops later redraws from launching a second
                    // coroutine while this one runs; the offset starts at the coroutine's start
                    // value.
                    swooshAnimationTriggered = true;
                    cardImage.renderer.material.SetTextureOffset("_Decal", new Vector2(0.0f, -0.4f));
					StartCoroutine(coAnimateSwoosh());
                }

                this.setGlowVisible(true);
                break;
        }
        // Recorded after applying, so updateGraphicIfNecessary does not redraw again until the
        // state changes.
        currentVisibleSelection = selectionState;
        
    }

    /// <summary>
    /// Touch input entry point; routes into the same click path as code calling click directly.
    /// </summary>
    void OnTouchClick (InputLayer.Hit hit)
    {
        click();
    }
}
