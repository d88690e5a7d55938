/*
 * Prefab container for GartevikParticle, providing the name lookup ParticlesGroup uses.
 */
using ObleNia.Tools;

namespace ObleNia
{
	public class ParticlesPrefabsContainer : PrefabsContainerTemplate<GartevikParticle> { }
}
