/*
 * Shows an enlarged card or role card over a paused, dimmed screen and closes it again. Start
 * subscribes to Messenger events that open either view. Before opening, each view broadcasts
 * "uiRequestingWholeScreen", which makes any other listening manager close its own view.
 * showDetailCardView creates a CardDetails from the prefab on first use and gives it a stripped
 * deep copy of the card. hideDetailView reverses the overlay and pause, then after 0.2 seconds
 * restores the hand or side-hand view the card was opened from.
 */
using System;
using UnityEngine;
using System.Collections;
using sanjuan;

public class CardDetailsManager : MonoBehaviour
{
    public CardDetails cardDetails = null;
    public GameObject roleDetails = null;
    public GameObject detailCardPosition = null;
    public GameObject prefabDetailCard = null;
    public GameObject collider;
    /// <summary>
    /// True while either the card or the role view is open; hideDetailView uses it to undo the open
    /// only once.
    /// </summary>
    private bool isCardVisible = false;
    /// <summary>
    /// Context the card view was opened from, kept so hideDetailView can restore that view
    /// afterwards.
    /// </summary>
    private AbstractCard.Context openFromContext = AbstractCard.Context.UNKNOWN;
    
    private void Start()
    {
        Messenger.AddListener<sanjuan.Card, PrefCard>("uiShowCardDetails", (Card card, PrefCard prefCard) => showDetailCardView(card, prefCard.context));
        Messenger.AddListener<Effect.Phase>("uiShowRoleDetails", role => showDetailRoleView(role));
        Messenger.AddListener<UnityEngine.GameObject>("uiRequestingWholeScreen", delegate(GameObject gameObject)
        {
            // The manager's own broadcast is ignored, so opening a view does not immediately close
            // it.
            if (gameObject != base.gameObject)
            {
                hideDetailView();
            }
        });
    }

    private void fadeInOverlay()
    {
        StopAllCoroutines();
        // Pausing is paired with fadeOutOverlay's unpause.
        GameManager.pause();
        Overlay.instance.fadeIn();
        // The collider object is active only while a view is open, so taps reach OnTouchClick only
        // then.
        this.collider.active = true;
    }

    private void fadeOutOverlay()
    {
        StopAllCoroutines();
        GameManager.unpause();
        Overlay.instance.fadeOut();
        this.collider.active = false;
    }

    public void showDetailCardView(Card card, AbstractCard.Context context)
    {
        openFromContext = context;
        // Broadcast first, so other whole-screen views close before this one shows.
        Messenger.Broadcast("uiRequestingWholeScreen", base.gameObject);
        this.isCardVisible = true;

        if (cardDetails == null)
        {
            // Created only once; later calls reuse the same CardDetails instance.
            GameObject newCardObject = (GameObject)GameObject.Instantiate(prefabDetailCard);
            newCardObject.transform.parent = base.gameObject.transform;
            newCardObject.transform.localPosition = detailCardPosition.transform.localPosition;
            // Makes the detail card always draw as Normal, however the real card is selected
            // elsewhere.
            cardDetails = newCardObject.GetComponent<CardDetails>();

            // Avoid, that card-details get blured when hand/played cards get focused
            cardDetails.ignoreSelectionState = true;
        }
        
        // Changes apply to a deep copy, leaving the game's card untouched. With cardOnTop null,
        // CardDetails never draws the card face down or shows the resource icon.
        var cardCopy = card.deepCopy();
        cardCopy.isInfluencingCurrentSituation = false;
        cardCopy.cardOnTop = null;
        if(cardCopy.cardsBelow != null) cardCopy.cardsBelow.Clear();
        cardCopy.id = 0;
        cardDetails.card = cardCopy;
        cardDetails.refresh();
        this.fadeInOverlay();
        // Activated after refresh, so the first visible frame already shows the new card's data.
        this.cardDetails.gameObject.SetActiveRecursively(this.isCardVisible);
    }

    public void showDetailRoleView(Effect.Phase role)
    {
        Messenger.Broadcast("uiRequestingWholeScreen", base.gameObject);
        this.isCardVisible = true;
        // The overlay and pause begin before the texture check, so a failed load closes the view
        // at once through hideDetailView.
        this.fadeInOverlay();

        String roleName;
        switch(role)
        {
            case Effect.Phase.Aufseher: roleName = "aufseher";break;
            case Effect.Phase.Baumeister: roleName = "baumeister";break;
            case Effect.Phase.Goldsucher: roleName = "goldsucher";break;
            case Effect.Phase.Haendler: roleName = "haendler";break;
            case Effect.Phase.Ratsherr: roleName = "ratsherr";break;
            // Other phases get no name suffix; if no texture is found for the resulting path, the
            // view closes.
            default: roleName = String.Empty;break;
        }

        Texture roleTexture = Resources.Load("rollenkarten_detail/gfe_sj_common_playscreen_role_card_detail_" + roleName) as Texture;
        if(roleTexture == null)
        {
            hideDetailView();
            return;
        }

        // Setup texture
        this.roleDetails.transform.Find("image").renderer.material.mainTexture = roleTexture;

        // Setup text fields
        this.roleDetails.transform.Find("text1").GetComponent<TextMesh>().text = Tr._("role_detail_text_action_" + role);
        // Wraps at the same width of 250 that CardDetails uses for card texts.
        TextMeshExtensions.wordWrapInPlace(this.roleDetails.transform.Find("text1").GetComponent<TextMesh>(), 250.0f);

        this.roleDetails.transform.Find("text3").GetComponent<TextMesh>().text =Tr._("role_detail_text_privilege_" + role);
        TextMeshExtensions.wordWrapInPlace(this.roleDetails.transform.Find("text3").GetComponent<TextMesh>(), 250.0f);

        this.roleDetails.transform.Find("title").GetComponent<TextMesh>().text = Tr._("role_detail_title_" + role);

        this.roleDetails.SetActiveRecursively(isCardVisible);
    }

    public void hideDetailView()
    {
        // Repeated calls do nothing, so unpause and the fade-out are not applied twice.
        if (!isCardVisible) return;

        isCardVisible = false;
        if (cardDetails != null)
        {
            // With no card, CardDetails also deactivates itself in its own update.
            cardDetails.card = null;
            this.cardDetails.gameObject.SetActiveRecursively(isCardVisible);
        }
        this.fadeOutOverlay();
        this.roleDetails.SetActiveRecursively(isCardVisible);
        Messenger.Broadcast("uiNotifyCloseCardDetail");
        // The context is passed in before the field is reset, so the coroutine still sees where
        // the view came from.
        TaskManager.start(coRestoreContext(openFromContext));
        openFromContext = AbstractCard.Context.UNKNOWN;
    }

    private System.Collections.IEnumerator coRestoreContext(AbstractCard.Context context)
    {
        // Waits 0.2 seconds before reopening the originating hand or side-hand view.
        yield return new WaitForSeconds(0.2f);

        if (context == AbstractCard.Context.HAND)
        {
            Messenger.Broadcast("uiShowActivePlayersHand");
        }
        if (context == AbstractCard.Context.SIDEHAND)
        {
            Messenger.Broadcast("uiSelectionButtonClick");
        }
    }

    #region Events
    /// <summary>
    /// Any tap on the active collider closes an open view.
    /// </summary>
    void OnTouchClick (InputLayer.Hit hit)
    {
        //Close if opened
        if(this.isCardVisible) hideDetailView();
    }
    #endregion
}
