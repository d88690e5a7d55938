using ObleNia;
using ObleNia.TaskSystem;

namespace Game.TaskSystem
{
    /// <summary>
    /// Contract for game tasks panel
    /// </summary>
    public interface IGamePanelContent : IPanelContent
    {
        /// <summary>
        /// Particle effects group that belongs to this tasks panel content.
        /// </summary>
        IParticlesGroup ParticlesGroup { get; }
    }

    /// <summary>
    /// Contract for objects that need the game tasks panel content instance
    /// </summary>
    public interface IRequireContentInstance
    {
        /// <summary>
        /// Gives the object the panel content it should work with.
        /// </summary>
        void SetContentInstance(IGamePanelContent content);
    }
}
