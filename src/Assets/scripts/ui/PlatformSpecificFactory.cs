/*
 * On wake, instantiates the first listed prefab whose generation equals editorFakeGeneration, or
 * otherPrefab when none matches. When generations are duplicated, the earlier entry wins.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlatformSpecificFactory : MonoBehaviour {

	[System.Serializable]
	public class PhonePrefab {
		[SerializeField]
		public GameObject prefab;
		public string generation;
	}

	public List<PhonePrefab> phonePrefabs;
	public GameObject otherPrefab;
	public string editorFakeGeneration = "fake";

	void Awake () {
		string relevantGen = editorFakeGeneration;
		foreach (var pair in phonePrefabs) {
			if (pair.generation == relevantGen) {
				Instantiate (pair.prefab);
				return;
			}
		}

		Instantiate (otherPrefab);
	}
}
