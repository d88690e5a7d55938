namespace ObleNia.ResourceSystem
{
    /// <summary>
    /// Sprite group of the particle systems.
    /// </summary>
    public interface IGraphParticleSystemResource : IGraphGroupResource
    {
    }
}
