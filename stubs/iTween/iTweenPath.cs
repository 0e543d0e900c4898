// Stand-in for iTweenPath (the path component that comes with iTween's visual path editor): a list of nodes.
using System.Collections.Generic;
using UnityEngine;

/// The nodes of a path (world positions), to hand to iTween.MoveTo as "path".
public class iTweenPath : MonoBehaviour
{
    public List<Vector3> nodes = new List<Vector3>() { Vector3.zero, Vector3.zero };
}
