/*
 * Shows picked quest items one at a time from a comma-separated list, moving to the next item on
 * OK or close and closing normally only after the last one. Icons and titles come from the current
 * chapter's quest-items scene, read in Initialize, so Initialize must run before SetItem.
 */
using ObleNia.Audio;
using ObleNia.Chapters;
using ObleNia.ResourceSystem;
using ObleNia.UI;
using ObleNia.Windows;
using UnityEngine;

namespace Game.Windows
{
	public class WinPickItem : WinBase
	{
		[SerializeField]
		protected GartevikImage iconImage;

		private string _qiSceneName;
		private string[] _items;
		private int _itemIndex;

		protected override void Initialize(params object[] args)
		{
			_qiSceneName = ChaptersManager.Instance.CurChapter.QuestItemsScene;
			SoundPlayer.Instance.Play("common:show_pick_dialog");
		}

		public void SetItem(string itemName)
		{
			// "a,b" gives two items; Split does not trim, so spaces after commas stay in the
			// names.
			_items = itemName.Split(',');
			_itemIndex = 0;
			_setItem();
		}

		protected override void OnOkPressed()
		{
			if (NextItem()) return;
			base.OnOkPressed();
		}

		protected override void OnClosePressed()
		{
			if (NextItem()) return;
			base.OnClosePressed();
		}

		protected bool NextItem()
		{
			// Pre-increment: with two items the first press moves to index 1 and returns true, and
			// the second press reaches 2 and falls through to the base handler.
			if (++_itemIndex >= _items.Length)
				return false;
			_setItem();
			return true;
		}

		protected void _setItem()
		{
			var itemName = _items[_itemIndex];
			iconImage.SetSprite(itemName, _qiSceneName, ResourceType.SceneSprite);
			SetTitleText(LocaleManager.Instance.GetItemString(_qiSceneName, itemName));
		}
	}
}
