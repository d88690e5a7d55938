/*
 * Drives the case-selection screen. Each CaseFolder in the serialized list is bound to a chapter
 * by its CaseName and shown as locked, in progress, complete or coming soon, based on the stored
 * "case_progress" value. Clicking an unlocked folder loads that chapter. Static state survives
 * scene reloads: the horizontal scroll position, a name-to-folder map filled once, and a flag
 * recording that common resources have loaded. Chapter loading runs StartLoadingChapter then
 * LoadingEnd, with a loading screen only on the first load, and Lua functions are consulted for
 * endless-mode availability, folder clicks, unlock notices and task counts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Game.Analytics;
using Game.Helpers;
using Game.Windows;
using ObleNia;
using ObleNia.Audio;
using ObleNia.Chapters;
using ObleNia.UI;
using ObleNia.Windows;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using LoadingScreenType = ObleNia.UI.LoadingScreen.ViewType;

namespace Game.Locations.CaseScreen
{
    public class CaseScreen : LocationScene, IInputEventsBlocker
    {
        [SerializeField]
        protected UiInputEventsBlocker uiInputEventsBlocker;

        [SerializeField]
        protected ScrollRect scrollRect;

        [SerializeField]
        protected List<CaseFolder> folders;

        [SerializeField]
        protected GartevikButton btnGooglePlay;

        [SerializeField]
        protected GartevikButton btnFacebook;

        [SerializeField]
        protected GartevikButton btnFortuneWheel;

        [SerializeField]
        protected GameObject fortuneWheelNotification;

        [SerializeField]
        protected GartevikButton btnBank;

        [SerializeField]
        protected GartevikButton btnEndlessMode;

        [SerializeField]
        protected GartevikButton btnQuit;

        /// <summary>
        /// Normalized horizontal scroll position shared by every instance. A value of -1 means it
        /// is not yet computed, so the next activation centres on the last unlocked folder. The
        /// scroll listener updates it and UnlockCase resets it.
        /// </summary>
        static float _tablePosition = -1;
        /// <summary>
        /// Maps case names to folders. It is created and filled only by the first _onInit; later
        /// instances reuse it and only rebind click handlers. GetNextCaseName walks it.
        /// </summary>
        static Dictionary<string, CaseFolder> _cases;
        /// <summary>
        /// Set once LoadingEnd has finished the common-resource load; after that, chapters load
        /// without the progress loading screen.
        /// </summary>
        static bool _commonResLoaded = false;

        /// <summary>
        /// True while achievements were requested but GameCenter authentication is still running;
        /// GameCenterAuthHadler and _onDeactivate clear it.
        /// </summary>
        private bool _showAchievements;

        public override string GetLuaScriptPath()
        {
            return Path.Combine(ExtDataUpdater.LuaScriptsPath, "case_screen.lua");
        }

        protected override void _onInit()
        {
            base._onInit();

            bool firstInit = false;
            if (_cases == null)
            {
                firstInit = true;
                // Sized to the folder count; Add throws if two folders share a CaseName.
                _cases = new Dictionary<string, CaseFolder>(folders.Count);
            }

            for (int i = 0; i < folders.Count; i++)
            {
                folders[i].onClickAction = OnClickFolder;
                if (firstInit)
                    _cases.Add(folders[i].CaseName, folders[i]);
            }

            // Only x is stored, so returning to this screen restores the last horizontal scroll.
            scrollRect.onValueChanged.AddListener((Vector2 v) => _tablePosition = v.x);

            _showAchievements = false;
            btnGooglePlay.gameObject.SetActive(true);

            btnGooglePlay.onClick.AddListener(OnClickGooglePlay);
            btnQuit.onClick.AddListener(OnClickQuit);
            btnFacebook.onClick.AddListener(OnClickFacebookButton);

            btnFortuneWheel.onClick.AddListener(OpenFortuneWheel);
            btnBank.onClick.AddListener(() =>
            {
                WinBank bank;
                WindowsManager.Instance.OpenWindow(out bank);
            });

            btnEndlessMode.onClick.AddListener(OnClickEndlessMode);
            bool flag;
            // The checks short-circuit, so IsEndlessModeUnlocked is only asked after the settings
            // call succeeds and returns true. Any failed call or false result hides the button,
            // which ShowEndlessModeButton can show again later.
            if (!LuaHelper.CallFunction("game_settings.IsEndlessModeEnabled", out flag) || !flag
                || !LuaHelper.CallFunction("IsEndlessModeUnlocked", out flag) || !flag)
            {
                btnEndlessMode.gameObject.SetActive(false);
            }

            SessionManager.Instance.StartSession();
        }

        protected override void _onActivate()
        {
            LuaHelper.CallFunction("extern_BeforeActivate");
            base._onActivate();

            // The name written by UnlockCase is read, cleared, and then reported to Lua, so each
            // unlock is announced once even if the screen activates again.
            string lastUnlockedCase = LastUnlockedCase;
            if (!string.IsNullOrEmpty(lastUnlockedCase))
            {
                LastUnlockedCase = string.Empty;
                LuaHelper.CallFunction("extern_CaseUnlocked", lastUnlockedCase);
            }

            int lastOpenedCase = 0;
            for (int i = 0; i < folders.Count; i++)
            {
                CaseFolder folder = folders[i];

                // Folders whose case has no chapter index are shown as coming soon and never count
                // as unlocked.
                if (ChaptersManager.Instance.GetIndexByName(folder.CaseName) >= 0)
                {
                    bool locked = true;
                    string percentStr = null;
                    int percents = 0;

                    object percentValue;
                    // A case is unlocked exactly when a "case_progress" value exists.
                    if (DataAccess.Instance.ChapterValueTryGet(folder.CaseName, "case_progress", out percentValue))
                    {
                        locked = false;
                        // The value is unboxed as double, which is what UnlockCase writes, then
                        // truncated: 87.6 becomes 87, and only 100 marks the case complete.
                        percents = (int)(double)percentValue;
                        percentStr = TextUtils.FArgs(Locale.GetString("case_percent"), Tools.NumberToString(percents));
                    }

                    double numTasks;
                    // hasTasks is false when the Lua call fails or returns 0 or less.
                    bool hasTasks = LuaHelper.CallFunction<double>("extern_GetNumTasksToEnableCase", out numTasks, folder.CaseName) && numTasks > 0;

                    string caseTitle = LocaleManager.Instance.GetString("common", folder.CaseName);
                    folder.SetParams(locked, hasTasks, percents == 100, percentStr, caseTitle);

                    // Later unlocked folders overwrite earlier ones, so lastOpenedCase ends as the
                    // highest unlocked index, or 0 when none is unlocked.
                    if (!locked)
                        lastOpenedCase = i;
                }
                else
                {
                    folder.SetComingSoon(Locale.GetString("coming_soon"));
                }
            }

            WinFortuneWheel.ProcessingFortuneWheelNotification(fortuneWheelNotification);

            // Registered here and removed by name in _onDeactivate, so the handler lives only
            // while the screen is active.
            HandlersHolder.Instance.AddHandler("FortuneWheelFreeButtonListenerEvent", (int v) => { fortuneWheelNotification.SetActive(true); });

            // Computed only when unset; otherwise the value kept by the scroll listener wins.
            if (_tablePosition < 0)
                _tablePosition = CalcTablePosition(lastOpenedCase);
            scrollRect.normalizedPosition = new Vector2(_tablePosition, 0);
        }

        /// <summary>
        /// Returns the normalized scroll x (0 to 1) that puts the folder's centre in the middle of
        /// the viewport, or 0 when that centre lies within the first half viewport. Example:
        /// content 2000, viewport 800, folder at x 1000 with width 200 gives centre 1100, offset
        /// 1100-400=700, and 700/(2000-800)=0.583.
        /// </summary>
        protected float CalcTablePosition(int folderIndex)
        {
            // width of contents scroll
            float contW = scrollRect.content.rect.width;
            // calc view port size
            float viewW = scrollRect.viewport.rect.width;

            RectTransform transform = (RectTransform)folders[folderIndex].transform;
            float folderX = transform.anchoredPosition.x + (transform.rect.width / 2);

            float relativeFolderX = 0;
            if (folderX > viewW / 2)
            {
                float folderXPos = folderX - viewW / 2;
                // Clamped to 1 so folders near the right end scroll fully right and no further.
                relativeFolderX = Math.Min(folderXPos / (contW - viewW), 1);
            }

            return relativeFolderX;
        }

        protected override void _onDeactivate()
        {
            // Drops a pending authentication listener so it cannot fire after the screen
            // deactivates.
            if (_showAchievements)
            {
                _showAchievements = false;
                GameCenterProvider.Instance.OnAuthenticateEnd.RemoveListener(GameCenterAuthHadler);
            }
            base._onDeactivate();
            HandlersHolder.Instance.RemoveHandler("FortuneWheelFreeButtonListenerEvent");
        }

        protected void OnClickEndlessMode()
        {
            OpenEndlessMode();
        }

        /// <summary>
        /// Does nothing when no chapter is named "endless_mode"; otherwise logs a statistics event
        /// and loads it the same way as a case.
        /// </summary>
        public void OpenEndlessMode()
        {
            if (ChaptersManager.Instance.GetIndexByName("endless_mode") < 0)
            {
                return;
            }

            Statistics.Instance.Event("dialog.click.TitleScreen.EndlessMode");
            StartLoadingChapter("endless_mode");
        }

        public void ShowEndlessModeButton()
        {
            btnEndlessMode.gameObject.SetActive(true);
        }

        /// <summary>
        /// If GameCenter is available, achievements open at once. Otherwise, when
        /// RestoreAuthenticate returns true, the request is remembered and GameCenterAuthHadler
        /// shows them after authentication ends; if it returns false, the click does nothing.
        /// </summary>
        protected void OnClickGooglePlay()
        {
            GameCenterProvider gcp = GameCenterProvider.Instance;
            if (gcp.Available)
            {
                gcp.ShowAchievements();
            }
            else if (gcp.RestoreAuthenticate())
            {
                _showAchievements = true;
                gcp.OnAuthenticateEnd.AddListener(GameCenterAuthHadler);
            }
        }

        protected void OnClickQuit()
        {
            Win2BtnDlg win;
            WindowsManager.Instance.OpenWindow(out win);
            LocaleManager.LocaleGroup common = LocaleManager.Instance.GetGroup("common", false);
            win.SetButtons(common.GetString("btn_yes"), common.GetString("btn_no"));
            win.SetMessageText(common.GetString("exit_game"));
            // Only the OK action is set; it finishes the session before quitting the application.
            win.onOkButton = () => { SessionManager.Instance.FinishSession(true); Application.Quit(); };
        }

        /// <summary>
        /// Locked folders and names without a chapter are ignored. Lua's extern_OnClickFolder can
        /// veto loading by returning true, and a failed Lua call also stops it.
        /// </summary>
        protected void OnClickFolder(CaseFolder folder)
        {
            if (folder.Locked)
                return;

            if (ChaptersManager.Instance.GetIndexByName(folder.CaseName) < 0)
            {
                Debug.LogWarningFormat("CaseScreen: There is no chapter with name '{0}'.", folder.CaseName);
                return;
            }

            bool skip;
            if (!LuaHelper.CallFunction("extern_OnClickFolder", out skip, folder) || skip)
                return;

            StartLoadingChapter(folder.CaseName);
        }

        public void StartLoadingChapter(string chapterName)
        {
            // The case screen scene is deactivated before any loading begins.
            ScenesManager.Instance.SceneSetActive("case_screen", false);

            // On the first chapter load, Lua sets up the common resource queue and a progress
            // loading screen runs, calling LoadingEnd when done. Later loads go straight to
            // LoadingEnd.
            if (!_commonResLoaded)
            {
                ObleNia.LuaAppScriptReflection.LuaHelper.CallFunction("extern_CommonResQueueSetup");
                ObleNia.LuaAppScriptReflection.LuaHelper.CallFunction("extern_OnLoadingCommonBegin");
                ScenesManager.Instance.StartLoading(LoadingScreenType.Progress,
                    () => { LoadingEnd(chapterName); },
                    ScenesParamSetter.GetSceneParam);
            }
            else
            {
                LoadingEnd(chapterName);
            }
        }

        /// <summary>
        /// Completes the one-time common load before loading the chapter: it runs the Lua hook,
        /// stores the scenes state and sets the flag.
        /// </summary>
        protected void LoadingEnd(string chapterName)
        {
            if (!_commonResLoaded)
            {
                ObleNia.LuaAppScriptReflection.LuaHelper.CallFunction("extern_OnLoadingCommonEnd");
                ScenesManager.Instance.StoreScenesState();
                _commonResLoaded = true;
            }

            ChaptersManager.Instance.LoadChapter(chapterName);
        }

        /// <summary>
        /// Returns the key that follows caseName in the map's enumeration order, or null when
        /// caseName is absent or last. The current chapter name is only checked for being
        /// non-empty; with no current chapter the result is null.
        /// </summary>
        public static string GetNextCaseName(string caseName)
        {
            string curCase = ChaptersManager.Instance.CurChapterName;
            if (string.IsNullOrEmpty(curCase))
                return null;

            var enumerator = _cases.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var kv = enumerator.Current;
                if (kv.Key == caseName)
                {
                    return enumerator.MoveNext() ? enumerator.Current.Key : null;
                }
            }

            return null;
        }

        /// <summary>
        /// Unlocks a case by writing 0 progress. Returns false when the chapter does not exist or
        /// progress is already stored, so a repeated call for one case does nothing.
        /// </summary>
        public static bool UnlockCase(string caseName)
        {
            int caseInx = ChaptersManager.Instance.GetIndexByName(caseName);
            if (caseInx < 0)
            {
                Debug.LogErrorFormat("CaseScreen: There is no case with name '{0}'!", caseName);
                return false;
            }

            object val;
            if (DataAccess.Instance.ChapterValueTryGet(caseName, "case_progress", out val))
                return false;

            DataAccess.Instance.ChapterValueSet(caseName, "case_progress", 0d);
            // An earlier unlock not yet consumed by an activation is overwritten here, with an
            // error logged.
            if (!string.IsNullOrEmpty(LastUnlockedCase))
            {
                Debug.LogErrorFormat("CaseScreen: Method UnlockCase() has called before previous case unlock executed!");
            }
            LastUnlockedCase = caseName;
            // Resetting the position makes the next activation centre on the highest unlocked
            // folder.
            _tablePosition = -1f;

            return true;
        }

        /// <summary>
        /// Destroys the current chapter, then switches to "case_screen". If that scene is not
        /// loaded, it is first queued and loaded behind a progress screen, with the switch run as
        /// the completion callback.
        /// </summary>
        public static void SwitchTo()
        {
            System.Action callback = () =>
            {
                ScenesManager.Instance.SwitchScene("case_screen", null, null, ScenesManager.LoadingScreenType.None);
            };

            ChaptersManager.Instance.DestroyCurChapter();
            if (ScenesManager.Instance.LoadedScenes.Contains("case_screen"))
                callback();
            else
            {
                ScenesManager.Instance.AddSceneToQueue("case_screen");
                ScenesManager.Instance.StartLoading(LoadingScreenType.Progress, callback, null);
            }
        }

        #region IInputEventsBlocker methods

        public bool EventsEnabled
        {
            get { return uiInputEventsBlocker.EventsEnabled; }
            set { uiInputEventsBlocker.EventsEnabled = value; }
        }

        #endregion

        #region Facebook methods
        public void SetVisibleFacebookButton(bool flag)
        {
            btnFacebook.gameObject.SetActive(flag);
        }

        private void OnClickFacebookButton()
        {
            LuaHelper.CallFunction("extern_OnClickFacebookButton");
        }
        #endregion

        #region FortuneWheel methods

        public void OpenFortuneWheel()
        {
            LuaHelper.CallFunction("helpers.ShowFortuneWheel", fortuneWheelNotification);
        }

        #endregion

        /// <summary>
        /// Kept in global save data, so a pending unlock survives scene changes until _onActivate
        /// consumes it.
        /// </summary>
        static string LastUnlockedCase
        {
            get { return DataAccess.Instance.GlobalValueGetAs<string>("endless_mode_last_unlocked_case", null); }
            set { DataAccess.Instance.GlobalValueSet("endless_mode_last_unlocked_case", value); }
        }

        /// <summary>
        /// Unsubscribes itself on every result. Achievements are shown only if authentication
        /// succeeded, the request is still pending, and GameCenter is now available.
        /// </summary>
        private void GameCenterAuthHadler(bool result)
        {
            GameCenterProvider.Instance.OnAuthenticateEnd.RemoveListener(GameCenterAuthHadler);
            if (result && _showAchievements && GameCenterProvider.Instance.Available)
            {
                _showAchievements = false;
                GameCenterProvider.Instance.ShowAchievements();
            }
        }
    }
}
