/*
 * Lets an object register its animations with a handler and receive completion notifications with
 * untyped arguments.
 */
using System;

namespace ObleNia
{
    public interface IAnimationHandlerRegistar 
    {
        void Register(IAnimationHandler handler);

        Action<object, object> OnAnimationComplete { get; set; }
    }
}
