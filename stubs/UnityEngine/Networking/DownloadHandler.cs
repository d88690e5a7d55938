// Stand-in for the Unity engine: the handlers that receive a UnityWebRequest's body and hand
// over what it sends. The request feeds a download handler chunk by chunk, on the main thread.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal readonly byte[] m_Buffer;

        internal DownloadHandler(byte[] preallocatedBuffer)
        {
            m_Buffer = preallocatedBuffer;
        }

        public byte[] data
        {
            get { return GetData(); }
        }

        public string text
        {
            get { return GetText(); }
        }

        protected virtual byte[] GetData()
        {
            return null;
        }

        protected virtual string GetText()
        {
            var bytes = GetData();
            return bytes != null ? Encoding.UTF8.GetString(bytes) : null;
        }

        // Returns false to stop the download.
        protected virtual bool ReceiveData(byte[] data, int dataLength)
        {
            return true;
        }

        // Called once the headers are in, with the Content-Length, or 0 when the server sent none.
        protected virtual void ReceiveContentLength(int contentLength)
        {
        }

        protected virtual void CompleteContent()
        {
        }

        public virtual void Dispose()
        {
        }

        internal bool OnReceiveData(byte[] data, int dataLength) { return ReceiveData(data, dataLength); }
        internal void OnReceiveContentLength(int contentLength) { ReceiveContentLength(contentLength); }
        internal void OnCompleteContent() { CompleteContent(); }
    }

    // Keeps the whole body in memory.
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        readonly MemoryStream m_Stream = new MemoryStream();

        public DownloadHandlerBuffer() : base(null)
        {
        }

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            lock (m_Stream)
                m_Stream.Write(data, 0, dataLength);
            return true;
        }

        protected override byte[] GetData()
        {
            lock (m_Stream)
                return m_Stream.ToArray();
        }
    }

    // The base a script's own handler derives from; with a buffer, the body is handed over in
    // chunks of at most its length.
    public class DownloadHandlerScript : DownloadHandler
    {
        public DownloadHandlerScript(byte[] preallocatedBuffer) : base(preallocatedBuffer)
        {
        }
    }

    public class UploadHandler : IDisposable
    {
        internal readonly byte[] m_Data;

        internal UploadHandler(byte[] data)
        {
            m_Data = data;
        }

        public virtual void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) : base(data)
        {
        }
    }
}
