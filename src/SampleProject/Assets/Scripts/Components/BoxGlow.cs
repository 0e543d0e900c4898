/*
 * Toggles a particle glow around a box. On first show it instantiates a Resources prefab as a
 * child, sized to a BoxCollider. Later calls only activate or deactivate it, and the glow is
 * destroyed along with this component.
 */
using UnityEngine;


public class BoxGlow : MonoBehaviour
{
	public BoxCollider boxCollider;
	public GameObject glowParticleSystem;


	public void setGlowVisible (bool isVisible)
	{
		if (!isVisible)
		{
			if (glowParticleSystem != null)
			{
				glowParticleSystem.SetActiveRecursively(false);
			}
		}

		if (isVisible)
		{
			if (glowParticleSystem == null)
			{
				glowParticleSystem = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/PrefBoxParticleFx"));
				glowParticleSystem.transform.parent = gameObject.transform;
				glowParticleSystem.transform.localPosition = Vector3.zero;
				if (boxCollider == null)
				{
					// Searched for only when no collider was assigned. If none is found, the glow
					// keeps the prefab's own size.
					boxCollider = gameObject.findComponentDeep<BoxCollider>();
				}
				if (boxCollider != null)
				{
					glowParticleSystem.GetComponent<BoxParticleSystem>().setSize(boxCollider);
				}
			}
		}

		if (isVisible && glowParticleSystem != null && glowParticleSystem.active == false)
		{
			glowParticleSystem.SetActiveRecursively(true);
		}
	}

	private void OnDestroy ()
	{
		GameObject.Destroy(glowParticleSystem);
	}
}
