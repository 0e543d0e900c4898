/*
 * Provides the abstract base for one player's on-screen area: subclasses supply layout positions,
 * role sprite names and refresh, and the base builds the shared pieces on top of them. It makes
 * text and sprite children parented to this object. It also manages a turn timer and a
 * rotating-clock indicator for remote activity, both loaded from Resources prefabs and placed at
 * getTimerPosition.
 */
using UnityEngine;
using sanjuan;

public abstract class PlayerDisplay : MonoBehaviour {

	public Player player;
	public Game game;
	public GraphicalPlayArea graphicalPlayArea;

	public bool isActive = false;
	public bool isTutorialHiddenPlayarea = false;

	protected Timer timer;
	protected GameObject friendyGameRemoteActivity;

	//get location in world space where a drawn card will be at cardback but not visible
	public abstract Vector3 getDrawCardDestination ();
	public abstract Vector3 getPositionOfCardInPlayArea (Card card);
	public abstract Vector3 getFreePositionForNextCard ();
	public abstract Vector3 [] getPhasePositions ();
	public abstract void refresh ();
	public abstract string getRoleSpriteName (Effect.Phase role);
	public abstract Vector3 getRolePosition (int slot);
	public abstract Vector3 getTimerPosition ();
	
	protected void init () {
		isActive = false;
	}
	
	/// <summary>
	/// Instantiates the prefab, parents it to this transform with a uniform scale, and returns its
	/// TextMesh, or null if the prefab has none.
	/// </summary>
	protected TextMesh createChildText (GameObject textPrefab, string name, string text, Vector3 localPosition, float localScale) {
		GameObject child = (GameObject)Instantiate (textPrefab);
		child.name = name;
		child.transform.parent = transform;
		child.transform.localPosition = localPosition;

		Vector3 scale = new Vector3(localScale, localScale, localScale);

		child.transform.localScale = scale;
		return child.GetComponent<TextMesh> ();
	}

	/// <summary>
	/// Returns true only for a two-player game when this player's gouverner flag is set.
	/// </summary>
	protected bool isShow2PlayerExtension () {
		if(game == null) {
			Log.instance().writeError("PLAYERDSPL", "GAME IS NULL");
		}
		if(player == null) {
			Log.instance().writeError("PLAYERDSPL", "PLAYER IS NULL");
		}
		return game.is2PlayerGame () && player.gouverner;
	}
	
	/// <summary>
	/// Takes the local position of the named child marker, so that marker must exist under this
	/// object.
	/// </summary>
	protected BatchedSprite createChildSprite (string name, string sprite, string nameOfChildPositionMarker) {
		var marker = gameObject.transform.FindChild (nameOfChildPositionMarker);
		return createChildSprite (name, sprite, marker.transform.localPosition);
	}

	protected BatchedSprite createChildSprite (string name, string sprite, Vector3 localPosition) {
		var obj = gameObject.createChildWith<BatchedSprite>(name);
		obj.setDynamic(true);
		obj.resetSprite (sprite);
		obj.gameObject.transform.localPosition = localPosition;

		return obj;
	}

	/// <summary>
	/// Creates the clock only when none exists, so repeated starts keep a single instance.
	/// </summary>
	public void friendlyGameRemoteActivityStart () {
		if (friendyGameRemoteActivity == null) {
			Log.instance().write("TIMER", "start at " + player.name);
			friendyGameRemoteActivity = (GameObject)Instantiate (Resources.Load ("Prefabs/PrefRotatingClock"));

			friendyGameRemoteActivity.transform.position = getTimerPosition ();
		}
	}

	/// <summary>
	/// Clears the reference after Destroy so that the next start creates a fresh clock.
	/// </summary>
	public void friendlyGameRemoteActivityStop () {
		if (friendyGameRemoteActivity != null) {
			Log.instance().write("TIMER", "stop at " + player.name);
			Destroy (friendyGameRemoteActivity);
			friendyGameRemoteActivity = null;
		}
	}

	/// <summary>
	/// The timer is created on the first call and reused afterwards; hideTimer only deactivates it,
	/// so each call reactivates it before starting the animation.
	/// </summary>
	public void setTimerTimeout (Timer.State startState, float timeout, Timer.State endState) {

		if(timer == null) {
			GameObject obj = (GameObject)Instantiate (Resources.Load ("Prefabs/PrefTimer"));
			timer =	obj.GetComponent<Timer>();
			timer.transform.position = getTimerPosition ();
		}

		timer.gameObject.SetActiveRecursively (true);

		timer.setTimeoutAndStartAnimation (startState, timeout, endState);

		refresh ();
	}
	
	public void hideTimer () {
		if (timer != null) {
			timer.gameObject.SetActiveRecursively(false);
		}
		refresh();
	}

	/// <summary>
	/// The next slot index equals the number of phases already chosen, so after two choices it is
	/// 2, and it is 0 when there is no player or no list.
	/// </summary>
	public int getNextFreeRoleSlot () {
		int slot = 0;
		if (player != null && player.lastChosenPhases != null) {
			slot = player.lastChosenPhases.Count;
		}
		return slot;
	}
}
