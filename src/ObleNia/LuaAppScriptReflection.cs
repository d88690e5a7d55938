/*
 * Loads application.lua, calls its extern_OnInit once after loading and calls extern_OnUpdate on
 * each OnUpdate. LuaHelper exists even when the file is missing; it is null only before Initialize
 * and after Dispose, which is the case OnUpdate and callers check for.
 */
using System.IO;

namespace ObleNia
{
    public static class LuaAppScriptReflection
    {
        public static LuaScriptHelper LuaHelper { get; private set; }

        public static void Initialize()
        {
            LuaHelper = new LuaScriptHelper();

            string path = Path.Combine(ExtDataUpdater.LuaScriptsPath, "application.lua");
            if (File.Exists(path))
            {
                LuaHelper.LoadScript(path);
                LuaHelper.CallFunction("extern_OnInit");
            }
            else
            {
                UnityEngine.Debug.LogWarning("Script 'application.lua' not found.");
            }
        }

        public static void OnUpdate()
        {
            if (LuaHelper != null)
                LuaHelper.CallFunction("extern_OnUpdate");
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
