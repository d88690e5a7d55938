/*
 * Runs one location scene of the game: it pairs each lifecycle and input hook with a Lua function
 * named extern_ plus the hook's name, loaded from a per-scene script. Each public hook runs its C#
 * part and then its Lua part. Destroy is the exception: Lua runs first, because the C# part
 * disposes the Lua helper. The class restores saved item visibility, routes clicks and drags
 * either to Lua or to the item held on the game cursor, and pans and pinch-zooms the scene camera
 * within the scene's bounds. It also offers item, sorting and sound helpers, and sound names are
 * prefixed with the scene name.
 */
using System;
using System.Collections.Generic;
using ObleNia;
using ObleNia.AnimationHandlerInternal;
using ObleNia.Audio;
using ObleNia.CameraTools;
using ObleNia.InputSystem;
using ObleNia.Scene;
using ObleNia.Scene.SceneItems;
using UnityEngine;
using Path = System.IO.Path;
using Object = UnityEngine.Object;
using ObleNia.Chapters;


/// <summary>
/// _onInit fetches this component with GetComponent, so the attribute keeps that lookup from
/// finding nothing.
/// </summary>
[RequireComponent(typeof(SceneItemsCollection))]
public class LocationScene : CamFittedScene
{
	/// <summary>
	/// Read only by ScaleMax when Lua gives no value: zero or below yields 2.5, values up to 1
	/// yield 1, and larger values are used as they are.
	/// </summary>
	[SerializeField] private float _maxSceneScale;


	public SceneItemsCollection SceneItemsCollection { get; private set; }
	public IAnimationHandler AnimationHandler { get; private set; }
	public LocaleManager.LocaleGroup Locale { get; private set; }
	public IParticlesGroup ParticlesGroup { get; private set; }

	/// <summary>
	/// Null whenever there is no cursor, which in this class is always the case until a subclass
	/// overrides GameCursor.
	/// </summary>
	public IInventoryItem ItemOnCursor
	{
		get { return GameCursor == null ? null : GameCursor.ItemOnCursor; }
	}

	public LuaScriptHelper LuaHelper { get; private set; }

	/// <summary>
	/// The cursor and inventory methods below call this without a null check, so a scene that uses
	/// them must override it.
	/// </summary>
	public virtual IGameCursor GameCursor
	{
		get { return null; }
	}

	public virtual IInventoryView InventoryView
	{
		get { return null; }
	}

	/// <summary>
	/// Combines the scripts root, the current chapter's subfolder and the scene name, so a scene
	/// named "Hall" loads "Hall.lua" from that folder.
	/// </summary>
	public virtual string GetLuaScriptPath()
	{
		return Path.Combine(Path.Combine(ExtDataUpdater.LuaScriptsPath, ChaptersManager.Instance.CurLuaScriptsPath), SceneName + ".lua");
	}

	protected IInventory inventory;
	/// <summary>
	/// Set when the cursor item was picked up by a drag-begin event; LateUpdate then leaves the
	/// camera still so the drag moves the item instead.
	/// </summary>
	protected bool itemGotByDrag;
	/// <summary>
	/// Position and Active state captured just before an item goes onto the cursor, and put back
	/// when it is dropped to its origin.
	/// </summary>
	private Vector2 _itemOnCursorDefPos;
	private bool _itemOnCursorDefActive;
	/// <summary>
	/// Remembers which children _PostprocessCursorItems touched and how, so DropItemFromCursor can
	/// undo exactly those changes.
	/// </summary>
	protected bool cursorItemsWasHidden;
	protected List<ISceneItem> handledCursorItems;
	/// <summary>
	/// When set, this replaces the child restore in DropItemFromCursor.
	/// </summary>
	protected Action<Transform> dropItemFromCursorHandler;
	/// <summary>
	/// Filled on the first read of Size and never cleared.
	/// </summary>
	private Vector2? _sceneSize;
	/// <summary>
	/// -1 never equals a real layer, so the first SceneCamera read always performs the lookup.
	/// </summary>
	private int _sceneCameraLayer = -1;
	private Camera _sceneCamera;
	/// <summary>
	/// Lower limit for the camera's orthographic size while pinch-zooming; it is left unset when
	/// scaling is disabled.
	/// </summary>
	private float _cameraMinSize;
	private bool _scaleDisabled;




	/// <summary>
	/// The C# part runs first because it creates LuaHelper and loads the script that extern_OnInit
	/// lives in.
	/// </summary>
	public override void OnInit()
	{
		_onInit();
		_onInitLua();
	}

	/// <summary>
	/// The order matters: SceneItemsCollection must be set before LoadItemsState, and the particles
	/// group shares this scene's animation handler.
	/// </summary>
	protected virtual void _onInit()
	{
		base.OnInit();

		inventory = Inventory.Instance;
		SceneItemsCollection = GetComponent<SceneItemsCollection>();
		Locale = LocaleManager.Instance.GetGroup(SceneName, true);
		AnimationHandler = new AnimationHandler(new AnimationEntityRepository());
		ParticlesGroup = ParticlesManager.Instance.GetGroup(SceneName, true);
		ParticlesGroup.AnimationHandler = AnimationHandler;
		LoadItemsState();

		LuaHelper = new LuaScriptHelper();
		var fileName = GetLuaScriptPath();
		// The script is optional, and the helper is created whether or not the file exists.
		if (System.IO.File.Exists(fileName))
		{
			LuaHelper.LoadScript(fileName, this);
		}

		// Any value in (0, 1] turns pinch zoom off. Otherwise, for example, CameraMaxSize 768 and
		// ScaleMax 2.5 give a minimum size of floor(307.2) = 307.
		var maxSceneScale = ScaleMax;
		if (maxSceneScale > 0.0f && maxSceneScale <= 1.0f)
		{
			_scaleDisabled = true;
		}
		else
		{
			_cameraMinSize = (float) Math.Floor(CameraMaxSize / maxSceneScale);
		}
	}

	/// <summary>
	/// Reads two saved sets for the current chapter and scene, "item_vis" for Active and "item_dis"
	/// for Disabled, each as parallel "name" and "value" lists. Names with no matching item are
	/// skipped.
	/// </summary>
	protected virtual void LoadItemsState()
	{
		var saves = DataAccess.Instance.SceneValuesGetByExt(ChaptersManager.Instance.CurChapterName, SceneName, "item_vis");
		var saveNames = saves["name"];
		var saveVals = saves["value"];

		for (int i = 0; i < saveNames.Count; ++i)
		{
			SceneItemAbstract item;
			if (SceneItemsCollection.TryGet((string) (saveNames[i]), out item))
			{
				// Convert.ChangeType accepts strings such as "True" and numbers, where any
				// non-zero number becomes true.
				bool newActiveValue = (bool) Convert.ChangeType(saveVals[i], typeof(bool));
				item.Active = newActiveValue;
			}
		}

		saves = DataAccess.Instance.SceneValuesGetByExt(ChaptersManager.Instance.CurChapterName, SceneName,  "item_dis");
		saveNames = saves["name"];
		saveVals = saves["value"];

		for (int i = 0; i < saveNames.Count; ++i)
		{
			SceneItemAbstract item;
			if (SceneItemsCollection.TryGet((string) (saveNames[i]), out item))
			{
				bool newDisabledValue = (bool) Convert.ChangeType(saveVals[i], typeof(bool));
				item.Disabled = newDisabledValue;
			}
		}
	}



	public virtual void ResetState()
	{
		_resetState();
		_resetStateLua();
	}

	/// <summary>
	/// Every item first goes back to its defaults, active and enabled, and then the saved state is
	/// applied again. A reset therefore ends at the last saved state, not at the bare defaults.
	/// </summary>
	protected virtual void _resetState()
	{
		foreach (var sceneItem in SceneItemsCollection.Objects)
		{
			sceneItem.ResetToDefault();
			sceneItem.Active = true;
			sceneItem.Disabled = false;
		}

		LoadItemsState();
	}

	/// <summary>
	/// extern_OnUpdate is called on every frame.
	/// </summary>
	protected override void OnUpdate()
	{
		_onUpdate();
		_onUpdateLua();
	}

	protected virtual void _onUpdate()
	{
		base.OnUpdate();

	}

	/// <summary>
	/// UI clicks matter here only when an item on the cursor may be dropped onto the inventory.
	/// </summary>
	protected virtual void OnUiClick(Vector2 position)
	{
		OnActionWithItemOnCursorWithUI();
	}

	/// <summary>
	/// If Lua handles the click and returns true, nothing else runs, not even the click effect.
	/// Otherwise a held item takes priority over the clicked one, and a click on empty space with
	/// nothing held plays only the effect.
	/// </summary>
	protected virtual void OnClick(ISceneItem item)
	{
		bool luaResult;
		if (_onClickLua(item, out luaResult))
		{
			if (luaResult)
			{
				return;
			}
		}

		if (IsItemOnCursor())
		{
			OnClickWithItemOnCursor();
		}
		else if (item != null)
		{
			OnClickItem(item);
		}

		PlayClickEffect();
	}

	/// <summary>
	/// Returns true only when extern_OnClickItem ran and returned true.
	/// </summary>
	protected virtual bool OnClickItem(ISceneItem item)
	{
		bool luaResult;
		if (_onClickItemLua(item, out luaResult))
		{
			if (luaResult)
			{
				return true;
			}
		}

		return false;
	}

	protected virtual bool OnClickWithItemOnCursor()
	{
		bool usedInScene;

		// Without a Lua handler the item counts as not used and goes back to the inventory.
		_onClickWithItemOnCursorLua(out usedInScene);
		// Only items taken from the inventory are handled here; other cursor items stay where they
		// are.
		if (GameCursor.HasCursorItemFromInventory)
		{
			if (usedInScene)
			{
				// An item used in the scene leaves the inventory without being saved. Quest
				// items are removed from the cursor outright; others go back to their origin
				// hidden.
				inventory.Remove(ItemOnCursor.Name, serialize: false);
				ItemOnCursor.Active = true;
				if (ItemOnCursor.IsQuestItem)
				{
					GameCursor.RemoveItem();
				}
				else
				{
					DropItemFromCursor(CursorItemDropTypes.DropToOriginAsInactive);
				}
			}
			else if (InventoryView != null)
			{
				InventoryView.ReturnToInventoryItemOnCursor();
			}
		}
		return usedInScene;
	}

	/// <summary>
	/// Returns false when Lua does not handle the call.
	/// </summary>
	protected virtual bool OnClickWithItemOnCursorInInventory()
	{
		bool usedInScene;
		if (_onClickWithItemOnCursorInInventoryLua(out usedInScene))
		{
			return usedInScene;
		}
		return false;
	}

	/// <summary>
	/// Apart from the Lua call, nothing happens here in this class.
	/// </summary>
	protected virtual void OnDragBegin(ISceneItem item)
	{
		bool luaResult;
		if (_onDragBeginLua(item, out luaResult))
		{
			if (luaResult)
			{
				return;
			}
		}
	}

	/// <summary>
	/// The Lua result is ignored, and the drop is always checked against the inventory afterward.
	/// </summary>
	protected virtual void OnDragEnd(ISceneItem item)
	{
		bool luaResult;
		_onDragEndLua(item, out luaResult);
		OnActionWithItemOnCursorWithUI();
	}

	/// <summary>
	/// Acts only when an item is held, no item in the inventory view is selected by a click, and
	/// the cursor is over the inventory. If Lua reports the item used there, it goes back into the
	/// inventory view.
	/// </summary>
	protected virtual void OnActionWithItemOnCursorWithUI()
	{
		if (InventoryView != null &&
		    InventoryView.HasItemSelectedByClick == false &&
		    IsItemOnCursor() &&
		    GameCursor.HasCursorOver(CursorOverType.Inventory))
		{
			if (OnClickWithItemOnCursorInInventory())
			{
				InventoryView.ReturnToInventoryItemOnCursor();
			}
		}
	}


	protected override void OnActivate()
	{
		_onActivate();
		_onActivateLua();
	}

	/// <summary>
	/// Animation registration starts on activation, and _onDeactivate cancels everything again.
	/// </summary>
	protected virtual void _onActivate()
	{
		base.OnActivate();
		AnimationHandler.RegisterAll<IAnimationHandlerRegistar>(this);
	}

	protected override void OnDeactivate()
	{
		_onDeactivate();
		_onDeactivateLua();
	}

	protected virtual void _onDeactivate()
	{
		base.OnDeactivate();
		AnimationHandler.CancelAll();
	}

	protected override void OnFocus()
	{
		_onFocus();
		_onFocusLua();
	}

	/// <summary>
	/// Each listener added here is removed in _onFocusLost, so the two must stay paired or clicks
	/// would be handled twice after the next focus.
	/// </summary>
	protected virtual void _onFocus()
	{
		base.OnFocus();
		SceneItemsCollection.onClickEvent.AddListener(OnClick);
		SceneItemsCollection.onDragBeginEvent.AddListener(OnDragBegin);
		SceneItemsCollection.onDragEndEvent.AddListener(OnDragEnd);

		if (GameCursor != null)
		{
			// Cursor requests to hold an item always hide that item's children.
			GameCursor.OnSetItemOnCursor = x => SetItemOnCursor(x, true);
		}

		InputManager.Events.OnUiClickEvent.AddListener(OnUiClick);
	}

	protected override void OnFocusLost()
	{
		_onFocusLost();
		_onFocusLostLua();
	}

	protected virtual void _onFocusLost()
	{
		base.OnFocusLost();
		SceneItemsCollection.onClickEvent.RemoveListener(OnClick);
		SceneItemsCollection.onDragBeginEvent.RemoveListener(OnDragBegin);
		SceneItemsCollection.onDragEndEvent.RemoveListener(OnDragEnd);

		if (GameCursor != null)
		{
			GameCursor.OnSetItemOnCursor = null;
		}

		InputManager.Events.OnUiClickEvent.RemoveListener(OnUiClick);
	}


	/// <summary>
	/// Lua must run before _onDestroy disposes LuaHelper.
	/// </summary>
	protected override void OnDestroy()
	{
		_onDestroyLua();
		_onDestroy();
	}

	protected virtual void _onDestroy()
	{
		ParticlesManager.Instance.RemoveGroup(SceneName);
		LuaHelper.Dispose();
		base.OnDestroy();
	}


	/// <summary>
	/// Logs a warning and does nothing when no chapter is loaded.
	/// </summary>
	public void MarkCompleted()
	{
		var curChapter = ChaptersManager.Instance.CurChapter;
		if (curChapter == null)
		{
			Debug.LogWarningFormat("LocationScene: Scene '{0}' can't be marked as completed because no any loaded chapter!", SceneName);
			return;
		}

		ChaptersManager.Instance.CurChapter.MarkSceneCompleted(SceneName);
	}

	public virtual void SetAnimationPause(bool flag)
	{
		_setAnimationPause(flag);
		_setAnimationPauseLua(flag);
	}

	protected virtual void _setAnimationPause(bool flag)
	{
		if (flag)
		{
			AnimationHandler.PauseAll();
		}
		else
		{
			AnimationHandler.ResumeAll();
		}
	}

	public virtual void Solve()
	{
		_solve();
		_solveLua();
	}

	/// <summary>
	/// Empty here, so solving a scene is left to Lua or to subclasses.
	/// </summary>
	protected virtual void _solve() {}



	/// <summary>
	/// Runs only while the scene is focused and drag is enabled. A drag that did not start over the
	/// UI pans the camera, unless the held item was picked up by that drag. A pinch that did not
	/// start over UI zooms, unless scaling is disabled.
	/// </summary>
	protected void LateUpdate()
	{
		if (!InFocus || !IsSceneDragEnabled)
		{
			return;
		}

		var inputEvent = InputManager.Instance.CurrentEvent;
		if (inputEvent.Type == InputManagerEvent.DragEvent && inputEvent.DragEventData.DragStartedOverUi == false)
		{
			if (!IsItemOnCursor() || !itemGotByDrag)
			{
				OnSceneDrag(inputEvent.DragEventData.Delta);
			}
		}
		else if (!_scaleDisabled && inputEvent.Type == InputManagerEvent.PinchEvent && inputEvent.PinchEventData.DragStartedOverUi == false)
		{
			var pinchData = inputEvent.PinchEventData;
			OnSceneScale(pinchData.Center, pinchData.Distance);
		}
	}

	protected virtual void OnSceneDrag(Vector2 vector)
	{
		DoSceneDrag(vector);
	}

	protected virtual void OnSceneScale(Vector2 center, float distance)
	{
		DoSceneScale(center, distance);
	}


	/// <summary>
	/// Converts screen pixels into world units: the delta is scaled by 2 * orthographicSize /
	/// Screen.height, so size 384 on a 768-pixel screen moves 1 unit per pixel.
	/// </summary>
	protected void DoSceneDrag(Vector2 vector)
	{
		var camSize = Size;
		var camera = SceneCamera;
		float movementFactor = camera.orthographicSize / camSize.y * 2;
		float halfHeight = camera.orthographicSize;
		float halfWidth = halfHeight * Screen.width / Screen.height;
		// When the view is within 2 units of the scene width, half its width is snapped to half
		// the scene width. A 2047-unit view over a 2048-unit scene then stays at x = 1024.
		if (Math.Abs(halfWidth * 2 - camSize.x) < 2)
		{
			halfWidth = camSize.x / 2;
		}

		var position = camera.transform.position;
		position -= (Vector3) vector * movementFactor * camSize.y / Screen.height;
		ValidateCameraPosition(ref position, halfWidth, halfHeight);
		camera.transform.position = position;
	}

	protected void DoSceneScale(Vector2 center, float distance)
	{
		var camera = SceneCamera;
		var orthographicSize = camera.orthographicSize;
		// Equivalent to size * (1 - 2 * distance / Screen.height): size 600, screen height 1200
		// and distance 60 give 540, which zooms in. The result is then clamped to [_cameraMinSize,
		// CameraMaxSize].
		var newSize = orthographicSize - distance * orthographicSize * 2 / Screen.height;
		if (newSize > CameraMaxSize)
		{
			newSize = CameraMaxSize;
		}
		else if (newSize < _cameraMinSize)
		{
			newSize = _cameraMinSize;
		}

		var position = camera.transform.position;
		float zCoord = position.z;
		// Scaling the offset from the pinch center by the same ratio as the size keeps the point
		// under the fingers in place, and z is kept unchanged.
		var posWithoutCenter = position - (Vector3) center;
		posWithoutCenter *= newSize / orthographicSize;
		position = posWithoutCenter + (Vector3) center;
		position.z = zCoord;

		float halfWidth = newSize * Screen.width / Screen.height;
		ValidateCameraPosition(ref position, halfWidth, newSize);

		camera.transform.position = position;
		CameraManager.SetOrthographicSize(camera, newSize);
	}

	/// <summary>
	/// Keeps the view inside the scene: x lies between ceil(halfWidth) and the truncated sceneWidth
	/// - halfWidth. A scene 2048 wide with half width 512.3 limits x to [513, 1535]; y is limited
	/// the same way.
	/// </summary>
	public void ValidateCameraPosition(ref Vector3 position, float camHalfWidth, float camHalfHeight)
	{
		Vector2 size = Size;

		if (position.x < Math.Ceiling(camHalfWidth))
		{
			position.x = (float) Math.Ceiling(camHalfWidth);
		}
		else if (position.x > (int) (size.x - camHalfWidth))
		{
			position.x = (int) (size.x - camHalfWidth);
		}

		if (position.y < Math.Ceiling(camHalfHeight))
		{
			position.y = (float) Math.Ceiling(camHalfHeight);
		}
		else if (position.y > (int) (size.y - camHalfHeight))
		{
			position.y = (int) (size.y - camHalfHeight);
		}
	}


	public override Vector2 Size
	{
		get
		{
			// Uses the size of the item named "background" when there is one, otherwise the base
			// size.
			if (_sceneSize != null)
			{
				return _sceneSize.Value;
			}

			SceneItemAbstract background;
			_sceneSize = SceneItemsCollection.TryGet("background", out background) ? background.Size : base.Size;
			return _sceneSize.Value;
		}
	}

	/// <summary>
	/// Scale compares the default scene's half-height with the orthographic size. A default height
	/// of 1536 with size 384 gives 2, and the setter applies the inverse.
	/// </summary>
	public virtual float Scale
	{
		get
		{
			var camSize = AppGlobal.Constants.DefaultSceneSize;
			return camSize.y * 0.5f / SceneCamera.orthographicSize;
		}
		set
		{
			var camSize = AppGlobal.Constants.DefaultSceneSize;
			CameraManager.SetOrthographicSize(SceneCamera, camSize.y * 0.5f / value);
		}
	}

	public virtual float ScaleMax
	{
		get
		{
			float result;
			// A Lua value, when present, is used as it is, without the range mapping below.
			if (_getMaxSceneScaleLua(out result))
			{
				return result;
			}

			if (_maxSceneScale <= 0.0f)
			{
				return 2.5f;
			}
			if (_maxSceneScale <= 1.0)
			{
				return 1f;
			}
			return _maxSceneScale;
		}
	}

	/// <summary>
	/// The scale at which the camera is at CameraMaxSize, which is the widest view.
	/// </summary>
	public float ScaleMin
	{
		get
		{
			return AppGlobal.Constants.DefaultSceneSize.y * 0.5f / CameraMaxSize;
		}
	}


	public virtual bool IsSceneDragEnabled
	{
		get
		{
			bool result;
			if (_isSceneDragEnabledLua(out result))
			{
				return result;
			}

			return true;
		}
	}

	/// <summary>
	/// The camera is looked up again only when this object's layer changes.
	/// </summary>
	public Camera SceneCamera
	{
		get
		{
			int currentLayer = gameObject.layer;
			if (currentLayer == _sceneCameraLayer)
			{
				return _sceneCamera;
			}

			_sceneCameraLayer = currentLayer;
			_sceneCamera = CameraManager.GetCameraForLayer(_sceneCameraLayer);
			return _sceneCamera;
		}
	}

	/// <summary>
	/// Each wrapper calls one extern_ function by name. Callers check the returned bool before
	/// trusting any out value.
	/// </summary>
	protected bool _onInitLua()
	{
		return LuaHelper.CallFunction("extern_OnInit");
	}

	protected bool _resetStateLua()
	{
		return LuaHelper.CallFunction("extern_ResetState");
	}

	protected bool _onActivateLua()
	{
		return LuaHelper.CallFunction("extern_OnActivate");
	}

	protected bool _onDeactivateLua()
	{
		return LuaHelper.CallFunction("extern_OnDeactivate");
	}

	protected bool _onFocusLua()
	{
		return LuaHelper.CallFunction("extern_OnFocus");
	}

	protected bool _onFocusLostLua()
	{
		return LuaHelper.CallFunction("extern_OnFocusLost");
	}

	protected bool _onDestroyLua()
	{
		return LuaHelper.CallFunction("extern_OnDestroy");
	}

	protected bool _onUpdateLua()
	{
		return LuaHelper.CallFunction("extern_OnUpdate");
	}

	protected bool _onClickLua(ISceneItem item, out bool result)
	{
		return LuaHelper.CallFunction("extern_OnClick", out result, item);
	}

	protected bool _onClickItemLua(ISceneItem item, out bool result)
	{
		return LuaHelper.CallFunction("extern_OnClickItem", out result, item);
	}

	protected bool _onClickWithItemOnCursorLua(out bool result)
	{
		return LuaHelper.CallFunction("extern_OnClickWithItemOnCursor", out result);
	}

	protected bool _onClickWithItemOnCursorInInventoryLua(out bool result)
	{
		return LuaHelper.CallFunction("extern_OnClickWithItemOnCursorInInventory", out result);
	}

	protected bool _onDragBeginLua(ISceneItem item, out bool result)
	{
		return LuaHelper.CallFunction("extern_OnDragBegin", out result, item);
	}

	protected bool _onDragEndLua(ISceneItem item, out bool result)
	{
		return LuaHelper.CallFunction("extern_OnDragEnd", out result, item);
	}

	protected bool _setAnimationPauseLua(bool flag)
	{
		return LuaHelper.CallFunction("extern_SetAnimationPause", flag);
	}

	protected bool _solveLua()
	{
		return LuaHelper.CallFunction("extern_Solve");
	}

	protected bool _isSceneDragEnabledLua(out bool result)
	{
		return LuaHelper.CallFunction("extern_IsSceneDragEnabled", out result);
	}

	protected bool _getMaxSceneScaleLua(out float result)
	{
		return LuaHelper.CallFunction("extern_GetMaxSceneScale", out result);
	}

	protected bool _playClickEffectLua()
	{
		return LuaHelper.CallFunction("extern_PlayClickEffect");
	}

	protected bool _playBadClickSoundLua()
	{
		return LuaHelper.CallFunction("extern_PlayBadClickSound");
	}

	/// <summary>
	/// Unlike its neighbours, this name has no Lua suffix, but it works the same way.
	/// </summary>
	protected bool _playItemWrongApplySound()
	{
		return LuaHelper.CallFunction("extern_PlayItemWrongApplySound");
	}






	public ISceneItem GetItem(string itemName)
	{
		return SceneItemsCollection.Get(itemName);
	}

	public T GetItem<T>(string itemName) where T : class, ISceneItem
	{
		return GetItem(itemName) as T;
	}

	public ISceneItem GetItem(int itemId)
	{
		return SceneItemsCollection.Get(itemId);
	}

	/// <summary>
	/// The Hide, Show and SetItemActive helpers quietly skip names or IDs that match no item.
	/// </summary>
	public void HideItem(int itemId)
	{
		var item = SceneItemsCollection.Get(itemId);
		if (item != null)
		{
			item.Hide();
		}
	}

	public void HideItem(string itemName)
	{
		var item = SceneItemsCollection.Get(itemName);
		if (item != null)
		{
			item.Hide();
		}
	}

	public void ShowItem(int itemId)
	{
		var item = SceneItemsCollection.Get(itemId);
		if (item != null)
		{
			item.Show();
		}
	}

	public void ShowItem(string itemName)
	{
		var item = SceneItemsCollection.Get(itemName);
		if (item != null)
		{
			item.Show();
		}
	}

	public void SetItemActive(int itemId, bool value)
	{
		var item = SceneItemsCollection.Get(itemId);
		if (item != null)
		{
			item.Active = value;
		}
	}

	public void SetItemActive(string itemName, bool value)
	{
		var item = SceneItemsCollection.Get(itemName);
		if (item != null)
		{
			item.Active = value;
		}
	}

	public void SetItemTopOrder(int itemId)
	{
		var item = SceneItemsCollection.Get(itemId);
		SetItemTopOrder(item);
	}

	public void SetItemTopOrder(string itemName)
	{
		var item = SceneItemsCollection.Get(itemName);
		SetItemTopOrder(item);
	}

	/// <summary>
	/// If the top order is 10, an item at 3 moves to 11, while an item already at 10 stays put.
	/// Unlike the Hide and Show helpers, this one does not check for a missing item.
	/// </summary>
	public void SetItemTopOrder(ISceneItem item)
	{
		var topOrder = SortingOrderProvider.GetTopOrder(this);
		if (item.OrderInLayer != topOrder)
		{
			item.OrderInLayer = topOrder + 1;
		}
	}

	public void BringItemToFront(int itemId, string layerName = nameof(Layer.OverUI))
	{
		var item = SceneItemsCollection.Get(itemId);
		BringItemToFront(item, layerName);
	}

	public void BringItemToFront(string itemName, string layerName = nameof(Layer.OverUI))
	{
		var item = SceneItemsCollection.Get(itemName);
		BringItemToFront(item, layerName);
	}


	/// <summary>
	/// Adds a SortingGroup on the given layer that keeps the item's order, and does nothing when
	/// one is already there. BringItemToDefault removes it again.
	/// </summary>
	public void BringItemToFront(ISceneItem item, string layerName = nameof(Layer.OverUI))
	{
		if (item == null || item.GameObject.GetComponent<UnityEngine.Rendering.SortingGroup>() != null)
		{
			return;
		}

		var sortingGroup = item.GameObject.AddComponent<UnityEngine.Rendering.SortingGroup>();
		sortingGroup.sortingLayerName = layerName;
		sortingGroup.sortingOrder = item.OrderInLayer;
	}

	public void BringItemToDefault(int itemId)
	{
		var item = SceneItemsCollection.Get(itemId);
		BringItemToDefault(item);
	}

	public void BringItemToDefault(string itemName)
	{
		var item = SceneItemsCollection.Get(itemName);
		BringItemToDefault(item);
	}

	public void BringItemToDefault(ISceneItem item)
	{
		if (item == null)
		{
			return;
		}
		var sortingGroup = item.GameObject.GetComponent<UnityEngine.Rendering.SortingGroup>();
		if (sortingGroup != null)
		{
			Object.Destroy(sortingGroup);
		}
	}

	/// <summary>
	/// Both handlers are required: setHandler receives the held item's transform now, and
	/// dropHandler takes over the child restore on drop.
	/// </summary>
	protected void SetItemOnCursor(ISceneItem item, Action<Transform> setHandler, Action<Transform> dropHandler)
	{
		if (!_SetItemOnCursor(item))
		{
			return;
		}

		if (setHandler == null || dropHandler == null)
		{
			Debug.LogError("SetItemOnCursor: 'setHandler' and 'dropHandler' must be defined! ");
			return;
		}

		dropItemFromCursorHandler = dropHandler;

		setHandler(ItemOnCursor.GameObject.transform);
	}

	/// <summary>
	/// Clears any custom drop handler, so DropItemFromCursor will use the child restore.
	/// </summary>
	public virtual void SetItemOnCursor(ISceneItem item, bool hideChildren = true)
	{
		if (!_SetItemOnCursor(item))
		{
			return;
		}

		dropItemFromCursorHandler = null;

		_PostprocessCursorItems(hideChildren);
	}

	/// <summary>
	/// Rejects null or the item that is already held. Any previously held item first returns to its
	/// origin and earlier Active state, and only then is the new item's state captured, moved above
	/// the UI and made active.
	/// </summary>
	protected virtual bool _SetItemOnCursor(ISceneItem item)
	{
		if (item == null || (ItemOnCursor != null && item.Id == ItemOnCursor.Id))
		{
			Debug.LogWarningFormat("Method 'SetItemOnCursor' in scene '{0}' called with {1} item!", SceneName,
				item != null ? "the same" : "null");
			return false;
		}

		itemGotByDrag = InputManager.Instance.CurrentEvent.Type == InputManagerEvent.DragBeginEvent;

		if (ItemOnCursor != null)
		{
			RestoreItemFromCursorDefaults();
			ItemOnCursor.Active = _itemOnCursorDefActive;
		}

		_itemOnCursorDefActive = item.Active;
		_itemOnCursorDefPos = item.Position;
		item.SortingLayer = Layer.OverUI;
		item.Active = true;

		GameCursor.SetItem(item);
		return true;
	}

	/// <summary>
	/// Only direct, active children that carry an ISceneItem are processed. They are hidden or
	/// raised to OverUI, and each one is recorded so the drop can reverse it.
	/// </summary>
	protected void _PostprocessCursorItems(bool hide)
	{
		cursorItemsWasHidden = hide;

		handledCursorItems = new List<ISceneItem>();
		foreach (Transform transformItem in ItemOnCursor.GameObject.transform)
		{
			var sceneItem = transformItem.GetComponent<ISceneItem>();
			if (sceneItem == null || sceneItem.Active == false)
			{
				continue;
			}

			if (hide)
			{
				sceneItem.Active = false;
			}
			else
			{
				sceneItem.SortingLayer = Layer.OverUI;
			}

			handledCursorItems.Add(sceneItem);
		}
	}

	/// <summary>
	/// Drop leaves the item where it is on the Main layer, and makes it active when an inventory
	/// item is selected by click. The DropToOrigin types restore position and layer; DropToOrigin
	/// also restores the earlier Active state, AsActive leaves the item active, and AsInactive
	/// hides it.
	/// </summary>
	public virtual void DropItemFromCursor(CursorItemDropTypes value = CursorItemDropTypes.Drop)
	{
		if (!IsItemOnCursor())
		{
			Debug.LogWarningFormat("Method 'DropItemFromCursor' in scene '{0}' called while nothing on cursor!!", SceneName);
			return;
		}

		switch (value)
		{
			case CursorItemDropTypes.Drop:
				if (InventoryView.HasItemSelectedByClick)
				{
					ItemOnCursor.Active = true;
				}
				ItemOnCursor.SortingLayer = Layer.Main;
				break;

			case CursorItemDropTypes.DropToOrigin:
				RestoreItemFromCursorDefaults();
				ItemOnCursor.Active = _itemOnCursorDefActive;
				break;

			case CursorItemDropTypes.DropToOriginAsActive:
				RestoreItemFromCursorDefaults();
				break;

			case CursorItemDropTypes.DropToOriginAsInactive:
				RestoreItemFromCursorDefaults();
				ItemOnCursor.Active = false;
				break;
		}

		if (dropItemFromCursorHandler != null)
		{
			dropItemFromCursorHandler(ItemOnCursor.GameObject.transform);
		}
		else
		{
			foreach (var item in handledCursorItems)
			{
				if (cursorItemsWasHidden)
				{
					item.Active = true;
				}
				else
				{
					item.SortingLayer = Layer.Main;
				}
			}
		}

		// The cursor is cleared last, because every step above reads the item through
		// ItemOnCursor.
		GameCursor.RemoveItem();
	}

	protected void RestoreItemFromCursorDefaults()
	{
		ItemOnCursor.Position = _itemOnCursorDefPos;
		ItemOnCursor.SortingLayer = Layer.Main;
	}

	public bool IsItemOnCursor()
	{
		return ItemOnCursor != null;
	}



	/// <summary>
	/// The sound helpers prefix names with the scene, so "door" in scene "Hall" becomes
	/// "Hall:door".
	/// </summary>
	public void SoundPlay(string soundName, float volume = 1f, bool loop = false, bool fade = false,
		bool restart = false, Action<bool> callback = null)
	{
		SoundPlayer.Instance.Play(BuildSoundName(soundName), volume, loop, fade, restart, callback);
	}

	public void SoundStop(string soundName, bool fade = false)
	{
		SoundPlayer.Instance.Stop(BuildSoundName(soundName), fade);
	}

	public ITrack GetSound(string soundName)
	{
		return SoundPlayer.Instance.GetTrack(BuildSoundName(soundName));
	}

	protected virtual void PlayClickEffect()
	{
		_playClickEffectLua();
	}

	protected virtual void PlayBadClickSound()
	{
		_playBadClickSoundLua();
	}

	protected virtual void PlayItemWrongApplySound()
	{
		_playItemWrongApplySound();
	}

	private string BuildSoundName(string soundName)
	{
		return SceneName + ':' + soundName;
	}
}
