/*
 * Sets up the chapter map's location cards and the knots linking them. On first entry, knots and
 * cards start hidden and are revealed later through OpenCard. When the scene's "save_migration"
 * flag is set, knot visibility is instead rebuilt from which cards are active, and the flag is
 * then cleared. While the map is active, window-close events are passed to Lua.
 */
using System.Collections.Generic;
using ObleNia.Chapters;
using ObleNia.Scene;
using ObleNia.Scene.SceneItems;
using ObleNia.Windows;
using UnityEngine;
using UnityEngine.Events;

namespace Game.Locations.Map
{
	public class Map : MapAbstract
	{
        [SerializeField]
        protected List<SceneItemAbstract> knots;

        protected override void _onInit()
		{
			base._onInit();

			// Migration runs once, because the flag is reset right after MigrateRoomCards.
			var migrate = (bool)DataAccess.Instance.SceneValueGet(ChaptersManager.Instance.CurChapterName, SceneName, "save_migration", false);
			if (migrate)
			{
				MigrateRoomCards();
				DataAccess.Instance.SceneValueSet(ChaptersManager.Instance.CurChapterName, SceneName, "save_migration", false);
			}
			else
			{
				if (EntryCount == 0)
				{
					for (int i = 0; i < knots.Count; i++)
					{
						knots[i].Hide();
					}
				}

				foreach (SceneItemAbstract sceneItem in SceneItemsCollection.Objects)
				{
					SceneItemLocCard item = sceneItem as SceneItemLocCard;
					if (item != null)
					{
						item.Initialize(LuaHelper);
						if (EntryCount == 0)
							item.Hide();
					}
				}
			}
		}

		public void OpenCard(string cardName)
		{
			SceneItemAbstract item = SceneItemsCollection.Get(cardName);
			if (item == null)
				return;

			// The card's parent object is shown by name before the card itself.
			ShowItem(item.GameObject.transform.parent.name);
			item.Show();
		}

		protected override void _onActivate()
		{
			base._onActivate();

			WindowsManager.Instance.OnCloseWindowByNameEvent.AddListener(_onCloseWindow);
		}

		protected override void _onDeactivate()
		{
			base._onDeactivate();

			WindowsManager.Instance.OnCloseWindowByNameEvent.RemoveListener(_onCloseWindow);
		}

		protected void _onCloseWindow(string windowName)
		{
			LuaHelper.CallFunction("extern_OnCloseWindow", windowName);
		}

		void MigrateRoomCards()
		{
			List <ISceneItem> openedCards = new List<ISceneItem>();

			foreach (SceneItemAbstract sceneItem in SceneItemsCollection.Objects)
			{
				SceneItemLocCard item = sceneItem as SceneItemLocCard;
				if (item == null)
					continue;

				item.Initialize(LuaHelper);

				// An active card marks its parent item as opened; knots in that list are shown and
				// all others are hidden.
				if (item.Active)
				{
					ISceneItem card = GetItem(item.GameObject.transform.parent.name);
					openedCards.Add(card);
				}
			}

			knots.ForEach(x =>
				{
					if (openedCards.Contains(x))
					{
						x.Show();
					}
					else
					{
						x.Hide();
					}
				});
		}
	}
}
