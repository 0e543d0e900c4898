/*
 * Runs the main menu scene. A popup can be queued with the static showPopoupInMainMenu before the
 * scene loads, and Start shows it shortly after the scene appears. Start then resets the network,
 * router, registry and achievement singletons and creates fresh instances. It counts launches in
 * storage and registers Messenger listeners that route each menu button to a game mode, a web page
 * or another scene. New local games and tutorials go through startGame, which writes a default
 * GameStartupConfig into the Registry before the level jump.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using sanjuan;

public class MainMenuScreen : MonoBehaviour
{
    private InputLayer inputLayer;
    
	/// <summary>
	/// Waits 0.2 seconds before opening the alert, so it opens after Start has run and the scene is
	/// up; the last argument passed is null.
	/// </summary>
	IEnumerator showPopup(string title, string text, string button)
	{
        yield return new WaitForSeconds(0.2f);
        PopupManager.showAlertWithTitleMessageAndButton(title, text, button, null);
	}
	
    /// <summary>
    /// Queues one popup for the next main menu Start by storing its three strings in the Registry.
    /// Only the first call takes effect: later calls return early while the title key exists. Start
    /// removes that key once the popup is shown.
    /// </summary>
    public static void showPopoupInMainMenu(string title, string text, string button)
	{
        // The title key serves as the "popup pending" flag, so a second popup is dropped rather
        // than replacing the first.
        if (Registry.getInstance().hasValue("mainMenuPopupTitle"))
        {
            return;
        }
        Registry.getInstance().setValue("mainMenuPopupTitle", title);
        Registry.getInstance().setValue("mainMenuPopupText", text);
        Registry.getInstance().setValue("mainMenuPopupButton", button);
	}

    void Start () 
    {
        Log.instance().write("MAIN MENU SCREEN START");
        inputLayer = gameObject.AddComponent<InputLayer>();
        inputLayer.addCamera(Camera.main, 0);

        if (Registry.getInstance().hasValue("mainMenuPopupTitle"))
        {
            // The three values are read and passed as arguments here, before Registry.clear()
            // below runs. The delayed coroutine therefore still has them after the Registry is
            // wiped. The fallback strings are used only if the text or button key is absent.
            StartCoroutine(showPopup(
                    Registry.getInstance().getValueWithDefault<string>("mainMenuPopupTitle", "title"),
                    Registry.getInstance().getValueWithDefault<string>("mainMenuPopupText", "text"),
                    Registry.getInstance().getValueWithDefault<string>("mainMenuPopupButton", "button")));
                        
            Registry.getInstance().removeValue("mainMenuPopupTitle");
        }

        // The singletons are reset in one try block, so an exception from an earlier reset skips
        // the later ones, including Registry.clear(). The init block below still runs either way,
        // because each block catches and logs on its own.
        try
        {
            NetworkManager.reset();
            MultiplayerGameRouter.reset();
            Registry.getInstance().clear();
            AchievementManager.reset();
            GC.Collect();
        }
        catch (Exception e)
        {
            Log.instance().writeError("MAINMENU", "Network reset problem: " + e.Message);
        }

        // Calling instance() right after the resets builds fresh singletons, so nothing from a
        // previous match carries into this menu visit.
        try
        {
            NetworkManager.instance();
            MultiplayerGameRouter.instance();
            AchievementManager.instance();
        }
        catch (Exception e)
        {
            Log.instance().writeError("MAINMENU", "Network init problem: " + e.Message);
            Log.instance().writeError("MAINMENU", "Network init Exception stack trace: " + e.StackTrace);
        }
        

        Messenger.Broadcast("musicMainMenu");
        
        // Launch counter in persistent storage: the first visit reads the default 0 and stores 1,
        // the next stores 2, and so on.
        int started = StorageManager.getInstance().getIntValueWithDefault("started", 0);
        StorageManager.getInstance().setIntValue("started", started+1);

        
        Messenger.AddListener("uiStartAchievements", delegate
        {
            AchievementManager.instance().showAchievements();
        });

        Messenger.AddListener("uiStartLeaderboards", delegate
        {
            LeaderboardManager.instance().showLeaderboards();
            });

        Messenger.AddListener("uiStartLocalGame", delegate
        {
            Debug.Log("Start Local Game");
            // A saved game is offered only when both the game key and the input key exist. If
            // either is missing, a new game starts.
            if (StorageManager.getInstance().hasValue("restoreGame_game") && StorageManager.getInstance().hasValue("restoreGame_input"))
            {
                Debug.Log("Start Local Game - resume question");

                PopupManager.showWithYesNoButtons(Tr._("resume_popup_title"), Tr._("resume_popup_text"), Tr._("yes"), Tr._("no"), delegate(bool yesClicked)
                {
                    if (yesClicked)
                    {
                        GameSerialization.loadLastState("restoreGame");
                    }
                    else
                    {
                        // Declining the resume follows the same path as a fresh game: mark the
                        // session as not networked, then open the player-setup screen.
                        Registry.getInstance().setValue("isNetwork", false);
                        startGame(ApplicationDefines.getMultiplayerScreen());
                    }
                });                
            }
            else
            {
                Debug.Log("Start Local Game - new game");
                Registry.getInstance().setValue("isNetwork", false);
                startGame(ApplicationDefines.getMultiplayerScreen());
            }
        });

        Messenger.AddListener("uiStartFacebook", delegate
        {
            PopupManager.showWebPage("http://www.facebook.com/ExamplePublisher");
            });

        Messenger.AddListener("uiNews", delegate
        {
            Application.OpenURL("http://www.publisher-games.example");
            });
        
        Messenger.AddListener("uiPuertoRico", delegate
        {
            PopupManager.showWebPage("http://itunes.apple.com/app/id000000000");
            });
        
        Messenger.AddListener("uiStartTwitter", delegate
        {
            PopupManager.showWebPage("http://twitter.com/ExamplePublisher");
            });

        Messenger.AddListener("uiStartMoreGames", delegate
        {
            Application.OpenURL("https://play.google.com/store/apps/developer?id=Example+Publisher");
            });

        Messenger.AddListener("uiStartOnlineGame", delegate
        {
            // An online game needs a usable NetworkManager. If it is not usable, a reconnect is
            // requested and an information popup is shown instead of changing scene.
            if (NetworkManager.instance().isPossibleToUse()) {
                Registry.getInstance().setValue("isNetwork", true);
                Loading.showLoadingAndJumpToLevel(ApplicationDefines.getMultiplayerScreen());
            }
            else {
                GSP.Status.Reconnect();
                PopupManager.showInformation("popup_only_possible_with_gamecenter");
            }
            });

        Messenger.AddListener("uiStartQuickNetwork", delegate
        {
            if (NetworkManager.instance().isPossibleToUse()) {
                // Quick match asks for a two-player match, using the group that MatchMatching
                // derives for 2 and 0. The first delegate runs on success and the second on
                // failure.
                NetworkManager.instance().startMatchmaking(2, 0, MatchMatching.getPlayerGroup(2, 0), delegate() {
                    Loading.showLoadingAndWait();
                    Registry.getInstance().setValue("isNetwork", true);

                    // On a successful match the menu joins rather than hosts. The connected player
                    // list is stored only after the join callback fires.
                    MultiplayerGameRouter.instance().join(delegate() {
                        NetworkManager.instance().storeConnectedPlayerList();
                    });
                }, delegate() {
                    NetworkManager.instance().disconnectFromMatch();
                    Log.instance().writeWarning("MENUSCR", "join failed");

                    Loading.hideLoading();
                    PopupManager.showError("popup_matchmaking_error_text");
                });
            }
            else {
                GSP.Status.Reconnect();
                PopupManager.showInformation("popup_only_possible_with_gamecenter");
            }
            });
        
        Messenger.AddListener("uiStartRate", delegate
        {
            PopupManager.askForReview(Tr._("rate_title"), Tr._("rate_text"), ApplicationDefines.getITunesUrl());
            });
        
        Messenger.AddListener("uiStartTutorial", delegate
        {
            Registry.getInstance().setValue("isNetwork", false);
            // Both flags are set before the resume question, so the choice made in the popup does
            // not affect them.
            Registry.getInstance().setValue("isTutorial", true);
            if (StorageManager.getInstance().hasValue("restoreTutorial_game") && StorageManager.getInstance().hasValue("restoreTutorial_input"))
            {
                PopupManager.showWithYesNoButtons(Tr._("resume_popup_title"), Tr._("resume_popup_text"), Tr._("yes"), Tr._("no"), delegate(bool yesClicked)
                {
                    if (yesClicked)
                    {
                        GameSerialization.loadLastState("restoreTutorial");
                    }
                    else
                    {
                        startGame(ApplicationDefines.getGameScreen());
                    }
                });
            }
            else
            {
                startGame(ApplicationDefines.getGameScreen());
            }
        });
        
        Messenger.AddListener("uiStartRules", delegate {
            Resources.UnloadUnusedAssets();
            GC.Collect();        
            
            // The rules scene is loaded additively on top of the menu, which stays loaded. Unused
            // assets are unloaded and a collection is forced first.
            Application.LoadLevelAdditive(ApplicationDefines.getRulesScreen());
            });
        
        Messenger.AddListener("uiStartGarroza", delegate {
            Loading.showLoadingAndJumpToLevel(ApplicationDefines.getCreditsScreen());
            });

        Loading.hideLoading();
        
        // This overload passes the launch-count and hours thresholds from ApplicationDefines,
        // unlike the direct request made by the "uiStartRate" button.
        PopupManager.askForReview(ApplicationDefines.RATE_NUMBER_OF_LAUNCHES, ApplicationDefines.RATE_HOURS_BETWEEN, Tr._("rate_title"), Tr._("rate_text"), ApplicationDefines.getITunesUrl());
    }
    
    /// <summary>
    /// Shared by the new local game and the tutorial paths. It turns off the timer, stores a fresh
    /// GameStartupConfig under "gameStartupConfig" with startingPlayer set to -1 instead of a slot
    /// index, and then jumps to the given level.
    /// </summary>
    private void startGame(string level)
    {
        Log.instance().write("MENUSCR", "start");
        Registry.getInstance().setValue("useTimer", false);
        GameStartupConfig gameStartupConfig = new GameStartupConfig();
        gameStartupConfig.startingPlayer = -1;
        Registry.getInstance().setValue("gameStartupConfig", gameStartupConfig);
        Loading.showLoadingAndJumpToLevel(level);
    }
    
    void Update()
    {
        // The Escape key (the back button on Android) quits the application from the main menu.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            Application.Quit();
        }
    }    
}
