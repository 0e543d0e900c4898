/*
 * Lays out the iPhone game table. On "startGame" it creates a small display for each opponent at
 * named marker objects and a large display for the main player, and ties the hand views to that
 * player. switchPlayers rotates the seats so a different player is shown large while keeping the
 * active highlight with the right player. The remaining methods answer GraphicalPlayArea queries
 * for positions and edit the card lists of the two hand fans.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using sanjuan;
using System;

[AddComponentMenu("iPhone/IPhonePlayArea")]
public class IPhonePlayArea : MonoBehaviour, GraphicalPlayArea
{	
	private List<IPhonePlayerDisplaySmall> opponents;
	private IPhonePlayerDisplayLarge mainPlayer;
	
	public IPhoneGameOutput output;
	
	public Trash trash;
	
	public HandFan handFan;
	public CardFan sideHandFan;
	
	public HandDisplay mainPlayerHand;
	
	public PhaseTable phaseTable;
	public GameObject deck;

	void Start()
	{
		Messenger.AddListener<Game>("startGame", delegate(Game game){
			setupGame(game);
		});
		
		Messenger.AddListener("uiSwitchPlayerButtonClick", delegate(){
			switchPlayers();
		});
	}
	
	public Player getMainPlayer()
	{
		return mainPlayer.player;
	}
	
	public void switchMainPlayerTo(Player player)
	{
		// The player must be one of the displayed players. Each pass rotates the seats by one, and
		// the loop ends only when that player reaches the main display.
		while (this.getMainPlayer() != player)
		{
			switchPlayers();
		}
	}
	
	protected void switchPlayers()
	{
		// The list holds the main player first and then the opponents in display order. active
		// ends as the player of the last display flagged active.
		var list = new List<Player>();
		list.Add(mainPlayer.player);
		Player active = mainPlayer.isActive ? mainPlayer.player : null;
		
		foreach (var opponent in opponents)
		{
			list.Add(opponent.player);
			active = opponent.isActive ? opponent.player : active;
		}
		
		// Rotates left by one: [A,B,C] becomes [B,C,A], so B becomes the main player and C and A
		// fill the opponent displays in order.
		list.Add(list[0]);
		list.RemoveAt(0);
		
		mainPlayer.player = list[0];
		mainPlayer.isActive = mainPlayer.player == active;
		this.mainPlayerHand.setPlayersHand(mainPlayer.player);
		mainPlayerHand.close();
		this.handFan.player = mainPlayer.player;
		
		list.RemoveAt(0);
		
		foreach (var opponent in opponents)
		{
			opponent.player = list[0];
			opponent.isActive = opponent.player == active;
			list.RemoveAt(0);
		}
	}
	
	protected void setupGame(Game game)
	{
		output.game = game;
		int opponentCount = game.players.Count - 1;
		
		opponents = new List<IPhonePlayerDisplaySmall>();
		
		for (int i = 0; i < opponentCount; i++)
		{
			// Markers are named after the opponent count and index; with 3 opponents, the code
			// looks for pOpponent3_0, pOpponent3_1 and pOpponent3_2.
			GameObject position = GameObject.Find("pOpponent" + opponentCount + "_" + i);
			
			if (position == null)
			{
				throw new System.Exception("missing position marker: pOpponent" + opponentCount + "_" + i);
			}
			GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/PrefIPhonePlayerDisplaySmall"));
			go.name = "opponent" + i;
			go.transform.position = position.transform.position;			
			
			IPhonePlayerDisplaySmall s = go.GetComponent<IPhonePlayerDisplaySmall>();
			// Opponents take players 1 and up, and players[0] starts as the main player.
			s.player = game.players[1 + i];
			s.game = game;
			opponents.Add(s);
			s.graphicalPlayArea = this;
		}
			
		Player p = game.players[0];
		// An existing "mainPlayer" object is reused. Otherwise the large display prefab is
		// created, using the iPhone 5 variant on that device.
		GameObject mainPlayerObject = GameObject.Find("mainPlayer");
		
		if (mainPlayerObject == null)
		{
			string prefab = "Prefabs/PrefIPhonePlayerDisplayLarge";
			
			if (PlatformHelper.isIPhone5())
			{
				prefab = "Prefabs/PrefIPhone5PlayerDisplayLarge";
			}
			
			mainPlayerObject = (GameObject)Instantiate(Resources.Load(prefab));
			mainPlayerObject.name = "mainPlayer";
		}
		
		
		mainPlayerObject.transform.position = new Vector3(0, 0, 0);
		
		mainPlayer = (mainPlayerObject.GetComponent<IPhonePlayerDisplayLarge>());
		mainPlayer.player = p;
		mainPlayer.game = game;
		
		mainPlayerHand.setPlayersHand(mainPlayer.player);
		mainPlayerHand.close();
		handFan.player = mainPlayer.player;
		
		mainPlayer.graphicalPlayArea = this;
		
        // The first local human becomes the main player. If there is none, players[0] stays in the
        // large display.
        foreach (var player in game.players)
        {
        	if (player.type == Player.Type.LocalHuman)
        	{
        		switchMainPlayerTo(player);
        		break;
        	}
        }

	}
	
	public Vector3 getDrawCardSourcePosition()
	{
		return this.deck.transform.position;
	}
	
	public Vector3 getDiscardCardDestination()
	{
		return this.trash.transform.position;
	}
	
	/// <summary>
	/// Throws when the player is not in any display.
	/// </summary>
	public PlayerDisplay getPlayerDisplay(Player player)
	{
		if (mainPlayer.player == player)
		{
			return mainPlayer;
		}
		else
		{
			foreach (var playerDisplay in opponents)
			{
				if (playerDisplay.player == player)
				{
					return playerDisplay;
				}
			}
		
			throw new System.Exception("there is no visible display for player " + player);
		}
	}
	
	public Vector3 getPositionOfMainPlayersHand()
	{
		return handFan.transform.position;
	}
	
	public Vector3 getPositionOfMainPlayersSideHand()
	{
		return sideHandFan.transform.position;
	}
	
	public Vector3 getPosition(Player player, OutputCardPositions position)
	{
		return CommonPlayArea.getPosition(deck, trash.gameObject, handFan.gameObject, sideHandFan.gameObject, this, player, position);
	}
	
	public void addCardsToSideHandFan(IEnumerable<Card> cards)
	{
		foreach (var card in cards)
		{
			sideHandFan.cards.Add(card);
		}
	}
	
	public void removeCardsFromSideHandFan(IEnumerable<Card> cards)
	{
		foreach (var card in cards)
		{
			// Removes the first matching entry for each given card.
			sideHandFan.cards.Remove(card);
		}
	}
	
	public void addCardsToMainHandFan(IEnumerable<Card> cards)
	{
		foreach (var card in cards)
		{
			handFan.cards.Add(card);
		}
	}
	
	public void removeCardsFromMainHandFan(IEnumerable<Card> cards)
	{
		foreach (var card in cards)
		{
			handFan.cards.Remove(card);
		}
	}
	
	public PhaseTable getPhaseTable()
	{
		return this.phaseTable;
	}
}
