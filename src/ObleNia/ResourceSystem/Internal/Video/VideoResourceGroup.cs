/*
 * Holds the video resources of one group. Init marks the group as loaded with its key and timing,
 * and AddResource wraps each asset in a new VideoResource. GetResource looks a resource up by the
 * resource part of a composite key. Each resource sits in two lists: a serialized one of concrete
 * types, and one exposed through Items as the interface. Unload clears both lists and destroys
 * every resource.
 */
namespace ObleNia.ResourceSystem.Internal.Video
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    using UnityEngine;

    public class VideoResourceGroup : ScriptableObject, IVideoResourceGroup
    {
        [SerializeField] protected List<VideoResource> resources = new List<VideoResource>();

        private readonly List<IVideoResource> _childs = new List<IVideoResource>();

        public void Init(ICompositeKey key, bool asyncMode, float startTime)
        {
            Key = key.FullKey;
            hideFlags = HideFlags.DontSave;
            LoadStartTime = startTime;
            // The end time is read during Init, so the group's load time spans from the caller's
            // start time to this call.
            LoadEndTime = Time.realtimeSinceStartup;
            AsyncMode = asyncMode;
            Loaded = true;
        }

        public ResourceType Type
        {
            get { return ResourceType.Video; }
        }

        public void AddResource(VideoAsset video, bool asyncMode)
        {
            var videoResource = CreateInstance<VideoResource>();
            videoResource.Init(video.Key, video.Asset, asyncMode, video.StartLoadingTime, video.EndLoadingTime);
            videoResource.hideFlags = HideFlags.DontSave;
            resources.Add(videoResource);
            _childs.Add(videoResource);
        }

        public IVideoResource GetResource(ICompositeKey key)
        {
            // Only a key with a resource name can match, and the comparison is case-sensitive; for
            // example "grp:intro" finds the child keyed "intro".
            return key.HasResourceName
                ? resources.Find(x => string.Equals(x.Key, key.ResourceName))
                : null;
        }

        public void Unload()
        {
            _childs.Clear();
            foreach (var res in resources)
            {
                res.Unload();
                ResourceHelper.Destroy(res);
            }

            resources.Clear();
        }

        public string Key { get; private set; }

        public bool Loaded { get; private set; }

        public bool AsyncMode { get; private set; }

        public float LoadStartTime { get; private set; }

        public float LoadEndTime { get; private set; }

        public List<IVideoResource> Items
        {
            get { return _childs; }
        }

        public override string ToString()
        {
            if (Items == null)
                return base.ToString();

            var sb = new StringBuilder();
            for (int i = 0, count = Items.Count; i < count; i++)
            {
                if (i != 0)
                    sb.Append(", ");

                sb.Append(Items[i].Key);
            }

            return sb.ToString();
        }
    }
}
