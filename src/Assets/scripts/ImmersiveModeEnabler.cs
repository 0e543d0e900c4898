using UnityEngine;
using System.Collections;

/**
 * <summary>
 * Tells the Java layer to enable the immersive mode for android systems.
 * Also watches for state changes and informs on changes in immersive state.
 * </summary>
 */
[AddComponentMenu("Scripts/ImmersiveModeDetector")]
public class ImmersiveModeEnabler : MonoBehaviour 
{
	/** see Android.cs
	 * Also toggles mode on focus changes as it seems to reset the flag.
	 */
	void OnEnable() {
		Log.instance().writeWarning("IMMERSIVE", "enable");
		StartCoroutine(coEnableImmersiveMode());
	}
	
	void OnDisable() {
		Log.instance().writeWarning("IMMERSIVE", "disable");
		StopAllCoroutines();
	}
	
	/**
	 * <summary>
	 * No idea why this is required, but it is!
	 * </summary>
	 */
	void OnApplicationFocus(bool focus) {
		if(focus){
			EtceteraAndroid.enableImmersiveMode(true);
		}
	}
	
	IEnumerator coEnableImmersiveMode() {
		while(this.enabled) {
			EtceteraAndroid.enableImmersiveMode(true);
			yield return new WaitForSeconds(1.0f);
		}
	}
	
}
