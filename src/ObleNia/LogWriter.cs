using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace ObleNia
{
    #region Interface

    /// <summary>
    /// Simple file log writer.
    /// </summary>
    public static class LogWriter
    {
        /// <summary>
        /// Both the current log and its ".bak" copy live under Application.persistentDataPath, so
        /// at most two files are kept on the device.
        /// </summary>
        private const string LogFileName = "ha_custom_log.txt";
        /// <summary>
        /// Rotation is checked before each write, so a file can grow past this by the size of one
        /// entry.
        /// </summary>
        private const int LogFileMaxLength = 2097152; // 2 MB

        private static bool _initialized;
        private static string _logFilePath;
        private static long _logFileLength;
        private static long _writeErrorsCounter;
        private static StringBuilder _stringBuilder;

        /// <summary>
        /// Initializes log writer.
        /// </summary>
        /// <returns></returns>
        public static bool Initialize()
        {
            // A second call keeps the existing subscription and still reports success, so the
            // handler is never subscribed twice.
            if (_initialized)
            {
                Debug.LogError("LogWriter already initialized!");

                return true;
            }

            _logFilePath = Path.Combine(Application.persistentDataPath, LogFileName);

            // Try to back up previous log file.
            if (!TryToBackupLogFile())
                return false;

            // Reset log file length.
            _logFileLength = 0;

            // Initialize internal variables.
            _writeErrorsCounter = 0;
            _stringBuilder = new StringBuilder(1024);

            // The subscription must happen before _initialized is set and before the device info
            // is written, because the handler relies on the path and the builder being ready.
            Application.logMessageReceived += UnityLogHandler;
            _initialized = true;

            // Write device info.
            UnityLogHandler(TextUtils.FArgs("Device model: {0}\r\nDevice type: {1}\r\nMemory size: {2}MB",
                SystemInfo.deviceModel, SystemInfo.deviceType, SystemInfo.systemMemorySize), null, LogType.Log);

            return true;
        }

        /// <summary>
        /// Disposes log writer.
        /// </summary>
        public static void Dispose()
        {
            if (!_initialized)
            {
                Debug.LogError("LogWriter already disposed or not initialized!");

                return;
            }

            // Unsubscribing here also stops rotation and error counting; Initialize must be called
            // again to resume logging.
            Application.logMessageReceived -= UnityLogHandler;

            _stringBuilder = null;

            _initialized = false;
        }

        /// <summary>
        /// Tries to back up current log file.
        /// </summary>
        /// <returns></returns>
        private static bool TryToBackupLogFile()
        {
            try
            {
                if (File.Exists(_logFilePath))
                {
                    // Delete previous backup file if exists.
                    string backupFilePath = _logFilePath + ".bak";

                    if (File.Exists(backupFilePath))
                        File.Delete(backupFilePath);

                    // Backup current log file.
                    File.Move(_logFilePath, backupFilePath);
                }
            }
            catch (Exception exc)
            {
                Debug.LogError("LogWriter: " + exc.Message);

                return false;
            }

            // The length is reset only after a successful move, so the next write starts counting
            // from an empty file.
            _logFileLength = 0;
            _writeErrorsCounter = 0;

            return true;
        }

        /// <summary>
        /// Handles Unity logs.
        /// </summary>
        /// <param name="logString"></param>
        /// <param name="stackTrace"></param>
        /// <param name="type"></param>
        private static void UnityLogHandler(string logString, string stackTrace, LogType type)
        {
            // If the log file is too long - back up it and start a new one.
            if (_logFileLength >= LogFileMaxLength)
            {
                // If rotation fails, logging stops for good rather than growing the file without
                // limit.
                if (!TryToBackupLogFile())
                {
                    Dispose();

                    return;
                }
            }

            try
            {
                // The file is opened and closed for every message, so each entry is flushed even
                // if the app is killed right after it.
                using (StreamWriter streamWriter = File.AppendText(_logFilePath))
                {
                    // The builder is shared across calls, so it is cleared here instead of being
                    // reallocated for each message.
                    _stringBuilder.Length = 0;

                    // Add info about type and time.
                    _stringBuilder.AppendLine(type + "\t" + DateTime.Now.ToLongTimeString() + " " + DateTime.Now.ToLongDateString());
                    _stringBuilder.AppendLine(logString);

                    // Write stack trace if the log message is an error or exception.
                    if ((type == LogType.Error || type == LogType.Exception) && !string.IsNullOrEmpty(stackTrace))
                        _stringBuilder.AppendLine(stackTrace);
                    else
                        _stringBuilder.AppendLine();

                    streamWriter.Write(_stringBuilder);

                    // This counts characters, not bytes, so the 2 MB limit is approximate for
                    // non-ASCII text.
                    _logFileLength += _stringBuilder.Length;
                }
            }
            catch (Exception)
            {
                // Do not write exception messages to log in this method due to possible infinite recursion when debugger
                // is attached (Debug.LogError(...)).
                if (++_writeErrorsCounter > 50)
                    Dispose();
            }
        }
    }

    #endregion
}
