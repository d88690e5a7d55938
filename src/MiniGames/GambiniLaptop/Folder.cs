/*
 * Base for the laptop's folder windows, holding the window sprite, its caption, and per-item lists
 * of scene items and texts keyed by item name. ResetFolder hides the window and disables each
 * entry's item 0. Move slides the window in and re-enables those items when it arrives, while
 * MoveAway disables them first and deactivates the window at the end. The static animation handler
 * is shared by all folders, so InitFolderAnimationHandler must run before any animated move or
 * WindowIsMove.
 */
using System.Collections.Generic;
using ObleNia;
using ObleNia.Scene;
using UnityEngine;
using ObleNia.Scene.SceneItems;

namespace MiniGames.GambiniLaptop
{
	public class Folder
	{
		public string currentItem;
		public Dictionary<string, List<string>> windowTexts;
		protected SceneItemSprite window;
		protected Vector2 initPosition;
		protected SceneItemText caption;
		protected Dictionary<string, List<ISceneItem>> windowItems;
		protected static IAnimationHandler animationHandler;
		
		public Folder (SceneItemSprite window, SceneItemText caption, Dictionary<string, List<ISceneItem>> windowItems, Dictionary<string, List<string>> windowTexts)
		{
			this.window = window;
			// The window's position at construction is the resting place that every Move returns
			// to.
			initPosition = window.Position;
			this.caption = caption;
			this.windowTexts = windowTexts;
			this.windowItems = windowItems;
		}
		
		public static void InitFolderAnimationHandler (IAnimationHandler animHandler)
		{
			animationHandler = animHandler;
		}
		
		public virtual void ResetFolder (string captionText, string curItem)
		{
			window.Active = false;
			caption.TextComponent.text = captionText;
			currentItem = curItem;
			foreach(KeyValuePair<string, List<ISceneItem>> p in windowItems)
			{
				p.Value[0].Disabled = true;
			}
		}
		
        public virtual void Move (float posX, float timeEffect, bool withEffect = true)
        {
			window.Active = true;
			if(withEffect)
			{
				// Starts one window width left of posX at the resting height and tweens to the
				// rest position. EndMove runs as the handler callback.
				window.Position = new Vector2(posX - window.Size.x, initPosition.y);
				Vector2 target = initPosition;
				LTDescr anim = LeanTween.value(window.GameObject, x => window.Position = x, window.Position, target, timeEffect);
				animationHandler.RegisterEx(anim, window, EndMove);
			}
			else
			{
				EndMove(window, true);
			}
        }
		
		protected virtual void EndMove (SceneItemSprite folder, bool forced)
		{
			// Snaps to rest whether the tween ran out or EndMove was called directly.
			window.Position = initPosition;
			foreach(KeyValuePair<string, List<ISceneItem>> p in windowItems)
			{
				p.Value[0].Disabled = false;
			}
		}
		
        public virtual void MoveAway (float posX, float timeEffect, bool withEffect = true)
        {
			BeginMoveAway();
			if(withEffect)
			{
				Vector2 target = new Vector2 (posX, initPosition.y);
				LTDescr anim = LeanTween.value (window.GameObject, x => window.Position = x, window.Position, target, timeEffect);
				animationHandler.RegisterEx(anim, window, (group, forced) => { window.Active = false; });
			}
			else
			{
				// Without the effect the window is hidden where it stands; its position is not
				// changed.
				window.Active = false;
			}
        }
		
		protected virtual void BeginMoveAway ()
		{
			foreach(KeyValuePair<string, List<ISceneItem>> p in windowItems)
			{
				p.Value[0].Disabled = true;
			}
		}
		
		public virtual bool WindowIsMove ()
		{
			// True while any tween registered under the window is still running.
			return animationHandler.IsGroupExists(window);
		}
		
		public virtual void SetCurrentItem (string itemName)
		{}
	}
}
