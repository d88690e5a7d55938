/*
 * When the asset is enabled, builds a lookup over a serialized list of prefab components. Each
 * prefab is keyed either by its runtime type or by its object name, as accessByType chooses. Only
 * the chosen dictionary is created, so lookups of the other kind find it null. Null entries and
 * duplicate keys are logged and skipped, and the first prefab with a given key wins. A type can
 * also be looked up by its short name, which is prefixed with typeNamespace.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObleNia.Tools
{
    /// <summary>
    /// Base class of prefabs/sprites containers.
    /// </summary>
    public abstract class PrefabsContainerTemplate<T> : ScriptableObject
        where T : MonoBehaviour
    {
        #region Fields
        [SerializeField]
        protected bool accessByType;

        [SerializeField]
        protected string typeNamespace;

        /// <summary>
        /// List of prefabs in container.
        /// </summary>
        [SerializeField]
        protected List<T> itemPrefabList;
        #endregion  // Fields

        #region Variables
        protected Dictionary<string, T> itemsByName;
        protected Dictionary<Type, T> itemsByType;
        #endregion  // Variables


        #region Methods

        protected PrefabsContainerTemplate()
        {
        }

        #region Events
        protected void OnEnable()
        {
            int count = itemPrefabList.Count;

            if (accessByType)
                itemsByType = new Dictionary<Type, T>(count);
            else
                itemsByName = new Dictionary<string, T>(count);

            for (int i = 0; i < count; ++i)
            {
                T item = itemPrefabList[i];

                if (item == null)
                {
                    Debug.LogErrorFormat("{1}: itemPrefabList[{0}] has null reference!", i, GetType().Name);

                    continue;
                }

                // The key is the concrete component type returned by GetType, which may be a
                // subclass of T.
                if (accessByType)
                    Add(itemsByType, item.GetType(), item);
                else
                    Add(itemsByName, item.name, item);
            }
        }
        #endregion  // Events

        /// <summary>
        /// Adds prefab in collection. Shows error in case of key conflict.
        /// </summary>
        /// <typeparam name="T1"></typeparam>
        /// <param name="dict"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        protected void Add<T1>(Dictionary<T1, T> dict, T1 key, T value)
        {
            // Checking first keeps the earlier entry and avoids the exception that Dictionary.Add
            // throws on a duplicate key.
            if (dict.ContainsKey(key))
            {
                Debug.LogErrorFormat("{1}: duplicate key '{0}!'", key, GetType().Name);

                return;
            }

            dict.Add(key, value);
        }

        public bool TryGetByName(string prefabName, out T prefab)
        {
            return itemsByName.TryGetValue(prefabName, out prefab);
        }

        public bool TryGetByType(Type prefabType, out T prefab)
        {
            return itemsByType.TryGetValue(prefabType, out prefab);
        }

        /// <summary>
        /// Example: with typeNamespace "Game.UI" and prefabType "Button", the name "Game.UI.Button"
        /// is resolved by Type.GetType. Without an assembly name, that call searches only the
        /// calling assembly and the core library.
        /// </summary>
        public bool TryGetByType(string prefabType, out T prefab)
        {
            // Get full type with namespace.
            Type type = Type.GetType(typeNamespace + "." + prefabType);

            if (type != null)
                return TryGetByType(type, out prefab);

            Debug.LogErrorFormat("{1}: Type '{0}' not found", prefabType, GetType().Name);
            prefab = null;

            return false;
        }

        #endregion  // Methods
    }
}
