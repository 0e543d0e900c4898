/*
 * On start, disables input and pauses the game, then hides the loading screen after delay seconds;
 * closeRulesMenu undoes the input and pause changes and destroys this object.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class StopLoading : MonoBehaviour
{
    public float delay;

    private void Start()
    {
        // Invoke finds the method by its name, so renaming done breaks the delayed hide.
        Invoke("done", delay);
        if (InputLayer.instance != null)
        {
            InputLayer.instance.disableInput();
        }
        GameManager.pause();
    }

    private void done()
    {
        Loading.hideLoading();
    }

    private void jumpToMainMenu()
    {
        Loading.showLoadingAndJumpToLevel(ApplicationDefines.getMainMenuScreen());
    }

    private void closeRulesMenu()
    {
        if (InputLayer.instance != null)
        {
            InputLayer.instance.enableInput();
        }
        Destroy(gameObject);
        TaskManager.invokeLater(.5f, () => Resources.UnloadUnusedAssets());
        GameManager.unpause();
    }
}
