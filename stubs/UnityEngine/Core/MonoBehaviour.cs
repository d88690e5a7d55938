// Stand-in for the Unity engine: MonoBehaviour, the base of scripts. It receives Awake/OnEnable
// when its GameObject is active, Start before its first Update, Update/LateUpdate each frame
// (EngineHost.Step), OnDisable/OnDestroy, and runs coroutines.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_EnabledDelivered;

        /// <summary>
        /// Creating a script with new gives no warning in this stub, unlike Unity, which logs one.
        /// </summary>
        public MonoBehaviour()
        {
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("Coroutine routine is null");
                return null;
            }
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogErrorFormat("Coroutine couldn't be started because the game object '{0}' is inactive!", name);
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            EngineHost.s_Coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var coroutine in EngineHost.s_Coroutines)
                if (coroutine.m_Owner == this && coroutine.m_Routine == routine)
                    coroutine.Stop();
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_Owner == this)
                routine.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (var coroutine in EngineHost.s_Coroutines)
                if (coroutine.m_Owner == this)
                    coroutine.Stop();
        }

        internal override void OnHierarchyActivated()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                EngineHost.s_Behaviours.Add(this);
                Messages.Send(this, "Awake");
            }
            DeliverEnable();
        }

        internal override void OnHierarchyDeactivated()
        {
            DeliverDisable();
            StopAllCoroutines();
        }

        internal override void OnEnabledChanged()
        {
            if (!m_Awoken || m_Destroyed || !m_GameObject.activeInHierarchy)
                return;
            if (enabled)
                DeliverEnable();
            else
                DeliverDisable();
        }

        internal override void OnComponentDestroyed()
        {
            DeliverDisable();
            StopAllCoroutines();
            if (m_Awoken)
                Messages.Send(this, "OnDestroy");
            EngineHost.s_Behaviours.Remove(this);
        }

        void DeliverEnable()
        {
            if (m_EnabledDelivered || !enabled || m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
                return;
            m_EnabledDelivered = true;
            Messages.Send(this, "OnEnable");
        }

        void DeliverDisable()
        {
            if (!m_EnabledDelivered)
                return;
            m_EnabledDelivered = false;
            Messages.Send(this, "OnDisable");
        }
    }
}
