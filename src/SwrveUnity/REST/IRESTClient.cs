/*
 * REST client whose GET and POST run as coroutine enumerators and pass a RESTResponse to a
 * listener callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SwrveUnity.REST
{
    public interface IRESTClient
    {
        // Get some data.
        IEnumerator Get(string url, Action<RESTResponse> listener);

        // Post some data.
        IEnumerator Post(string url, byte[] encodedData, Dictionary<string, string> headers, Action<RESTResponse> listener);
    }
}
