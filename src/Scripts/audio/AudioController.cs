/*
 * Keeps one persistent audio controller that plays music and sound effects in response to
 * Messenger messages registered in OnEnable. Each request is resolved by name against the
 * inspector item lists, and InstantiateAudioObject clones the audio prefab; the first music source
 * created becomes the single music player, which later track changes reuse through a fade-out,
 * clip swap and fade-in. Music loudness combines global and music percentages with two 0 to 1
 * multipliers, one for crossfades and one for ducking, and VolumeChanged is raised as they change.
 * Music and sound percentages are loaded from and saved to StorageManager.
 */
using UnityEngine;
using System.Linq;
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("Core/Audio Controller")]

public class AudioController : MonoBehaviour {
	public List<AudioItem> m_MusicAudioItemList = new List<AudioItem>();
	public List<AudioItem> m_SoundAudioItemList = new List<AudioItem>();
	private Dictionary<string, AudioClip> m_audioDictionary;

	/// <summary>
	/// Scales both music and sound; 100 leaves them unchanged, 50 halves them.
	/// </summary>
	public float m_GlobalVolume = 100; // Percentage

	public float m_MusicVolume = 100; // Percentage
	public float m_SoundVolume = 100; // Percentage

	public enum VolumeType { SFX, MX }

	public bool m_MuteAudio;
	public bool m_PlayMuted;
	public UnityEngine.Object m_AudioObject; //Audio Object Prefab

	/// <summary>
	/// While null, PlayMusic and SwitchMusic create a new source; once set by the first music item
	/// instantiated, track changes go through SwitchMusicCoroutine.
	/// </summary>
	private AudioSource m_musicAudioPrefab = null;

	private List<AudioSource> m_CurrentPlayedMusic = new List<AudioSource>();
	private List<AudioSource> m_CurrentPlayedSound = new List<AudioSource>();

	public static event Action VolumeChanged;

	/// <summary>
	/// Lowered to 0 and raised back to 1 around a track switch.
	/// </summary>
	private float m_MusicVolumeFadeMultiplier = 1;
	/// <summary>
	/// Lowered while a ducking sound effect plays; CancelDucking fades it back to 1.
	/// </summary>
	private float m_MusicVolumeDuckMultiplier = 1;
	private Coroutine m_musicEndEventCoroutine;

	private static AudioController m_instance;
	public static AudioController Instance { get { return m_instance; } }


	void OnEnable() {
		registerMessageHandler();
	}

	void OnDisable() {
		unregisterMessageHandler();
	}

	public float MxGetVolume(){
		return m_MusicVolume/100;
	}

	void MxSetVolume (float volume){
		// Takes a 0 to 1 fraction and stores a percentage, e.g. 0.5 becomes 50, then notifies
		// listeners and persists both volumes.
		m_MusicVolume = volume * 100;
		VolumeWasChanged();
		SaveVolumesToStorage();
        EtceteraAndroid.enableImmersiveMode(true);
	}

	void SfxSetVolume (float volume){
		m_SoundVolume = volume * 100;
		VolumeWasChanged();
		SaveVolumesToStorage();
        EtceteraAndroid.enableImmersiveMode(true);
	}

	public float SfxGetVolume(){
		return m_SoundVolume/100;
	}

	public void registerMessageHandler() {
		Messenger.AddListener<string> ("play sound", PlaySound); //calls PlaySound (string)
		Messenger.AddListener<string> ("play music", PlayMusic); //calls PlayMusic (string)
		Messenger.AddListener<string> ("switch music", SwitchMusic); //calls SwitchMusic (string)
		Messenger.AddListener<string> ("next music", PlayNextMusic); //calls PlayNextMusic (string)
		Messenger.AddListener<AudioGroup> ("random from group", PlayRandomMusic); //calls PlayRandomMusic (AudioGroup)
		Messenger.AddListener<float> ("mxSetVolume", MxSetVolume); //calls MxSetVolume (float)
		Messenger.AddListener<float> ("sfxSetVolume", SfxSetVolume); //calls SfxSetVolume (float)
		Messenger.MarkAsPermanent ("play sound");
		Messenger.MarkAsPermanent ("play music");
		Messenger.MarkAsPermanent ("switch music");
		Messenger.MarkAsPermanent ("next music");
		Messenger.MarkAsPermanent ("random from group");
		Messenger.MarkAsPermanent ("mxSetVolume");
		Messenger.MarkAsPermanent ("sfxSetVolume");
	}
	
	public void unregisterMessageHandler() {	
		// Any exception from a removal is swallowed so disabling does not fail, but the removals
		// after the throwing one are skipped.
		try {
			Messenger.RemoveListener<string> ("play sound", PlaySound);
			Messenger.RemoveListener<string> ("play music", PlayMusic);
			Messenger.RemoveListener<string> ("switch music", SwitchMusic);
			Messenger.RemoveListener<string> ("next music", PlayNextMusic);
			Messenger.RemoveListener<AudioGroup> ("random from group", PlayRandomMusic);
			Messenger.RemoveListener<float> ("mxSetVolume", MxSetVolume);
			Messenger.RemoveListener<float> ("sfxSetVolume", SfxSetVolume);
		} catch {

		}
	}

	private void Start() {
		LoadVolumesFromStorage ();
	}
	private void Awake() {
        // Only the first controller becomes Instance; later ones still survive scene loads but are
        // not reachable through it.
        if (m_instance == null) m_instance = this;
		DontDestroyOnLoad(this.gameObject);
	}

	private void PlaySound(string audioClipName) {
		Log.instance ().write ("AUDIO", "play sound", audioClipName);
		PlayItem(audioClipName, AudioType.Sound, m_SoundAudioItemList, m_CurrentPlayedSound);
	}

	private void PlayMusic(string audioClipName) {
		Log.instance ().write ("AUDIOCTR", string.Format ("play music {0}", audioClipName));
		// Once a music source exists this request is ignored, so changing tracks must go through
		// switch music.
		if (m_musicAudioPrefab == null) {
			Log.instance ().write ("AUDIO", "play music", audioClipName);
			PlayItem (audioClipName, AudioType.Music, m_MusicAudioItemList, m_CurrentPlayedMusic);
		}
	}

	private AudioItem GetRandomMusic(AudioGroup group) {
		int currentMusicPosition = GetCurrentMusicIndex ();

		// Candidates are the group's items minus the current track, unless nothing is playing or
		// the item allows repeats.
		IEnumerable<AudioItem> possibleAudioItems = m_MusicAudioItemList.Where(i => i.m_Group == group).Where(i => currentMusicPosition == -1 || i.m_CanBePlayedTwice || i != m_MusicAudioItemList[currentMusicPosition]);

		if (possibleAudioItems.Count() == 0) {
			Log.instance().writeError("AUDIOCTR", string.Format("no random track in group {0} found", group));
			return null;
		}	

		Dictionary<AudioItem, int> chances = new Dictionary<AudioItem, int> ();
		foreach (AudioItem audioItem in possibleAudioItems) {
			// Weights are truncated to int, so a chance of 2.7 counts as 2.
			chances[audioItem] = (int)audioItem.m_ChanceToBePlayed;
		}

		return RandomHelper.pickWeightedRandom<AudioItem>(chances);
	}

	private void PlayRandomMusic(AudioGroup group) {
		Log.instance().write("AUDIOCTR", string.Format("play random music from group {0}", group));
		AudioItem song = GetRandomMusic (group);
		if (song != null) {
			SwitchMusic (song.m_AudioName);
		} else {
			Log.instance().writeWarning("AUDIOCTR", "No music found in the " + group);
		}
	}

	private IEnumerator coFireEventShortlyBeforeMusicEnd(string audioClipName, float timeBeforeEnd) {
		AudioItem audioItem = GetAudioItem (audioClipName, m_MusicAudioItemList);

		if (audioItem != null) {
			float length = audioItem.m_AudioClip.length;
			// Waits until timeBeforeEnd seconds before the clip's end, e.g. 119 seconds for a 120
			// second clip with 1, then broadcasts musicNearlyFinished.
			yield return new WaitForSeconds (length - timeBeforeEnd);
			Messenger.Broadcast ("musicNearlyFinished");
		} else {
			Log.instance().writeError("AUDIOCTR", "could not find music clip " + audioClipName);
		}
		yield return null;
	}
	
	private void SwitchMusic(string audioClipName) {
		// fire an event just before the music ends
		if (m_musicEndEventCoroutine != null) {
			this.StopCoroutine (m_musicEndEventCoroutine);
		}
		m_musicEndEventCoroutine = this.StartCoroutine (coFireEventShortlyBeforeMusicEnd (audioClipName, 1));

		if (m_musicAudioPrefab != null) {
			StartCoroutine(SwitchMusicCoroutine(audioClipName));
		} else {
			PlayItem(audioClipName, AudioType.Music, m_MusicAudioItemList, m_CurrentPlayedMusic);
		}
	}

	private int GetCurrentMusicIndex() {
		if (m_musicAudioPrefab != null) {
			foreach (AudioItem item in m_MusicAudioItemList) {
				// Matches by clip, so the first list item using the current clip wins; -1 means no
				// music source or a clip not in the list.
				if (item.m_AudioClip == m_musicAudioPrefab.clip) {
					return m_MusicAudioItemList.IndexOf(item);
				}
			}
		}
		return -1;
	}

	private void PlayNextMusic(string empty) {
		int currentMusicPosition = GetCurrentMusicIndex ();
		if (currentMusicPosition != -1) {
			// Wraps to the start, e.g. with 3 tracks and index 2 the next is (2+1)%3 = 0; the
			// string argument is ignored and nothing happens while no music is known.
			int newIndex = (currentMusicPosition + 1) % m_MusicAudioItemList.Count;			
			SwitchMusic (m_MusicAudioItemList [newIndex].m_AudioName);
		}
	}

	IEnumerator SwitchMusicCoroutine(string audioClipName) {
		AudioItem item = GetAudioItem(audioClipName, m_MusicAudioItemList);
		bool oldAndNewClipAreSame = m_musicAudioPrefab.clip == item.m_AudioClip;
				
		// The transition clip plays only when the track actually changes, after its own delay,
		// alongside the fade.
		if (item.m_FadeClip != null && !oldAndNewClipAreSame) {
			// fading source clip
			StartCoroutine(PlayClip(item.m_FadeClip, item.m_FadeClipTimeToPlay));
		}
		// Fading out first makes the clip swap happen at zero music volume; an unchanged clip is
		// still faded out and restarted.
		yield return StartCoroutine(FadeMusicFadeMultiplier(1, 0, item.m_FadeTime));
		
		// switching clip
		m_musicAudioPrefab.clip = item.m_AudioClip;
		m_musicAudioPrefab.Play ();
		
		yield return StartCoroutine(FadeMusicFadeMultiplier(0, 1, item.m_FadeTime));
	}

	private void PlayItem(string audioClipName, AudioType type, List<AudioItem> audioItemList, List<AudioSource> audioSourceList) {
		Log.instance ().write ("AUDIOCTR", string.Format ("play item {0} type {1}", audioClipName, type));
		AudioSource source = InstantiateAudioObject(GetAudioItem(audioClipName, audioItemList), type);

		if (source != null) {
			source.Play();
		} else {
			Log.instance().writeWarning("AUDIOCTR", "Audio source is null!");
		}
	}

	IEnumerator PlayClip(AudioClip clip, float delay) {
		Log.instance ().write ("AUDIOCTR", string.Format ("play clip {0} delay {1}", clip.name, delay));
		yield return new WaitForSeconds(delay);
		
		// A fresh prefab clone at sound volume, destroyed once the clip length has elapsed.
		AudioSource source = (AudioSource) Instantiate(m_AudioObject);
		DontDestroyOnLoad(source.gameObject);
		source.clip = clip;
		source.volume = CalculateVolume(m_SoundVolume);
		source.Play();
		Destroy(source.gameObject, source.clip.length);
		yield return null;
	}
	
	public IEnumerator FadeMusicDuckMultiplier(float from, float to, float duration) {
		float startTime = Time.time;
		m_MusicVolumeDuckMultiplier = from;
		while (Time.time - startTime < duration) {
			// Linear over time, e.g. from 1 to 0.3 over 2 seconds gives 0.65 after 1 second.
			m_MusicVolumeDuckMultiplier = Mathf.Lerp(from, to, (Time.time - startTime)/duration);
			VolumeWasChanged ();
			yield return null;
		}
		m_MusicVolumeDuckMultiplier = to;
		yield return null;
	}
	
	public IEnumerator FadeMusicFadeMultiplier(float from, float to, float duration) {
		float startTime = Time.time;
		m_MusicVolumeFadeMultiplier = from;
		while (Time.time - startTime < duration) {
			m_MusicVolumeFadeMultiplier = Mathf.Lerp(from, to, (Time.time - startTime)/duration);
			VolumeWasChanged ();
			yield return null;
		}
		m_MusicVolumeFadeMultiplier = to;
		yield return null;
	}

	private AudioItem GetAudioItem(string name, List<AudioItem> list) {
		foreach (AudioItem item in list) {
			if (name == item.m_AudioName) { 
				return item;
			}
		}
		return null;
	}
	
	private float GetAudioVolume(AudioType type){
		if (type == AudioType.Music) {
			return CalculateVolume(m_MusicVolume);
		} else if (type == AudioType.Sound) {
			return CalculateVolume(m_SoundVolume);
		} else {
			return m_GlobalVolume;
		}
	}
	
	private AudioSource InstantiateAudioObject(AudioItem item, AudioType type) {
		if (item != null && item.m_AudioClip != null) {
			if (m_AudioObject != null) {
				AudioSource source = (AudioSource)Instantiate(m_AudioObject);
				DontDestroyOnLoad(source.gameObject);
				source.clip = item.m_AudioClip;
				// Volume is set once from the current percentages; the music fade and duck
				// multipliers are not included here.
				source.volume = GetAudioVolume(type);
				source.loop = item.m_Loop;
				if (type == AudioType.Music) {
					// store first instantiated source(music player)
					if (m_musicAudioPrefab == null) {
						// Only the first music source is kept as the music player.
						m_musicAudioPrefab = source;
					}
					
					source.gameObject.name = "Music";
					source.gameObject.AddComponent<MusicAudioItem>();
				} else if (type == AudioType.Sound) {
					source.gameObject.name = "SFX_" + source.clip.name;
					source.gameObject.AddComponent<SoundAudioItem>();
					SoundAudioItem sap = source.gameObject.GetComponent<SoundAudioItem>();
					
					if (source.loop == false) {
						// Non-looping effects remove themselves after one play; looping ones are
						// not scheduled for removal here.
						GameObject.Destroy(source.gameObject, source.clip.length);
					}
					
					if (item.m_Ducking) {
						sap.m_Ducking = true;
						sap.m_FadeDuration = item.m_FadeWhileDucking;
						// Ducks music from full to the item's percentage, e.g. m_PercentOfDucking
						// 30 gives a multiplier of 0.3, over m_FadeWhileDucking seconds.
						StartCoroutine(FadeMusicDuckMultiplier(1, item.m_PercentOfDucking/100, sap.m_FadeDuration));
					}
				}
				return source;
			} else {
				Log.instance().writeWarning("AUDIOCTR", "m_AudioObject is null! Missing prefab reference?");
				return null;
			}
		} else {
			Log.instance().writeWarning("AUDIOCTR", "Item in instance is null! Maybe the playlist is empty?");
			return null;
		}
	}
	
	public float CalculateSoundVolume() {
		return CalculateVolume (m_SoundVolume);
	}

	public float CalculateMusicVolume() {
		// Unlike GetAudioVolume, this includes both multipliers, e.g. global 100, music 80, fade 1
		// and duck 0.5 give 0.4.
		return CalculateVolume (m_MusicVolume) * m_MusicVolumeFadeMultiplier * m_MusicVolumeDuckMultiplier;
	}
	
	private float CalculateVolume (float volume) {
		// Combines two percentages into a 0 to 1 value, e.g. global 50 and volume 80 give 0.5 * 80
		// = 40, then 0.4.
		volume = m_GlobalVolume/100 * volume;	
		return volume /100;
	}

	public void VolumeWasChanged() {
		if (VolumeChanged != null) {
			VolumeChanged ();
		}
	}

	public float RemainingMusicPlayTime() {
		if (m_musicAudioPrefab == null || m_musicAudioPrefab.clip == null) {
			// Throws instead of returning a value when no music source or clip exists.
			throw new System.Exception ("no music track is playing right now");
		}
		float clipTime = m_musicAudioPrefab.clip.length;
		float currentTime = m_musicAudioPrefab.time;
		return clipTime - currentTime;
	}

	public void CancelDucking(float fadeDuration) {
		// Starts from the current duck value so a partly applied duck fades back to 1 without a
		// jump.
		StartCoroutine (FadeMusicDuckMultiplier (m_MusicVolumeDuckMultiplier, 1, fadeDuration));
	}

	public float GetVolume (VolumeType type) {
		if (type == VolumeType.SFX) {
			// Returns the stored percentage as a 0 to 1 fraction, the scale MxSetVolume and
			// SfxSetVolume accept.
			return m_SoundVolume/100;
		} else {
			return m_MusicVolume/100;
		}
	}

	private void LoadVolumesFromStorage() {
		// Missing keys default to 100 percent; the keys match SaveVolumesToStorage.
		m_MusicVolume = StorageManager.getInstance ().getFloatValueWithDefault ("mxVolume", 100);
		m_SoundVolume = StorageManager.getInstance ().getFloatValueWithDefault ("sfxVolume", 100);
	}

	private void SaveVolumesToStorage() {
		StorageManager.getInstance ().setFloatValue ("mxVolume", m_MusicVolume);
		StorageManager.getInstance ().setFloatValue ("sfxVolume", m_SoundVolume);
	}
}
