/*
 * Checks a content server for a newer asset bundle version, stages the update under the persistent
 * data path, and later installs the staged files into the local resources folder. CheckForUpdates
 * starts a coroutine running DoCheck, which downloads the server version text and compares it with
 * the local bundles version. If they differ, it downloads the bundle manifest and a files info
 * list into the Updates folder and records the pending version there. The outcome is kept in the
 * static ReturnState and DetailedState, which are also passed to the caller's callback.
 * InstallUpdates then moves the named staged resources, the files info, the manifest and the
 * version into place. All state is static, so overlapping checks share it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using UnityEngine;
using ObleNia.ResourceSystem;

namespace ObleNia.UpdateSystem
{
    /// <summary>
    /// Resources updater. Check for resources update and downloads them.
    /// If update exists it downloads the update to a temporary folder.
    /// When installing it removes old resources from a persistent data path folder
    /// and moves new resources from a temporary folder. It replaces old resources with new ones.
    /// </summary>
    public static class ResourcesUpdater
    {
        /// <summary>
        /// Prefix for log messages when updating resources.
        /// </summary>
        private static readonly string LogPrefix = "ResourcesUpdater: ";

        /// <summary>
        /// Used as a path segment in server URLs and as the file name of the staged manifest.
        /// </summary>
        public static readonly string Platform = "Android";

        /// <summary>
        /// This version is used for download path for assets bundles.
        /// </summary>
        private static readonly string AppVersion = Application.version;

        /// <summary>
        /// Holds the manifest loaded from the staged manifest file by the latest check that got
        /// past the download.
        /// </summary>
        private static AssetBundleManifest _pendingUpdateBundleManifest;

        private const string ServerVersionFile = "resources_version.txt";

        private const string UpdatesFolderName = "Updates";

        /// <summary>
        /// Version-specific server folder, ServerUpdateUrl/serverVersion/Platform; for app version
        /// 1.2 and server version 3.0.1 it is ServerMainUrl/1.2/3.0.1/Android.
        /// </summary>
        private static string _serverUpdateCurrentUrl;

        public static readonly string ServerMainUrl = "https://content.example/GameContent";

        /// <summary>
        /// Per-app-version folder from which the version text file is downloaded.
        /// </summary>
        public static readonly string ServerUpdateUrl = Utils.UriCombine(ServerMainUrl, AppVersion);

        public static readonly string ServerResourcesMainUrl = Utils.UriCombine(ServerMainUrl, "Resources", Platform);

        /// <summary>
        /// Stays null until a check has parsed the downloaded version text.
        /// </summary>
        public static System.Version ServerBundlesVersion { get; private set; }

        private static ResourcesState _resourcesState;

        private static System.Version _localBundlesVersion;

        private static System.Version _pendingUpdateBundlesVersion;

        public static System.Version LocalBundlesVersion
        {
            get
            {
                // Parses the bundle manager's version string once and keeps that value for later
                // reads.
                return _localBundlesVersion != null ? 
                    _localBundlesVersion :
                    _localBundlesVersion = new System.Version(AssetBundlesManager.BundlesVersion);
            }
        }

        public static System.Version PendingUpdateBundlesVersion
        {
            get
            {
                // Cached value; DoCheck clears it after writing a new version file so the next
                // read parses the file again.
                if (_pendingUpdateBundlesVersion != null)
                {
                    return _pendingUpdateBundlesVersion;
                }

                // No staged version file: the field is still null, so null is returned.
                if (!File.Exists(PendingUpdateVersionFilePath))
                {
                    return _pendingUpdateBundlesVersion;
                }

                var text = File.ReadAllText(PendingUpdateVersionFilePath);
                // An empty file also leaves the result null.
                if (!string.IsNullOrEmpty(text))
                {
                    _pendingUpdateBundlesVersion = new System.Version(text);
                }

                return _pendingUpdateBundlesVersion;
            }
        }

        public static readonly string UpdatePathName = Utils.PathCombine(Application.persistentDataPath, UpdatesFolderName);
        /// <summary>
        /// Staged version text, written by DoCheck only after the manifest loaded.
        /// </summary>
        public static readonly string PendingUpdateVersionFilePath = Utils.PathCombine(UpdatePathName, "bundles.ver");
        public static readonly string PendingUpdateResourcesInfoPath = Utils.PathCombine(UpdatePathName, "__files_info.json");

        /// <summary>
        /// The staged manifest is saved under the platform name and renamed on install.
        /// </summary>
        public static readonly string PendingUpdateManifestPath = Utils.PathCombine(UpdatePathName, Platform);

        public static ReturnStates ReturnState { get; private set; }

        public static DetailedStates DetailedState { get; private set; }

        /// <summary>
        /// Gets the offline resources state.
        /// </summary>
        /// <value>The offline resources state.</value>
        public static IResourcesState OfflineResourcesState
        {
            // Init runs on every read, not only when the instance is first created.
            get
            {
                if (_resourcesState == null)
                {
                    _resourcesState = new ResourcesState();
                }
                _resourcesState.Init();
                return _resourcesState;
            }
        }

        /// <summary>
        /// Checks for updates.
        /// </summary>
        /// <param name="checkUpdateAction">Check update action.</param>
        public static void CheckForUpdates(Action<IResourcesState, ReturnStates, DetailedStates> checkUpdateAction = null)
        {
            // Returns at once; results are available only in the callback or in the state
            // properties after the coroutine ends.
            CoroutineStarter.StartCoroutine(CheckForUpdatesInternal(checkUpdateAction));
        }

        private static IEnumerator CheckForUpdatesInternal(Action<IResourcesState, ReturnStates, DetailedStates> checkUpdateAction)
        {
            // DoCheck reports failures through the state properties and yield break, so the
            // callback runs after error paths as well as success.
            yield return DoCheck();

            if (checkUpdateAction != null)
            {
                checkUpdateAction(OfflineResourcesState, ReturnState, DetailedState);
            }
        }

        private static IEnumerator DoCheck()
        {
            // Only DetailedState is reset; each normal exit below sets ReturnState.
            DetailedState = DetailedStates.None;

            //STEP 1: Check bundles version
            Debug.Log(LogPrefix + "Checking for updates..");
                
            // The manifest and files info downloads need this folder to exist.
            if (!Directory.Exists(UpdatePathName))
            {
                Directory.CreateDirectory(UpdatePathName);
            }  

            string serverBundlesVersionString;
            using (var bundleVersionDownloader = Downloader.DownloadToMemory(Utils.UriCombine(ServerUpdateUrl, ServerVersionFile)))
            {
                yield return bundleVersionDownloader.Start();

                // Any non-success download state ends the check with an error pair.
                if (bundleVersionDownloader.State != Downloader.DownloadState.Success)
                {
                    Debug.LogError(LogPrefix + "Update failed: Can't load version file from server!");
                    ReturnState = ReturnStates.Error;
                    DetailedState = DetailedStates.DownloadingBundleVersionError;
                    yield break;
                }

                serverBundlesVersionString = bundleVersionDownloader.Text;
                if (string.IsNullOrEmpty(serverBundlesVersionString))
                {
                    Debug.LogError(LogPrefix + "Update failed: Version file is empty!");
                    ReturnState = ReturnStates.Error;
                    DetailedState = DetailedStates.BundleVersionEmptyError;
                    yield break;
                }
            }

            // The manifest and files info are fetched from this folder.
            _serverUpdateCurrentUrl = Utils.UriCombine(ServerUpdateUrl, serverBundlesVersionString, Platform);

            Debug.LogFormat(LogPrefix + "Local info version: {0}; Server info version: {1}", 
                AssetBundlesManager.BundlesVersion, serverBundlesVersionString);

            ServerBundlesVersion = new System.Version(serverBundlesVersionString);

            // Compared as strings after parsing, so server text "1.02" becomes "1.2": it matches a
            // local "1.2" but not a local "1.02". A match leaves DetailedState None and leaves any
            // staged files untouched.
            if (string.Equals(AssetBundlesManager.BundlesVersion, ServerBundlesVersion.ToString()))
            {
                Debug.Log(LogPrefix + "There is nothing to update.");
                ReturnState = ReturnStates.Success;
                yield break;
            }

            //STEP 3: Downloading bundles manifest.
            if (File.Exists(PendingUpdateManifestPath))
            {
                // Removed first so a manifest staged for an earlier version is not left in place
                // if this download fails.
                File.Delete(PendingUpdateManifestPath);
            }
            // The platform name is appended again, giving a URL ending in Android/Android.
            var serverBundleManifestUrl = Utils.UriCombine(_serverUpdateCurrentUrl, Platform);
            using (var bundleManifestDownloader = Downloader.DownloadToFile(serverBundleManifestUrl, PendingUpdateManifestPath))
            {
                yield return bundleManifestDownloader.Start();

                if (bundleManifestDownloader.State != Downloader.DownloadState.Success)
                {
                    Debug.LogError(LogPrefix + "Update failed: Can't download AssetBundleManifest file!");
                    ReturnState = ReturnStates.Error;
                    DetailedState = DetailedStates.DownloadingBundleManifestError;
                    yield break;
                }
            }

            //STEP 4: Loading manifest bundle.
            _pendingUpdateBundleManifest = AssetBundlesManager.LoadAssetBundleManifest(PendingUpdateManifestPath);
            // A null manifest ends the check without writing the pending version file.
            if (_pendingUpdateBundleManifest == null)
            {
                ReturnState = ReturnStates.Error;
                DetailedState = DetailedStates.LoadingUpdateBundleManifestError;
                yield break;
            }

            // Recording the version only after the manifest loads means
            // PendingUpdateBundlesVersion refers to a usable manifest.
            File.WriteAllText(PendingUpdateVersionFilePath, serverBundlesVersionString, Encoding.ASCII);
            _pendingUpdateBundlesVersion = null;

            //STEP 5: Downloading resources info
            var serverResourcesInfoUrl = Utils.UriCombine(_serverUpdateCurrentUrl, "__files_info.json");
            // An existing files info file is removed so the list is always downloaded for the
            // current server version.
            if (File.Exists(PendingUpdateResourcesInfoPath))
            {
                File.Delete(PendingUpdateResourcesInfoPath);
            }
            using (var bundlesInfoDownloader = Downloader.DownloadToFile(serverResourcesInfoUrl, PendingUpdateResourcesInfoPath))
            {
                yield return bundlesInfoDownloader.Start();

                if (bundlesInfoDownloader.State != Downloader.DownloadState.Success)
                {
                    ReturnState = ReturnStates.Error;
                    DetailedState = DetailedStates.DownloadingResourcesInfoError;
                    yield break;
                }
            }
            // Success here means only that the update is staged; nothing has been installed yet.
            ReturnState = ReturnStates.Success;
            DetailedState = DetailedStates.None;
        }

        /// <summary>
        /// Each name is a relative path under both the Updates folder and
        /// ResourcesPersistentDataPath. On the first failing file it returns false; files already
        /// moved stay installed, the rest stay staged, and no metadata is moved. An empty list goes
        /// straight to the metadata steps.
        /// </summary>
        public static bool InstallUpdates(IEnumerable<string> downloadedResources)
        {
            var success = true;
            foreach (var res in downloadedResources)
            {
                var pendingUpdateFilePath = Utils.PathCombine(UpdatePathName, res);
                var localFilePath = Utils.PathCombine(AssetBundlesManager.ResourcesPersistentDataPath, res);

                try
                {
                    // File.Move throws when the destination exists, so the old copy is deleted
                    // first.
                    if (File.Exists(localFilePath))
                    {
                        File.Delete(localFilePath);
                    }

                    File.Move(pendingUpdateFilePath, localFilePath);
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat(LogPrefix + "{0}", e.Message);
                    success = false;
                }
                Debug.LogFormat(LogPrefix + "Updated file was installed at path: '{0}'.", localFilePath);

                // Stops at the first failure instead of continuing with the remaining files.
                if (!success)
                {
                    return false;
                }
            }

            // When the staged version already equals the local one, only resource files are moved;
            // files info, manifest and version stay in the Updates folder.
            if (PendingUpdateBundlesVersion != null && LocalBundlesVersion.Equals(PendingUpdateBundlesVersion))
            {
                return true;
            }

            if (File.Exists(PendingUpdateResourcesInfoPath))
            {
                //Move resources info file to local path
                var finalFileInfoPath = Utils.PathCombine(AssetBundlesManager.ResourcesPersistentDataPath, "__files_info.json");
                if (File.Exists(finalFileInfoPath))
                {
                    File.Delete(finalFileInfoPath);
                }

                // Files info is moved only if a check staged it; otherwise the local copy is kept.
                File.Move(PendingUpdateResourcesInfoPath, finalFileInfoPath);
            }

            if (File.Exists(PendingUpdateManifestPath))
            {
                //Move manifest file to local path
                var finalManifestInfoPath = Utils.PathCombine(AssetBundlesManager.ResourcesPersistentDataPath, AssetBundlesManager.AssetBundlesManifestBundleName);
                if (File.Exists(finalManifestInfoPath))
                {
                    File.Delete(finalManifestInfoPath);
                }

                File.Move(PendingUpdateManifestPath, finalManifestInfoPath);
            }

            // With no staged version, the metadata is moved but the local version file is not
            // changed.
            if (PendingUpdateBundlesVersion == null)
            {
                return true;
            }

            //Update local version
            var finalVersionPathName = Utils.PathCombine(AssetBundlesManager.ResourcesPersistentDataPath, "bundles.ver");
            // The staged bundles.ver file itself remains in the Updates folder after this copy of
            // its value is written.
            File.WriteAllText(finalVersionPathName, PendingUpdateBundlesVersion.ToString(), Encoding.ASCII);

            // Lets the bundle manager pick up the newly written version.
            AssetBundlesManager.ResetBundlesVersion();
            return true;
        }

        /// <summary>
        /// Overall result of the last check.
        /// </summary>
        public enum ReturnStates
        {
            Error, Success
        }

        /// <summary>
        /// Each error value marks the DoCheck step that failed; None after success or when nothing
        /// needs updating.
        /// </summary>
        public enum DetailedStates
        {
            None,
            GeneralError,
            DownloadingBundleVersionError,
            DownloadingBundleManifestError,
            BundleVersionEmptyError,
            LoadingUpdateBundleManifestError,
            DownloadingResourcesInfoError
        }
    }

}
