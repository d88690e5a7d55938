using System;
using System.Collections.Generic;

namespace Telvatra.Web
{
    /// <summary>
    /// The outcome of one web request: the status, headers and body of the answer, the body parsed
    /// as JSON, or the exception that stopped the request.
    /// </summary>
    public class WebResponse
    {
        public int ReponseCode;
        public Dictionary<string, string> Headers;
        public string Response;
        public Dictionary<string, object> ReponseObject;
        public Exception Exception;

        public bool ErrorOccured { get { return Exception != null; } }
    }
}
