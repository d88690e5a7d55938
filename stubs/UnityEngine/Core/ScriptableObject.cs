// Stand-in for the Unity engine: ScriptableObject, a script-held asset. CreateInstance sends Awake
// and OnEnable; Destroy sends OnDisable and OnDestroy.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        internal static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.SendCreated();
            return instance;
        }

        internal void SendCreated()
        {
            Messages.Send(this, "Awake");
            Messages.Send(this, "OnEnable");
        }

        internal void SendDestroyed()
        {
            Messages.Send(this, "OnDisable");
            Messages.Send(this, "OnDestroy");
        }
    }
}
