/*
 * Keeps animation entries by integer id in one dictionary, and named groups of those ids in
 * another dictionary keyed by any object. Entries and groups are independent: removing an id
 * leaves it in any group list that holds it, and Clear empties both maps.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObleNia.AnimationHandlerInternal
{        
    public class AnimationEntityRepository : IAnimationEntityRepository<int>
    {
        private readonly Dictionary<int, IAnimationData<int>> _listAll;        
        private readonly Dictionary<object, LinkedList<int>> _listGroups;

        public AnimationEntityRepository()
        {
            _listAll = new Dictionary<int, IAnimationData<int>>();            
            _listGroups = new Dictionary<object, LinkedList<int>>();
        }
             
        #region IAnimationEntityRepository Implementation

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the id is already registered, so callers must
        /// Remove it or check IsExist first.
        /// </summary>
        public void Add(int id, IAnimationData<int> data)
        {
            _listAll.Add(id, data);
        }

        /// <summary>
        /// A missing key logs an error and returns null, so callers must still check the result.
        /// </summary>
        public IAnimationData<int> Get(int key)
        {
            IAnimationData<int> animationData;
            if (!_listAll.TryGetValue(key, out animationData))
                Debug.LogErrorFormat("AnimationEntityRepository: object with id '{0}' isn't registered!", key);

            return animationData;
        }

        public void Remove(int key)
        {
            _listAll.Remove(key);
        }

        /// <summary>
        /// Returns the live value view, not a copy, so adding or removing entries while enumerating
        /// it throws InvalidOperationException.
        /// </summary>
        public IEnumerable<IAnimationData<int>> GetAll()
        {
            return _listAll.Values;
        }

        public bool IsExist(int key)
        {
            return _listAll.ContainsKey(key);
        }

        /// <summary>
        /// The list is stored by reference, so later edits to it by the caller show up in GetGroup;
        /// a duplicate or null key throws.
        /// </summary>
        public void AddGroup(object key, LinkedList<int> groupKeys)
        {
            _listGroups.Add(key, groupKeys);
        }

        public LinkedList<int> GetGroup(object key)
        {
            LinkedList<int> groupKeys;
            if (TryGetGroup(key, out groupKeys))
                return groupKeys;

            Debug.LogError("AnimationEntityRepository: specified group isn't found!");
            return null;
        }

        public bool TryGetGroup(object key, out LinkedList<int> groupKeys)
        {
            return _listGroups.TryGetValue(key, out groupKeys);
        }

        public void RemoveGroup(object key)
        {
            _listGroups.Remove(key);
        }

        public bool IsGroupExist(object key)
        {
            return _listGroups.ContainsKey(key);
        }

        #endregion
        
        public IEnumerable<int> GetKeys()
        {
            return _listAll.Keys;
        }

        public IEnumerable<object> GetGroupKeys()
        {
            return _listGroups.Keys;
        }
        
        public void Clear()
        {
            _listGroups.Clear();
            _listAll.Clear();
        }

    }
}
