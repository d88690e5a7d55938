/*
 * Named set of particles that creates particles from prefab names, plays them at a position or
 * destroys them, optionally parenting them and linking them to the group's animation handler.
 */
using UnityEngine;

namespace ObleNia
{
    public interface IParticlesGroup 
    {
        string Name { get; }

        GartevikParticle CreateParticle(string prefabName, Transform parent = null, string layerCamera = "", bool registerAnimation = false);

        GartevikParticle PlayParticle(string prefabName, Vector2 position, Transform parent = null, string layerCamera = "");

        void DestroyParticle(GartevikParticle particle, bool unregisterAnimation = true);

        void DestroyAll();

        ObleNia.IAnimationHandler AnimationHandler { get; set; }
    }
}
