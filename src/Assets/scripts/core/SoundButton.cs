/*
 * Cycles a button's sprite state through integer volume steps and broadcasts the matching volume.
 * Start seeds the step from startVolume, then from the AudioController's current volume when an
 * instance exists. Each click advances one step, wrapping past maxVolume back to minVolume, and
 * broadcasts under setVolumeMessage.
 */
using UnityEngine;

public class SoundButton : MonoBehaviour {
	
	private SimpleButton button;
	
	public int minVolume;
	public int maxVolume;
	public int startVolume;
	public AudioController.VolumeType volumeType;
	public string setVolumeMessage;
	
	
	// Use this for initialization
	void Start () {
		button = GetComponent<SimpleButton>();
		button.evClick += click;
		
		button.spriteState = startVolume;
		
		if(AudioController.Instance != null)
		{
			float currentVolume = AudioController.Instance.GetVolume(volumeType);
			button.spriteState = Mathf.FloorToInt( MathHelper.mapIntoRange(currentVolume,0,1,minVolume,maxVolume) );
		}
	}
	
	void OnDestroy()
	{
		button.evClick -= click;
	}
	
	void click()
	{
		int val = button.spriteState;
		val++;
		if (val > maxVolume)
		{
			val = minVolume;
		}
		button.spriteState = val;
		updateVolume();
	}
	
	void updateVolume()
	{
		// The step is turned back into a fraction of the range: with minVolume 0, maxVolume 4 and
		// state 3, this gives 3/4 = 0.75.
		float trueVolume = (float) (button.spriteState - minVolume) / (float)(maxVolume - minVolume);
		Messenger.Broadcast<float>(setVolumeMessage,trueVolume);
	}
}
