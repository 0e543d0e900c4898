/*
 * Registers Messenger listeners in Start that turn UI request messages into scene actions. Each of
 * the five phases' role-details messages is re-broadcast as uiShowRoleDetails with that phase.
 * Quit leaves the game. The rules and end screens load additively after unused assets are unloaded
 * and garbage is collected. The main menu is reached through the loading screen.
 */
using UnityEngine;
using System;
using Phase = sanjuan.Effect.Phase;
using sanjuan;

public class UIRouter : MonoBehaviour
{
	static Callback showRulesHandler;
	static Callback gotoEndScreenHandler;
	static Callback quitGameHandler;
	static Callback mainMenuScreenHandler;
    private 
	// Use this for initialization
	void Start ()
	{	
		var phases = new []
		{	
			sanjuan.Effect.Phase.Aufseher, sanjuan.Effect.Phase.Baumeister, sanjuan.Effect.Phase.Goldsucher,
			sanjuan.Effect.Phase.Haendler, sanjuan.Effect.Phase.Ratsherr
		};
		foreach (var ph in phases)
		{
            // This is copied into a loop-local variable so that each lambda keeps its own phase.
            Phase localPhase = ph;
            Messenger.AddListener(CommonPlayerDisplay.getUiOpenRoleDetailsMessage(localPhase), () =>
					{
						Messenger.Broadcast<Phase>("uiShowRoleDetails", localPhase);
					});
		}
		
		Messenger.AddListener("uiQuitGame", () => {GameManager.leaveGame(true, false);});
        Messenger.AddListener("uiShowRules", () => {
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
            Application.LoadLevelAdditive(ApplicationDefines.getRulesScreen());
        }
        );
		Messenger.AddListener("uiGotoEndScreen", () => {
			// The endscreen already shown once, it should exist. Just display it again
			if (EndScreenManager.rootObject != null)
			{
				EndScreenManager.rootObject.findComponentDeep<Camera>().enabled = true;
				EndScreenManager.rootObject.findComponentDeep<EndScreenManager>().enabled = true;
			}
			else
			{
				// The end screen is loaded additively, and uiGotoEndScreenLoad is broadcast right
				// after the load call.
				Resources.UnloadUnusedAssets();
            	System.GC.Collect();
				Application.LoadLevelAdditive(ApplicationDefines.getEndScreen());
				Messenger.Broadcast("uiGotoEndScreenLoad");
			}
		});
		
		Messenger.AddListener("uiMainMenuScreen", () => Loading.showLoadingAndJumpToLevel(ApplicationDefines.getMainMenuScreen() ));

	}
}
