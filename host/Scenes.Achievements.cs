// The achievement banner of the game screen: it comes in at the top of the screen with the achievement's text
// (AchievementPopup) and goes away again, behind the camera; the host prints each text as it comes in, as
// "[achievement] TEXT".
using System;
using UnityEngine;

public static partial class Scenes
{
    static void AchievementBanner()
    {
        var banner = Make("AchievementPopup");
        var slide = banner.AddComponent<PositionPingPong>();
        slide.basePosition = new Vector3(0, 200, -200);
        slide.awayPosition = new Vector3(0, 200, -1000);
        var popup = banner.AddComponent<AchievementPopup>();
        popup.background = Make("background", banner.transform);
        popup.text = MakeText("text", banner.transform, 0, 0);
        banner.AddComponent<AchievementBannerPrinter>();
    }
}

/// Prints the banner's text each time the banner comes in.
public class AchievementBannerPrinter : MonoBehaviour
{
    bool shown;

    void Update()
    {
        bool atBase = GetComponent<PositionPingPong>().isAtBase();
        if (atBase && !shown)
        {
            Console.WriteLine("[achievement] " + GetComponent<AchievementPopup>().text.text);
        }
        shown = atBase;
    }
}
