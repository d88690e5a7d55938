/*
 * Internal per-platform game center contract covering initialization, authentication, leaderboards
 * and achievements, where both leaderboards and achievements are addressed by string ids.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObleNia.GameCenter
{
    interface IGameCenterPlatform
    {
        GameCenter.Platform Platform { get; }

        void Initialize();
        bool IsAuthenticated { get; }
        IList<IAchievement> Achievements { get; }

        void Authenticate();
        void RegisterLeaderboard(string id);
        void ResetLeaderboards();
        void SyncLeaderboard(string leaderboardId);
        bool ShowLeaderboard(string leaderboardId);
        /// <summary>
        /// Scores are long integers reported against a leaderboard id and read back through
        /// GetScore.
        /// </summary>
        void ReportScore(long hiScore, string leaderboardId);
        long GetScore(string leaderboardId);

        /// <summary>
        /// Each achievement is registered with an id, title, description and starting integer
        /// progress.
        /// </summary>
        void RegisterAchievement(string id, string title, string description, int progress);
        void ResetAchievements();
        void SyncAchievements();
        bool ShowAchievements();
        void ReportAchievementProgress(string id, int progress);
        void ReportAchievement(string id);
        int GetAchievementProgress(string id);
    }
}
