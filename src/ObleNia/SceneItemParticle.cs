/*
 * Exposes a GartevikParticle, fetched in OrderedInit, as a scene item and registers it with an
 * animation handler so its completion reaches OnAnimationComplete. Size throws
 * NotSupportedException, so inherited members that read Size, such as CenterPosition and
 * SetAngleSelf, throw on this type too.
 */
using System;
using UnityEngine;
using ObleNia.Scene.SceneItems;

namespace ObleNia
{
    /// <summary>
    /// Wraps a GartevikParticle so its completion can be reported through OnAnimationComplete.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(GartevikParticle))]
    public class SceneItemParticle : SceneItemAbstract, IAnimationHandlerRegistar
    {
        private GartevikParticle _gartevikParticle;

        public SceneItemParticle()
        {
            
        }

        public GartevikParticle GartevikParticle
        {
            get { return _gartevikParticle; }
        }

        public Action<object, object> OnAnimationComplete { get; set; }

        public override void OrderedInit()
        {
            base.OrderedInit();

            _gartevikParticle = GetComponent<GartevikParticle>();
        }

        public override SceneItemType Type
        {
            get { return SceneItemType.ParticleSystem; }
        }

        public override Vector2 Size
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// The cast throws InvalidCastException if the handler does not implement
        /// IAnimationRegistrarEx&lt;IAnimationEntity, int&gt;. Register must follow OrderedInit so
        /// that the particle component is assigned.
        /// </summary>
        public void Register(IAnimationHandler handler)
        {
            ((IAnimationRegistrarEx<IAnimationEntity, int>)handler).RegisterEx(_gartevikParticle, OnParticleComplete, false);
        }

        private void OnParticleComplete(int id, bool forced)
        {
            // Forwards the id and forced flag, boxed, only when a listener is set.
            if (OnAnimationComplete != null)
                OnAnimationComplete(id, forced);
        }
    }
}
