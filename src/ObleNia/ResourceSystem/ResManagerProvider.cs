/*
 * Finds or creates one persistent scene object that hosts the provider, and through it hands out
 * resource manager instances. Managers can be looked up by resource interface type, by manager
 * interface type or by ResourceType value. Every lookup first calls BuildCache, which on first use
 * registers a fixed set of manager ScriptableObjects. It reuses any instance of the exact class
 * already in the serialized list and otherwise creates one marked DontSave. Two dictionaries are
 * shared across lookups. One maps resource interface types to managers. The other maps each
 * ResourceType to the first interface registered for it. A failed lookup logs an error and returns
 * null or default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObleNia.ResourceSystem
{
    /// <summary>
    ///     Implements the unified provider resource manager classes
    /// </summary>
    [ExecuteInEditMode]
    public class ResManagerProvider : MonoBehaviour
    {
        private const string GameObjectName = "ResManagerProvider";
        /// <summary>
        /// Instances assigned here, for example in the Inspector, are reused by RegisterManager.
        /// Newly created managers are appended, so a later cache rebuild finds them instead of
        /// creating more.
        /// </summary>
        [SerializeField] protected List<ScriptableObject> resourceManagers = new List<ScriptableObject>();
        private static ResManagerProvider _instance;
        private static GameObject _goResManagerProvider;
        /// <summary>
        /// Keys are resource interface types. One manager can sit under several keys; for example,
        /// the Sprite manager is stored under both IGraphSpriteResource and IGraphSpriteResManager.
        /// </summary>
        private Dictionary<Type, object> _resManagers;

        // <<Resource Type, Class>>
        private Dictionary<ResourceType, Type> _resourceTypesMap;

        private static ResManagerProvider Instance
        {
            get
            {
                // Once set, the cached instance is returned without searching the scene again.
                if (_instance != null)
                    return _instance;

                // Find an active resource manager provider game object in the scene
                _goResManagerProvider = GameObject.Find(GameObjectName);

                if (_goResManagerProvider == null)
                {
                    _goResManagerProvider = new GameObject {name = GameObjectName};
                    _instance = _goResManagerProvider.AddComponent<ResManagerProvider>();
                }
                else
                {
                    _instance = _goResManagerProvider.GetComponent<ResManagerProvider>();
                }

                // Called in both branches, so a found object and a created object alike survive
                // scene loads.
                DontDestroyOnLoad(_goResManagerProvider);

                return _instance;
            }
        }

        /// <summary>
        /// The key is typeof(T), so T must be a registered interface such as IAudioResource. A
        /// concrete class like AudioResource is not a key, and the call logs an error and returns
        /// null.
        /// </summary>
        public static IResManager<T> Get<T>() where T : IResource { return Instance.InternalGetManagerByResource<T>(); }

        public static T GetManager<T>() where T : IResManager<IResource> { return Instance.InternalGetManager<T>(); }

        public static IResManager<T> Get<T>(ResourceType resourceType) where T : IResource
        {
            return Instance.InternalGetManagerByResource<T>(resourceType);
        }

        public static IEnumerable<IResManager<IResource>> GetAll()
        {
            return Instance.InternalGetAllManagers();
        }

        private IResManager<T> InternalGetManagerByResource<T>() where T : IResource
        {
            BuildCache();

            var resType = typeof(T);

            if (!_resManagers.ContainsKey(resType))
            {
                Debug.LogErrorFormat("ResManagerProvider: Resource manager for type \"{0}\" not found.", resType);
                return null;
            }

            var resManager = _resManagers[resType];
            // An explicit cast, so it throws InvalidCastException if the stored manager does not
            // implement IResManager<T> for the requested T.
            var manager = (IResManager<T>) resManager;

            return manager;
        }

        private IResManager<T> InternalGetManagerByResource<T>(ResourceType resourceType) where T : IResource
        {
            BuildCache();

            if (!_resourceTypesMap.ContainsKey(resourceType))
            {
                Debug.LogErrorFormat(
                    "ResManagerProvider: Resource manager for ResourceType \"{0}\" not found.",
                    resourceType);
                return null;
            }

            // A two-step lookup: enum value, then its first registered interface, then the
            // manager. For example, ResourceType.Video leads to IVideoResource, which leads to the
            // VideoResManager instance.
            var resType = _resourceTypesMap[resourceType];
            if (!_resManagers.ContainsKey(resType))
            {
                Debug.LogErrorFormat("ResManagerProvider: Resource manager for type \"{0}\" not found.", resType.FullName);
                return null;
            }

            var resManager = _resManagers[resType];
            var manager = (IResManager<T>) resManager;

            return manager;
        }

        private T InternalGetManager<T>() where T : IResManager<IResource>
        {
            BuildCache();

            var resManagerType = typeof(T);
            var resourceTypes = resManagerType.GetGenericArguments();
            // For a generic T such as IResManager<IAudioResource>, the key becomes IAudioResource.
            // A non-generic T is used as its own key, so it only matches if it was registered as
            // an extra key, as IGraphSpriteResManager and IVideoResourceGroup are.
            var resType = resourceTypes.Length != 0 ? resManagerType.GetGenericArguments()[0] : resManagerType;

            if (!_resManagers.ContainsKey(resType))
            {
                Debug.LogErrorFormat("ResManagerProvider: Resource manager for type \"{0}\" not found.", resType);
                return default(T);
            }

            var resManager = _resManagers[resType];
            var manager = (T) resManager;

            return manager;
        }

        private IEnumerable<IResManager<IResource>> InternalGetAllManagers()
        {
            BuildCache();

            // Managers are enumerated through the enum map, so each one is yielded once per
            // ResourceType even when it sits under several interface keys. Because this is an
            // iterator, BuildCache runs on the first MoveNext, not when GetAll is called.
            foreach (var resType in _resourceTypesMap.Values)
            {
                yield return (IResManager<IResource>) _resManagers[resType];
            }
        }

        protected void BuildCache()
        {
            // The cache counts as built only when it is non-empty. If every registration failed,
            // the next lookup rebuilds both dictionaries from scratch.
            if (_resManagers != null && _resManagers.Count > 0)
                // already initialized
                return;

            _resManagers = new Dictionary<Type, object>(8);
            _resourceTypesMap = new Dictionary<ResourceType, Type>(8);

			// Registration order matters: if an interface is already a key, any later registration
			// naming it is skipped whole.
			RegisterManager<FontResManager>(ResourceType.Font, typeof(IFontResource));
			RegisterManager<GraphAnimResManager>(ResourceType.Anim, typeof(IGraphAnimResource));
			RegisterManager<GraphSceneResManager>(ResourceType.SceneSprite, typeof(IGraphSceneResource));
			RegisterManager<GraphUiResManager>(ResourceType.UISprite, typeof(IGraphUiResource));
            RegisterManager<GraphSpriteResManager>(ResourceType.Sprite, typeof(IGraphSpriteResource),typeof(IGraphSpriteResManager));
            RegisterManager<VideoResManager>(ResourceType.Video, typeof(IVideoResource),typeof(IVideoResourceGroup));
            RegisterManager<AudioResManager>(ResourceType.Audio, typeof(IAudioResource));
            RegisterManager<GraphParticleSystemManager>(ResourceType.ParticleSprite, typeof(IGraphParticleSystemResource));
        }

        /// <summary>
        /// The params array lists the interface keys. The first one is also the target of the
        /// ResourceType mapping.
        /// </summary>
        private void RegisterManager<TManager>(ResourceType resource, params Type[] resourceTypes) where TManager : ScriptableObject, IResManager<IResource>
        {
            if (resourceTypes == null || resourceTypes.Length == 0)
            {
                Debug.LogErrorFormat("ResManagerProvider: Resource type is null or empty.");
                return;
            }

            var managerType = typeof(TManager);

            foreach (var resManager in _resManagers)
            {
                // A clash on any single key rejects the whole registration with a warning. The
                // ResourceType then stays unmapped, and lookups by it log an error.
                if (Array.Find(resourceTypes, x => x == resManager.Key) != null)
                {
                    Debug.LogWarningFormat("ResManagerProvider: Resource manager with resource type \"{0}\" already exist.",
                        resManager.Key.Name);
                    return;
                }
            }

            // The match uses the exact runtime type, so a subclass of TManager in the list is not
            // reused.
            var manager = resourceManagers.Find(x => x.GetType() == managerType);
            if (manager == null)
            {
                manager = ScriptableObject.CreateInstance<TManager>();
                if (manager == null)
                {
                    Debug.LogErrorFormat(
                        "ResManagerProvider: Can't create resource manager for type {0}",
                        managerType.Name);
                    return;
                }

                // Keep the manager out of saved scenes and assets
                manager.hideFlags = HideFlags.DontSave;
                resourceManagers.Add(manager);
            }

            foreach (var resType in resourceTypes)
            {
                _resManagers.Add(resType, manager);
            }
            // Only the first interface is mapped to the enum. Dictionary.Add throws if the same
            // ResourceType is registered twice.
            _resourceTypesMap.Add(resource, resourceTypes[0]);
        }
    }
}
