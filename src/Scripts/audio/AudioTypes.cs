using UnityEngine;

/** @brief what an audio item is: a sound effect or music */
public enum AudioType
{
    Unknown,
    Sound,
    Music,
}

/** @brief the groups music is picked from: 1-3 in a game by its progress, 4 the main menu, 5 the end screen */
public enum AudioGroup
{
    Group_1,
    Group_2,
    Group_3,
    Group_4,
    Group_5,
}

/** @brief marks the audio object that plays a sound effect, and whether it ducks the music */
public class SoundAudioItem : MonoBehaviour
{
    public bool m_Ducking;
    public float m_FadeDuration { get; set; }

    private void OnDestroy()
    {
        if (m_Ducking && AudioController.Instance != null)
        {
            AudioController.Instance.CancelDucking(m_FadeDuration);
        }
    }
}

/** @brief marks the audio object that plays the music, and keeps its volume at the music's volume */
public class MusicAudioItem : MonoBehaviour
{
    private void Update()
    {
        GetComponent<AudioSource>().volume = AudioController.Instance.CalculateMusicVolume();
    }
}
