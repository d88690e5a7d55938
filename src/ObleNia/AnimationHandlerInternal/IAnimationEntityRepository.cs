/*
 * Stores animation data by key and, separately, groups of keys under object keys, with each
 * group's member keys kept in a LinkedList.
 */
using System.Collections.Generic;

namespace ObleNia.AnimationHandlerInternal
{
    public interface IAnimationEntityRepository<TKey>
    {
        void Add(TKey id, IAnimationData<TKey> data);

        IAnimationData<TKey> Get(TKey key);

        void Remove(TKey key);

        IEnumerable<IAnimationData<TKey>> GetAll();

        bool IsExist(TKey key);
         
        /// <summary>
        /// Any object can name a group, and a group's list holds data keys rather than the data, so
        /// members are resolved through Get.
        /// </summary>
        void AddGroup(object key, LinkedList<TKey> groupKeys);

        LinkedList<TKey> GetGroup(object key);

        bool TryGetGroup(object key, out LinkedList<TKey> groupKeys);

        void RemoveGroup(object key);

        bool IsGroupExist(object key);

        IEnumerable<TKey> GetKeys(); 

        IEnumerable<object> GetGroupKeys();  
        void Clear();
    }
}
