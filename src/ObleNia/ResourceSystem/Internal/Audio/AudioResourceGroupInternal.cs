/*
 * Pairs one AudioResourceGroup with its RefCounter, creating the group on first Init and passing
 * clip additions and lookups on to it. Unload tears down and destroys both the group and the
 * counter.
 */
using System.Text;
using JetBrains.Annotations;
using UnityEngine;

namespace ObleNia.ResourceSystem.Internal.Audio
{
    public class AudioResourceGroupInternal : ScriptableObject
    {
        [SerializeField] protected AudioResourceGroup resource;
        [SerializeField] protected RefCounter counter;

        public void Init([NotNull] ICompositeKey key, bool asyncMode, float startTime, RefCounter counter)
        {
            hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
            // An existing group is reused and only initialized again, so a second Init does not
            // create a second instance.
            if (null == resource) resource = CreateInstance<AudioResourceGroup>();
            resource.Init(key, asyncMode, startTime);
            // The counter passed in becomes this wrapper's, and Unload destroys it.
            this.counter = counter;
        }
        public ResourceType Type { get { return ResourceType.Audio; } }
        public IRefCounter Refs { get { return counter; } }
        public IAudioResourceGroup Resource { get { return resource; } }
        public void AddResource(AudioAsset audio, bool asyncMode)
        {
            resource.AddResource(audio, asyncMode);
        }
        public IAudioResource GetResource([NotNull] ICompositeKey key)
        {
            return resource.GetResource(key);
        }
        public void Unload()
        {
            // The group's children are unloaded before the group and the counter are destroyed.
            // The wrapper itself is not destroyed here.
            resource.Unload();
            ResourceHelper.Destroy(resource);
            ResourceHelper.Destroy(counter);
        }
        public override string ToString()
        {
            var sb = new StringBuilder();
            // Gives the reference count, then the clip keys, so two references to clips "a" and
            // "b" print "[2] a, b".
            if (null != Refs) sb.Append(string.Format("[{0}]", Refs.Count));
            if (null != resource) sb.Append(string.Format(" {0}", resource.ToString()));
            return sb.ToString();
        }
    }
}
