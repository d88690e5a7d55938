/*
 * Exposes animation graph resources through the common resource-manager interfaces by forwarding
 * the interface calls to a GraphResManagerGeneric built over this class's own case-insensitive
 * dictionary. Because the same dictionary backs GetLoadedKeys, keys loaded through the shared
 * manager appear here. Destroying the asset force-unloads everything.
 */
using System.Collections;
using System.Collections.Generic;
using ObleNia.ResourceSystem.Events;
using ObleNia.ResourceSystem.Internal;
using UnityEngine;

namespace ObleNia.ResourceSystem
{
	/// <summary>
	/// Менеджер анимационных Graph-ресурсов.
	/// </summary>
	public class GraphAnimResManager : ScriptableObject, IResManager<IGraphAnimResource>, IResManager<IGraphGroupResource>, IResManager<IResource>
	{
        #region Members

        /// <summary>
        /// This shared implementation is built over animResources, so both read and change the same
        /// cache.
        /// </summary>
        private readonly GraphResManagerGeneric<IGraphAnimResource> _manager;

        #pragma warning disable 649
        [SerializeField]
        protected SerializableGraphAnimResourcesDictionary animResources = new SerializableGraphAnimResourcesDictionary();
        #pragma warning restore 649

        /// <summary>Хранилище для анимационных ресурсов</summary>
        [System.Serializable]
        public class SerializableGraphAnimResourcesDictionary : SerializableDictionary<string, GraphResourceInternal>
        {
            /// <summary>
            /// Keys compare case-insensitively, so "Hero" and "hero" name the same resource.
            /// </summary>
            public SerializableGraphAnimResourcesDictionary() : base(System.StringComparer.OrdinalIgnoreCase)
            {
            }
        }

        #endregion


        #region Interface region

        /// <summary>
        /// Инициализирует менеджер.
        /// </summary>
        public GraphAnimResManager()
        {
            // Field initializers run before the constructor body, so animResources already exists
            // when it is handed to the manager.
            _manager = new GraphResManagerGeneric<IGraphAnimResource>(ResourceType.Anim, animResources);
        }

        /// <inheritdoc/>
        public IGraphAnimResource GetResource(string key)
		{
			return _manager.GetResource(key);
		}
        IGraphGroupResource IResManager<IGraphGroupResource>.GetResource(string key)
        {
            // The animation resource is returned through its group interface, so both views of a
            // key give the same object.
            return GetResource(key);
        }
        IResource IResManager<IResource>.GetResource(string key)
        {
            return GetResource(key);
        }

        /// <inheritdoc/>
        public bool HasResource(string key, object recipient)
        {
            return _manager.HasResource(key, recipient);
		}

        /// <inheritdoc/>
        public bool LoadResource(string key, object recipient, bool forceLoad = false, bool showLog = true)
		{
            return _manager.LoadResource(key, recipient, forceLoad, showLog);
		}

        /// <inheritdoc/>
        public IEnumerator LoadResourceAsync(string key, object recipient, bool forceLoad = false, bool showLog = true)
		{
            // Yields the inner coroutine, so the caller waits on it through this wrapper.
            yield return _manager.LoadResourceAsync(key, recipient, forceLoad, showLog);
        }

        /// <inheritdoc/>
        public bool UnLoadResource(string key, object recipient, bool force = false, bool showLog = true)
        {
            return _manager.UnLoadResource(key, recipient, force, showLog);
        }
        
        /// <inheritdoc/>
        public bool UnLoadAllResources(object recipient, bool force = false, bool showLog = true)
        {
            return _manager.UnLoadAllResources(recipient, force, showLog);
        }

        /// <inheritdoc/>
        public ICollection<string> GetKeys()
		{
            return _manager.GetKeys();
        }

        /// <inheritdoc/>
        public ICollection<string> GetLoadedKeys()
		{
			// Read directly from the dictionary shared with _manager.
			return animResources.Keys;
		}

        /// <inheritdoc/>
        public IResourceManagerEvents Events
        {
            get { return _manager.Events; }
        }

        #endregion

        #region Other region

        private void OnDestroy()
        {
            // When Unity destroys the asset, a null recipient with force set unloads every
            // resource regardless of references.
            UnLoadAllResources(null, true);
        }

        #endregion
    }
}
