/*
 * Moves this phase button along z by the broadcast dz when a player's display z level is adjusted.
 * This happens only while a game exists and that player's last chosen phases include this button's
 * phase.
 */
using UnityEngine;

[RequireComponent(typeof(PhaseButton))]
public class AdjustPhaseButtonZ : MonoBehaviour {
	private PhaseButton button;
	
	// Use this for initialization
	void Start () {
		button = GetComponent<PhaseButton>();
		
		Messenger.AddListener<sanjuan.Player, float>("uiAdjustedPlayerDisplayZLevel", (player, dz) => {
			if (GameLoop.instance != null &&
			    GameLoop.instance.getGame() != null &&
			    player.lastChosenPhases.Contains(button.phase))
	            transform.Translate(new Vector3(0f, 0f, dz));
	    });
	}
}
