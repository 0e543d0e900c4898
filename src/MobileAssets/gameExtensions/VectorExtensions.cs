using UnityEngine;

public static class VectorExtensions
{
    // the vector with each coordinate rounded to whole pixels
    public static Vector3 round( this Vector3 v )
    {
        return new Vector3( Mathf.Round( v.x ), Mathf.Round( v.y ), Mathf.Round( v.z ) );
    }
}
