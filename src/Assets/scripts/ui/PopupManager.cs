/*
 * Static helpers that route user-facing prompts to native dialogs. Info and error alerts translate
 * their text key and log it before showing a one-button system popup. Two-button and yes/no
 * dialogs pass their callbacks through to the system popup. The text prompt opens the touch
 * keyboard and polls it from a coroutine. Review requests go to the Android review dialog with
 * translated button titles.
 */
using System;
using System.Collections;
using UnityEngine;

public class PopupManager {
	public static void showInformation(String text, Action callback = null) {
		// The text argument is a translation key, not the final message; title and button come
		// from fixed keys.
		showAlertWithTitleMessageAndButton(Tr._("popup_info_title"), Tr._(text), Tr._("popup_info_button"), callback);
	}
	public static void showError(String text, Action callback = null) {
		showAlertWithTitleMessageAndButton(Tr._("popup_error_title"), Tr._(text), Tr._("popup_error_button"), callback);
	}
    public static void showAlertWithTitleMessageAndButton(String title, String text, String button, Action callback)
    {
        Log.instance().write("POPUP", string.Format("POPUP({0}) {1} -> {2}", title, text, button));
        SystemPopup.showWithOneButton(title, text, button, callback);
    }
	public static void showActivityView() 
		{Log.instance().writeWarning("POPUP", "POPUP SHOW ACTIVITY");}

	public static void hideActivityView() 
		{Log.instance().writeWarning("POPUP", "POPUP HIDE ACTIVITY");}

    
    /// <summary>
    /// Checks the keyboard every 0.2 seconds and calls resultCallback once after the loop ends. It
    /// passes null when the keyboard was cancelled and the entered text when it finished.
    /// </summary>
    private static IEnumerator coWaitForOneFieldInput(Action<String> resultCallback, TouchScreenKeyboard keyboard)
    {
        bool done = false;
        String result = null;
        
        Action promptCancelled = delegate { done = true; result = null; };
        Action<String> singleFieldPromptTextEntered = delegate (String text) 
            { done = true; result = text; };
        
        while (!done) {
            // While the keyboard is inactive but neither cancelled nor done, the loop keeps
            // waiting.
            if (!keyboard.active) {
                if (keyboard.wasCanceled)
                    promptCancelled();
                else if (keyboard.done)
                    singleFieldPromptTextEntered(keyboard.text);
            }
            yield return new WaitForSeconds (0.2f);
        }
        resultCallback(result);
    }
    /// show a basic text entry popup
    public static void showPromptWithOneField(String title, String message, String placeHolder, Boolean autocomplete, Action<String> resultCallback)
    {
        TouchScreenKeyboard keyboard = TouchScreenKeyboard.Open(placeHolder, TouchScreenKeyboardType.Default, autocomplete, false, false, false, message);
        // The result arrives later through resultCallback, not on return.
        TaskManager.start(coWaitForOneFieldInput(resultCallback, keyboard));
    }
    
	public static void showWithYesNoButtons(String title, String message, String yesButton, String noButton, Action<Boolean> callback)
	{
        // Maps the first button to true and the second to false for a single boolean callback.
        Action yesCallback = delegate { callback(true); };
        Action noCallback = delegate { callback(false); };		

		showWithTwoButtons(title, message, yesButton, yesCallback, noButton, noCallback);
	}
	
	public static void showWithTwoButtons(String title, String message, String buttonOne, Action callbackOne, 
		String buttonTwo, Action callbackTwo)
	{
        SystemPopup.showWithTwoButtons(title, message, buttonOne, callbackOne, buttonTwo, callbackTwo);
    }

	public static void showWebPage(String url) {
		Application.OpenURL(url);
	}
	
	public static void askForReview(int launchCount, int hoursBetweenPrompts, String title, String message, String iTunesUrl) {
		EtceteraAndroid.askForReviewSetButtonTitles(Tr._("remind_later"), Tr._("dont_ask_again"), Tr._("rate_it"));
		// The same hoursBetweenPrompts value is passed for both interval arguments.
		EtceteraAndroid.askForReview(launchCount, hoursBetweenPrompts, hoursBetweenPrompts, title, message, false);
	}
	
	public static void askForReview(String title, String message, String iTunesUrl) {
		// Resetting the stored review state first lets the prompt appear again right away.
		EtceteraAndroid.resetAskForReview();
		EtceteraAndroid.askForReviewSetButtonTitles(Tr._("remind_later"), Tr._("dont_ask_again"), Tr._("rate_it"));
		EtceteraAndroid.askForReviewNow(title, message, false);
	}
}
