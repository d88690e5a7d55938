/*
 * Adapts another IAnimationEntity to IAnimationData<int> by attaching an id. Pause, Resume, Cancel
 * and OnComplete pass straight through to the wrapped entity, while EventsHandler, GroupingObject
 * and AnimDelegate are stored only on this wrapper.
 */
using System;

namespace ObleNia.AnimationHandlerInternal
{
    /// <summary>
    /// Wrapper for my basic implementation of tween animation
    /// </summary>
    public class SceneAnimation : IAnimationData<int>, IAnimationEntity
    {
        private readonly IAnimationEntity _entity;

        /// <summary>
        /// The entity is not null-checked, so passing null makes the first forwarded call throw
        /// NullReferenceException; unregisterOnComplete stays fixed for the wrapper's lifetime.
        /// </summary>
        public SceneAnimation(int id, IAnimationEntity animation, bool unregisterOnComplete)
        {
            Id = id;
            _entity = animation;
            UnregisterOnComplete = unregisterOnComplete;
        }

        public int Id { get; private set; }

        public void Pause()
        {
            _entity.Pause();
        }

        public void Resume()
        {
            _entity.Resume();
        }

        public void Cancel(bool callOnComplete)
        {
            _entity.Cancel(callOnComplete);
        }

        public Action OnComplete {
            get { return _entity.OnComplete; }
            set { _entity.OnComplete = value; }
        }

        public MultipleEventsHandler EventsHandler { get; set; }

        public object GroupingObject { get; set; }

        public Delegate AnimDelegate { get; set; }

        public bool UnregisterOnComplete { get; private set; }
    }
}
