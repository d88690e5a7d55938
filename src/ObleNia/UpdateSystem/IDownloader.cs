/*
 * Downloader and queue contracts: a downloader runs as a coroutine and reports progress, size,
 * state, data or text, and an end event; a queue takes downloaders or URL tasks, runs them as a
 * coroutine, and raises per-download and all-done events.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ObleNia.UpdateSystem
{
    public interface IDownloader : IDisposable
    {
        string DownloadedFilePathName { get; }
        string Name { get; }

        IEnumerator Start(Action<IDownloader> completeAction = null);
        float Progress { get; }

        /// <summary>
        /// The content length comes back through the out parameter, and a Downloader result code
        /// gives the outcome.
        /// </summary>
        Downloader.ContentLengthResult GetContentLength(out int contentLength);
        int DownloadedSize { get; }

        Downloader.DownloadState State { get; }

        event Action<IDownloader> OnDownloadEndEvent;

        byte[] Data { get; }
        string Text { get; }
    }

    public interface IDownloaderQueue : IDisposable
    {
        int DownloadedBytes { get; }
        float Progress { get; }

        event Action<IDownloaderQueue, List<IDownloader>> OnAllDownloadEndEvent;
        event Action<IDownloader> OnNextDownloadEndEvent;

        void AddFileDownloader(Downloader downloader);
        bool AddNewDownloadTask(string url, string downloadPathName, int size = 0, string md5 = null);

        IEnumerator Start(Action<IDownloader> onNextDownloadEndEvent = null, Action<IDownloaderQueue, List<IDownloader>> onAllDownloadEndEvent = null);
    }
}
