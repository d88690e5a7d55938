// Stand-in for the Unity engine: UnityWebRequest over System.Net.Http.HttpClient. Send starts the
// request on a worker thread and returns an AsyncOperation that is done when the request ends, so
// a coroutine can yield on it. As in the engine, the download handler's callbacks and the end of
// the request reach the main thread at the next EngineHost.Step. A host that cannot be reached
// fails with an error. EngineHost.RedirectRequests sends the requests for an origin to another
// server, keeping the path.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient(new SocketsHttpHandler
        {
            ConnectTimeout = TimeSpan.FromSeconds(15)
        })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        internal static readonly Dictionary<string, string> s_Redirects = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        static readonly ConcurrentQueue<Action> s_MainThreadCalls = new ConcurrentQueue<Action>();

        readonly string m_Url;
        readonly string m_Method;
        readonly List<KeyValuePair<string, string>> m_RequestHeaders = new List<KeyValuePair<string, string>>();

        AsyncOperation m_Operation;
        CancellationTokenSource m_Cancel;
        volatile bool m_Aborted;
        volatile bool m_Done;
        string m_Error;
        long m_ResponseCode;
        long m_ContentLength;
        long m_Received;
        Dictionary<string, string> m_ResponseHeaders;

        public UnityWebRequest(string url, string method)
        {
            m_Url = url;
            m_Method = method;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        }

        public static UnityWebRequest Head(string uri)
        {
            return new UnityWebRequest(uri, "HEAD");
        }

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        /// <summary>
        /// Stored but never read: the body always goes out as a ByteArrayContent with a
        /// Content-Length, whereas Unity sends it chunked when this is true.
        /// </summary>
        public bool chunkedTransfer { get; set; }

        // Seconds; 0 means no limit on the whole request (connecting is limited all the same).
        public int timeout { get; set; }

        public bool isDone
        {
            get { return m_Done; }
        }

        public bool isError
        {
            get { return m_Done && m_Error != null; }
        }

        public string error
        {
            get { return m_Done ? m_Error : null; }
        }

        public long responseCode
        {
            get { return Interlocked.Read(ref m_ResponseCode); }
        }

        public ulong downloadedBytes
        {
            get { return (ulong)Interlocked.Read(ref m_Received); }
        }

        public float downloadProgress
        {
            get
            {
                if (m_Done && m_Error == null)
                    return 1f;
                long length = Interlocked.Read(ref m_ContentLength);
                return length > 0 ? (float)Interlocked.Read(ref m_Received) / length : 0f;
            }
        }

        public void SetRequestHeader(string name, string value)
        {
            m_RequestHeaders.Add(new KeyValuePair<string, string>(name, value));
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return m_ResponseHeaders;
        }

        /// <summary>
        /// A second call returns the first operation and starts nothing, whereas Unity throws
        /// InvalidOperationException for a request that was already sent.
        /// </summary>
        public AsyncOperation Send()
        {
            if (m_Operation == null)
            {
                m_Cancel = new CancellationTokenSource();
                if (timeout > 0)
                    m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
                m_Operation = new WebRequestOperation(this);
                Task.Run(Run);
            }
            return m_Operation;
        }

        public void Abort()
        {
            if (m_Done || m_Cancel == null)
                return;
            m_Aborted = true;
            m_Cancel.Cancel();
        }

        public void Dispose()
        {
            Abort();
            if (disposeDownloadHandlerOnDispose && downloadHandler != null)
                downloadHandler.Dispose();
            if (disposeUploadHandlerOnDispose && uploadHandler != null)
                uploadHandler.Dispose();
        }

        internal static void DispatchMainThreadCalls()
        {
            Action call;
            while (s_MainThreadCalls.TryDequeue(out call))
                call();
        }

        // Runs the handler's callback on the main thread, unless the request was aborted or
        // stopped by the handler in the meantime.
        void OnMainThread(Action<DownloadHandler> callback)
        {
            var handler = downloadHandler;
            s_MainThreadCalls.Enqueue(() =>
            {
                if (!m_Aborted && m_Error == null)
                    callback(handler);
            });
        }

        /// <summary>
        /// This has no Unity counterpart. A URL that starts with a mapped origin followed by '/'
        /// goes to the mapped server with the rest kept: origin O mapped to "S/" turns "O/a/b" into
        /// "S/a/b". A URL that is the origin alone, with no slash after it, is left unchanged.
        /// </summary>
        string RedirectedUrl()
        {
            foreach (var redirect in s_Redirects)
                if (m_Url.StartsWith(redirect.Key + "/", StringComparison.OrdinalIgnoreCase))
                    return redirect.Value.TrimEnd('/') + m_Url.Substring(redirect.Key.Length);
            return m_Url;
        }

        async Task Run()
        {
            var token = m_Cancel.Token;
            var handler = downloadHandler;
            string error = null;
            try
            {
                using (var request = new HttpRequestMessage(new HttpMethod(m_Method), RedirectedUrl()))
                {
                    if (uploadHandler != null && uploadHandler.m_Data != null)
                        request.Content = new ByteArrayContent(uploadHandler.m_Data);
                    foreach (var header in m_RequestHeaders)
                    {
                        if (request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                            continue;
                        if (request.Content == null)
                            request.Content = new ByteArrayContent(new byte[0]);
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }

                    using (var response = await s_Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (var header in response.Headers)
                            headers[header.Key] = string.Join(", ", header.Value);
                        foreach (var header in response.Content.Headers)
                            headers[header.Key] = string.Join(", ", header.Value);
                        m_ResponseHeaders = headers;
                        Interlocked.Exchange(ref m_ResponseCode, (long)response.StatusCode);

                        if (handler == null)
                            return;
                        long length = response.Content.Headers.ContentLength ?? 0;
                        Interlocked.Exchange(ref m_ContentLength, length);
                        OnMainThread(h => h.OnReceiveContentLength((int)length));

                        var buffer = handler.m_Buffer ?? new byte[65536];
                        using (var stream = await response.Content.ReadAsStreamAsync(token))
                        {
                            int read;
                            while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                            {
                                Interlocked.Add(ref m_Received, read);
                                var chunk = new byte[read];
                                Buffer.BlockCopy(buffer, 0, chunk, 0, read);
                                OnMainThread(h =>
                                {
                                    // A handler that takes no more data stops the request.
                                    if (h.OnReceiveData(chunk, chunk.Length))
                                        return;
                                    m_Error = "Request aborted";
                                    m_Cancel.Cancel();
                                });
                            }
                        }
                        OnMainThread(h => h.OnCompleteContent());
                    }
                }
            }
            catch (OperationCanceledException)
            {
                error = m_Aborted ? "Request aborted" : "Request timeout";
            }
            catch (Exception e)
            {
                // The error is HttpClient's exception message, not one of the fixed texts that
                // Unity reports, such as "Cannot resolve destination host".
                error = e.Message;
            }
            finally
            {
                s_MainThreadCalls.Enqueue(() =>
                {
                    if (m_Error == null)
                        m_Error = error;
                    m_Done = true;
                });
            }
        }

        sealed class WebRequestOperation : AsyncOperation
        {
            readonly UnityWebRequest m_Request;

            public WebRequestOperation(UnityWebRequest request)
            {
                m_Request = request;
            }

            public override bool isDone
            {
                get { return m_Request.isDone; }
            }

            public override float progress
            {
                get { return m_Request.isDone ? 1f : m_Request.downloadProgress; }
            }
        }
    }
}
