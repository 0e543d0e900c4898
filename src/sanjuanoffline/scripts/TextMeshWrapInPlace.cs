using UnityEngine;

/** 
	Behaviour that wraps lines in place for the text assigned in the inspector. 
	Would be better not to do this, but couldn't find an easy way to change the 
	text of a text mesh without worsening crashes after game end.
*/
[AddComponentMenu("Core/TextMeshWrapInPlace")]
public class TextMeshWrapInPlace : MonoBehaviour
{
	string text;
	TextMesh textMesh;
	
	public float maxLineLength = 100;
	
	void OnEnable()
	{
		textMesh = this.GetComponent<TextMesh>();
	}

	void LateUpdate ()
	{
		if (textMesh != null && textMesh.text != text) 
		{
			textMesh.wordWrapInPlace(maxLineLength);
			text = textMesh.text;
		}
	}
	
}
