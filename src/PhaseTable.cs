/*
 * Finds phase buttons by phase to return their object or normal world position, throwing when none
 * matches. It also keeps used flags in step with Messenger events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using sanjuan;


public class PhaseTable : MonoBehaviour
{
	public List<PhaseButton> phaseButtons;


	public GameObject getPhaseTokenGameObject(sanjuan.Effect.Phase phase)
	{
		foreach (PhaseButton b in phaseButtons)
		{
			if (b.phase == phase)
			{
				return b.gameObject;
			}
		}
		throw new Exception("could not find gameobject for phase " + phase);
	}

	public Vector3 getNormalPhasePosition(sanjuan.Effect.Phase phase)
	{
		foreach (PhaseButton b in phaseButtons)
		{
			if (b.phase == phase)
			{
				// Adds the local offset directly to the table's world position, so the table's
				// rotation and scale are not applied.
				return transform.position + b.normalLocalPosition;
			}
		}
		throw new Exception("could not find position for phase " + phase);
	}

	private void Start()
	{
		Messenger.AddListener<Effect.Phase>("uiMarkPhaseButtonUsed", delegate(Effect.Phase phase)
		{
			foreach(PhaseButton b in phaseButtons) {
				if(b.phase == phase) {
					b.used = true;
				}
			}
		});
		Messenger.AddListener<List<Effect.Phase>>("availablePhases", delegate(List<Effect.Phase> availablePhases)
        {
            foreach( PhaseButton button in phaseButtons )
            {
                // Phases missing from the list become used; listed ones are freed again.
                button.used = !availablePhases.Contains( button.phase );
            }
		});
	}
}
