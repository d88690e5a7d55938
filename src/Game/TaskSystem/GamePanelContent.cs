/*
 * Panel content that creates its own particle group when initialized, then passes itself to every
 * existing panel item that asks for it. When disabled, it destroys all particles in that group.
 */
using ObleNia;
using ObleNia.TaskSystem;

namespace Game.TaskSystem
{
    public class GamePanelContent : PanelContentBase, IGamePanelContent
    {
        public IParticlesGroup ParticlesGroup { get; private set; }

        public override void Initialize(ITaskPanel instance)
        {
            base.Initialize(instance);

            // The group exists only after Initialize, so OnDisable running before Initialize would
            // dereference a null ParticlesGroup.
            ParticlesGroup = ParticlesManager.Instance.CreateGroup(name);

            foreach (IPanelItem item in ExistingItems)
            {
                var requireInstance = item as IRequireContentInstance;
                if(requireInstance != null)
                {
                    requireInstance.SetContentInstance(this);
                }
            }
        }

        protected virtual void OnDisable()
        {
            ParticlesGroup.DestroyAll();
        }
    }
}
