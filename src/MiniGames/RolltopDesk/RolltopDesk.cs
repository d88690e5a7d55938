/*
 * Runs a desk puzzle in which inventory keys are tried on drawers, and each try plays a video
 * specific to that key and drawer; the result is decided when the video ends. RolltopDesk builds
 * keys and drawers from scene items named by index and matches the key dropped on a drawer's mask
 * against keysToDrawers. It starts the video through RolltopKey, which calls back through
 * EndOpenDrawer; the desk then either opens the drawer through RolltopDrawer or returns the key.
 * Newspapers appear by order of opening, and after a win a reset no longer rebuilds the puzzle.
 */
using System.Collections.Generic;
using Game.Scene;
using Game.Helpers;
using ObleNia.Scene;
using ObleNia.Scene.SceneItems;
using ObleNia.TaskSystem;
using System;
using UnityEngine;
// ReSharper disable RedundantThisQualifier
// ReSharper disable InconsistentNaming

namespace MiniGames.RolltopDesk
{
    public class RolltopDesk : GameLocation
    {
        public int keysCount;
        /// <summary>
        /// For each drawer in order, keysToDrawers holds the 1-based number of the key that opens
        /// it; its length sets the drawer count.
        /// </summary>
        public List<int> keysToDrawers;

        private List<RolltopKey> _keys;
        private const string StrKey = "key";
        private List<RolltopDrawer> _drawers;
        private int _oldNpDrawer;
        private int _newNpDrawer;
        private int _openDrawersCount;
        private bool _win;
        private PolygonsController _polygonsController;

        /// <summary>
        /// Key n expects the items 'key&lt;n&gt;' and 'key&lt;n&gt;_icon', plus one video
        /// 'key&lt;n&gt;&lt;d&gt;' per drawer, so key 2 on drawer 3 uses 'key23'.
        /// RolltopDrawer.Init must run before the first drawer reset, because drawers reach the
        /// scene only through that static field.
        /// </summary>
        protected override void _onInit()
        {
            base._onInit();
            this._keys = new List<RolltopKey>(this.keysCount);
            int cKt = this.keysToDrawers.Count;
            for (int i = 0; i < this.keysCount; i++)
            {
                string name = StrKey + (i + 1);
                List<SceneItemVideo> videos = new List<SceneItemVideo>(cKt);
                for (int j = 0; j < cKt; j++)
                {
                    videos.Add((SceneItemVideo)GetItem(name + (j + 1)));
                }
                RolltopKey key = new RolltopKey((SceneItemSprite)GetItem(name), (SceneItemSprite)GetItem(name + "_icon"), videos);
                key.EndOpenDrawer += this.EndOpenDrawer;
                this._keys.Add(key);
            }

            RolltopDrawer.Init(this);
            this._drawers = new List<RolltopDrawer>(cKt);
            for (int i = 0; i < cKt; i++)
            {
                SceneItemMask mask = (SceneItemMask)GetItem("#p_drawer" + (i + 1));
                SceneItemSprite openDrawer = (SceneItemSprite)GetItem("#n_drawer" + (i + 1) + "_open");
                SceneItemSprite oldNewspaper = (SceneItemSprite)GetItem("old_newspaper" + (i + 1));
                SceneItemSprite newNewspaper = (SceneItemSprite)GetItem("new_newspaper" + (i + 1));
                this._drawers.Add(new RolltopDrawer(mask, openDrawer, oldNewspaper, newNewspaper));
            }

            this._win = false;
            this._polygonsController = GetComponent<PolygonsController>();

            InitPuzzle();
        }

        protected override void _resetState()
        {
            base._resetState();
            InitPuzzle();
        }

        /// <summary>
        /// After a win this returns early, so a reset keeps the finished state. _oldNpDrawer picks
        /// which opening shows the old newspaper; the integer Random.Range excludes its upper
        /// bound, so with 9 drawers it falls between 2 and 5. The new newspaper comes with the last
        /// opening.
        /// </summary>
        private void InitPuzzle()
        {
            if (this._win)
                return;

            int count = this._keys.Count;
            for (int i = 0; i < count; i++)
            {
                string key = StrKey + (i + 1);
                if (!inventory.HasItem(key))
                    inventory.Add(key, false);
                this._keys[i].ResetRolltopKey();
            }
            var cDt = this._drawers.Count;
            for (int i = 0; i < cDt; i++)
            {
                this._drawers[i].ResetRolltopDrawer();
            }

            this._oldNpDrawer = UnityEngine.Random.Range(2, cDt * 2 / 3);
            this._newNpDrawer = cDt;
            this._openDrawersCount = 0;
        }

        /// <summary>
        /// Key items are held by their center rather than their default hotspot.
        /// </summary>
        public override void SetItemOnCursor(ISceneItem item, bool hideChildren = true)
        {
            if (item.Name.StartsWith(StrKey, StringComparison.OrdinalIgnoreCase))
                item.HotSpot = 0.5f * item.Size;
            base.SetItemOnCursor(item, hideChildren);
        }

        /// <summary>
        /// Drawers are scanned from the last index down, and only those still masked count. A key
        /// picked by click is tested by pointer touch against the mask polygon, while a dragged key
        /// is tested by its own outline.
        /// </summary>
        protected override bool OnClickWithItemOnCursor()
        {
            if (this.ItemOnCursor.Name.StartsWith(StrKey, StringComparison.OrdinalIgnoreCase))
            {
                int cK = KeyNumber(this.ItemOnCursor.Name);
                Vector2 pos = ObleNia.InputSystem.InputManager.Instance.PointerPosition;
                for (int i = this._drawers.Count - 1; i >= 0; i--)
                {
                    SceneItemMask mask = this._drawers[i].pDrawer;
                    if (mask.Active)
                        if ((InventoryView.HasItemSelectedByClick && this._polygonsController.IsIntersectWithTouch(pos, mask.Id)) || (!InventoryView.HasItemSelectedByClick && this._polygonsController.IsIntersect(this.ItemOnCursor.PolygonePaths, mask.Id)))
                        {
                            // The key leaves the inventory on every try; EndOpenDrawer gives it
                            // back if the try fails.
                            inventory.Remove(this.ItemOnCursor.Name, false);
                            DropItemFromCursor(CursorItemDropTypes.DropToOriginAsInactive);
                            // cK is 0-based and keysToDrawers is 1-based, so keysToDrawers[2] = 1
                            // means key1 (cK 0) fits the third drawer. A correct key hides the
                            // mask at once, so that drawer takes no other key while its video
                            // plays.
                            var isActive = cK == (this.keysToDrawers[i] - 1);
                            if (isActive)
                            {
                                this._drawers[i].HideDrawerMask();
                            }
                            // Any video still playing on this drawer is stopped first. Its player then
                            // ends and reports the result through OnEndVideo.
                            for (int j = this._keys.Count - 1; j >= 0; j--)
                                this._keys[j].SkipVideo(i);
                            // The click is consumed here, but the outcome is reported only when
                            // the video ends.
                            this._keys[cK].TryOpenDrawer(cK, i, isActive);
                            SoundPlay("use_key");
                            return true;
                        }
                }
            }
            return base.OnClickWithItemOnCursor();
        }

        /// <summary>
        /// Matches names case-insensitively, like the StartsWith checks, and returns -1 when no key
        /// has that name.
        /// </summary>
        private int KeyNumber(string keyName)
        {
            for (var i = this._keys.Count - 1; i >= 0; i--)
                if (String.Equals(keyName, this._keys[i].key.Name, StringComparison.OrdinalIgnoreCase))
                    return i;
            return -1;
        }

        /// <summary>
        /// A success counts the opening and uses that count, not the drawer number, to choose the
        /// newspaper and the conversation. A failure returns the key and starts 'InvalidKey1' or
        /// 'InvalidKey2', since the integer Random.Range(1, 3) excludes 3.
        /// </summary>
        private void EndOpenDrawer(int keyNumber, int drawerNumber, bool open)
        {
            if (open)
            {
                this._openDrawersCount++;
                var isOldNp = (this._openDrawersCount == this._oldNpDrawer);
                var isNewNp = (this._openDrawersCount == this._newNpDrawer);
                this._drawers[drawerNumber].OpenDrawer(isOldNp, isNewNp);
                if (isOldNp)
                    PopupConversation.Start("OldNpFound", LuaHelper);
                else if (isNewNp)
                    PopupConversation.Start("NewNpFound", LuaHelper);
                else
                    PopupConversation.Start("DrawerOpen" + (drawerNumber + 1), LuaHelper);
                SoundPlay("unlock_drawer");
            }
            else
            {
                inventory.Add(StrKey + (keyNumber + 1), false);
                PopupConversation.Start("InvalidKey" + (UnityEngine.Random.Range(1, 3)), LuaHelper);
            }
        }

        public void PuzzleWin()
        {
            FinishPuzzle();
        }

        /// <summary>
        /// Disables all newspapers, then opens every drawer still masked while continuing the
        /// opening count. It also stops each key's playing video and drops any cursor item before
        /// finishing.
        /// </summary>
        protected override void _solve()
        {
            var count = this._drawers.Count;
            for (int i = 0; i < count; i++)
            {
                RolltopDrawer drawer = this._drawers[i];
                drawer.DisebleNewspapers();
                if (drawer.pDrawer.Active)
                {
                    this._openDrawersCount++;
                    drawer.OpenDrawer(this._openDrawersCount == this._oldNpDrawer, this._openDrawersCount == this._newNpDrawer);
                }
            }
            for (int i = this._keys.Count - 1; i >= 0; i--)
                this._keys[i].SkipVideo();
            if (IsItemOnCursor())
                DropItemFromCursor(CursorItemDropTypes.DropToOriginAsInactive);
            FinishPuzzle();
        }

        /// <summary>
        /// Setting _win makes later resets skip the rebuild; any keys still held are removed from
        /// the inventory.
        /// </summary>
        private void FinishPuzzle()
        {
            this._win = true;
            for (int i = 0; i < this.keysCount; i++)
            {
                string key = StrKey + (i + 1);
                if (inventory.HasItem(key))
                    inventory.Remove(key, false);
            }
        }

    }

    public class RolltopDrawer
    {
        public SceneItemMask pDrawer;
        private readonly SceneItemSprite _openDrawer;
        private readonly SceneItemSprite _oldNewspaper;
        private readonly SceneItemSprite _newNewspaper;
        /// <summary>
        /// Shared by all drawers and set through Init; every MagicStars call below depends on it.
        /// </summary>
        private static GameLocation _scene;

        public RolltopDrawer(SceneItemMask mask, SceneItemSprite openDrawer, SceneItemSprite oldNewspaper, SceneItemSprite newNewspaper)
        {
            this.pDrawer = mask;
            this._openDrawer = openDrawer;
            this._oldNewspaper = oldNewspaper;
            this._newNewspaper = newNewspaper;
        }

        public static void Init(GameLocation scene)
        {
            _scene = scene;
        }

        /// <summary>
        /// A reset drawer shows only its mask, with MagicStars shown on it using "2"; the open
        /// sprite and both newspapers are hidden.
        /// </summary>
        public void ResetRolltopDrawer()
        {
            this._openDrawer.Active = false;
            this._oldNewspaper.Active = false;
            this._newNewspaper.Active = false;

            this.pDrawer.Active = true;
            _scene.MagicStars.Show(this.pDrawer, "2");
        }

        public void HideDrawerMask()
        {
            this.pDrawer.Active = false;
            _scene.MagicStars.Hide(this.pDrawer);
        }

        /// <summary>
        /// Both flags may be true, in which case both newspapers are shown with their stars.
        /// </summary>
        public void OpenDrawer(bool showOldNp, bool showNewNp)
        {
            this._openDrawer.Active = true;
            if (showOldNp)
            {
                this._oldNewspaper.Active = true;
                _scene.MagicStars.Show(this._oldNewspaper, "1");
            }
            if (showNewNp)
            {
                this._newNewspaper.Active = true;
                _scene.MagicStars.Show(this._newNewspaper, "1");
            }
        }

        /// <summary>
        /// Marks both newspapers Disabled without changing whether they are Active.
        /// </summary>
        public void DisebleNewspapers()
        {
            this._oldNewspaper.Disabled = true;
            this._newNewspaper.Disabled = true;
        }

    }

    public class RolltopKey
    {
        public readonly SceneItemSprite key;
        private readonly SceneItemSprite _keyIcon;
        private readonly List<SceneItemVideo> _keyVideos;
        private int _keyNumber;
        private int _drawerNumber;
        /// <summary>
        /// These fields record the latest try and are read when its video ends; -1 means no try
        /// since the last reset.
        /// </summary>
        private bool _open;

        /// <summary>
        /// Starting from an empty delegate lets the event be raised even when nothing has
        /// subscribed.
        /// </summary>
        public event Action<int, int, bool> EndOpenDrawer = delegate { };

        /// <summary>
        /// OnAnimationComplete is assigned, not added to, so OnEndVideo becomes each video's
        /// handler.
        /// </summary>
        public RolltopKey(SceneItemSprite key, SceneItemSprite keyIcon, List<SceneItemVideo> keyVideos)
        {
            this.key = key;
            this._keyIcon = keyIcon;
            this._keyVideos = keyVideos;
            foreach (var item in this._keyVideos)
            {
                item.OnAnimationComplete = this.OnEndVideo;
            }
        }

        public void ResetRolltopKey()
        {
            this.key.Active = false;
            this._keyIcon.Active = false;
            foreach (var item in this._keyVideos)
            {
                item.VideoComponent.Stop();
                item.Active = false;
            }
            this._keyNumber = -1;
            this._drawerNumber = -1;
            this._open = false;
        }

        /// <summary>
        /// Videos are indexed by drawer. Only the latest try is remembered, so a second try before
        /// the first video ends overwrites it.
        /// </summary>
        public void TryOpenDrawer(int keyNumber, int drawerNumber, bool open)
        {
            var video = this._keyVideos[drawerNumber];
            video.Active = true;
            video.VideoComponent.Play();
            this._keyNumber = keyNumber;
            this._drawerNumber = drawerNumber;
            this._open = open;
        }

        private void OnEndVideo(object id, object forced)
        {
            if (this._drawerNumber >= 0)
                this._keyVideos[this._drawerNumber].Active = false;
            // A video stopped by SkipVideo also ends here and reports its result. Only a cancel
            // from the animation handler passes forced=true and is ignored.
            if (!((bool)forced))
                this.EndOpenDrawer(this._keyNumber, this._drawerNumber, this._open);
        }

        /// <summary>
        /// Stops only the first playing video found from the last index down.
        /// </summary>
        public void SkipVideo()
        {
            for (int i = this._keyVideos.Count - 1; i >= 0; i--)
                if (this._keyVideos[i].VideoComponent.IsPlaying)
                {
                    this._keyVideos[i].VideoComponent.Stop();
                    break;
                }
        }

        /// <summary>
        /// Acts only when this key's latest try was on that drawer and its video is still playing.
        /// </summary>
        public void SkipVideo(int drawerNumber)
        {
            if (this._drawerNumber != drawerNumber)
                return;
            if (this._keyVideos[drawerNumber].VideoComponent.IsPlaying)
                this._keyVideos[drawerNumber].VideoComponent.Stop();
        }

    }
}
