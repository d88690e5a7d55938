/*
 * Counts references to an asset and records which recipients hold one, keyed by each recipient's
 * GetHashCode, so a recipient can hold at most one reference. AddReference and RemoveReference
 * keep the refs count and the recipients set in step. Null, duplicate or unknown recipients are
 * refused with a logged error and a false result. Unity doesn't serialize a HashSet, so the
 * serialization callbacks copy the set into a list before saving and rebuild it after loading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ObleNia.ResourceSystem
{
    /// <summary>
    /// Wrapper for IRefCounter.
    /// </summary>
    [Serializable]
    public class RefCounter : ScriptableObject, IRefCounter, ISerializationCallbackReceiver
    {
        #region IRefCounter implementation
        [SerializeField] protected int refs;

        /// <summary>
        /// Serialized mirror of recipients, filled only while serializing and cleared again after
        /// loading.
        /// </summary>
        [SerializeField] private List<int> _recipientsObjects;
        
        /// <summary>
        /// Holds hash codes, not objects: two different recipients with equal hash codes count as
        /// one, and the second is refused as a duplicate. It stays null until the first
        /// AddReference, or until a load that had saved recipients.
        /// </summary>
        protected HashSet<int> recipients;

        public virtual bool AddReference(object recipient, string key = null)
        {
            if (recipient == null)
            {
                Debug.LogError("The recipient is null.");
                return false;
            }
            if (HasRecipient(recipient))
            {
                Debug.LogErrorFormat("The recipient \"{0}\" already has a reference.", recipient);
                return false;
            }
            if (recipients == null)
            {
                recipients = new HashSet<int>();
            }
            if (recipients.Add(recipient.GetHashCode()))
            {
                // Keeps refs below Int32.MaxValue so the increment can't overflow; at the limit
                // the hash is still added to the set, but the count isn't raised.
                if (refs+1 < Int32.MaxValue)
                {
                    refs ++;
                    return true;
                }
                else
                {
                    Debug.LogError("The number of references reached a maximum.");
                }
            }
            return false;
        }

        public virtual bool RemoveReference(object recipient, string key = null)
        {
            if (recipient == null)
            {
                Debug.LogError("The recipient is null.");
                return false;
            }
            if (!HasRecipient(recipient))
            {
                Debug.LogErrorFormat("The recipient \"{0}\" doesn't have reference.", recipient);
                return false;
            }
            // This is reached only for a hash already in the set, so the removal succeeds, and
            // refs is never lowered below zero.
            if (recipients.Remove(recipient.GetHashCode()))
            {
                if (refs-1 >= 0)
                {
                    refs --;
                    return true;
                }
                else
                {
                    Debug.LogError("The number of references has reached a negative value.");
                }
            }
            return false;
        }

        public bool HasReference(object recipient)
        {
            if (recipient == null)
            {
                Debug.LogError("The recipient is null.");
                return false;
            }
            return HasRecipient(recipient);
        }

        public int Count { get { return refs; } }

        #endregion

        private bool HasRecipient(object recipient)
        {
            if (recipients != null)
            {
                return recipients.Contains(recipient.GetHashCode());
            }
            return false;
        }

        public void OnBeforeSerialize()
        {
            if (recipients != null)
            {
                _recipientsObjects = new List<int>(recipients.Count);
                _recipientsObjects.AddRange(recipients);
            }
            else
            {
                _recipientsObjects = null;
            }
        }

        public void OnAfterDeserialize()
        {
            if (_recipientsObjects != null)
            {
                recipients = new HashSet<int>(_recipientsObjects);
                _recipientsObjects = null;
            }
        }

		public void SetupLog(string logPrefix)
		{
		}
    }
}
