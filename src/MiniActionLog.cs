/*
 * Keeps a rolling text log of game events heard through Messenger: round and phase starts, the
 * active player's card counts, role choices and final scores. A configurable click message toggles
 * visibility. _OnGUI draws the lines as boxes in a scroll view placed at the object's screen
 * position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;

public class MiniActionLog : MonoBehaviour
{
	public string uiOpenClickEvent;

	public Vector2 scrollPosition = Vector2.zero;
	public bool open;
	public int maxLines = 50;
	public float windowH = 300;
	public Vector2 lineSize = new Vector2(250, 20);

	Queue<string> lines = new Queue<string>();

	private void Start() {
		Messenger.AddListener<int>("startRound", delegate(int round) {
			addLine("start round " + round);
		});
		Messenger.AddListener<sanjuan.Effect.Phase>("startPhase", delegate(sanjuan.Effect.Phase phase) {
			addLine("start phase " + phase);
		});
		Messenger.AddListener<sanjuan.Player>("activePlayer", delegate(sanjuan.Player player) {
			addLine("active player " + player.name);
			// Counts play-area cards with another card lying on them; logged as res.
			int res = player.playArea.cards.Where(c => c.cardOnTop != null).Count();
			addLine("hand: " + player.hand.cards.Count + " play: " + player.playArea.cards.Count + " res: " + res);
		});
		Messenger.AddListener<sanjuan.Player, sanjuan.Effect.Phase>("choosePhase", delegate(sanjuan.Player player, sanjuan.Effect.Phase phase) {
			addLine(string.Empty + player.name + " role " + phase);
		});
		Messenger.AddListener<sanjuan.Game>("gameEnd", delegate(sanjuan.Game game) {
			addLine("game ends");
			foreach(sanjuan.Player player in game.players) {
				int points = game.calculateVps(player);
				addLine(" player " + player.name + " has " + points + " points");
			}
		});
		

		Messenger.AddListener(uiOpenClickEvent, delegate() {
			open = !open;
		});
	}

	private void addLine(string line) {
		lines.Enqueue(line);
		// Drops the oldest lines first so at most maxLines remain; a maxLines of zero or less
		// keeps nothing.
		while(lines.Count > maxLines) {
			lines.Dequeue();
		}
	}
	
	private void _OnGUI() {
		if(this.open) {
			Vector2 cur = new Vector2(0, 0);
			float w = lineSize.x + 50;
			// Content height fits a full queue plus padding: 50 lines of 20 give 1000 + 50 = 1050,
			// while only windowH is visible.
			float h = maxLines * lineSize.y + 50;
			Vector2 pos = gameObject.calculatePositionOnScreen(Camera.main);
			scrollPosition = GUI.BeginScrollView(
				new Rect(pos.x, pos.y, w, windowH /*visible space*/), 
				scrollPosition, 
				new Rect(0, 0, lineSize.x, h /*virtual space*/)
				);

			// Drawn oldest first, each line lineSize.y below the previous.
			foreach(string line in this.lines) {
				GUI.Box(new Rect(cur.x, cur.y, lineSize.x, lineSize.y), line);
				cur += new Vector2(0, lineSize.y);
			}
			GUI.EndScrollView();
		}
	}
}
