/*
 * Binds a video resource group to a reference counter supplied by the caller and forwards adds,
 * lookups and unloads to the group. Unload destroys both the group and the counter.
 */
namespace ObleNia.ResourceSystem.Internal.Video
{
    using System;
    using System.Text;

    using UnityEngine;

    public class VideoResourceGroupInternal : ScriptableObject
    {
        [SerializeField] protected VideoResourceGroup resource;

        [SerializeField] protected RefCounter counter;


        public void Init(ICompositeKey key, bool asyncMode, float startTime, RefCounter counter)
        {
            hideFlags = HideFlags.DontSave;
            // An existing group is reused, so a repeat Init re-initialises the same object instead
            // of creating another one.
            if(resource == null)
            resource = CreateInstance<VideoResourceGroup>();
            resource.Init(key, asyncMode, startTime);
            this.counter = counter;
        }

        public ResourceType Type
        {
            get { return ResourceType.Video; }
        }

        public IRefCounter Refs
        {
            get { return counter; }
        }

        public IVideoResourceGroup Resource
        {
            get { return resource; }
        }

        public void AddResource(VideoAsset video, bool asyncMode)
        {
            resource.AddResource(video, asyncMode);
        }

        public IVideoResource GetResource(ICompositeKey key)
        {
            return resource.GetResource(key);
        }

        public void Unload()
        {
            resource.Unload();

            ResourceHelper.Destroy(resource);
            // The counter is destroyed here even though it was passed in, so the caller must not
            // use it after Unload.
            ResourceHelper.Destroy(counter);
        }

        public override string ToString()
        {
            var str = new StringBuilder();
            // Gives, for example, "[2] intro, outro" for two references and two loaded children.
            if (Refs != null) str.Append(string.Format("[{0}]", Refs.Count));
            if (resource != null) str.Append(string.Format(" {0}", resource));

            return str.ToString();
        }
    }
}
