/*
 * Registration in which the object, the group and both callback parameters are typed as object;
 * the second overload adds the grouping argument.
 */
using System;

namespace ObleNia
{

    public interface IAnimationRegistrarLua<out TKey> 
    {
        TKey Register(object regObj, Action<object, object> onComplete = null, bool unregisterOnComplete = true);

        TKey Register(object regObj, object groupingObj, Action<object, object> onComplete = null, bool unregisterOnComplete = true);
    }
}
