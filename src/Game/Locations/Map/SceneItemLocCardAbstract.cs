/*
 * Base class for map location cards. Initialize wires in the Lua helper, restores completions and
 * star progress from storage, and sets up a ScoreNormalizer whose star thresholds come from Lua
 * before handing over to the subclass's _init. AddScore, LocationComplete and Unlock each keep
 * their value and its stored copy in step, keyed by chapter, scene and card name. Star profiles
 * fetched from Lua supply the play time and item count for the current star, and subclasses add
 * their own fields through CustomUpdateCardData.
 */
using System;
using ObleNia;
using ObleNia.Chapters;
using ObleNia.Scene.SceneItems;
using ObleNia.Tools;
using NLua;
using UnityEngine;

namespace Game.Locations.Map
{
    /// <summary>
    /// Locations cards item for game screen.
    /// </summary>
    public abstract class SceneItemLocCardAbstract : SceneItemAbstract
    {
        [SerializeField]
        protected SceneItemButton button = null;

        /// <summary>
        /// These key suffixes are combined with the chapter, scene and card name so each per-card
        /// value is stored separately.
        /// </summary>
        protected const string SuccessCompleteDbExt = "success_complete";
        protected const string CardUnlockDbExt = "card_unlock";
        protected const string CardCollectibleDbExt = "card_collectible";
        protected const string StarsProgressDbExt = "stars_prgrs";

        /// <summary>
        /// Set only by Initialize, and every Lua call below needs it first.
        /// </summary>
        protected LuaScriptHelper luaHelper;

        public abstract int StarsCount { get; }
        public abstract LocationLockType LockType { get; protected set; }
        public abstract int Time { get; protected set; }
        public int ItemsCount { get; protected set; }
        /// <summary>
        /// Gives fractional star progress from the normalizer; its integer part is used as the
        /// index of the current star.
        /// </summary>
        public float Progress { get { return (float)(scoreHandler.CurrentValue); } }
        public int Score { get { return (int)scoreHandler.CurrentScore; } }
        public int SuccessfulCompletions { get; private set; }
        public int PlayEnergyCost { get { return ChaptersManager.Instance.CurChapter.GetScenePlayCost(Name); } }
        
        protected ScoreNormalizer scoreHandler = new ScoreNormalizer();

        public void Initialize(LuaScriptHelper luaScriptHelper)
        {
            // Assigned before the normalizer is set up because the star callback calls into Lua
            // through this helper.
            luaHelper = luaScriptHelper;
            SuccessfulCompletions = SuccessfulCompletionsDb;

            double progress = StarsProgressDb;

            scoreHandler.Initialize(true, progress, StarsCount, (index) =>
            {
                LuaTable table;
                // The normalizer's index is zero-based, while the Lua helper is called with star
                // numbers starting from 1.
                luaHelper.CallFunction<LuaTable>("helpers.GetRoomStarTask", out table, this.Name, index + 1);

                // Lua numbers arrive as long or double; they are converted to double first.
                var score = (long)Convert.ToDouble(table["Score"]);

                table.Dispose();

                return score;
            });

            // Runs last, so subclasses see the restored progress and a ready score handler.
            _init(progress);
        }

        protected virtual void _init(double progress)
        {
        }

        #region UPDATE_METHODS

        /// <summary>
        /// Add score value to integral scores. Recalc new filling value for stars.
        /// </summary>
        /// <param name="score"></param>
        public virtual void AddScore(int score)
        {
            scoreHandler.AddScore(score);
            var progress = scoreHandler.CurrentValue;
            StarsProgressDb = progress;
        }

        protected virtual void UpdateCardData()
        {
            int currentStar = (int)scoreHandler.CurrentValue;
            
            using (LuaTable table = GetStarProfile(currentStar))
            {
                double timeDouble;

                // A room-specific play time from Lua takes priority; the profile's Time field is
                // the fallback when that call fails.
                if (luaHelper.CallFunction<double>("helpers.GetRoomPlayTime", out timeDouble, this.Name, currentStar + 1))
                {
                    Time = (int)timeDouble;
                }
                else
                {
                    Time = (int)Convert.ToDouble(table["Time"]);
                }

                ItemsCount = (int)Convert.ToDouble(table["ItemCount"]);

                // The table is disposed when the using block ends, so overrides must read it here
                // and not keep it.
                CustomUpdateCardData(table);
            }
        }

        protected virtual void CustomUpdateCardData(LuaTable table) { }

        public virtual void LocationComplete()
        {
            SuccessfulCompletions++;
            SuccessfulCompletionsDb = SuccessfulCompletions;
        }
        #endregion

        #region UNLOCK
        /// <summary>
        /// Unlock this scene.
        /// </summary>
        public virtual bool Unlock()
        {
            // Returns false for a card that is already unlocked, so callers can tell whether
            // anything changed.
            if (!IsLocked())
                return false;

            LockType = LocationLockType.None;
            button.ResetFixedState();

            DataAccess.Instance.SceneValueSet(
                ChaptersManager.Instance.CurChapterName, Scene.SceneName, Name, true, CardUnlockDbExt);

            return true;
        }

        /// <summary>
        /// Return an true if loaction will block player from the game.
        /// </summary>
        /// <returns></returns>
        public bool IsLocked()
        {
            return !(LockType == LocationLockType.None);
        }
        #endregion// UNLOCK

        protected bool RestoreLockValue()
        {
            object temp_state;

            // Returns true, meaning the card starts locked, when no unlock flag was stored or the
            // stored flag is false.
            return !DataAccess.Instance.SceneValueTryGet(ChaptersManager.Instance.CurChapterName, Scene.SceneName, Name, out temp_state, CardUnlockDbExt) || !(bool)temp_state;
        }

        protected LuaTable GetStarProfile(int starIndex)
        {
            // Turns the zero-based star index into the Lua star number, so index 2 asks for star
            // 3.
            starIndex++;

            LuaTable versionStat;

            if (luaHelper.CallFunction<LuaTable>("helpers.GetRoomStarTask", out versionStat, this.Name, starIndex))
                return versionStat;

            Debug.LogError("GetScoreToReachStar: Lua function 'helpers.GetRoomStarTask' not found or executed with error!");

            // Callers get null when the Lua call fails, after the error has been logged.
            return null;
        }

        #region DB_ACCESS

        protected double StarsProgressDb
        {
            // Defaults to 0 when no progress has been saved.
            get { return (double)DataAccess.Instance.SceneValueGet(ChaptersManager.Instance.CurChapterName, Scene.SceneName, Name, 0d, StarsProgressDbExt); }
            set { DataAccess.Instance.SceneValueSet(ChaptersManager.Instance.CurChapterName, Scene.SceneName, Name, value, StarsProgressDbExt); }
        }

        protected int SuccessfulCompletionsDb
        {
            get { return (int)(DataAccess.Instance.SceneValueGet(ChaptersManager.Instance.CurChapterName, Scene.SceneName, Name, 0, SuccessCompleteDbExt)); }
            set { DataAccess.Instance.SceneValueSet(ChaptersManager.Instance.CurChapterName, Scene.SceneName, Name, value, SuccessCompleteDbExt); }
        }
        #endregion// DB_ACCESS

        #region LOCALISATION

        public virtual string GetLocalizedName(bool shortVersion = true)
        {
            string str;

            // The short name is used only when it is asked for and found; otherwise the plain name
            // key is used.
            if (shortVersion && LocaleManager.Instance.TryGetString(ChaptersManager.Instance.CurChapterName, Name + "_short", out str))
                return str;

            return LocaleManager.Instance.GetString(ChaptersManager.Instance.CurChapterName, Name);
        }
        #endregion// LOCALISATION

        #region SCENE_ITEM
        public override SceneItemType Type
        {
            get { return SceneItemType.Custom; }
        }

        public override Vector2 Size
        {
            get { return Utils.vector2Zero; }
        }
        #endregion// SCENE_ITEM
    }
}
