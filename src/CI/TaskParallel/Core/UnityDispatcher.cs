/*
 * Runs actions on Unity's Update loop: any thread can queue work with Enqueue, and each frame the
 * queue is drained on the thread calling Update; the object survives scene loads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CI.TaskParallel.Core
{
    public class UnityDispatcher : MonoBehaviour
    {
        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly object _lock = new object();

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        public void Update()
        {
            lock(_lock)
            {
                // The lock is held while actions run, so other threads' Enqueue calls wait until
                // the queue is empty, and work queued by an action in this loop runs in the same
                // frame.
                while(_queue.Count > 0)
                {
                    _queue.Dequeue()();
                }
            }
        }

        public void Enqueue(Action action)
        {
            lock(_lock)
            {
                _queue.Enqueue(action);
            }
        }
    }
}
