/*
 * A UnityWebRequest download handler. The constructor picks where the bytes go: a MemoryStream
 * when no path is given, otherwise a newly created file. When an md5 is given it also starts an
 * incremental MD5. ReceiveData writes each chunk and feeds the hash, and CompleteContent closes a
 * file and compares the digest. GetData returns bytes only for the memory case. State keeps a file
 * error once one is set, because the md5 check runs only while State is still NoError.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine.Networking;

namespace ObleNia.UpdateSystem
{
    /// <summary>
    /// Receives a download in chunks, into memory or, when a file path is given, into that file,
    /// hands the server's Content-Length to the caller and checks the md5 when one is given.
    /// </summary>
    public class DownloadHandlerUniversal : DownloadHandlerScript
    {
        public enum DownloadHandlerState
        {
            NoError,
            FileError,
            Md5Mismatch,
        }

        private readonly string _md5;
        private readonly Action<int> _contentLengthReceived;
        private readonly IncrementalHash _hash;
        private Stream _stream;

        public DownloadHandlerState State { get; private set; }

        public DownloadHandlerUniversal(byte[] buffer, string md5, string filePathName, Action<int> contentLengthReceived)
            : base(buffer)
        {
            _md5 = md5;
            _contentLengthReceived = contentLengthReceived;

            if (!string.IsNullOrEmpty(_md5))
                _hash = IncrementalHash.CreateHash(HashAlgorithmName.MD5);

            try
            {
                // If File.Create throws, for example on a bad path or no access, _stream stays
                // null, so every chunk is refused.
                _stream = string.IsNullOrEmpty(filePathName) ? new MemoryStream() : (Stream)File.Create(filePathName);
            }
            catch (Exception)
            {
                State = DownloadHandlerState.FileError;
            }
        }

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            // _stream is null after a failed create or after Dispose. Returning false tells
            // UnityWebRequest to stop the download.
            if (_stream == null)
                return false;

            try
            {
                _stream.Write(data, 0, dataLength);
            }
            catch (Exception)
            {
                State = DownloadHandlerState.FileError;
                return false;
            }

            // The hash is fed only after the write succeeds, so the digest covers exactly the
            // bytes stored.
            if (_hash != null)
                _hash.AppendData(data, 0, dataLength);

            return true;
        }

        protected override void ReceiveContentLength(int contentLength)
        {
            if (_contentLengthReceived != null)
                _contentLengthReceived(contentLength);
        }

        protected override void CompleteContent()
        {
            // A file is closed here so its contents are flushed when the request completes. A
            // memory stream is kept because GetData reads it later through _stream.
            if (!(_stream is MemoryStream))
                CloseStream();

            // Convert.ToHexString gives upper-case hex, and the ordinal ignore-case compare lets
            // the expected md5 be written in either case.
            if (_hash != null && State == DownloadHandlerState.NoError &&
                !string.Equals(Convert.ToHexString(_hash.GetHashAndReset()), _md5, StringComparison.OrdinalIgnoreCase))
                State = DownloadHandlerState.Md5Mismatch;
        }

        protected override byte[] GetData()
        {
            var memory = _stream as MemoryStream;
            // Gives null for a file download, whose bytes are on disk, and after Dispose.
            return memory != null ? memory.ToArray() : null;
        }

        public override void Dispose()
        {
            // Dispose also closes a file whose download never reached CompleteContent.
            CloseStream();
            if (_hash != null)
                _hash.Dispose();
            base.Dispose();
        }

        private void CloseStream()
        {
            if (_stream != null)
            {
                _stream.Dispose();
                _stream = null;
            }
        }
    }
}
