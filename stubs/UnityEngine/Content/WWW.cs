// Stand-in for the Unity engine: WWW, a download to wait on in a coroutine. An http(s) address is
// fetched with HttpClient; anything else ("file://..." or a plain path) is read from disk.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWW : CustomYieldInstruction
    {
        static readonly HttpClient s_Client = new HttpClient();

        readonly Task<byte[]> m_Task;

        public WWW(string url)
        {
            m_Task = Fetch(url);
        }

        static Task<byte[]> Fetch(string url)
        {
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return s_Client.GetByteArrayAsync(url);
            var path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(url).LocalPath : url;
            return Task.Run(() => File.ReadAllBytes(path));
        }

        public override bool keepWaiting
        {
            get { return !m_Task.IsCompleted; }
        }

        public byte[] bytes
        {
            get { return m_Task.Status == TaskStatus.RanToCompletion ? m_Task.Result : new byte[0]; }
        }

        public string error
        {
            get
            {
                if (!m_Task.IsFaulted)
                    return null;
                var e = m_Task.Exception.GetBaseException();
                return e.Message;
            }
        }
    }
}
