using UnityEngine;

/** @brief the running game's pause state and pace, and leaving it for the main menu */
public static class GameManager
{
    private static int pauseCount;

    /** @brief a network game is never paused */
    public static bool isPauseAllowed = true;

    /** @brief the game's waits and animations last this many times as long */
    public static float timeFactor = 1f;

    public static void pause()
    {
        if (isPauseAllowed)
        {
            pauseCount++;
        }
    }

    public static void unpause()
    {
        if (pauseCount > 0)
        {
            pauseCount--;
        }
    }

    public static bool isPaused()
    {
        return pauseCount > 0;
    }

    public static void resetPause()
    {
        pauseCount = 0;
    }

    /**
     * @param aborted the player leaves a running game: a network game is left for the others
     * @param finished the game is over: it can no longer be resumed
     */
    public static void leaveGame(bool aborted, bool finished)
    {
        Log.instance().write("GAMEMANAGER", "leave game aborted=" + aborted + " finished=" + finished);
        resetPause();
        if (aborted && Registry.getInstance().getValueWithDefault<bool>("isNetwork", false))
        {
            MultiplayerGameRouter.instance().notifyLocalPlayerLeftGame();
            NetworkManager.instance().disconnectFromMatch();
        }
        if (finished)
        {
            string prefix = Registry.getInstance().getValueWithDefault<bool>("isTutorial", false) ? "restoreTutorial" : "restoreGame";
            StorageManager.getInstance().removeValue(prefix + "_game");
            StorageManager.getInstance().removeValue(prefix + "_input");
        }
        Loading.showLoadingAndJumpToLevel(ApplicationDefines.getMainMenuScreen());
    }
}
