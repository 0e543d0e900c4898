/*
 * Keeps background music running as a sequence of audio groups. A group is either played at once,
 * which drops anything queued, or queued to follow the current one. Each start broadcasts the
 * group and restarts a single timer coroutine that fires the next start about a second before the
 * current track ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BackgroundMusic : MonoBehaviour
{
	private AudioGroup currentMusicGroup;
	private bool initialised = false;
	private bool playStarted = false;
	private Queue<AudioGroup> musicPlaylist = new Queue<AudioGroup>();

	public void playOrEnqueue (AudioGroup musicGroup, bool playNow)
	{
		if (playNow) {
			playGroup (musicGroup);
		} else {
			enqueueGroup (musicGroup);
		}
	}

	public void enqueueGroup (AudioGroup musicGroup)
	{
		init ();

		musicPlaylist.Enqueue (musicGroup);
		Log.instance().write("BGMUSIC", Time.time + " enqueue " + musicGroup);

		// The first group ever queued starts at once; playGroup then clears the queue, so that
		// group is not played a second time.
		if (!playStarted) {
			playGroup (musicGroup);
		}
	}

	public void playGroup (AudioGroup musicGroup)
	{
		init ();
		playStarted = true;

		currentMusicGroup = musicGroup;
		musicPlaylist.Clear ();
		playNextMusicTrack ();

		Log.instance().write("BGMUSIC", Time.time + " play " + musicGroup);
	}

	void init ()
	{
		if (!initialised) {
			initialised = true;
		}
	}

	IEnumerator coHandleStartNextTrack ()
	{
		// Give some time to settle into the current track.
		yield return new WaitForSeconds (3);

		// Read only after the 3-second settle, so the remaining time belongs to the track that was
		// just started.
		float remainingPlayTime = AudioController.Instance.RemainingMusicPlayTime ();

		// Wait for the end of the current song.
		yield return new WaitForSeconds (remainingPlayTime-1);

		// Start playing the next track.
		playNextMusicTrack ();
	}

	void playNextMusicTrack ()
	{
		if (AudioController.Instance == null) {
			return;
		}

		// With nothing queued, the current group is broadcast again, so its tracks keep repeating.
		AudioGroup musicGroup = currentMusicGroup;
		if (musicPlaylist.Count > 0) {
			musicGroup = musicPlaylist.Dequeue ();
			currentMusicGroup = musicGroup;
		}

		Messenger.Broadcast<AudioGroup> ("random from group", musicGroup);
		StopAllCoroutines ();
		StartCoroutine (coHandleStartNextTrack ());

	}
}
