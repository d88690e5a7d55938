/*
 * Detects an unclean shutdown with a marker file in persistent data: the file exists while the app
 * runs in the foreground and is deleted on pause or destroy. Initialize, called once after Awake
 * and after Statistics is set up, reports a crash event if an earlier run left the file behind,
 * and otherwise creates it.
 */
using UnityEngine;

namespace Game.Analytics
{
    public class CrashLogger : MonoBehaviour
    {
        public static CrashLogger Instance { get; private set; }

        private static string _crashFilePath;
        private bool _initialized;
        
        private CrashLogger() { }
        
        protected void Awake()
        {
            // Static, so every instance shares the path; it is set here, so Initialize and the
            // pause hook need Awake to have run.
            _crashFilePath = ObleNia.Utils.PathCombine(Application.persistentDataPath, "crash");
            Debug.Log("CrashLogger: crash file path = " + _crashFilePath);

            Instance = this;
        }
        
        public void Initialize()
        {
            if (_initialized)
            {
                Debug.LogError("CrashLogger: CrashLogger has already been initialized.");
                return;
            }
            
            _initialized = true;

            // A leftover marker is kept rather than recreated, so it still exists for this run.
            if (CrashFileExists())
            {
                Statistics.Instance.Event("hidden_artifacts.system.app_crashed");
            }
            else
            {
                CreateCrashFile();
            }
        }
        
        protected void OnApplicationPause(bool pauseState)
        {
            if (!_initialized)
            {
                return;
            }
            
			// Pause handling starts only after Initialize, so earlier pauses leave the marker
			// untouched.
			if (pauseState)
            {
                DeleteCrashFile();
            }
            else
            {
                CreateCrashFile();
            }
        }

        protected void OnDestroy()
        {
            DeleteCrashFile();
        }

        private bool CrashFileExists()
        {
            return System.IO.File.Exists(_crashFilePath);
        }

        private void CreateCrashFile()
        {
            System.IO.File.WriteAllText(_crashFilePath, string.Empty);
        }

        private void DeleteCrashFile()
        {
            if (CrashFileExists())
            {
                System.IO.File.Delete(_crashFilePath);
            }
        }
    }
}
