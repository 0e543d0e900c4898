/*
 * Broadcasts this button's phase over Messenger on clicks and disables the button while used.
 */
using UnityEngine;

[RequireComponent(typeof(SimpleButton))]
public class PhaseButton : MonoBehaviour
{
	public sanjuan.Effect.Phase phase;
	public bool used;
	public bool canBeUsedToSelectPhase = true;
	public Vector3 normalLocalPosition;

	private SimpleButton button;

	private void Start() {
		button = GetComponent<SimpleButton>();
		button.evClick += delegate {
			// A selectable but used button ignores single clicks; a non-selecting button shows
			// role details instead.
			if(canBeUsedToSelectPhase && !used) {
				Messenger.Broadcast<sanjuan.Effect.Phase>("uiClickPhase", this.phase);
			} else if(!canBeUsedToSelectPhase) {
				Messenger.Broadcast<sanjuan.Effect.Phase>("uiShowRoleDetails", this.phase);
			}
		};
		button.evDoubleClick += delegate {
			Messenger.Broadcast<sanjuan.Effect.Phase>("uiShowRoleDetails", this.phase);
		};

		// Captured once at start; PhaseTable adds it to the table's position.
		normalLocalPosition = this.transform.localPosition;
	}

	private void Update() {
		button.isEnabled = !used;
	}
}
