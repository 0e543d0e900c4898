using UnityEngine;

[AddComponentMenu("Test/ClickTest")]
public class ClickTest : MonoBehaviour {

    public Material on;
    public Material off;

    public bool isOn;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        if (isOn)
        {
            this.renderer.material = on;
        }
        else
        {
            this.renderer.material = off;
        }
	}
}
