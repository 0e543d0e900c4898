/*
 * Publishes the most recently awakened scene component statically and clears Messenger on destroy.
 */
using UnityEngine;
using System.Timers;

public class SceneComponent : MonoBehaviour {
    public static SceneComponent CurrentInstance;
	void Awake() {
	    CurrentInstance = this;
	}
	void OnDestroy() {
		Messenger.Cleanup();
	}	
}
