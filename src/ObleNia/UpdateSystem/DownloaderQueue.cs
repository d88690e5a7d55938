/*
 * Holds a list of downloaders and runs them one after another in a single coroutine, raising
 * OnNextDownloadEndEvent after each and OnAllDownloadEndEvent after the last. Progress is the
 * plain average of each downloader's progress and DownloadedBytes their sum, so both can be polled
 * while Start runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ObleNia.UpdateSystem
{
    public class DownloaderQueue : IDownloaderQueue, IDisposable
    {
        readonly List<IDownloader> _downloadQueue = new List<IDownloader>();

        public DownloaderQueue()
        {
        }

        public void AddFileDownloader(Downloader downloader)
        {
            _downloadQueue.Add(downloader);
        }

        /// <summary>
        /// Returns false without queueing when DownloadToFile rejects the URL; an empty path throws
        /// from DownloadToFile instead.
        /// </summary>
        public bool AddNewDownloadTask(string url, string downloadPathName, int size = 0, string md5 = null)
        {
            var downloader = Downloader.DownloadToFile(url, downloadPathName, size, md5);

            if (downloader == null)
                return false;

            _downloadQueue.Add(downloader);

            return true;
        }

        public IEnumerator Start(Action<IDownloader> onNextDownloadEndEvent = null, Action<IDownloaderQueue, List<IDownloader>> onAllDownloadEndEvent = null)
        {
            OnNextDownloadEndEvent += onNextDownloadEndEvent;
            OnAllDownloadEndEvent += onAllDownloadEndEvent;
            
            // Count is read on each pass, so downloaders added while the queue runs are also
            // started. Each downloader's own end event has already fired by the time
            // OnNextDownloadEndEvent is raised for it.
            for (int i = 0; i < _downloadQueue.Count; i++)
            {
                yield return _downloadQueue[i].Start();
                OnNextDownloadEndEvent(_downloadQueue[i]);
            }

            OnAllDownloadEndEvent(this, _downloadQueue);
        }

        public event Action<IDownloader> OnNextDownloadEndEvent = a => {  };
        public event Action<IDownloaderQueue, List<IDownloader>> OnAllDownloadEndEvent = (a,b) => {  };

        public float Progress
        {
            get
            {
                int count = _downloadQueue.Count;

                // An empty queue reports 0, not 1.
                if (count == 0)
                    return 0;

                float result = 0;

                for(int i = 0; i < count; i++)
                {
                    result += _downloadQueue[i].Progress;
                }

                // The average is not weighted by size: a finished small file and a half-done large
                // one give (1 + 0.5) / 2 = 0.75.
                return result / count;
            }
        }

        public int DownloadedBytes
        {
            get
            {
                int count = _downloadQueue.Count;

                if (count == 0)
                    return 0;

                int result = 0;

                for (int i = 0; i < count; i++)
                {
                    result += _downloadQueue[i].DownloadedSize;
                }
                return result;
            }
        }

        /// <summary>
        /// Disposes every downloader but leaves them in the list.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < _downloadQueue.Count; i++)
            {
                _downloadQueue[i].Dispose();
            }

            GC.SuppressFinalize(this);
        }
    }
}
