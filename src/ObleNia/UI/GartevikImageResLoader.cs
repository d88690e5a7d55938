/*
 * Keeps two lists of resource group keys written as "Type:group", loads those groups with itself
 * as owner, releases them when destroyed, and also gives them to a loading queue as
 * ResourceLoadTask items. Every key goes through the same split at the first colon. Because loads
 * and unloads pass this component as owner, HasResource checks and releases apply only to this
 * loader's own holds. Static helpers refresh the Gartevik components on a transform and walk a
 * hierarchy depth-first.
 */
using System;
using System.Collections.Generic;
using ObleNia.ResourceSystem;
using ObleNia.ResourceSystem.Loading;
using ObleNia.Scene;
using UnityEngine;

namespace ObleNia.UI
{
    /// <summary>
    /// GartevikImageResLoader component.
    /// </summary>
    [DisallowMultipleComponent]
    [ExecuteInEditMode]
    public class GartevikImageResLoader : MonoBehaviour, ILoadingQueueBuilder, IComponentInitOrder
    {
        /// <summary>
        /// The enable autoload.
        /// </summary>
        public bool enableAutoload = true;

        /// <summary>
        /// The used groups.
        /// </summary>
        public List<string> usedGroups;

        /// <summary>
        /// The custom groups.
        /// </summary>
        public List<string> customGroups;

        public bool globalLoader;
        public static GartevikImageResLoader globalLoaderInstance = null;
        /// <summary>
        /// Raises the destroy event.
        /// </summary>
        void OnDestroy()
        {
            // Destroying the component releases every group this loader holds.
            UnloadResources();
        }

        /// <summary>
        /// Reports the ResourceLoader init slot; OrderedInit has an empty body, so the ordered init
        /// pass itself loads nothing.
        /// </summary>
        public InitOrderList Order { get { return InitOrderList.ResourceLoader; } }
        public void OrderedInit() { }

        /// <summary>
        /// Refreshes each Gartevik component on one transform after its groups have loaded.
        /// </summary>
        static void ApplyAll(Transform transform)
        {
            // Each component type is refreshed on its own, so one transform carrying several of
            // them has all of them updated.
            var gartevikImage = transform.GetComponent<GartevikImage>();

            if(gartevikImage != null)
            {
                gartevikImage.ApplySprite();
            }

            var gartevikSprite = transform.GetComponent<GartevikSprite>();

            if (gartevikSprite != null)
            {
                gartevikSprite.ApplySprite();
            }

            var gartevikButton = transform.GetComponent<GartevikButton>();

            if (gartevikButton != null)
            {
                gartevikButton.ApplySprite();
            }

            var gartevikText = transform.GetComponent<GartevikText>();

            if (gartevikText != null)
            {
                gartevikText.ApplyFont();
            }
        }

        /// <summary>
        /// Loads the resources.
        /// </summary>
        /// <param name='forceLoad'>
        /// Force load.
        /// </param>
        /// <param name='showLog'>
        /// Show log.
        /// </param>
        public void LoadResources(bool forceLoad = false, bool showLog = true)
        {
            InternalLoadResources(forceLoad, showLog);
        }

        /// <summary>
        /// Internals the load resources.
        /// </summary>
        /// <param name='forceLoad'>
        /// Force load.
        /// </param>
        /// <param name='showLog'>
        /// Show log.
        /// </param>
        protected void InternalLoadResources(bool forceLoad, bool showLog)
        {
            // Both lists must be non-null for these loops. Keys that cannot be parsed are skipped
            // after the parser logs an error.
            foreach (string key in usedGroups)
            {
                ResourceType resType;
                string group;

                if (!GetResourceTypeAndGroupFromKey(key, out resType, out group))
                {
                    continue;
                }

                // Single-sprite keys are logged and skipped in usedGroups only; the same key in
                // customGroups gets no such check.
                if (resType == ResourceType.Sprite)
                {
                    Debug.LogErrorFormat("GartevikImageResLoader: One or more forgotten single sprite was found in scene!");
                    continue;
                }

                var groupSprite = ResManagerProvider.Get<IResource>(resType);

                // A group is loaded only if this loader does not already hold it, so calling this
                // twice does not add a second hold for this owner.
                if (!groupSprite.HasResource(group, this))
                {
                    groupSprite.LoadResource(group, this, forceLoad, showLog);
                }
            }

            foreach (string key in customGroups)
            {
                ResourceType resType;
                string group;

                if (!GetResourceTypeAndGroupFromKey(key, out resType, out group))
                {
                    continue;
                }

                var res = ResManagerProvider.Get<IResource>(resType);

                if (!res.HasResource(group, this))
                {
                    res.LoadResource(group, this, forceLoad, showLog);
                }
            }
        }

        /// <summary>
        /// Gets the type of the resource and group from key.
        /// </summary>
        /// <returns>
        /// true if has resource type
        /// </returns>
        /// <param name='key'>
        /// Resource string key
        /// </param>
        /// <param name='resType'>
        /// Resource type.
        /// </param>
        /// <param name='group'>
        /// Group name.
        /// </param>
        static bool GetResourceTypeAndGroupFromKey(string key, out ResourceType resType, out string group)
        {
            // Splits at the first colon, so "UISprite:menu" gives type UISprite and group "menu",
            // and "UISprite:a:b" gives group "a:b".
            int index = key.IndexOf(':');
            group = null;

            // When the method returns false, resType is left as Anim and group as null, and
            // callers skip the key.
            resType = ResourceType.Anim; //DefValue

            if (index < 0)
            {
                Debug.LogErrorFormat("GartevikImageResLoader: Can't parse key {0}!", key);
                return false;
            }

            string type = key.Substring(0, index);
            // Enum.Parse throws ArgumentException if the prefix is empty or is not a ResourceType
            // name, for example ":menu".
            resType = (ResourceType)Enum.Parse(typeof(ResourceType), type);
            group = key.Substring(index + 1);
            return true;
        }

        /// <summary>
        /// Unloads the resources.
        /// </summary>
        public void UnloadResources()
        {
            foreach (string key in usedGroups)
            {
                ResourceType resType;
                string group;

                if (!GetResourceTypeAndGroupFromKey(key, out resType, out group))
                {
                    continue;
                }

                var res = ResManagerProvider.Get<IResource>(resType);

                // Only groups this loader holds are released, so groups held by other owners are
                // left alone.
                if (res.HasResource(group, this))
                {
                    res.UnLoadResource(group, this, false, true);
                }
            }

            foreach (string key in customGroups)
            {
                ResourceType resType;
                string group;

                if (!GetResourceTypeAndGroupFromKey(key, out resType, out group))
                {
                    continue;
                }

                var res = ResManagerProvider.Get<IResource>(resType);

                if (res.HasResource(group, this))
                {
                    res.UnLoadResource(group, this, false, true);
                }
            }
        }


        /// <summary>
        /// Childs the walker.
        /// </summary>
        /// <param name='goTransform'>
        /// Go transform.
        /// </param>
        /// <param name='action'>
        /// Action.
        /// </param>
        static void ChildWalker(Transform goTransform, Action<Transform> action)
        {
            // Visits the node before its children, depth-first, by recursion, so each transform in
            // the subtree is passed to action once.
            if (action == null)
            {
                return;
            }

            action(goTransform);

            int childCount = goTransform.childCount;

            for (int i = 0; i < childCount; ++i)
            {
                ChildWalker(goTransform.GetChild(i), action);
            }
        }

        /// <summary>
        /// Gets the resources for loading.
        /// </summary>
        /// <returns>
        /// The resources for loading.
        /// </returns>
        public IEnumerable<ResourceLoadTask> GetResourcesForLoading()
        {
            // Types are enumerated in declaration order, so the tasks come grouped by type, with
            // usedGroups before customGroups within each type. Being an iterator, nothing runs
            // until the result is enumerated.
            foreach (object resType in Enum.GetValues(typeof(ResourceType)))
            {
                string resTypePrefix = resType + ":";

                foreach (string groupName in usedGroups)
                {
                    // The prefix includes the colon, so one type name that begins another cannot
                    // match wrongly. Keys with an unknown type never match any prefix and are
                    // dropped without a log, and Sprite keys are not filtered out here.
                    if (!groupName.StartsWith(resTypePrefix))
                    {
                        continue;
                    }

                    // Takes off the type name and its colon, so "UISprite:menu" gives "menu".
                    // HasResource is not checked, so a task is made even for a group that is
                    // already loaded.
                    string group = groupName.Substring(resType.ToString().Length + 1);
                    yield return new ResourceLoadTask((ResourceType)resType, group, this);
                }

                foreach (string groupName in customGroups)
                {
                    if (!groupName.StartsWith(resTypePrefix))
                    {
                        continue;
                    }

                    string group = groupName.Substring(resType.ToString().Length + 1);
                    yield return new ResourceLoadTask((ResourceType)resType, group, this);
                }
            }
        }
    }
}
