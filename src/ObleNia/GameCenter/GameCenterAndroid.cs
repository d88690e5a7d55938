/*
 * Keeps the current Google Play player's leaderboard scores and achievement progress in memory,
 * mirrors them in PlayerPrefs and reconciles them with the remote service. GameCenter forwards its
 * calls here, and each reply arrives through a GooglePlayManager static event that a handler
 * subscribes to just before the request and unsubscribes from when the reply comes, then passes on
 * through GameCenter's internal callbacks. Leaderboards and achievements must be registered before
 * they are reported or synced, and Initialize must run before Authenticate so the connection
 * events are heard. Reports that do not raise the local value are cancelled, and syncs push
 * whichever side is higher to the other.
 */
using System.Collections.Generic;
using SA.Common.Pattern;

namespace ObleNia.GameCenter
{
    /// <summary>
    /// One instance is built by GameCenter.Initialize and holds that GameCenter so results can be
    /// sent back through its internal callbacks.
    /// </summary>
    internal class GameCenterAndroid : IGameCenterPlatform
    {
        /// <summary>
        /// In-memory record of a registered achievement whose progress is a percentage; both the
        /// constructor and the setter go through SetProgress, so the value is always in range.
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
                SetProgress(progress);
            }

            public string Id { get { return _id; } }
            public string Title { get { return _title; } }
            public string Description { get { return _description; } }
            public int Progress { get { return _progress; } set { SetProgress(value); } }

            private void SetProgress(int progress)
            {
                // Clamps into 0 to 100, the same scale on which ReportAchievement passes 100 for
                // completion: 150 becomes 100, and -5 becomes 0.
                _progress = UnityEngine.Mathf.Clamp(progress, 0x0, 0x64);
            }
        }

        //----------------------------------------
        // Values
        //----------------------------------------
        private readonly GameCenter _gameCenter;
        /// <summary>
        /// Maps leaderboard id to the best score known for the current player; RegisterLeaderboard
        /// starts each entry at 0.
        /// </summary>
        private readonly Dictionary<string, long> _leaderboardsMap;

        /// <summary>
        /// Achievements are held twice: the map gives lookup by id, and the list keeps registration
        /// order for Achievements and for the saved string.
        /// </summary>
        private readonly Dictionary<string, IAchievement> _achievementsMap;
        private readonly List<IAchievement> _achievementsList;

        private GooglePlayerTemplate _player;
        /// <summary>
        /// Counts submissions still awaiting a reply, one counter for the sync path and one for
        /// ReportScore; each handler removes its subscription when its counter drops to zero.
        /// </summary>
        private int _syncCounter;
        private int _submitCounter;

        /// <summary>
        /// Record and field separators for the PlayerPrefs strings, e.g. "^board1|500^board2|0" for
        /// two leaderboards.
        /// </summary>
        private readonly char[] _sep01 = { '^' };
        private readonly char[] _sep02 = { '|' };

        //----------------------------------------
        // Initialize
        //----------------------------------------
        internal GameCenterAndroid(GameCenter gameCenter)
        {
            _gameCenter = gameCenter;
            // 32 is only the initial capacity; more entries can be registered.
            _leaderboardsMap = new Dictionary<string, long>(32);

            _achievementsMap = new Dictionary<string, IAchievement>(32);
            _achievementsList = new List<IAchievement>(32);
        }

        //----------------------------------------
        // IGameCenterPlatform
        //----------------------------------------
        public GameCenter.Platform Platform { get { return GameCenter.Platform.Android; } }

        /// <summary>
        /// Subscribes to the connection events with no unsubscribe, so it must run once;
        /// GameCenter.Initialize logs and returns on a second call before reaching here.
        /// </summary>
        public void Initialize()
        {
            GooglePlayConnection.ActionConnectionResultReceived += OnConnectionResultReceived;
            GooglePlayConnection.ActionPlayerConnected += OnPlayerConnected;
            GooglePlayConnection.ActionPlayerDisconnected += OnPlayerDisconnected;
        }

        public bool IsAuthenticated { get { return GooglePlayConnection.CheckState(); } }
        /// <summary>
        /// The wrapper stops callers adding or removing items, but the items are the live
        /// Achievement objects.
        /// </summary>
        public IList<IAchievement> Achievements { get { return _achievementsList.AsReadOnly(); } }

        public void Authenticate()
        {
            if (!IsAuthenticated)
            {
                Singleton<GooglePlayConnection>.Instance.Connect();
            }
            else
            {
                UnityEngine.Debug.LogWarning("GameCenter(Android): Reauthentication!");
            }
        }

        // Leaderboards
        //--------------------------
        public void RegisterLeaderboard(string leaderboardId)
        {
            // Dictionary.Add throws on a duplicate or null id.
            _leaderboardsMap.Add(leaderboardId, 0);
        }

        [System.Obsolete]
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

            // Iterating a copy of the keys lets the loop assign through the indexer without
            // invalidating the dictionary's enumerator.
            foreach (var key in new List<string>(_leaderboardsMap.Keys))
            {
                _leaderboardsMap[key] = 0;
                Singleton<GooglePlayManager>.Instance.ResetLeaderBoard(key);
            }

            Leaderboard_SaveLocale();
            GooglePlayManager.ActionLeaderboardsLoaded += OnLeaderboardsLoaded;
            Singleton<GooglePlayManager>.Instance.LoadLeaderBoards();

            // Success is reported as soon as the requests are sent; the reload reply is handled
            // later by OnLeaderboardsLoaded, which raises the per-board sync callbacks.
            _gameCenter.OnLeaderboardResetCallback(GameCenter.Result.Success);
        }

        /// <summary>
        /// The id is only used in the early failure callbacks; a successful load reports every
        /// board through OnLeaderboardsLoaded.
        /// </summary>
        public void SyncLeaderboard(string leaderboardId)
        {
            // Runs before the checks but itself does nothing unless authenticated, merging stored
            // scores into the map.
            Leaderboard_LoadLocale();

            if (!IsAuthenticated)
            {
                _gameCenter.OnLeaderboardSyncedCallback(GameCenter.Result.Cancel, leaderboardId, -1);
                return;
            }

            if (!GameCenter.VerifyConnection)
            {
                _gameCenter.OnLeaderboardSyncedCallback(GameCenter.Result.NoInternetConnection, leaderboardId, -1);
                return;
            }

            // One reply carries every leaderboard, so a single subscription serves all pending
            // syncs.
            GooglePlayManager.ActionLeaderboardsLoaded -= OnLeaderboardsLoaded;
            GooglePlayManager.ActionLeaderboardsLoaded += OnLeaderboardsLoaded;
            Singleton<GooglePlayManager>.Instance.LoadLeaderBoards();
        }

        public bool ShowLeaderboard(string leaderboardId)
        {
            if (IsAuthenticated && GameCenter.VerifyConnection)
            {
                Singleton<GooglePlayManager>.Instance.ShowLeaderBoardById(leaderboardId);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Example: with 500 stored, reporting 400 gives Cancel carrying 500, while reporting 700
        /// stores and saves 700 before submitting. An unregistered id gives Fail with -1.
        /// </summary>
        public void ReportScore(long hiScore, string leaderboardId)
        {
            long currentScore;
            if (!_leaderboardsMap.TryGetValue(leaderboardId, out currentScore))
            {
                _gameCenter.OnScoreSubmittedCallback(GameCenter.Result.Fail, leaderboardId, -1);
                return;
            }

            if (currentScore >= hiScore)
            {
                _gameCenter.OnScoreSubmittedCallback(GameCenter.Result.Cancel, leaderboardId, currentScore);
                return;
            }

            _leaderboardsMap[leaderboardId] = hiScore;
            Leaderboard_SaveLocale();

            if (!GameCenter.VerifyConnection)
            {
                // The higher score stays in the map and in PlayerPrefs, so a later sync finds it
                // above the remote score and submits it.
                _gameCenter.OnScoreSubmittedCallback(GameCenter.Result.NoInternetConnection, leaderboardId, hiScore);
                return;
            }

            // Removing before adding keeps exactly one subscription however many submissions are
            // pending; _submitCounter tells the handler when to drop it.
            GooglePlayManager.ActionScoreSubmited -= Leaderboard_OnScoreSubmitted;
            GooglePlayManager.ActionScoreSubmited += Leaderboard_OnScoreSubmitted;
            Singleton<GooglePlayManager>.Instance.SubmitScoreById(leaderboardId, hiScore, string.Empty);
            ++_submitCounter;
        }

        /// <summary>
        /// Returns -1 for an id that was not registered.
        /// </summary>
        public long GetScore(string leaderboardId)
        {
            long currentScore;
            if (_leaderboardsMap.TryGetValue(leaderboardId, out currentScore))
            {
                return currentScore;
            }

            return -1;
        }

        //--------------------------
        // Achievements
        //--------------------------
        public void RegisterAchievement(string id, string title, string description, int progress)
        {
            // The map is filled first, so a duplicate id throws before the list is touched and the
            // two collections stay in step.
            var achievment = new Achievement(id, title, description, progress);
            _achievementsMap.Add(id, achievment);
            _achievementsList.Add(achievment);
        }

        [System.Obsolete]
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

            // Each achievement is zeroed locally and reset remotely, then the list is saved and
            // reloaded; Success is reported before the reload reply arrives.
            foreach (IAchievement achievment in _achievementsList)
            {
                achievment.Progress = 0;
                Singleton<GooglePlayManager>.Instance.ResetAchievement(achievment.Id);
            }

            Achievements_SaveLocale();
            GooglePlayManager.ActionAchievementsLoaded += OnAchievementsLoaded;
            Singleton<GooglePlayManager>.Instance.LoadAchievements();

            _gameCenter.OnAchievementResetCallback(GameCenter.Result.Success);
        }

        public void SyncAchievements()
        {
            // Stored values for registered ids overwrite in-memory progress before the checks;
            // this does nothing when not authenticated.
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

            GooglePlayManager.ActionAchievementsLoaded += OnAchievementsLoaded;
            Singleton<GooglePlayManager>.Instance.LoadAchievements();
        }

        public bool ShowAchievements()
        {
            if (IsAuthenticated && GameCenter.VerifyConnection)
            {
                Singleton<GooglePlayManager>.Instance.ShowAchievementsUI();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Flow: unknown id gives Fail, a value not above current progress gives Cancel, otherwise
        /// the raised value is stored and saved, then pushed by unlock or step increment. The value
        /// is compared before clamping, so reporting 150 over 40 stores 100.
        /// </summary>
        public void ReportAchievementProgress(string id, int progress)
        {
            IAchievement achievment;
            if (!_achievementsMap.TryGetValue(id, out achievment))
            {
                _gameCenter.OnAchievementProgressCallback(GameCenter.Result.Fail, id, progress);
                return;
            }

            if (achievment.Progress >= progress)
            {
                _gameCenter.OnAchievementProgressCallback(GameCenter.Result.Cancel, id, progress);
                return;
            }

            achievment.Progress = progress;
            Achievements_SaveLocale();

            // Local progress has already been raised and saved; both the unauthenticated and the
            // offline case are reported as NoInternetConnection.
            if (!IsAuthenticated || !GameCenter.VerifyConnection)
            {
                _gameCenter.OnAchievementProgressCallback(GameCenter.Result.NoInternetConnection, id, progress);
                return;
            }

            GPAchievement rm_achievement = Singleton<GooglePlayManager>.Instance.GetAchievement(id);
            if (rm_achievement == null)
            {
                _gameCenter.OnAchievementProgressCallback(GameCenter.Result.Fail, id, progress);
                return;
            }

            // Non-incremental achievements are unlocked only at 100; below that they fall through
            // to the step calculation.
            if (rm_achievement.Type != GPAchievementType.INCREMENTAL && achievment.Progress >= 100)
            {
                GooglePlayManager.ActionAchievementUpdated += Achievements_OnProgress;
                Singleton<GooglePlayManager>.Instance.UnlockAchievementById(id);
                return;
            }

            // Converts the percentage into remote steps and subtracts those already counted:
            // progress 50, total 20, current 4 gives floor(10) - 4 = 6 steps to increment.
            int steps = UnityEngine.Mathf.FloorToInt(achievment.Progress * 0.01f * rm_achievement.TotalSteps) - rm_achievement.CurrentSteps;
            if (steps > 0)
            {
                GooglePlayManager.ActionAchievementUpdated += Achievements_OnProgress;
                Singleton<GooglePlayManager>.Instance.IncrementAchievementById(id, steps);
            }
            else
            {
                // The remote count already covers the local percentage, so nothing is sent.
                _gameCenter.OnAchievementProgressCallback(GameCenter.Result.Cancel, id, progress);
            }
        }

        public void ReportAchievement(string id)
        {
            // 100 is the top of the clamped range, which counts as complete.
            ReportAchievementProgress(id, 100);
        }

        public int GetAchievementProgress(string id)
        {
            IAchievement achievment;
            if (_achievementsMap.TryGetValue(id, out achievment))
            {
                return achievment.Progress;
            }

            return -1;
        }

        //----------------------------------------
        // Connection & Leaderboards Callbacks
        //----------------------------------------
        private void OnConnectionResultReceived(GooglePlayConnectionResult result)
        {
            // Only failures are reported here; a successful connection is reported by
            // OnPlayerConnected.
            if (!result.IsSuccess)
            {
                _gameCenter.OnAuthenticateEndCallback(GameCenter.Result.Fail);
            }
        }

        private void OnPlayerConnected()
        {
            // _player supplies the PlayerPrefs key prefix used by the locale load and save
            // methods.
            _player = Singleton<GooglePlayManager>.Instance.player;
            _gameCenter.OnAuthenticateEndCallback(GameCenter.Result.Success);
        }

        private void OnPlayerDisconnected()
        {
            _player = null;
            _gameCenter.OnAuthenticateEndCallback(GameCenter.Result.Cancel);
        }

        /// <summary>
        /// The handler removes itself first, making each subscription serve one load reply. Remote
        /// ids missing from the map get a per-board Fail, and the rest either adopt the remote
        /// score or resubmit the higher local one.
        /// </summary>
        private void OnLeaderboardsLoaded(GooglePlayResult result)
        {
            GooglePlayManager.ActionLeaderboardsLoaded -= OnLeaderboardsLoaded;

            if (result.IsSucceeded)
            {
                // Counts submissions started in this pass; Leaderboard_SyncScoreSubmitted
                // decrements it for each reply.
                _syncCounter = 0;
                var async = false;

                List<GPLeaderBoard> leaderboards = Singleton<GooglePlayManager>.Instance.LeaderBoards;
                foreach (var leaderboard in leaderboards)
                {
                    long currentScore;
                    if (!_leaderboardsMap.TryGetValue(leaderboard.Id, out currentScore))
                    {
                        _gameCenter.OnLeaderboardSyncedCallback(GameCenter.Result.Fail, leaderboard.Id, -1);
                        continue;
                    }

                    // The player's all-time global score is the remote value compared against the
                    // map.
                    GPScore remoteScore = leaderboard.GetCurrentPlayerScore(GPBoardTimeSpan.ALL_TIME, GPCollectionType.GLOBAL);
                    if (remoteScore.LongScore >= currentScore)
                    {
                        _leaderboardsMap[leaderboard.Id] = remoteScore.LongScore;
                        _gameCenter.OnLeaderboardSyncedCallback(GameCenter.Result.Success, remoteScore.LeaderboardId, remoteScore.LongScore);
                    }
                    else
                    {
                        // A single subscription serves all submissions, and the callback removes it
                        // once the last pending reply has arrived.
                        GooglePlayManager.ActionScoreSubmited -= Leaderboard_SyncScoreSubmitted;
                        GooglePlayManager.ActionScoreSubmited += Leaderboard_SyncScoreSubmitted;
                        Singleton<GooglePlayManager>.Instance.SubmitScoreById(leaderboard.Id, currentScore, string.Empty);
                        ++_syncCounter;
                        async = true;
                    }
                }

                // When submissions are pending, saving is left to Leaderboard_SyncScoreSubmitted
                // once the last reply arrives.
                if (async)
                {
                    return;
                }

                Leaderboard_SaveLocale();
            }
            else
            {
                // A failed load sends one Fail with an empty id rather than one per board.
                _gameCenter.OnLeaderboardSyncedCallback(GameCenter.Result.Fail, string.Empty, -1);
            }
        }

        private void Leaderboard_LoadLocale()
        {
            if (!IsAuthenticated)
            {
                return;
            }

            // Prefixing the player id keeps each account's stored scores separate.
            var prefsKey = _player.playerId + "_leaderboards";
            var rawInfo = UnityEngine.PlayerPrefs.GetString(prefsKey, string.Empty);
            var leaderboardItemsRaw = rawInfo.Split(_sep01, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (var leaderboardItemRaw in leaderboardItemsRaw)
            {
                var vals = leaderboardItemRaw.Split(_sep02, System.StringSplitOptions.RemoveEmptyEntries);
                // Entries read from PlayerPrefs replace lower in-memory values, and ids that were
                // not registered are added as well. A malformed entry makes the indexer or
                // long.Parse throw.
                long storedScore = long.Parse(vals[1]);
                long memoryScore;
                if (!_leaderboardsMap.TryGetValue(vals[0], out memoryScore) || storedScore > memoryScore)
                {
                    _leaderboardsMap[vals[0]] = storedScore;
                }
            }
        }

        private void Leaderboard_SaveLocale()
        {
            if (!IsAuthenticated)
            {
                return;
            }

            // Builds the string in the map's enumeration order, e.g. {a: 5, b: 7} gives
            // "^a|5^b|7", and replaces any previous value under the key.
            var rawInfo = string.Empty;
            var prefsKey = _player.playerId + "_leaderboards";
            foreach (var item in _leaderboardsMap)
            {
                rawInfo += _sep01[0] + item.Key + _sep02[0] + item.Value;
            }

            UnityEngine.PlayerPrefs.SetString(prefsKey, rawInfo);
        }

        private void Leaderboard_SyncScoreSubmitted(GP_LeaderboardResult result)
        {
            // The counter is decremented before any early return, so a failed reply still counts
            // toward removing the subscription.
            if (--_syncCounter <= 0)
            {
                GooglePlayManager.ActionScoreSubmited -= Leaderboard_SyncScoreSubmitted;
            }

            GPLeaderBoard leaderboard = result.Leaderboard;
            long currentScore;
            if (!result.IsSucceeded || !_leaderboardsMap.TryGetValue(leaderboard.Id, out currentScore))
            {
                _gameCenter.OnLeaderboardSyncedCallback(GameCenter.Result.Fail, leaderboard.Id, -1);
                return;
            }

            GPScore remoteScore = leaderboard.GetCurrentPlayerScore(GPBoardTimeSpan.ALL_TIME, GPCollectionType.GLOBAL);
            // Keeps whichever score is higher, local or remote.
            if (currentScore < remoteScore.LongScore)
            {
                currentScore = remoteScore.LongScore;
                _leaderboardsMap[leaderboard.Id] = currentScore;
            }

            // Saving happens once, after the last pending submission has replied.
            if (_syncCounter == 0)
            {
                Leaderboard_SaveLocale();
            }

            _gameCenter.OnLeaderboardSyncedCallback(GameCenter.Result.Success, leaderboard.Id, currentScore);
        }

        private void Leaderboard_OnScoreSubmitted(GP_LeaderboardResult result)
        {
            // Same counting pattern as the sync path, driven by _submitCounter, which ReportScore
            // increments.
            if (--_submitCounter <= 0)
            {
                GooglePlayManager.ActionScoreSubmited -= Leaderboard_OnScoreSubmitted;
            }

            GPLeaderBoard leaderboard = result.Leaderboard;
            if (!result.IsSucceeded || !_leaderboardsMap.ContainsKey(leaderboard.Id))
            {
                _gameCenter.OnScoreSubmittedCallback(GameCenter.Result.Fail, leaderboard.Id, -1);
                return;
            }

            GPScore remoteScore = leaderboard.GetCurrentPlayerScore(GPBoardTimeSpan.ALL_TIME, GPCollectionType.GLOBAL);
            // The map takes the remote score for the id the score names, then saves it.
            _leaderboardsMap[remoteScore.LeaderboardId] = remoteScore.LongScore;
            Leaderboard_SaveLocale();

            _gameCenter.OnScoreSubmittedCallback(GameCenter.Result.Success, remoteScore.LeaderboardId, remoteScore.LongScore);
        }

        //----------------------------------------
        // Achievements Callbacks
        //----------------------------------------
        private void OnAchievementsLoaded(GooglePlayResult result)
        {
            // One-shot handler: each call removes one subscription added by SyncAchievements or
            // ResetAchievements.
            GooglePlayManager.ActionAchievementsLoaded -= OnAchievementsLoaded;
            GameCenter.Result syncResult = GameCenter.Result.Fail;

            if (result.IsSucceeded)
            {
                var achievments = Singleton<GooglePlayManager>.Instance.Achievements;
                foreach (var rm_achievment in achievments)
                {
                    // Only incremental achievements are reconciled; others, and remote ids not
                    // registered, are skipped.
                    if (rm_achievment.Type != GPAchievementType.INCREMENTAL)
                    {
                        continue;
                    }

                    IAchievement achievment;
                    if (!_achievementsMap.TryGetValue(rm_achievment.Id, out achievment))
                    {
                        continue;
                    }

                    // Remote steps become a floored percentage: 3 of 8 steps gives 37.5, stored as
                    // 37.
                    var progress = UnityEngine.Mathf.Clamp(UnityEngine.Mathf.FloorToInt(rm_achievment.CurrentSteps / (rm_achievment.TotalSteps * 1f) * 100), 0, 100);
                    if (progress < achievment.Progress)
                    {
                        // When remote is behind, local progress is pushed as steps and kept
                        // unchanged: 50 percent of 8 total steps sets 4 steps.
                        var localSteps = UnityEngine.Mathf.FloorToInt(achievment.Progress * 0.01f * rm_achievment.TotalSteps);
                        Singleton<GooglePlayManager>.Instance.SetStepsImmediate(rm_achievment.Id, localSteps);
                    }
                    else
                    {
                        // When remote is ahead or equal, a hidden achievement is revealed and its
                        // remote percentage is adopted locally.
                        if (rm_achievment.State == GPAchievementState.HIDDEN)
                        {
                            Singleton<GooglePlayManager>.Instance.RevealAchievementById(rm_achievment.Id);
                        }

                        achievment.Progress = progress;
                    }
                }

                // Saves and reports Success after any successful load, even if every achievement
                // was skipped.
                Achievements_SaveLocale();
                syncResult = GameCenter.Result.Success;
            }

            _gameCenter.OnAchievementsSyncedCallback(syncResult);
        }

        /// <summary>
        /// Unlike the leaderboard load, stored progress overwrites memory whether higher or lower,
        /// and ids not registered are ignored; a malformed entry makes the indexer or int.Parse
        /// throw.
        /// </summary>
        private void Achievements_LoadLocale()
        {
            if (!IsAuthenticated)
            {
                return;
            }

            var prefsKey = _player.playerId + "_achievements";
            var rawInfo = UnityEngine.PlayerPrefs.GetString(prefsKey, string.Empty);
            var achievmentsItemsRaw = rawInfo.Split(_sep01, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (var achievmentItemRaw in achievmentsItemsRaw)
            {
                var vals = achievmentItemRaw.Split(_sep02, System.StringSplitOptions.RemoveEmptyEntries);

                IAchievement achievment;
                if (_achievementsMap.TryGetValue(vals[0], out achievment))
                {
                    achievment.Progress = int.Parse(vals[1]);
                }
            }
        }

        private void Achievements_SaveLocale()
        {
            if (!IsAuthenticated)
            {
                return;
            }

            var rawInfo = string.Empty;
            var prefsKey = _player.playerId + "_achievements";
            for (int i = 0; i < _achievementsList.Count; i++)
            {
                var item = _achievementsList[i];
                // Entries follow registration order, e.g. "^first|40^second|100".
                rawInfo += _sep01[0] + item.Id + _sep02[0] + item.Progress;
            }

            UnityEngine.PlayerPrefs.SetString(prefsKey, rawInfo);
        }

        /// <summary>
        /// One-shot handler for unlock and increment replies. On success it reports the local
        /// percentage rather than the remote step count; on failure, or for an unregistered id, it
        /// reports -1.
        /// </summary>
        private void Achievements_OnProgress(GP_AchievementResult result)
        {
            GooglePlayManager.ActionAchievementUpdated -= Achievements_OnProgress;

            IAchievement achievment;
            if (result.IsSucceeded && _achievementsMap.TryGetValue(result.achievementId, out achievment))
            {
                _gameCenter.OnAchievementProgressCallback(GameCenter.Result.Success, achievment.Id, achievment.Progress);
            }
            else
            {
                _gameCenter.OnAchievementProgressCallback(GameCenter.Result.Fail, result.achievementId, -1);
            }
        }
    }
}
