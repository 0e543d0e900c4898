/*
 * Shows a count from 0 to 9 on the attached TextMesh, one number per second, then shows "DONE!".
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Test/TextRenderTest")]
public class TextRenderTest : MonoBehaviour {

	// Use this for initialization
	void Start () {
        this.StartCoroutine(changeText());
	}

    private IEnumerator changeText() {
        // The same TextMesh is reused at every step, so the object must carry one; 9 stays shown
        // for a second before the final text.
        TextMesh textMesh = this.gameObject.GetComponent<TextMesh>();
        for (int i = 0; i < 10; i++) {
            textMesh.text = string.Empty + i;
            yield return new WaitForSeconds(1);
        }
        textMesh.text = "DONE!";
    }
	
	// Update is called once per frame
	void Update () {
	
	}
}
