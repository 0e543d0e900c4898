/*
 * Shows one opponent's summary panel: avatar, a background picked by player color and activity,
 * name, hand size, victory points, governor flag, role sprites and a row of play-area card icons.
 * Start runs init, updates the role display, then calls refresh, which re-reads everything from
 * player and game on each call and does nothing while player is null. The position getters give
 * other code the world positions of the avatar, role slots and card slots, the targets for card,
 * timer and role animations. A single tap broadcasts a toggle message carrying the player and this
 * game object.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using sanjuan;

/**
 * <summary>
 * User Interface element of the IPhone version of the card game.
 * Displays the opponents avatar and all the cards of the play area.
 * Manages the avatar of the opponents.
 * Reacts on touch events to toggle the play area.
 * </summary>
 */
[AddComponentMenu("iPhone/IPhonePlayerDisplaySmall")]
public class IPhonePlayerDisplaySmall : PlayerDisplay 
{
	public BatchedSprite background;
	public BatchedSprite avatar;
	public BatchedSprite role;
	public BatchedSprite additionalRole;
	public BatchedSprite additionalRoleBackground;
	public BatchedSprite gouvernerFlag;
	public BatchedSprite roleIcon;
	public GameObject avatarOverlay;
	public GameObject avatarTexture;
	public TextMesh victoryPoints;
	public TextMesh playerName;
	public TextMesh handCardCount;
	public List<BatchedSprite> cards;
	public GameObject textPrefab;
		
	// Use this for initialization
	private void Start() 
	{
		init();
		CommonPlayerDisplay.updateRoleDisplay(this, role, additionalRole, player);
		refresh();
	}
		
	/// <summary>
	/// Maps a phase to its icon sprite path; any phase not listed gets the common empty sprite.
	/// </summary>
	public override string getRoleSpriteName(Effect.Phase role) {
		switch (role) {
		case Effect.Phase.Aufseher:		return "iphone/gfe_sj_iphone_playscreen_icon_aufseher";
		case Effect.Phase.Baumeister:	return "iphone/gfe_sj_iphone_playscreen_icon_baumeister";
		case Effect.Phase.Goldsucher: 	return "iphone/gfe_sj_iphone_playscreen_icon_goldsucher";
		case Effect.Phase.Haendler:		return "iphone/gfe_sj_iphone_playscreen_icon_haendler";
		case Effect.Phase.Ratsherr:		return "iphone/gfe_sj_iphone_playscreen_icon_ratsherr";
		default:	return "common_assets/empty";
		}
	}
	
	/**
	 * <summary>
	 * Refreshes the display and it's sprites.
	 * </summary>
	 */ 
	public override void refresh()
	{
		if (null != player) {
			// The overlay is shown only while a timer is assigned and its game object is active.
			avatarOverlay.active = ! (null == player || timer == null || ! timer.gameObject.active);
			
			var playercolor = CommonPlayerDisplay.getColorForSpriteName(player.color);
			additionalRoleBackground.setVisible(isShow2PlayerExtension());
			additionalRoleBackground.setSpriteAndKeepSize("iphone/gfe_sj_iphone_playscreen_opponent_2_player_gui_"+playercolor);
			
			CommonPlayerDisplay.updateRoleDisplay(this, role, additionalRole, player);
			CommonPlayerDisplay.updateRoleIcon(this, isActive, roleIcon);
			
			// The background name joins the color name with an optional suffix, so an active
			// player with color name c gets "..._opponent_gui_" + c + "_active" and an inactive
			// one gets no suffix.
			var activityOrNothing = isActive ? "_active" : string.Empty;
				
			AvatarImageManager.instance().setAvatar(player, avatar, avatarTexture);					
			background.resetSprite("iphone/gfe_sj_iphone_playscreen_opponent_gui_" + playercolor + activityOrNothing);
			// The text is rewritten and shrunk to 120 only when the name differs, so shrinkToFit
			// does not run again on an unchanged name.
			if(playerName.text != player.name)
			{
				playerName.text = player.name;
				playerName.shrinkToFit(120f);
			}
			handCardCount.text = ""+player.hand.cards.Count;
			victoryPoints.text = ""+game.calculateVps(player);
					
			// The flag is tied to the background's visibility, so it stays hidden whenever the
			// panel background is hidden.
			gouvernerFlag.setVisible(background.isVisible() && player.gouverner);
				
			// Each slot i shows the i-th play-area card, or the empty sprite when there is no such
			// card or the tutorial hides the area; with 3 cards, the slots from index 3 on are
			// blank.
			for(var i=0; i<cards.Count; i++) {
				Card card = null;
				if( i < player.playArea.cards.Count && ! isTutorialHiddenPlayarea) {
					card = player.playArea.cards[i];
				}
				cards[i].resetSprite(getSpriteNameFromCard(card));
			}
		}
	}
		
	/// <summary>
	/// Kapelle cards get the violet icon; production cards get a color-specific icon with "_full"
	/// added when a card lies on top; other violet cards get the violet icon; null and all other
	/// cards get the empty sprite.
	/// </summary>
	public static string getSpriteNameFromCard(Card card) {
		#region quarry
		if(card != null) {
			if(card.type == CardDefinition.Type.Kapelle) {
				int dots = MathHelper.clamp(0,card.cardCountBelow,10);
				if(dots == 0) {
					return "iphone/opponent_card_icons/gfe_sj_iphone_playfield_opponent_card_icon_violett";
				}
				return "iphone/opponent_card_icons/gfe_sj_iphone_playfield_opponent_card_icon_violett";
			}
			if(card.isProductionCard()) {
				bool full = null != card.cardOnTop;
				var nickname = string.Empty;
				// A color not listed leaves the nickname empty, so the name ends right after
				// "card_icon_".
				switch(card.color) {
				case CardDefinition.Color.Black:nickname = "kaffeeroesterei"; break;
				case CardDefinition.Color.Blue:nickname = "indigokueperei"; break;
				case CardDefinition.Color.Brown:nickname = "tabakspeicher"; break;
				case CardDefinition.Color.Silver:nickname = "silberschmelze"; break;
				case CardDefinition.Color.White:nickname = "zuckermuehle"; break;
				}
				return "iphone/opponent_card_icons/gfe_sj_iphone_playfield_opponent_card_icon_" + 
					nickname + (full ? "_full" : string.Empty);
			}
			if(card.color == CardDefinition.Color.Violet) {
				return "iphone/opponent_card_icons/gfe_sj_iphone_playfield_opponent_card_icon_violett";
			}
		}
		#endregion
		return "common_assets/empty";
	}
	
	public override Vector3 getDrawCardDestination() 
	{
		return this.avatar.gameObject.transform.position;
	}
	
	public override Vector3 getPositionOfCardInPlayArea(Card card)
	{
		var index = 0;
		foreach(Card enumCard in this.player.playArea.cards)
		{
			// Casting to object compares references, so only this exact instance matches; its
			// index in the play area is also its slot index.
			if((object)enumCard == (object)card)
			{	
				return this.cards[index].transform.position;
			}
			index++;
		}
		
		// A card not found in the play area throws instead of returning a position.
		throw new System.Exception("card " + card + " is not in playarea");
	}
	
	public override Vector3 getFreePositionForNextCard()
	{
		// The slot at index equal to the current card count is the one just after the last placed
		// card.
		return this.cards[this.player.playArea.cards.Count].transform.position;
	}
	
	public override Vector3[] getPhasePositions() {
		// Element 0 is the main role and element 1 the additional role, the same order
		// getRolePosition uses for its slots.
		return new Vector3[] {role.transform.position, additionalRole.transform.position };
	}
	
	private void OnTouchSingleClick(InputLayer.Hit hit) {
		Messenger.Broadcast<Player, GameObject>("uiToggleOpponentPlayArea", this.player, this.gameObject);
	}
	
	public override Vector3 getTimerPosition() {
		return avatar.transform.position;
	}
	
	/// <summary>
	/// Every slot other than 1, including 0 and any out-of-range value, maps to the main role.
	/// </summary>
	public override Vector3 getRolePosition(int slot) {
		if(slot == 1) {
			return additionalRole.transform.position;
		}
		return role.transform.position;
	}
}
