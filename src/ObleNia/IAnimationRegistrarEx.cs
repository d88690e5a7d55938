/*
 * Offers the same two registration overloads as IAnimationRegistrar, plus an unregisterOnComplete
 * flag that defaults to true.
 */
using System;

namespace ObleNia
{
    public interface IAnimationRegistrarEx<in T, out TKey>
    {
        TKey RegisterEx(T regObj, Action<int, bool> onComplete = null, bool unregisterOnComplete = true);

        TKey RegisterEx<TGroup>(T regObj, TGroup groupingObj, Action<TGroup, bool> onComplete = null, bool unregisterOnComplete = true)where TGroup: class;
    }
}
