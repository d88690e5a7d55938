/*
 * Creates, looks up and removes particle groups by name.
 */
namespace ObleNia
{
    public interface IParticlesManager 
    {
        IParticlesGroup CreateGroup(string groupName);

        IParticlesGroup GetGroup(string groupName, bool createEmpty);

        void RemoveGroup(string groupName);
    }
}
