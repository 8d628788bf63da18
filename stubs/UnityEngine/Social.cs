// Stand-in for Unity's game centre API (UnityEngine.Social): a local user that signs in; reported scores
// and achievements are kept; the views show nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class LocalUser
    {
        public bool authenticated;

        /// <summary>
        /// Marks the user signed in and reports success at once, within the call, unlike Unity,
        /// which asks the active social platform.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            callback?.Invoke(true);
        }
    }

    public static class Social
    {
        public static readonly LocalUser localUser = new LocalUser();
        public static readonly Dictionary<string, long> scores = new Dictionary<string, long>();
        public static readonly Dictionary<string, double> achievements = new Dictionary<string, double>();
        public static int viewsShown;

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            scores[board] = score;
            callback?.Invoke(true);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            achievements[achievementID] = progress;
            callback?.Invoke(true);
        }

        /// <summary>
        /// Only counts the call, where Unity opens the platform's leaderboard view.
        /// </summary>
        public static void ShowLeaderboardUI() { viewsShown++; }
        public static void ShowAchievementsUI() { viewsShown++; }
    }
}
