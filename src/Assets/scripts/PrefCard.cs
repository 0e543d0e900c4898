/*
 * Drives one card's on-screen view and its touch responses. Update calls refresh every frame,
 * which rebuilds the icon, the extra icon or number text, the influence marker and the tutorial
 * marker from the card, its context and isVisible, then applies the selection glow and overlay.
 * Selection state is not stored here but read from the SelectionManager singleton on each access,
 * and clicks write it back there. Touch callbacks route to click, doubleClick and longPress, and
 * detail requests and sounds go out as Messenger broadcasts.
 */
using UnityEngine;

public class PrefCard : AbstractCard
{
	public BatchedSprite additionalStuffIcon;
	public TextMesh cardsBelowText;
	
	public BatchedSprite cardSprite,inactiveOverlay;
	public GameObject glow;
	public GameObject tutorialMarker;
	public BatchedSprite activeMarker;
	public TextMesh activeText;
	
	private bool isTutorialMarkerVisible = false;
	
	private float lastTouchDownTime = 0f;
	
	private Vector2 lastTouchStartPosition;
	
	private bool touchEventTriggered = false;
	
	/// <summary>
	/// Created from prefabInfluenceMarker while the card influences the current situation and null
	/// otherwise; refresh keeps at most one.
	/// </summary>
	private GameObject objectInfluenceMarker;
	
	public GameObject prefabInfluenceMarker;
	
	/// <summary>
	/// Gates every visual here: when false, refresh hides the sprite, text, markers and glow, but
	/// leaves the inactive overlay as it was.
	/// </summary>
	public bool isVisible = false;
	
	/// <summary>
	/// Falls back to Normal when no card is attached or no manager exists, which shows neither glow
	/// nor overlay.
	/// </summary>
	private SelectionManager.SelectionState _selectionState {
		get {
			if ( card == null || SelectionManager.instance == null )
			{
				return SelectionManager.SelectionState.Normal;
			}
			else
			{
				return SelectionManager.instance.getCardSelectionState ( this.card );
			}
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		// Replaces any cardSprite set in the inspector with the BatchedSprite on this object;
		// refresh and setScale use it without a null check, so the object must carry one.
		this.cardSprite = gameObject.GetComponent<BatchedSprite>();
		if ( inactiveOverlay != null ) { inactiveOverlay.setVisible ( false ); }
		if ( glow != null ) { glow.renderer.enabled = false; }
		if ( tutorialMarker != null ) { tutorialMarker.renderer.enabled = false; }
		refresh();
	}
	
	/// <summary>
	/// A tap toggles between Focused and FocusedAndSelected; in Normal or Unfocused it requests
	/// card details instead. The log line reads the state after the change.
	/// </summary>
	public void click ()
	{
		if ( this.card == null ) { return; }
		
		switch( _selectionState )
		{
			case SelectionManager.SelectionState.Focused:
				SelectionManager.instance.setCardSelectionState ( card, SelectionManager.SelectionState.FocusedAndSelected );
				Messenger.Broadcast("sfxSingleCardClick");
				break;
			
			case SelectionManager.SelectionState.FocusedAndSelected:
				SelectionManager.instance.setCardSelectionState ( card, SelectionManager.SelectionState.Focused );
				Messenger.Broadcast("sfxSingleCardClick");
				break;
			
			default:
				requestCardDetails ();
				break;
		}
		Log.instance().write("SELCARD", gameObject, "SELECTION "+ SelectionManager.instance.getCardSelectionState ( card ), "CARD ID: "+ card.id );
	}
	
	/// <summary>
	/// Only stores the flag; the marker appears on the next refresh and only while the glow is
	/// hidden.
	/// </summary>
	public void setTutorialMarkVisible ( bool isVisible )
	{
		this.isTutorialMarkerVisible = isVisible;
	}
	
	public void longPress ()
	{
		if ( card == null ) { return; }
	}
	
	public void doubleClick ()
	{
		if ( card == null ) { return; }
		
		requestCardDetails ();
	}
	
	private void requestCardDetails ()
	{
		Messenger.Broadcast<sanjuan.Card, PrefCard>( "uiShowCardDetails", this.card, this);
		Messenger.Broadcast("sfxDoubleCardClick");
	}
	
	/// <summary>
	/// Rescales relative to the current sprite scale: d is new over old, e.g. old 0.5 and new 1.0
	/// give d = 2, doubling the text offsets and sizes, the active marker offset and the collider
	/// size. d must be taken before the sprites are rescaled below, since that changes getScale.
	/// </summary>
	public void setScale ( float scale )
	{
		float oldScale =  this.cardSprite.getScale();
		
		float d = scale / oldScale;
		
		if ( this.cardsBelowText != null )
		{
			this.cardsBelowText.transform.localPosition =  this.cardsBelowText.transform.localPosition * d;
			this.cardsBelowText.transform.localScale =  this.cardsBelowText.transform.localScale * d;
		}
		
		if (  this.activeText != null )
		{
			this.activeText.transform.localPosition =  this.activeText.transform.localPosition * d;
			this.activeText.transform.localScale =  this.activeText.transform.localScale * d;
		}
		if (  this.activeMarker != null )
		{
			this.activeMarker.transform.localPosition =  this.activeMarker.transform.localPosition * d;
		}
		
		gameObject.visitComponentsDeep<BatchedSprite>( delegate( BatchedSprite sprite) {
			sprite.setScale ( scale );
		});
	
		GetComponent<BoxCollider>().size = GetComponent<BoxCollider>().size * d;
		
		// The glow and tutorial marker are sized absolutely, not by d: an original size of 100 by
		// 140 at scale 0.5 gives 50, 0, 70.
		if ( glow != null )
		{
			Vector2 os = this.cardSprite.getOriginalSize ();
			this.glow.transform.localScale =  new Vector3 ( os.x * scale, 0f, os.y * scale );
		}
		
		if ( tutorialMarker != null )
		{
			Vector2 os = this.cardSprite.getOriginalSize ();
			this.tutorialMarker.transform.localScale =  new Vector3 ( os.x * scale, 0f, os.y * scale );
		}
	}
	
	
	
	// Update is called once per frame
	void Update ()
	{
		refresh ();
	}
	
	public override void refresh ()
	{
		// The block runs only when the icon slot exists; cardsBelowText is then used without a
		// null check, so both must be assigned together.
		if ( additionalStuffIcon != null && card != null && isVisible )
		{
			// Outside the hand, a card with another on top shows the resource indicator; in the
			// hand, the main sprite itself is swapped instead, below.
			if ( context != Context.HAND && card.cardOnTop != null )
			{
				cardsBelowText.renderer.enabled = false;
				additionalStuffIcon.setVisible ( true );
				additionalStuffIcon.setSpriteAndKeepSize ( "card_icons/gfe_sj_playscreen_card_icon_ressource_indicator");
			}
			else
			if ( hasSpecialDynamicVictoryPoints () )
			{
				additionalStuffIcon.setVisible ( false );
				cardsBelowText.renderer.enabled = true;
				cardsBelowText.gameObject.active = true;
				// The live point value shows only in the play area; elsewhere the text reads "?".
				if ( this.context == Context.PLAYAREA )
				{
					cardsBelowText.text = this.effectiveVictoryPoints().ToString();
					cardsBelowText.color = Color.black;
				}
				else
				{
					cardsBelowText.text = "?";
				}
			}
			else
			{
				cardsBelowText.renderer.enabled = false;
				cardsBelowText.gameObject.active = false;
				additionalStuffIcon.setVisible ( false );
			}
		}
		else
		{
			if ( cardsBelowText != null )
			{
				cardsBelowText.gameObject.active = false;
			}
			if ( additionalStuffIcon != null )
			{
				additionalStuffIcon.setVisible ( false );
			}
		}
		
		if ( card != null && isVisible )
		{
			if ( context == Context.HAND && card.cardOnTop != null )
			{
				cardSprite.setSpriteAndKeepSize ( "card_icons/gfe_sj_common_playscreen_card_icon_ressource");
			}
			else
			{
				cardSprite.setSpriteAndKeepSize ( CardSpriteDefines.getSprite(CardSpriteDefines.SpriteType.IPHONE_NORMAL, card.type));
			}
			cardSprite.setVisible ( true );
		}
		else
		{
			cardSprite.setVisible ( false );
		}
		
		if ( activeMarker != null )
		{
			activeMarker.setVisible ( card != null && isVisible && card.isInfluencingCurrentSituation == true );
		}
		if ( this.activeText != null )
		{
			activeText.renderer.enabled = card != null && isVisible && card.isInfluencingCurrentSituation == true;
		}
		
		// The null check on objectInfluenceMarker stops a new instance being made every frame. The
		// marker sits 10 units toward negative z from the active text, or from the card when that
		// text is missing.
		if ( card != null && isVisible && card.isInfluencingCurrentSituation == true && objectInfluenceMarker == null )
		{
			objectInfluenceMarker = (GameObject) Instantiate ( prefabInfluenceMarker );
			objectInfluenceMarker.transform.parent = gameObject.transform;
			objectInfluenceMarker.transform.position = ( this.activeText != null ? this.activeText.transform : transform ).position + new Vector3 ( 0, 0, -10 );
			
			if ( objectInfluenceMarker.GetComponent<ParticleSystem>() != null )
			{
				ParticleSystem ps = objectInfluenceMarker.GetComponent<ParticleSystem>();
				// Particle lifetime scales with the card, e.g. scale 0.5 halves it; it is set only
				// at creation, so a later setScale leaves it unchanged.
				ps.startLifetime = ps.startLifetime * this.cardSprite.getScale();
			}
		}
		
		// Destroys the marker as soon as any creation condition fails, so it is rebuilt fresh if
		// influence returns.
		if ( card == null || card.isInfluencingCurrentSituation == false || isVisible == false )
		{
			if ( objectInfluenceMarker != null )
			{
				Destroy ( objectInfluenceMarker );
				objectInfluenceMarker = null;
			}
		}
		
		if ( tutorialMarker != null )
		{
			// This reads the glow state left by the previous frame, since refreshSelection runs
			// after this line.
			tutorialMarker.renderer.enabled = isVisible && this.isTutorialMarkerVisible  && ( glow == null || glow.renderer.enabled == false );
		}
		
		refreshSelection ();
	}
	
	private void OnTouchLongPress ( InputLayer.Hit hit )
	{
		longPress();
	}
	
	private void OnTouchSingleClick ( InputLayer.Hit hit )
	{
		click();
	}
	
	private void OnTouchDoubleClick ( InputLayer.Hit hit )
	{
		doubleClick();
	}
	
	private void _OnGUI ()
	{
		Vector3 up;
	}

	/// <summary>
	/// Only Unfocused shows the inactive overlay and only FocusedAndSelected shows the glow.
	/// </summary>
	private void refreshSelection ()
	{
		if ( isVisible == false )
		{
			if ( this.glow != null ) { this.glow.renderer.enabled = false; }
			return;
		}
		
		switch ( _selectionState )
		{
			case SelectionManager.SelectionState.Focused:
				if ( inactiveOverlay != null ) { inactiveOverlay.setVisible ( false ); }
				if ( this.glow != null ) { this.glow.renderer.enabled = false; }
				break;
			
			case SelectionManager.SelectionState.Normal:
				if ( inactiveOverlay != null ) { inactiveOverlay.setVisible ( false ); }
				if ( this.glow != null ) { this.glow.renderer.enabled = false; }
				break;
			
			case SelectionManager.SelectionState.Unfocused:
				if ( inactiveOverlay != null ) { inactiveOverlay.setVisible ( true ); }
				if ( this.glow != null ) { this.glow.renderer.enabled = false; }
				break;
			
			case SelectionManager.SelectionState.FocusedAndSelected:
				if ( inactiveOverlay != null ) { inactiveOverlay.setVisible ( false ); }
				if ( this.glow != null ) { this.glow.renderer.enabled = true; }
				break;
		}
	}
}
