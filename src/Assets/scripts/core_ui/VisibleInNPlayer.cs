/*
 * Shows or hides this object and its children when the player count arrives as
 * uiNotifyPlayerCount. It uses the flag for 2, 3 or 4 players and hides the object for any other
 * count. The callback is kept in a field so that OnDestroy removes the same delegate that Start
 * added.
 */
using UnityEngine;

public class VisibleInNPlayer : MonoBehaviour {
    public bool showIn2Player;
    public bool showIn3Player;
    public bool showIn4Player;

    private Callback<int> callback;

	// Use this for initialization
	void Start () {
	    callback = count => {
	        bool toShow = false;
	        switch (count) {
	            case 2:
	                toShow = showIn2Player;
	                break;
	            case 3:
	                toShow = showIn3Player;
	                break;
	            case 4:
	                toShow = showIn4Player;
	                break;
	            default:
	                toShow = false;
	                break;
	        }
	        gameObject.SetActiveRecursively(toShow);
	    };
        Messenger.AddListener<int>("uiNotifyPlayerCount", callback);
	}

    void OnDestroy()
    {
        Messenger.RemoveListener<int>("uiNotifyPlayerCount", callback);
    }
}
