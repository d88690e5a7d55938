// Stand-in for the non-generic UnityTask of the task library of which src/CI/TaskParallel holds the
// rest: the action runs on its own thread, and RunOnUIThread hands actions to the engine's main
// thread through UnityDispatcher. Only the members the game calls.
using System;
using System.Threading;
using CI.TaskParallel.Core;
using UnityEngine;

namespace CI.TaskParallel
{
    public class UnityTask : IUnityTask
    {
        private static UnityDispatcher _dispatcher;

        protected IUnityTask _continuation;

        private UnityThread _thread;
        private int _state;

        protected UnityTask()
        {
        }

        public UnityTask(Action action)
        {
            Initialise(action);
        }

        public UnityTaskState State
        {
            get { return (UnityTaskState)Volatile.Read(ref _state); }
            set { Volatile.Write(ref _state, (int)value); }
        }

        // Creates the main-thread dispatcher; done once, at start.
        public static void InitialiseDispatcher()
        {
            if (_dispatcher == null)
                _dispatcher = new GameObject("UnityDispatcher").AddComponent<UnityDispatcher>();
        }

        // Queues the action for the main thread's next frame.
        public static void RunOnUIThread(Action action)
        {
            _dispatcher.Enqueue(action);
        }

        protected void Initialise(Action action)
        {
            State = UnityTaskState.Created;
            _thread = new UnityThread(() =>
            {
                try
                {
                    action();
                }
                catch
                {
                    State = UnityTaskState.Faulted;
                }

                // A task that faulted or was aborted meanwhile keeps that state, and its
                // continuation does not run.
                if (Interlocked.CompareExchange(ref _state, (int)UnityTaskState.Finished, (int)UnityTaskState.Running) != (int)UnityTaskState.Running)
                    return;
                if (_continuation != null)
                    _continuation.Start();
            });
        }

        public void Start()
        {
            State = UnityTaskState.Running;
            _thread.Start();
        }

        // Blocks until the thread has ended.
        public void Wait()
        {
            _thread.Join();
        }

        // .NET cannot stop a thread from outside: the task is marked Aborted at once, and whatever
        // its thread still does is ignored.
        public void Abort()
        {
            State = UnityTaskState.Aborted;
        }
    }
}
