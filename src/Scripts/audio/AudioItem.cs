/*
 * ScriptableObject holding the settings for one sound: clip, volume, looping, fading, ducking and
 * play chance, plus a runtime IsPlaying flag.
 */
using UnityEngine;

public class AudioItem : ScriptableObject {
	public AudioType m_AudioType;

	public bool m_FadeMusic;
	public float m_FadeTime;
	public AudioClip m_FadeClip;
	public float m_FadeClipTimeToPlay;

	public float m_ChanceToBePlayed;
	public bool m_CanBePlayedTwice;
	public AudioGroup m_Group;

	public bool m_Loop;
	public bool m_LoopInfinite;
	public int m_LoopTimes;

	public float m_Volume;

	public string m_AudioName;

	public AudioClip m_AudioClip;

	public bool m_Ducking;
	public float m_PercentOfDucking;
	public float m_FadeWhileDucking;
	public float m_SavedMusicVolume;

	/// <summary>
	/// Fields not set here keep their C# defaults (0, false, null).
	/// </summary>
	public AudioItem () {
		m_AudioName = "unnamed";
		m_AudioType = AudioType.Unknown;
		m_AudioClip = null;
	}
	
	public bool IsPlaying {get; set;}
	
}
