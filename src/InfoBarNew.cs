/*
 * Shows one menu panel at a time inside a shared bar, and routes that panel's button clicks back
 * to callbacks set by the caller. Most public fade methods start with hideAll, which hides every
 * panel and clears all stored callbacks. They then place the bar at the upper or lower position,
 * record that spot in currentOpenPosition, fill in texts and show the panel through
 * fadeInChildNode. Click messages registered in Start take the stored callback, hide the bar and
 * only then run it, so the callback can open the next panel. The minimize toggle moves the bar
 * between currentOpenPosition and minimizedPosition.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using sanjuan;

/// <summary>
/// central uinterface that is able to display all kinds of menus
/// shows the text, buttons and so on - but the buttons still have to communicate with who is requiring an answer e.g. gamemanager
/// </summary>
public class InfoBarNew : MonoBehaviour
{
	public const int MAX_CHARS_PER_LINE = 35;

	public GameObject background;
	public BatchedSprite minimizeButton;
	public GameObject minimizeButtonGlow;
	public float fadeTime = 0.2f;
	public float additionalDelay = 0.2f; //gap between two nodefadings
	public Vector3 upperPosition;
	public Vector3 lowerPosition;
	public Vector3 minimizedPosition;
	/// <summary>
	/// Line length given to wordWrapInPlace for the body text of the ok, end-game and next-player
	/// panels.
	/// </summary>
	public float standartOkContentMaxLineLength;
    public GameObject phasenAuswahl;
	public GameObject bibliothek;
	public GameObject gouverner;
	public GameObject kapelle;
	public GameObject baumeister;
	public GameObject standardWithOk;
	public GameObject nextPlayer;
    public GameObject gameEnd;
	public GameObject nextPlayerOverlay;
	public GameObject handFan;

	/** for infobar with ok/yes/no buttons we save the relevant info from the call and set the according method to the button.
	 **/
	private System.Action continueButtonCallback;
	private System.Action yesButtonCallback;
	private System.Action noButtonCallback;

	/// <summary>
	/// Set by each opening method to where the bar was placed; restoring from minimized returns
	/// here, and minimizing keeps its z.
	/// </summary>
	private Vector3 currentOpenPosition;
	/// <summary>
	/// Only changed at the end of coToggleMinimize, after the move has finished.
	/// </summary>
	private bool isMinimized;
	/// <summary>
	/// When false, a continue click leaves the panel open and keeps its callback, so the same
	/// callback can run again.
	/// </summary>
	private bool closeInfoBarOnContinueClick = true;

	private void Start()
	{
		// Nothing is visible until a fade method opens a panel.
		hideAll();

		// Only restores a minimized bar; passing true lets the restore ask GameLoop to show card
		// selection first.
		Messenger.AddListener("uiOpenInfoBar", delegate() 
		{
			if(isMinimized)
			{
				toggleMinimize(true);
			}
		});
					
		Messenger.AddListener("uiToggleMinimizeInfoBarClick", delegate() 
		{
			toggleMinimize(true);
		});
		
		// Restores the bar only when the opened context matches the current input: HAND if an open
		// hand is requested, otherwise SIDEHAND. Card selection is not requested here.
		Messenger.AddListener<AbstractCard.Context>("flowOpenWithContext", delegate(AbstractCard.Context context) 
		{
			bool claimingHand = GameLoop.instance.isCurrentInputRequestingAnOpenHand() && context == AbstractCard.Context.HAND;
			bool claimingSidehand = !GameLoop.instance.isCurrentInputRequestingAnOpenHand() && context == AbstractCard.Context.SIDEHAND;
			
			if(isMinimized && (claimingHand || claimingSidehand))
			{
				toggleMinimize(false);
			}
		});
	
		Messenger.AddListener("uiContinueButtonClick", delegate()
		{
			if(continueButtonCallback != null)
			{
				// The callback is copied first because hideAll would clear the field. Hiding
				// happens before the call because hiding afterwards would wipe any panel and
				// callback the callback itself opens.
				System.Action callback = continueButtonCallback;
				if(closeInfoBarOnContinueClick) {
					continueButtonCallback = null;
					hideAll();
				}
				callback(); //this method calls gouverner or whatever and needs access to continueButtonCallback
			} 
		});
		
		Messenger.AddListener("uiInfoBarYesButtonClick", delegate()
		{
			if(yesButtonCallback != null)
			{
				// Same order as the continue handler: clear, hide, then call, so a panel opened by
				// the callback survives.
				System.Action callback = yesButtonCallback;
				yesButtonCallback = null;
				hideAll();
				callback(); //this method calls gouverner or whatever
			}
		});
		
		Messenger.AddListener("uiInfoBarNoButtonClick",delegate()
		{
			if(noButtonCallback != null)
			{
				System.Action callback = noButtonCallback;
				noButtonCallback = null;
				hideAll();
				callback(); //this method calls gouverner or whatever
			}
		});

		Messenger.AddListener<SelectionManager.SelectionInfo>("uiSelectionInfoUpdate", delegate (SelectionManager.SelectionInfo info) {
			updateButtonTexts(info);
		});
	}

	private void startMinimizeButtonGlow()
	{
		minimizeButtonGlow.gameObject.SetActiveRecursively(true);
	}
	
	/// <summary>
	/// The minimize button is disabled for the one-second move, so clicks cannot start a second
	/// toggle midway. The glow starts when iTween calls startMinimizeButtonGlow by name on
	/// completion. The state flag and button sprites change only after the wait.
	/// </summary>
	private IEnumerator coToggleMinimize(bool newMinimizeState, bool requestOpenFlow)
	{
		SimpleButton button = minimizeButton.GetComponent<SimpleButton>();
		button.isEnabled = false;
		
		float moveTime = 1.0f;
		if(newMinimizeState)
		{
			iTween.MoveTo(gameObject, iTween.Hash("x", minimizedPosition.x, "y", minimizedPosition.y, "z", currentOpenPosition.z, "time", moveTime, "oncomplete", "startMinimizeButtonGlow"));
			yield return new WaitForSeconds(moveTime);
		}
		else
		{
			// Card selection is shown before the bar starts moving back.
			if(requestOpenFlow) {
				GameLoop.instance.showCardSelectionIfNecessary();
			}
			minimizeButtonGlow.SetActiveRecursively(false);
			iTween.MoveTo(gameObject, iTween.Hash("x", currentOpenPosition.x, "y", currentOpenPosition.y, "z", currentOpenPosition.z, "time", moveTime));
			yield return new WaitForSeconds(moveTime);
			minimizeButtonGlow.SetActiveRecursively(false);
		}

		isMinimized = newMinimizeState;
		button.spriteNormal = isMinimized ? "common_assets/gfe_sj_common_playscreen_popup_recover_button" : "common_assets/gfe_sj_common_playscreen_popup_minimize_button";
		button.spriteActive = isMinimized ? "common_assets/gfe_sj_common_playscreen_popup_recover_button_a" : "common_assets/gfe_sj_common_playscreen_popup_minimize_button_a";
		button.isEnabled = true;
	}
	
	private void toggleMinimize(bool requestOpenFlow)
	{
		// Each call starts its own coroutine with the opposite of the current state.
		StartCoroutine(coToggleMinimize(!isMinimized, requestOpenFlow));
	}

	/// <summary>
	/// Builds a localization key from the type name. For example, Build with current 0 and max 2
	/// gives "infobar_Build_button_no_selection" with arguments 0 and 2. With current 1 it gives
	/// "..._button_selection". A max of 0 gives "..._button_max0" with no arguments.
	/// </summary>
	private string getButtonTextFromSelectionInfo(SelectionManager.SelectionInfo info) {
		if(info.maxAmount == 0) {
			return Tr._("infobar_" + info.type + "_button_max0");
		} else {
			return Tr._("infobar_" + info.type + "_button_" + ((info.currentAmount == 0) ? "no_" : "") + "selection", info.currentAmount, info.maxAmount);
		}
	}

	/// <summary>
	/// Build selections relabel the okButton of baumeister; all other types relabel the button of
	/// standardWithOk. Only the latter is null-checked.
	/// </summary>
	private void updateButtonTexts(SelectionManager.SelectionInfo info) {
		switch(info.type) {
		case Player.ChoseCardType.Build:
			setText(baumeister.transform.Find("okButton"), getButtonTextFromSelectionInfo(info), 150);
			break;
		default:
			if(standardWithOk != null) {
				setText(standardWithOk.transform.Find("button"), getButtonTextFromSelectionInfo(info), 150);
			}
			break;
		}
	}
	
	private void Update()
	{
		if(Input.GetKeyDown(KeyCode.T))
		{
		}
	}
	
	private void resetCallbacks()
	{
		continueButtonCallback = null;
		yesButtonCallback = null;
		noButtonCallback = null;
	}

	/// <summary>
	/// Any answer still pending from the previous panel is dropped here, since its callbacks are
	/// cleared.
	/// </summary>
	private void hideAll()
	{
		hideAllSubParts();
		background.SetActiveRecursively(false);
		minimizeButton.gameObject.SetActiveRecursively(false);
		minimizeButtonGlow.gameObject.SetActiveRecursively(false);
		resetCallbacks();
	}

	private void hideAllSubParts()
	{
		phasenAuswahl.SetActiveRecursively(false);
		bibliothek.SetActiveRecursively(false);
		gouverner.SetActiveRecursively(false);
		kapelle.SetActiveRecursively(false);
		baumeister.SetActiveRecursively(false);
		standardWithOk.SetActiveRecursively(false);
		nextPlayer.SetActiveRecursively(false);
		gameEnd.SetActiveRecursively(false);
		nextPlayerOverlay.SetActiveRecursively(false);
	}

	IEnumerator coFadeOut()
	{
		hideAll();
		yield return null;
	}

	/// <summary>
	/// The minimize button is both shown and enabled only on request, and the glow always starts
	/// off.
	/// </summary>
	private void showBar(bool showMinimizeButton) {
		background.SetActiveRecursively(true);
		minimizeButton.gameObject.SetActiveRecursively(showMinimizeButton);
		minimizeButton.GetComponent<SimpleButton>().isEnabled = showMinimizeButton;
		minimizeButtonGlow.gameObject.SetActiveRecursively(false);
	}

	/// <summary>
	/// The bar position is read before the first yield, so it is the spot the caller has just set.
	/// The bar is parked far off-screen while the new content lays out. A null child only logs an
	/// error and the bar is not shown.
	/// </summary>
	private IEnumerator fadeInChildNode(GameObject childObject, bool showMinimizeButton)
	{
		if (childObject != null)
		{
			showBar(showMinimizeButton);

			Vector3 normalPosition = gameObject.transform.position;

			//hide the whole node by moving it away:
			gameObject.transform.position = new Vector3(0, 5000, 0);

			//activate the new content
			childObject.SetActiveRecursively(true);

			//GUI will force some rerenders at the end of frame - now we have new proportions, so we have to wait
			//some frames until we move the object back into display
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

			// Three end-of-frame waits let TextMesh and layout settle before the bar returns.
			gameObject.transform.position = normalPosition;
		}
		else
		{
			Log.instance().writeError("INFOBAR", gameObject, new string[] {"missing child node"});
		};

		yield return null;
	}

    /// <summary>
    /// Broadcasts guiChoosePhaseOpen before the panel becomes visible.
    /// </summary>
    public void fadeInChoosePhase( List<Effect.Phase> possiblePhases )
    {
        hideAll();
		transform.position = lowerPosition;
		currentOpenPosition = transform.position;

		PhaseTableInfoBar infoBar = phasenAuswahl.GetComponentInAllChildren<PhaseTableInfoBar>();
		infoBar.setAvailablePhases( possiblePhases );
        
		Messenger.Broadcast("guiChoosePhaseOpen");
        StartCoroutine(fadeInChildNode(phasenAuswahl, true));
    }
	
	/// <summary>
	/// Shows the panel directly, with no off-screen layout wait. The crane button and the plain
	/// sprite exclude each other, so exactly one of them is active.
	/// </summary>
	public void fadeInBaumeister( bool showKranButton, string text )
	{
		hideAll();
		transform.position = upperPosition;
		currentOpenPosition = transform.position;

		showBar(true);

		(baumeister.transform.Find("text")).GetComponent<TextMesh>().text = text;

		baumeister.SetActiveRecursively(true);

		GameObject kranButton = baumeister.transform.Find("kranButton").gameObject;
		kranButton.SetActiveRecursively(showKranButton);
		kranButton.GetComponent<SimpleButton>().isEnabled = true;

		GameObject normalSprite = baumeister.transform.Find("sprite").gameObject;
		normalSprite.SetActiveRecursively(!showKranButton);

    }
	
	/// <summary>
	/// Runs as a timed sequence: show the bar without a minimize button, fill the texts, wait, hide
	/// everything, then call callbackOnFinish. The round shown is roundCount + 1, so round 0
	/// appears as 1.
	/// </summary>
	public void fadeGouverner( float timeToDisplayText, int roundCount, string gouvernerName, System.Action callbackOnFinish)
	{
		hideAll();
		transform.position = lowerPosition;
		currentOpenPosition = transform.position;
		
		//setup all the data
		StartCoroutine(CoroutineHelper.Concat(this,
		                                      CoroutineHelper.Call(delegate()
		{
			showBar(false);
		}),
		                                      CoroutineHelper.Call(delegate()
		{
			setText(gouverner.transform.Find("round"), Tr._("infobar_gouverneur_round", roundCount + 1), 220);
			setText(gouverner.transform.Find("text"), Tr._("infobar_gouverneur_text", gouvernerName), 220);
			gouverner.SetActiveRecursively(true);
		}),
		                                      CoroutineHelper.Wait(timeToDisplayText),
		                                      CoroutineHelper.Call(hideAll),
		                                      CoroutineHelper.Call(callbackOnFinish)
		                                      ));
	}

	/// <summary>
	/// The listed card-choosing types open at the top; Produce, Sell, OverBuild and any other type
	/// open at the bottom.
	/// </summary>
	private Vector3 getPositionFromType(Player.ChoseCardType type) {
		switch(type) {
		case Player.ChoseCardType.Discard:
		case Player.ChoseCardType.Build:
		case Player.ChoseCardType.PayWith:
		case Player.ChoseCardType.Keep:
		case Player.ChoseCardType.Show:
		case Player.ChoseCardType.Deposit:
		case Player.ChoseCardType.WinKeep:
			return upperPosition;
		default:
			return lowerPosition;
		}
	}
	
	/// <summary>
	/// No callback is stored here. The button sends buttonMessage on click and receives
	/// enableMessage. The icon is chosen by type, and unlisted types get the empty sprite.
	/// </summary>
	public void fadeChooseCard(Player.ChoseCardType type, string text, string buttonText, string buttonMessage, string enableMessage)
	{
		hideAll();
		transform.position = getPositionFromType(type);
		currentOpenPosition = transform.position;

		setText(standardWithOk.transform.Find("text"), text, standartOkContentMaxLineLength);

		SimpleButton button = standardWithOk.transform.Find("button").GetComponent<SimpleButton>();
		setText(button, buttonText, 150);
		button.uiClickMessage = buttonMessage;
        button.setEnableMessage = enableMessage;

		BatchedSprite sprite = standardWithOk.transform.Find("sprite").gameObject.GetComponent<BatchedSprite>();

		switch(type) {
		case Player.ChoseCardType.Build:
			sprite.setSpriteAndKeepScaling("common_assets/gfe_sj_common_playscreen_popup_baumeister_icon");
			break;
		case Player.ChoseCardType.Deposit:
			sprite.setSpriteAndKeepScaling("common_assets/gfe_sj_common_playscreen_popup_deposit_icon");
			break;
		case Player.ChoseCardType.Discard:
			sprite.setSpriteAndKeepScaling("common_assets/gfe_sj_common_playscreen_popup_discard_icon");
			break;
		case Player.ChoseCardType.Keep:
			sprite.setSpriteAndKeepScaling("common_assets/gfe_sj_common_playscreen_popup_draw_icon");
			break;
		case Player.ChoseCardType.Show:
		case Player.ChoseCardType.WinKeep:
			sprite.setSpriteAndKeepScaling("common_assets/gfe_sj_ipad_playscreen_goldgrube_popup");
			break;
		case Player.ChoseCardType.PayWith:
			sprite.setSpriteAndKeepScaling("common_assets/gfe_sj_common_playscreen_popup_baumeister_icon");
			break;
		case Player.ChoseCardType.Produce:
			sprite.setSpriteAndKeepScaling("common_assets/gfe_sj_common_playscreen_popup_aufseher_icon");
			break;
		case Player.ChoseCardType.Sell:
			sprite.setSpriteAndKeepScaling("common_assets/gfe_sj_common_playscreen_popup_haendler_icon");
			break;
		case Player.ChoseCardType.OverBuild:
			sprite.setSpriteAndKeepScaling("common_assets/gfe_sj_common_playscreen_kran_popup");
			break;
		default: 
			sprite.setSpriteAndKeepScaling("common_assets/empty");
			break;
		}
		
		StartCoroutine(fadeInChildNode(standardWithOk, true));
	}

	/// <summary>
	/// Overloads forward to the GameObject version, which handles a null object.
	/// </summary>
	private void setText(Transform transform, string text, float maxLineLength) {
		setText(transform.gameObject, text, maxLineLength);
	}

	private void setText(Component component, string text, float maxLineLength) {
		setText(component.gameObject, text, maxLineLength);
	}

	/// <summary>
	/// A null object only logs a warning. Because GetComponentInChildren also searches obj itself,
	/// the second block reaches the same TextMesh when obj has one. Otherwise it wraps the first
	/// TextMesh found below obj.
	/// </summary>
	private void setText(GameObject obj, string text, float maxLineLength) {
		if(obj == null) {
			Log.instance().writeWarning("INFOBAR", new string[] {"could not set text on null: " + text});
			return;
		}

		TextMesh tm = obj.GetComponent<TextMesh>();
		if(tm != null) {
			tm.text = text;
			tm.wordWrapInPlace(maxLineLength);
		}
		tm = obj.GetComponentInChildren<TextMesh>();
		if(tm != null) {
			tm.text = text;
			tm.wordWrapInPlace(maxLineLength);
		}
	}

	/// <summary>
	/// The question text goes to the first TextMesh found on or under childNode, wrapped at 550.
	/// Button labels are wrapped at 150.
	/// </summary>
	protected void fadeYesNo(GameObject childNode, string text, string yesText, string noText, System.Action yesCallback, System.Action noCallback)
	{
		hideAll();
		transform.position = lowerPosition;
		currentOpenPosition = transform.position;

		setText(childNode, text, 550);

		setText(childNode.transform.Find("yesButton"), yesText, 150);
		setText(childNode.transform.Find("noButton"), noText, 150);

		StartCoroutine(fadeInChildNode(childNode, true));
		
		// Assigned after hideAll and after the fade starts; the fade coroutine never resets
		// callbacks, so these stay set until a click or the next hideAll.
		yesButtonCallback = yesCallback;
		noButtonCallback = noCallback;
	}
	
	public void fadeBibliothek(string text, string yesText, string noText, System.Action yesCallback, System.Action noCallback) 
	{
		fadeYesNo(bibliothek, text, yesText, noText, yesCallback, noCallback);
	}
	
	public void fadeKapelle(string text, string yesText, string noText, System.Action yesCallback, System.Action noCallback)
	{
		fadeYesNo(kapelle, text, yesText, noText, yesCallback, noCallback);
	}

	public void fadeEndGame(string text, string buttonText, System.Action callbackOnFinish) 
	{
		// Set before hideAll, so a continue click leaves the end-game panel in place and its
		// callback can fire again.
		closeInfoBarOnContinueClick = false;

		hideAll();
		transform.position = lowerPosition;
		currentOpenPosition = transform.position;

		setText(gameEnd.transform.Find("text"), text, standartOkContentMaxLineLength);

		SimpleButton button = gameEnd.transform.Find("button").GetComponent<SimpleButton>();
		setText(button, buttonText, 150);
		button.uiClickMessage = "uiContinueButtonClick";


		StartCoroutine(fadeInChildNode(gameEnd, true));

		// The hand fan is made visible again before the caller's callback runs.
		continueButtonCallback = delegate 
		{
			handFan.SetActiveRecursively(true);
			callbackOnFinish();
		};
	}

	/// <summary>
	/// Shows the overlay and hides the hand fan until continue is clicked. The panel has no
	/// minimize button.
	/// </summary>
	public void fadeNextPlayer(string text, string buttonText, System.Action callbackOnFinish)
	{
		hideAll();
		transform.position = lowerPosition;
		currentOpenPosition = transform.position;
		
		setText(nextPlayer.transform.Find("text"), text, standartOkContentMaxLineLength);
		
		SimpleButton button = nextPlayer.transform.Find("button").GetComponent<SimpleButton>();
		setText(button, buttonText, 150);
		button.uiClickMessage = "uiContinueButtonClick";

		nextPlayerOverlay.SetActiveRecursively(true);
		handFan.SetActiveRecursively(false);

		StartCoroutine(fadeInChildNode(nextPlayer, false));
		
		continueButtonCallback = delegate
		{
			handFan.SetActiveRecursively(true);
			callbackOnFinish();
		};
	}
	
	/// <summary>
	/// Hides immediately and calls the callback synchronously, with no fade or wait.
	/// </summary>
	public void fadeOut(System.Action callbackOnFinish)
	{
		hideAll();
		callbackOnFinish();
	}

}
