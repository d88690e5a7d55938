// Stand-in for the Unity engine: the bridge to Java on Android. No Java runs here: a static field
// of object type reads as an object with nothing behind it, and every call returns the default.
using System;

#pragma warning disable CS8981 // jvalue keeps the engine's lower-case name

namespace UnityEngine
{
    public struct jvalue
    {
        public bool z;
        public int i;
        public IntPtr l;
    }

    public class AndroidJavaObject : IDisposable
    {
        internal AndroidJavaObject()
        {
        }

        public void Call(string methodName, params object[] args)
        {
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return default(ReturnType);
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            if (typeof(FieldType) == typeof(AndroidJavaObject))
                return (FieldType)(object)new AndroidJavaObject();
            return default(FieldType);
        }

        public IntPtr GetRawClass()
        {
            return IntPtr.Zero;
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
        }
    }

    public static class AndroidJNI
    {
        public static IntPtr GetStaticMethodID(IntPtr clazz, string name, string sig)
        {
            return IntPtr.Zero;
        }

        public static bool CallStaticBooleanMethod(IntPtr clazz, IntPtr methodID, jvalue[] args)
        {
            return false;
        }
    }

    public static class AndroidJNIHelper
    {
        // Java objects have no reference here, so they pass as a null reference.
        public static jvalue[] CreateJNIArgArray(object[] args)
        {
            var result = new jvalue[args.Length];
            for (int n = 0; n < args.Length; n++)
            {
                if (args[n] is bool)
                    result[n].z = (bool)args[n];
                else if (args[n] is int)
                    result[n].i = (int)args[n];
            }
            return result;
        }
    }
}
