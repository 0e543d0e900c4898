using UnityEngine;

/** @brief the loading screen: shown while a level loads or the program waits, hidden again by the level */
public static class Loading
{
    private static GameObject screen;

    private static void show()
    {
        if (screen == null)
        {
            screen = new GameObject("Loading");
            screen.layer = ApplicationDefines.LAYER_LOADING;
            Object.DontDestroyOnLoad(screen);
        }
        screen.SetActive(true);
    }

    public static void showLoadingAndJumpToLevel(string level)
    {
        show();
        Application.LoadLevel(level);
    }

    public static void showLoadingAndWait()
    {
        show();
    }

    public static void hideLoading()
    {
        if (screen != null)
        {
            screen.SetActive(false);
        }
    }
}
