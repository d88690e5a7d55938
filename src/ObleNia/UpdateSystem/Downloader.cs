/*
 * Fetches one URL with UnityWebRequest inside a coroutine, either into memory or to a file that is
 * first written under a ".tmp" name and moved into place after a successful response. The static
 * factories check the URL, a caller runs Start as a coroutine, and OnDownloadEndEvent fires once
 * Start finishes, whether it succeeded or failed. While the request is live, Progress and
 * DownloadedSize read it directly; afterwards they return values cached at the end of Start. The
 * handler is given FileSizeReceivedAction to report a content length, which is reconciled with any
 * size the caller already knew.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

namespace ObleNia.UpdateSystem
{
    /// <summary>
    /// Instances come only from DownloadToFile or DownloadToMemory, because both constructors are
    /// private.
    /// </summary>
    public class Downloader : IDownloader, IDisposable
    {
        private static readonly string LogPrefix = "Downloader: ";

        /// <summary>
        /// Size in bytes (64 KiB) of the buffer allocated for each request and handed to the
        /// download handler.
        /// </summary>
        private const int DataHandlerSize = 65536;

        private readonly string _url;
        private readonly string _downloadedFilePathName;
        /// <summary>
        /// Final path plus ".tmp", the path handed to the handler; Start moves this file onto the
        /// final path only after a success response. It stays null for memory downloads.
        /// </summary>
        private readonly string _downloadedFilePathNameTmp;
        private readonly string _md5;

        public enum DownloadState
        {
            Init,
            Downloading,
            Failed,
            Success,
        }

        private DownloadHandlerUniversal _handler;
        private UnityWebRequest _request;
        private float _downloadProgress;
        private int _downloadedBytes;

        /// <summary>
        /// Starts as the size given by the caller (0 when unknown) and is replaced by the length
        /// reported through FileSizeReceivedAction.
        /// </summary>
        private int _contentLength;

        public enum ContentLengthResult
        {
            Pending,
            Fail,
            Success
        }

        /// <summary>
        /// Stays at its default, Pending, until FileSizeReceivedAction runs.
        /// </summary>
        private ContentLengthResult _contentLengthState;

        public DownloadState State { get; private set; }
        private DownloadHandlerUniversal.DownloadHandlerState HandlerState { get; set; }

        /// <summary>
        /// Throws ArgumentException for a null or empty save path. For a URL that is not a
        /// well-formed absolute URI it logs an error and returns null rather than throwing. Size
        /// and md5 are optional known values for the file.
        /// </summary>
        public static IDownloader DownloadToFile(string url, string saveFilePathName, int size = 0, string md5 = null)
        {
            if (string.IsNullOrEmpty(saveFilePathName))
                throw new ArgumentException(LogPrefix + "saveFilePathName can't be null");

            if (IsUrlValid(url))
                return new Downloader(url, saveFilePathName, size, md5);

            Debug.LogErrorFormat(LogPrefix + "Wrong URL: '{0}'", url);
            return null;
        }

        /// <summary>
        /// Same URL check as DownloadToFile but with no save path, so the handler gets null for the
        /// temp path and the result is read from Data or Text.
        /// </summary>
        public static IDownloader DownloadToMemory(string url)
        {
            if (IsUrlValid(url))
                return new Downloader(url);

            Debug.LogErrorFormat(LogPrefix + "Wrong URL: '{0}'", url);
            return null;
        }

        private Downloader(string url, string saveFilePathName, int size = -1, string md5 = null)
        {
            _url = url;
            _downloadedFilePathName = saveFilePathName;
            _md5 = md5;
            _contentLength = size;

            if (!string.IsNullOrEmpty(_downloadedFilePathName))
                _downloadedFilePathNameTmp = _downloadedFilePathName + ".tmp";

            State = DownloadState.Init;
        }

        private Downloader(string url)
        {
            _url = url;
            _downloadedFilePathName = null;

            State = DownloadState.Init;
        }

        public event Action<IDownloader> OnDownloadEndEvent = delegate {  };

        /// <summary>
        /// Must be run as a coroutine. completeAction is added to OnDownloadEndEvent, which is
        /// raised at both exits: early when the final file already exists, or after the request has
        /// finished.
        /// </summary>
        public IEnumerator Start(Action<IDownloader> completeAction = null)
        {
            OnDownloadEndEvent += completeAction;

            State = DownloadState.Downloading;
            HandlerState = DownloadHandlerUniversal.DownloadHandlerState.NoError;

            if (string.IsNullOrEmpty(_downloadedFilePathName))
                Debug.LogFormat(LogPrefix + "Downloading from URL: '{0}' to memory.",_url);
            else
            {
                Debug.LogFormat(LogPrefix + "Downloading from URL: '{0}' to file: '{1}'",_url,_downloadedFilePathNameTmp);

                // A file at the final path counts as already downloaded: the state becomes Success
                // and no request is made.
                if (File.Exists(_downloadedFilePathName))
                {
                    State = DownloadState.Success;
                    OnDownloadEndEvent(this);
                    yield break;
                }
            }

            using (_request = UnityWebRequest.Get(_url))
            {
                var buf = new byte[DataHandlerSize];

                _handler = new DownloadHandlerUniversal(buf,_md5, _downloadedFilePathNameTmp, FileSizeReceivedAction);
                _request.downloadHandler = _handler;
                // The handler is disposed by Dispose instead, so the request's using block must
                // not dispose it along with the request.
                _request.disposeDownloadHandlerOnDispose = false;
                _request.chunkedTransfer = true;

                // The coroutine resumes here once the request has finished, successfully or not.
                yield return _request.Send();

                // A transport error or any handler state other than NoError fails the download
                // before the response code is looked at; the handler state is kept for the log.
                if (_request.isError || _handler.State != DownloadHandlerUniversal.DownloadHandlerState.NoError)
                {
                    State = DownloadState.Failed;
                    HandlerState = _handler.State;
                    Debug.LogErrorFormat(LogPrefix + "Download FAIL for URL: '{0}'. {1}\nResponse Code: {2}\nHandler State: {3}",_url,_request.error,_request.responseCode,this.HandlerState);
                }
                else
                {
                    // 404 and any other error response code are treated as failure here; every
                    // other response code is taken as success.
                    switch (_request.responseCode)
                    {
                        case 404:
                            State = DownloadState.Failed;
                            Debug.LogErrorFormat(LogPrefix + "Download FAIL for URL: '{0}'. 404 Not Found",_url);
                            break;
                        default:
                            if (_request.responseCode >= 400)
                            {
                                State = DownloadState.Failed;
                                Debug.LogErrorFormat(LogPrefix + "Download FAIL for URL: '{0}'. Response Code: {1}",_url,_request.responseCode);
                                break;
                            }

                            // File.Delete does nothing when no file is at that path, and File.Move
                            // throws if the destination exists, so the delete has to come first.
                            if (!string.IsNullOrEmpty(_downloadedFilePathName))
                            {
                                File.Delete(_downloadedFilePathName);
                                File.Move(_downloadedFilePathNameTmp, _downloadedFilePathName);
                            }

                            State = DownloadState.Success;
                            break;
                    }
                }

                // Read before the using block disposes the request; Progress and DownloadedSize
                // fall back to these cached values once _request is null.
                Data = _request.downloadHandler.data;
                _downloadProgress = _request.downloadProgress;
                _downloadedBytes = (int)_request.downloadedBytes;
            }

            // Cleared before the event fires, so listeners already see the cached progress values.
            _request = null;
            OnDownloadEndEvent(this);
        }

        /// <summary>
        /// Callback handed to the handler with a content length. A 0 means no length: a known size
        /// from the caller is kept (state Success), otherwise the state becomes Fail. A nonzero
        /// length always replaces the known size and only warns on a mismatch; e.g. known 1000 and
        /// received 1200 logs a warning and stores 1200.
        /// </summary>
        private void FileSizeReceivedAction(int contentLength)
        {
            if (contentLength == 0)
            {
                if (_contentLength == 0)
                {
                    _contentLength = 0;
                    _contentLengthState = ContentLengthResult.Fail;
                    Debug.LogWarningFormat(LogPrefix + "Can't receive ContentLength size for URL: '{0}'!!!", _url);
                }
                else
                {
                    Debug.LogWarningFormat(LogPrefix + "Can't receive ContentLength size for URL: '{0}'. Known size {1} will be used!!!", _url, _contentLength);
                    _contentLengthState = ContentLengthResult.Success;
                }

                return;
            }

            if (_contentLength != 0 && _contentLength != contentLength)
            {
                Debug.LogWarningFormat(LogPrefix + "Received ContentLength size for URL: '{0}' and known size are not matched ({1}!={2})!!!",
                    _url, contentLength, _contentLength);
            }

            _contentLength = contentLength;
            _contentLengthState = ContentLengthResult.Success;
        }

        /// <summary>
        /// Reads 0 before Start has made a request, the live value while it runs, and the value
        /// cached at the end of Start afterwards.
        /// </summary>
        public float Progress
        {
            get
            {
                if (_request != null)
                    _downloadProgress = _request.downloadProgress;

                return _downloadProgress;
            }
        }

        public int DownloadedSize
        {
            get
            {
                if (_request != null)
                    _downloadedBytes = (int)_request.downloadedBytes;

                return _downloadedBytes;
            }
        }

        /// <summary>
        /// Returns Pending until a length has been reported; on Fail the out value is 0.
        /// </summary>
        public ContentLengthResult GetContentLength(out int contentLength)
        {
            contentLength = _contentLength;
            return _contentLengthState;
        }

        public string DownloadedFilePathName { get { return _downloadedFilePathName; } }
        /// <summary>
        /// File name of the save path; ResourcesPackState matches it against its ready-set keys.
        /// For a memory download it is null, since Path.GetFileName returns null for null.
        /// </summary>
        public string Name { get { return Path.GetFileName(_downloadedFilePathName); } }

        public byte[] Data { get; private set; }

        private string _text;

        /// <summary>
        /// Decodes Data as ASCII on first access and caches the string; returns null when there is
        /// no data.
        /// </summary>
        public string Text
        {
            get 
            { 
                if (Data == null || Data.Length == 0) 
                    return null;

                if (_text != null) 
                    return _text;

                _text = System.Text.Encoding.ASCII.GetString(Data, 0, Data.Length);
                return _text;
            }
        }

        public static bool IsUrlValid(string url)
        {
            return Uri.IsWellFormedUriString(url, UriKind.Absolute);
        }

        /// <summary>
        /// Disposes a request still in flight and the handler that the request was told not to
        /// dispose. Each field is nulled, so a second Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_request != null)
            {
                _request.Dispose();
                _request = null;
            }

            if (_handler != null)
            {
                _handler.Dispose();
                _handler = null;
            }

            GC.SuppressFinalize(this);
        }
    }
}
