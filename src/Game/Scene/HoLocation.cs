/*
 * Runs a search location: fills task slots from the HUD panels, picks which items to search for
 * (mixing in previously found ones by a Lua-supplied share), styles and completes tasks by play
 * mode, and adds a flashlight mode and droppable coin bonuses. The play mode is read from the
 * current chapter's map card on activation, and GetTask, TaskListSize, SetTaskData and the click
 * and drag overrides branch on it. In flashlight mode, pointer handlers added on activation and
 * removed on deactivation move or drag a circular effect, and the scene's own drag is suppressed.
 * Coins stay in bonusList from ThrowCoin until they are picked up or cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using ObleNia.ResourceSystem;
using ObleNia.Chapters;
using ObleNia.Scene;
using ObleNia.Scene.SceneItems;
using ObleNia.TaskSystem;
using ObleNia.UI;
using static ObleNia.Utils;
using ObleNia.CameraTools;
using ObleNia.Scene.HO;
using Game.Locations.Map;
using System;
using ObleNia;
using System.Collections;
using ObleNia.InputSystem;
using Game.UI;

namespace Game.Scene
{
    public class HoLocation : AbstractHoLocation
    {
        public IMagicStarsManager MagicStars { get; private set; }

        protected HashSet<LocationBonus> bonusList = new HashSet<LocationBonus>();

        [SerializeField]
		private bool _advancedHo;
		private IHintsManager _hintsManager;

		protected GameObject popupTextPrefab;
		protected GameObject coinPrefab;

		protected Color normalItemColor;
		protected Color specialItemColor;

		protected List<ITaskText> textsList;
		protected List<ITaskImage> shapesList;

		protected SceneItemLocCardAbstract locationCard;

		protected HoPlayMode playMode;

		protected Camera flHintsCamera;
		protected Camera sceneCamera;
		protected const float SceneScrollBorder = 0.065104164f;	// mouse coords, not world!
		protected const float FlashlightMoveSpeed = 3f;	// radius per sec
		/// <summary>
		/// Measured in scene units, truncated to a whole number; UpdateFlashlightRadius turns it
		/// into a fraction of the visible height.
		/// </summary>
		protected readonly float flashlightRadius = (int)(AppGlobal.Constants.DefaultSceneSize.y / 5);
		protected FlashlightEffect flashlightEffect;
		protected bool flashlightOn;
		protected bool flashlightMove;
		protected bool flashlightDragReady = false;
		protected bool flashlightBlockClick = false;
		protected float flashlightMoveRadius;

		/// <summary>
		/// Screen width over height. Multiplying the effect's x by it turns a width fraction into
		/// units of screen height, so it can be compared with pointer positions divided by
		/// Screen.height.
		/// </summary>
		protected float sceneAcpect;
		protected Rect sceneViewRect;

		protected override void _onInit()
		{
			// The text and shape slots are gathered before base._onInit. Text slots are blanked so
			// no earlier task names remain visible.
			var overlay = GamePanel.Instance.GetContent("ho_text_panel");
			var itemsCollection = overlay.ItemsCollection;
			textsList = new List<ITaskText>(itemsCollection.Count);
			foreach (var item in itemsCollection)
			{
				var taskText = (ITaskText)item;
				taskText.Text = string.Empty;
				textsList.Add(taskText);
			}

			overlay = GamePanel.Instance.GetContent("ho_shapes_panel");
			itemsCollection = overlay.ItemsCollection;
			shapesList = new List<ITaskImage>(itemsCollection.Count);
			foreach (var item in itemsCollection)
			{
				shapesList.Add((ITaskImage)item);
			}

			base._onInit();

			_hintsManager = new HintsManager(this);
			
			flashlightEffect = CameraEffects.GetEffect<FlashlightEffect>("_mainCamera");
			flHintsCamera = CameraManager.GetCamera("_flashlightModeCamera");

			popupTextPrefab = AssetBundlesManager.Instance.Load<GameObject>("Assets/GameData/_scenes/_locations/_common_prefabs/popupText.prefab");
			coinPrefab = AssetBundlesManager.Instance.Load<GameObject>("Assets/GameData/_scenes/_locations/_common_prefabs/sceneCoin.prefab");

			// Both colours come from Lua numbers, cast to uint and unpacked as packed colour
			// values.
			normalItemColor = ((uint)LuaHelper.LuaObject.GetNumber("normalItemColor")).ColorFromInt();
			specialItemColor = ((uint)LuaHelper.LuaObject.GetNumber("specialItemColor")).ColorFromInt();

			MagicStars = new MagicStarsManager(ParticlesGroup);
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

		protected override void OnActivate()
		{
			ObleNia.Scene.SceneItems.SceneItemAbstract mapSceneItem;
			// Names is the default, used when the map has no card for this scene or the card is
			// not a SceneItemEmLocCard. It is set before base.OnActivate, so any of this class's
			// overrides called during activation already see this location's mode.
			playMode = HoPlayMode.Names;
			if (ChaptersManager.Instance.CurChapter.MapScene.SceneItemsCollection.TryGet(SceneName, out mapSceneItem))
			{
				locationCard = mapSceneItem as SceneItemLocCardAbstract;
				if (locationCard != null)
				{
					var sceneEmItem = locationCard as SceneItemEmLocCard;
					if (sceneEmItem != null)
					{
						bool traceMeta, backgroundMeta;
						sceneEmItem.GetPlayModeUnfolded(out playMode, out traceMeta, out backgroundMeta);
					}
				}
			}
			
			base.OnActivate();

			GamePanel.Instance.SetItemsCounter(ItemsFound, ItemsToFindTotal);

			// Flashlight mode needs both the mode and a flashlight effect on the main camera;
			// otherwise flashlightOn stays false and every flashlight override falls back to base
			// behaviour.
			if (playMode == HoPlayMode.Flashlight && flashlightEffect)
			{
				sceneCamera = CameraManager.ActiveCamera;
				flHintsCamera.gameObject.SetActive(true);
				AjustFlashlightCamera();

				sceneAcpect = (float)Screen.width / Screen.height;
				var chapter = ChaptersManager.Instance.CurChapter;
				if (chapter != null)
				{
					sceneViewRect = ChaptersManager.Instance.CurChapter.SceneViewArea;
				}
				else
				{
					// The fallback covers the whole screen in pointer units, with x from 0 to the
					// aspect and y from 0 to 1.
					sceneViewRect = new Rect { xMin = 0f, xMax = sceneAcpect, yMin = 0f, yMax = 1f };
				}

				flashlightMove = false;
				flashlightDragReady = false;
				flashlightBlockClick = false;

				flashlightOn = true;
				flashlightEffect.enabled = true;
				flashlightEffect.Position = Utils.vector2Half;
				UpdateFlashlightRadius();
				// These three listeners are removed in _onDeactivate only while flashlightOn is
				// true, which keeps adding and removing paired.
				InputManager.Events.OnPointerDownEvent.AddListener(OnPointerDown);
				InputManager.Events.OnPointerPressEvent.AddListener(OnPointerPressed);
				InputManager.Events.OnDragEvent.AddListener(OnDrag);
			}
			else
			{
				flashlightOn = false;
			}
		}

		protected override void _onDeactivate()
		{
			// A forced pickup destroys leftover coins without calling the Lua pickup hook.
			PickUpAllBonuses(true);

			base._onDeactivate();

			if (!flashlightOn) return;
			
			flashlightOn = false;

			flashlightEffect.enabled = false;
			flHintsCamera.gameObject.SetActive(false);

			InputManager.Events.OnPointerDownEvent.RemoveListener(OnPointerDown);
			InputManager.Events.OnPointerPressEvent.RemoveListener(OnPointerPressed);
			InputManager.Events.OnDragEvent.RemoveListener(OnDrag);
		}

		protected override bool IsAdvancedHo { get { return _advancedHo; } }

		protected override IHintsManager HintsManager { get { return _hintsManager; } }

		protected override ITask GetTask(int index)
		{
			if (playMode == HoPlayMode.Shapes) return shapesList[index];

			return textsList[index];
		}

		protected override int TaskListSize { get { return playMode == HoPlayMode.Shapes ? shapesList.Count : textsList.Count; } }

		protected override void SetTaskData(int taskIndex, string itemName, int itemIndex)
		{
			if (playMode == HoPlayMode.Shapes)
			{
				// An index of 0 drops the number, so an item "cup" gives "cup_disabled" and index
				// 2 gives "cup_2_disabled".
				var spriteName = itemIndex != 0 ? TextUtils.FArgs("{0}_{1}_disabled", itemName, itemIndex) : TextUtils.FArgs("{0}_disabled", itemName);
				shapesList[taskIndex].SetSprite(spriteName, SceneName, ResourceType.SceneSprite);
			}
			else
			{
				var itemNameText = GetLocalizedName(itemName, itemIndex);
				if (playMode == HoPlayMode.Anagrams)
				{
					// In Anagrams mode the slot shows a shuffled name, and MarkTaskCompleted
					// restores the real one.
					itemNameText = itemNameText.Shuffle(true, false, 2, " ");
				}

				textsList[taskIndex].Text = itemNameText;
			}
		}

		protected override List<string> GetRandomItems(HashSet<string> sourceList, int numberOfItems)
		{
			// Example: 10 requested, reuse 0.3, 5 found: 3 reused, 7 fresh. If only 4 unfound
			// items remain, 5 are reused and 4 are fresh, and the 9 results trigger the warning.
			var csList = new HashSet<string>(sourceList);

			var availableItems = numberOfItems;
			var reusePercent = _getReuseItemsPercentLua();
			var result = new List<string>(numberOfItems);
			if (this.IsAdvancedHo == false && foundItems.Count > 0 && reusePercent > 0f)
			{
				reusePercent = Math.Min(reusePercent, 1f);

				// Math.Round rounds halves to even, so 2.5 gives 2. A positive share that rounds
				// to zero still reuses one found item.
				var foundItemsCount = Math.Min((int)Math.Round(numberOfItems * reusePercent), foundItems.Count);
				if (0 == foundItemsCount)
				{
					foundItemsCount = 1;
				}

				availableItems = numberOfItems - foundItemsCount;
				bool orderSwap = false;
				if (availableItems > 0)
				{
					csList.ExceptWith(foundItems);
					var uniqItemCount = csList.Count;
					// When every source item has been found, the found set is cleared, all
					// requests are drawn from the full source, and orderSwap skips reusing.
					if (uniqItemCount == 0)
					{
						ClearFoundItems();

						csList = new HashSet<string>(sourceList);

						availableItems = numberOfItems;
						orderSwap = true;
					}
					else if (availableItems > uniqItemCount)
					{
						// Too few unfound items, so more found ones are reused to make up the
						// number, capped by foundItems.Count.
						foundItemsCount = Math.Min(numberOfItems - uniqItemCount, foundItems.Count);

						availableItems = uniqItemCount;
					}
				}

				if (!orderSwap)
				{
					FillListWithRandomItems(foundItems, result, foundItemsCount);
				}
			}

			// The count is clamped to the pool size, so a small pool returns fewer items instead
			// of failing.
			if (availableItems > 0)
			{
				if (availableItems > csList.Count)
				{
					availableItems = csList.Count;
				}

				FillListWithRandomItems(csList, result, availableItems);
			}

			if (result.Count < numberOfItems)
			{
				Debug.LogWarningFormat("HoLocation: Not enough items to generate! Requested: {0}, foundItems.Count={1}, srcList.Count={2}", numberOfItems, foundItems.Count, csList.Count);
			}

			return result;
		}

		protected void FillListWithRandomItems(ICollection<string> srcList, ICollection<string> dstList, int numberOfItems)
		{
			// Samples without repeats by drawing from a copy and removing each pick. Callers keep
			// numberOfItems within the source size.
			var csList = new List<string>(srcList);
			for (var i = 0; i < numberOfItems; ++i)
			{
				var ind = UnityEngine.Random.Range(0, csList.Count);
				dstList.Add(csList[ind]);
				csList.RemoveAt(ind);
			}
		}

		protected override int GetAmountOfItemsToFind()
		{
			if (locationCard == null)
			{
				Debug.LogErrorFormat("HoLocation {0} has no Location Card on the Map! Possible method {1}() should be overrided.",
									 SceneName, "GetAmountOfItemsToFind");
				return 0;
			}

			return locationCard.ItemsCount;
		}

		protected override void OnAddToSearchList(string hoItemName, int taskIndex)
		{
			if (playMode == HoPlayMode.Shapes) return;

			// Only the first highIncludedItemsCount entries of includedItems get the special
			// colour. Shapes mode has no text to colour.
			if (highIncludedItemsCount > 0)
			{
				var index = includedItems.IndexOf(hoItemName);
				if (index >= 0 && index < highIncludedItemsCount)
				{
					textsList[taskIndex].Color = specialItemColor;
					return;
				}
			}

			textsList[taskIndex].Color = normalItemColor;
		}

		protected override void MarkTaskCompleted(ISceneItem item)
		{
			if (playMode == HoPlayMode.Anagrams)
			{
				var taskData = curSearchList[item.Id];
				textsList[taskData.textContentIdx].Text = GetLocalizedName(item.Name, taskData.count);
			}

			base.MarkTaskCompleted(item);
			GamePanel.Instance.SetItemsCounter(ItemsFound, ItemsToFindTotal);
		}

		protected override void AllObjectsFound()
		{
			PickUpAllBonuses(false);

			base.AllObjectsFound();
		}

		protected override List<int> CreateItemsAvailableForHintList()
		{
			var hintsList = base.CreateItemsAvailableForHintList();
			// Magic-star items are offered as hints only when the base list is empty, and items
			// already hinted are skipped.
			if (hintsList.Count > 0)
			{
				return hintsList;
			}

			var hintedItems = HintsManager.HintedItems;
			var magicStarsList = MagicStars.GetItemsWithMagicStars();
			foreach (var magicItem in magicStarsList)
			{
				if (hintedItems.Contains(magicItem)) continue;

				hintsList.Add(magicItem.Id);
			}

			return hintsList;
		}

		public void ThrowText(Vector2 screenPos, string text, string iconName = null)
		{
			var popupTextGo = UnityEngine.Object.Instantiate(popupTextPrefab);
			popupTextGo.transform.SetLayerForCamera("_sceneUICamera");

			var worldPos = CameraManager.ScreenToWorldPoint("_sceneUICamera", screenPos);

			var mtext = popupTextGo.transform.GetChild(0).GetComponent<GartevikText>();
			mtext.text = text;
			var iconTf = popupTextGo.transform.GetChild(1);
			if (!string.IsNullOrEmpty(iconName))
			{
				iconTf.GetComponent<GartevikImage>().Sprite = iconName;
			}
			else
			{
				iconTf.gameObject.SetActive(false);
			}

			var rect = (RectTransform)popupTextGo.transform;

			// The layout is rebuilt first so sizeDelta matches the new text before the popup is
			// kept inside the camera rect.
			UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
			var safeZone = CameraManager.GetCameraWorldRect("_sceneUICamera");
			var halfSize = rect.sizeDelta * 0.5f;
			if (worldPos.x - halfSize.x < safeZone.xMin)
				worldPos.x = safeZone.xMin + halfSize.x;
			else if (worldPos.x + halfSize.x > safeZone.xMax)
				worldPos.x = safeZone.xMax - halfSize.x;

			rect.position = worldPos;

			// The popup rises 60 units while fading over 1.3 s. The rise's completion destroys it,
			// whether it finished or was forced.
			var ltObj = LeanTween.moveY(popupTextGo, worldPos.y + 60f, 1.3f);
			AnimationHandler.RegisterEx(ltObj, popupTextGo,
										(go, forced) => {
											UnityEngine.Object.Destroy(go);
										});

			ltObj = LeanTween.alpha(popupTextGo.transform as RectTransform, 0, 1.3f);
			AnimationHandler.RegisterEx(ltObj, popupTextGo);
		}

		public void ThrowCoin(Vector2 screenPos)
		{
			var coinGo = UnityEngine.Object.Instantiate(coinPrefab);
			var coinComp = coinGo.GetComponent<LocationBonus>();
			// Tracked until picked up. If the drop animation ends without a click, the coin picks
			// itself up through PickUpBonus.
			bonusList.Add(coinComp);
			coinComp.transform.SetLayerForCamera("_sceneUICamera");

			var worldPos = CameraManager.ScreenToWorldPoint("_sceneUICamera", screenPos);

			coinComp.StartDropAnimation(AnimationHandler, worldPos, 1, () => {
				PickUpBonus(coinComp);
			});
		}

		protected void PickUpBonus(LocationBonus obj)
		{
			bonusList.Remove(obj);
			obj.StartPickAnimation();
			_onPickCoinLua(obj, false);
		}

		protected void PickUpAllBonuses(bool forced)
		{
			if (bonusList.Count == 0) return;

			// Called with forced false once all objects are found, where Lua is told each coin was
			// picked as forced. The set is cleared after the loop because it cannot be changed
			// while being iterated.
			foreach (var b in bonusList)
			{
				if (!forced)
				{
					_onPickCoinLua(b, true);
				}
				b.CancelAnimation();
				b.Destroy();
			}

			bonusList.Clear();
		}

		protected void OnPointerDown(Vector2 pos)
		{
			// Compares in screen-height units: on a 1920x1080 screen an effect at (0.5, 0.5) sits
			// at (0.889, 0.5). A press outside the circle starts moving the light and blocks that
			// click; a press inside it readies dragging.
			var mPos = InputManager.Instance.ScreenPosition / Screen.height;
			var effPos = flashlightEffect.Position;
			effPos.x *= sceneAcpect;
			if (Vector2.Distance(effPos, mPos) > flashlightEffect.Radius)
			{
				flashlightMove = true;
				flashlightBlockClick = true;
			}
			else {
				flashlightDragReady = true;
			}
		}

		protected void OnPointerPressed(Vector2 pos)
		{
			var mPos = InputManager.Instance.ScreenPosition / Screen.height;
			if (flashlightDragReady)
			{
				// While dragging, holding within SceneScrollBorder of the view edges scrolls the
				// scene by 350 units per second.
				var dist = 350f * Time.deltaTime;
				if (mPos.x < sceneViewRect.xMin + SceneScrollBorder)
				{
					DoSceneDrag(new Vector2(dist, 0));
				}
				else if (mPos.x > sceneViewRect.xMax - SceneScrollBorder)
				{
					DoSceneDrag(new Vector2(-dist, 0));
				}

				if (mPos.y < sceneViewRect.yMin + SceneScrollBorder)
				{
					DoSceneDrag(new Vector2(0, dist));
				}
				else if (mPos.y > sceneViewRect.yMax - SceneScrollBorder)
				{
					DoSceneDrag(new Vector2(0, -dist));
				}
			}

			if (!flashlightMove)
			{
				return;
			}

			var effPos = flashlightEffect.Position;
			effPos.x *= sceneAcpect;
			var distance = Vector2.Distance(effPos, mPos);

			// The light stops at 90% of its radius from the pointer and switches to drag mode, so
			// it does not jitter around the target.
			if (distance <= flashlightMoveRadius)
			{
				flashlightMove = false;
				flashlightDragReady = true;
				return;
			}

			// Moves in height units and then divides x by the aspect to store it back as a width
			// fraction.
			var date = Time.deltaTime * FlashlightMoveSpeed;
			effPos = Vector2.MoveTowards(effPos, mPos, date);
			effPos.x /= sceneAcpect;
			flashlightEffect.Position = effPos;
		}

		protected void OnDrag(DragEventData data)
		{
			if (!flashlightDragReady) return;

			var dragDelta = data.Delta;
			// The pixel delta becomes width and height fractions, matching the units of Position.
			dragDelta.x /= Screen.width;
			dragDelta.y /= Screen.height;

			flashlightEffect.Position += dragDelta;
		}

		protected override void OnDragEnd(ISceneItem item)
		{
			flashlightMove = false;
			flashlightDragReady = false;
			base.OnDragEnd(item);
		}

		protected override void OnClick(ISceneItem item)
		{
			if (!flashlightOn)
			{
				base.OnClick(item);
				return;
			}

			// A click ends a flashlight press, so all three flags are reset. The click reaches the
			// base only if the press did not start outside the light.
			if (!flashlightBlockClick)
			{
				base.OnClick(item);
			}

			flashlightBlockClick = false;
			flashlightMove = false;
			flashlightDragReady = false;
		}

		protected override void OnSceneDrag(Vector2 vector)
		{
			// In flashlight mode the scene scrolls only through the edge scrolling in
			// OnPointerPressed.
			if (!flashlightOn)
			{
				base.OnSceneDrag(vector);
			}
		}

		protected override void _onUpdate()
		{
			base._onUpdate();

			if (flashlightOn)
			{
				AjustFlashlightCamera();
			}
		}

		protected override void CreateHints(IList<int> itemsIdList)
		{
			// An empty camera name is passed when the flashlight is off; otherwise hints use the
			// flashlight hints camera, which _onUpdate keeps matched to the scene camera.
			var cameraName = !flashlightOn ? string.Empty : flHintsCamera.name;
			for (var i = 0; i < itemsIdList.Count; i++)
			{
				HintsManager.CreateHintAnimation(itemsIdList[i], null, cameraName);
			}
		}

		protected void AjustFlashlightCamera()
		{
			flHintsCamera.transform.position = sceneCamera.transform.position;
			flHintsCamera.orthographicSize = sceneCamera.orthographicSize;
		}

		protected void UpdateFlashlightRadius()
		{
			// The radius is a fraction of the visible height. For example, 153 units with an
			// orthographic size of 384 gives 153 / 768 ≈ 0.2.
			var size = CameraManager.ActiveCamera.orthographicSize * 2;
			var r = flashlightRadius / size;
			flashlightEffect.Radius = r;
			flashlightMoveRadius = r * 0.9f;
		}

		protected float _getReuseItemsPercentLua()
		{
			double reusePercent;
			// If the Lua call fails, the share is 0, which turns off item reuse.
			if (LuaHelper.CallFunction("extern_GetReuseItemsCount", out reusePercent))
				return (float)reusePercent;

			return 0f;
		}

		protected bool _onPickCoinLua(LocationBonus obj, bool forced)
		{
			return LuaHelper.CallFunction("extern_OnPickCoin", obj, forced);
		}
	}
}
