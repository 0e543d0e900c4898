using UnityEngine;

[AddComponentMenu("Test/TestScene")]
public class TestScene : MonoBehaviour
{
    public TestPrefab prefab;

	// Use this for initialization
	void Start () {
        Debug.Log(prefab);
        Debug.Log(prefab.counter);
        prefab.counter++;
        Debug.Log(prefab.counter);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
