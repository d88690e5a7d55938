/*
 * Drives a regular five-star map card. It fills the info panel with the name, progress and
 * collectible flag, and it works out from Lua whether the room is locked by time or by stars.
 * After each AddScore it keeps the score needed for the next star up to date, and the reported
 * time adds a Lua boost value while TimeBonus is set.
 */
using ObleNia.Chapters;
using ObleNia.Scene.SceneItems;
using NLua;
using UnityEngine;

namespace Game.Locations.Map
{
    /// <summary>
    /// Locations cards item for game screen.
    /// </summary>
    public class SceneItemLocCard : SceneItemLocCardAbstract
    {
        [SerializeField]
        protected LocInfoHandler infoHandler = null;

        public override int StarsCount { get { return 5; } }

        public override LocationLockType LockType { get; protected set; }
        int _time = 0;
        public override int Time
        {
            // The boost is read from Lua on every get, so Time includes it only while TimeBonus is
            // true.
            get { return _time + (TimeBonus ? (int)luaHelper.LuaObject.GetNumber("game_settings.BoostExtraTimeValue") : 0); }
            protected set { _time = value; }
        }
        public int ScoreToNextStar { get; protected set; }

        public bool TimeBonus { get; set; }
        public bool ScoreBonus { get; set; }

        public bool Collectible 
        {
            // Stored per chapter, scene and card, and defaults to false; the setter also updates
            // the panel.
            get { return (bool)DataAccess.Instance.SceneValueGet(ChaptersManager.Instance.CurChapterName, Scene.SceneName, Name, false, CardCollectibleDbExt); }
            set
            {
                DataAccess.Instance.SceneValueSet(ChaptersManager.Instance.CurChapterName, Scene.SceneName, Name, value, CardCollectibleDbExt);
                infoHandler.SetCollectible(value);
            }
        }

        protected override void _init(double progress)
        {
            UpdateCardData();

            infoHandler.SetProgress((float)progress);
            infoHandler.SetLocationName(GetLocalizedName(false));
            infoHandler.SetCollectible(Collectible);

            if (RestoreLockValue())
            {
                int value;

                // Only the Star case shows its cost on the panel; a Time lock leaves the card
                // locked with no value shown.
                LockType = GetLockType(out value);

                switch (LockType)
                {
                    case LocationLockType.Star:
                        infoHandler.SetLockByStars(value);
                        break;
                }
            }
            else
            {
                LockType = LocationLockType.None;
            }

            // If GetLockType found no cost, the card shows as unlocked even though no unlock was
            // stored.
            if (IsLocked())
            {
                button.SetFixedState(SceneItemButton.State.Disabled);
            }
            else
            {
                infoHandler.SetUnlocked();
            }
        }

        protected override void CustomUpdateCardData(LuaTable table)
        {
            var maxScore = (int)System.Convert.ToDouble(table["Score"]);
            // The table is the profile of the star being filled. Example: progress 2.5 loads star
            // 3; with that star's Score at 1000 and a current Score of 700, this gives 300. Once
            // all stars are reached, the value is 0.
            ScoreToNextStar = scoreHandler.CurrentValue < StarsCount ? maxScore - Score : 0;
        }

        #region UNLOCK

        protected LocationLockType GetLockType(out int value)
        {
            value = GetTotalTimeForOpen();

            // The time cost is checked first, so a room with both costs is treated as time-locked.
            if (value > 0)
                return LocationLockType.Time;

            value = GetUnlockStarCost();

            if (value > 0)
                return LocationLockType.Star;

            return LocationLockType.None;
        }

        /// <summary>
        /// Get time necessary to unlock this card/scene.
        /// </summary>
        /// <returns></returns>
        protected int GetTotalTimeForOpen()
        {
            double out_value;

            luaHelper.CallFunction<double>("helpers.GetRoomUnlockTime", out out_value, this.Name);

            return (int)out_value;
        }

        public override void AddScore(int score)
        {
            // UpdateCardData must run after the score changes so that ScoreToNextStar reflects the
            // new star.
            base.AddScore(score);
            UpdateCardData();
            infoHandler.SetProgress((float)scoreHandler.CurrentValue);
        }

        /// <summary>
        /// Get price to unlock this scene.
        /// </summary>
        /// <returns></returns>
        public int GetUnlockStarCost()
        {
            double out_value;

            luaHelper.CallFunction<double>("helpers.GetRoomUnlockCost", out out_value, this.Name);

            return (int)out_value;
        }

        public override bool Unlock()
        {
            if (!base.Unlock())
                return false;

            infoHandler.SetUnlocked();

            return true;
        }
        #endregion// UNLOCK
    }
}
