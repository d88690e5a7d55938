// Stand-in for the Unity engine: the player loop. This class is not Unity API; the host program
// and the tests use it to do the engine's part.
//
//   EngineHost.Configure(dataPath, streamingAssetsPath, persistentDataPath, resourcesPath)
//       sets Application.dataPath/streamingAssetsPath/persistentDataPath (the last is created) and
//       the folder that Resources.Load reads. The calling thread becomes the main thread: log
//       messages from other threads reach Application.logMessageReceived at the next Step.
//   EngineHost.RedirectRequests(origin, server)
//       sends UnityWebRequests for "origin/..." to "server/..." instead.
//   EngineHost.Step(deltaTime = 1/60)
//       runs one frame: Time advances (frameCount, time, deltaTime), the web requests' handler
//       callbacks and ends that their worker threads queued, Start for components that are
//       enabled and have not started (Awake and OnEnable ran when they were created or activated),
//       OnApplicationFocus(true) in the first frame, Update, the coroutines waiting on
//       null/WaitForSeconds/Coroutine/AsyncOperation/a nested IEnumerator, LateUpdate, the queued
//       Destroy calls, the WaitForEndOfFrame coroutines, then the Destroy calls those made. In the
//       frame that Application.Quit was called in, OnApplicationQuit is then sent and every
//       GameObject destroyed (OnDisable, OnDestroy).
//   EngineHost.QuitRequested
//       true once Application.Quit was called.
//   EngineHost.SendApplicationPause(bool) / SendApplicationFocus(bool)
//       sends OnApplicationPause / OnApplicationFocus to the active scripts.
//   EngineHost.Reset()
//       destroys every GameObject (with OnDisable/OnDestroy), drops coroutines, queued destroys,
//       loaded asset bundles and Resources, the PlayerPrefs cache, Time, the quit flag, the log listeners,
//       the redirects and the loaded scenes, so a test can boot again in the same process.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<Object> s_PendingDestroy = new List<Object>();
        static bool s_Quit;

        public static bool QuitRequested
        {
            get { return Application.s_QuitRequested; }
        }

        public static void Configure(string dataPath, string streamingAssetsPath, string persistentDataPath, string resourcesPath)
        {
            Application.s_MainThreadId = Environment.CurrentManagedThreadId;
            Application.s_DataPath = dataPath;
            Application.s_StreamingAssetsPath = streamingAssetsPath;
            Application.s_PersistentDataPath = persistentDataPath;
            Resources.s_Root = resourcesPath;
            if (!string.IsNullOrEmpty(persistentDataPath))
                Directory.CreateDirectory(persistentDataPath);
        }

        public static void RedirectRequests(string origin, string server)
        {
            Networking.UnityWebRequest.s_Redirects[origin] = server;
        }

        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Application.DispatchThreadedMessages();
            Networking.UnityWebRequest.DispatchMainThreadCalls();

            // Start, also for scripts that the Start calls create.
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (var behaviour in s_Behaviours.ToArray())
                {
                    if (behaviour.m_Destroyed || !behaviour.m_EnabledDelivered || behaviour.m_Started)
                        continue;
                    behaviour.m_Started = true;
                    any = true;
                    Messages.Send(behaviour, "Start");
                }
                if (!any)
                    break;
            }
            if (Time.frameCount == 1)
                SendApplicationFocus(true);

            SendToStarted("Update");
            ResumeCoroutines(false);
            SendToStarted("LateUpdate");
            DestroyPending();
            ResumeCoroutines(true);
            DestroyPending();

            if (QuitRequested && !s_Quit)
            {
                s_Quit = true;
                SendToActive(behaviour => Messages.Send(behaviour, "OnApplicationQuit"));
                DestroyAll();
            }
        }

        public static void SendApplicationPause(bool paused)
        {
            SendToActive(behaviour => Messages.Send(behaviour, "OnApplicationPause", paused));
        }

        public static void SendApplicationFocus(bool focus)
        {
            SendToActive(behaviour => Messages.Send(behaviour, "OnApplicationFocus", focus));
        }

        static void SendToActive(Action<MonoBehaviour> send)
        {
            foreach (var behaviour in s_Behaviours.ToArray())
                if (!behaviour.m_Destroyed && behaviour.m_EnabledDelivered)
                    send(behaviour);
        }

        public static void Reset()
        {
            DestroyAll();
            s_Quit = false;
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_PendingDestroy.Clear();
            AssetBundle.s_Loaded.Clear();
            Resources.Reset();
            PlayerPrefs.s_Values = null;
            Time.Reset();
            Application.ResetState();
            Networking.UnityWebRequest.s_Redirects.Clear();
            SceneManagement.SceneManager.Reset();
        }

        static void DestroyAll()
        {
            foreach (var go in s_GameObjects.ToArray())
                if (!go.m_Destroyed && go.transform.m_Parent == null)
                    DestroyNow(go);
        }

        static void SendToStarted(string message)
        {
            foreach (var behaviour in s_Behaviours.ToArray())
                if (!behaviour.m_Destroyed && behaviour.m_Started && behaviour.m_EnabledDelivered)
                    Messages.Send(behaviour, message);
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var coroutine in s_Coroutines.ToArray())
            {
                var owner = coroutine.m_Owner;
                if (owner.m_Destroyed || !owner.gameObject.activeInHierarchy)
                    coroutine.Stop();
                else if (endOfFrame ? coroutine.WaitsForEndOfFrame : coroutine.IsReady())
                    coroutine.Advance();
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        static void DestroyPending()
        {
            while (s_PendingDestroy.Count > 0)
            {
                var pending = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (var obj in pending)
                    DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            obj.m_DestroyPending = false;
            if (obj.m_Destroyed)
                return;
            var go = obj as GameObject;
            if (go != null)
            {
                if (go.activeInHierarchy)
                    GameObject.Deactivate(go, true);
                DestroyTree(go);
                var parent = go.transform.m_Parent;
                if (parent != null)
                    parent.m_Children.Remove(go.transform);
                return;
            }
            var component = obj as Component;
            if (component != null)
            {
                if (component is Transform)
                {
                    Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject instead.");
                    return;
                }
                component.OnComponentDestroyed();
                component.m_Destroyed = true;
                component.m_GameObject.m_Components.Remove(component);
                return;
            }
            var scriptable = obj as ScriptableObject;
            if (scriptable != null)
                scriptable.SendDestroyed();
            obj.m_Destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var component in go.m_Components.ToArray())
            {
                if (component.m_Destroyed)
                    continue;
                component.OnComponentDestroyed();
                component.m_Destroyed = true;
            }
            foreach (var child in go.transform.m_Children.ToArray())
                DestroyTree(child.m_GameObject);
            go.m_Destroyed = true;
            s_GameObjects.Remove(go);
        }
    }
}
