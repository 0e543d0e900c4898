using UnityEngine;

/** @brief the credits screen: having watched the credits earns their achievement */
public class CreditsScreen : MonoBehaviour
{
    private void Start()
    {
        AchievementValues.instance().watchedCredits();
    }
}
