using System;
using System.Threading;
using Telvatra.Threading;
using UnityEngine;

namespace Telvatra.Core
{
    /// <summary>
    /// The framework's root object, created on first use (which must be on the main thread) and
    /// kept across scene loads. It holds the Config given to Initialize, runs actions from other
    /// threads on the main thread through a MainThreadQueue, and keeps the last deep link.
    /// </summary>
    public class TelvatraManager : MonoBehaviour
    {
        private static TelvatraManager _instance;

        private int _mainThreadId;
        private MainThreadQueue _mainThreadQueue;

        public static TelvatraManager Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                var go = new GameObject("TelvatraManager");
                _instance = go.AddComponent<TelvatraManager>();
                _instance._mainThreadId = Thread.CurrentThread.ManagedThreadId;
                _instance._mainThreadQueue = MainThreadQueue.Create();
                DontDestroyOnLoad(go);
                return _instance;
            }
        }

        public Config Config { get; private set; }

        public string DeepLinkUrl { get; private set; }

        public event Action<string> OnDeepLink;

        public void Initialize(Config config)
        {
            if (Config != null)
            {
                Debug.LogError("TelvatraManager: Re-initialize!");
                return;
            }

            Config = config;
        }

        /// <summary>
        /// On the main thread the action runs at once; from any other thread it runs in the next
        /// Update of the queue.
        /// </summary>
        public void RunOrQueueActionOnMainThread(Action action)
        {
            if (Thread.CurrentThread.ManagedThreadId == _mainThreadId)
                action();
            else
                _mainThreadQueue.QueueAction(action);
        }

        /// <summary>
        /// The message the native side sends to this object when the app is opened by a link.
        /// </summary>
        public void OnDeepLinkReceived(string url)
        {
            DeepLinkUrl = url;
            if (OnDeepLink != null)
                OnDeepLink(url);
        }
    }
}
