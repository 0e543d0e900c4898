using UnityEngine;

/**
 * <summary>
 * Adjusts camera orthographic size to iPhone/iPod/iPad screen sizes.
 * Not in use want to go with native resolution.
 * </summary>
 */
 [RequireComponent (typeof (Camera))]
public class MultiDeviceCamera : MonoBehaviour 
{
	public int iPhoneSize = 320;
	public int iPodSize = 320;
	public int iPadSize = 384;
	
	void Awake() {
		refresh();
	}
	
	private void refresh()
	{
		var camera = this.GetComponent<Camera>();
		if(PlatformHelper.isIPad())
		camera.orthographicSize = iPadSize;
		if(PlatformHelper.isIPhone())
		camera.orthographicSize = iPhoneSize;
		if(PlatformHelper.isIPod())
		camera.orthographicSize = iPodSize;
		
	}
}
