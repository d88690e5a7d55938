/*
 * Builds one ResourcesPackState per case from the pending update resources info, with the group
 * under an empty case name as the main pack. Calling Init again re-initialises existing packs in
 * place, so pack references handed out earlier stay valid; Init adds packs but never removes one.
 */
using System.Collections.Generic;
using ObleNia.ResourceSystem;

namespace ObleNia.UpdateSystem
{
    public class ResourcesState: IResourcesState
    {
        protected ResourcesPackState mainPackState;
        protected readonly Dictionary<string, ResourcesPackState> casesPackStates = new Dictionary<string, ResourcesPackState>();

        public ResourcesState()
        {
        }

        public void Init()
        {
            var pendingUpdateResourcesInfoPath = ResourcesUpdater.PendingUpdateResourcesInfoPath;

            var resourcesNamesByCase = AssetBundlesManager.ResourceFilesUtils.GetResourceFilesInfo(pendingUpdateResourcesInfoPath);

            foreach (var resources in resourcesNamesByCase.FileInfoListByCase)
            {
                var caseName = resources.Key;
                var cachedResourceInfos = resources.Value;

                if (string.IsNullOrEmpty(caseName))
                {
                    // main pack
                    if (mainPackState == null)
                        mainPackState = new ResourcesPackState();

                    mainPackState.Init(cachedResourceInfos);
                }
                else
                {
                    ResourcesPackState resourcesPackState;
                    casesPackStates.TryGetValue(caseName, out resourcesPackState);
                    
                    if (resourcesPackState == null)
                        resourcesPackState = new ResourcesPackState();

                    resourcesPackState.Init(cachedResourceInfos);
                    casesPackStates[resources.Key] = resourcesPackState;
                }
            }
        }

        /// <summary>
        /// Null until Init has found a group with an empty case name.
        /// </summary>
        public IResourcesPackState MainPackState { get { return mainPackState; } }

        public IEnumerable<string> CaseNames
        {
            // A live view of the dictionary keys, so it reflects packs added by a later Init.
            get { return casesPackStates.Keys; }
        }

        /// <summary>
        /// Returns null for an unknown case name, because TryGetValue leaves the out value at its
        /// default.
        /// </summary>
        public IResourcesPackState GetCasePackState(string caseName)
        {
            ResourcesPackState packState;
            casesPackStates.TryGetValue(caseName, out packState);
            return packState;
        }
    }
}
