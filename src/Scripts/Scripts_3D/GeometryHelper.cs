/*
 * Picks a random point inside an axis-aligned box, drawing each axis between center minus and
 * center plus extends.
 */
using UnityEngine;

public static class GeometryHelper {
	
	public static Vector3 getRandomPointInArea(Vector3 center, Vector3 extends)
	{
		Vector3 rndPoint;
		rndPoint.x = Random.Range(center.x - extends.x, center.x + extends.x);
		rndPoint.y = Random.Range(center.y - extends.y, center.y + extends.y);
		rndPoint.z = Random.Range(center.z - extends.z, center.z + extends.z);
		return rndPoint;		
	}
}
