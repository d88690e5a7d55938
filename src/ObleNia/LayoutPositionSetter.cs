/*
 * LayoutPosition looks up a layout entry for its GameObject in the scene data that the resource
 * manager returns for the GameObject's scene name, and moves the transform to that entry's
 * position plus a serialized offset. The entry is searched first by GameObject name, then by the
 * sprite name of an attached GartevikSprite or, failing that, GartevikImage. The graph component,
 * transform and layout entry are cached in fields once found, so later calls skip the lookups.
 * LayoutPositionSetter visits its own transform and all descendants depth-first and calls
 * ApplyPosition on each LayoutPosition it meets, running when its ordered init is triggered.
 */
using ObleNia.Scene;
using UnityEngine;

namespace ObleNia
{
    [AddComponentMenu("Gartevik/LayoutPosition")]
    [ExecuteInEditMode, DisallowMultipleComponent]
    public class LayoutPosition : MonoBehaviour
    {
        #region Matadata

        /// <summary>
        /// Added to the layout position on each ApplyPosition; serialized so it can be set per
        /// object in the inspector.
        /// </summary>
        [SerializeField]
        private Vector2 _offset;

        #endregion

        private IGartevikGraph _gartevikGraph;
        private Transform _transform;
        /// <summary>
        /// Cached layout entry; a failed lookup leaves it null, so the next access repeats the
        /// whole search.
        /// </summary>
        private Scene.SceneData.LayoutData _layoutData;

        /// <summary>
        /// The layout position without the offset; it stays zero until an ApplyPosition succeeds.
        /// </summary>
        public Vector2 DefaultPosition { get; private set; }

        public Vector2 Offset { get { return _offset; } set { _offset = value; } }

        /// <summary>
        /// Falls back to the GameObject name when neither graph component is present.
        /// </summary>
        public string Name { get { return GartevikGraph != null ? GartevikGraph.Sprite : gameObject.name; } }

        /// <summary>
        /// Falls back to the name of the scene holding the GameObject.
        /// </summary>
        public string Group { get { return GartevikGraph != null ? GartevikGraph.Group : gameObject.scene.name; } }

        //#####################
        // Private properties
        //#####################

        private IGartevikGraph GartevikGraph
        {
            get
            {
                if (_gartevikGraph != null)
                {
                    return _gartevikGraph;
                }

                // Prefers a GartevikSprite and only looks for a GartevikImage when there is none; a
                // null result is not cached.
                _gartevikGraph = GetComponent<GartevikSprite>();

                if (_gartevikGraph == null)
                {
                    _gartevikGraph = GetComponent<UI.GartevikImage>();
                }
                
                return _gartevikGraph;
            }
        }

        public Transform ObjTransform
        {
            get
            {
                if (_transform != null)
                {
                    return _transform;
                }
                
                _transform = GetComponent<Transform>();

                return _transform;
            }
        }

        private Scene.SceneData.LayoutData LayoutData
        {
            get
            {
                if (_layoutData != null)
                {
                    return _layoutData;
                }

                // A missing manager returns null without caching, so a later access tries again.
                var manager = ResourceSystem.ResManagerProvider.Get<ResourceSystem.IGraphSceneResource>();

                if (manager == null)
                {
                    return null;
                }

                var sceneData = manager.GetResource(gameObject.scene.name);

                if (sceneData == null || sceneData.LayoutData == null)
                {
                    return null;
                }

                // Lookup by GameObject name comes first, e.g. object "Door" with sprite
                // "door_open" tries "Door", then "door_open"; TryGetValue writes null into the
                // cache on a miss.
                sceneData.LayoutData.TryGetValue(name, out _layoutData);

                if (_layoutData != null)
                {
                    return _layoutData;
                }

                if (GartevikGraph == null)
                {
                    return null;
                }

                // Second chance keyed by the sprite name of the graph component.
                sceneData.LayoutData.TryGetValue(GartevikGraph.Sprite, out _layoutData);

                return _layoutData;
            }
        }

        //#####################
        // Public methods
        //#####################

        public void ApplyPosition()
        {
            // After the first successful access the getter returns the cached entry, so the
            // repeated reads below do no new lookups.
            if (LayoutData == null)
            {
                // Reads the field, not the property, so it holds a graph only if the getter got as
                // far as the sprite-name lookup; otherwise the object-name message is logged.
                if (_gartevikGraph == null)
                {
                    Debug.LogErrorFormat(gameObject, "LayoutPosition: Can't get resolution info for object '{0}'!", name);
                }
                else
                {
                    Debug.LogErrorFormat(gameObject, "LayoutPosition: Can't get resolution info for sprite '{0}'!", _gartevikGraph.Sprite);
                }
                
                return;
            }

            // Example: layout (100, 50) with offset (5, -10) gives (105, 40); the Vector2 converts
            // to a Vector3 with z set to 0.
            ObjTransform.position = new Vector2(LayoutData.position.x + _offset.x, LayoutData.position.y + _offset.y);

            DefaultPosition = LayoutData.position;
        }
    }

    [ExecuteInEditMode]
    public class LayoutPositionSetter : MonoBehaviour, IComponentInitOrder
    {
        public InitOrderList Order
        {
            // Tells the init system where this setter runs in the component init sequence.
            get { return InitOrderList.LayoutPositionSetter; }
        }

        public void OrderedInit()
        {
            ApplyPositions();
        }

        //#####################
        // Public methods
        //#####################

        public void ApplyPositions()
        {
            ChildWalker(transform);
        }

        //#####################
        // Private methods
        //#####################

        private void ChildWalker(Transform goTransform)
        {
            // The setter's own GameObject is checked too, not only its children.
            var layout = goTransform.GetComponent<LayoutPosition>();
            
            if (layout != null)
            {
                layout.ApplyPosition();
            }

            // Pre-order depth-first walk; each child's whole subtree is placed before the next
            // sibling.
            var count = goTransform.childCount;
            for (var i = 0; i < count; i++)
            {
                ChildWalker(goTransform.GetChild(i));
            }
        }
    }
}
