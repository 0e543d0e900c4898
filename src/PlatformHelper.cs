/*
 * Answers questions about screen size, device type and system language. The device checks return
 * fixed values, while the language is read from the Android default Locale and mapped onto
 * Tr.Language.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static class PlatformHelper {
	public const bool UseMultiResolution = true;

	private static Dictionary<string, int> abt;

	public static bool isSmallPhoneScreen() {
		// A screen is small if this division, which the log labels as inches, gives at most 4, or
		// if it is under 480 pixels tall. For example, 800 pixels at 160 dpi gives 5 and is not
		// small, while 470 pixels is small at any dpi.
		bool res = Screen.height / ApplicationDefines.dpi () <= 4f || Screen.height < 480;
		Log.instance().write("Screen height: " + Screen.height + " / dpi: " + ApplicationDefines.dpi() + " = " + Screen.height / ApplicationDefines.dpi() + " \"");
		Log.instance().write("SMALL SCREEN: " + res);
		return res;
	}

	public static bool isIPhone5 () {
		return false;
	}

	public static bool isIPhone () {
		return false;
	}

	public static bool isIPad () {
		return true;
	}

	public static bool isIPod () {
		return false;
	}

	public static bool isUnityEditor () {
		return false;
	}

	public static Tr.Language getCurrentLanguage () {
		var locale = new AndroidJavaClass ("java/util/Locale").CallStatic<AndroidJavaObject> ("getDefault");
		var lang = locale.Call<string> ("getLanguage").ToLower();
		Log.instance().write("PLAT", "system language " + lang);
		// Both ISO codes and English names are accepted; anything else, such as "ja", falls back
		// to ENGLISH.
		switch (lang) {
		case "fr":
		case "french":
			return Tr.Language.FRENCH;
		case "en":
		case "english":
			return Tr.Language.ENGLISH;
		case "it":
		case "italian":
			return Tr.Language.ITALIAN;
		case "es":
		case "spanish":
			return Tr.Language.SPANISH;
		case "de":
		case "german":
			return Tr.Language.GERMAN;
		default:
			return Tr.Language.ENGLISH;
		}
	}
}
