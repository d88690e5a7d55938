using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;

namespace Game.Tests
{
    /// <summary>
    /// Runs a static test body in a fresh copy of the game, the engine stand-in, the host, these
    /// tests and NLua (whose delegates for Lua functions are built for one copy's types), as a new
    /// process of the game would: every static starts anew, so a body can boot, and a later body
    /// on the same folder is a restart.
    /// </summary>
    public static class Isolated
    {
        private static readonly string[] Fresh = { "Game", "UnityEngine", "host", "Game.Tests", "NLua" };

        public static void Run(Action body)
        {
            Invoke(body.Method);
        }

        public static void Run(Action<string> body, string argument)
        {
            Invoke(body.Method, argument);
        }

        private static void Invoke(MethodInfo method, params object[] args)
        {
            var context = new FreshContext();
            var type = context.LoadFromAssemblyName(typeof(Isolated).Assembly.GetName())
                .GetType(method.DeclaringType.FullName, true);
            var copy = type.GetMethod(method.Name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            // Lua's import_type resolves types by name: they must come from the fresh copy too.
            try
            {
                using (context.EnterContextualReflection())
                    copy.Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private sealed class FreshContext : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
            {
                return Array.IndexOf(Fresh, name.Name) >= 0
                    ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"))
                    : null;
            }
        }
    }
}
