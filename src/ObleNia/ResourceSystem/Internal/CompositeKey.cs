namespace ObleNia.ResourceSystem.Internal
{
    using System;
    
    using UnityEngine;
    

    /// <summary>
    /// Key split into a group and an optional resource name, joined by the delimiter as
    /// "group:name". FullKey is rebuilt on every change of either part.
    /// </summary>
    public class CompositeKey : ICompositeKey
    {
        public static char delimiter = ':';

        /// <summary>
        /// Create new composite with specified key
        /// </summary>
        public CompositeKey(string key)
        {
            // On null or empty input the key stays unset, so FullKey is null and Valid is false.
            if (!ValidateInputKey(key))
            {
                return;
            }

            // Only the first delimiter splits, so "ui:icons:a" gives group "ui" and resource name
            // "icons:a".
            var index = key.IndexOf(delimiter);
            if (index != -1)
            {
                GroupName = key.Substring(0, index);
                ResourceName = key.Substring(index + 1, key.Length - index - 1);
            }
            else
            {
                // With no delimiter the whole input is the group and ResourceName stays null.
                GroupName = key;
            }

            RebuildFullKey();
        }

        /// <summary>
        /// Create new composite with specified params
        /// </summary>
        public CompositeKey(string group, string resourceName = null)
        {
            // An empty group leaves the key invalid even if a resource name is given.
            if (!ValidateInputKey(group))
            {
                return;
            }

            // Fields are set directly so FullKey is rebuilt once rather than per property.
            _groupName = group;
            _resourceName = resourceName;

            RebuildFullKey();
        }

        /// <summary>
        /// Full key string represenation. Includes group and resource name
        /// </summary>
        public string FullKey { get; private set; }

        /// <summary>
        /// Group part of key
        /// </summary>
        public string GroupName
        {
            get { return _groupName; }
            set
            {
                _groupName = value;
                RebuildFullKey();
            }
        }

        // ReSharper disable once InconsistentNaming
        private string _groupName;

        /// <summary>
        /// Resource name part of key
        /// </summary>
        public string ResourceName
        {
            get { return _resourceName; }
            set
            {
                _resourceName = value;
                RebuildFullKey();
            }
        }

        // ReSharper disable once InconsistentNaming
        private string _resourceName;

        /// <summary>
        /// Is created key correct (not null and not empty)
        /// </summary>
        public bool Valid
        {
            get { return !string.IsNullOrEmpty(FullKey); }
        }

        /// <summary>
        /// Referenced resource has defined key name
        /// </summary>
        public bool HasResourceName
        {
            // A key without a valid FullKey never reports a resource name.
            get { return Valid && !string.IsNullOrEmpty(ResourceName); }
        }

        public override string ToString()
        {
            return FullKey;
        }

        public static bool ValidateInputKey(string key, bool showLog = true)
        {
            if (string.IsNullOrEmpty(key))
            {
                if (showLog)
                    Debug.LogError("Can't create null or empty key.");
                
                return false;
            }

            return true;
        }

        public static bool HasDelimiter(string inputKey)
        {
            return !string.IsNullOrEmpty(inputKey) && inputKey.IndexOf(delimiter) != -1;
        }


        private void RebuildFullKey()
        {
            // An empty resource name is dropped, so "ui" and "ui:" both give the FullKey "ui".
            FullKey = !string.IsNullOrEmpty(ResourceName) ? string.Concat(_groupName, delimiter, _resourceName) : _groupName;
        }
    }
}
