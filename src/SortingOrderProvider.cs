/*
 * Keeps a GameObject's sorting layer and order in the component and mirrors them onto its
 * Renderer, or onto its Canvas when there is no Renderer. Initialize builds two parallel static
 * lists that map Unity's sorting layer names to the Layer enum. It must run before any
 * SortingLayer access, including the one in Awake. A static table keeps the highest order set so
 * far for each scene; InitTopOrder seeds it and the OrderInLayer setter raises it.
 * SetSceneInstance links the scene, and ManualUpdate re-finds the renderer and passes this
 * provider to ISceneOrderHandler components.
 */
using System.Collections.Generic;
using UnityEngine;

using ObleNia.ResourceSystem;
using ObleNia.Scene;


[ExecuteInEditMode]
public class SortingOrderProvider : MonoBehaviour, IRequireSceneInstance {
	[SerializeField]
	private string _sortingLayer;
	[SerializeField]
	private int _sortingOrder;

	private Layer _defLayer;
	private int _defOrder;

	private SceneBase _sceneInstance;
	private PolygonsCache _pCache;

	/// <summary>
	/// Parallel lists: index i of each list describes Unity sorting layer i.
	/// </summary>
	private static List<string> _layerNames;
	private static List<Layer> _layerEnumValues;

	/// <summary>
	/// Highest order in layer per scene; only scenes registered through InitTopOrder are tracked.
	/// </summary>
	static readonly Dictionary<SceneBase, int> TopSceneLayers = new Dictionary<SceneBase, int>();

	Renderer _renderer;
	Canvas _canvas;
	bool _isRendererExists;

	//=========================================================================

	public static void Initialize() {
		var layers = UnityEngine.SortingLayer.layers;
		var layersCount = layers.Length;
		_layerNames = new List<string>(layersCount);
		_layerEnumValues = new List<Layer>(layersCount);

		var defaultLayerName = UnityEngine.SortingLayer.IDToName(0);

		for( var i = 0; i < layersCount; i++ ) {
			var layerName = layers[i].name;
			_layerNames.Add(layerName);

			// Unity's layer with id 0 maps to Layer.Default, whatever its name is.
			if( layerName == defaultLayerName ) {
				_layerEnumValues.Add(Layer.Default);
				continue;
			}
			
			switch( layerName ) {
				case "SceneMain":
					_layerEnumValues.Add(Layer.Main);
					continue;

				case "SceneTop":
					_layerEnumValues.Add(Layer.Top);
					continue;

				case "UI":
					_layerEnumValues.Add(Layer.UI);
					continue;

				case "OverUI":
					_layerEnumValues.Add(Layer.OverUI);
					continue;

				default:
					_layerEnumValues.Add(Layer.Unknown);
					continue;
			}
		}
	}

	//=========================================================================

	protected void Awake() {
		SearchRenderers();
		// Captured once, so SetDefaultSortingLayer and SetDefaultOrderInLayer can restore the
		// values the object started with.
		_defLayer = SortingLayer;
		_defOrder = OrderInLayer;
	}

	public void SetDefaultSortingLayer() {
		SortingLayer = _defLayer;
	}

	public void SetDefaultOrderInLayer() {
		OrderInLayer = _defOrder;
	}

	public Layer SortingLayer {
		get {
			// Reads the Renderer first, then the Canvas, and falls back to the serialized name
			// when neither exists.
			var sortingLayerName = _renderer == null ? _canvas == null ? _sortingLayer : _canvas.sortingLayerName : _renderer.sortingLayerName;
			var layerIndex = _layerNames.IndexOf(sortingLayerName);
			// A name absent from the lists yields (Layer)-1.
			return (Layer) (layerIndex != -1 ? (int) _layerEnumValues[layerIndex] : -1);
		}
		set {
			if( value == Layer.Unknown ) {
				Debug.LogError("SortingOrderProvider: couldn't set Sorting layer to Unknown!", gameObject);
				return;
			}

			// Fails when Initialize mapped no Unity layer to this value, e.g. Layer.Top when no
			// "SceneTop" layer is defined.
			var enumIndex = _layerEnumValues.IndexOf(value);
			if( enumIndex == -1 ) {
				Debug.LogErrorFormat(gameObject, "SortingOrderProvider: layer {0} doesn't setup in Unity Sorting Layers!", value.ToString());
				return;
			}

			_sortingLayer = _layerNames[enumIndex];
			if( _renderer ) {
				_renderer.sortingLayerName = _sortingLayer;
			} else
			if( _canvas ) {
				_canvas.sortingLayerName = _sortingLayer;
			}
		}
	}

	public int OrderInLayer {
		get {
			return _renderer == null ? _canvas == null ? _sortingOrder : _canvas.sortingOrder : _renderer.sortingOrder;
		}
		set {
			// Compares with the stored field, not the renderer, so setting the same value skips
			// the whole update, including the polygon cache refresh.
			if( value == _sortingOrder ) {
				return;
			}

			_sortingOrder = value;
			if( _renderer ) {
				_renderer.sortingOrder = _sortingOrder;
			} else
			if( _canvas ) {
				_canvas.sortingOrder = _sortingOrder;
			}

			if( _pCache ) {
				_pCache.UpdateSorting();
			}

			int scOrder;
			// Raises the scene's top order only upward: with 10 stored, setting 15 stores 15,
			// while setting 5 leaves 10. 32767 is the upper end of Unity's sorting order range.
			if( _sceneInstance != null && TopSceneLayers.TryGetValue(_sceneInstance, out scOrder) && value > scOrder ) {
				if( value > 32767 ) {
					Debug.LogError("Maximum OrderInLayer has reached!");
				} else {
					TopSceneLayers[_sceneInstance] = value;
				}
			}
		}
	}

	public int TopOrder {
		get {
			return GetTopOrder(_sceneInstance);
		}
	}

	public static int GetTopOrder( SceneBase scene ) {
		int currentOrder;
		if( TopSceneLayers.TryGetValue(scene, out currentOrder) ) {
			return currentOrder;
		} else {
			// An unregistered scene reports 0 and logs an error instead of throwing.
			Debug.LogErrorFormat("SortingOrderProvider: top order for scene '{0}' is not defined!", scene.name);
			return 0;
		}
	}

	public static void InitTopOrder( SceneBase scene, int order ) {
		TopSceneLayers[scene] = order;
	}

	public void UpdateInstances() {
		var handlers = GetComponents<ISceneOrderHandler>();
		foreach( var handler in handlers ) {
			handler.SetProviderInstance(this);
		}
	}

	public void ManualUpdate() {
		SearchRenderers();
		// Serialized values are pushed only on the first call that finds a renderer or canvas;
		// after that, the component's own values are left alone.
		if( !_isRendererExists ) {
			if( _renderer ) {
				_renderer.sortingLayerName = _sortingLayer;
				_renderer.sortingOrder = _sortingOrder;
			} else
			if( _canvas ) {
				_canvas.sortingLayerName = _sortingLayer;
				_canvas.sortingOrder = _sortingOrder;
			}
		}

		_isRendererExists = _renderer || _canvas;
		UpdateInstances();
	}

	public void SetSceneInstance( SceneBase sceneInstance ) {
		_sceneInstance = sceneInstance;
		var cache = sceneInstance.GetComponent<PolygonsCache>();
		// The cache is kept only for objects that also carry a Polygon, so UpdateSorting runs only
		// for them.
		if( cache != null && GetComponent<Polygon>() != null ) {
			_pCache = cache;
		}
	}

	private void SearchRenderers() {
		_renderer = gameObject.GetComponent<Renderer>();
		// The Canvas is looked up only when no Renderer exists, so a Renderer always takes
		// priority.
		if( !_renderer ) {
			_canvas = gameObject.GetComponent<Canvas>();
		}
	}
}
