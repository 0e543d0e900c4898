/*
 * Shows one player's status panel on the iPad: name, hand size, victory points, roles, governor
 * flag and the cards in their play area. Start turns each marker sprite in cardPositions into a
 * PrefCard slot and then calls refresh. refresh copies the player's state into the sprites and
 * text, filling the slots in play-area order. The position getters give animations their targets,
 * such as where a drawn card flies, where a played card sits and where the next card will land.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using sanjuan;
using Player = sanjuan.Player;
using Card = sanjuan.Card;
using Effect = sanjuan.Effect;


[AddComponentMenu("iPad/IPadPlayerDisplay")]
public class IPadPlayerDisplay : PlayerDisplay
{
	public BatchedSprite avatar;
	public BatchedSprite role;
	public BatchedSprite additionalRole;
	public BatchedSprite gouvernerFlag;
	public BatchedSprite background;
	public BatchedSprite background2Player;
	public BatchedSprite roleIcon;

	public GameObject avatarOverlay;
	public GameObject avatarTexture;
	
	public TextMesh victoryPoints; 
	public TextMesh playerName;
	public TextMesh handCardCount;	
	
	public int playerIndex;
	/// <summary>
	/// These are consumed in Start: each marker's transform and scale are copied to a new card, and
	/// the marker's GameObject is then destroyed.
	/// </summary>
	public List<BatchedSprite> cardPositions; // List of sprites that mark the positions of the cards
	public List<PrefCard> cards; // List of PrefCards for the card sprites
	
	public GameObject textPrefab;
	
	// Use this for initialization
	void Start ()
	{
		init();
		
		// This replaces whatever list was assigned before, so slot i always matches marker i.
		cards = new List<PrefCard>();
		for (var i=0; i<cardPositions.Count; i++) 
		{
			BatchedSprite cardPosition = cardPositions[i];			
			var c = (GameObject) Instantiate(Resources.Load("Prefabs/PrefCard"));
			c.name = cardPosition.gameObject.name;
			c.transform.parent = gameObject.transform;						
			c.transform.localPosition = cardPosition.transform.localPosition;
			c.transform.localRotation = cardPosition.transform.localRotation;
			c.transform.localScale    = cardPosition.transform.localScale;
			
			PrefCard prefCard = c.GetComponent<PrefCard>();
			prefCard.setScale(cardPosition.getScale());
			
			cards.Add(prefCard);
			cards[i].cardSprite.setVisible(false);
			prefCard.context = AbstractCard.Context.PLAYAREA;
			
			// The marker is only a layout guide, so it is destroyed once the new card has taken
			// over its transform and scale.
			Destroy(cardPosition.gameObject);
		}		
		
		CommonPlayerDisplay.updateRoleDisplay(this, role, additionalRole, this.player);
		refresh();
	}
	
	public override string getRoleSpriteName(Effect.Phase role)
	{
		switch(role)
		{		
			case Effect.Phase.Aufseher:
				return "ipad/gfe_sj_ipad_playscreen_icon_aufseher";
			case Effect.Phase.Baumeister:
				return "ipad/gfe_sj_ipad_playscreen_icon_baumeister";
			case Effect.Phase.Goldsucher:
				return "ipad/gfe_sj_ipad_playscreen_icon_goldsucher";
			case Effect.Phase.Haendler:
				return "ipad/gfe_sj_ipad_playscreen_icon_haendler";
			case Effect.Phase.Ratsherr:
				return "ipad/gfe_sj_ipad_playscreen_icon_ratsherr";
			default:
				return "common_assets/empty";
		}
	}
	
	/// <summary>
	/// Updates this instance.
	/// </summary>
	public override void refresh()
	{
		if (player != null)
		{
			// The avatar overlay is shown only while a timer exists and its GameObject is active.
			this.avatarOverlay.active = player != null && timer != null && timer.gameObject.active;
			
			CommonPlayerDisplay.updateRoleDisplay(this, role, additionalRole, player);
			CommonPlayerDisplay.updateRoleIcon(this, this.isActive, this.roleIcon);
			
			var andActive = isActive ? "_active" : string.Empty;
			
			AvatarImageManager.instance().setAvatar(this.player, this.avatar, this.avatarTexture);
			
			var color = CommonPlayerDisplay.getColorForSpriteName(player.color);
	
			this.background2Player.setVisible(isShow2PlayerExtension());
			
			this.background2Player.setSpriteAndKeepScaling("common_assets/gfe_sj_common_playscreen_2_players_player_gui_"+color);
			// The background sprite name is built from the player's colour, plus "_active" when
			// this display is active.
			this.background.setSpriteAndKeepScaling("common_assets/gfe_sj_common_playscreen_player_gui_"+color+andActive);
			if(playerName.text != player.name)
			{
				playerName.text = player.name;
				playerName.shrinkToFit(120f);
			}
			handCardCount.text = ""+player.hand.cards.Count;
			victoryPoints.text = game.calculateVps(player).ToString();
			this.gouvernerFlag.setVisible(background.isVisible() && player.gouverner);
								
			for (int i = 0; i < cards.Count; i++)
			{	
				if (cards[i] == null)
					continue;
				
				
				cards[i].isVisible = cards[i].card != null;
				
				// Slot i shows the i-th card of the play area, and slots past its end are cleared;
				// with 3 cards, slots 0 to 2 are filled and every later slot gets null.
				if (i < player.playArea.cards.Count)
				{
					cards[i].card = player.playArea.cards[i];
				}
				else
				{
					cards[i].card = null;
				}
				
				// Visibility is finally set from the tutorial flag alone, whatever the slot holds.
				cards[i].isVisible = !isTutorialHiddenPlayarea;
				cards[i].refresh();
				
			}
		}
	}
	
	public override Vector3 getDrawCardDestination()
	{
		return avatar.gameObject.transform.position;
	}
	
	/// <summary>
	/// Searches the slots by card reference and throws if no slot currently holds the card.
	/// </summary>
	public override Vector3 getPositionOfCardInPlayArea(Card card)
	{
		foreach (var prefCard in cards)
		{
			if (prefCard.card == card)
			{
				return prefCard.transform.position;
			}
		}
		
		throw new System.Exception("card " + card + " is not in playarea");
	}
	
	/// <summary>
	/// Returns the first slot without a card in list order. Because refresh fills slots from index
	/// 0, this is the slot right after the last played card. It throws when every slot is taken.
	/// </summary>
	public override Vector3 getFreePositionForNextCard()
	{
		foreach (var prefCard in cards)
		{
			if (prefCard.card == null)
			{
				return prefCard.transform.position;
			}
		}
		
		throw new System.Exception("there is no free card space left");
	}
	
	public override Vector3[] getPhasePositions()
	{
		return new[] { role.transform.position, additionalRole.transform.position };
	}
	
	public override Vector3 getTimerPosition()
	{
		return avatar.transform.position;
	}
	
	/// <summary>
	/// Slot 1 maps to the additional role sprite; any other value maps to the main role sprite.
	/// </summary>
	public override Vector3 getRolePosition(int slot)
	{
		if (slot == 1)
		{
			return additionalRole.transform.position;
		}
		else
		{
			return role.transform.position;
		}
	}
}
