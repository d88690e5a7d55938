// Stand-in for the Unity engine: UnityWebRequest over System.Net.Http.HttpClient. Send starts the
// request on a worker thread and returns an AsyncOperation that is done when the request ends, so
// a coroutine can yield on it. A host that cannot be reached fails with an error.
using System;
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

        async Task Run()
        {
            var token = m_Cancel.Token;
            var handler = downloadHandler;
            try
            {
                using (var request = new HttpRequestMessage(new HttpMethod(m_Method), m_Url))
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
                        handler.OnReceiveContentLength((int)length);

                        var buffer = handler.m_Buffer ?? new byte[65536];
                        using (var stream = await response.Content.ReadAsStreamAsync(token))
                        {
                            int read;
                            while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                            {
                                Interlocked.Add(ref m_Received, read);
                                if (!handler.OnReceiveData(buffer, read))
                                {
                                    m_Error = "Request aborted";
                                    return;
                                }
                            }
                        }
                        handler.OnCompleteContent();
                    }
                }
            }
            catch (OperationCanceledException)
            {
                m_Error = m_Aborted ? "Request aborted" : "Request timeout";
            }
            catch (Exception e)
            {
                m_Error = e.Message;
            }
            finally
            {
                m_Done = true;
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
