// Stand-in for Prime31's Etcetera plugin for Android (a device plugin): immersive mode and the review prompt.
// There is no device: the immersive flag is only kept, and a review prompt is printed to standard output.
// askForReview counts the program's launches in a file beside the game's data and prompts once enough have passed
// (the hours between prompts are not kept).
using System;
using System.IO;

public static class EtceteraAndroid
{
    private static string[] buttonTitles = { "Remind me later", "Don't ask again", "Rate it now" };

    public static bool isImmersiveModeEnabled { get; private set; }

    public static void enableImmersiveMode(bool enable)
    {
        isImmersiveModeEnabled = enable;
    }

    public static void askForReviewSetButtonTitles(string remindMeLaterTitle, string dontAskAgainTitle, string rateItTitle)
    {
        buttonTitles = new[] { remindMeLaterTitle, dontAskAgainTitle, rateItTitle };
    }

    private static string launchFile
    {
        get { return Path.Combine(UnityEngine.Application.persistentDataPath, "review_launches.txt"); }
    }

    public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message, bool isAmazonAppStore)
    {
        int launches = File.Exists(launchFile) ? int.Parse(File.ReadAllText(launchFile)) : 0;
        launches++;
        File.WriteAllText(launchFile, launches.ToString());
        if (launches == launchesUntilPrompt)
        {
            askForReviewNow(title, message, isAmazonAppStore);
        }
    }

    public static void resetAskForReview()
    {
        File.Delete(launchFile);
    }

    public static void askForReviewNow(string title, string message, bool isAmazonAppStore)
    {
        Console.WriteLine("[review] {0}: {1} [{2}] [{3}] [{4}]", title, message, buttonTitles[0], buttonTitles[1], buttonTitles[2]);
    }
}
