/*
 * Points the required PassthroughTrigger at the HandFan object found in the scene at start.
 */
using UnityEngine;

[RequireComponent(typeof(PassthroughTrigger))]
public class AssignHandPassthroughTrigger : MonoBehaviour {
	void Start () {
	    HandFan hand = (HandFan) FindObjectOfType(typeof(HandFan));
        GetComponent<PassthroughTrigger>().passthroughToThis = hand.gameObject;
	}
}
