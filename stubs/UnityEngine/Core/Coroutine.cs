// Stand-in for the Unity engine: coroutines and what they yield. A coroutine runs at once up to its
// first yield; EngineHost.Step resumes it after Update (null, WaitForSeconds, a Coroutine, an
// AsyncOperation, anything else) or at the end of the frame (WaitForEndOfFrame). A yielded
// IEnumerator (CustomYieldInstruction, WaitWhile included) runs nested until it ends.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;

        public WaitWhile(Func<bool> predicate)
        {
            m_Predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return m_Predicate(); }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        bool m_IsDone;

        // Virtual in this stand-in, so an operation can report the state of the work it stands for.
        public virtual bool isDone
        {
            get { return m_IsDone; }
        }

        public virtual float progress
        {
            get { return m_IsDone ? 1f : 0f; }
        }

        // Engine side: report completion.
        internal void SetDone()
        {
            m_IsDone = true;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        object m_Wait;
        int m_ResumeFrame;
        float m_ResumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_Stack.Push(routine);
        }

        internal bool WaitsForEndOfFrame
        {
            get { return !m_Done && m_Wait is WaitForEndOfFrame; }
        }

        internal void Stop()
        {
            m_Done = true;
        }

        // Whether the coroutine may go on in this frame's resume point after Update.
        internal bool IsReady()
        {
            if (m_Done || m_Wait is WaitForEndOfFrame || Time.frameCount < m_ResumeFrame)
                return false;
            if (m_Wait is WaitForSeconds)
                return Time.time >= m_ResumeTime;
            var coroutine = m_Wait as Coroutine;
            if (coroutine != null)
                return coroutine.m_Done;
            var operation = m_Wait as AsyncOperation;
            if (operation != null)
                return operation.isDone;
            return true;
        }

        // Runs the routine until it yields something to wait for, or ends.
        internal void Advance()
        {
            while (!m_Done)
            {
                var top = m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, m_Owner);
                    m_Done = true;
                    return;
                }
                if (m_Done)
                    return;
                if (!moved)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0)
                        m_Done = true;
                    continue;
                }
                var yielded = top.Current;
                var nested = yielded as IEnumerator;
                if (nested != null)
                {
                    m_Stack.Push(nested);
                    continue;
                }
                m_Wait = yielded;
                m_ResumeFrame = Time.frameCount + 1;
                var seconds = yielded as WaitForSeconds;
                if (seconds != null)
                    m_ResumeTime = Time.time + seconds.m_Seconds;
                return;
            }
        }
    }
}
