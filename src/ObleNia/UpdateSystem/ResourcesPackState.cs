/*
 * Tracks one pack of resource files through download and install. Init sorts each resource that
 * passes the requirements check into one of three sets: installed (actual file with the same md5),
 * downloaded (a versioned copy already in the update folder) or ready to download, and sums the
 * sizes. StartDownload queues the ready files on a DownloaderQueue and moves each finished file
 * name into the downloaded set; InstallUpdate hands the downloaded set to the updater. UpdateState
 * turns the set sizes into a PackState after each change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ObleNia.ResourceSystem;
using UnityEngine;

namespace ObleNia.UpdateSystem
{
    public class ResourcesPackState: IResourcesPackState
    {
        private static readonly string LogPrefix = "ResourcesPackState: ";

        protected DownloaderQueue resourcesDownloaderQueue;

        protected int downloadedBytes;

        /// <summary>
        /// Keyed by versioned file name (name_md5.ext), with the resource name as the value.
        /// </summary>
        protected readonly Dictionary<string, string> readyToDownloadResources = new Dictionary<string, string>();
        /// <summary>
        /// Holds versioned file names found in or downloaded to the update folder, while
        /// installedResources holds resource names.
        /// </summary>
        protected readonly HashSet<string> downloadedResources = new HashSet<string>();
        protected readonly HashSet<string> installedResources = new HashSet<string>();
        protected readonly Dictionary<string, ResourceFilesInfo.ResourceFileInfo> resourcesInfos = new Dictionary<string, ResourceFilesInfo.ResourceFileInfo>();

        public enum PackState
        {
            ReadyToFirstDownload,
            ReadyToDownloadUpdate,
            ReadyToFirstInstall,
            ReadyToInstallUpdate,
            UpToDate,
        }

        public ResourcesPackState()
        {
        }

        /// <summary>
        /// Static, so one event serves every pack; the handlers added by StartDownload filter by
        /// instance.
        /// </summary>
        protected static event Action<IResourcesPackState> DownloadEndEvent = a => {  };

        /// <summary>
        /// The sets, SizeTotal, SizeToDownload and downloadedBytes are reset before the resources
        /// are counted again.
        /// </summary>
        public void Init(IEnumerable<ResourceFilesInfo.ResourceFileInfo> resourcesInfo)
        {
            resourcesInfos.Clear();
            readyToDownloadResources.Clear();
            downloadedResources.Clear();
            installedResources.Clear();
            SizeTotal = 0;
            SizeToDownload = 0;
            downloadedBytes = 0;

            foreach (var info in resourcesInfo)
            {
                if (!AssetBundlesManager.ResourceFilesUtils.IsResourceFilePassRequirements(info.name))
                    continue;

                resourcesInfos.Add(info.name, info);
                // SizeTotal counts every resource that passed the check, installed or not.
                SizeTotal += info.size;

                // A resource that already has an actual path with the same md5 counts as installed
                // and is left out of the download size; a changed one is downloaded.
                if (!string.IsNullOrEmpty(AssetBundlesManager.ResourceFilesUtils.GetActualResourcePathName(info.name)) &&
                    string.Equals(AssetBundlesManager.ResourceFilesInfo.GetFileInfo(info.name)?.md5, info.md5))
                {
                    installedResources.Add(info.name);
                    continue;
                }

                SizeToDownload += info.size;

                var name = Path.GetFileNameWithoutExtension(info.name);
                var extension = Path.GetExtension(info.name);
                // Versioned name, e.g. "ui.bundle" with md5 "a1b2" becomes "ui_a1b2.bundle", so
                // each md5 gets its own file in the update folder.
                var fileName = name + '_' + info.md5 + extension;

                var fullPath = Utils.PathCombine(ResourcesUpdater.UpdatePathName, fileName);

                if (File.Exists(fullPath))
                {
                    // A file already in the update folder counts toward downloadedBytes, so
                    // Progress starts above 0 when some files are already there.
                    downloadedBytes += info.size;
                    downloadedResources.Add(fileName);
                }
                else
                {
                    readyToDownloadResources.Add(fileName, info.name);
                }
            }

            UpdateState();
        }

        public PackState State { get; private set; }

        /// <summary>
        /// Pending installs come first, then a first download, then the rest. E.g. installed 2,
        /// downloaded 1, ready 1 gives ReadyToDownloadUpdate; installed 0, downloaded 0, ready 3
        /// gives ReadyToFirstDownload; all three empty gives UpToDate.
        /// </summary>
        protected void UpdateState()
        {
            if (downloadedResources.Count != 0 && readyToDownloadResources.Count == 0)
            {
                State = installedResources.Count != 0 ? PackState.ReadyToInstallUpdate : PackState.ReadyToFirstInstall;
                return;
            }
            
            if (installedResources.Count == 0 && readyToDownloadResources.Count != 0)
            {
                State = PackState.ReadyToFirstDownload;
                return;
            }
            
            State = readyToDownloadResources.Count == 0 ? PackState.UpToDate : PackState.ReadyToDownloadUpdate;
        }

        /// <summary>
        /// For example 300 of 1200 bytes gives 0.25; it is 1 when nothing needs downloading.
        /// </summary>
        public float Progress { get { return SizeToDownload == 0 ? 1 : DownloadedBytes / (float)SizeToDownload; } }

        public int SizeTotal { get; protected set; }
        
        public int SizeToDownload { get; protected set; }
        
        /// <summary>
        /// While a queue runs, its live byte count is added; StartDownload folds that count into
        /// downloadedBytes before dropping the queue, so bytes are not counted twice.
        /// </summary>
        public int DownloadedBytes { get { return resourcesDownloaderQueue == null ? downloadedBytes : downloadedBytes + resourcesDownloaderQueue.DownloadedBytes; } }

        /// <summary>
        /// The end handler removes itself after its first call for this pack, so downloadEndAction
        /// runs once. A call while a queue is already running returns at once without raising the
        /// event; its handler stays subscribed and runs when the running download raises the event.
        /// </summary>
        public IEnumerator StartDownload(Action<IResourcesPackState> downloadEndAction = null)
        {
            Action<IResourcesPackState> endHandler = null;
            endHandler = packState =>
            {
                if (packState != this)
                    return;
                DownloadEndEvent -= endHandler;
                if (downloadEndAction != null)
                    downloadEndAction(packState);
            };
            DownloadEndEvent += endHandler;

            // These states have nothing to download, so the action runs right away.
            if (State != PackState.ReadyToDownloadUpdate && State != PackState.ReadyToFirstDownload)
            {
                DownloadEndEvent(this);
                yield break;
            }

            if (resourcesDownloaderQueue != null)
                yield break;

            if (readyToDownloadResources.Count == 0)
            {
                DownloadEndEvent(this);
                yield break;
            }

            resourcesDownloaderQueue = new DownloaderQueue();

            // Iterates over a copy because the loop removes entries from readyToDownloadResources.
            foreach (var downloadEntry in new Dictionary<string, string>(readyToDownloadResources))
            {
                var resourceInfo = resourcesInfos[downloadEntry.Value];
                var fileName = downloadEntry.Key;

                var url = Utils.UriCombine(ResourcesUpdater.ServerResourcesMainUrl, fileName);
                var downloadPathName = Utils.PathCombine(ResourcesUpdater.UpdatePathName, fileName);
                var downloadedPathName1 = Utils.PathCombine(AssetBundlesManager.AssetBundlesStreamingAssetsPath, fileName);

                // Files already in the update folder or in streaming assets are skipped, and they
                // leave the ready set as downloaded or installed.
                var isStaged = File.Exists(downloadPathName);
                if (isStaged || File.Exists(downloadedPathName1))
                {
                    readyToDownloadResources.Remove(fileName);
                    if (isStaged)
                        downloadedResources.Add(fileName);
                    else
                        installedResources.Add(downloadEntry.Value);
                    continue;
                }

                // The known size and md5 are passed to the new downloader along with the URL and
                // the path.
                resourcesDownloaderQueue.AddNewDownloadTask(url, downloadPathName, resourceInfo.size, resourceInfo.md5);
            }

            resourcesDownloaderQueue.OnNextDownloadEndEvent += ResourcesDownloaderQueueOnNextDownloadEndEvent;
            resourcesDownloaderQueue.OnAllDownloadEndEvent += ResourcesDownloaderQueueOnOnAllDownloadEndEvent;
            
            // When this resumes, the queue callbacks have already moved finished files and run
            // UpdateState.
            yield return resourcesDownloaderQueue.Start();
            downloadedBytes += resourcesDownloaderQueue.DownloadedBytes;
            resourcesDownloaderQueue.Dispose();
            resourcesDownloaderQueue = null;

            DownloadEndEvent(this);
        }

        private void ResourcesDownloaderQueueOnOnAllDownloadEndEvent(IDownloaderQueue downloaderQueue, List<IDownloader> downloaders)
        {
            UpdateState();

            Debug.LogFormat(LogPrefix + "All bundles in pack are downloaded. State: {0}", State);
        }

        private void ResourcesDownloaderQueueOnNextDownloadEndEvent(IDownloader downloader)
        {
            var fileName = downloader.Name;
            // The downloader's Name is the versioned file name of its save path, the same key used
            // in the ready set; names not in that set are ignored.
            if (!readyToDownloadResources.Remove(fileName))
                return;

            downloadedResources.Add(fileName);
            UpdateState();
        }

        public void InstallUpdate()
        {
            // The sets change only when the updater returns true; on false the downloaded files
            // and the state stay as they were.
            if (ResourcesUpdater.InstallUpdates(downloadedResources))
            {
                installedResources.IntersectWith(downloadedResources);
                downloadedResources.Clear();
                UpdateState();
            }
        }
    }
}
