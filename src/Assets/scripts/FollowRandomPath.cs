/*
 * Moves this object along a randomly chosen path from paths; iTween's oncomplete calls restart by
 * name, which picks another path, so the movement repeats indefinitely.
 */
using UnityEngine;
using System.Collections.Generic;

public class FollowRandomPath : MonoBehaviour 
{
	public List<iTweenPath> paths;
	public float movementTime;
	public iTween.EaseType easeType;


	// Use this for initialization
	void Start () 
	{
		this.restart();
	}

	private void restart()
	{
		iTween.MoveTo (
			this.gameObject, iTween.Hash (
				"path", RandomHelper.pickRandom(this.paths).nodes.ToArray(),
				"time", this.movementTime,
				"easetype", this.easeType,
                "looptype", iTween.LoopType.none,
                "movetopath", false,
				"oncomplete", "restart"));
	}

	// Update is called once per frame
	void Update () 
	{
	
	}
}
