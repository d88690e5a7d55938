/*
 * Pairs a graph resource with its own reference counter inside one hidden ScriptableObject. Init
 * must run before Resource or Refs are read, since both stay null until then.
 */
namespace ObleNia.ResourceSystem
{
    using System;

    using Internal;

    using UnityEngine;

    [Serializable]
    public class GraphResourceInternal : ScriptableObject
    {
        [SerializeField] private GraphResource _graphResource;

        [SerializeField] private RefCounter _refCounter;

        public void Init(string key, string basePath, ResourceType resourceType, string loggerName)
        {
            // A non-null counter shows that Init already ran, so a second call throws instead of
            // replacing the resource and losing its reference count.
            if (_refCounter != null)
            {
                throw new ApplicationException("GraphResource should be initialized only once.");
            }

            hideFlags = HideFlags.DontSave;
            _graphResource = CreateInstance<GraphResource>();
            _graphResource.Init(key, basePath, resourceType);
            _graphResource.hideFlags = HideFlags.DontSave;

            _refCounter = CreateInstance<RefCounter>();
            _refCounter.hideFlags = HideFlags.DontSave;
            _refCounter.SetupLog(loggerName);
        }

        public GraphResource Resource
        {
            get { return _graphResource; }
        }

        public RefCounter Refs
        {
            get { return _refCounter; }
        }
    }
}
