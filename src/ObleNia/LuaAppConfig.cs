/*
 * Loads app_config.lua into a Lua helper and reads configuration values from it by path, returning
 * a default when a value is missing or of another type. Initialize must run before any read.
 */
using System;
using System.IO;

namespace ObleNia
{
    public static class LuaAppConfig
    {
        public static LuaScriptHelper LuaHelper { get; private set; }
        
        public static void Initialize()
        {
            LuaHelper = new LuaScriptHelper();
            
            string path = Path.Combine(ExtDataUpdater.LuaScriptsPath, "app_config.lua");
            if (File.Exists(path))
            {
                LuaHelper.LoadScript(path);
            }
            else
            {
                UnityEngine.Debug.LogWarning("Script 'app_config.lua' not found.");
            }
        }

        public static T Get<T>(string path, T defaultValue = default(T))
        {
            T value;
            return TryGet(path, out value) ? value : defaultValue;
        }

        public static bool TryGet<T>(string path, out T value)
        {
            value = default (T);
            object obj = LuaHelper.LuaObject[path];
            if (obj == null)
                return false;

            try
            {
                // For value types this is an unboxing cast, so T must match the stored type
                // exactly: asking for int when the value is a boxed double throws, gets logged and
                // gives false.
                value = (T) obj;
                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("LuaAppConfig: Path '{0}'. {1}", path, e.Message);
                return false;
            }
        }

        public static void Dispose()
        {
            if (LuaHelper == null)
                return;

            LuaHelper.Dispose();
            LuaHelper = null;
        }
    }
}
