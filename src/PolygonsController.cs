/*
 * Finds which polygon item a click or drag lands on and forwards its id through three UnityEvents,
 * with an optional mode that only lets listed polygons respond. OnEnable subscribes Click,
 * DragBegin and DragEnd to the InputManager, and each of them runs CalcTouchedItem and then
 * InvokeInputEvent. CalcTouchedItem and the IsIntersect helpers share one Clipper and one
 * touch-polygon buffer, so each of them clears the Clipper before use. Restricted mode needs
 * EventsEnabled set to false first, then SetAllowedPolygonNames.
 */
using System;
using System.Collections.Generic;
using ClipperLib;
using ObleNia;
using ObleNia.InputSystem;
using ObleNia.Scene.HO;
using ObleNia.UI;
using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
[RequireComponent(typeof(PolygonsCache))]
public class PolygonsController : MonoBehaviour, IInputEventsBlocker
{
	private PolygonsCache _polygonsCache;
	private IHoLocation _hoLocation;

	/// <summary>
	/// True lets every polygon take part; false limits hit tests and events to _allowedIds.
	/// </summary>
	private bool _eventsEnabled;

	/// <summary>
	/// Stays null outside restricted mode; with events disabled and no list set, IsPolygonIdAllowed
	/// rejects every id.
	/// </summary>
	private HashSet<int> _allowedIds;
	private Action _onEventWithAllowedItem;

	#region Click Events

	public readonly PolygonClickEvent onClickEvent = new PolygonClickEvent();

	public readonly PolygonClickEvent onDragBeginEvent = new PolygonClickEvent();
	public readonly PolygonClickEvent onDragEndEvent = new PolygonClickEvent();

	#endregion

	#region Click Events Methods

	private void Click(Vector2 position)
	{
		var item = CalcTouchedItem(position);
		InvokeInputEvent(item, onClickEvent);
	}

	private void DragBegin(DragEventData eventData)
	{
		var item = CalcTouchedItem(eventData.Position);
		InvokeInputEvent(item, onDragBeginEvent);
	}

	private void DragEnd(Vector2 position)
	{
		var item = CalcTouchedItem(position);
		InvokeInputEvent(item, onDragEndEvent);
	}

	#endregion

	#region Unity Methods

	protected void Awake()
	{
		_polygonsCache = GetComponent<PolygonsCache>();
		_hoLocation = GetComponent<IHoLocation>();

		// Starts unrestricted, which also clears any allow-list and callback.
		EventsEnabled = true;
	}

	protected void OnEnable()
	{
		// Listeners are added here and removed in OnDisable, so a disabled component gets no
		// input.
		InputManager.Events.OnClickEvent.AddListener(Click);
		InputManager.Events.OnDragBeginEvent.AddListener(DragBegin);
		InputManager.Events.OnDragEndEvent.AddListener(DragEnd);
	}

	protected void OnDisable()
	{
		InputManager.Events.OnClickEvent.RemoveListener(Click);
		InputManager.Events.OnDragBeginEvent.RemoveListener(DragBegin);
		InputManager.Events.OnDragEndEvent.RemoveListener(DragEnd);
	}

	#endregion

	#region InputActionsControllerAdapter

	public bool EventsEnabled
	{
		get { return _eventsEnabled; }
		set
		{
			_eventsEnabled = value;
			// Enabling drops the allow-list and callback. Disabling keeps _allowedIds null until
			// SetAllowedPolygonNames runs, so until then nothing is hit.
			if (_eventsEnabled)
			{
				_onEventWithAllowedItem = null;
				_allowedIds = null;
			}
		}
	}

	/// <summary>
	/// Logs an error and returns false unless events are disabled. The callback is stored even when
	/// no name matches; the return value tells whether at least one polygon matched, and the
	/// HashSet collapses duplicate ids.
	/// </summary>
	public bool SetAllowedPolygonNames(Action onEventWithAllowedItem, params string[] names)
	{
		if (EventsEnabled)
		{
			Debug.LogErrorFormat("{0}: SetAllowedPolygonNames method should be use when EventsEnabled is false.", nameof(PolygonsController));
			return false;
		}

		_onEventWithAllowedItem = onEventWithAllowedItem;

		var enumerable = FindIdsByNames(_polygonsCache.Collection.SortedList, names);
		_allowedIds = new HashSet<int>(enumerable);
		return _allowedIds.Count > 0;
	}

	#endregion

	public class PolygonClickEvent : UnityEvent<int>
	{
	}

	#region Calculations

	/// <summary>
	/// One candidate polygon: paths is a working copy that the clip stages overwrite, and area is
	/// the overlap of the full shape with the touch polygon.
	/// </summary>
	public class CheckedLayer
	{
		public int id;
		public double area;
		public List<List<IntPoint>> paths;
	}


	public List<List<IntPoint>> solutionPoly = new List<List<IntPoint>>();
	public LinkedList<CheckedLayer> checkedLayers = new LinkedList<CheckedLayer>();

	/// <summary>
	/// Shared by every hit test here; each use starts with Clear.
	/// </summary>
	private readonly Clipper _clipLib = new Clipper(0);
	private readonly List<IntPoint> _pixelPoly = new List<IntPoint>(4);
	private readonly List<IntPoint> _touchPoly = new List<IntPoint>(12);

	/// <summary>
	/// Returns the id of the touched polygon or -1, in stages: bounding-rect filter, subtraction of
	/// later layers, touch-polygon overlap, exact pixel hit, then area scoring.
	/// </summary>
	public int CalcTouchedItem(Vector2 position)
	{
		checkedLayers.Clear();
		var collection = _polygonsCache.Collection;
		foreach (var polygonData in collection.SortedList)
		{
			if (!polygonData.Active || !IsPolygonIdAllowed(polygonData.Id)) continue;

			var rect = polygonData.Rect;
			// Exclusive rect test widened by TouchPolyRadius on every side, so a rect spanning x
			// 100..200 with radius 20 accepts x from 80 to 220, ends excluded.
			if (position.x > rect.x - AppGlobal.TouchPolyRadius && position.x < rect.xMax + AppGlobal.TouchPolyRadius
				&& position.y > rect.y - AppGlobal.TouchPolyRadius && position.y < rect.yMax + AppGlobal.TouchPolyRadius)
			{
				// Paths are copied into a new list, so the clipping below overwrites the copy
				// rather than the cached paths.
				var item = new CheckedLayer { id = polygonData.Id, paths = new List<List<IntPoint>>() };
				item.paths.AddRange(collection[item.id].Paths);
				checkedLayers.AddLast(item);
			}
		}

		if (checkedLayers.Count == 0) return -1;

		var current = checkedLayers.First;

		//Чтобы точка касания попала внутрь контура фигуры мы сначала вычисляем контуры вложенных фигур и исключаем их
		//это обеспечит срабатывание тапа по внутреннему контуру именно для внутреннего силуэта
		while (current != null)
		{
			// Next is read before Remove, so the walk still goes on after the current node is
			// dropped.
			var next = current.Next;
			_clipLib.Clear();
			_clipLib.AddPaths(collection[current.Value.id].Paths, PolyType.ptSubject, true);
			// Every later layer in SortedList order is subtracted, so later entries act as lying
			// on top, and a layer they fully cover drops out.
			for (var i = current.Next; i != null; i = i.Next)
				_clipLib.AddPaths(collection[i.Value.id].Paths, PolyType.ptClip, true);
			_clipLib.Execute(ClipType.ctDifference, current.Value.paths, PolyFillType.pftNonZero, PolyFillType.pftNonZero);
			if (current.Value.paths.Count == 0) checkedLayers.Remove(current);
			current = next;
		}

		// Built once here and reused by the overlap stage and the area stage.
		UpdateTouchPoly(position);

		current = checkedLayers.First;
		//Теперь мы убеждаемся, что данная фигура перекрывается полигоном касания
		while (current != null)
		{
			var next = current.Next;
			_clipLib.Clear();
			_clipLib.AddPaths(current.Value.paths, PolyType.ptSubject, true);
			_clipLib.AddPath(_touchPoly, PolyType.ptClip, true);
			// Keeps only the visible parts that fall inside the touch polygon.
			_clipLib.Execute(ClipType.ctIntersection, current.Value.paths, PolyFillType.pftNonZero, PolyFillType.pftNonZero);
			if (current.Value.paths.Count == 0) checkedLayers.Remove(current);
			current = next;
		}

		if (checkedLayers.Count == 0) return -1;

		// A 1x1 square at the touch point turns the exact-point test into a polygon intersection.
		_pixelPoly.Clear();
		_pixelPoly.Add(new IntPoint(position.x, position.y));
		_pixelPoly.Add(new IntPoint(position.x, position.y + 1f));
		_pixelPoly.Add(new IntPoint(position.x + 1f, position.y + 1f));
		_pixelPoly.Add(new IntPoint(position.x + 1f, position.y));

		var pixelSolution = new List<List<IntPoint>>();
		var pixelLayerIds = new List<int>();
		foreach (var layer in checkedLayers)
		{
			_clipLib.Clear();
			_clipLib.AddPaths(layer.paths, PolyType.ptSubject, true);
			_clipLib.AddPath(_pixelPoly, PolyType.ptClip, true);
			_clipLib.Execute(ClipType.ctIntersection, pixelSolution, PolyFillType.pftNonZero, PolyFillType.pftNonZero);
			if (pixelSolution.Count > 0)
				pixelLayerIds.Add(layer.id);
		}

		var pixelLayerId = -1;
		// Scanning from the end picks the last, topmost pixel hit that is an object to find.
		for (var i = pixelLayerIds.Count - 1; i >= 0; i--)
		{
			if (!IsActiveHo(pixelLayerIds[i])) continue;

			pixelLayerId = pixelLayerIds[i];
			break;
		}

		// If no pixel hit is an object to find, the first one is kept only as a fallback for the
		// final return.
		if (pixelLayerId == -1 && pixelLayerIds.Count > 0)
			pixelLayerId = pixelLayerIds[0];

		// Only a pixel hit on an object to find returns at once; otherwise scoring by area
		// decides.
		if (pixelLayerId != -1 && IsActiveHo(pixelLayerId))
			return pixelLayerId;

		//Для выявления более вероятной цели берем фигуру, которая максимально покрывает полигон касания

		var activeList = new List<CheckedLayer>();
		var touchSolution = new List<List<IntPoint>>();

		foreach (var layer in checkedLayers)
		{
			_clipLib.Clear();
			// Uses the full cached paths, not the trimmed copy, so the area includes parts hidden
			// by later layers.
			_clipLib.AddPaths(collection[layer.id].Paths, PolyType.ptSubject, true);
			_clipLib.AddPath(_touchPoly, PolyType.ptClip, true);
			_clipLib.Execute(ClipType.ctIntersection, touchSolution, PolyFillType.pftNonZero, PolyFillType.pftNonZero);
			layer.area = 0;
			for (var i = touchSolution.Count - 1; i >= 0; i--)
				layer.area += Clipper.Area(touchSolution[i]);
			
			// Area is stored for every layer, because the passive scores below use it too.
			if (!IsActiveHo(layer.id)) continue;

			// A ratio above 0.99 means the polygon lies almost wholly inside the touch polygon,
			// for example 49.6 of an area of 50 gives 0.992.
			if (layer.area / collection[layer.id].Area > 0.99)
				activeList.Add(layer);
		}

		if (activeList.Count > 0)
		{
			var maxAreaIndex = 0;
			// Picks the largest touch overlap among the nearly enclosed active polygons.
			for (var i = activeList.Count - 1; i > 0; i--)
			{
				if (activeList[i].area > activeList[maxAreaIndex].area)
					maxAreaIndex = i;
			}
			return activeList[maxAreaIndex].id;
		}

		// Tracks the largest overlap separately for active and passive layers; strict comparison
		// keeps the first on ties, and the id stays 0 if no layer has a positive area.
		int minActiveLayerId = 0;
		double maxActiveArea = 0;

		int minPassiveLayerId = 0;
		double maxPassiveArea = 0;

		foreach (var layer in checkedLayers)
		{
			if (IsActiveHo(layer.id))
			{
				if (layer.area > maxActiveArea)
				{
					maxActiveArea = layer.area;
					minActiveLayerId = layer.id;
				}
			}
			else if (layer.area > maxPassiveArea)
			{
				maxPassiveArea = layer.area;
				minPassiveLayerId = layer.id;
			}
		}

		const double percentToCheck = 0.05;

		// An active layer wins if its overlap is above 5% of TouchPolyArea, for example above 50
		// when that area is 1000, or if there was no pixel hit at all.
		if (maxActiveArea > 0 && (maxActiveArea / AppGlobal.TouchPolyArea > percentToCheck || pixelLayerId == -1))
			return minActiveLayerId;

		return pixelLayerId != -1 ? pixelLayerId : minPassiveLayerId;
	}

	/// <summary>
	/// False for ids outside the allow-list; otherwise true when the item's paths and the scene
	/// item's paths overlap at all.
	/// </summary>
	public bool IsIntersect(int topItemId, int sceneItemId)
	{
		if (!IsPolygonIdAllowed(topItemId))
			return false;

		return IsIntersect(_polygonsCache.Collection[topItemId].Paths, sceneItemId);
	}

	public bool IsIntersect(List<List<IntPoint>> polyPaths, int sceneItemId)
	{
		if (!IsPolygonIdAllowed(sceneItemId))
			return false;

		var solutionPaths = new List<List<IntPoint>>();

		_clipLib.Clear();
		_clipLib.AddPaths(_polygonsCache.Collection[sceneItemId].Paths, PolyType.ptSubject, true);
		_clipLib.AddPaths(polyPaths, PolyType.ptClip, true);
		_clipLib.Execute(ClipType.ctIntersection, solutionPaths, PolyFillType.pftNonZero, PolyFillType.pftNonZero);

		return solutionPaths.Count > 0;
	}

	/// <summary>
	/// Rebuilds the shared touch polygon at touchPos before testing the overlap.
	/// </summary>
	public bool IsIntersectWithTouch(Vector2 touchPos, int itemId)
	{
		if (!IsPolygonIdAllowed(itemId))
			return false;

		UpdateTouchPoly(touchPos);

		var solutionPaths = new List<List<IntPoint>>();

		_clipLib.Clear();
		_clipLib.AddPaths(_polygonsCache.Collection[itemId].Paths, PolyType.ptSubject, true);
		_clipLib.AddPath(_touchPoly, PolyType.ptClip, true);
		_clipLib.Execute(ClipType.ctIntersection, solutionPaths, PolyFillType.pftNonZero, PolyFillType.pftNonZero);

		return solutionPaths.Count > 0;
	}

	public bool IsIntersectExt(int topItemId, int sceneItemId)
	{
		// Both tests run on the current input event; the order only decides which test runs first,
		// since || stops at the first true.
		var current = InputManager.Instance.CurrentEvent;
		return current.Type == InputManagerEvent.DragEndEvent
			? IsIntersect(topItemId, sceneItemId) || IsIntersectWithTouch(current.Position, sceneItemId)
			: IsIntersectWithTouch(current.Position, sceneItemId) || IsIntersect(topItemId, sceneItemId);
	}

	public bool IsIntersectExt(List<List<IntPoint>> polyPaths, int sceneItemId)
	{
		var current = InputManager.Instance.CurrentEvent;
		return current.Type == InputManagerEvent.DragEndEvent
			? IsIntersect(polyPaths, sceneItemId) || IsIntersectWithTouch(current.Position, sceneItemId)
			: IsIntersectWithTouch(current.Position, sceneItemId) || IsIntersect(polyPaths, sceneItemId);
	}

	/// <summary>
	/// Moves the AppGlobal.touchPoly offsets to position, reusing the buffer sized to match.
	/// </summary>
	private void UpdateTouchPoly(Vector2 position)
	{
		var count = AppGlobal.touchPoly.Count;
		_touchPoly.Resize(count);

		for (var i = 0; i < count; i++)
		{
			var point = AppGlobal.touchPoly[i];
			_touchPoly[i] = new IntPoint(position.x + point.x, position.y + point.y);
		}
	}

	private bool IsActiveHo(int itemId)
	{
		// False whenever no IHoLocation sits on this object.
		return _hoLocation != null && _hoLocation.IsObjectToFind(itemId);
	}

	#endregion

	#region Ext

	/// <summary>
	/// Lazy, case-insensitive match of each polygon name against the given names.
	/// </summary>
	private static IEnumerable<int> FindIdsByNames(IEnumerable<IPolygonData> list, string[] names)
	{
		foreach (var polyData in list)
		{
			if (TextUtils.Contains(names, polyData.Name, StringComparison.OrdinalIgnoreCase))
				yield return polyData.Id;
		}
	}

	private bool IsPolygonIdAllowed(int id)
	{
		// && binds tighter than ||, so the list is checked only when events are disabled.
		return EventsEnabled || _allowedIds != null && _allowedIds.Contains(id);
	}

	private void InvokeInputEvent(int id, PolygonClickEvent eClickEvent)
	{
		// In restricted mode a miss (-1) raises nothing, while a hit runs the stored callback
		// before the event.
		if (EventsEnabled)
		{
			eClickEvent.Invoke(id);
		}
		else if (id != -1)
		{
			_onEventWithAllowedItem();
			eClickEvent.Invoke(id);
		}
	}

	#endregion
}
