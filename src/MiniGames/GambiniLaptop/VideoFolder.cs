/*
 * Reuses the photo layout for videos. Item 0 is the thumbnail, item 1 a video item played and
 * stopped directly, and items 2 and 3 are icons flashed on resume and pause. Choosing a thumbnail
 * plays its video from the start, while an item named with the "video_frame" prefix toggles pause,
 * but only while play is set. The video frame is disabled whenever the window moves and re-enabled
 * when Move finishes, and moving away stops a playing video. SetCurrentItem replaces the photo
 * version, so choosing a video starts no conversation.
 */
using System.Collections.Generic;
using ObleNia;
using ObleNia.Scene;
using UnityEngine;
using ObleNia.Scene.SceneItems;

namespace MiniGames.GambiniLaptop
{
	public class VideoFolder : PhotoFolder
	{
        public bool paused;
        public bool play;
		protected SceneItemSprite videoFrame;
		protected float effectTime;
		protected float effectZoom;
		
		public VideoFolder (SceneItemSprite window, SceneItemText caption, Dictionary<string, List<ISceneItem>> windowItems, Dictionary<string, List<string>> windowTexts, SceneItemSprite selection, LuaScriptHelper luaScriptHelper, SceneItemSprite videoFrame) : base (window, caption, windowItems, windowTexts, selection, luaScriptHelper)
		{
			this.videoFrame = videoFrame;
			effectTime = 0.4f;
			effectZoom = 2f;
		}
		
		public override void ResetFolder (string captionText, string curItem)
		{
			base.ResetFolder (captionText, curItem);
            paused = false;
            play = false;
            // The frame stays disabled until EndMove re-enables it once the window has arrived.
            videoFrame.Disabled = true;
			foreach(KeyValuePair<string, List<ISceneItem>> p in windowItems)
			{
				p.Value[2].Active = false;
				p.Value[3].Active = false;
			}
		}
		
		protected override void EndMove (SceneItemSprite folder, bool forced)
		{
			base.EndMove (folder, forced);
			videoFrame.Disabled = false;
		}
		
        public override void MoveAway (float posX, float timeEffect, bool withEffect = true)
        {
			base.MoveAway (posX, timeEffect, withEffect);
			// Both flags are cleared, so the next visit starts unpaused.
			if(!string.IsNullOrEmpty(currentItem) && play)
			{
				((SceneItemVideo)(windowItems[currentItem][1])).VideoComponent.Stop();
                paused = false;
                play = false;
			}
        }
		
		protected override void BeginMoveAway ()
		{
			base.BeginMoveAway ();
			videoFrame.Disabled = true;
		}
		
		public override void SetCurrentItem(string itemName)
        {
			if(itemName.StartsWith("video_frame"))
			{
                // Without a started video the click is ignored.
                if (play)
                {
                    if (paused)
                    {
                        ((SceneItemVideo)(windowItems[currentItem][1])).VideoComponent.Play();
                    }
                    else
                    {
                        ((SceneItemVideo)(windowItems[currentItem][1])).VideoComponent.Pause();
                    }
                    paused = !paused;
                    // Icon 2 flashes on resume and icon 3 on pause. For example, clicking a
                    // playing video sets paused to true and flashes item 3.
                    SetVideoButton((SceneItemSprite)(windowItems[currentItem][!paused ? 2 : 3]));                    
                }				
			}                
			else
			{
                // Both flags are set before the same-item check, so restarting a paused video also
                // clears the pause.
                play = true;
                paused = false;

				// Choosing the playing thumbnail again restarts its video with Stop then Play,
				// leaving the caption and selection unchanged.
				if(itemName.Equals(currentItem))
				{
					((SceneItemVideo)(windowItems[itemName][1])).VideoComponent.Stop();
					((SceneItemVideo)(windowItems[itemName][1])).VideoComponent.Play();
                    return;
				}
                else
				{				
					// The old video is stopped, its thumbnail dimmed and its video item hidden
					// before switching.
					if (!string.IsNullOrEmpty(currentItem))
					{
						((SceneItemVideo)(windowItems[currentItem][1])).VideoComponent.Stop();
						((SceneItemSprite)(windowItems[currentItem][0])).Alpha = notActiveAlpha;
						windowItems[currentItem][1].Active = false;
					}
					currentItem = itemName;
                    ((SceneItemVideo)(windowItems[itemName][1])).VideoComponent.Play();
					((SceneItemSprite)(windowItems[currentItem][0])).Alpha = 1.0f;
					windowItems[currentItem][1].Active = true;
					caption.TextComponent.text = windowTexts[currentItem][0];
					selection.Position = windowItems[currentItem][0].Position + selectionOffset;
				}							
			}
        }

        protected void SetVideoButton(SceneItemSprite item)
        {
            if (animationHandler.IsGroupExists(item))
            {
                animationHandler.CancelGroup(item);
            }
            // Undoes any unfinished flash: since position and scale tween together, subtracting
            // half the size times (1 - scale) returns the icon to its resting spot. At rest the
            // scale is 1 and nothing moves.
            var scXOff = item.Scale.x;
            item.Scale = Vector2.one;
            item.Position -= 0.5f * item.Size * (1 - scXOff);
            item.Alpha = 1.0f;
            item.Active = true;
            // With zoom 2 the target is half a size up and left, so the icon doubles around its
            // centre. For example, a 64 by 64 icon ends 32 units up and left at 128 by 128 while
            // fading out.
            Vector2 pos = item.Position + 0.5f * item.Size * (1 - effectZoom);
            // When the fade completes, the icon is deactivated.
            LTDescr alphaAnim = LeanTween.value(item.GameObject, x => item.Alpha = x, item.Alpha, 0.0f, effectTime).setOnComplete(() => item.Active = false);
            LTDescr scaleAnim = LeanTween.value(item.GameObject, x => item.Scale = x, item.Scale, effectZoom * Vector2.one, effectTime);
            LTDescr posAnim = LeanTween.value(item.GameObject, x => item.Position = x, item.Position, pos, effectTime);
            animationHandler.RegisterEx(alphaAnim, item);
            animationHandler.RegisterEx(scaleAnim, item);
            animationHandler.RegisterEx(posAnim, item);
        }
	}
}
