/*
 * Forwards each kind of touch click it receives to another object when that kind's flag is set,
 * using SendMessageUpwards so that the object and its parents can handle it, with no error if none
 * does.
 */
using UnityEngine;

public class PassthroughTrigger : MonoBehaviour {
	public GameObject passthroughToThis;

	public bool passthroughClicks = false;
	public bool passthroughSingleClicks = false;
	public bool passthroughDoubleClicks = false;

	void OnTouchClick(InputLayer.Hit hit) {
		if (passthroughClicks && passthroughToThis != null) {
			passthroughToThis.SendMessageUpwards ("OnTouchClick", hit, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	void OnTouchDoubleClick(InputLayer.Hit hit) {
		if (passthroughDoubleClicks && passthroughToThis != null) {
			passthroughToThis.SendMessageUpwards ("OnTouchDoubleClick", hit, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	void OnTouchSingleClick(InputLayer.Hit hit) {
		if (passthroughSingleClicks && passthroughToThis != null) {
			passthroughToThis.SendMessageUpwards ("OnTouchSingleClick", hit, SendMessageOptions.DontRequireReceiver);
		}
	}
}
