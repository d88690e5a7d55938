// Stand-in for the Unity engine: UnityAction delegates and UnityEvent with up to three arguments.
// Listeners are called in the order they were added; game code subclasses the generic events.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    // Holds the listeners of one event; Invoke works on a copy, so a listener may add or remove
    // listeners while the event runs.
    [Serializable]
    public abstract class UnityEventBase
    {
        readonly List<Delegate> m_Listeners = new List<Delegate>();

        internal void Add(Delegate listener)
        {
            if (listener != null)
                m_Listeners.Add(listener);
        }

        internal void Remove(Delegate listener)
        {
            m_Listeners.RemoveAll(l => l.Equals(listener));
        }

        internal Delegate[] Listeners
        {
            get { return m_Listeners.ToArray(); }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }

        public void Invoke()
        {
            foreach (var listener in Listeners)
                ((UnityAction)listener)();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }

        public void Invoke(T0 arg0)
        {
            foreach (var listener in Listeners)
                ((UnityAction<T0>)listener)(arg0);
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (var listener in Listeners)
                ((UnityAction<T0, T1>)listener)(arg0, arg1);
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { Remove(call); }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (var listener in Listeners)
                ((UnityAction<T0, T1, T2>)listener)(arg0, arg1, arg2);
        }
    }
}
