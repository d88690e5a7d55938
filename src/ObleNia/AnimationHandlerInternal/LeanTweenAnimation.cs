/*
 * Wraps a LeanTween descriptor so that it can be paused, resumed, cancelled and given a completion
 * callback through the shared animation interfaces. Once the callback fires, the descriptor
 * reference is dropped, and every later Pause, Resume or Cancel does nothing.
 */
using System;

namespace ObleNia.AnimationHandlerInternal
{
    /// <summary>
    /// LeanTween object wrapper
    /// </summary>
    public class LeanTweenAnimation : IAnimationData<int>, IAnimationEntity
    {
        // main Lean animation object
        private LTDescr _ltDescr;
        // on complete action
        private Action _action;

        public LeanTweenAnimation(int id, LTDescr animation)
        {
            Id = id;
            _ltDescr = animation;
        }

        public int Id { get; private set; }

        public void Pause()
        {
            if (_ltDescr != null)
                _ltDescr.pause();            
        }

        public void Resume()
        {
            if (_ltDescr != null)
                _ltDescr.resume();
        }

        /// <summary>
        /// Cancels by the descriptor's id and passes callOnComplete through to LeanTween.cancel.
        /// </summary>
        public void Cancel(bool callOnComplete)
        {
            if (_ltDescr != null)
                LeanTween.cancel(_ltDescr.id, callOnComplete);
        }

        public Action OnComplete {
            get { return _action; }

            // The field is assigned before the expiry check, so a non-null value set on an expired
            // animation is still returned by the getter but is never invoked.
            set {
                _action = value;

                if (_action != null)
                {
                    if (_ltDescr == null)
                    {
                        UnityEngine.Debug.LogError("Attempt to set 'OnComplete' property for expired LeanTween animation!");
                        return;
                    }

                    // call special internal on complete action and check to prevent repeated calls when looping
                    _ltDescr.setOnComplete(() =>
                    {
                        // guard for TweenType.clamp situation (infinite looping)
                        if (_ltDescr.loopType == LeanTweenType.once || _ltDescr.loopCount == 0)
                        {
                            // Runs only when loopType is once or loopCount is zero, so a looping
                            // tween does not fire the callback on every cycle; clearing _ltDescr
                            // afterward marks the wrapper expired.
                            _action();
                            _ltDescr = null;
                        }
                    });
                }
                else if (_ltDescr != null)
                    _ltDescr.setOnComplete((Action)null);
                   
            }
        }

        public MultipleEventsHandler EventsHandler { get; set; }

        public object GroupingObject { get; set; }

        public Delegate AnimDelegate { get; set; }

        /// <summary>
        /// Always true for this type, whereas SceneAnimation takes the value from its caller.
        /// </summary>
        public bool UnregisterOnComplete {
            get {
                return true; 
            }
        }
    }
}
