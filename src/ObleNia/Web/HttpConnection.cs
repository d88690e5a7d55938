/*
 * Runs one HTTP request as a coroutine over UnityWebRequest, tracking progress and mapping the
 * response code to a State before invoking the callback. The caller must drive Request with
 * StartCoroutine. The callback runs while the request is still alive, so Data is readable only
 * inside it; the request is disposed and cleared afterwards. Dispose aborts any running request
 * and drops the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace ObleNia.Web
{
    public class HttpConnection : IDisposable
    {
        public enum States
        {
            None,
            RequestError,
            DataReceived,
            Error,
        }

        private Action<HttpConnection> _callback;
        private readonly int _readTimeOut;
        private UnityWebRequest _request;
        private bool _disposed;

        public States State { get; private set; }
        public float Progress { get; private set; }
        public byte[] Data { get { return _request == null ? null : _request.downloadHandler.data; } }

        public HttpConnection(Action<HttpConnection> callback, int readTimeOut = 60)
        {
            _callback = callback;
            _readTimeOut = readTimeOut;
            State = States.None;
        }

        ~HttpConnection()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Disconnect()
        {
            if (_request != null)
            {
                _request.Abort();
            }
        }

        public IEnumerator Request(string url, string method, IEnumerable<KeyValuePair<string, string>> headers = null, byte[] body = null)
        {
            State = States.None;
            Progress = 0;

            // Assigning inside the using lets Disconnect and Data reach the live request. The
            // using disposes it, along with its handlers, once the callback returns.
            using (_request = new UnityWebRequest(url, method))
            {
                _request.timeout = _readTimeOut;

                if (headers != null)
                {
                    foreach (var item in headers)
                    {
                        _request.SetRequestHeader(item.Key, item.Value);
                    }
                }

                if (body != null)
                {
                    _request.uploadHandler = new UploadHandlerRaw(body);
                    _request.disposeUploadHandlerOnDispose = true;
                }

                _request.downloadHandler = new DownloadHandlerBuffer();
                _request.disposeDownloadHandlerOnDispose = true;

                var requestCO = _request.Send();

                // Progress is updated once per frame while waiting and is not set to a final value
                // after completion.
                while (!requestCO.isDone)
                {
                    Progress = requestCO.progress;
                    yield return null;
                }

                switch (_request.responseCode)
                {
                    // A zero code counts as received only when the request finished without error;
                    // otherwise State stays None.
                    case 0:
                        if (_request.isDone && !_request.isError)
                        {
                            State = States.DataReceived;
                        }
                        break;
                    case 200:
                        State = States.DataReceived;
                        break;
                    // Only 400 maps to RequestError. Any other nonzero code except 200, such as
                    // 404 or 500, becomes Error.
                    case 400:
                        State = States.RequestError;
                        break;
                    default:
                        State = States.Error;
                        break;
                }

                if (_request.isError)
                {
                    Debug.LogFormat("##### HttpConnection Error: {0}", _request.error);
                }

                Callback();
            }

            _request = null;
        }

        protected virtual void Dispose(bool disposing)
        {
            // A finalizer call returns here without aborting. An explicit Dispose aborts the live
            // request and clears the callback, so no later completion reaches it. A second
            // explicit call only logs an error.
            if (!disposing)
            {
                return;
            }

            if (_disposed)
            {
                Debug.LogErrorFormat("HttpConnection already disposed.");
                return;
            }

            Disconnect();

            _callback = null;

            _disposed = true;
        }

        private void Callback()
        {
            if (_callback != null)
            {
                _callback(this);
            }
        }
    }
}
