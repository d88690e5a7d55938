/*
 * Shows photos as thumbnails, each entry holding a thumbnail sprite at item 0 and a comment sprite
 * at item 1. The chosen photo is drawn at full alpha with the selection sprite placed over it and
 * its comment faded in; the others are dimmed and their comments faded out. The first time a photo
 * is shown after ResetFolder, a popup conversation named by its key is started. ResetFolder must
 * run before Move or SetCurrentItem because it creates the record of shown comments.
 */
using System.Collections.Generic;
using ObleNia;
using ObleNia.Scene;
using UnityEngine;
using ObleNia.Scene.SceneItems;
using Game.Helpers;

namespace MiniGames.GambiniLaptop
{
	public class PhotoFolder : Folder
	{
		protected readonly SceneItemSprite selection;
		protected Vector2 selectionOffset;
		protected float notActiveAlpha;
		protected float fadeTime;
		protected Dictionary<string, bool> comments;
		protected LuaScriptHelper luaScriptHelper;
		
		public PhotoFolder (SceneItemSprite window, SceneItemText caption, Dictionary<string, List<ISceneItem>> windowItems, Dictionary<string, List<string>> windowTexts, SceneItemSprite selection, LuaScriptHelper luaScriptHelper) : base (window, caption, windowItems, windowTexts)
		{
			this.selection = selection;
			notActiveAlpha = 0.56f;
			fadeTime = 0.3f;
			this.luaScriptHelper = luaScriptHelper;
		}
		
		public override void ResetFolder (string captionText, string curItem)
		{
			base.ResetFolder (captionText, curItem);
			if(!string.IsNullOrEmpty(currentItem))
			{
				// The selection's offset from the thumbnail chosen at reset is reused for every
				// later choice. With no item at reset, the offset keeps its previous value.
				selectionOffset = selection.Position - windowItems[currentItem][0].Position;
			}
			foreach(KeyValuePair<string, List<ISceneItem>> p in windowItems)
			{
				// The current photo is left as it is; each other photo is dimmed to notActiveAlpha
				// and its comment hidden.
				if(!p.Key.Equals(currentItem))
				{
					((SceneItemSprite)(p.Value[0])).Alpha = notActiveAlpha;
					p.Value[1].Active = false;
				}
			}
			comments = new Dictionary<string, bool>(windowItems.Count);
			foreach(KeyValuePair<string, List<ISceneItem>> p in windowItems)
			{
				comments.Add(p.Key, false);
			}
		}
		
        public override void Move (float posX, float timeEffect, bool withEffect = true)
        {
			base.Move(posX, timeEffect, withEffect);
			// The conversation starts when the window begins sliding in, not when it arrives. An
			// instant move starts none.
			if(!withEffect) return;
			ShowComment();
		}
		
		public override void SetCurrentItem (string itemName)
		{
			// Choosing the shown photo again does nothing, so its comment is not faded again.
			if(itemName.Equals(currentItem)) return;
			if(!string.IsNullOrEmpty(currentItem))
			{
				HideItem(windowItems[currentItem]);
			}
			currentItem = itemName;
			ShowItem(windowItems[currentItem]);
			caption.TextComponent.text = windowTexts[currentItem][0];
			selection.Position = windowItems[currentItem][0].Position + selectionOffset;
			ShowComment();
		}
		
		protected void ShowItem (List<ISceneItem> items)
		{
			((SceneItemSprite)(items[0])).Alpha = 1.0f;
			SceneItemSprite comment = (SceneItemSprite)(items[1]);
			// If a fade is still running, it is cancelled and the new fade starts from the current
			// alpha, so there is no jump. Only an idle comment is reset to alpha 0; the comment is
			// made active in both cases.
			if(animationHandler.IsGroupExists(comment))
			{
				animationHandler.CancelGroup(comment);
				comment.Active = true;
			}
			else
			{
				comment.Active = true;
				comment.Alpha = 0;
			}
			LTDescr anim = LeanTween.value(comment.GameObject, x => comment.Alpha = x, comment.Alpha, 1.0f, fadeTime);
			animationHandler.RegisterEx(anim, comment);
		}
		
		protected void HideItem(List<ISceneItem> items)
		{
			((SceneItemSprite)(items[0])).Alpha = notActiveAlpha;
			SceneItemSprite comment = (SceneItemSprite)(items[1]);
			if(animationHandler.IsGroupExists(comment))
			{
				animationHandler.CancelGroup(comment);
			}
			LTDescr anim = LeanTween.value(comment.GameObject, x => comment.Alpha = x, comment.Alpha, 0.0f, fadeTime);
			// When the fade-out callback runs, the comment is deactivated.
			animationHandler.RegisterEx(anim, comment, (it, forced) => { comment.Active = false; });
		}

		protected void ShowComment ()
		{
			// Each photo's conversation plays once per ResetFolder. The flag is set right after
			// starting it.
			if(!string.IsNullOrEmpty(currentItem) && !comments[currentItem])
			{
				PopupConversation.Start(currentItem, luaScriptHelper);
				comments[currentItem] = true;
			}
		}
	}
}
