/*
 * Drives a map card for an endless room. It restores the lock state, a local completion counter
 * and the room's collected items from persistent storage, and it hides itself while locked. Scores
 * flow through AddScore, which updates the counter and refreshes the card data. SetPlayMode and
 * Unlock push the decoded play mode to the info panel. Collected item names live in a HashSet that
 * is mirrored to storage, and GetDropItems merges them with the room's Lua item list.
 * CalcDroppedItems then uses that list to roll the rewards for a finished run.
 */
using System.Collections.Generic;
using Game.Collections;
using Game.Locations.Map;
using ObleNia;
using ObleNia.Chapters;
using ObleNia.Scene.SceneItems;
using NLua;
using UnityEngine;

namespace Game.Locations.Map
{
    /// <summary>
    /// Locations cards item for game screen.
    /// </summary>
    public class SceneItemEmLocCard : SceneItemLocCardAbstract
    {
        [SerializeField]
        protected EmLocInfoHandler infoHandler = null;

        protected const string SuccessCompleteLocalDbExt = "success_complete_loc";

        /// <summary>
        /// Endless-room cards track eight stars; Initialize passes this value to the score
        /// normalizer as the star count.
        /// </summary>
        public override int StarsCount { get { return 8; } }

        public override LocationLockType LockType { get; protected set; }

        public override int Time { get; protected set; }
        //--Time for endless rooms----
        public HoPlayMode PlayMode { get; private set; }
        /// <summary>
        /// Holds the names of items already collected in this room. It is filled in _init from
        /// storage and kept in step with storage by AddCollectionItem, so it must not be used
        /// before Initialize has run.
        /// </summary>
        protected HashSet<string> collectionItems = null;
        /// <summary>
        /// Counts consecutive AddScore calls that left the whole-star value unchanged, and is reset
        /// to 0 when a call crosses into a new star.
        /// </summary>
        public int SuccessfulCompletionsLocal { get; private set; }

        private SpriteRenderer _sr;

        protected override void _init(double progress)
        {
            _sr = GetComponent<SpriteRenderer>();

            // This is read once here; afterwards AddScore keeps the property and the stored value
            // equal.
            SuccessfulCompletionsLocal = SuccessfulCompletionsLocalDb;

            infoHandler.SetLocationName(GetLocalizedName(false));
            // RestoreLockValue is true until an unlock has been stored, and endless rooms only use
            // the star lock type.
            LockType = RestoreLockValue() ? LocationLockType.Star : LocationLockType.None;

            if (IsLocked())
            {
                // Fixing locked card view: all stars and time fields are hided and card is disabled.
                button.SetFixedState(SceneItemButton.State.Disabled);
                // Hiding the sprite keeps the locked card bare until Unlock turns it back on.
                _sr.enabled = false;
                infoHandler.SetLocked();
            }

            // Collection inventory for current endless room
            List<object> items = DataAccess.Instance.EndlessGetItems(ChaptersManager.Instance.CurChapterName, Name);
            // Using a set means duplicate names from storage collapse to one entry.
            collectionItems = new HashSet<string>();

            for (int i = 0; i < items.Count; i++)
            {
                collectionItems.Add((string)items[i]);
            }                        
        }

        /// <summary>
        /// Get time necessary to unlock this end room card/scene.
        /// </summary>
        /// <returns></returns>
        protected int GetTotalTimeForOpen()
        {
            double out_value;

            // The Lua result arrives as a double and is truncated, so 12.9 becomes 12.
            luaHelper.CallFunction<double>("helpers.GetRoomUnlockTime", out out_value, this.Name);

            return (int)out_value;
        }

        protected int SuccessfulCompletionsLocalDb
        {
            // Stored per chapter, scene and card name under its own key, and defaults to 0 when
            // nothing has been saved yet.
            get { return (int)(DataAccess.Instance.SceneValueGet(ChaptersManager.Instance.CurChapterName, Scene.SceneName, Name, 0, SuccessCompleteLocalDbExt)); }
            set { DataAccess.Instance.SceneValueSet(ChaptersManager.Instance.CurChapterName, Scene.SceneName, Name, value, SuccessCompleteLocalDbExt); }
        }

        public override void AddScore(int score)
        {
            // Takes the whole-star value before the score is added, so it can be compared
            // afterwards to see whether a star boundary was crossed. Example: progress rising from
            // 2.4 to 2.9 stays at 2 and bumps the counter, while progress rising from 2.9 to 3.1
            // resets it to 0.
            var successfulCompletionsLocal = (int)Progress;
            base.AddScore(score);

            if (successfulCompletionsLocal == (int)Progress)
            {
                SuccessfulCompletionsLocal++;
            }
            else
            {
                SuccessfulCompletionsLocal = 0;
            }

            SuccessfulCompletionsLocalDb = SuccessfulCompletionsLocal;            
            // Refreshes the time and item count for what may now be a new star.
            UpdateCardData();
        }

        #region PLAY MODE

        /// <summary>
        /// Set and store play mode.
        /// </summary>
        /// <param name="mode"> in HoPlayMode masked. </param>
        public void SetPlayMode(int mode)
        {
            // The int is taken as packed flags: a base mode plus modifier bits inside
            // HoPlayMode.Mask.
            PlayMode = (HoPlayMode)mode;

            UpdateCardData();

            // A locked card keeps the play mode but shows nothing; Unlock displays it later.
            if (IsLocked())
                return;

            _setInfoPlayMode();
        }

        protected void _setInfoPlayMode()
        {
            HoPlayMode playmode;
            bool mirror, bw;

            GetPlayModeUnfolded(out playmode, out mirror, out bw);

            infoHandler.SetPlayMode(playmode, mirror, bw);
        }

        /// <summary>
        /// Extract playmode from PlayMode.
        /// </summary>
        public void GetPlayModeUnfolded(out HoPlayMode playmode, out bool mirror, out bool bw)
        {
            // Bits outside the mask give the base mode and bits inside give the modifiers, so one
            // value carries the mode, mirror and black-and-white together.
            playmode = PlayMode & ~HoPlayMode.Mask;
            HoPlayMode modif = PlayMode & HoPlayMode.Mask;

            mirror = (modif & HoPlayMode.Mirror) != 0;
            bw = (modif & HoPlayMode.BlackWhite) != 0;
        }
        #endregion//PLAY MODE

        /// <summary>
        /// Get unlock level.
        /// </summary>
        /// <returns></returns>
        public int GetUnlockLevel()
        {
            double out_value;

            luaHelper.CallFunction<double>("helpers.GetRoomUnlockLevel", out out_value, this.Name);

            return (int)out_value;
        }

        public override bool Unlock()
        {
            if (!base.Unlock())
                return false;

            // Undoes the hiding done in _init for locked cards, then shows the play mode that
            // SetPlayMode skipped while the card was locked.
            _sr.enabled = true;

            _setInfoPlayMode();

            return true;
        }

        #region COLLECTION

        public void AddCollectionItem(string itemName)
        {
            // HashSet.Add returns false for a name already present, so storage gets each item only
            // once.
            if (collectionItems.Add(itemName))
                DataAccess.Instance.EndlessAddItem(ChaptersManager.Instance.CurChapterName, Name, itemName);
        }

        public bool IsItemAdded(string itemName)
        {
            return collectionItems.Contains(itemName);
        }

        /// <summary>
        /// Build drop items list.
        /// </summary>
        public List<ICollectionItem> GetDropItems()
        {
            // Already collected items come first, except those whose lock state is Full.
            List<ICollectionItem> itemsList = new List<ICollectionItem>(collectionItems.Count);
            ICollectionItem item;

            foreach (string i in collectionItems)
            {
                item = CollectionsManager.Instance.GetItem(i, true);

                if (item != null && item.LockState != LockState.Full)
                {
                    itemsList.Add(item);
                }
            }

            // Merge lua items list dictionary
            using (LuaTable lrs = luaHelper.LuaObject.GetTable("rooms_settings"))
            using (LuaTable lr = (LuaTable)lrs[Name])
            using (LuaTable items = (LuaTable)lr["Items"])
            {
                // Room items from Lua are added only when their lock state is None and they are
                // not already in the collected set, so no item appears twice.
                foreach (string i in items.Values)
                {
                    item = CollectionsManager.Instance.GetItem(i, true);

                    if (item != null && item.LockState == LockState.None && !collectionItems.Contains(i))
                    {
                        itemsList.Add(item);
                    }
                }

                // Sorting happens after both sources are merged. List.Sort is not stable, so items
                // the comparer ranks equal may change order.
                itemsList.Sort(Sort);
            }

            return itemsList;
        }

        /// <summary>
        /// Get drop items list count without chance and already full items count
        /// </summary>
        /// <returns></returns>
        public int GetDropItemsCount()
        {
            // Builds the whole list on each call, including the Lua lookups, just to count it.
            List<ICollectionItem> itemsList = GetDropItems();

            return itemsList.Count;
        }

        protected int Sort(ICollectionItem a, ICollectionItem b)
        {
            // Items in a task rank first. Among the rest, items with a collection come before
            // items without one, and everything else compares equal.
            if (a.LockState == LockState.InTask && b.LockState != LockState.InTask)
                return -1;

            if (b.LockState == LockState.InTask && a.LockState != LockState.InTask)
                return 1;

            if (b.LockState != LockState.InTask && a.Collection != null && b.Collection == null)
                return -1;

            if (a.LockState != LockState.InTask && b.Collection != null && a.Collection == null)
                return 1;

            return 0;
        }

        /// <summary>
        /// Calculate items that player will get after successful room completion.
        /// </summary>
        public List<ICollectionItem> CalcDroppedItems()
        {
            List<ICollectionItem> itemsList = new List<ICollectionItem>(collectionItems.Count);
            // This is the default cap when chapter_settings has no MaxDropItems entry.
            int maxDroppedItemsCount = 3;

            LuaTable lt = luaHelper.LuaObject.GetTable("chapter_settings");

            if (lt != null)
            {
                object value = lt["MaxDropItems"];

                if (value != null)
                    maxDroppedItemsCount = (int)System.Convert.ToDouble(value);
            }

            List<ICollectionItem> items = GetDropItems();

            // Merge chances from items to array
            List<int> chances = new List<int>();

            // The chances list stays the same length as items, so an index into one selects the
            // matching entry in the other.
            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];

                if (item.LockState == LockState.None)
                {
                    chances.Add(item.Chance);
                }
                else
                {
                    chances.Add(0);

                    // Checking in_task items
                    if (item.LockState == LockState.InTask && item.TaskChance > Random.Range(0, 100))
                    {
                        itemsList.Add(item);
                        maxDroppedItemsCount--;
                    }
                }
            }
    
            // Filling items list by random items
            for (; maxDroppedItemsCount > 0; maxDroppedItemsCount--)
            {
                // Draws an index from the chances list; a result of -1 ends the filling early.
                int idx = Utils.GetRandomElementIndex(chances);

                if (idx == -1)
                    break;

                // A repeated draw still spends a slot, so fewer items than the cap can be
                // returned.
                if (!itemsList.Contains(items[idx]))
                    itemsList.Add(items[idx]);      // ADD real item
            }
            
            return itemsList;
        }
        #endregion// COLLECTION        
    }
}
