// Stand-in for Google Play Games' game services as GSP's status provider: the signed-in player, leaderboards and
// achievements. There is no Google account here: the player comes from the settings, $SANJUAN_PLAYER_ID (letters,
// digits, '.', '_', '-'; default "player1") and $SANJUAN_PLAYER_NAME (default "Player"), and signs in in the frame
// after Init. The player's leaderboard scores and achievement progress are kept in
// Application.persistentDataPath/gsp-<player id>.json, so they survive a restart. A leaderboard keeps each player's
// best score, as Google Play's do; achievement progress (percent, 0 to 100) only goes up.
// Other players' files in the same folder make up the rest of the leaderboards (ShowLeaderboards, LoadLeaderboard,
// RetrieveScoresForPlayerId). Show* print to standard output. Every event is raised on the main thread in a later frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace GPG
{
    public class Status
    {
        private const string DefaultPlayerId = "player1";
        private const string DefaultPlayerName = "Player";

        private PlayerRecord record;
        private bool signInPending;

        public bool IsAvailable { get; private set; }
        /// The signed-in player's id; null while nobody is signed in.
        public string PlayerID { get { return IsAvailable ? record.PlayerId : null; } }
        /// The signed-in player's name; null while nobody is signed in.
        public string PlayerName { get { return IsAvailable ? record.PlayerName : null; } }

        public event Action PlayerAuthenticationSucceededEvt;
        public event Action<string> PlayerAuthenticationFailedEvt;
        public event Action PlayerLoggedOutEvt;
        public event Action<IEnumerable<LeaderboardWrapper>> LeaderboardsLoadedEvt;
        /// SubmitScore stored the score; the argument is the leaderboard id.
        public event Action<string> ReportScoresFinishedEvt;
        /// SubmitScore failed; the argument says why.
        public event Action<string> ReportScoresFailedEvt;
        public event Action<IEnumerable<ScoreWrapper>> ScoresForPlayerIdLoadedEvt;
        public event Action<string> RetrieveScoresForPlayerIdFailedEvt;
        /// ReportAchievement stored the progress; the argument is the achievement id.
        public event Action<string> ReportAchievementFinishedEvt;
        /// ReportAchievement failed; the argument says why.
        public event Action<string> ReportAchievementFailedEvt;
        /// LoadAchievements: the signed-in player's achievements with progress.
        public event Action<IEnumerable<AchievementWrapper>> AchievementsLoadedEvt;
        public event Action<string> LoadAchievementsFailedEvt;

        // ---- sign-in ----

        /// Signs in in a later frame (again, if already signed in: the success events are raised once more).
        internal void SignIn()
        {
            GSP.EnsurePump();
            if (signInPending) return;
            signInPending = true;
            GSP.Post(CompleteSignIn);
        }

        /// Signs in again if nobody is signed in.
        public void Reconnect()
        {
            if (!IsAvailable) SignIn();
        }

        private void CompleteSignIn()
        {
            signInPending = false;
            if (!IsAvailable)
            {
                string id = Setting("SANJUAN_PLAYER_ID", DefaultPlayerId);
                string name = Setting("SANJUAN_PLAYER_NAME", DefaultPlayerName);
                if (!IsValidPlayerId(id))
                {
                    Debug.LogError("GSP: cannot sign in: the player id \"" + id + "\" may only have letters, digits, '.', '_' and '-'");
                    GSP.Raise(PlayerAuthenticationFailedEvt, "invalid player id: " + id);
                    return;
                }
                record = Load(id) ?? new PlayerRecord { PlayerId = id };
                record.PlayerName = name;
                IsAvailable = true;
                Debug.Log("GSP: signed in as " + name + " (" + id + ")");
            }
            GPGManager.RaiseAuthenticationSucceeded(record.PlayerId);
            GSP.Raise(PlayerAuthenticationSucceededEvt);
        }

        private static string Setting(string variable, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
        }

        internal static bool IsValidPlayerId(string id)
        {
            return !string.IsNullOrEmpty(id) && id.Length <= 64 && id[0] != '.'
                && id.All(c => c < 128 && (char.IsLetterOrDigit(c) || c == '.' || c == '_' || c == '-'));
        }

        // ---- leaderboards ----

        /// Keeps the score if it beats the player's best on that leaderboard; ReportScoresFinishedEvt either way.
        public void SubmitScore(string leaderboardId, long score)
        {
            string error = !IsAvailable ? "not signed in" : string.IsNullOrEmpty(leaderboardId) ? "no leaderboard id" : null;
            if (error == null)
            {
                if (!record.Leaderboards.TryGetValue(leaderboardId, out long best) || score > best)
                {
                    record.Leaderboards[leaderboardId] = score;
                    error = Save();
                }
            }
            if (error == null) Later(() => GSP.Raise(ReportScoresFinishedEvt, leaderboardId));
            else Later(() => GSP.Raise(ReportScoresFailedEvt, "score " + score + " for " + leaderboardId + ": " + error));
        }

        /// The player's score on that leaderboard (every leaderboard if the id is null or empty); none if there is none yet.
        public void RetrieveScoresForPlayerId(string playerId, string leaderboardId)
        {
            if (!IsAvailable || !IsValidPlayerId(playerId))
            {
                string error = !IsAvailable ? "not signed in" : "unknown player id: " + playerId;
                Later(() => GSP.Raise(RetrieveScoresForPlayerIdFailedEvt, error));
                return;
            }
            PlayerRecord owner = playerId == record.PlayerId ? record : Load(playerId);
            var scores = new List<ScoreWrapper>();
            if (owner != null)
            {
                foreach (KeyValuePair<string, long> entry in owner.Leaderboards.OrderBy(e => e.Key, StringComparer.Ordinal))
                {
                    if (string.IsNullOrEmpty(leaderboardId) || entry.Key == leaderboardId)
                        scores.Add(new ScoreWrapper { PlayerId = owner.PlayerId, Category = entry.Key, Value = entry.Value });
                }
            }
            Later(() => GSP.Raise<IEnumerable<ScoreWrapper>>(ScoresForPlayerIdLoadedEvt, scores));
        }

        /// The leaderboards that have scores (LeaderboardsLoadedEvt).
        public void LoadLeaderboard()
        {
            if (!IsAvailable)
            {
                Debug.LogWarning("GSP: LoadLeaderboard: not signed in");
                return;
            }
            List<LeaderboardWrapper> boards = Leaderboards().Select(b => new LeaderboardWrapper { Identifier = b.Key }).ToList();
            Later(() => GSP.Raise<IEnumerable<LeaderboardWrapper>>(LeaderboardsLoadedEvt, boards));
        }

        /// Prints every leaderboard with its players, best first.
        public void ShowLeaderboards()
        {
            var text = new StringBuilder();
            if (!IsAvailable) text.AppendLine("Leaderboards: not signed in");
            else
            {
                text.AppendLine("Leaderboards (signed in as " + record.PlayerName + ", " + record.PlayerId + "):");
                List<KeyValuePair<string, List<PlayerRecord>>> boards = Leaderboards();
                if (boards.Count == 0) text.AppendLine("  no scores yet");
                foreach (KeyValuePair<string, List<PlayerRecord>> board in boards)
                {
                    text.AppendLine("  " + board.Key);
                    int rank = 1;
                    foreach (PlayerRecord p in board.Value.OrderByDescending(p => p.Leaderboards[board.Key]).ThenBy(p => p.PlayerId, StringComparer.Ordinal))
                        text.AppendLine("    " + rank++ + ". " + p.PlayerName + " (" + p.PlayerId + ")  " + p.Leaderboards[board.Key]);
                }
            }
            Console.Write(text.ToString());
        }

        /// Each leaderboard with the players that have a score on it: the signed-in player and the other files here.
        private List<KeyValuePair<string, List<PlayerRecord>>> Leaderboards()
        {
            var players = new List<PlayerRecord> { record };
            foreach (string file in Directory.GetFiles(Application.persistentDataPath, "gsp-*.json"))
            {
                string id = Path.GetFileNameWithoutExtension(file).Substring(4);
                if (id != record.PlayerId && IsValidPlayerId(id))
                {
                    PlayerRecord other = Load(id);
                    if (other != null) players.Add(other);
                }
            }
            return players.SelectMany(p => p.Leaderboards.Keys).Distinct().OrderBy(k => k, StringComparer.Ordinal)
                .Select(k => new KeyValuePair<string, List<PlayerRecord>>(k, players.Where(p => p.Leaderboards.ContainsKey(k)).ToList()))
                .ToList();
        }

        // ---- achievements ----

        /// Keeps the progress (percent, clamped to 0..100) if it is more than the stored one; ReportAchievementFinishedEvt either way.
        public void ReportAchievement(string achievementId, float percentComplete)
        {
            string error = !IsAvailable ? "not signed in" : string.IsNullOrEmpty(achievementId) ? "no achievement id"
                : float.IsNaN(percentComplete) ? "percent is not a number" : null;
            if (error == null)
            {
                float percent = Math.Max(0f, Math.Min(100f, percentComplete));
                if (!record.Achievements.TryGetValue(achievementId, out float stored) || percent > stored)
                {
                    record.Achievements[achievementId] = percent;
                    error = Save();
                }
            }
            if (error == null) Later(() => GSP.Raise(ReportAchievementFinishedEvt, achievementId));
            else Later(() => GSP.Raise(ReportAchievementFailedEvt, "achievement " + achievementId + ": " + error));
        }

        /// The signed-in player's achievements that have progress (AchievementsLoadedEvt).
        public void LoadAchievements()
        {
            if (!IsAvailable)
            {
                Later(() => GSP.Raise(LoadAchievementsFailedEvt, "not signed in"));
                return;
            }
            List<AchievementWrapper> list = record.Achievements.OrderBy(a => a.Key, StringComparer.Ordinal)
                .Select(a => new AchievementWrapper { Identifier = a.Key, PercentComplete = a.Value }).ToList();
            Later(() => GSP.Raise<IEnumerable<AchievementWrapper>>(AchievementsLoadedEvt, list));
        }

        /// Prints the signed-in player's achievements with their progress.
        public void ShowAchievements()
        {
            var text = new StringBuilder();
            if (!IsAvailable) text.AppendLine("Achievements: not signed in");
            else
            {
                text.AppendLine("Achievements of " + record.PlayerName + " (" + record.PlayerId + "):");
                if (record.Achievements.Count == 0) text.AppendLine("  none yet");
                foreach (KeyValuePair<string, float> a in record.Achievements.OrderBy(a => a.Key, StringComparer.Ordinal))
                    text.AppendLine("  " + a.Key + "  " + a.Value.ToString("0.#", CultureInfo.InvariantCulture) + "%" + (a.Value >= 100f ? " unlocked" : ""));
            }
            Console.Write(text.ToString());
        }

        // ---- the file ----

        private static void Later(Action action)
        {
            GSP.EnsurePump();
            GSP.Post(action);
        }

        private static string FileOf(string playerId)
        {
            return Path.Combine(Application.persistentDataPath, "gsp-" + playerId + ".json");
        }

        /// The player's file, or null if there is none (or it cannot be read).
        private static PlayerRecord Load(string playerId)
        {
            string path = FileOf(playerId);
            if (!File.Exists(path)) return null;
            try
            {
                PlayerRecord r = JsonSerializer.Deserialize<PlayerRecord>(File.ReadAllText(path));
                if (r == null) return null;
                r.PlayerId = playerId;
                r.PlayerName = r.PlayerName ?? playerId;
                r.Leaderboards = r.Leaderboards ?? new Dictionary<string, long>();
                r.Achievements = r.Achievements ?? new Dictionary<string, float>();
                return r;
            }
            catch (Exception e) when (e is IOException || e is JsonException || e is UnauthorizedAccessException)
            {
                Debug.LogError("GSP: cannot read " + path + ": " + e.Message);
                return null;
            }
        }

        /// Writes the signed-in player's file; returns the error, or null.
        private string Save()
        {
            string path = FileOf(record.PlayerId);
            try
            {
                string temp = path + ".tmp";
                File.WriteAllText(temp, JsonSerializer.Serialize(record, new JsonSerializerOptions { WriteIndented = true }));
                File.Move(temp, path, true);
                return null;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Debug.LogError("GSP: cannot write " + path + ": " + e.Message);
                return "cannot write " + path + ": " + e.Message;
            }
        }
    }

    /// What gsp-<player id>.json holds.
    internal sealed class PlayerRecord
    {
        public string PlayerId { get; set; }
        public string PlayerName { get; set; }
        public Dictionary<string, long> Leaderboards { get; set; } = new Dictionary<string, long>();
        public Dictionary<string, float> Achievements { get; set; } = new Dictionary<string, float>();
    }
}

/// A leaderboard that has scores.
public class LeaderboardWrapper
{
    public string Identifier { get; set; }
    public override string ToString() { return Identifier; }
}

/// A player's score on a leaderboard (Category is the leaderboard id).
public class ScoreWrapper
{
    public string PlayerId { get; set; }
    public string Category { get; set; }
    public long Value { get; set; }
    public override string ToString() { return Category + ": " + PlayerId + " " + Value; }
}

/// An achievement with the player's progress in percent (0 to 100).
public class AchievementWrapper
{
    public string Identifier { get; set; }
    public float PercentComplete { get; set; }
    public override string ToString() { return Identifier + " " + PercentComplete.ToString(CultureInfo.InvariantCulture) + "%"; }
}
