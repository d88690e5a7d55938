/*
 * Describes an inventory item by name: it looks up the item's sprite and icon resource keys in the
 * loaded resource groups, decides whether it is a quest item from its group name, and finds a
 * localized description. Groups come from GetResourceGroupsForInventoryItems, which can give the
 * quest-items group, the current scene group, or both; the first group holding a match wins. When
 * the item is backed by a scene item, the position, activity, layer and id members pass through to
 * it. PolygonePaths turns that scene item's Polygon paths into integer points in the active
 * camera's space. The three constructors and GenerateResourceKeys each refill the keys, the quest
 * flag, the scene item and the description.
 */
using ClipperLib;
using Game.UI;
using ObleNia.ResourceSystem;
using ObleNia.ResourceSystem.Internal;
using ObleNia.ResourceSystem.Loading;
using ObleNia.Scene;
using ObleNia.Scene.SceneItems;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObleNia
{
	public class InventoryItem : IInventoryItem
	{
		/// <summary>
		/// Group-name suffix that marks the quest-items resource group; it is compared
		/// case-insensitively both when picking groups and in HasQuestItemsResource.
		/// </summary>
		private const string QuestItemsSuffix = "_quest_items";

		/// <summary>
		/// Group and sprite name of the item's main sprite; null when no searched group has a
		/// loaded sprite with the item's name.
		/// </summary>
		private ICompositeKey _key;
		private ICompositeKey _iconKey;
		private ISceneItem _sceneItem; // используется только для квестовых предметов и предметов в сцене.
		
		private readonly string _name;
		private string _description;
		
		private bool _isQuestItem;
		/// <summary>
		/// Taken from the scene item's Polygon component; null when there is no scene item or no
		/// such component.
		/// </summary>
		private List<Polygon.PolyPath> _polyPaths; //<для разных точек вида(когорда предмет развернут разными сторонами)>
		
		public InventoryItem(string name)
		{
			_name = name;

			// Default searches the quest-items group before the current scene group, so a sprite
			// found in both resolves to the quest group.
			var resourceKeys = GetResourceGroupsForInventoryItems(InventoryItemChoicePriority.Default);
			FindSpriteKeys(_name, resourceKeys, out _key, out _iconKey);

			// Must run after FindSpriteKeys, because it reads the _key just found.
			_isQuestItem = HasQuestItemsResource();

			FindDescription(resourceKeys);
		}

		public InventoryItem(ISceneItem sceneItem)
		{
			_name = sceneItem.Name;

			// Scene priority searches only the current scene's group.
			var resourceKeys = GetResourceGroupsForInventoryItems(InventoryItemChoicePriority.Scene);
			FindSpriteKeys(_name, resourceKeys, out _key, out _iconKey);

			_isQuestItem = HasQuestItemsResource();

			_sceneItem = sceneItem;
			_polyPaths = (_sceneItem != null) ? GetPolyPaths() : null;

			FindDescription(resourceKeys);
		}

		public InventoryItem(IInventoryItem inventoryItem)
		{
			_name = inventoryItem.Name;
			// The icon key is not copied, so IconResourceKey stays null on copies.
			_key = inventoryItem.ResourceKey;
			_description = inventoryItem.Description;

			// Recomputed from the copied key rather than read from the source item.
			_isQuestItem = HasQuestItemsResource();

			// A quest item gets its own cloned GameObject; for any other item CloneQuestItem logs
			// an error and returns null.
			_sceneItem = CloneQuestItem();
			_polyPaths = (_sceneItem != null) ? GetPolyPaths() : null;
		}

		public string Name { get { return _name; } }
		public bool NameEquals(string name) 
		{
			return string.Equals(_name, name, StringComparison.OrdinalIgnoreCase); 
		}

		public string Description { get { return _description; } }
		
		public ICompositeKey ResourceKey {  get { return _key; } }
		public ICompositeKey IconResourceKey {  get { return _iconKey; } }
		public bool IsQuestItem { get { return _isQuestItem; } }

		public ISceneItem SceneItem { get { return _sceneItem; } }

		/// <summary>
		/// These members read or write _sceneItem directly, so they need an item built with a scene
		/// item.
		/// </summary>
		public Vector2 Position
		{
			get { return _sceneItem.Position; }
			set { _sceneItem.Position = value; }
		}
		public Vector2 HotSpot { get { return _sceneItem.HotSpot; } }
		public bool Active
		{
			get { return _sceneItem.Active; }
			set { _sceneItem.Active = value; }
		}
		public GameObject GameObject { get { return _sceneItem.GameObject; } }

		public Layer SortingLayer
		{
			get { return _sceneItem.SortingLayer; }
			set { _sceneItem.SortingLayer = value; }
		}

		/// <summary>
		/// Recomputed on every read from the scene item's current position and angle.
		/// </summary>
		public List<List<IntPoint>> PolygonePaths
		{
			get 
			{ 
				if (_polyPaths != null)
				{
					return GetPolygone(_polyPaths, _sceneItem.Position, _sceneItem.Angle); 
				}
				else
				{
					Debug.LogErrorFormat("{0}: Can't get polygone paths from item \"{1}\".", GetType().Name, _name);
					return null;
				}
			}
		}
		
		public int Id { get { return _sceneItem.Id; } }

		/// <summary>
		/// Detaches the item from any scene item and takes the description only from the group of
		/// the newly found key.
		/// </summary>
		public void GenerateResourceKeys()
		{
			var resourceKeys = GetResourceGroupsForInventoryItems(InventoryItemChoicePriority.Default);
			FindSpriteKeys(_name, resourceKeys, out _key, out _iconKey);

			_isQuestItem = HasQuestItemsResource();
			_sceneItem = null;
			_polyPaths = null;

			FindDescription();
		}

		public void GenerateResourceKeys(InventoryItemChoicePriority priority)
		{
			var resourceKeys = GetResourceGroupsForInventoryItems(priority);
			FindSpriteKeys(_name, resourceKeys, out _key, out _iconKey);

			_isQuestItem = HasQuestItemsResource();
			// Quest items get no scene item here; other items are looked up in the scene named by
			// their key's group.
			_sceneItem = (!IsQuestItem) ? GetSceneItem(_key) : null;
			_polyPaths = (_sceneItem != null) ? GetPolyPaths() : null;

			FindDescription();
		}

		/// <summary>
		/// Walks the groups in order and fills each out key from the first group with a loaded
		/// sprite of that name, so the two keys can come from different groups. For item "apple" it
		/// looks for sprites "apple" and "apple_icon".
		/// </summary>
		private void FindSpriteKeys(string itemKey, List<string> resourceKeys, 
			out ICompositeKey key,
			out ICompositeKey inventoryViewKey)
		{
			var resManager = ResManagerProvider.Get<IGraphSceneResource>();

			var iconKey = itemKey + "_icon";
			key = null;
			inventoryViewKey = null;

			foreach (string resKey in resourceKeys)
			{
				var resource = resManager.GetResource(resKey);

				if (key == null)
				{
					var sprite = resource.GetLoadedSprite(itemKey, showLog: false);
					if (sprite != null)
					{
						key = new CompositeKey(resKey, itemKey);
					}
				}

				if (inventoryViewKey == null)
				{
					var iconSprite = resource.GetLoadedSprite(iconKey, showLog: false);
					if (iconSprite != null)
					{
						inventoryViewKey = new CompositeKey(resKey, iconKey);
					}
				}
			}
		}

		/// <summary>
		/// Quest items use the item string stored under their resource name in their key's group;
		/// other items look up their Name through TryGetString in the key's group.
		/// </summary>
		private void FindDescription()
		{
			if (_key != null)
			{
				if (IsQuestItem)
				{
					_description = LocaleManager.Instance.GetItemString(_key.GroupName, _key.ResourceName);
				}
				else
				{
					TryGetString(_key.GroupName, Name, out _description);
				}
			}
			else
			{
				_description = null;
			}
		}

		/// <summary>
		/// The first group that holds a string for Name wins; with no match, or an empty list, the
		/// description is null.
		/// </summary>
		private void FindDescription(List<string> resourceGroups)
		{
			foreach (var group in resourceGroups)
			{
				if (TryGetString(group, Name, out _description))
					return;
			}

			_description = null;
		}

		/// <summary>
		/// Searches the group's main strings first and then its items strings, returning true on
		/// the first hit.
		/// </summary>
		private static bool TryGetString(string resourceGroup, string strKey, out string desc)
		{
			var localeMng = LocaleManager.Instance;

			// Сначала ищем строку в основной группе.
			var group = localeMng.GetGroup(resourceGroup, true);
			if (group.TryGetString(strKey, out desc))
				return true;

			// Если не нашли, то ищем в группе с предметами.
			group = localeMng.GetItemsGroup(resourceGroup, true);
			if (group.TryGetString(strKey, out desc))
				return true;

			return false;
		}

		/// <summary>
		/// Returns at most two group names: first the first loaded key ending in the quest suffix,
		/// then the current scene name if that group is loaded. Default includes both, QuestItems
		/// only the first and Scene only the second.
		/// </summary>
		private List<string> GetResourceGroupsForInventoryItems(InventoryItemChoicePriority choicePriority)
		{
			var sceneMgr = ScenesManager.Instance;
			var result = new List<string>(2);

			var resourceManager = ResManagerProvider.Get<IGraphSceneResource>();
			// Список загруженных групп.
			var loadedKeys = resourceManager.GetLoadedKeys();

			var isUnknownPriority = (choicePriority == InventoryItemChoicePriority.Default);

			if (isUnknownPriority ||
				choicePriority == InventoryItemChoicePriority.QuestItems)
			{
				foreach (var key in loadedKeys)
				{
					if (key.EndsWith(QuestItemsSuffix, StringComparison.OrdinalIgnoreCase))
					{
						result.Add(key);
						// Only the first matching quest-items group is used.
						break;
					}
				}
			}

			if (isUnknownPriority ||
				choicePriority == InventoryItemChoicePriority.Scene)
			{
				// Имя текущей сцены.
				if (loadedKeys.Contains(sceneMgr.CurSceneName))
				{
					result.Add(sceneMgr.CurSceneName);
				}
			}

			return result;
		}

		/// <summary>
		/// Returns null when the key is missing or its group does not name a LocationScene;
		/// otherwise returns the scene's item with the key's resource name.
		/// </summary>
		private ISceneItem GetSceneItem(ICompositeKey rKey)
		{
            if (rKey == null)
            {
                Debug.LogErrorFormat("{0}: Can't get scene item without resource key. Inventory item \"{1}\".", GetType().Name, _name);
                return null;
            }

            var scene = ScenesManager.Instance.GetSceneObject(rKey.GroupName) as LocationScene;
			if (scene == null)
				return null;

			var result = scene.GetItem(rKey.ResourceName);
			return result;
        }

		/// <summary>
		/// True only for a valid key whose group ends with the suffix in any case, for example
		/// "level1_Quest_Items".
		/// </summary>
		private bool HasQuestItemsResource()
		{
			return ((_key != null) && 
				_key.Valid &&
				_key.GroupName.EndsWith(QuestItemsSuffix, StringComparison.OrdinalIgnoreCase));
		}

		private List<Polygon.PolyPath> GetPolyPaths() //<для разных точек вида(когорда предмет развернут разными сторонами)>
		{
			if (_sceneItem != null)
			{
				var polygone = _sceneItem.GameObject.GetComponent<Polygon>();
				return (polygone != null) ? polygone.polyPaths : null;
			}

			return null;
		}

		/// <summary>
		/// Moves pos from "_topCamera" space into the active camera's space and gets a scale. Each
		/// point is rotated by angle degrees about the origin, scaled, offset by pos and cast to
		/// int. With angle 90, point (1,0), scale 2 and pos (10,5), the point becomes (10,7).
		/// </summary>
		private static List<List<IntPoint>> GetPolygone(List<Polygon.PolyPath> srcPaths, Vector2 pos, float angle) //<используется для предметов попавших в инвентарь>
		{
			var scale = 0f;
			var camera = CameraTools.CameraManager.ActiveCamera.name;
			pos = CameraTools.CameraManager.TransformPosition("_topCamera", camera, pos, out scale);

			// Near-zero angles skip the trigonometry and only scale and offset the points.
			var isNotAngle = Mathf.Approximately(angle, 0f);
			var angleSin = 0.0;
			var angleCos = 0.0;
			if(!isNotAngle)
			{
				angle *= Mathf.Deg2Rad;
				angleSin = Math.Sin(angle);
				angleCos = Math.Cos(angle);
			}

			var result = new List<List<IntPoint>>(srcPaths.Count);
			for (int j = 0; j < srcPaths.Count; j++) //<предмет иногда имеет несколько полигонов>
			{
				var path = new List<IntPoint>(srcPaths[j].List.Count);
				var srcPath = srcPaths[j];
				for (int i = 0; i < srcPath.Count; i++) //<полигон иногда имеет несколько точек>
				{
					var x = srcPath[i].x;
					var y = srcPath[i].y;
					IntPoint newPoint;
					if (!isNotAngle)
					{
						// The int cast truncates toward zero, so sub-unit offsets are dropped.
						newPoint.x = (int)(((angleCos * x) - (angleSin * y)) * scale + pos.x);
						newPoint.y = (int)(((angleSin * x) + (angleCos * y)) * scale + pos.y);
					}
					else
					{
						newPoint.x = (int)(x * scale + pos.x);
						newPoint.y = (int)(y * scale + pos.y);
					}
					path.Add(newPoint);
				}
				result.Add(path);
			}
			return result;
		}

		/// <summary>
		/// Needs a quest item whose scene item can be found. It then instantiates a copy of that
		/// scene item's GameObject, renames it to the item's name and initializes its
		/// SceneItemSprite. Finally it puts the copy on the OverUI layer with order 10.
		/// </summary>
		private ISceneItem CloneQuestItem()
		{
			if (!IsQuestItem)
			{
				Debug.LogErrorFormat("{0}: Can't clone not quest item \"{1}\".", GetType().Name, _name);
				return null;
			}

			// Ищем предмет в сцене, в которой он хранится.
			var foundItem = GetSceneItem(ResourceKey);
			if (foundItem == null)
			{
				Debug.LogErrorFormat("{0}: Can't find scene item for quest item \"{1}\".", GetType().Name, _name);
				return null;
			}

			// Клонируем предмет.
			var questItemObj = UnityEngine.Object.Instantiate(foundItem.GameObject) as GameObject;
			questItemObj.name = _name;

			var result = questItemObj.GetComponent<SceneItemSprite>();
			result.OrderedInit();
			// На всякий случай помещаем его сверху всех слоев.
			result.SortingLayer = ObleNia.Scene.Layer.OverUI; 
			result.OrderInLayer = 10;
			
			return result;
		}
	}
}
