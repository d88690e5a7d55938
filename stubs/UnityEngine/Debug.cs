// Stand-in for the Unity engine: Debug. Each message goes to Application.logMessageReceived and
// to the console (logs to standard output; warnings, errors, asserts and exceptions to standard
// error), each line prefixed by its type.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        public static void Log(object message) { Write(LogType.Log, message); }
        /// <summary>
        /// The context argument is ignored here, as in every overload below that takes one; in
        /// Unity it links the message to that object in the Editor console.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }

        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }

        public static void LogException(Exception exception)
        {
            Application.CallLogCallback(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }

        public static void LogException(Exception exception, Object context)
        {
            LogException(exception);
        }

        public static void Assert(bool condition, string message)
        {
            if (!condition)
                Write(LogType.Assert, message);
        }

        public static void Assert(bool condition, string message, Object context)
        {
            Assert(condition, message);
        }

        /// <summary>
        /// Draws nothing in this stub, while Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        static void Write(LogType type, object message)
        {
            var text = message == null ? "Null" : message.ToString();
            var stackTrace = type == LogType.Error || type == LogType.Assert ? new System.Diagnostics.StackTrace(2, false).ToString() : "";
            Application.CallLogCallback(text, stackTrace, type);
        }
    }
}
