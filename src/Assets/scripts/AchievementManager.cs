/*
 * A single component, kept across scenes, connects to the game service's status object. After each
 * sign-in it loads the achievements and aligns the local counters with them. It passes on progress
 * posts and the achievement screen only while the service is available.
 */
using UnityEngine;

/**
 * <summary>
 * Posts achievement progress to the game service for the signed-in player and shows the player's
 * achievements. On start it brings the local counters up to what the service already holds.
 * </summary>
 */
public class AchievementManager : MonoBehaviour
{
	private static AchievementManager _instance;

	/// <summary>
	/// Created on first use on its own object, which survives level loads; reset destroys it so
	/// that the next call makes a fresh one.
	/// </summary>
	public static AchievementManager instance() {
		if(_instance == null) {
			GameObject gameObject = new GameObject();
			DontDestroyOnLoad(gameObject);
			gameObject.name = "AchievementManager";
			_instance = gameObject.AddComponent<AchievementManager>();
		}
		return _instance;
	}

	public static void reset() {
		if(_instance != null) {
			Destroy(_instance.gameObject);
			_instance = null;
		}
	}

	void Start() {
		if(GSP.Status != null) {
			GSP.Status.AchievementsLoadedEvt += achievementsLoaded;
			// Each successful sign-in reloads the achievements; OnDestroy removes both handlers
			// again, so a destroyed manager is not called back.
			GSP.Status.PlayerAuthenticationSucceededEvt += GSP.Status.LoadAchievements;
			if(GSP.IsStatusAvailable) {
				GSP.Status.LoadAchievements();
			}
		}
	}

	void OnDestroy() {
		if(GSP.Status != null) {
			GSP.Status.AchievementsLoadedEvt -= achievementsLoaded;
			GSP.Status.PlayerAuthenticationSucceededEvt -= GSP.Status.LoadAchievements;
		}
	}

	void achievementsLoaded(System.Collections.Generic.IEnumerable<AchievementWrapper> achievements) {
		foreach(AchievementWrapper achievement in achievements) {
			AchievementValues.instance().adjustLocalCounterToRemoteValues(achievement);
		}
	}

	public void postAchievement(string identifier, float percentage) {
		Log.instance().write("ACHIEVMGR", string.Format("post id={0} percent={1}", identifier, percentage));
		// The post is logged even when the service is unavailable, and is then dropped.
		if(GSP.IsStatusAvailable) {
			GSP.Status.ReportAchievement(identifier, percentage);
		}
	}

	public void showAchievements() {
		if(GSP.IsStatusAvailable) {
			GSP.Status.ShowAchievements();
		} else {
			if(GSP.Status != null) {
				GSP.Status.Reconnect();
			}
			PopupManager.showInformation("popup_only_possible_with_gamecenter");
		}
	}
}
