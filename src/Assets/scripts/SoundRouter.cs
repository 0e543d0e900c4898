/*
 * Turns game and UI events from Messenger into named "play sound" broadcasts and drives background
 * music through its own BackgroundMusic component. The object survives scene loads, and it
 * registers its listeners after each level load. Music rises through levels 1 to 3 as building
 * counts cross thresholds that depend on the last game's player count. A new game resets the level
 * and makes the next change play at once.
 */
using sanjuan;
using UnityEngine;

public class SoundRouter : MonoBehaviour
{
	/// <summary>
	/// Highest music level reached this game, from 0 to 3; building counts only raise it, and a new
	/// game resets it to 0.
	/// </summary>
	private int currentMusicLevel;
	/// <summary>
	/// Player count of the most recent game, used to pick building thresholds; it stays 2 until a
	/// game has started.
	/// </summary>
	private int numberOfPlayersOfLastGame = 2;
	private BackgroundMusic backgroundMusic;
	/// <summary>
	/// Set by a new game so that the first music level change plays immediately instead of being
	/// queued behind the current track.
	/// </summary>
	private bool forceNextTrackStart;

	public const float ENDSCREEN_PLINGPLING_TIMEOUT = 0.1f;

	void Awake ()
	{
		backgroundMusic = gameObject.AddComponent<BackgroundMusic>();
		DontDestroyOnLoad (gameObject);
	}

	private void OnLevelWasLoaded (int level)
	{
		registerCallbacks ();
	}

	private void registerCallbacks ()
	{
		Messenger.AddListener<Game> ("newGame", delegate(Game game) {
			Messenger.Broadcast<string> ("play sound", "start");
			numberOfPlayersOfLastGame = game.players.Count;
			currentMusicLevel = 0;
			forceNextTrackStart = true;
		});

		Messenger.AddListener<Player, Effect.Phase> ("choosePhase", delegate(Player player, Effect.Phase phase) {
			switch(phase) {
			case Effect.Phase.Aufseher:
				Messenger.Broadcast<string> ("play sound", "aufseher");
				break;
			case Effect.Phase.Baumeister:
				Messenger.Broadcast<string> ("play sound", "baumeister");
				break;
			case Effect.Phase.Goldsucher:
				Messenger.Broadcast<string> ("play sound", "goldsucher");
				break;
			case Effect.Phase.Haendler:
				Messenger.Broadcast<string> ("play sound", "haendler");
				break;
			case Effect.Phase.Ratsherr:
				Messenger.Broadcast<string> ("play sound", "ratsherr");
				break;
			}
		});

		Messenger.AddListener ("sfxBuild", delegate {
			Messenger.Broadcast<string> ("play sound", "bauen");
		});

		Messenger.AddListener ("sfxProduce", delegate {
			Messenger.Broadcast<string> ("play sound", "produzieren");			
		});

		Messenger.AddListener ("sfxSell", delegate {
			Messenger.Broadcast<string> ("play sound", "verkaufen");
		});

		// Fewer than 3 cards selects the small variant and 3 or more the larger one; for example,
		// 2 cards plays ziehen_wenig and 4 plays ziehen_mehr.
		Messenger.AddListener <int>("sfxDrawCards", delegate(int count) {
			if (count < 3) {
				Messenger.Broadcast<string> ("play sound", "ziehen_wenig");
			} else {
				Messenger.Broadcast<string> ("play sound", "ziehen_mehr");
			}
		});

		Messenger.AddListener <int>("sfxDiscardCards", delegate(int count) {
			if (count < 3) {
				Messenger.Broadcast<string> ("play sound", "abwerfen_wenig");
			} else {
				Messenger.Broadcast<string> ("play sound", "abwerfen_mehr");
			}
		});

		// Depositing reuses the discard sounds by re-broadcasting the same count as a discard
		// event.
		Messenger.AddListener <int>("sfxDepositCards", delegate(int count) {
			Messenger.Broadcast<int>("sfxDiscardCards", count);
		});

		Messenger.AddListener ("sfxRundenwechsel", delegate {
			Messenger.Broadcast<string>("play sound", "rundenwechsel");
		});

		Messenger.AddListener <int>("startRound", delegate(int counter) {
		});

		Messenger.AddListener <Game>("gameEnd", delegate(Game game) {
		});

		Messenger.AddListener ("uiGotoEndScreenLoad", delegate {
			Messenger.Broadcast<AudioGroup>("random from group", AudioGroup.Group_5);
			backgroundMusic.playGroup (AudioGroup.Group_5);
		});

		// Checks run from the highest level down and only ever raise the level, so one event can
		// skip a level. For example, with 2 players at level 1, a count of 8 jumps straight to
		// level 3. Right after a new game with 2 players, 0 buildings sets level 1 and plays
		// Group_1 at once; a later 3 queues Group_2.
		Messenger.AddListener <int> ("numberOfBuildings", delegate(int countOfBuildings) {
			Log.instance().write("SNDRTR", "building count " + countOfBuildings + " playercount " + numberOfPlayersOfLastGame + " force " + forceNextTrackStart);

			if (countOfBuildings >= getBuildingCountThresholdForLevel(3) && currentMusicLevel < 3) {
				currentMusicLevel = 3;
				backgroundMusic.playOrEnqueue (AudioGroup.Group_3, forceNextTrackStart);
				Log.instance().write("SNDRTR","MUSIC LEVEL " + currentMusicLevel);
			} else if (countOfBuildings >= getBuildingCountThresholdForLevel(2) && currentMusicLevel < 2) {
				currentMusicLevel = 2;
				backgroundMusic.playOrEnqueue (AudioGroup.Group_2, forceNextTrackStart);
				Log.instance().write("SNDRTR","MUSIC LEVEL " + currentMusicLevel);
			} else if (currentMusicLevel < 1) {
				currentMusicLevel = 1;
				backgroundMusic.playOrEnqueue (AudioGroup.Group_1, forceNextTrackStart);
				Log.instance().write("SNDRTR","MUSIC LEVEL " + currentMusicLevel);
			}
			// Cleared whether or not the level changed, so only the first building count after a
			// new game can force playback.
			forceNextTrackStart = false;
		});

		// Four sounds come from the two flags: local player or another player, and win or lose.
		Messenger.AddListener <bool, bool> ("goldgrubeWin", delegate(bool winning, bool isLocal) {
			if (isLocal) {
				if (winning) {
					Messenger.Broadcast<string> ("play sound", "goldgrube_win_local");
				} else {
					Messenger.Broadcast<string> ("play sound", "goldgrube_lose_local");
				}
			} else {
				if (winning) {
					Messenger.Broadcast<string> ("play sound", "goldgrube_win");
				} else {
					Messenger.Broadcast<string> ("play sound", "goldgrube_lose");
				}
			}
		});

		Messenger.AddListener ("sfxSingleCardClick", delegate {
			Messenger.Broadcast<string> ("play sound", "singlecardtap");
		});

		Messenger.AddListener ("sfxDoubleCardClick", delegate {
			Messenger.Broadcast<string> ("play sound", "doublecardtap");
		});

		Messenger.AddListener ("sfxButtonClick", delegate {
			Messenger.Broadcast<string> ("play sound", "ok");
		});

		Messenger.AddListener ("sfxTimerStart", delegate {
		});

		Messenger.AddListener ("sfxTimerTurnRed", delegate {
			Messenger.Broadcast<string> ("play sound", "timer_auf_rot");
		});

		Messenger.AddListener ("sfxTimerExpired", delegate {
			Messenger.Broadcast<string> ("play sound", "timer_kick");
		});

		Messenger.AddListener ("sfxOpenCards", delegate {
			Messenger.Broadcast<string> ("play sound", "swish_open");
		});

		Messenger.AddListener ("sfxCloseCards", delegate {
			Messenger.Broadcast<string> ("play sound", "swish_close");
		});

		Messenger.AddListener <string> ("uiShowAchievement", delegate(string text) {
			Messenger.Broadcast<string> ("play sound", "achievement");
		});

		// Rank is zero-based, so rank 0 plays endscreen_place_1.
		Messenger.AddListener<int> ("sfxEndscreenShowRibbon", delegate(int rank) {
			Messenger.Broadcast<string> ("play sound", "endscreen_place_" + (rank+1));
		});

		Messenger.AddListener ("sfxEndscreenSwooshCardsTop", delegate {
			Messenger.Broadcast<string>("play sound", "endscreen_swoosh"); 
		});

		Messenger.AddListener ("sfxEndscreenSwooshPlayersLeft", delegate {
		});

		Messenger.AddListener ("sfxStartGame", delegate {
			Messenger.Broadcast<string>("play sound", "tavern_enter");
		});

		Messenger.AddListener ("sfxLeaveEndScreen", delegate {
			Messenger.Broadcast<string>("play sound", "tavern_exit");
		});

		Messenger.AddListener("sfxEndScreenPlingPling", delegate {
			Messenger.Broadcast("play sound", "endscreen_pling");
		});

		// Main menu music replaces the current group at once and clears the queue.
		Messenger.AddListener ("musicMainMenu", delegate {
			backgroundMusic.playGroup (AudioGroup.Group_4);
		});
	}

	/// <summary>
	/// With 2 players, level 2 starts at 3 buildings and level 3 at 7; 3 or 4 players need 4 and 8.
	/// Any other player count returns 0, which any count of zero or more meets, so the first event
	/// goes straight to level 3.
	/// </summary>
	private int getBuildingCountThresholdForLevel (int level) {
		if (numberOfPlayersOfLastGame == 2) {
			if (level == 2) {
				return 3;
			}
			if (level == 3) {
				return 7;
			}
		}
		if (numberOfPlayersOfLastGame == 3) {
			if (level == 2) {
				return 4;
			}
			if (level == 3) {
				return 8;
			}
		}
		if (numberOfPlayersOfLastGame == 4) {
			if (level == 2) {
				return 4;
			}
			if (level == 3) {
				return 8;
			}
		}
		return 0;
	}
}
