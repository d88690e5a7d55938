/*
 * Wraps a TheoraVideoPlayer, fetched in OrderedInit, as a scene item that reports when playback
 * completes. Register hands the player to an animation handler with OnVideoComplete as the
 * callback, which forwards the id and forced flag to OnAnimationComplete when one is set. Size
 * scales the player's rect transform sizeDelta by Scale.
 */
using System;
using ObleNia.Video;
using UnityEngine;

namespace ObleNia.Scene.SceneItems
{
    [RequireComponent(typeof (TheoraVideoPlayer))]
    public class SceneItemVideo : SceneItemAbstract, IAnimationHandlerRegistar
    {
        private TheoraVideoPlayer _videoPlayer;

        public SceneItemVideo()
        {
            
        }

        public Action<object, object> OnAnimationComplete { get; set; }

        public TheoraVideoPlayer VideoComponent 
        { 
            get
            {
                return _videoPlayer;
            }
        }

        public override SceneItemType Type
        {
            get
            {
                return SceneItemType.Video;
            }
        }

        public override Vector2 Size
        {
            get
            {
                var textSize = VideoComponent.rectTransform.sizeDelta;
                return new Vector2(textSize.x * Scale.x, VideoComponent.rectTransform.sizeDelta.y * Scale.y);
            }
        }

        public override void OrderedInit()
        {
            base.OrderedInit();
            _videoPlayer = GetComponent<TheoraVideoPlayer>();
        }

        /// <summary>
        /// The cast throws InvalidCastException if the handler does not implement
        /// IAnimationRegistrarEx&lt;IAnimationEntity, int&gt;. Register must follow OrderedInit so
        /// that _videoPlayer is assigned.
        /// </summary>
        public void Register(IAnimationHandler handler)
        {
            ((IAnimationRegistrarEx<IAnimationEntity, int>)handler).RegisterEx(_videoPlayer, OnVideoComplete, false);
        }

        private void OnVideoComplete(int id, bool forced)
        {
            // The id and forced flag reach the listener boxed as objects.
            if (OnAnimationComplete != null)
                OnAnimationComplete(id, forced);
        }
    }
}
