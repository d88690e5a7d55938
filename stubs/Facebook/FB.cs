// Stand-in for the Facebook Unity SDK (Facebook.Unity: FB and its result types). Not a rebuild:
// there is no Facebook here. Init completes, nobody is ever logged in, a login reports that it
// was cancelled, and graph and share requests report cancelled without sending anything. The
// answers come on the next frame, as the SDK's would, through the plugins' FrameAnswers.
using System;
using System.Collections.Generic;
using SA.Common.Util;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET
    }

    public class AccessToken
    {
        public string UserId { get; private set; }
    }

    public interface IResult
    {
        bool Cancelled { get; }
        string Error { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    /// <summary>
    /// The answer to every request: cancelled, with nothing in it.
    /// </summary>
    internal class CancelledResult : ILoginResult, IGraphResult, IShareResult
    {
        public bool Cancelled
        {
            get { return true; }
        }

        public string Error
        {
            get { return null; }
        }

        public AccessToken AccessToken
        {
            get { return null; }
        }

        public IDictionary<string, object> ResultDictionary
        {
            get { return new Dictionary<string, object>(); }
        }

        public string PostId
        {
            get { return null; }
        }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return false; }
        }

        public static string AppId
        {
            get { return string.Empty; }
        }

        public static string GraphApiVersion
        {
            get { return string.Empty; }
        }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            FrameAnswers.Next(() =>
            {
                IsInitialized = true;
                if (onInitComplete != null)
                    onInitComplete();
            });
        }

        public static void ActivateApp()
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Debug.Log("FB (stand-in): login is not available; reported as cancelled.");
            if (callback != null)
                FrameAnswers.Next(() => callback(new CancelledResult()));
        }

        public static void LogOut()
        {
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            Debug.Log("FB (stand-in): graph request '" + query + "' not sent.");
            if (callback != null)
                FrameAnswers.Next(() => callback(new CancelledResult()));
        }

        public static void ShareLink(Uri contentURL, string contentTitle, string contentDescription, Uri photoURL, FacebookDelegate<IShareResult> callback)
        {
            Debug.Log("FB (stand-in): share of '" + contentURL + "' not sent.");
            if (callback != null)
                FrameAnswers.Next(() => callback(new CancelledResult()));
        }
    }
}
