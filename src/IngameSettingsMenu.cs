/*
 * Opens and closes a settings panel on a configurable toggle message, pausing the game and fading
 * the overlay while it is open. PositionPingPong holds the open state, which isOpen reads as being
 * at its base, and each open or close flips it with toggle.
 */
using UnityEngine;

[RequireComponent(typeof(PositionPingPong))]
public class IngameSettingsMenu : MonoBehaviour
{			
	public string uiToggleMessage;

	private void Start() {
		Messenger.AddListener(uiToggleMessage, delegate {
			if(!isOpen()) {
				open();
			} else {
				close();
			}
		});
		
		Messenger.AddListener<GameObject>("uiRequestingWholeScreen", delegate(GameObject gameObject) {
			// Opening sends this message with its own gameObject, so that request is skipped; any
			// other panel claiming the screen closes this one.
			if(gameObject != this.gameObject && isOpen()) {
				close();
			}
		});
	}

	private bool isOpen() {
		PositionPingPong pingpong = GetComponent<PositionPingPong>();
		return pingpong.isAtBase();
	}
 
	private void open() {
		Messenger.Broadcast("uiSetSettingsButtonState", 1);
		GameManager.pause();
		Overlay.instance.fadeIn();
		Messenger.Broadcast<GameObject>("uiRequestingWholeScreen", gameObject);
		PositionPingPong pingpong = GetComponent<PositionPingPong>();
		pingpong.toggle();
	}

	private void close() {
		Messenger.Broadcast("uiSetSettingsButtonState", 0);
		GameManager.unpause();
		Overlay.instance.fadeOut();
		PositionPingPong pingpong = GetComponent<PositionPingPong>();
		pingpong.toggle();
	}
}
