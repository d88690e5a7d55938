/*
 * Base for map scenes: it registers the map with the current chapter on init and routes card
 * clicks to Lua. A clicked scene item is resolved to the card component on its parent, a click
 * sound plays, and Lua's extern_OnClickCard decides the result. Chapter and task notifications are
 * forwarded to matching Lua functions.
 */
using Game.ChapterTasks;
using ObleNia.Audio;
using ObleNia.Chapters;
using ObleNia.Scene;
using ObleNia.Scene.SceneItems;
using UnityEngine;
using ObleNia;

namespace Game.Locations.Map
{
    public abstract class MapAbstract : LocationScene
    {
        protected MapAbstract()
            : base()
        {}

        public override IGameCursor GameCursor
        {
            get { return Game.GameCursor.Instance; }
        }

        protected override void _onInit()
        {
            base._onInit();

            ChaptersManager.Instance.CurChapter.RegisterMap(this);
        }

        protected override bool OnClickItem(ISceneItem item)
        {
            SceneItemLocCardAbstract card = item.GameObject.transform.parent.GetComponent<SceneItemLocCardAbstract>();

            PlayClickSound();
            return OnClickCard(card);
        }

        protected virtual void PlayClickSound()
        {
            SoundPlayer.Instance.Play("preload:menu_click");
        }

        /// <summary>
        /// Returns Lua's skip value only when the call succeeded; a failed call yields false.
        /// </summary>
        protected virtual bool OnClickCard(SceneItemLocCardAbstract card)
        {
            bool skip;
            if (_onClickCardLua(card, out skip))
                return skip;

            return false;
        }

        /// <summary>
        /// Goes straight to OnClickCard, so no click sound plays; the item must be a
        /// SceneItemLocCardAbstract or the cast throws.
        /// </summary>
        public void EmulateClickCard(string cardName)
        {
            OnClickCard((SceneItemLocCardAbstract)GetItem(cardName));
        }

        public bool IsCardExists(string cardName)
        {
            return SceneItemsCollection.Contains(cardName);
        }

        #region Lua

        public void OnChapterLoaded()
        {
            LuaHelper.CallFunction("extern_OnChapterLoaded");
        }

        public void OnTaskCreated(string taskName)
        {
            LuaHelper.CallFunction("extern_OnTaskCreated", taskName);
        }

        public void OnTaskListUpdated()
        {
            LuaHelper.CallFunction("extern_OnTaskListUpdated");
        }

        public bool OnTaskExecute(Task task)
        {
            return LuaHelper.CallFunction("extern_OnExecuteTask", task);
        }

        protected bool _onClickCardLua(SceneItemLocCardAbstract card, out bool result)
        {
            return LuaHelper.CallFunction("extern_OnClickCard", out result, card);
        }

        #endregion
    }
}
