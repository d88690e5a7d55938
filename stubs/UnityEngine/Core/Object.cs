// Stand-in for the Unity engine: UnityEngine.Object with its identity, name, null semantics
// (a destroyed object compares equal to null and converts to false), Destroy and Instantiate.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class Object
    {
        static int s_NextInstanceId;

        readonly int m_InstanceID;
        string m_Name = "";
        internal bool m_Destroyed;
        internal bool m_DestroyPending;

        public Object()
        {
            m_InstanceID = System.Threading.Interlocked.Decrement(ref s_NextInstanceId);
        }

        public string name
        {
            get
            {
                var component = this as Component;
                return component != null && component.m_GameObject != null ? component.m_GameObject.name : m_Name;
            }
            set
            {
                var component = this as Component;
                if (component != null && component.m_GameObject != null)
                    component.m_GameObject.name = value;
                else
                    m_Name = value;
            }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return m_InstanceID;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            var obj = other as Object;
            if (other != null && ReferenceEquals(obj, null))
                return false;
            return Compare(this, obj);
        }

        public override int GetHashCode()
        {
            return m_InstanceID;
        }

        static bool IsAlive(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj.m_Destroyed;
        }

        static bool Compare(Object x, Object y)
        {
            bool xAlive = IsAlive(x), yAlive = IsAlive(y);
            if (!xAlive && !yAlive)
                return true;
            if (!xAlive || !yAlive)
                return false;
            return ReferenceEquals(x, y);
        }

        public static bool operator ==(Object x, Object y)
        {
            return Compare(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !Compare(x, y);
        }

        public static implicit operator bool(Object exists)
        {
            return IsAlive(exists);
        }

        // Destroys the object after the current frame's updates (EngineHost.Step runs the queue).
        public static void Destroy(Object obj)
        {
            if (!IsAlive(obj) || obj.m_DestroyPending)
                return;
            obj.m_DestroyPending = true;
            EngineHost.s_PendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsAlive(obj))
                return;
            EngineHost.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // Here a child GameObject or its component moves its whole root to the
            // DontDestroyOnLoad scene. Unity only acts on root GameObjects, or components on them,
            // and logs a warning otherwise.
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
                go.transform.root.gameObject.m_Scene = SceneManagement.SceneManager.DontDestroyOnLoadScene;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)CloneObject(original, null, true);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)CloneObject(original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)CloneObject(original, parent, worldPositionStays);
        }

        static Object CloneObject(Object original, Transform parent, bool worldPositionStays)
        {
            if (!IsAlive(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            var component = original as Component;
            var go = original as GameObject ?? component?.gameObject;
            if (go == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                ObjectCloner.CopySerializedFields(original, copy, new Dictionary<Object, Object>());
                copy.m_Name = original.name + "(Clone)";
                copy.hideFlags = original.hideFlags;
                if (copy is ScriptableObject so)
                    so.SendCreated();
                return copy;
            }
            var map = ObjectCloner.CloneTree(go, parent, worldPositionStays);
            return map[original];
        }
    }
}
