/*
 * Task text that, when marked, fades to 20% opacity and plays a "ho_task" particle at its own
 * transform, then calls the finish callback after 0.8 seconds. It uses the particle group of the
 * panel content passed in through SetContentInstance.
 */
using ObleNia;
using ObleNia.TaskSystem;
using UnityEngine;

namespace Game.TaskSystem
{
    public class HOTaskText : TaskTextBase, IRequireContentInstance
    {
        protected IGamePanelContent ParentContent { get; private set; }

        public override void SetMarked(System.Action finishAction = null)
        {
            IsMarked = true;

            Color newColor = Color;
            newColor.a = 0.2f;
            Color = newColor;

            // ParentContent must already be set, by GamePanelContent.Initialize through
            // SetContentInstance, or this line throws.
            GartevikParticle particle = ParentContent.ParticlesGroup.CreateParticle("ho_task", transform, null, false);
            // The lambda captures the particle so that it destroys itself when it completes,
            // without this text keeping any reference to it.
            particle.OnComplete = () =>
            {
                ParentContent.ParticlesGroup.DestroyParticle(particle, true);
            };

            Utils.InvokeWithDelay(finishAction, 0.8f);
        }

        public void SetContentInstance(IGamePanelContent content)
        {
            ParentContent = content;
        }
    }
}
