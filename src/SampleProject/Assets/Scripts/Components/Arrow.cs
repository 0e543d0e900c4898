/*
 * Stretches a nine-slice mesh between two points. setFromTo stores the ends and marks the arrow
 * dirty, and the next Update rebuilds it. The rebuild centres it at the midpoint, sizes the mesh
 * to the distance with fixed end caps, and turns +x onto the direction.
 */
using UnityEngine;

public class Arrow : MonoBehaviour
{

	public Vector3 fromPosition;
	public Vector3 toPosition;

	public float width;
	public float leftBorder;
	public float leftBorderUv;
	public float rightBorder;
	public float rightBorderUv;

	public bool dirty = true;

	// Use this for initialization
	private void Start ()
	{
		//do nothing.
	}
	
	// Update is called once per frame
	private void Update ()
	{
		if (dirty)
		{
			refresh();
		}
	}


	public void setFromTo (Vector3 vFrom, Vector3 vTo)
	{
		fromPosition = vFrom;
		toPosition = vTo;
		dirty = true;
	}

	private void refresh ()
	{
		transform.position = (fromPosition + toPosition) / 2.0f;

		var delta = toPosition - fromPosition;
		float length = delta.magnitude;

		Rect uvAll = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
		Rect uvCenter = new Rect(leftBorderUv, 0.0f, (1.0f - leftBorderUv - rightBorderUv), 1.0f);
		GetComponent<MeshFilter>().mesh = MeshGenerator.generate3x3(
			length, width, 
			leftBorder, 0, 
			rightBorder, 0, 
			uvAll, uvCenter);

		transform.rotation = Quaternion.FromToRotation(new Vector3(1, 0, 0), delta);
		// When the rotation comes out as 180° about y (a direction along -x), it is swapped for
		// 180° about z. That points the same way without turning the mesh over.
		if (transform.eulerAngles == new Vector3(0, 180, 0))
		{
			//rotate it standart way, preserving the original angle then
			transform.eulerAngles = new Vector3(0, 0, 180);
		}
		dirty = false;
	}
}
