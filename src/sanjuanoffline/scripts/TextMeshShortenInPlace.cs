using UnityEngine;

/** 
	Behaviour that shortens lines in place for the text assigned in the inspector. 
	Would be better not to do this, but couldn't find an easy way to change the 
	text of a text mesh without worsening crashes after game end.
*/
[AddComponentMenu("Core/TextMeshShortenInPlace")]
public class TextMeshShortenInPlace : MonoBehaviour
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
			textMesh.shortenInPlace(maxLineLength);
			text = textMesh.text;
		}
	}
	
}
