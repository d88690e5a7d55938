/*
 * Registers objects of type T and returns a key; the grouped overload types its completion
 * callback with the group object.
 */
using System;

namespace ObleNia
{
    public interface IAnimationRegistrar<in T, out TKey> 
    {
        TKey RegisterEx(T regObj, Action<int, bool> onComplete = null);

        TKey RegisterEx<TGroup>(T regObj, TGroup groupingObj, Action<TGroup, bool> onComplete = null)where TGroup: class;
    }
}
