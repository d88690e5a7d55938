/*
 * Registered animation data keyed by TKey, which is declared out, so data keyed by a derived type
 * converts to data keyed by its base.
 */
using System;

namespace ObleNia.AnimationHandlerInternal
{
    public interface IAnimationData<out TKey> : IAnimationEntity 
    {
        TKey Id { get; }

        MultipleEventsHandler EventsHandler { get; set; }

        object GroupingObject { get; }

        Delegate AnimDelegate { get; }

        bool UnregisterOnComplete { get; }
    }
}
