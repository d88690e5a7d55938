using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObleNia.GameCenter
{
    public class GameCenter
    {
        public enum Result
        {
            Success,
            Fail,
            NoInternetConnection,
            Cancel
        }

        public enum Platform
        {
            Unknown,
            Android,
            IOS
        }

        #region Events

        public static event Action<Result> OnAuthenticateEndEvent;
        [Obsolete("Используется только для разработки и тестирования")]
        public static event Action<Result> OnLeaderboardResetEvent;
        public static event Action<Result, string, long> OnLeaderboardSyncedEvent;
        public static event Action<Result, string, long> OnScoreSubmittedEvent;
        public static event Action<Result> OnAchievementsSyncedEvent;
        public static event Action<Result, string, int> OnAchievementProgressEvent;
        [Obsolete("Используется только для разработки и тестирования")]
        public static event Action<Result> OnAchievementResetEvent;

        #endregion

        private static GameCenter _instance;
        private static IGameCenterPlatform _gcPlatform;

        public static bool VerifyConnection { get { return (Application.internetReachability != NetworkReachability.NotReachable); } }
        public static Platform CurrentPlatform { get { return _gcPlatform == null ? Platform.Unknown : _gcPlatform.Platform; } }
        public static bool IsAuthenticated { get { return _gcPlatform != null && _gcPlatform.IsAuthenticated; } }
        public static IList<IAchievement> Achievements { get { return _gcPlatform == null ? null : _gcPlatform.Achievements; } }

        //----------------------------------------
        // Methods
        //----------------------------------------
        public static void Initialize()
        {
            if (_instance != null)
            {
                Debug.LogErrorFormat("GameCenter: Re-initialize!");
                return;
            }

            _instance = new GameCenter();

            #region Select GC Platform

#if UNITY_ANDROID
            _gcPlatform = new GameCenterAndroid(_instance);
#endif

            #endregion

            if (_gcPlatform != null)
            {
                _gcPlatform.Initialize();
            }
        }

        public static void Authenticate()
        {
            if (_gcPlatform != null && !_gcPlatform.IsAuthenticated)
            {
                _gcPlatform.Authenticate();
            }
        }

        public static void RegisterLeaderboard(string leaderboardId)
        {
            if (_gcPlatform != null)
            {
                _gcPlatform.RegisterLeaderboard(leaderboardId);
            }
        }

        [Obsolete("Используется только для разработки и тестирования")]
        public static void ResetLeaderboards()
        {
            if (_gcPlatform != null)
            {
                _gcPlatform.ResetLeaderboards();
            }
        }

        public static void SyncLeaderboard(string leaderboardName)
        {
            if (_gcPlatform != null)
            {
                _gcPlatform.SyncLeaderboard(leaderboardName);
            }
        }

        public static bool ShowLeaderboard(string leaderboardName)
        {
            return (_gcPlatform != null && _gcPlatform.ShowLeaderboard(leaderboardName));
        }

        public static void ReportScore(long hiScore, string leaderboardName)
        {
            if (_gcPlatform != null)
            {
                _gcPlatform.ReportScore(hiScore, leaderboardName);
            }
        }

        public static long GetScore(string leaderboardName)
        {
            return _gcPlatform == null ? -1 : _gcPlatform.GetScore(leaderboardName);
        }

        public static void RegisterAchievement(string achievementId, string title, string description, int progress)
        {
            if (_gcPlatform != null)
            {
                _gcPlatform.RegisterAchievement(achievementId, title, description, progress);
            }
        }

        [Obsolete("Используется только для разработки и тестирования")]
        public static void ResetAchievements()
        {
            if (_gcPlatform != null)
            {
                _gcPlatform.ResetAchievements();
            }
        }

        public static void SyncAchievements()
        {
            if (_gcPlatform != null)
            {
                _gcPlatform.SyncAchievements();
            }
        }

        public static bool ShowAchievements()
        {
            return (_gcPlatform != null && _gcPlatform.ShowAchievements());
        }

        public static void ReportAchievementProgress(string achievementId, int progress)
        {
            if (_gcPlatform != null)
            {
                _gcPlatform.ReportAchievementProgress(achievementId, progress);
            }
        }

        public static void ReportAchievement(string achievementId)
        {
            if (_gcPlatform != null)
            {
                _gcPlatform.ReportAchievement(achievementId);
            }
        }

        public static int GetAchievementProgress(string achievementId)
        {
            return _gcPlatform == null ? -1 : _gcPlatform.GetAchievementProgress(achievementId);
        }

        //----------------------------------------
        // Callbacks
        //----------------------------------------
        internal void OnAuthenticateEndCallback(Result result)
        {
            Debug.LogFormat("GameCenter: OnAuthenticateEndCallback {0}", result);

            if (OnAuthenticateEndEvent != null)
            {
                OnAuthenticateEndEvent(result);
            }
        }

        [Obsolete]
        internal void OnLeaderboardResetCallback(Result result)
        {
            if (OnLeaderboardResetEvent != null)
            {
                OnLeaderboardResetEvent(result);
            }
        }

        internal void OnLeaderboardSyncedCallback(Result result, string id, long score)
        {
            Debug.LogFormat("GameCenter: OnLeaderboardSyncedCallback {0} {1} {2}", result, id, score);

            if (OnLeaderboardSyncedEvent != null)
            {
                OnLeaderboardSyncedEvent(result, id, score);
            }
        }

        internal void OnScoreSubmittedCallback(Result result, string leaderboardId, long hiScore)
        {
            Debug.LogFormat("GameCenter: OnScoreSubmittedCallback {0} {1} {2}", result, leaderboardId, hiScore);

            if (OnScoreSubmittedEvent != null)
            {
                OnScoreSubmittedEvent(result, leaderboardId, hiScore);
            }
        }

        internal void OnAchievementsSyncedCallback(Result result)
        {
            Debug.LogFormat("GameCenter: OnAchievementsSyncedCallback {0}", result);

            if (OnAchievementsSyncedEvent != null)
            {
                OnAchievementsSyncedEvent(result);
            }
        }

        internal void OnAchievementProgressCallback(Result result, string achievementId, int progress)
        {
            Debug.LogFormat("GameCenter: AchievementProgress {0} {1} {2}", result, achievementId, progress);

            if (OnAchievementProgressEvent != null)
            {
                OnAchievementProgressEvent(result, achievementId, progress);
            }
        }

        [Obsolete]
        internal void OnAchievementResetCallback(Result result)
        {
            if (OnAchievementResetEvent != null)
            {
                OnAchievementResetEvent(result);
            }
        }
    }
}
