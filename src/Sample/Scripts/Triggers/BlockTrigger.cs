using UnityEngine;

public class BlockTrigger : MonoBehaviour {
	private BoxCollider boxCollider;
	public BoxCollider blockThis;

	// z should be consistent with blockTrigger's depth.
	public Vector3 positionDelta = new Vector3(0, 0, -10);

	public bool passthroughSingleClicks = false;
	public bool passthroughDoubleClicks = false;

	// Note: We cannot set blockThis in Awake, as it might be that blockThis gets initialized after.
	void Start () {
		boxCollider = gameObject.AddComponent<BoxCollider>();
		refresh();
	}
	
	void refresh () {
		if (blockThis != null) {
			transform.position = blockThis.transform.position + positionDelta;
			boxCollider.size = blockThis.size;
		}
	}
			
	void Update () {
		refresh();
	}
	
	void OnTouchDoubleClick (InputLayer.Hit hit) {
		if (passthroughDoubleClicks) {
			blockThis.gameObject.SendMessageUpwards("OnTouchDoubleClick", hit, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	void OnTouchSingleClick (InputLayer.Hit hit) {
		if (passthroughSingleClicks) {
			blockThis.gameObject.SendMessageUpwards("OnTouchSingleClick", hit, SendMessageOptions.DontRequireReceiver);
		}
	}


}
