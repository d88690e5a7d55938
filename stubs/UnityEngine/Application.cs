// Stand-in for the Unity engine: Application. The paths are set by EngineHost.Configure; the
// product description keeps its defaults and the platform is Android. Quit sets the flag that ends
// the game at the end of EngineHost.Step; OpenURL logs the address.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;

namespace UnityEngine
{
    /// <summary>
    /// Only two of Unity's platforms are listed here, while Unity's enum has many more.
    /// </summary>
    public enum RuntimePlatform
    {
        WindowsEditor = 7,
        Android = 11
    }

    /// <summary>
    /// Only the languages that systemLanguage can return are listed here, while Unity's enum names
    /// many more.
    /// </summary>
    public enum SystemLanguage
    {
        Dutch = 6,
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Portuguese = 28,
        Russian = 30,
        Spanish = 34,
        Swedish = 35,
        Unknown = 42
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static string s_DataPath = AppContext.BaseDirectory;
        internal static string s_StreamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        internal static string s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "persistent");
        internal static string s_ProductName = "Game";
        internal static string s_Identifier = "com.example.game";
        internal static string s_Version = "1.0.0";
        internal static bool s_QuitRequested;
        internal static int s_MainThreadId = Environment.CurrentManagedThreadId;
        static readonly ConcurrentQueue<Tuple<string, string, LogType>> s_ThreadedMessages = new ConcurrentQueue<Tuple<string, string, LogType>>();

        public static event LogCallback logMessageReceived;

        public static string dataPath { get { return s_DataPath; } }
        public static string streamingAssetsPath { get { return s_StreamingAssetsPath; } }
        public static string persistentDataPath { get { return s_PersistentDataPath; } }
        public static string productName { get { return s_ProductName; } }
        public static string identifier { get { return s_Identifier; } }
        public static string version { get { return s_Version; } }

        public static bool isEditor
        {
            // This is fixed at false, whereas Unity returns true when the game runs inside its
            // editor.
            get { return false; }
        }

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.Android; }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                // Only nine languages are recognized, by the two-letter code of the current UI
                // culture. Any other language, such as Japanese, gives Unknown, though Unity
                // reports many more.
                switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    case "nl": return SystemLanguage.Dutch;
                    case "en": return SystemLanguage.English;
                    case "fr": return SystemLanguage.French;
                    case "de": return SystemLanguage.German;
                    case "it": return SystemLanguage.Italian;
                    case "pt": return SystemLanguage.Portuguese;
                    case "ru": return SystemLanguage.Russian;
                    case "es": return SystemLanguage.Spanish;
                    case "sv": return SystemLanguage.Swedish;
                    default: return SystemLanguage.Unknown;
                }
            }
        }

        public static NetworkReachability internetReachability
        {
            // This reports local area network whenever any network interface is up and never
            // reports carrier data. Unity on a phone tells the two apart.
            get { return NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
        }

        // No scene is held by this stand-in, so none can be loaded.
        public static bool CanStreamedLevelBeLoaded(string levelName)
        {
            return false;
        }

        public static void Quit()
        {
            s_QuitRequested = true;
        }

        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        internal static void CallLogCallback(string condition, string stackTrace, LogType type)
        {
            var console = type == LogType.Log ? Console.Out : Console.Error;
            console.WriteLine(type + ": " + condition);
            if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace))
                console.WriteLine(stackTrace);
            // Listeners hear messages on the main thread only: others wait for the next frame.
            if (Environment.CurrentManagedThreadId != s_MainThreadId)
            {
                s_ThreadedMessages.Enqueue(Tuple.Create(condition, stackTrace, type));
                return;
            }
            Dispatch(condition, stackTrace, type);
        }

        internal static void DispatchThreadedMessages()
        {
            Tuple<string, string, LogType> message;
            while (s_ThreadedMessages.TryDequeue(out message))
                Dispatch(message.Item1, message.Item2, message.Item3);
        }

        static void Dispatch(string condition, string stackTrace, LogType type)
        {
            var handler = logMessageReceived;
            if (handler == null)
                return;
            try
            {
                handler(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Exception in a log handler: " + e);
            }
        }

        internal static void ResetState()
        {
            s_QuitRequested = false;
            logMessageReceived = null;
            Tuple<string, string, LogType> message;
            while (s_ThreadedMessages.TryDequeue(out message))
            {
            }
        }
    }
}
