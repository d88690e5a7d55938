// Stand-in for the Unity engine: sends the engine's messages (Awake, OnEnable, Start, Update, ...)
// to scripts by reflection on their own public or non-public methods, as the engine does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Dictionary<(Type, string), MethodInfo> s_Cache = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo Find(Type type, string name, Type argType)
        {
            var key = (type, name);
            MethodInfo method;
            if (s_Cache.TryGetValue(key, out method))
                return method;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(Flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                        continue;
                    var ps = m.GetParameters();
                    if (argType == null ? ps.Length == 0 : ps.Length == 1 && ps[0].ParameterType == argType)
                    {
                        method = m;
                        break;
                    }
                }
                if (method != null)
                    break;
            }
            s_Cache[key] = method;
            return method;
        }

        // Invokes the message if the target declares it; an exception is logged, as the engine does.
        public static void Send(Object target, string name)
        {
            Invoke(target, Find(target.GetType(), name, null), null);
        }

        public static void Send(Object target, string name, bool arg)
        {
            Invoke(target, Find(target.GetType(), name, typeof(bool)), new object[] { arg });
        }

        static void Invoke(Object target, MethodInfo method, object[] args)
        {
            if (method == null)
                return;
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
            }
        }
    }
}
