/*
 * Shows and hides a shared overlay with a fade, counting callers so that nested fadeIn/fadeOut
 * pairs work. Only the first fadeIn shows the overlay, and only the fadeOut that brings the count
 * back to zero hides it.
 */
using UnityEngine;

public class Overlay : MonoBehaviour {
	public static Overlay instance;

	public GameObject overlay;
	public bool isVisible = false;
	public float fadeDuration = 0.5f;
	public float zDepth = -200f;

	private int openStack = 0;

	void Awake() {
		instance = this;
	}
	
	private void fadeTo(float zDepth, float alpha, float duration) {
		var pos = overlay.transform.position;
		pos.z = zDepth;
		overlay.transform.position = pos;

		iTween.FadeTo(overlay, alpha, duration);
	}

	public void fadeIn() {
		// For example, fadeIn, fadeIn, fadeOut leaves the count at 1, so the overlay stays up.
		openStack ++;

		if (openStack > 1) {
			return;
		}

		Log.instance().write("OVERLAY", "OVERLAY IN");
		// Cancels a pending hide from an earlier fadeOut, which would otherwise switch the overlay
		// off after it has been shown again.
		StopAllCoroutines();
		if (overlay.renderer != null) {
			overlay.renderer.enabled = true;
		}
		if (overlay.collider != null) {
			overlay.collider.enabled = true;
		}
		isVisible = true;
		fadeTo(zDepth, 1.0f, fadeDuration);
	}
	
	public void fadeOut() {
		openStack --;

		if (openStack > 0) {
			return;
		}

		Log.instance().write("OVERLAY", "OVERLAY OUT");
		StopAllCoroutines();
		fadeTo(overlay.transform.position.z, 0f, fadeDuration);
		// The renderer and collider stay enabled until the fade has run its full duration, and
		// only then are switched off.
		StartCoroutine( CoroutineHelper.Concat(this, 
		                                       CoroutineHelper.Wait(fadeDuration),
		                                       CoroutineHelper.Call(() => {
			if (overlay.renderer != null) {
				overlay.renderer.enabled = false;
			}
			if (overlay.collider != null) {
				overlay.collider.enabled = false;
			}
			isVisible = false;
		})));
	}
}
