/** @brief names derived from the achievement ids ("ACHIEVEMENT_ID_<NAME>") */
public static class AchievementDefines
{
    public const string ID_PREFIX = "ACHIEVEMENT_ID_";

    /** @brief the part of a text key that names the achievement: "ACHIEVEMENT_ID_WIN_AI_EASY" gives "win_ai_easy" */
    public static string GetLocaPart(string identifier)
    {
        string name = identifier.StartsWith(ID_PREFIX) ? identifier.Substring(ID_PREFIX.Length) : identifier;
        return name.ToLowerInvariant();
    }
}

/** @brief the progress of each achievement already posted for a player, kept in the player's storage */
public static class AchievementLoadedData
{
    private static string key(string identifier)
    {
        return "achievement_" + AchievementDefines.GetLocaPart(identifier);
    }

    public static bool isBiggerThanStored(string gcId, string identifier, float percentage)
    {
        var storage = PlayerStorage.getByGcId(gcId);
        return !storage.hasValue(key(identifier)) || percentage > storage.getFloatValue(key(identifier));
    }

    public static void store(string gcId, string identifier, float percentage)
    {
        PlayerStorage.getByGcId(gcId).setFloatValue(key(identifier), percentage);
    }
}
