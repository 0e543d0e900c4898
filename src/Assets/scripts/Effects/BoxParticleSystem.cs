/*
 * Fits a particle emitter and four collision planes to a rectangle. The size comes from the
 * BoxCollider if one is assigned, otherwise from the size field. The emitter is placed on the left
 * edge and restarted pre-warmed, so it looks as if it has already been running.
 */
using UnityEngine;
using System.Collections.Generic;


public class BoxParticleSystem : MonoBehaviour
{
	public ParticleSystem particleSystem;
	/// <summary>
	/// setSize indexes entries 0 to 3, so this list needs at least four planes.
	/// </summary>
	public List<GameObject> collisionPlanes;

	public BoxCollider boxCollider;
	public Vector2 size;

	void Start ()
	{
		if(this.boxCollider != null)
		{
			setSize (boxCollider);	
		}

		setSize (size);
	}

	public void setSize(BoxCollider boxCollider)
	{
		// Only the collider's x and y are used; its z is ignored.
		this.size = new Vector2(boxCollider.size.x, boxCollider.size.y);
		setSize (size);
	}

	public void setSize(Vector2 size)
	{
		if(this.particleSystem.isPlaying)
		{
			this.particleSystem.Stop();
		}
		// Clearing before Simulate means no particles from the old layout are carried into the new
		// one.
		this.particleSystem.Clear();
		// Example: for size (4, 2) the emitter is at x = -2 and the planes are at (0, ±1) and (4,
		// ±1) in x and z.
		this.particleSystem.transform.localPosition = new Vector3 (-size.x/2, 0, 0);
		this.collisionPlanes [0].transform.localPosition = new Vector3 (0, 0, size.y/2);
		this.collisionPlanes [1].transform.localPosition = new Vector3 (size.x, 0, size.y/2);
		this.collisionPlanes[2].transform.localPosition = new Vector3 (size.x, 0, -size.y/2);
		this.collisionPlanes[3].transform.localPosition = new Vector3 (0, 0, -size.y/2);
		// Advances the effect 20 seconds at once so it appears already in progress when Play
		// starts.
		this.particleSystem.Simulate(20f);
		this.particleSystem.Play();
	}

	// Update is called once per frame
	void Update ()
	{
	
	}
}
