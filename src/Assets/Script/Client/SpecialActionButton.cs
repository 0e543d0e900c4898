/*
 * Keeps a SimpleButton disabled until a "uiPossibleSpecialActions" message arrives, then enables
 * it only while the broadcast list contains this button's configured special action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using sanjuan;

[RequireComponent(typeof(SimpleButton))]
public class SpecialActionButton : MonoBehaviour
{
    public SpecialAction enableOnThisAction;

    private SimpleButton button;

    private void Start()
    {
        button = GetComponent<SimpleButton>();
        button.isEnabled = false;
        Messenger.AddListener("uiPossibleSpecialActions", (List<SpecialAction> possibleActions) =>
        {
            button.isEnabled = possibleActions.Contains(enableOnThisAction);
        });
    }
}
