/*
 * Steps a button's sprite state from minSpeed up to maxSpeed and back, starting from the stored
 * value and saving each new value under "animation_speed_setting".
 */
using UnityEngine;

public class SpeedButton : MonoBehaviour
{		
	private SimpleButton button;
	
	public  int minSpeed;
	public  int maxSpeed;
	
	
	void Start ()
	{
		button = GetComponent<SimpleButton>();
		button.evClick += click;
		
		button.spriteState = StorageManager.getInstance().getIntValueWithDefault("animation_speed_setting", ApplicationDefines.SPEED_BUTTON_DEFAULT_VALUE);
	}
	
	void OnDestroy()
	{
		button.evClick -= click;
	}
	
	void click()
	{
		int val = button.spriteState;
		val++;
		// Wraps around: with min 1 and max 3, state 3 becomes 1.
		if (val > maxSpeed)
		{
			val = minSpeed;
		}
		button.spriteState = val;
		
		//store back
		StorageManager.getInstance().setIntValue("animation_speed_setting", val);
	}
}
