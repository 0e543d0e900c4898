using System.Collections;
using sanjuan;

/**
 * @brief keeps the running local game in the StorageManager, so that it can go on after the program ends:
 * the game loop under "<prefix>_game" and the question it waits for under "<prefix>_input"
 */
public static class GameSerialization
{
    private static string currentPrefix()
    {
        return Registry.getInstance().getValueWithDefault<bool>("isTutorial", false) ? "restoreTutorial" : "restoreGame";
    }

    public static void storeCurrentState(FSMGameLoop fsm, CurrentRequestedInput currentRequestedInput)
    {
        string prefix = currentPrefix();
        // a resumed tutorial has no tutorial manager: its script was over when it was stored
        if (prefix == "restoreTutorial" && TutorialMananger.instance != null && !TutorialMananger.instance.isAllowedToStoreResumeInfos())
        {
            return;
        }
        var t = new Hashtable();
        fsm.toHashtable(t);
        StorageManager.getInstance().setStringValue(prefix + "_game", SerializeHelper.Encode(t));
        StorageManager.getInstance().setStringValue(prefix + "_input", currentRequestedInput.toJson());
    }

    /** @brief puts the stored game into the registry as "resumeConfig" and goes to the game screen */
    public static void loadLastState(string prefix)
    {
        var resumeConfig = new GameResumeConfig();
        resumeConfig.fsm = new FSMGameLoop();
        resumeConfig.fsm.fromHashtable(SerializeHelper.Decode(StorageManager.getInstance().getStringValue(prefix + "_game")));
        resumeConfig.currentRequestedInput = new CurrentRequestedInput();
        resumeConfig.currentRequestedInput.fromJson(StorageManager.getInstance().getStringValue(prefix + "_input"));

        Registry.getInstance().setValue("resumeConfig", resumeConfig);
        Registry.getInstance().setValue("isNetwork", false);
        Registry.getInstance().setValue("isTutorial", prefix == "restoreTutorial");
        Loading.showLoadingAndJumpToLevel(ApplicationDefines.getGameScreen());
    }
}
