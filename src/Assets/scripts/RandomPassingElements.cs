/*
 * Sends each listed object on an endless loop of tweened trips. Each trip goes to a random ending
 * position over a random duration, and on arrival the object jumps to a random starting position
 * and sets off again.
 */
using UnityEngine;
using System.Collections.Generic;

public class RandomPassingElements : MonoBehaviour {
	public List<GameObject> passingElements;
	public List<Transform> possibleStartingPositions;
	public List<Transform> possibleEndingPositions;
	public List<float> possiblePassingTimes;
	public iTween.EaseType easeType;

	void Start () {
		foreach(GameObject o in passingElements) {
			startMovingToRandomTarget(o);
		}
	}

	void startMovingToRandomTarget(GameObject o) {
		float time = RandomHelper.pickRandom(possiblePassingTimes);
		Vector3 pos = RandomHelper.pickRandom(possibleEndingPositions).position;

		// The completion callback goes to this component's object with the moved object as its
		// parameter, which closes the loop.
		iTween.MoveTo(o,iTween.Hash("position",pos,"time",time,"easetype",easeType,"oncomplete","targetReached","oncompletetarget",this.gameObject,"oncompleteparams",o));
	}

	void targetReached(Object o) {
		GameObject g = o as GameObject;

		positionRandom(g);

		startMovingToRandomTarget(g);
	}

	void positionRandom(GameObject o) {
		o.transform.position = RandomHelper.pickRandom(possibleStartingPositions).position;
	}

}
