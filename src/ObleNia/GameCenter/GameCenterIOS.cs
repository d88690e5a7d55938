/*
 * Implements the iOS platform layer of the game-center wrapper on top of GameCenterManager. It
 * keeps a local record of the best score per registered leaderboard and the progress per
 * registered achievement, saves that record in PlayerPrefs under the authenticated player's id,
 * and reconciles it with Game Center by keeping whichever side is higher. Most public calls check
 * authentication and GameCenter.VerifyConnection, update the local record first, then start a
 * plugin request and subscribe a private handler to the matching GameCenterManager event.
 * Outcomes, including early exits, go back through GameCenter callbacks carrying a
 * GameCenter.Result. Initialize must run before Authenticate, because the player used for the
 * PlayerPrefs keys is captured only in OnAuthFinished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObleNia.GameCenter
{
    internal class GameCenterIOS : IGameCenterPlatform
    {
        #region Private fields

        private readonly GameCenter _gameCenter;

        /// <summary>
        /// Best known score per leaderboard id; each registered id starts at 0.
        /// </summary>
        private readonly Dictionary<string, long> _leaderboardsMap;
        /// <summary>
        /// _achievementsMap and _achievementsList hold the same Achievement objects: the map gives
        /// lookup by id, and the list keeps registration order for Achievements and for the saved
        /// string.
        /// </summary>
        private readonly Dictionary<string, IAchievement> _achievementsMap;
        private readonly List<IAchievement> _achievementsList;

        /// <summary>
        /// Set only in OnAuthFinished; the PlayerPrefs helpers read its Id and skip all work while
        /// the player is not authenticated.
        /// </summary>
        private GK_Player _player;

        /// <summary>
        /// Each counter tracks requests still waiting on one plugin event; the handler is
        /// subscribed when its counter goes from 0 to 1 and removed when it falls back to 0.
        /// </summary>
        private int _pendingLeaderboardSyncs;
        private int _pendingScoreSubmits;
        private int _pendingSyncSubmits;

        #endregion

        /// <summary>
        /// Saved records look like "^id|value^id|value": '^' starts each entry and '|' separates id
        /// from value, so ids must contain neither character.
        /// </summary>
        private readonly char[] _sep01 = { '^' };
        private readonly char[] _sep02 = { '|' };

        internal GameCenterIOS(GameCenter gameCenter)
        {
            _gameCenter = gameCenter;
            
            _leaderboardsMap = new Dictionary<string, long>(32);
            _achievementsMap = new Dictionary<string, IAchievement>(32);
            _achievementsList = new List<IAchievement>(32);
        }

        #region IGameCenterPlatform implementation

        public GameCenter.Platform Platform { get { return GameCenter.Platform.IOS; } }

        public void Initialize()
        {
            // Only subscribes; authentication itself starts in Authenticate.
            GameCenterManager.OnAuthFinished += OnAuthFinished;
        }

        public bool IsAuthenticated { get { return GameCenterManager.IsPlayerAuthenticated; } }

        public IList<IAchievement> Achievements { get { return _achievementsList.AsReadOnly(); } }

        public void Authenticate()
        {
            if (!IsAuthenticated)
            {
                // The outcome arrives later through OnAuthFinished, not from this call.
                GameCenterManager.Init();
            }
            else
            {
                Debug.LogError("GameCenter(iOS): Reauthentication!");
            }
        }

        #region Leaderboards

        public void RegisterLeaderboard(String leaderboardId)
        {
            // Dictionary.Add throws ArgumentException if the id is already registered.
            _leaderboardsMap.Add(leaderboardId, 0);
        }

        [Obsolete]
        public void ResetLeaderboards()
        {
            if (!IsAuthenticated)
            {
                _gameCenter.OnLeaderboardResetCallback(GameCenter.Result.Fail);
                return;
            }

            if (!GameCenter.VerifyConnection)
            {
                _gameCenter.OnLeaderboardResetCallback(GameCenter.Result.NoInternetConnection);
                return;
            }

            // Iterates over a copy of the keys, because setting values while enumerating the
            // dictionary itself can throw InvalidOperationException.
            foreach (var key in new List<string>(_leaderboardsMap.Keys))
            {
                _leaderboardsMap[key] = 0;
            }

            // Only the local record is cleared and saved; no request goes to Game Center, and
            // Success is reported at once.
            Leaderboard_SaveLocale();

            _gameCenter.OnLeaderboardResetCallback(GameCenter.Result.Success);
        }

        public void SyncLeaderboard(String leaderboardId)
        {
            // Runs before the checks so local scores are restored even when the sync ends early;
            // while unauthenticated the load does nothing.
            Leaderboard_LoadLocale();

            if (!IsAuthenticated)
            {
                // Not being signed in is reported as Cancel with score -1, not as Fail.
                _gameCenter.OnLeaderboardSyncedCallback(GameCenter.Result.Cancel, leaderboardId, -1);
                return;
            }

            if (!GameCenter.VerifyConnection)
            {
                _gameCenter.OnLeaderboardSyncedCallback(GameCenter.Result.NoInternetConnection, leaderboardId, -1);
                return;
            }

            // One subscription serves all pending syncs; the handler unsubscribes after the last
            // pending result.
            if (_pendingLeaderboardSyncs++ == 0)
                GameCenterManager.OnLeadrboardInfoLoaded += OnLeaderboardInfoLoaded;
            // Example: two syncs started before any reply raise the counter to 2 with a single
            // subscription; the first reply drops it to 1, and the second drops it to 0 and
            // unsubscribes.
            GameCenterManager.LoadLeaderboardInfo(leaderboardId);
        }

        public bool ShowLeaderboard(String leaderboardId)
        {
            if (!IsAuthenticated || !GameCenter.VerifyConnection)
            {
                return false;
            }

            GameCenterManager.ShowLeaderboard(leaderboardId);
            return true;
        }

        #endregion Leaderboards

        #region Scores

        public void ReportScore(long hiScore, String leaderboardId)
        {
            long currentHiScore;

            // Only registered ids, or ids restored from PlayerPrefs, are accepted.
            if (!_leaderboardsMap.TryGetValue(leaderboardId, out currentHiScore))
            {
                _gameCenter.OnScoreSubmittedCallback(GameCenter.Result.Fail, leaderboardId, -1);
                return;
            }

            // Only a strictly higher score goes further. Example: with 120 stored, reporting 100
            // or 120 gives Cancel with 120, while reporting 150 continues.
            if (currentHiScore >= hiScore)
            {
                _gameCenter.OnScoreSubmittedCallback(GameCenter.Result.Cancel, leaderboardId, currentHiScore);
                return;
            }

            // The new best is stored and saved before the connection check, so an offline report
            // still keeps it locally and a later SyncLeaderboard uploads it.
            _leaderboardsMap[leaderboardId] = hiScore;

            Leaderboard_SaveLocale();

            if (!GameCenter.VerifyConnection)
            {
                _gameCenter.OnScoreSubmittedCallback(GameCenter.Result.NoInternetConnection, leaderboardId, hiScore);
                return;
            }

            if (_pendingScoreSubmits++ == 0)
                GameCenterManager.OnScoreSubmitted += OnScoreSubmitted;
            // The reply arrives in OnScoreSubmitted.
            GameCenterManager.ReportScore(hiScore, leaderboardId, 0);
        }

        public long GetScore(string leaderboardId)
        {
            long score;
            // -1 marks an id that is not in the local record.
            return _leaderboardsMap.TryGetValue(leaderboardId, out score) ? score : -1;
        }

        #endregion Scores

        #region Achievements

        public void RegisterAchievement(string achievementId, string title, string description, int progress)
        {
            // The Achievement wrapper clamps progress to 0..100, while the plugin template below
            // receives the value as given.
            var achievement = new Achievement(achievementId, title, description, progress);

            // Map insertion comes first, so a duplicate id throws ArgumentException before
            // anything is added to the list or the plugin.
            _achievementsMap.Add(achievementId, achievement);
            _achievementsList.Add(achievement);

            var gkAchievement = new GK_AchievementTemplate { 
                Id = achievementId, 
                Title = title, 
                Description = description, 
                _progress = progress 
            };

            GameCenterManager.RegisterAchievement(gkAchievement);
        }

        [Obsolete]
        public void ResetAchievements()
        {
            if (!IsAuthenticated)
            {
                _gameCenter.OnAchievementResetCallback(GameCenter.Result.Fail);
                return;
            }

            if (!GameCenter.VerifyConnection)
            {
                _gameCenter.OnAchievementResetCallback(GameCenter.Result.NoInternetConnection);
                return;
            }

            foreach (var achievement in _achievementsList)
            {
                achievement.Progress = 0;
            }

            Achievements_SaveLocale();

            // Success is reported right after asking the plugin to reset, without waiting for any
            // reply.
            GameCenterManager.ResetAchievements();
            _gameCenter.OnAchievementResetCallback(GameCenter.Result.Success);
        }

        public void SyncAchievements()
        {
            Achievements_LoadLocale();

            if (!IsAuthenticated)
            {
                _gameCenter.OnAchievementsSyncedCallback(GameCenter.Result.Cancel);
                return;
            }

            if (!GameCenter.VerifyConnection)
            {
                _gameCenter.OnAchievementsSyncedCallback(GameCenter.Result.NoInternetConnection);
                return;
            }

            // Subscribed on every call; OnAchievementsLoaded removes one subscription each time it
            // runs, so no counter is kept here.
            GameCenterManager.OnAchievementsLoaded += OnAchievementsLoaded;
            GameCenterManager.LoadAchievements();
        }

        public bool ShowAchievements()
        {
            if (!IsAuthenticated || !GameCenter.VerifyConnection)
            {
                return false;
            }

            GameCenterManager.ShowAchievements();
            return true;
        }

        public void ReportAchievementProgress(string achievementId, int progress)
        {
            IAchievement achievement;

            if (!_achievementsMap.TryGetValue(achievementId, out achievement))
            {
                _gameCenter.OnAchievementProgressCallback(GameCenter.Result.Fail, achievementId, progress);
                return;
            }

            // Compared with the clamped local value, so asking for 100 when 100 is stored ends
            // with Cancel.
            if (achievement.Progress >= progress)
            {
                _gameCenter.OnAchievementProgressCallback(GameCenter.Result.Cancel, achievementId, progress);
                return;
            }

            // Stored and saved before any connection check, so an offline report is kept locally
            // and a later SyncAchievements can push it.
            achievement.Progress = progress;

            Achievements_SaveLocale();

            if (!IsAuthenticated || !GameCenter.VerifyConnection)
            {
                _gameCenter.OnAchievementProgressCallback(
                    GameCenter.Result.NoInternetConnection, 
                    achievementId, 
                    progress
                );
                return;
            }

            // Null when the plugin has no achievement with this id; this is reported as Fail even
            // though the local progress was already saved.
            var gkAchievement = GameCenterManager.GetAchievement(achievementId);
            
            if (gkAchievement == null)
            {
                _gameCenter.OnAchievementProgressCallback(GameCenter.Result.Fail, achievementId, progress);
                return;
            }

            if (!GameCenter.VerifyConnection )
            {
                _gameCenter.OnAchievementProgressCallback(
                    GameCenter.Result.NoInternetConnection,
                    achievementId,
                    progress
                );
                return;
            }

            // The plugin keeps progress as a float, and a submit happens only when its value is
            // below the local one. Example: local 70 with plugin 50 submits 70, while plugin 80
            // gives Cancel.
            if (gkAchievement.Progress < achievement.Progress * 1f)
            {
                // One subscription per submit; OnAchievementsProgress removes one each time it
                // runs.
                GameCenterManager.OnAchievementsProgress += OnAchievementsProgress;
                GameCenterManager.SubmitAchievement(progress * 1f, achievementId, false);
            }
            else
            {
                _gameCenter.OnAchievementProgressCallback(GameCenter.Result.Cancel, achievementId, progress);
            }
        }

        public void ReportAchievement(string achievementId)
        {
            // Reports the top of the 0..100 progress range.
            this.ReportAchievementProgress(achievementId, 100);
        }

        public int GetAchievementProgress(string achievementId)
        {
            IAchievement achievement;

            // -1 marks an unregistered id.
            return _achievementsMap.TryGetValue(achievementId, out achievement) ? achievement.Progress : -1;
        }

        #endregion Achievements

        #endregion IGameCenterPlatform implementation

        #region Game Center Manager callbacks

        private void OnAuthFinished(SA.Common.Models.Result result)
        {
            // The plugin result is not read; success depends on the authentication flag alone, and
            // the player is cached only in that case.
            var resultState = GameCenter.Result.Fail;

            if (IsAuthenticated)
            {
                _player = GameCenterManager.Player;
                resultState = GameCenter.Result.Success;
            }

            _gameCenter.OnAuthenticateEndCallback(resultState);
        }

        #region Leaderboard logic

        private void OnLeaderboardInfoLoaded(GK_LeaderboardResult result)
        {
            // Unsubscribes after the last pending result so a later sync starts from a single
            // subscription.
            if (--_pendingLeaderboardSyncs == 0)
                GameCenterManager.OnLeadrboardInfoLoaded -= OnLeaderboardInfoLoaded;

            if (result.IsSucceeded)
            {
                var leaderboard = result.Leaderboard;
                long leaderboardLocalScore;

                // Fails when the loaded leaderboard was never registered or restored locally.
                if (!_leaderboardsMap.TryGetValue(leaderboard.Id, out leaderboardLocalScore))
                {
                    _gameCenter.OnLeaderboardSyncedCallback(GameCenter.Result.Fail, leaderboard.Id, -1);
                    return;
                }

                // The remote value used is the player's all-time score in the FRIENDS collection.
                var leaderboardGlobalScore = leaderboard.GetCurrentPlayerScore(GK_TimeSpan.ALL_TIME, GK_CollectionType.FRIENDS);

                // Ties and higher remote scores win. Example: local 90 with remote 110 stores 110
                // and reports Success, while local 130 with remote 110 uploads 130 instead.
                if (leaderboardGlobalScore.LongScore >= leaderboardLocalScore)
                {
                    _leaderboardsMap[leaderboard.Id] = leaderboardGlobalScore.LongScore;

                    Leaderboard_SaveLocale();

                    _gameCenter.OnLeaderboardSyncedCallback(
                        GameCenter.Result.Success,
                        leaderboardGlobalScore.LeaderboardId,
                        leaderboardGlobalScore.LongScore
                    );
                }
                else
                {
                    // Uploading the higher local score finishes in Leaderboard_SyncScoreSubmitted,
                    // which sends the sync callback.
                    if (_pendingSyncSubmits++ == 0)
                        GameCenterManager.OnScoreSubmitted += Leaderboard_SyncScoreSubmitted;
                    GameCenterManager.ReportScore(leaderboardLocalScore, leaderboard.Id, 0);
                }
            }
            else
            {
                // On a failed load the callback carries an empty id and -1.
                _gameCenter.OnLeaderboardSyncedCallback(GameCenter.Result.Fail, String.Empty, -1);                
            }
        }

        private void Leaderboard_LoadLocale()
        {
            if (!IsAuthenticated)
            {
                return;
            }

            var gameCenterId = _player.Id;
            var key = gameCenterId + "_leaderboards";
            var data = PlayerPrefs.GetString(key, String.Empty);

            // Example: "^a|120^b|45" splits into "a|120" and "b|45", then each into id and value;
            // RemoveEmptyEntries drops the empty piece before the leading '^'.
            var sData = data.Split(_sep01, StringSplitOptions.RemoveEmptyEntries);

            foreach (var t in sData)
            {
                var values = t.Split(_sep02, StringSplitOptions.RemoveEmptyEntries);
                // The indexer adds ids that were never registered and overwrites in-memory values;
                // a piece without '|' or with a non-numeric value makes this line throw.
                _leaderboardsMap[values[0]] = long.Parse(values[1]);
            }
        }

        private void Leaderboard_SaveLocale()
        {
            if (!IsAuthenticated)
            {
                return;
            }

            // The whole record is rebuilt and written on every save, with entries in dictionary
            // order.
            var data = String.Empty;
            var gameCenterId = _player.Id;
            var key = gameCenterId + "_leaderboards";

            foreach (var pair in _leaderboardsMap)
            {
                data += _sep01[0] + pair.Key + _sep02[0] + pair.Value.ToString();
            }

            PlayerPrefs.SetString(key, data);
        }

        private void Leaderboard_SyncScoreSubmitted(GK_LeaderboardResult result)
        {
            // OnScoreSubmitted listens to the same plugin event, so while both handlers are
            // subscribed each submit result reaches both and decrements both counters.
            if (--_pendingSyncSubmits == 0)
                GameCenterManager.OnScoreSubmitted -= Leaderboard_SyncScoreSubmitted;

            var leaderboard = result.Leaderboard;
            long leaderboardScore;

            if (!result.IsSucceeded || leaderboard == null)
            {
                _gameCenter.OnLeaderboardSyncedCallback(GameCenter.Result.Fail, leaderboard != null ? leaderboard.Id : String.Empty, -1);
                return;
            }

            if (!_leaderboardsMap.TryGetValue(leaderboard.Id, out leaderboardScore))
            {
                _gameCenter.OnLeaderboardSyncedCallback(GameCenter.Result.Fail, leaderboard.Id, -1);
                return;
            }

            var globalScore = leaderboard.GetCurrentPlayerScore(GK_TimeSpan.ALL_TIME, GK_CollectionType.FRIENDS);

            // Keeps the larger of the local and remote scores. Example: local 130 with remote 130
            // keeps 130, while remote 150 replaces it.
            if (leaderboardScore < globalScore.LongScore)
            {
                leaderboardScore = globalScore.LongScore;
                _leaderboardsMap[leaderboard.Id] = leaderboardScore;
            }

            Leaderboard_SaveLocale();
            _gameCenter.OnLeaderboardSyncedCallback(GameCenter.Result.Success, leaderboard.Id, leaderboardScore);
        }

        private void OnScoreSubmitted(GK_LeaderboardResult result)
        {
            if (--_pendingScoreSubmits == 0)
                GameCenterManager.OnScoreSubmitted -= OnScoreSubmitted;

            var leaderboard = result.Leaderboard;

            // Also fails when the leaderboard is not in the local record.
            if (!result.IsSucceeded || leaderboard == null || !_leaderboardsMap.ContainsKey(leaderboard.Id))
            {
                _gameCenter.OnScoreSubmittedCallback(GameCenter.Result.Fail, leaderboard != null ? leaderboard.Id : String.Empty, -1);
                return;
            }

            var globalScore = leaderboard.GetCurrentPlayerScore(GK_TimeSpan.ALL_TIME, GK_CollectionType.FRIENDS);
            // After a successful submit, the local record takes whatever score Game Center reports
            // for the player, even if it is lower than the one submitted.
            _leaderboardsMap[globalScore.LeaderboardId] = globalScore.LongScore;

            Leaderboard_SaveLocale();
            _gameCenter.OnScoreSubmittedCallback(GameCenter.Result.Success, globalScore.LeaderboardId, globalScore.LongScore);
        }
        #endregion Leaderboard logic

        #region Achievements logic

        private void OnAchievementsLoaded(SA.Common.Models.Result result)
        {
            // Removes one subscription made by SyncAchievements before handling the result.
            GameCenterManager.OnAchievementsLoaded -= OnAchievementsLoaded;
            var resultState = GameCenter.Result.Fail;

            if (result.IsSucceeded)
            {
                var achievements = GameCenterManager.Achievements;

                foreach (var achievement in achievements)
                {
                    IAchievement localAchievement;

                    // Achievements known to the plugin but not registered here are skipped.
                    if (!_achievementsMap.TryGetValue(achievement.Id, out localAchievement))
                    {
                        continue;
                    }

                    // When the remote value is lower, the local progress is pushed with no handler
                    // attached, so no per-achievement callback follows.
                    if (achievement.Progress < localAchievement.Progress * 1f)
                    {
                        GameCenterManager.SubmitAchievement(localAchievement.Progress * 1f, localAchievement.Id, false);
                    }
                    else
                    {
                        // Otherwise the local value adopts the remote float rounded down. Example:
                        // remote 62.7 becomes 62.
                        localAchievement.Progress = Mathf.FloorToInt(achievement.Progress);                        
                    }
                }

                // Success is reported as soon as the comparisons are done, not after the submits
                // above finish.
                Achievements_SaveLocale();
                resultState = GameCenter.Result.Success;
            }

            _gameCenter.OnAchievementsSyncedCallback(resultState);
        }

        private void Achievements_LoadLocale()
        {
            if (!IsAuthenticated)
            {
                return;
            }

            var gameCenterId = _player.Id;
            var key = gameCenterId + "_achievements";
            var data = PlayerPrefs.GetString(key, String.Empty);
            var sData = data.Split(_sep01, StringSplitOptions.RemoveEmptyEntries);

            foreach (var s in sData)
            {
                var values = s.Split(_sep02, StringSplitOptions.RemoveEmptyEntries);
                IAchievement achievement;

                // Unlike the leaderboard loader, this skips saved entries for unregistered
                // achievements; int.Parse throws on a malformed value, and the Progress setter
                // clamps to 0..100.
                if (_achievementsMap.TryGetValue(values[0], out achievement))
                {
                    achievement.Progress = int.Parse(values[1]);
                }
            }
        }

        private void Achievements_SaveLocale()
        {
            if (!IsAuthenticated)
            {
                return;
            }

            var data = string.Empty;
            var gameCenterId = _player.Id;
            var key = gameCenterId + "_achievements";

            // Entries are written in registration order from the list.
            for (int i = 0; i < _achievementsList.Count; i++)
            {
                var achievement = _achievementsList[i];
                data += _sep01[0] + achievement.Id + _sep02[0] + achievement.Progress.ToString();
            }

            PlayerPrefs.SetString(key, data);
        }

        private void OnAchievementsProgress(GK_AchievementProgressResult result)
        {
            // Removes the subscription made in ReportAchievementProgress.
            GameCenterManager.OnAchievementsProgress -= OnAchievementsProgress;

            IAchievement achievement;

            if (result.IsSucceeded && _achievementsMap.TryGetValue(result.Achievement.Id, out achievement))
            {
                // Success reports the local progress, not a value read from the plugin result.
                _gameCenter.OnAchievementProgressCallback(GameCenter.Result.Success, achievement.Id, achievement.Progress);
            }
            else
            {
                _gameCenter.OnAchievementProgressCallback(GameCenter.Result.Fail, result.Achievement.Id, -1);
            }
        }

        #endregion Achievements logic

        #endregion GameCenter event subscribires

        #region Nested classes

        /// <summary>
        /// Local achievement record; id, title and description are fixed, and progress is the only
        /// mutable part.
        /// </summary>
        private class Achievement : IAchievement
        {
            private readonly string _id;
            private readonly string _title;
            private readonly string _description;

            private int _progress;

            public Achievement(string id, string title, string description, int progress)
            {
                _id = id;
                _title = title;
                _description = description;
                this.SetProgress(progress);
            }

            public string Id { get { return _id; } }

            public string Title { get { return _title; } }

            public string Description { get { return _description; } }

            public int Progress
            {
                get { return _progress; }
                set { this.SetProgress(value); }
            }

            private void SetProgress(int progress)
            {
                // Clamps every write. Example: 130 becomes 100, and -5 becomes 0.
                _progress = Mathf.Clamp(progress, 0, 100);
            }
        }

        #endregion Nested classes
    }
}
