/*
 * Runs the player-setup screen for either a local or a networked game. The mode comes from the
 * Registry's "isNetwork" flag. Start fills four PlayerSlotDisplay slots with mode-specific
 * defaults, then replaces them with the settings stored for that mode, or saves the defaults on
 * the first visit. OnDestroy saves the current choices again under the same prefix. The OK button
 * builds a GameStartupConfig from the slots. A local game stores it in the Registry and loads the
 * game scene, while a network game first runs matchmaking and then hosts the match with that
 * config. Update keeps the starting-player radios consistent and shows the profile avatar on slot
 * 0.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

using sanjuan;

public class MultiplayerScreen : MonoBehaviour
{
    public SimpleRadioButton radioRandomStartingPlayer;
    public List<PlayerSlotDisplay> slots;
    public GameObject invitesButton;
    private InputLayer inputLayer;

    /// <summary>
    /// Read once in Start. The OK button uses it to choose between startLocalGame and
    /// startNetworkGame.
    /// </summary>
    private bool isNetwork;

	void Start()
	{
        AvatarImageManager.instance();

        radioRandomStartingPlayer.selected = true;

        // The prefix "remote" or "local" keeps the two modes' saved slot settings under separate
        // storage keys.
        isNetwork = Registry.getInstance().getValueWithDefault<bool>("isNetwork", false);
        string type = isNetwork ? "remote" : "local";

        // These defaults are written by index 0 to 3, so the slots list must hold at least four
        // entries. In network mode slots 0 and 1 are fixed to GAMECENTER, and slots 2 and 3 start
        // empty but may become GAMECENTER, EMPTY or AI. The color and starting-player pickers are
        // hidden in this mode.
        if (isNetwork) {
            for (int i = 0; i < 4; ++i) {
                slots[i].isSelectedColorVisible = false;
                slots[i].isSelectingStartPlayerVisible = false;
            }

            NetworkManager.instance();
                        
            slots[0].type = PlayerSlotDisplay.SlotType.GAMECENTER;
            slots[0].color = sanjuan.Player.Color.Blue;
            slots[0].setPossibleTypes(new PlayerSlotDisplay.SlotType[] {PlayerSlotDisplay.SlotType.GAMECENTER});

            slots[1].type = PlayerSlotDisplay.SlotType.GAMECENTER;
            slots[1].color = sanjuan.Player.Color.Green;
            slots[1].setPossibleTypes(new PlayerSlotDisplay.SlotType[] {PlayerSlotDisplay.SlotType.GAMECENTER});

            slots[2].type = PlayerSlotDisplay.SlotType.EMPTY;
            slots[2].color = sanjuan.Player.Color.Red;
            slots[2].setPossibleTypes(new PlayerSlotDisplay.SlotType[] {PlayerSlotDisplay.SlotType.GAMECENTER, PlayerSlotDisplay.SlotType.EMPTY, PlayerSlotDisplay.SlotType.AI});

            slots[3].type = PlayerSlotDisplay.SlotType.EMPTY;
            slots[3].color = sanjuan.Player.Color.Yellow;
            slots[3].setPossibleTypes(new PlayerSlotDisplay.SlotType[] {PlayerSlotDisplay.SlotType.GAMECENTER, PlayerSlotDisplay.SlotType.EMPTY, PlayerSlotDisplay.SlotType.AI});

            invitesButton.SetActive(true);
        }
        else {
            // In local mode, slot 0 is always the local human. Slot 1 may be a local human or an
            // AI but not EMPTY, so at least two players always take part. Slots 1 and 2 start as
            // easy AIs with images 0 and 1, and slot 3 starts empty.
            slots[0].type = PlayerSlotDisplay.SlotType.LOCALHUMAN;
            slots[0].color = sanjuan.Player.Color.Blue;
            slots[0].setPossibleTypes(new PlayerSlotDisplay.SlotType[] {PlayerSlotDisplay.SlotType.LOCALHUMAN});

            slots[1].type = PlayerSlotDisplay.SlotType.AI;
            slots[1].color = sanjuan.Player.Color.Green;
            slots[1].setPossibleTypes(new PlayerSlotDisplay.SlotType[] {PlayerSlotDisplay.SlotType.LOCALHUMAN, PlayerSlotDisplay.SlotType.AI});
            slots[1].aiStrength = AIPlayerFactory.Strength.EASY;
            slots[1].aiImage = 0;

            slots[2].type = PlayerSlotDisplay.SlotType.AI;
            slots[2].color = sanjuan.Player.Color.Red;
            slots[2].setPossibleTypes(new PlayerSlotDisplay.SlotType[] {PlayerSlotDisplay.SlotType.LOCALHUMAN, PlayerSlotDisplay.SlotType.EMPTY, PlayerSlotDisplay.SlotType.AI});
            slots[2].aiStrength = AIPlayerFactory.Strength.EASY;
            slots[2].aiImage = 1;

            slots[3].type = PlayerSlotDisplay.SlotType.EMPTY;
            slots[3].color = sanjuan.Player.Color.Yellow;
            slots[3].setPossibleTypes(new PlayerSlotDisplay.SlotType[] {PlayerSlotDisplay.SlotType.LOCALHUMAN, PlayerSlotDisplay.SlotType.EMPTY, PlayerSlotDisplay.SlotType.AI});

            invitesButton.SetActive(false);
        }

        // restore last choice - works only if there's no change in defaults
        if (hasStoredSettings(type)) {
            // Loaded values overwrite the defaults above, including each slot's type.
            // setPossibleTypes is not called again, so the saved types are used exactly as stored.
            loadSettings(type);
        } else {
            // The first visit saves the defaults, which also sets the "stored" flag, so later
            // visits take the load branch.
            saveSettings(type);
        }
        
        inputLayer = gameObject.AddComponent<InputLayer>();
        inputLayer.addCamera(Camera.main, 0);

        Messenger.AddListener("uiBackButtonClick", delegate
        {
            Loading.showLoadingAndJumpToLevel(ApplicationDefines.getMainMenuScreen());
            });
        
        // Plays the start sound, then dispatches on the mode captured in Start.
        Messenger.AddListener("uiOkButtonClick", delegate
        {
            Messenger.Broadcast("sfxStartGame");
            if (isNetwork)
                startNetworkGame();
            else
                startLocalGame();
            });

        Messenger.AddListener("uiShowInvites", delegate
        {
            GSP.MultiplayerRT.ShowInvitations();
            });
        
        Loading.hideLoading();
	}
    
    /// <summary>
    /// Builds the config for a game on this device only. The Registry hands it to the game scene.
    /// </summary>
    void startLocalGame()
    {
        GameStartupConfig conf = new GameStartupConfig();

        // The random pick only considers non-empty slots. For example, with types LOCALHUMAN, AI,
        // AI and EMPTY, the pick list is {0, 1, 2}.
        if (radioRandomStartingPlayer.selected) {
            List<int> pickList = new List<int>();
            for (int i = 0; i < slots.Count; ++i) {
                if (slots[i].type != PlayerSlotDisplay.SlotType.EMPTY) {
                    pickList.Add(i);
                }
            }

            conf.startingPlayer = RandomHelper.pickRandom<int>(pickList);
        }

        // A slot whose own starting radio is selected overrides the random pick. If several are
        // selected, the highest index wins. EMPTY slots get no playerTypes entry from this loop,
        // but their name, AI and color values are still copied.
        for (int i = 0; i < 4; ++i)
        {
            PlayerSlotDisplay slot = slots[i];
            if (slot.radioStartingPlayer.selected)
                conf.startingPlayer = i;
            
            if (slot.type == PlayerSlotDisplay.SlotType.GAMECENTER) {
                conf.playerTypes[i] = ApplicationDefines.PlayerType.HUMAN_LOCAL;
                conf.gamecenterPlayerIds[i] = GSP.MultiplayerRT.OwnParticipantId;
            } else if (slot.type == PlayerSlotDisplay.SlotType.LOCALHUMAN) {
                conf.playerTypes[i] = ApplicationDefines.PlayerType.HUMAN_LOCAL;
            } else if (slot.type == PlayerSlotDisplay.SlotType.AI) {
                conf.playerTypes[i] = ApplicationDefines.PlayerType.CPU_LOCAL;
            }
            conf.playerNames[i] = slot.playerName;
            conf.aiStrengths[i] = slot.aiStrength;
            conf.aiImages[i] = slot.aiImage;
            conf.playerColors[i] = slot.color;
        }
        
        Log.instance().write("MENUSCR", "start");
        
        Registry.getInstance().setValue("gameStartupConfig", conf);
        Loading.showLoadingAndJumpToLevel(ApplicationDefines.getGameScreen());
    }
    
    void startNetworkGame()
    {
        // For example, with slots GAMECENTER, GAMECENTER, AI and EMPTY, amountPlaying is 3 and
        // amountGamecenter is 2. The group is then derived from (2, 1), meaning two network humans
        // and one other player.
        int amountPlaying = slots.Where(slot => slot.type != PlayerSlotDisplay.SlotType.EMPTY).Count<PlayerSlotDisplay>();
        int amountGamecenter = slots.Where(slot => slot.type == PlayerSlotDisplay.SlotType.GAMECENTER).Count<PlayerSlotDisplay>();
        uint group = MatchMatching.getPlayerGroup(amountGamecenter, amountPlaying - amountGamecenter);

        // Matchmaking is requested for the number of GAMECENTER slots. The success delegate builds
        // and hosts the match, and the failure delegate undoes the loading state and the match
        // connection.
        NetworkManager.instance().startMatchmaking(amountGamecenter, 0, group, delegate() {
            Loading.showLoadingAndWait();

            // Player data for all other participants is requested with a callback that does
            // nothing. The config below is built without waiting for that request.
            NetworkManager.instance().tryToLoadPlayerData(GSP.MultiplayerRT.AllParticipantIds(false).ToArray<string>(), delegate(bool error) {
            });

            GameStartupConfig conf = new GameStartupConfig();
            conf.network = true;
            conf.hosting = true;

            // Same random starting-player pick over non-empty slots as in startLocalGame.
            if (radioRandomStartingPlayer.selected) {
                List<int> pickList = new List<int>();
                for (int i = 0; i < slots.Count; ++i) {
                    if (slots[i].type != PlayerSlotDisplay.SlotType.EMPTY) {
                        pickList.Add(i);
                    }
                }

                conf.startingPlayer = RandomHelper.pickRandom<int>(pickList);
            }

            // A working copy of the other participants' ids. The loop below takes them from the
            // front, one per remote GAMECENTER slot.
            List<string> gamecenterPlayingIds = GSP.MultiplayerRT.AllParticipantIds(false).ToList();

            Log.instance().write("MULTIPLAYER_SCREEN GC IDS", gamecenterPlayingIds.ToArray());

            for (int i = 0; i < 4; ++i) {
                PlayerSlotDisplay slot = slots[i];
                if (slot.radioStartingPlayer.selected)
                    conf.startingPlayer = i;

                // Slot 0 is always this device's player with its own participant id, whatever type
                // the slot shows. Each later GAMECENTER slot becomes a remote human and takes the
                // next id in list order. The list must therefore hold at least one id per remote
                // GAMECENTER slot.
                if (i == 0) {
                    conf.playerTypes[i] = ApplicationDefines.PlayerType.HUMAN_LOCAL;
                    conf.gamecenterPlayerIds[i] = GSP.MultiplayerRT.OwnParticipantId;
                } else if (slot.type == PlayerSlotDisplay.SlotType.GAMECENTER) {
                    conf.playerTypes[i] = ApplicationDefines.PlayerType.HUMAN_REMOTE;
                    conf.gamecenterPlayerIds[i] = gamecenterPlayingIds.ElementAt(0);
                    gamecenterPlayingIds.RemoveAt(0);
                } else if (slot.type == PlayerSlotDisplay.SlotType.LOCALHUMAN) {
                    conf.playerTypes[i] = ApplicationDefines.PlayerType.HUMAN_LOCAL;
                } else if (slot.type == PlayerSlotDisplay.SlotType.AI) {
                    conf.playerTypes[i] = ApplicationDefines.PlayerType.CPU_LOCAL;
                }
                conf.playerNames[i] = slot.playerName;
                conf.aiImages[i] = slot.aiImage;
                conf.aiStrengths[i] = slot.aiStrength;
                conf.playerColors[i] = slot.color;

                Log.instance().write("MENUSCR", string.Format("player startup config i={0} name={1} img={2} str={3} col={4}", i, slot.playerName, slot.aiImage, slot.aiStrength, slot.color));
            }

            foreach (var id in conf.gamecenterPlayerIds)
                Log.instance().write("MENUSCR", "GCID " + id);

            // The connected player list is stored before host is given the finished config.
            NetworkManager.instance().storeConnectedPlayerList();
            MultiplayerGameRouter.instance().host(conf);

        }, delegate() {            
            Log.instance().write("MENUSCR", "error");
            Loading.hideLoading();
            NetworkManager.instance().disconnectFromMatch();
            
            PopupManager.showError("popup_matchmaking_error_text");
        });
    }
    
    /// <summary>
    /// Runs every frame. If the selected starting-player radio belongs to a slot that has become
    /// EMPTY, the choice falls back to random.
    /// </summary>
    void Update()
    {
        foreach (PlayerSlotDisplay slot in slots) {
            if (slot.type == PlayerSlotDisplay.SlotType.EMPTY
                && slot.radioStartingPlayer.selected) {
                
                radioRandomStartingPlayer.selected = true;
            }
        }

        // Slot 0 shows the profile avatar texture when it is a local or GAMECENTER human. Any
        // other type clears the texture.
        bool local = (slots[0].type == PlayerSlotDisplay.SlotType.LOCALHUMAN);
        bool gamecenter = (slots[0].type == PlayerSlotDisplay.SlotType.GAMECENTER);

        if (local || gamecenter) {
            slots[0].currentAvatarTexture = AvatarImageManager.instance().gcProfileImageTexture;
        }
        else {
            slots[0].currentAvatarTexture = null;
        }
    }

    /// <summary>
    /// Builds a storage key per mode and field. For example, prefix "local" with name "type_2"
    /// gives "multiplayerscreen_settings_local_type_2".
    /// </summary>
    private string getSettingsKey(string prefix, string name) {
        return string.Format("multiplayerscreen_settings_{0}_{1}", prefix, name);
    }

    /// <summary>
    /// The "stored" flag defaults to false, so a mode that has never been saved reports no
    /// settings.
    /// </summary>
    private bool hasStoredSettings(string prefix) {
        return StorageManager.getInstance().getBoolValueWithDefault(getSettingsKey(prefix, "stored"), false);
    }

    /// <summary>
    /// Restores each slot from storage. Any key that is missing falls back to: type EMPTY, color
    /// equal to the slot index cast to Player.Color, MEDIUM strength, image 0, and the name "player
    /// i". A starting player of -1, which is also the default, selects the random radio. Radios are
    /// only ever set to selected here, never cleared.
    /// </summary>
    private void loadSettings(string prefix) {
        StorageManager sm = StorageManager.getInstance();

        int startingPlayer = sm.getIntValueWithDefault(getSettingsKey(prefix, "startingplayer"), -1);

        for (int i = 0; i < slots.Count; ++i) {
            slots[i].type = (PlayerSlotDisplay.SlotType)sm.getIntValueWithDefault(getSettingsKey(prefix, string.Format("type_{0}", i)), (int)PlayerSlotDisplay.SlotType.EMPTY);
            slots[i].color = (Player.Color)sm.getIntValueWithDefault(getSettingsKey(prefix, string.Format("color_{0}", i)), i);
            slots[i].aiStrength = (AIPlayerFactory.Strength)sm.getIntValueWithDefault(getSettingsKey(prefix, string.Format("ai_{0}", i)), (int)AIPlayerFactory.Strength.MEDIUM);
            slots[i].aiImage = sm.getIntValueWithDefault(getSettingsKey(prefix, string.Format("ai_im_{0}", i)), 0);
            slots[i].playerName = sm.getStringValueWithDefault(getSettingsKey(prefix, string.Format("name_{0}", i)), "player "+i);
            if (startingPlayer == i)
                slots[i].radioStartingPlayer.selected = true;
        }
        
        if (startingPlayer == -1)
            radioRandomStartingPlayer.selected = true;
    }

    /// <summary>
    /// Writes the "stored" flag and every slot's type, color, AI strength, AI image and name. If
    /// several slot radios are selected, the last one in index order is saved as the starting
    /// player. If none is selected, -1 is saved, which loadSettings treats as random.
    /// </summary>
    private void saveSettings(string prefix) {
        StorageManager sm = StorageManager.getInstance();

        sm.setBoolValue(getSettingsKey(prefix, "stored"), true);

        int startingPlayer = -1;
        for (int i = 0; i < slots.Count; ++i) {
            if (slots[i].radioStartingPlayer.selected)
                startingPlayer = i;
            sm.setIntValue(getSettingsKey(prefix, string.Format("type_{0}", i)), (int)slots[i].type);
            sm.setIntValue(getSettingsKey(prefix, string.Format("color_{0}", i)), (int)slots[i].color);
            sm.setIntValue(getSettingsKey(prefix, string.Format("ai_{0}", i)), (int)slots[i].aiStrength);
            sm.setIntValue(getSettingsKey(prefix, string.Format("ai_im_{0}", i)), slots[i].aiImage);
            sm.setStringValue(getSettingsKey(prefix, string.Format("name_{0}", i)), slots[i].playerName);
        }
        
        sm.setIntValue(getSettingsKey(prefix, "startingplayer"), startingPlayer);
    }

    /// <summary>
    /// The mode is read from the Registry again, not from the field, and the current slot choices
    /// are saved under that prefix. This runs whenever the scene is left, whether through the back
    /// button or a game start, so the choices are restored on the next visit.
    /// </summary>
    private void OnDestroy() {
        isNetwork = Registry.getInstance().getValueWithDefault<bool>("isNetwork", false);
        string type = isNetwork ? "remote" : "local";

        saveSettings(type);
    }
}
