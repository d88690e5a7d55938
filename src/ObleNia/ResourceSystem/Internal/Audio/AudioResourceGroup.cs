/*
 * A loaded audio group that owns one AudioResource per added clip, created with hide flags so none
 * is saved with the project. Init marks the group as loaded and stamps the load end time.
 * AddResource wraps each AudioAsset and records it in both the serialized list and Items.
 * GetResource looks clips up by resource name, and Unload tears every child down.
 */
using System.Collections.Generic;
using System.Text;
using JetBrains.Annotations;
using UnityEngine;

namespace ObleNia.ResourceSystem.Internal.Audio
{
    public class AudioResourceGroup : ScriptableObject, IAudioResourceGroup, IResource
    {
        [SerializeField] protected List<AudioResource> resources = new List<AudioResource>();

        public void Init([NotNull] ICompositeKey key, bool asyncMode, float startTime)
        {
            Key = key.FullKey;
            // These flags keep the runtime-created group out of saved scenes and builds.
            hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
            LoadStartTime = startTime;
            // The end time is stamped at Init, so a group's load time runs from startTime up to
            // this call.
            LoadEndTime = Time.realtimeSinceStartup;
            AsyncMode = asyncMode;
            Loaded = true;
        }

        public ResourceType Type { get { return ResourceType.Audio; } }

        public void AddResource(AudioAsset audio, bool asyncMode)
        {
            var audioRes = CreateInstance<AudioResource>();
            audioRes.Init(audio.Key, audio.Asset, asyncMode, audio.StartLoadingTime, audio.EndLoadingTime);
            audioRes.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
            resources.Add(audioRes);
            // Each child is added to both lists: resources is serialized and looked up, while
            // _childs is what Items exposes.
            _childs.Add(audioRes);
        }
        public IAudioResource GetResource([NotNull] ICompositeKey key)
        {
            // A key with no resource name finds nothing. Otherwise the name must match exactly,
            // case included, and a missing name returns null.
            if (!key.HasResourceName) return null;
            return resources.Find(x => string.Equals(x.Key, key.ResourceName));
        }

        #region IAudioResourceGroup

        public void Unload()
        {
            // Items is emptied first, then each child is unloaded and destroyed, and the
            // serialized list is cleared last.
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

        private readonly List<IAudioResource> _childs = new List<IAudioResource>(); 
        public List<IAudioResource> Items { get { return _childs; } }

        #endregion

        public override string ToString()
        {
            if (null == Items) return base.ToString();

            var sb = new StringBuilder();
            
            // Joins the child keys with ", ", so clips "a" and "b" give "a, b".
            for (int i = 0, size = Items.Count; i < size; i++ )
            {
                if (i != 0) sb.Append(", ");
                sb.Append(Items[i].Key);
            }
            
            return sb.ToString();
        }
    }
}
