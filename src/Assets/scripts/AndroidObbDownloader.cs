/*
 * Makes sure the Android expansion (OBB) file is loaded before switching to the bootstrap scene,
 * and on other platforms loads that scene at once. RetrieveObb asks GooglePlayDownloader for the
 * main OBB path, starts a fetch when the file is missing, and runs the loadLevel coroutine.
 * loadLevel polls every third of a second until the file exists, loads it through WWW as an asset
 * bundle, awaits any LoadingObbCompletedEvt coroutine and changes scene. If the scene index is
 * unchanged afterwards, it forces a fresh download and starts over.
 */
using UnityEngine;
using System.Collections;
using System;

public class AndroidObbDownloader : MonoBehaviour
{
	/// <summary>
	/// Optional coroutine factory awaited after the bundle loads, or turns out null, and before the
	/// scene change.
	/// </summary>
	public event Func<IEnumerator> LoadingObbCompletedEvt;

	private string expPath;
	private string logtxt = "";
	/// <summary>
	/// Limits the path logging, and the coroutine start that goes with it, to the first RetrieveObb
	/// call.
	/// </summary>
	private bool alreadyLogged = false;
	/// <summary>
	/// Keeps a second poller from loading the bundle again; it is cleared only just before a forced
	/// re-download.
	/// </summary>
	private bool downloadStarted = false;
    public bool WriteLog = false;

    // Display download progress
    private string nextScene = "bootstrap";
    string progress = " ";



    void log(string t)
    {
        if (WriteLog)
        {
            logtxt += t + "\n";
        }
        UnityEngine.Debug.Log("OBB " + t);
    }

    void OnEnable()
    {
        this.RetrieveObb(false);
    }


    void RetrieveObb(bool forceDownload)
    {
        // Stopping by name works only because loadLevel is always started by its string name.
        this.StopCoroutine("loadLevel");

        if (!GooglePlayDownloader.RunningOnAndroid())
        {
            Application.LoadLevel(this.nextScene);
            return;
        }
        expPath = GooglePlayDownloader.GetExpansionFilePath();
        if (expPath == null)
        {
            log("External storage is not available! ");
        }
        else
        {
            string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);

            if (!this.alreadyLogged)
            {
                this.alreadyLogged = true;
                log("expPath = " + expPath);
                log("Main = " + mainPath);

                if (mainPath != null)
                {
                    log("Main Sub = " + mainPath.Substring(expPath.Length));

                    this.StartCoroutine("loadLevel");
                }
            }

            // A missing file or a forced retry triggers a download plus a new poller; on a first
            // call with the file present, the poller was already started above.
            if (mainPath == null || forceDownload)
            {
                log("fetch obb");
                GooglePlayDownloader.FetchOBB();
                this.StartCoroutine("loadLevel");
            }
        }
    }

    protected IEnumerator loadLevel()
    {
        log("load level");
        string mainPath;
        do
        {
            yield return new WaitForSeconds(0.333f);
            mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
            log("waiting mainPath " + mainPath);
        } while (mainPath == null);

        if (!downloadStarted)
        {
            downloadStarted = true;
            string uri = "file://" + mainPath;
            log("downloading " + uri);
            WWW www = WWW.LoadFromCacheOrDownload(uri, 0);
            yield return www;

            while (!www.isDone)
            {
                progress = Time.time + " time progress";
                yield return null;
            }

            AssetBundle ab = www.assetBundle;

            if (www.error != null)
            {
                log("wwww error: " + www.error);
            }
            else
            {
                yield return new WaitForEndOfFrame();

                // Records the current scene index so the check after loading can tell whether
                // LoadLevel actually switched scenes.
                int obbLevel = Application.loadedLevel;

                if (ab == null)
                {
                    log(" asset bundle is null ");

                    if (this.LoadingObbCompletedEvt != null)
                    {
                        yield return StartCoroutine(this.LoadingObbCompletedEvt());
                    }

                    Application.LoadLevel(this.nextScene);
                }
                else
                {
                    log("load asset bundle");
                    ab.LoadAll();
                    log(Time.time + " loaded asset bundle");

                    if (this.LoadingObbCompletedEvt != null)
                    {
                        yield return StartCoroutine(this.LoadingObbCompletedEvt());
                    }

                    yield return new WaitForEndOfFrame();

                    Application.LoadLevel(this.nextScene);	// use prefetched assets in first level
                }

                // Waits in one-second steps until level loading finishes before comparing the
                // indexes.
                yield return new WaitForSeconds(1.0f);

                while (Application.isLoadingLevel)
                {
                    yield return new WaitForSeconds(1.0f);
                }

                if (Application.loadedLevel == obbLevel)
                {
                    log(string.Format("could not load level... current level idx: {0} prev level idx: {1} -- re-downloading obb!", Application.loadedLevel, obbLevel));
                    downloadStarted = false;
                    this.RetrieveObb(true);
                }
            }
        }
    }

    void OnGUI()
    {
        if (WriteLog)
        {
            GUI.Label(new Rect(10, 10, Screen.width - 10, Screen.height - 10), logtxt + " " + progress);
        }

        if (!GooglePlayDownloader.RunningOnAndroid())
        {
            GUI.Label(new Rect(10, 10, Screen.width - 10, 20), "Use GooglePlayDownloader only on Android device!");
            return;
        }
    }
}
