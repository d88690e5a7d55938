/*
 * Keeps at most one item on the pointer, drawn on the "_topCamera" layer and moved to the pointer
 * every frame. Both SetItem overloads drop any held item through RemoveItem before taking the new
 * one. Position maps the input point through "_topCamera" and applies the hot spot and finger
 * shift, and Update also places the inventory caption beside an active item.
 */
using System;
using ObleNia;
using ObleNia.CameraTools;
using ObleNia.GameCenter;
using ObleNia.InputSystem;
using ObleNia.Scene;
using ObleNia.Scene.SceneItems;
using Game.UI;
using UnityEngine;

namespace Game
{
	[DisallowMultipleComponent]
	public class GameCursor : MonoBehaviour, IGameCursor
	{
		#region IGameCursor implementation

		/// <summary>
		/// Set by the first component's Awake; any later component logs an error and leaves
		/// Instance on the first.
		/// </summary>
		public static IGameCursor Instance { get; private set; }

		public IInventoryItem ItemOnCursor { get; private set; }

	    public Action<ISceneItem> OnSetItemOnCursor { get; set; }

        public Func<IInventoryItem, InventoryItemChoicePriority> OverrideItemOnCursorChoicePriority { get; set; }

        /// <summary>
        /// Becomes true after an inventory item is held. The scene-item overload resets it to
        /// false, and RemoveItem leaves it unchanged.
        /// </summary>
        public bool HasCursorItemFromInventory { get; private set; }

		public Vector2 Position
		{
			get { return CalcPosition(CameraManager.ScreenToWorldPoint("_topCamera", _inputManager.ScreenPosition)); }
		}

		protected void Awake()
		{
			if (Instance != null)
			{
				Debug.LogErrorFormat("Allowed only one instance of game cursor.");
				return;
			}
			Instance = this;

			_inputManager = InputManager.Instance;
		}

		public void SetItem(ISceneItem sceneItem)
		{
			if (sceneItem == null)
			{
				Debug.LogErrorFormat("{0}: Can't pick null scene item.", GetType().Name);
				return;
			}

			if (ItemOnCursor != null)
				RemoveItem();
			ItemOnCursor = new InventoryItem(sceneItem);
			HasCursorItemFromInventory = false;
			SceneTools.SetLayerForCamera(ItemOnCursor.GameObject.transform, "_topCamera");
		}

		public void SetItem(IInventoryItem inventoryItem, bool isActive)
		{
			if (inventoryItem == null)
			{
				Debug.LogErrorFormat("{0}: Can't pick null inventory item.", GetType().Name);
				return;
			}

			if (ItemOnCursor != null)
				RemoveItem();

            var priority = InventoryItemChoicePriority.Default;
            if (OverrideItemOnCursorChoicePriority != null)
                priority = OverrideItemOnCursorChoicePriority(inventoryItem);
            inventoryItem.GenerateResourceKeys(priority);

            // Quest items are copied into a new InventoryItem. Other items go to
            // OnSetItemOnCursor, which must be assigned and must leave ItemOnCursor set, because
            // it is read right after.
            if (inventoryItem.IsQuestItem)
                ItemOnCursor = new InventoryItem(inventoryItem);
            else
				OnSetItemOnCursor(inventoryItem.SceneItem);

            // A quest item whose scene item was not found is not held.
            if (ItemOnCursor.SceneItem == null)
            {
                ItemOnCursor = null;
                return;
            }

            ItemOnCursor.Active = isActive;
            HasCursorItemFromInventory = true;
			SceneTools.SetLayerForCamera(ItemOnCursor.GameObject.transform, "_topCamera");
		}

		/// <summary>
		/// Does nothing when the cursor is empty. Quest-item objects are destroyed; other objects
		/// only go back to the active camera layer and stay in the scene.
		/// </summary>
		public void RemoveItem()
		{
			if (ItemOnCursor == null)
				return;
			SceneTools.SetActiveCameraLayer(ItemOnCursor.GameObject.transform);
			if (ItemOnCursor.IsQuestItem)
				Destroy(ItemOnCursor.GameObject);
			ItemOnCursor = null;
		}

		public bool HasCursorOver(CursorOverType cursorOverType)
		{
			var results = _uiRaycastProvider.GetRaycastResults();

			// No UI under the pointer counts as Scene only.
			if (results.Count == 0)
				return cursorOverType == CursorOverType.Scene;

			// A hit on the "back" object in the "ui_game_panel" scene means Inventory; any other
			// hit means UI.
			return (results.Find(x => string.Equals(x.gameObject.name, "back") && string.Equals(x.gameObject.scene.name, "ui_game_panel")).isValid ? CursorOverType.Inventory : CursorOverType.UI) == cursorOverType;
		}

		#endregion

		private readonly IUiRaycastProvider _uiRaycastProvider = new UiRaycastProvider();
		private IInputManager _inputManager;

		protected void Update()
		{
			if (ItemOnCursor != null && ItemOnCursor.SceneItem != null)
			{
				var _position = Position;
				ItemOnCursor.Position = _position;

				if (ItemOnCursor.Active)
				{
					// The caption normally sits 16 units left of the item. With the left hand it
					// is mirrored: at x 100 with width 40, x becomes 140, the delta becomes +16
					// and the caption lands at 156.
					var captionPositionDelta = CaptionPositionDelta;
					if (GameOptions.Instance.LeftHand)
					{
						_position.x += ItemOnCursor.SceneItem.Size.x;
						captionPositionDelta.x *= -1;
					}
					InventoryView.Instance.SetCaptionTextPosition(_position + captionPositionDelta);
				}
			}
		}

	    private static readonly Vector2 CaptionPositionDelta = new Vector2(-16, 0);

		/// <summary>
		/// Subtracting the hot spot puts that point of the item, not its origin, under the
		/// finger-shifted pointer. With nothing held, only the finger shift applies.
		/// </summary>
		protected Vector2 CalcPosition(Vector2 basePos)
		{
			return basePos - (ItemOnCursor == null ? Utils.vector2Zero : ItemOnCursor.HotSpot) + AppGlobal.GetFingerShift(GameOptions.Instance.LeftHand);
		}

	}
}
