/*
 * Collects one handler per MonoBehaviour type, then walks each root's transform hierarchy
 * depth-first and calls each handler whose type is found on a node. Handlers are added through the
 * chainable AddTypeHandler before ScanChilds runs. Nodes are visited parent first, then children
 * in index order.
 */
using System;
using System.Collections.Generic;
using ObleNia.ResourceSystem.Events;
using UnityEngine;

namespace ObleNia.ResourceSystem
{
    /// <summary>
    ///     Recursively iterates child objects and invokes the registered handler
    ///     for each child that has a component of a registered type.
    /// </summary>
    public class ResScanner : IResScanner
    {
        /// <summary>
        /// A list rather than a dictionary keeps registration order, which is the order handlers
        /// run on every node.
        /// </summary>
        private readonly List<KeyValuePair<Type, Delegate>> _handlerList =
            new List<KeyValuePair<Type, Delegate>>();

        public IResScanner AddTypeHandler<T>(Action<T> action) where T : MonoBehaviour
        {
            var type = typeof(T);

            foreach (var item in _handlerList)
            {
                // Registering a second handler for the same exact type throws, so each type has at
                // most one handler.
                if (item.Key == type)
                    throw new ArgumentException(string.Format("Handler for type \"{0}\" exist", type.FullName));
            }

            _handlerList.Add(new KeyValuePair<Type, Delegate>(type, action));
            
            return this;
        }

        public void ScanChilds(params Component[] rootObjects)
        {
            if (rootObjects == null)
                throw new ArgumentException("rootObjects");

            foreach (var rootObject in rootObjects)
            {
                ChildWalker(rootObject.transform);
            }
        }

        private void ChildWalker(Transform transform)
        {
            for (int i = 0, l = _handlerList.Count; i < l; i++)
            {
                // GetComponent returns only the first matching component, so each handler runs at
                // most once per node. Invocation goes through reflection via DynamicInvoke.
                var getComponentFound = transform.GetComponent(_handlerList[i].Key);
                if (getComponentFound != null)
                    _handlerList[i].Value.DynamicInvoke(getComponentFound);
            }

            // Recursion depth equals the hierarchy depth below each root.
            for (int i = 0, l = transform.childCount; i < l; i++)
            {
                ChildWalker(transform.GetChild(i));
            }
        }
    }
}
