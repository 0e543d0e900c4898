/*
 * Displays a chosen opponent's play-area cards in a pop-up panel whose card layout comes from a
 * CardPool. Three Messenger events (show, hide, toggle) drive open and close. While the panel is
 * open the game is paused, the overlay is faded in, and the player display that opened it is moved
 * to this panel's z level. On close, that display's earlier z is restored, and each z change is
 * broadcast with its offset.
 */
using UnityEngine;
using System.Collections.Generic;
using sanjuan;
using System;

[AddComponentMenu("iPhone/IPhoneOpponentPlayArea")]
[RequireComponent (typeof (CardPool))]
public class IPhoneOpponentPlayArea : MonoBehaviour
{
	public BatchedSprite flag;
	public BatchedSprite background;
	public GameObject overlay;

	public float cardScale;
	public List<GameObject> cardOrientationMarkers;
	
	private CardPool pool;
	private bool isOpen;
	
	public Player player;
	public float previousPlayerDisplayZ;
	public GameObject activatingPlayerDisplay;
	
	// Use this for initialization
	void Start ()
	{
		pool = GetComponent<CardPool>();
		
		pool.evObjectCreated += delegate (GameObject o) {
			PrefCard c = o.GetComponent<PrefCard>();
			c.setScale(cardScale);
		};
		
		// Indices 0 to 5 are spread evenly between markers 0 and 1, and indices from 6 on between
		// markers 2 and 3. For example, i=3 lands 0.6 of the way along the first row, and i=8
		// lands (8-6)/5 = 0.4 along the second.
		pool.funArrange = delegate (int i, int count) {
			if (i >= 0 && i <= 5)
			{
				return Vector3.Lerp(cardOrientationMarkers[0].transform.localPosition, cardOrientationMarkers[1].transform.localPosition, i/5f); 
			}
			else
			{
				return Vector3.Lerp(cardOrientationMarkers[2].transform.localPosition, cardOrientationMarkers[3].transform.localPosition, (i-6)/5f); 
			}
		};
		
		// funArrange indexes markers 0 to 3, so exactly four are required.
		if (cardOrientationMarkers.Count != 4)
		{
			throw new Exception("you need exactly 4 markers");
		}
		
		Messenger.AddListener<Player, GameObject>("uiShowOpponentPlayArea", delegate(Player player, GameObject playerDisplay) {
			// The activating display is recorded only while the panel is closed. Switching to
			// another opponent while open keeps the display whose z was saved in open.
			if (!isOpen)
			{
				this.activatingPlayerDisplay = playerDisplay;
			}
			if (this.player == player && isOpen)
			{
				close();
			}
			else
			{
				open(player);
			}
		});
		
		Messenger.AddListener<Player>("uiHideOpponentPlayArea", delegate(Player player) {
			if (this.player == player && isOpen)
			{
				close();
			}
		});
		
		Messenger.AddListener<Player, GameObject>("uiToggleOpponentPlayArea", delegate(Player player, GameObject playerDisplay) {
			if (isOpen)
			{
				if (this.player == player)
				{
					close();
				}
				else
				{
					open(player);
				}
			}
			else
			{
				this.activatingPlayerDisplay = playerDisplay;
				open(player);
			}
		});
		
		// The panel starts hidden. The listeners registered above stay attached while it is
		// inactive.
		gameObject.SetActiveRecursively(false);
	}
	
	string getFlagSpriteName(Player.Color color)
	{
		return "iphone/gfe_sj_iphone_playscreen_opponent_playfield_fahne_" + CommonPlayerDisplay.getColorForSpriteName(color);
	}
	
	public void close()
	{
		if (isOpen)
		{
			isOpen = false;
			gameObject.SetActiveRecursively(false);
			// The player is kept in p because the field is cleared before the z-level broadcast
			// that needs it.
			Player p = player;
			player = null;
			pool.cards = null;
			
			Overlay.instance.fadeOut();
			GameManager.unpause();
			
			if (this.activatingPlayerDisplay != null)
			{
				Vector3 pos = this.activatingPlayerDisplay.transform.position;
				// This offset has the opposite sign of the one broadcast in open, so listeners can
				// undo the earlier shift.
				float changeDueZ = this.previousPlayerDisplayZ - pos.z;
				pos.z = this.previousPlayerDisplayZ;
				this.activatingPlayerDisplay.transform.position = pos;
				
				Messenger.Broadcast<Player, float>("uiAdjustedPlayerDisplayZLevel", p, changeDueZ);
			}
			
			this.activatingPlayerDisplay = null;
			
			Messenger.Broadcast("uiOpponentPlayAreaCloses");
		}
	}
	
	public void open(Player player)
	{
		// The player is replaced even when the panel is already open. Opening it for another
		// opponent swaps the contents without pausing or fading again.
		this.player = player;
		
		if (!isOpen)
		{
			isOpen = true;
			gameObject.SetActiveRecursively(true);
			
			Overlay.instance.fadeIn();
			GameManager.pause();
			
			if (this.activatingPlayerDisplay != null)
			{
				Vector3 pos = this.activatingPlayerDisplay.transform.position;
				this.previousPlayerDisplayZ = pos.z;
				pos.z = this.transform.position.z;
				this.activatingPlayerDisplay.transform.position = pos;
			
				Messenger.Broadcast<Player, float>("uiAdjustedPlayerDisplayZLevel", player, pos.z - this.previousPlayerDisplayZ);
			}
			
			Messenger.Broadcast("uiOpponentPlayAreaOpens");
		}
		
		// The pool is given the player's own play-area card list.
		pool.cards = player.playArea.cards;
		
		if (player != null)
		{
			string flagSpriteName = getFlagSpriteName(player.color);
			this.flag.setSpriteAndKeepSize(flagSpriteName);
		}
	}
	
	void OnTouchClick(InputLayer.Hit hit)
	{
		// Clicks on the overlay, background or flag close the panel; clicks on the shown cards do
		// not.
		if (hit.gameObject.hasParent(this.overlay) || 
			hit.gameObject.hasParent(this.background.gameObject) || 
			hit.gameObject.hasParent(this.flag.gameObject))
		{
			close();
		}
	}
}
