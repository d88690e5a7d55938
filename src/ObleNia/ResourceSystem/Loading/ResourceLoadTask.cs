/*
 * Describes one load request by type, key and recipient, and runs it through the resource manager
 * that the provider returns for that type at construction. Equality and hashing use only the type
 * and the key. Requests from different recipients for the same resource therefore count as equal.
 */
namespace ObleNia.ResourceSystem.Loading
{
    using System;
    using System.Collections;

    using Internal;

    public class ResourceLoadTask : IEquatable<ResourceLoadTask>
    {
        private readonly ResourceType _resourceType;
        private readonly string _key;
        private readonly object _recipient;
        private readonly IResManager<IResource> _resm;

        public ResourceLoadTask(ResourceType resourceType, string resourceKey, object recipient)
        {
            _resourceType = resourceType;
            _key = resourceKey;
            _recipient = recipient;
            // The manager is resolved once here, so every later load and unload goes to the same
            // manager instance.
            _resm = ResManagerProvider.Get<IResource>(_resourceType);
        }

        public string ResourceKey
        {
            get { return _key; }
        }

        #region IEquatable implementation

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            var other = obj as ResourceLoadTask;
            return other != null && Equals(other);
        }

        public bool Equals(ResourceLoadTask other)
        {
            if (ReferenceEquals(null, other))
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return _resourceType == other._resourceType && string.Equals(_key, other._key);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying the type by 397 before the XOR spreads it across the bits, so equal
                // keys of different types tend to hash apart. A null key contributes 0.
                return ((int)_resourceType * 397) ^ (_key == null ? 0 : _key.GetHashCode());
            }
        }

        #endregion

        public IEnumerator LoadAsync()
        {
            return _resm.LoadResourceAsync(_key, _recipient);
        }

        /// <summary>
        /// The unload itself runs synchronously; the single yield only lets this call be chained as
        /// a coroutine step.
        /// </summary>
        public IEnumerator UnLoadAsync()
        {
            _resm.UnLoadResource(_key, _recipient);
            yield return null;
        }

        public void Load()
        {
            _resm.LoadResource(_key, _recipient);
        }

        public void UnloadResource()
        {
            _resm.UnLoadResource(_key, _recipient);
        }

        public override string ToString()
        {
            return string.Format("{0} > {1}", _resourceType, _key);
        }
    }
}
