/*
 * At Start, keeps this object and its children active only if an enabled flag matches the device,
 * whether iPad, iPhone or iPod. If no flag matches, the object is deactivated.
 */
using UnityEngine;

public class VisibleInPlatform : MonoBehaviour
{
    public bool showInIPad;
    public bool showInIPhone;
    public bool showInIPod;

    // Use this for initialization
    void Start()
    {
        bool toShow = false;
        toShow = toShow || (showInIPad && PlatformHelper.isIPad());
        toShow = toShow || (showInIPhone && PlatformHelper.isIPhone());
        toShow = toShow || (showInIPod && PlatformHelper.isIPod());
        gameObject.SetActiveRecursively(toShow);
    }
}
