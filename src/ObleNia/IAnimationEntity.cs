/*
 * Pause, resume and cancel controls for an animation, plus a settable completion callback.
 */
using System;

namespace ObleNia
{
    public interface IAnimationEntity 
    {
        void Pause();

        void Resume();

        void Cancel(bool callOnComplete);

        Action OnComplete { get; set; }
    }
}
