#define PROCESS_AUTH_EVENT

using System;
using System.Collections.Generic;
using ObleNia.GameCenter;
using NLua;
using UnityEngine;
using UnityEngine.Events;

namespace Game
{
    public class GameCenterProvider : MonoBehaviour
    {
        private class AuthEndEvent : UnityEvent<bool>
        {
        }

        public static GameCenterProvider Instance { get; private set; }

        public UnityEvent<bool> OnAuthenticateEnd { get; private set; }

        public void Initialize()
        {
            _authInProgress = false;
            Registered = false;
            Debug.Log("GameCenterProvider: Start initialization...");
            GameCenter.Initialize();

            switch (GameCenter.CurrentPlatform)
            {
                case GameCenter.Platform.Android:
                case GameCenter.Platform.IOS:
                    OnRegisterEvent();
                    DoAuthenticate();
                    break;
            }
        }

        public bool Registered { get; private set; }

        public bool Available
        {
            get { return GameCenter.VerifyConnection && GameCenter.IsAuthenticated && Registered; }
        }

        public long Score
        {
            get
            {
                string leaderboardId;
                if (_leaderboards.TryGetValue(leaderboard, out leaderboardId))
                {
                    return GameCenter.GetScore(leaderboardId);
                }
                Debug.LogErrorFormat("GameCenterProvider[Score]: Unknown leaderboard \"{0}\"!", leaderboard);
                return -1;
            }
        }

        public bool RestoreAuthenticate()
        {
            if (!GameCenter.VerifyConnection)
            {
                Windows.Win1BtnDlg inetWnd;
                ObleNia.Windows.WindowsManager.Instance.OpenWindow<Windows.Win1BtnDlg>(out inetWnd);
                var message = LocaleManager.Instance.GetString("common", "INTERNET_CONNECT_ERROR");
                inetWnd.SetMessageText(message);
                return false;
            }

            if (GameCenter.IsAuthenticated)
                return false;

            DoAuthenticate();
            return true;
        }

        public void ShowLeaderboard()
        {
            string leaderboardId;
            if (_leaderboards.TryGetValue(leaderboard, out leaderboardId))
                GameCenter.ShowLeaderboard(leaderboardId);
            else
                Debug.LogErrorFormat("GameCenterProvider[ShowLeaderboard]: Unknown leaderboard \"{0}\"!", leaderboard);
        }

        public void ReportScore(long hiScore)
        {
            string leaderboardId;
            if (_leaderboards.TryGetValue(leaderboard, out leaderboardId))
                GameCenter.ReportScore(hiScore, leaderboardId);
            else
                Debug.LogErrorFormat("GameCenterProvider[ReportScore]: Unknown leaderboard \"{0}\"!", leaderboard);
        }

        public void ShowAchievements()
        {
            GameCenter.ShowAchievements();
        }

        public void ReportAchievement(string achievementId)
        {
            string id;
            if (_achievements.TryGetValue(achievementId, out id))
            {
                GameCenter.ReportAchievement(id);
            }
        }

        protected void Awake()
        {
            if (Instance != null)
            {
                Debug.LogErrorFormat("Allowed only one instance of GameCenter.");
                return;
            }
            Instance = this;

            OnAuthenticateEnd = new AuthEndEvent();
        }

        public string leaderboard = "paintings_assembled";

        private bool _authInProgress;
        private readonly Dictionary<string, string> _achievements = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _leaderboards = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private void DoAuthenticate()
        {
            if (_authInProgress)
                return;
            Debug.Log("GameCenterProvider: Start auth...");
            _authInProgress = true;
#if PROCESS_AUTH_EVENT
            GameCenter.OnAuthenticateEndEvent += OnAuthenticateEndEvent;
#endif
            GameCenter.Authenticate();
        }

        private static string AdjustId(string @default, string android, string ios)
        {
            switch (GameCenter.CurrentPlatform)
            {
                case GameCenter.Platform.Android:
                    return android;
                case GameCenter.Platform.IOS:
                    return ios;
                default:
                    return @default;
            }
        }

        private void OnRegisterEvent()
        {
            _achievements.Clear();
            var achievementsTable = GetTable("game_center.GetAchievementsTable");
            if (achievementsTable != null)
            {
                using (achievementsTable)
                {
                    foreach (KeyValuePair<object, object> pair in achievementsTable)
                    {
                        var key = (string) pair.Key;
                        var value = (string) pair.Value;
                        _achievements.Add(key, AdjustId(key, value, key));
                    }
                }
            }

            _leaderboards.Clear();
            var leaderBoardsTable = GetTable("game_center.GetLeaderBoardsTable");
            if (leaderBoardsTable != null)
            {
                using (leaderBoardsTable)
                {
                    foreach (KeyValuePair<object, object> pair in leaderBoardsTable)
                    {
                        var key = (string)pair.Key;
                        var value = (string)pair.Value;
                        if (!string.IsNullOrEmpty(value))
                            _leaderboards.Add(key, AdjustId(key, value, key));
                    }
                }
            }

            foreach (var pair in _achievements)
                GameCenter.RegisterAchievement(pair.Value, pair.Key, string.Empty, 0);
            foreach (var pair in _leaderboards)
                GameCenter.RegisterLeaderboard(pair.Value);
            Registered = true;
            Debug.Log("GameCenterProvider: Registered.");
        }

        private LuaTable GetTable(string functionName)
        {
            object obj;
            if (!ObleNia.LuaAppConfig.LuaHelper.CallFunction(functionName, out obj))
            {
                Debug.LogError("GameCenterProvider: Can't call function: " + functionName);
                return null;
            }
            var table = obj as LuaTable;
            if (table == null)
            {
                Debug.LogError("GameCenterProvider: Can't get table from " + functionName);
            }
            return table;
        }

        private void OnAuthenticateEndEvent(GameCenter.Result result)
        {
            Debug.Log("GameCenterProvider: OnAuthenticateEndEvent " + result);
            _authInProgress = false;
#if PROCESS_AUTH_EVENT
            GameCenter.OnAuthenticateEndEvent -= OnAuthenticateEndEvent;
#endif

            var authSucceeded = result == GameCenter.Result.Success;

            OnAuthenticateEnd.Invoke(authSucceeded);
            if (authSucceeded)
            {
                foreach (var pair in _leaderboards)
                    GameCenter.SyncLeaderboard(pair.Value);

                GameCenter.SyncAchievements();
            }
        }
    }
}
