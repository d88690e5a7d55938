/*
 * Runs a mail window with two kinds of keys. Keys starting with "@" are folders, other keys are
 * messages, and links maps each message key to the folder key it is listed under. SetCurrentItem
 * stores only folder keys in currentItem; choosing a message just swaps that folder's list for
 * emailFrame showing the message body.
 */
using System.Collections.Generic;
using ObleNia;
using ObleNia.Scene;
using UnityEngine;
using ObleNia.Scene.SceneItems;

namespace MiniGames.GambiniLaptop
{
	public class EmailFolder : Folder
	{
		protected SceneItemText emailFrame;
		protected Dictionary<string, string> links;
		
		public EmailFolder (SceneItemSprite window, SceneItemText caption, Dictionary<string, List<ISceneItem>> windowItems, Dictionary<string, List<string>> windowTexts, SceneItemText emailFrame, Dictionary<string, string> links) : base (window, caption, windowItems, windowTexts)
		{
			this.emailFrame = emailFrame;
			this.links = links;
			// Folder entries take their label from text 0. Message entries fill items Count-1 down
			// to 1 from the same text indices, skipping item 0 and text 0, which SetCurrentItem
			// shows as the body.
			foreach(KeyValuePair<string, List<ISceneItem>> p in windowItems)
			{
				if(p.Key.StartsWith("@"))
				{
					((SceneItemText)(p.Value[0])).TextComponent.text = windowTexts[p.Key][0];
				}
				else
				{
					for(int i = p.Value.Count - 1; i > 0; --i)
					{
						((SceneItemText)(p.Value[i])).TextComponent.text = windowTexts[p.Key][i];
					}
				}
			}
		}
		
		public override void ResetFolder (string captionText, string curItem)
		{
			base.ResetFolder (captionText, curItem);
			emailFrame.Active = false;
			foreach(KeyValuePair<string, List<ISceneItem>> p in windowItems)
			{
				if(p.Key.StartsWith("@"))
				{
					if(!p.Key.Equals(currentItem))
					{
						p.Value[1].Active = false;
					}
				}
				else
				{
					// Every non-"@" key needs a links entry or this lookup throws. Messages
					// outside the current folder are hidden.
					if(!links[p.Key].Equals(currentItem))
					{
						p.Value[0].Active = false;
					}
				}
			}
		}
		
		public override void SetCurrentItem (string itemName)
		{
			if(itemName.StartsWith("@"))
			{
				windowItems[currentItem][1].Active = false;
				// The folder's list was already hidden when emailFrame opened, so only one of the
				// two is closed. Choosing the current folder again closes an open message and
				// shows the list.
				if(emailFrame.Active)
				{
					emailFrame.Active = false;
				}
				else
				{
					ShowHideFolder(currentItem, false);
				}
				currentItem = itemName;
				windowItems[currentItem][1].Active = true;
				ShowHideFolder(currentItem, true);
			}
			else
			{
				ShowHideFolder(currentItem, false);
				emailFrame.Active = true;
				emailFrame.TextComponent.text = windowTexts[itemName][0];
			}
		}
		
		protected void ShowHideFolder (string folderName, bool show)
		{
			foreach(KeyValuePair<string, List<ISceneItem>> p in windowItems)
			{
				// Item 0's Name is used as the key, so it must match its dictionary key. Entries
				// missing from links are skipped.
				string itemName = p.Value[0].Name;
				if(links.ContainsKey(itemName) && links[itemName].Equals(folderName))
				{
					windowItems[itemName][0].Active = show;
				}
			}
		}
	}
}
