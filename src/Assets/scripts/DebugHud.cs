/*
 * Shows the round number, the current phase and a player's name in three stacked boxes. The values
 * are cached from messages, so they show defaults until the first messages arrive.
 */
using UnityEngine;

public class DebugHud : MonoBehaviour {

    private int roundCounter;
    private sanjuan.Effect.Phase phase;
    private sanjuan.Player player;

	// Use this for initialization
	void Start () {
        Messenger.AddListener<int>("startRound", delegate (int round)
        {
            roundCounter = round;
        });
        Messenger.AddListener<sanjuan.Effect.Phase>("startPhase", delegate (sanjuan.Effect.Phase phase)
        {
            this.phase = phase;
        });
        // Both "chosePhase" and "activePlayer" write the same field, so whichever message came
        // last decides the name shown.
        Messenger.AddListener<sanjuan.Player>("chosePhase", delegate(sanjuan.Player player)
        {
            this.player = player;
        });
        Messenger.AddListener<sanjuan.Player>("activePlayer", delegate(sanjuan.Player player)
        {
            this.player = player;
        });
	}

    private void _OnGUI()
    {
        GUI.color = Color.white;
        float rowH = 20;
        float baseH = 200;
        // The rows stack downward from y = 200 in 20 px steps: 200, 220, 240.
        GUI.Box(new Rect(10, baseH + 0 * rowH, 200, rowH), "round " + roundCounter);
        GUI.Box(new Rect(10, baseH + 1 * rowH, 200, rowH), "phase " + phase);
        GUI.Box(new Rect(10, baseH + 2 * rowH, 200, rowH), "player " + (player != null ? player.name : string.Empty));
    }
}
