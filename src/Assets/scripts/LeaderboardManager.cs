/*
 * Queues score increments and makes sure each one reaches the leaderboard service as an addition
 * to the player's best known score. The lazily created singleton starts coReportScores in Start,
 * which checks the queue once a second. For each entry it fetches the player's remote score, takes
 * the larger of that and the cached value, adds the increment and submits the sum through
 * coReportScore. Any failed fetch or submit puts the entry back on the queue, so it is retried
 * later.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/**
 * <summary>
 * Manages submission of scores to game center / local scoreboard.
 * Ensures no score get's lost.
 * </summary>
 */
public class LeaderboardManager : MonoBehaviour 
{
	private static LeaderboardManager _instance;
	
	/// <summary>
	/// FIFO of pending increments. Entries leave only in coReportScores, and every failure path
	/// re-enqueues them, so they survive until reported or until reset destroys the instance.
	/// </summary>
	Queue<ScoreIncrements> unreportedScoreIncrements = new Queue<ScoreIncrements>();
	/// <summary>
	/// Keyed by getGcIdLeaderboardId. Holds the highest score seen or submitted, so a stale lower
	/// remote value cannot shrink the base an increment is added to.
	/// </summary>
	Dictionary<string, long> lastKnownMaxScoreMap = new Dictionary<string, long>();
	
	private class ScoreIncrements {
		public int scoreIncrement;
		public string gcId;
		public string leaderboardId;
		public ScoreIncrements(int scoreIncrement, string gcId, string leaderboardId) {
			this.scoreIncrement = scoreIncrement;
			this.gcId = gcId;
			this.leaderboardId = leaderboardId;
		}
	}
	
	
	
	/// <summary>
	/// Returns null until instance() has run, and again after reset.
	/// </summary>
	public static LeaderboardManager instanceWithoutInstantiate() {
		return _instance;
	}
	
	/// <summary>
	/// The created object survives scene loads; its Start begins the reporting coroutine.
	/// </summary>
	public static LeaderboardManager instance() {
		if(_instance == null) {
			GameObject gameObject = new GameObject();
			DontDestroyOnLoad(gameObject);
			gameObject.name = "LeaderboardManager";
			_instance = gameObject.AddComponent<LeaderboardManager>();
		}
		return _instance;
	}
	
	
	/// <summary>
	/// Destroying the object also drops any increments still queued.
	/// </summary>
	public static void reset() {
		if( _instance != null ) {
			Destroy(_instance.gameObject);
			_instance = null;
		}
	}
	
	/// <summary>
	/// For example, "p1" and "lb" give "p1-lb".
	/// </summary>
	string getGcIdLeaderboardId(string gcId, string leaderboardId) {
		return string.Format("{0}-{1}", gcId, leaderboardId);
	}
	
	void OnDestroy () {
	}

	// Use this for initialization
	void Start() {
		StartCoroutine(coReportScores());
	}
	
	
	/// <summary>
	/// Subscribes before submitting and polls isDone every 0.2 s. Whichever event fires first
	/// completes the wait; the handlers are then removed so they do not pile up on later calls. If
	/// the service is unavailable, the failure path runs at once.
	/// </summary>
	IEnumerator coReportScore(long score, string leaderboardId, Action callbackOk, Action callbackFailed) {
		var isDone = false;
		Action<string> _callbackFailed = delegate(string text) {
			Log.instance().write("LEADERBOARD", string.Format("score post FAILED score={0} leaderboard={1} msg={2}", score, leaderboardId, text));
			if( callbackFailed != null ) {
				callbackFailed();
			}
			isDone = true;
		};
		Action<string> _callbackOk = delegate(string text) {
			Log.instance().write("LEADERBOARD", string.Format("score posted score={0} leaderboard={1} msg={2}", score, leaderboardId, text));
			if( callbackOk != null ) {
				callbackOk();
			}
			isDone = true;
		};
		if (GSP.Status.IsAvailable) {
			GSP.Status.ReportScoresFailedEvt += _callbackFailed;
			GSP.Status.ReportScoresFinishedEvt += _callbackOk;
			GSP.Status.SubmitScore(leaderboardId, score);
			// wait until the above call is done
			while (!isDone) {
				yield return new WaitForSeconds(.2f);
			}
			GSP.Status.ReportScoresFailedEvt -= _callbackFailed;
			GSP.Status.ReportScoresFinishedEvt -= _callbackOk;
		}
		else {
			_callbackFailed("game center not available");
		}
		yield return null;	
	}
	
	IEnumerator coReportScores() {
		while(true) {
			while( unreportedScoreIncrements.Count > 0 ) { 
				// retrieve best score into cache
				var score = unreportedScoreIncrements.Dequeue();
				
				// An entry from a different signed-in account goes to the back of the queue. The
				// loop then yields one frame, so it revisits such entries each frame until that
				// account returns.
				if(score.gcId != GSP.Status.PlayerID) {
					Log.instance().write("LEADERBOARD", "there is a unreported score from another gc account");
					unreportedScoreIncrements.Enqueue(score);
					yield return null;
					continue;
				}
				
				var isDone = false;
				var errorHappend = false;
				// Re-enqueues the entry and sets errorHappend so that no submit is attempted this
				// round.
				Action<string> callbackFailed = delegate(string text) {
					Log.instance().write("LEADERBOARD", "failed loading current score, will try again later: "+text);
					unreportedScoreIncrements.Enqueue(score);
					isDone = true;
					errorHappend = true;
				};
				var scoreToReport = 0L;
				Action<IEnumerable<ScoreWrapper>> callbackOk = delegate(IEnumerable<ScoreWrapper> scores) {
					Log.instance().write("LEADERBOARD","SCORES "+scores.contentToString());
					ScoreWrapper matchingScore = null;
					foreach(var eachScore in scores) {
						var key = getGcIdLeaderboardId(eachScore.PlayerId, eachScore.Category);
						if(! lastKnownMaxScoreMap.ContainsKey(key)) {
							Log.instance().write("LEADERBOARD", "STORE IN CACHE "+key+" -> "+eachScore.Value);
							lastKnownMaxScoreMap[key] = eachScore.Value;
						}
						
						Log.instance().write("LEADERBOARD", string.Format("cache={0} remote={1}", lastKnownMaxScoreMap[key], eachScore.Value));
						//	max( {local copy}, {the game center score} )
						var maxScore = Math.Max(lastKnownMaxScoreMap[key], eachScore.Value);
						lastKnownMaxScoreMap[key] = maxScore;
						eachScore.Value = maxScore;
						Log.instance().write("LEADERBOARD", string.Format("x.value={0}", eachScore.Value));
						if(eachScore.Category == score.leaderboardId) {
							matchingScore = eachScore;
							Log.instance().write("LEADERBOARD","matching score found "+eachScore.Category+" score="+eachScore.Value);
						}
					} 
					if(matchingScore != null) {
						Log.instance().write("LEADERBOARD", string.Format("add score {0}+{1}", matchingScore.Value, score.scoreIncrement));
						scoreToReport = matchingScore.Value + score.scoreIncrement;
					}
					else {
						Log.instance().write("LEADERBOARD", "create new score entry, there was none "+score.scoreIncrement);
						scoreToReport = score.scoreIncrement;
					}
					isDone = true;
				};
				
				GSP.Status.RetrieveScoresForPlayerIdFailedEvt += callbackFailed;
				GSP.Status.ScoresForPlayerIdLoadedEvt += callbackOk;
				GSP.Status.RetrieveScoresForPlayerId(score.gcId, score.leaderboardId);
				while(! isDone) {
					yield return new WaitForSeconds(.2f);
				}
				GSP.Status.RetrieveScoresForPlayerIdFailedEvt -= callbackFailed;
				GSP.Status.ScoresForPlayerIdLoadedEvt -= callbackOk;
				
				// update or create scores
				if(! errorHappend) {
					// submit to gamecenter, basehighscore + score
					yield return StartCoroutine(coReportScore(scoreToReport, score.leaderboardId, 
						delegate {
							// After a successful submit, the cache is raised to the submitted
							// total so the next base cannot fall below it.
							var key = getGcIdLeaderboardId(score.gcId, score.leaderboardId);
							if(! lastKnownMaxScoreMap.ContainsKey(key)) {
								lastKnownMaxScoreMap[key] = scoreToReport;
							}
							lastKnownMaxScoreMap[key] = Math.Max(lastKnownMaxScoreMap[key], scoreToReport);
						}, 
						delegate {
							// The whole increment is requeued. The next attempt fetches the base
							// again, so the total is not added twice.
							unreportedScoreIncrements.Enqueue(score);
						} ));
				}
			}
			// Runs once the queue is empty, or after a yield in the queue loop.
			yield return new WaitForSeconds(1.0f);
		}
	}
	
	/// <summary>
	/// Adds victoryPoints to the first board and 1 to the second. It also adds 1 to one board per
	/// player count from 2 to 4; other counts add nothing more. Nothing is queued when the service
	/// is unavailable.
	/// </summary>
	public void reportGameWin(int victoryPoints, int playerCount) {
		if(GSP.IsStatusAvailable) {
			var gcId = GSP.Status.PlayerID;
			addScore(victoryPoints, gcId, "YOUR_LEADERBOARD_ID_1");
			addScore(1, gcId, "YOUR_LEADERBOARD_ID_2");
			if(playerCount == 2) {
				addScore(1, gcId, "YOUR_LEADERBOARD_ID_3");
			} else if(playerCount == 3) {
				addScore(1, gcId, "YOUR_LEADERBOARD_ID_4");
			} else if(playerCount == 4) {
				addScore(1, gcId, "YOUR_LEADERBOARD_ID_5");
			}
		}
		else {
			Log.instance().writeError("LEADERBOARD","no gamecenter");
		}
	}
	
	void addScore(int increment, string gcId, string leaderboardId) {
		unreportedScoreIncrements.Enqueue(new ScoreIncrements(increment, gcId, leaderboardId));
	}
	
	/// <summary>
	/// Same first two increments as a win, with no player-count board.
	/// </summary>
	public void reportGameLose(int victoryPoints, int playerCount) {
		if(GSP.IsStatusAvailable) {
			var gcId = GSP.Status.PlayerID;
			addScore(victoryPoints, gcId, "YOUR_LEADERBOARD_ID_1");
			addScore(1, gcId, "YOUR_LEADERBOARD_ID_2");
		}
		else {
			Log.instance().writeError("LEADERBOARD","no gamecenter");
		}
	}
	
	
	public void showLeaderboards() {
		GSP.Status.ShowLeaderboards();
	}
}
