/*
 * Places this object once, at Start, at Anchor's world position plus Offset.
 */
using UnityEngine;

public class PositionFromTransform : MonoBehaviour {
	public Transform Anchor;
	public Vector3 Offset;
	// Use this for initialization
	void Start () {
		transform.position = Anchor.position + Offset;
	}
}
