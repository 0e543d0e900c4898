/*
 * Tracks which phase buttons are used and shows text only on unused ones. An availablePhases
 * message marks every button whose phase is not in the list as used and hides its text.
 * uiMarkPhaseButtonUsed marks the buttons with that phase as used.
 */
using UnityEngine;
using System.Collections.Generic;
using Phase = sanjuan.Effect.Phase;

public class PhaseTableInfoBar : MonoBehaviour
{	
	public List< PhaseButton > phaseButtons;
	
	// Use this for initialization
	void Start () {
		
		Messenger.AddListener<Phase>("uiMarkPhaseButtonUsed", (phase)=> {
			foreach (PhaseButton button in phaseButtons)
			{	
				if (button.phase == phase)
				{					
					button.used = true;
					
					button.transform.Find("text").renderer.enabled = gameObject.active && !button.used;
				}
			}
		});
		
		
		Messenger.AddListener<List<Phase>>("availablePhases", (availablePhases) => setAvailablePhases(availablePhases));
	}
	
	
	public void setAvailablePhases(List<Phase> availablePhases)
	{
		foreach (PhaseButton button in phaseButtons)
		{
			button.used = ! availablePhases.Contains(button.phase);
            button.transform.Find("text").renderer.enabled = ! button.used;
        }	}
}
