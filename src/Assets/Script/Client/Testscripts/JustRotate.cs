using UnityEngine;

[AddComponentMenu("Test/JustRotate")]
public class JustRotate : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        this.transform.rotation = Quaternion.AngleAxis(Time.time * 100, new Vector3(1, 0, 1));
	}
}
