/*
 * Lists music tracks. Each entry holds a button at item 1, a playing-state sprite at item 2 and
 * four text labels at items 3 to 6. Choosing a track starts it through MusicPlayer, swaps its
 * button for the playing sprite with a short fade-and-grow, and puts its title in the caption.
 * Choosing the playing track again stops it and restores the caption saved by ResetFolder.
 */
using System.Collections.Generic;
using ObleNia;
using ObleNia.Scene;
using UnityEngine;
using ObleNia.Audio;
using ObleNia.Scene.SceneItems;

namespace MiniGames.GambiniLaptop
{
	public class MusicFolder : Folder
	{
		protected string captionTextMusic;
		protected float effectTime;
		protected float effectZoom;
		
		public MusicFolder (SceneItemSprite window, SceneItemText caption, Dictionary<string, List<ISceneItem>> windowItems, Dictionary<string, List<string>> windowTexts) : base (window, caption, windowItems, windowTexts)
		{
			effectTime = 0.2f;
			effectZoom = 0.5f;
			foreach(KeyValuePair<string, List<ISceneItem>> p in windowItems)
			{
				// Item 3 gets text 1 and item 6 gets text 4. Text 0 is the caption title and text
				// 5 the music passed to MusicPlayer.
				for(int i = 3; i <= 6; ++i)
				{
					((SceneItemText)(p.Value[i])).TextComponent.text = windowTexts[p.Key][i - 2];
				}
			}
		}
		
		public override void ResetFolder (string captionText, string curItem)
		{
			base.ResetFolder (captionText, curItem);
			captionTextMusic = captionText;
			foreach(KeyValuePair<string, List<ISceneItem>> p in windowItems)
			{
				p.Value[2].Active = false;
			}
		}
		
		public override void SetCurrentItem (string itemName)
		{
			if(currentItem.Equals(itemName))
			{
				SetMusicButtonState(currentItem, false);
				MusicPlayer.Instance.Stop(true);
				// An empty currentItem means nothing is playing, so the next choice skips
				// switching an old button off.
				currentItem = string.Empty;
			}
			else
			{
				if(!string.IsNullOrEmpty(currentItem))
				{
					SetMusicButtonState(currentItem, false);
				}
				currentItem = itemName;
				SetMusicButtonState(currentItem, true);
                MusicPlayer.Instance.Play(windowTexts[currentItem][5], 1.0f, true);
			}
			caption.TextComponent.text = !string.IsNullOrEmpty(currentItem) ? windowTexts[currentItem][0] : captionTextMusic;
		}
		
		protected void SetMusicButtonState (string itemName, bool playing)
		{
			// Acts on the entry for currentItem, so callers switch the old track off before
			// changing currentItem and the new one on after.
			SceneItemSprite s0, s1;
			if(playing)
			{
				s0 = (SceneItemSprite)(windowItems[currentItem][1]);
				s1 = (SceneItemSprite)(windowItems[currentItem][2]);
			}
			else
			{
				s0 = (SceneItemSprite)(windowItems[currentItem][2]);
				s1 = (SceneItemSprite)(windowItems[currentItem][1]);
			}
			s0.Active = false;
			s1.Active = true;
			if(animationHandler.IsGroupExists(s1))
			{
				animationHandler.CancelGroup(s1);
				float scXOff = s1.Scale.x;
				s1.Scale = Vector2.one;
				s1.Position -= 0.5f * s1.Size * (1 - scXOff);
			}
			Vector2 pos = s1.Position;
			// With zoom 0.5 the sprite shifts by a quarter of its size, so the half-size start
			// stays centred. It then grows back to pos over effectTime.
			s1.Position += 0.5f * s1.Size * (1 - effectZoom);
			s1.Alpha = 0;
			s1.Scale = effectZoom * Vector2.one;
			LTDescr showAnim = LeanTween.value(s1.GameObject, x => s1.Alpha = x, s1.Alpha, 1.0f, effectTime);
			LTDescr scaleAnim = LeanTween.value(s1.GameObject, x => s1.Scale = x, s1.Scale, Vector2.one, effectTime);
			LTDescr posAnim = LeanTween.value(s1.GameObject, x => s1.Position = x, s1.Position, pos, effectTime);
			animationHandler.RegisterEx(showAnim, s1);
			animationHandler.RegisterEx(scaleAnim, s1);
			animationHandler.RegisterEx(posAnim, s1);
		}
	}
}
