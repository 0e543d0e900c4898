/*
 * Holds app-wide compile-time settings for a Unity game: the build number, debug switches, scene
 * names, rendering layers, input depths, touch, timing and network values, plus small helpers that
 * turn physical sizes into pixels and pick scene names or links. Most scene getters return one
 * shared name for every device. getGameScreen, isEnemyCardsHighlighted and getITunesUrl branch on
 * PlatformHelper's device checks. The screen-size helpers fall back to fixed values when Unity
 * reports no DPI.
 */
using UnityEngine;
using System;

public static class ApplicationDefines
{
	/// <summary>
	/// 	Is incremented if a new build is done.
	/// </summary>
	public const int BUILD_NR = 219;
	
	public enum HardwareType {
		IPAD,
		IPHONE,
		IPHONE5,
	}
	
	public enum PlayerType {
		NONE,			// is used for empty player slots (waiting for players to connect or no player)
		HUMAN_LOCAL,
		HUMAN_REMOTE,
		CPU_LOCAL,
		CPU_REMOTE,
	}

	#region Screen sizes
	/// <summary>
	/// Screen.dpi is 0 when Unity cannot determine it. In that case 150 is used, so callers never
	/// scale by zero.
	/// </summary>
	public static float dpi() {
		if (Screen.dpi > 0) return Screen.dpi;
		return 150;
	}
	
	/// <summary>
	/// Converts metres to inches (0.0254 m each), then inches to pixels at the current dpi. For
	/// example, 0.005 m is about 0.197 in, which gives roughly 64 px at 326 dpi, or about 30 px
	/// with the 150 fallback.
	/// </summary>
	public static float mToPixel (float m) {
		float inches = m / 0.0254f;
		return ApplicationDefines.dpi() * inches;
	}

	/// <summary>
	/// Uses the same 0.2 inch distance that mToPixel(TOUCH_MAX_DISTANCE_IN_M) would produce. When
	/// dpi is unknown it returns a flat 100 px instead of the roughly 30 px the 150 dpi fallback
	/// would give, so a touch may move further and still count as a click.
	/// </summary>
	public static float clickTouchMaxDistanceInPx() {
		// TOUCH_MAX_DISTANCE_IN_M expressed in inches (roughly 0.2 inches)
		float clickTouchMaxDinstanceInInches = 0.19685039f;		
		// if dpi are not defined we fake a small screen in order to make buttons BIG
		return (Screen.dpi > 0 ? clickTouchMaxDinstanceInInches * Screen.dpi : 100f);
	}
		
	#endregion
	
	#region Constants
	public const HardwareType UNITY_EDITOR_HARDWARE_TYPE = HardwareType.IPHONE5;
	/// <summary>
	/// These switches are const, so any branch testing them is decided at compile time and changing
	/// one requires a rebuild.
	/// </summary>
	public const bool DEBUG_TRANSLATIONS = false;
	public const bool DEBUG_START_WITH_FILLED_PLAYAREA = false;
	public const bool SHOW_FPS = false;
	public const bool SHOW_LOG = true;
	public const bool LOG_INTO_UNITY_LOG = true;
	public const bool REGISTER_UNITY3D_LOG_CALLBACK = false;
	public const bool POPUP_ON_LOG_ERROR = false;
	public const bool SHOW_DEBUG = false;
	
	public const bool SHOW_DEBUG_NETWORK = false;
	
	public const int FPS_LIMIT = 60;
	
	public const string SCREEN_MAIN_MENU_IPHONE5 = "iPhone5MainMenuScreen";
	public const string SCREEN_MAIN_MENU_IPHONE = "iPhoneMainMenuScreen";
	public const string SCREEN_MAIN_MENU_IPAD = "iPadMainMenuScreen";
	public const string SCREEN_MAIN_MENU = "MainMenu";
	
	public const string SCREEN_MULTIPLAYER_IPHONE5 = "iPhone5MultiplayerScreen";
	public const string SCREEN_MULTIPLAYER_IPHONE = "iPhoneMultiplayerScreen";
	public const string SCREEN_MULTIPLAYER_IPAD = "iPadMultiplayerScreen";
	public const string SCREEN_MULTIPLAYER = "MultiplayerScreen";

	/// <summary>
	/// Returns the shared scene name for all devices, unlike getGameScreen, which branches on
	/// screen size.
	/// </summary>
	public static string getMainMenuScreen() {
		return SCREEN_MAIN_MENU;
	}
	
	public static string getMultiplayerScreen() {
		return SCREEN_MULTIPLAYER;
	}
		

	public const string SCREEN_GAME_IPHONE5_LAYOUT = "iPhone5Layout";
	public const string SCREEN_GAME_IPHONE_LAYOUT = "iPhoneLayout";
	public const string SCREEN_GAME_IPAD_LAYOUT = "iPadLayout";
	public const string SCREEN_GAME_SMALL = "Game_Small";
	public const string SCREEN_GAME_BIG = "Game_Big";
	/// <summary>
	/// Only the game scene differs by device: small phone screens load Game_Small and all others
	/// load Game_Big.
	/// </summary>
	public static string getGameScreen() {
		if (PlatformHelper.isSmallPhoneScreen() == true) {
			return SCREEN_GAME_SMALL;
		} else {
			return SCREEN_GAME_BIG;
		}
	}
	
	public const string SCREEN_CREDITS_IPHONE5_LAYOUT = "iPhone5Credits";
	public const string SCREEN_CREDITS_IPHONE_LAYOUT = "iPhoneCredits";
	public const string SCREEN_CREDITS_IPAD_LAYOUT = "iPadCredits";
	public const string SCREEN_CREDITS = "Credits";
	public static string getCreditsScreen() {
		return SCREEN_CREDITS;
	}
	
	public const string SCREEN_RULES_IPHONE5_LAYOUT = "iPhone5Rules";
	public const string SCREEN_RULES_IPHONE_LAYOUT = "iPhoneRules";
	public const string SCREEN_RULES_IPAD_LAYOUT = "iPadRules";
	public const string SCREEN_RULES = "Rules";
	public static string getRulesScreen() {
		return SCREEN_RULES;
	}
	
	public const string SCREEN_GAMEEND_IPHONE5_SCREEN = "iPhone5End";
	public const string SCREEN_GAMEEND_IPHONE_SCREEN = "iPhoneEnd";
	public const string SCREEN_GAMEEND_IPAD_SCREEN = "iPadEnd";
	public const string SCREEN_GAMEEND = "End";
	public static string getEndScreen() {
		return SCREEN_GAMEEND;
	}

	/// <summary>
	/// Enemy cards are highlighted only when PlatformHelper reports an iPad.
	/// </summary>
	public static bool isEnemyCardsHighlighted() {
		return PlatformHelper.isIPad() == true;
	}

	public const string URL_MORE_GAMES = "itms-apps://itunes.com/apps/garrozadigitalgmbh";
	
	public const string URL_TWITTER = "http://twitter.com/GarrozaDig";
	public const string URL_FACEBOOK = "http://www.facebook.com/GarrozaDigitalGmbH";
	public const string URL_PUERTO_RICO = "http://itunes.apple.com/app/idAPP_ID_PLACEHOLDER";
	public const string URL_ITUNES_IPHONE = "https://userpub.itunes.apple.com/WebObjects/MZUserPublishing.woa/wa/addUserReview?id=APP_ID_PLACEHOLDER&type=Purple+Software";
	public const string URL_ITUNES_IPAD = "https://userpub.itunes.apple.com/WebObjects/MZUserPublishing.woa/wa/addUserReview?id=APP_ID_PLACEHOLDER&type=Purple+Software";
	
	/// <summary>
	/// Chooses the review link by device type through PlatformHelper.isIPad.
	/// </summary>
	public static string getITunesUrl() {
		if (PlatformHelper.isIPad() == true) {
			return URL_ITUNES_IPAD;
		} else {
			return URL_ITUNES_IPHONE;
		}
	}	

	// Rate me popup.
	public const int RATE_NUMBER_OF_LAUNCHES = 2;
	public const int RATE_HOURS_BETWEEN = 2;

	// Layer definition.
	public const int LAYER_PERSPECTIVE = 8;
	/// <summary>
	/// These are Unity layer indices, which must lie between 0 and 31 and match the layers set up
	/// in the project's settings.
	/// </summary>
	public const int LAYER_RENDER_TO_TEXTURE = 9;
	public const int LAYER_TUTORIAL = 10;
	public const int LAYER_FORMATED_TEXT = 11;
	public const int LAYER_LOADING = 12;
	public const int LAYER_SYSTEM_POPUP = 13;
	public const int LAYER_2D_UI = 15;
	
	// Input depth definition.
	public const int INPUT_DEPTH_MAIN     = 0;
	public const int INPUT_DEPTH_FLOW     = 1;
	public const int INPUT_DEPTH_TUTORIAL = 2;
	public const int INPUT_DEPTH_SYSTEM_POPUP = 3;
	
	// Atm 30.12.2011: http://developer.apple.com/library/ios/#iphone_ui/Conceptual/iPhoneOSQuickRef/TouchGestures/TouchGestures.html
	//   Double tap - Double-tapping somewhere else will be ignored
	// -> TOUCH_SINGLE_TIMEOUT == TOUCH_LONG_TIMEOUT (Apple)
	public const float TOUCH_LONG_TIMEOUT = 0.5f;
	/// <summary>
	/// clickTouchMaxDistanceInPx hard-codes this distance in inches: 0.005 m is about 0.197 in.
	/// </summary>
	public const float TOUCH_MAX_DISTANCE_IN_M = 0.005f;
	public const float TOUCH_SINGLE_TIMEOUT = 0.25f;
	
	public const float ANIMATION_STANDARD_CARD_MOVEMENT_DEPTH = -200.0f;
	
	public const float MATCHMAKING_TIMEOUT = 120.0f;
	
	public const float NORMAL_TIME_FACTOR = 1.0f;
	public const float TUTORIAL_TIME_FACTOR = 1.5f;
	
	public const float OVERLAY_FADE_TIME = 0.25f;
	
	public const uint NETWORK_GROUP_2H_0A = 11;
	public const uint NETWORK_GROUP_3H_0A = 12;
	public const uint NETWORK_GROUP_4H_0A = 13;
	
	public const uint NETWORK_GROUP_2H_1A = 14;
	public const uint NETWORK_GROUP_2H_2A = 15;
	public const uint NETWORK_GROUP_3H_1A = 16;
	
	// Leaderboard identifiers.
	public const string LEADERBOARD_ID_VICTORY_POINTS = "LEADERBOARD_ID_PLACEHOLDER_1";
	public const string LEADERBOARD_ID_GAMES = "LEADERBOARD_ID_PLACEHOLDER_2";
	public const string LEADERBOARD_ID_WINS_2_PLAYER = "LEADERBOARD_ID_PLACEHOLDER_3";
	public const string LEADERBOARD_ID_WINS_3_PLAYER = "LEADERBOARD_ID_PLACEHOLDER_4";
	public const string LEADERBOARD_ID_WINS_4_PLAYER = "LEADERBOARD_ID_PLACEHOLDER_5";

	public const int NUMBER_OF_AI_IMAGES_PER_STRENGTH = 3;
	public const int PLAYER_NAME_MAX_LENGTH = 8;

	public const string STORAGE_FILENAME = "data.json";
	
	public const float NETWORK_DISCONNECT_TIMEOUT = 10.0f;	
	public const float NETWORK_RESEND_TIMEOUT = 5.0f;
	public const float NETWORK_PEER_TIMEOUT = 120.0f;
	public const float NETWORK_FRIENDLY_KICK_TIMEOUT = 60.0f;
	
	public const int NETWORK_NUMBER_OF_OUTOF_SYNC_KEEP_ALIVE_TO_RESYNC = 3;
	/// <summary>
	/// Because these network switches are const, code guarded by them is fixed at build time.
	/// </summary>
	public const bool NETWORK_TRY_TO_RESYNC = false;
	public const bool NETWORK_STORE_UNDELIVERABLE_MESSAGES_AND_SEND_LATER = false;
	public const bool NETWORK_TRY_TO_RECONNECT_PLAYERS = false;
	// use the RELIABLE layer of RFS instead of sendToPeerGroup (0,true)
	public const bool NETWORK_USE_RELIABLE_LAYER = true;
	
	public const int SPEED_BUTTON_DEFAULT_VALUE = 2; // fast
	
	#endregion
}
