/*
 * A puzzle location in which clicked items are rotated by the ColorPath components on the same
 * object. Once every path reports completion, a shadow fades in over 0.8 s, the panel slides over
 * 1.2 s, and the Lua function "extern_OnPuzzleSolved" is called. The ColorPath events are static,
 * so this location subscribes in _onActivate and unsubscribes in _onDeactivate. _items holds only
 * the items whose rotation is still running: a click adds one, and the end-of-rotation callback
 * removes it. The solve shortcut completes every path and performs the same panel steps at once,
 * without tweens.
 */
using System.Collections.Generic;
using Game.Scene;
using ObleNia;
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace MiniGames.WoodenSafe
{
    public class WoodenSafe : GameLocation
    {
        public SceneItemSprite panel;
        public SceneItemSprite panelShadow;
        public SceneItemSprite holder;
        public SceneItemSprite tile11;

        /// <summary>
        /// Maps item Id to item for rotations still in progress; a second click on a rotating item
        /// is ignored.
        /// </summary>
        Dictionary<int, ISceneItem> _items;
        ColorPath[] _colorPaths;
        bool _winPuzzle = false;

        const float StartMoveTime = 0.8f;
        const float MoveTime = 1.2f;

        protected override void _onInit()
        {
            base._onInit();
            _items = new Dictionary<int, ISceneItem>(256);
        }

        protected override void _resetState()
        {
            base._resetState();
            // InitPuzzle uses _colorPaths, which is filled in _onActivate, so a reset before
            // activation would hit a null array.
            InitPuzzle();
        }

        protected override void _solve()
        {
            // Marking the puzzle won first means later clicks go to base handling instead of the
            // paths.
            _winPuzzle = true;
            for (int i = 0; i < _colorPaths.Length; i++)
            {
                _colorPaths[i].Cheat();
            }

            StartMovePanel(cheatMode: true);
        }

        void InitPuzzle()
        {
            for (int i = 0; i < _colorPaths.Length; i++)
            {
                _colorPaths[i].Init(this, i, "{0}", 1f);
            }

            panelShadow.Active = false;
            _winPuzzle = false;
        }

        protected override void _onActivate()
        {
            base._onActivate();

            ColorPath.LightEvent += OnLightEvent;
            ColorPath.ChangeItemEvent += OnChangeItemEvent;
            // Collects the ColorPath components on this object in the order GetComponents returns;
            // each path is initialised with its index in that order.
            _colorPaths = GetComponents<ColorPath>();
            InitPuzzle();
        }

        protected override void _onDeactivate()
        {
            // The handlers are removed from the static events here; otherwise this instance would
            // keep receiving events from paths after deactivation.
            ColorPath.ChangeItemEvent -= OnChangeItemEvent;
            ColorPath.LightEvent -= OnLightEvent;
            base._onDeactivate();
        }

        protected override bool OnClickItem(ISceneItem item)
        {
            if (_winPuzzle)
            {
                return base.OnClickItem(item);
            }

            if (_items.ContainsKey(item.Id))
            {
                return false;
            }

            for (int i = 0; i < _colorPaths.Length; i++)
            {
                // The click goes to each path in turn; the first one that accepts the item Id
                // tracks it and plays the rotate sound, and the remaining paths are not asked.
                if (_colorPaths[i].Click(item.Id, OnEndRotation))
                {
                    _items.Add(item.Id, item);
                    SoundPlay("rotate");
                    return true;
                }
            }
            return false;
        }

        void OnEndRotation(int id)
        {
            ISceneItem item;
            // Nothing happens for an Id that is not being tracked, so a second end notification
            // for the same Id changes nothing.
            if (_items.TryGetValue(id, out item))
            {
                _items.Remove(id);

                int completed = 0;
                for (int i = 0; i < _colorPaths.Length; i++)
                {
                    if (_colorPaths[i].IsCompleted)
                    {
                        completed++;
                    }
                }

                // The win is checked only when a rotation ends, and only if every path is
                // completed at that moment.
                if (completed != _colorPaths.Length)
                {
                    return;
                }

                for (int i = 0; i < _colorPaths.Length; i++)
                {
                    _colorPaths[i].Inactive();
                }

                SoundPlay("success");
                StartMovePanel();
                _winPuzzle = true;
            }
        }

        void OnLightEvent(ColorPath sender, bool onOff)
        {
            if (onOff)
            {
                SoundPlay("path_on");
            }
        }

        void OnChangeItemEvent(int id, float target, ISceneItem shadow)
        {
            ISceneItem item;
            if (!_items.TryGetValue(id, out item))
            {
                return;
            }

            // The shadow, if given, is shown and raised first, then the item is raised, which
            // leaves the item drawn above its shadow.
            if (shadow != null)
            {
                shadow.Active = true;
                SetItemTopOrder(shadow);
            }

            SetItemTopOrder(item);
        }

        void StartMovePanel(bool cheatMode = false)
        {
            panelShadow.Active = true;
            if (!cheatMode)
            {
                panelShadow.Alpha = 0f;
                var twCloseItem = LeanTween.value(panelShadow.GameObject, x =>
                    {
                        panelShadow.Alpha = x;
                    },
                    panelShadow.Alpha,
                    1f,
                    StartMoveTime);
                    
                // When the fade completes normally, the panel starts to move; a forced completion
                // ends the chain without moving the panel.
                AnimationHandler.RegisterEx(twCloseItem,
                    panelShadow,
                    (item, forced) =>
                    {
                        if (forced)
                        {
                            return;
                        }
                        MovePanel();
                    });
            }
            else
            {
                // Any fade still registered for the shadow is cancelled before the final alpha is
                // set directly.
                if (AnimationHandler.IsGroupExists(panelShadow))
                    AnimationHandler.CancelGroup(panelShadow);
                panelShadow.Alpha = 1f;
                MovePanel(cheatMode);
            }
        }

        void MovePanel(bool cheatMode = false)
        {
            // The x simplifies to holder.x - 0.7 * tile11 width, and y stays the same; for
            // example, a holder at x 10 and a tile 4 wide give a target x of 7.2.
            var targetPosition = new Vector2(panel.Position.x + (holder.Position.x - tile11.Size.x * 0.7f - panel.Position.x),
                panel.Position.y);

            if (!cheatMode)
            {
                var twCloseItem = LeanTween.value(panel.GameObject, x =>
                {
                    panel.Position = x;
                },
                panel.Position,
                targetPosition,
                MoveTime);

                AnimationHandler.RegisterEx(twCloseItem,
                    panel,
                    (item, forced) =>
                    {
                        if (forced)
                        {
                            return;
                        }
                        // The panel is set to the exact target after the tween completes, then the
                        // Lua win callback runs; a forced completion skips both.
                        panel.Position = targetPosition;
                        OnPuzzleWin();
                    });
            }
            else
            {
                if (AnimationHandler.IsGroupExists(panel))
                    AnimationHandler.CancelGroup(panel);
                panel.Position = targetPosition;
                OnPuzzleWin(cheatMode);
            }
        }

        void OnPuzzleWin(bool cheatMode = false)
        {
            // Passes cheatMode, so the Lua side receives false for a played win and true for a
            // solved one.
            LuaHelper.CallFunction("extern_OnPuzzleSolved", cheatMode);
        }
    }
}
