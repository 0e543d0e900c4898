/*
 * Drives one player slot on a selection screen: its type (GAMECENTER, LOCALHUMAN, AI or EMPTY),
 * colour, AI strength and portrait, and shown name. Start wires the colour and tab buttons. Update
 * calls refresh every frame, so refresh rebuilds all visible state from the fields.
 * setPossibleTypes decides which type tabs exist and lays them out, and rollType cycles through
 * them. The color setter keeps colours distinct by swapping with any other slot that holds the
 * chosen colour. Local human names are saved through StorageManager under a key per slot.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using sanjuan;

public class PlayerSlotDisplay : MonoBehaviour {
	public enum SlotType {
		GAMECENTER,
		LOCALHUMAN,
		AI,
		EMPTY
	}
	/// <summary>
	/// This is the zero-based slot position. It gives the default name ("player 1" for slot 0) and
	/// the storage key suffix. Slot 0 also takes the GSP player name.
	/// </summary>
	public int slotNr;
	
	/// <summary>
	/// This prefix is used in refresh to build the flag sprite paths.
	/// </summary>
	public string device = "ipad";
	public SlotType type;
	/// <summary>
	/// When false, refresh shows the closed flag whatever the type.
	/// </summary>
	public bool isSelectedColorVisible = true;
	public bool isSelectingStartPlayerVisible = true;
	
	public GameObject areaAi;
	public GameObject areaColor;
	
	public BatchedSprite avatar;
	public GameObject avatarTexture;
	public BatchedSprite nameEditIcon;
	public BatchedSprite colorBackground;
	public TextMesh nameMesh;
	public GameObject arrowTop, arrowBottom, typeTabCenter;
	public SimpleRadioButton radioStartingPlayer;
	public SimpleButton buttonSlotSwitch;
	public SimpleButton buttonColorRed, buttonColorGreen, buttonColorBlue, buttonColorYellow;
	public SimpleButton buttonAiEasy;
	public SimpleButton buttonAiMedium;
	public SimpleButton buttonAiHard;
	
	Dictionary<SlotType, SimpleButton> typeTabMap;
	public SimpleButton tabGameCenter, tabLocalHuman, tabAi, tabEmpty;

    /// <summary>
    /// These flags are set by setPossibleTypes. They decide which tabs are shown and which types
    /// rollType can move to.
    /// </summary>
    public bool availableSlotTypeGameCenter = false;
    public bool availableSlotTypeLocalHuman = false;
    public bool availableSlotTypeAi = false;
    public bool availableSlotTypeEmpty = false;
    
    // This is only valid for LOCALHUMANs. If the player
    // did not provide an avatar, this is null.
    public Texture currentAvatarTexture = null;
    
    /// <summary>
    /// This is the localised default name. refresh compares against it to detect that no name has
    /// been chosen yet.
    /// </summary>
    string defaultEnteredName;
    public string playerName = "?";

#region AI handling

    /// AI strength of this slot. Note: This is only valid for AI!
	public AIPlayerFactory.Strength aiStrength = AIPlayerFactory.Strength.MEDIUM;
	/// <summary>
	/// This is the portrait index within the current strength. rollAiImage keeps it below
	/// NUMBER_OF_AI_IMAGES_PER_STRENGTH, and getAiName uses it to pick the AI name.
	/// </summary>
	public int aiImage = 0;
	
    // This string hold the entered string for human players.
    string enteredName="";
    
    public bool nameIsEditable = false;
    /// <summary>
    /// This is the backing field for color. Other slots' color setters write it directly, so a swap
    /// does not trigger another round of swapping.
    /// </summary>
    Player.Color _color;
	void Start() {
        typeTabMap = new Dictionary<SlotType, SimpleButton>();
        typeTabMap[SlotType.AI] = tabAi;
        typeTabMap[SlotType.EMPTY] = tabEmpty;
        typeTabMap[SlotType.GAMECENTER] = tabGameCenter;
        typeTabMap[SlotType.LOCALHUMAN] = tabLocalHuman;
        
        // The colour buttons go through the color property, so picking a colour held by another
        // slot swaps the two slots.
        buttonColorBlue.evClick += delegate{ color = Player.Color.Blue; };
        buttonColorGreen.evClick += delegate{ color = Player.Color.Green; };
        buttonColorRed.evClick += delegate{ color = Player.Color.Red; };
        buttonColorYellow.evClick += delegate{ color = Player.Color.Yellow; };
        
        // Tab clicks set the type directly and refresh. Unlike rollType, they do not reroll the AI
        // portrait.
        tabGameCenter.evClick += delegate { type=SlotType.GAMECENTER; refresh(); };
        tabLocalHuman.evClick += delegate { type=SlotType.LOCALHUMAN; refresh(); };
        tabAi.evClick += delegate { type=SlotType.AI; refresh(); };
        tabEmpty.evClick += delegate { type=SlotType.EMPTY; refresh(); };

        defaultEnteredName = Tr._("player {0}", slotNr+1);
        // Loads the name saved under "enteredName" plus the slot number, such as "enteredName0",
        // or falls back to the default.
        enteredName = StorageManager.getInstance().getStringValueWithDefault("enteredName"+slotNr,defaultEnteredName);
    }
    /// <summary>
    /// Advances the portrait and wraps around, so with 3 images per strength, 2 becomes 0. It then
    /// counts AI slots, including this one, that share this strength and portrait. It calls itself
    /// again while more than one slot has that pair. When exactly four slots are AI, it stops after
    /// a single step without checking.
    /// </summary>
    protected void rollAiImage()
    {
        aiImage = (aiImage + 1)%ApplicationDefines.NUMBER_OF_AI_IMAGES_PER_STRENGTH;
        int numberOfAiPlayers = GameObjectExtensions.enumObjectsOfType<PlayerSlotDisplay>().Where(x=>x.type==SlotType.AI).Count();
        int numberOfAiPlayersWithAIAndStrength = GameObjectExtensions.enumObjectsOfType<PlayerSlotDisplay>().Where(x=>x.type==SlotType.AI && x.aiImage==aiImage && x.aiStrength==aiStrength).Count();
    
        if (numberOfAiPlayers == 4)
            return;
        if (numberOfAiPlayersWithAIAndStrength >1)
            rollAiImage();
    }    
    /// <summary>
    /// Builds a translation key from strength and index, so MEDIUM with 2 gives "ai_name_medium_2".
    /// TUTORIAL uses the easy names. An index out of range, or any other strength, yields "?".
    /// </summary>
    public static string getAiName(AIPlayerFactory.Strength strength, int aiImage)
    {
        if (aiImage >=ApplicationDefines.NUMBER_OF_AI_IMAGES_PER_STRENGTH)
            return "?";
            
        if (strength == AIPlayerFactory.Strength.EASY || strength == AIPlayerFactory.Strength.TUTORIAL)
            return Tr._("ai_name_easy_"+aiImage);
        else if (strength == AIPlayerFactory.Strength.MEDIUM)
            return Tr._("ai_name_medium_"+aiImage);
        else if (strength == AIPlayerFactory.Strength.HARD)
            return Tr._("ai_name_hard_"+aiImage);
        
        return "?";
    }

#endregion

#region UI Refreshing
    /// Enables/disables the game objects that represent children of this slot depending on the settings.
    protected void refresh() {
        // The starting-player radio is shown or hidden as one subtree by the
        // isSelectingStartPlayerVisible flag.
        radioStartingPlayer.gameObject.SetActiveRecursively(isSelectingStartPlayerVisible);
        
        switch (type) {
            case SlotType.EMPTY:
                avatar.setVisible (false);
                break;
            
            case SlotType.GAMECENTER:
            case SlotType.LOCALHUMAN:
                // Humans get the generic human sprite. It is hidden when a custom avatar texture
                // exists, and the texture's renderer is shown instead.
                avatar.setSpriteAndKeepSize("common_assets/avatars/human");
                avatar.setVisible(currentAvatarTexture==null);
                avatarTexture.renderer.enabled = currentAvatarTexture!=null;
                // The texture is assigned only when it differs, because refresh runs every frame.
                if (currentAvatarTexture!=null && avatarTexture.renderer.material.mainTexture != currentAvatarTexture)
                    avatarTexture.renderer.material.mainTexture = currentAvatarTexture;
                break;
            
            case SlotType.AI:
                avatar.setVisible(true);
                avatar.setSpriteAndKeepSize(CommonPlayerDisplay.getAiAvatarSpriteName(aiStrength, aiImage));
                break;
        };
        
        // activate possible tabs
        tabGameCenter.gameObject.SetActiveRecursively(availableSlotTypeGameCenter);
        tabLocalHuman.gameObject.SetActiveRecursively(availableSlotTypeLocalHuman);
        tabAi.gameObject.SetActiveRecursively(availableSlotTypeAi);
        tabEmpty.gameObject.SetActiveRecursively(availableSlotTypeEmpty);

        // re-adjust all tab states
        tabGameCenter.replaceStringInAllSpriteNames("_active", "_inactive");
        tabLocalHuman.replaceStringInAllSpriteNames("_active", "_inactive");
        tabAi.replaceStringInAllSpriteNames("_active", "_inactive");
        tabEmpty.replaceStringInAllSpriteNames("_active", "_inactive");
        
        // and select the current tab
        switch (type) {
        case SlotType.AI: tabAi.replaceStringInAllSpriteNames("_inactive", "_active"); break;
        case SlotType.LOCALHUMAN: tabLocalHuman.replaceStringInAllSpriteNames("_inactive", "_active"); break;
        case SlotType.GAMECENTER: tabGameCenter.replaceStringInAllSpriteNames("_inactive", "_active"); break;
        case SlotType.EMPTY: tabEmpty.replaceStringInAllSpriteNames("_inactive", "_active"); break;
        }
        
        nameEditIcon.setVisible(nameIsEditable);

		#region =================== DISABLE LISTS THAT ARE NOT RELEVANT ===================
		// AI properties are only visible for ai's
		areaAi.SetActiveRecursively(type==SlotType.AI);
		
		// color is only visible for local humans
		areaColor.SetActiveRecursively(type==SlotType.LOCALHUMAN);
		#endregion
	
		#region =================== SET FALLBACK PLAYER NAMES ===================
		// if player is in SlotType.GAMECENTER show their name from GC
		if (type ==SlotType.GAMECENTER) {
			// if the current player is the local one and in GameCenter mode, show his name
			if(slotNr==0) {
				// In GAMECENTER mode, slot 0 shows the GSP player name when GSP status is
				// available. Other slots get a translated placeholder keyed by slot number.
				if (GSP.IsStatusAvailable)
					setName(GSP.Status.PlayerName, false);
				else
					this.LogError("GSP Status is not available! cannot set player name.");
			} else setName(Tr._("gamecenter_dummy_name_"+slotNr), false);
		}
		
		#endregion
		#region =================== PROPERTIES BLOCK - COLOR AND COLOR BUTTONS ===================
		// The colour buttons are highlighted the same way as the tabs, with all set inactive and
		// then the current colour set active.
		if (type == SlotType.LOCALHUMAN || type == SlotType.GAMECENTER) {
			buttonColorBlue.replaceStringInAllSpriteNames("_active", "_inactive");
			buttonColorGreen.replaceStringInAllSpriteNames("_active", "_inactive");
			buttonColorRed.replaceStringInAllSpriteNames("_active", "_inactive");
			buttonColorYellow.replaceStringInAllSpriteNames("_active", "_inactive");
			
			switch (color) {
			case Player.Color.Blue: buttonColorBlue.replaceStringInAllSpriteNames("_inactive", "_active"); break;
			case Player.Color.Green: buttonColorGreen.replaceStringInAllSpriteNames("_inactive", "_active"); break;
			case Player.Color.Red: buttonColorRed.replaceStringInAllSpriteNames("_inactive", "_active"); break;
			case Player.Color.Yellow: buttonColorYellow.replaceStringInAllSpriteNames("_inactive", "_active"); break;
			}
		}
		#endregion
		
		#region =================== PROPERTIES BLOCK - NAME ===================
         // Replaces the default name with the GSP name only while the default is still in place,
         // so this happens once. The change is not written to storage here.
         if (type == SlotType.LOCALHUMAN && slotNr == 0 && enteredName==defaultEnteredName && GSP.IsStatusAvailable) {
             // If this is a human player in slot 0 and the player did not
             // pick any name set the name to GSP name, because this is likely
             // the case if game starts for the first time.
             enteredName = GSP.Status.PlayerName;
         }
		
		// if this is an AI player, show an AI name instead of a human name
		if (type == SlotType.AI) {
			// AI slots show the name for their strength and portrait, and the strength buttons
			// highlight the current strength.
			setName(getAiName(aiStrength, aiImage), false);
			buttonAiEasy.replaceStringInAllSpriteNames("_active", "_inactive");
			buttonAiMedium.replaceStringInAllSpriteNames("_active", "_inactive");
			buttonAiHard.replaceStringInAllSpriteNames("_active", "_inactive");
			
			switch (aiStrength) {
			case AIPlayerFactory.Strength.EASY: buttonAiEasy.replaceStringInAllSpriteNames("_inactive", "_active"); break;
			case AIPlayerFactory.Strength.MEDIUM: buttonAiMedium.replaceStringInAllSpriteNames("_inactive", "_active"); break;
			case AIPlayerFactory.Strength.HARD: buttonAiHard.replaceStringInAllSpriteNames("_inactive", "_active"); break;
			}
		}
		
		// if this is a local human player ... show one of our stored player names instead
		if (type == SlotType.LOCALHUMAN) {
			// Local humans show the entered name, either the saved one or the one set above.
			setName(enteredName, false);
		}
		
		// if this is an empty, set the empty name
		else if (type == SlotType.EMPTY) {
			// Empty slots show the translated "empty" label.
			setName(Tr._("empty"), false);
		}
		#endregion
		
		
		// if TYPE_EMPTY or TYPE_GAMECENTER, set background sprite to closed
		if((type == SlotType.EMPTY) || (type == SlotType.GAMECENTER) || isSelectedColorVisible==false) {
			// Builds the closed flag path from the device prefix, for example
			// "ipad/player_selection/gfe_sj_ipad_player_selection_fahne_closed".
			colorBackground.setSpriteAndKeepScaling(device + "/player_selection/gfe_sj_" + device + "_player_selection_fahne_closed");
		}else {
			// The open flag's suffix comes from the slot colour through CommonPlayerDisplay.
			colorBackground.setSpriteAndKeepScaling(device + "/player_selection/gfe_sj_" + device + "_player_selection_fahne_" + CommonPlayerDisplay.getColorForSpriteName(_color));
		}
		
		// playerName, set by setName above, is what finally reaches the text mesh.
		nameMesh.text = playerName;
		nameMesh.shrinkToFit(160);
		
	}
    /// <summary>
    /// Shows only the given types' tabs, spaced one tab height apart and centred on typeTabCenter.
    /// For example, 3 types with tabHeight 40 give sumOfHeights 80. The tabs then sit at +40, 0 and
    /// -40 from the centre, in the order GAMECENTER, LOCALHUMAN, AI, EMPTY.
    /// </summary>
    public void setPossibleTypes(params SlotType[] possibleTypes)
    {
        List<SlotType> pt = possibleTypes.ToList();
        availableSlotTypeGameCenter = pt.Contains(SlotType.GAMECENTER);
        availableSlotTypeLocalHuman = pt.Contains(SlotType.LOCALHUMAN);
        availableSlotTypeAi         = pt.Contains(SlotType.AI);
        availableSlotTypeEmpty      = pt.Contains(SlotType.EMPTY);
        // positions... the arrows and tabs depend on how many tabs we have.
        int count = possibleTypes.Count();
        float tabHeight = tabAi.GetComponent<BatchedSprite>().getSize().y;
        float sumOfHeights = tabHeight * (count-1);
        
        Vector3 startPos = this.typeTabCenter.transform.position + new Vector3(0, sumOfHeights/2, 0);
        Vector3 stopPos = this.typeTabCenter.transform.position - new Vector3(0, sumOfHeights/2, 0);
        
        List<SimpleButton> possibleTabs = new List<SimpleButton>();
        if(availableSlotTypeGameCenter) possibleTabs.Add(tabGameCenter);
        if(availableSlotTypeLocalHuman) possibleTabs.Add(tabLocalHuman);
        if(availableSlotTypeAi) possibleTabs.Add(tabAi);
        if(availableSlotTypeEmpty) possibleTabs.Add(tabEmpty);
        
        // A single tab is placed directly because the Lerp fraction would be 0/0. Here startPos
        // equals the centre, since sumOfHeights is 0.
        if (possibleTabs.Count==1) possibleTabs[0].transform.position = startPos;
        else {
            for (int i=0; i < possibleTabs.Count; i++) {
                possibleTabs[i].transform.position
                    = Vector3.Lerp(startPos, stopPos, (float)i / (float)(count-1)).round();
            }
        }
        
        float arrowHeight = arrowTop.GetComponent<BatchedSprite>().getSize().y;
        // The arrows sit half a tab plus half an arrow beyond the outer tabs. With tabHeight 40
        // and arrowHeight 20, that is 30 above the top tab and 30 below the bottom one.
        arrowTop.transform.position = (startPos + new Vector3(0, (tabHeight+arrowHeight)/2, 0)).round();
        arrowBottom.transform.position = (stopPos - new Vector3(0, (tabHeight+arrowHeight)/2, 0)).round();
        
        refresh();

    }
#endregion

#region Unity Hooks

	/// <summary>
	/// This runs every frame, so name editability and the radio state follow the type without
	/// explicit calls.
	/// </summary>
	void Update () {
		nameIsEditable = type == SlotType.LOCALHUMAN;
		
		radioStartingPlayer.isEnabled = (type != SlotType.EMPTY);
		
		refresh();
	}
	
#endregion
#region Logic

    /// Switches the slot type to the next type around. This might lead to the
    /// slot being empty if there are no more possible states.
    public void rollType()
    {
        // Types cycle in the order AI, EMPTY, GAMECENTER, LOCALHUMAN, limited to the available
        // ones. With AI and EMPTY available, AI becomes EMPTY and then AI again. If the current
        // type is not in the list, IndexOf returns -1 and the first entry is chosen. At least one
        // type must be available, or the modulo divides by zero.
        List<SlotType> rollableTypes = new List<SlotType>();
        if (availableSlotTypeAi) rollableTypes.Add(SlotType.AI);
        if (availableSlotTypeEmpty) rollableTypes.Add(SlotType.EMPTY);
        if (availableSlotTypeGameCenter) rollableTypes.Add(SlotType.GAMECENTER);
        if (availableSlotTypeLocalHuman) rollableTypes.Add(SlotType.LOCALHUMAN);
        
        int currentTypeIndex = rollableTypes.IndexOf(type);
        type = rollableTypes[(currentTypeIndex+1) % rollableTypes.Count];
        
        // Entering AI rerolls the portrait so it does not match another AI slot.
        if (type == SlotType.AI) rollAiImage();
        
        refresh();
    }
    /// <summary>
    /// With enforceMaxLength, the name is cut to PLAYER_NAME_MAX_LENGTH characters. Math.Min keeps
    /// Substring in range for shorter names. Every call here passes false.
    /// </summary>
    private void setName(string name, bool enforceMaxLength) {
        int maxIndex = Math.Min(name.Length, ApplicationDefines.PLAYER_NAME_MAX_LENGTH);
        if(enforceMaxLength) playerName = name.Substring(0, maxIndex);
        else playerName = name;
    }
#endregion


#region Properties
    public Player.Color color {
        get {
            return _color;
        }
        // Each slot keeps a unique colour by swapping. If this slot is Red and picks Blue, which
        // another slot holds, that slot becomes Red. FindObjectsOfType also returns this slot,
        // which the other != this check skips.
        set {
            Player.Color c = _color;
            _color = value;
            UnityEngine.Object[] slots = UnityEngine.Object.FindObjectsOfType(typeof(PlayerSlotDisplay));
            foreach (UnityEngine.Object o in slots) {
                PlayerSlotDisplay other = (PlayerSlotDisplay)o;
                // player colors must always be different, so if the color is already in use, switch them
                if (other != this && other.color == _color) {
                    other._color = c;
                    other.refresh();
                }
            }
            refresh();
        }
    }
#endregion
 
#region Interaction handling
    /// <summary>
    /// Each hit test runs on its own and matches the touched object or any of its descendants. A
    /// strength button sets the strength and then rerolls the portrait so it is unique under the
    /// new strength.
    /// </summary>
    private void OnTouchClick(InputLayer.Hit hit) {
         if (hit.gameObject.hasParent(buttonSlotSwitch.gameObject)) {
			Messenger.Broadcast("sfxButtonClick");
             rollType();
         }
         if (hit.gameObject.hasParent(avatar.gameObject) || hit.gameObject.hasParent(avatarTexture.gameObject)) {
			Messenger.Broadcast("sfxButtonClick");
             rollAiImage();
         }
         if (hit.gameObject.hasParent(buttonAiEasy.gameObject)) {
             aiStrength = AIPlayerFactory.Strength.EASY;
             rollAiImage();
         }
         if (hit.gameObject.hasParent(buttonAiMedium.gameObject)) {
             aiStrength = AIPlayerFactory.Strength.MEDIUM;
             rollAiImage();
         }
         if (hit.gameObject.hasParent(buttonAiHard.gameObject)) {
             aiStrength = AIPlayerFactory.Strength.HARD;
             rollAiImage();
         }
    
    // Renaming is offered only for local humans, and an empty or null reply is ignored. The shown
    // name keeps the full text, but the entered and stored name is cut to its first 12 characters.
    if(hit.gameObject.hasParent(nameEditIcon.gameObject) && type == SlotType.LOCALHUMAN) {
			Messenger.Broadcast("sfxButtonClick");
        		PopupManager.showPromptWithOneField(Tr._("name_popup_title"), Tr._("name_popup_text"), playerName, false, delegate(string text) {
            		if(text!=null && text.Length>0) {
                		setName(text, false);
                		enteredName = new string(text.Take(12).ToArray());
                		StorageManager.getInstance().setStringValue("enteredName"+slotNr, enteredName);
            		}
        		});
    	}
	}
#endregion
}
