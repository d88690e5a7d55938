/*
 * A location scene that adds hints and magic stars on top of LocationScene. ShowHint picks random
 * magic-star items that are not already hinted and hands each one to HintsManager for animation.
 * OnClick cancels the hint on the clicked item, then tries Lua, then the item on the cursor, then
 * the item itself. Gaining and losing focus attach and detach the inventory drag-end callback.
 */
using System.Collections.Generic;
using ObleNia;
using ObleNia.Scene;
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace Game.Scene
{
	public class GameLocation : LocationScene
	{
		public IMagicStarsManager MagicStars { get; private set; }

		protected HintsManager hintsManager;

		public override IGameCursor GameCursor
		{
			get { return Game.GameCursor.Instance; }
		}

		public override IInventoryView InventoryView
		{
			get { return Game.UI.InventoryView.Instance; }
		}

		/// <summary>
		/// Выделяет объекты, используемые в пазле
		/// </summary>
		public virtual bool ShowHint(int numberOfHints = 1)
		{
			// A count below 1 requests a multi-hint: 3 by default, or the Lua config value if
			// present, which arrives as a double.
			if (numberOfHints < 1)
			{
				numberOfHints = 3;
				var v = LuaAppConfig.LuaHelper.LuaObject["multihint_objects_count"];
				if (v != null)
				{
					numberOfHints = (int) (double) v;
				}
			}

			var hinted = hintsManager.HintedItems;
			var arr = new List<ISceneItem>(numberOfHints);

			var allMagicSatrs = MagicStars.GetItemsWithMagicStars();
			var allMagicSataList = new List<ISceneItem>();
			foreach (var magicStar in allMagicSatrs)
			{
				if (!hinted.Contains(magicStar))
				{
					allMagicSataList.Add(magicStar);
				}
			}

			// Each pick is removed from the candidate list, so the chosen items are distinct. With
			// 5 candidates and 3 requested, 3 different items are chosen; with only 2 candidates,
			// just 2 are.
			for (int i = 0, count = Mathf.Min(numberOfHints, allMagicSataList.Count); i < count; i++)
			{
				var itemId = Random.Range(0, allMagicSataList.Count);
				arr.Add(allMagicSataList[itemId]);
				allMagicSataList.RemoveAt(itemId);
			}

			var arrCount = arr.Count;
			if (arrCount == 0)
			{
				return false;
			}

			for (var i = arrCount - 1; i >= 0; i--)
			{
				hintsManager.CreateHintAnimation(arr[i]);
			}

			return true;
		}

		protected override void _onFocus()
		{
			base._onFocus();

			// Ending a drag from the inventory is handled as a click on empty space.
			InventoryView.OnDrageEndItemFromInventory = delegate { OnClick(null); };
		}

		protected override void _onFocusLost()
		{
			base._onFocusLost();

			if (IsItemOnCursor())
			{
				// An item still held on the cursor is sent back to the inventory when focus is
				// lost.
				InventoryView.ReturnToInventoryItemOnCursor(true, false);
			}

			InventoryView.OnDrageEndItemFromInventory = null;
		}

		protected override void OnClick(ISceneItem item)
		{
			// выделения объектов

			if (item != null && hintsManager.HintedItems.Contains(item))
			{
				hintsManager.CancelHintAnimation(item);
			}

			bool handled;
			// Lua gets the click first, and processing stops here only when Lua reports the click
			// as handled.
			if (_onClickLua(item, out handled))
			{
				if (handled)
				{
					PlayClickEffect();
					return;
				}
			}

			if (IsItemOnCursor())
			{
				handled = OnClickWithItemOnCursor();
				if (!handled)
				{
					PlayItemWrongApplySound();
				}
			}
			else
			{
				if (item != null)
				{
					handled = OnClickItem(item);
				}
				if (!handled)
				{
					PlayBadClickSound();
				}
			}

			PlayClickEffect();
		}

		protected override void _onInit()
		{
			base._onInit();

			MagicStars = new MagicStarsManager(ParticlesGroup);
			hintsManager = new HintsManager(this);
		}

		protected override void _resetState()
		{
			MagicStars.Clear();
			base._resetState();
		}

		protected override void _onDestroy()
		{
			MagicStars.Destroy();

			base._onDestroy();
		}
	}
}
