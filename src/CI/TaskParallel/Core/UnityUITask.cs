/*
 * Task whose Start creates no thread of its own but hands its stored action to
 * UnityTask.RunOnUIThread.
 */
using System;
using CI.TaskParallel.Core;

namespace CI.TaskParallel.Core
{
    public class UnityUITask : IUnityTask
    {
        private Action _action;
        
        public UnityUITask(Action action)
        {
            _action = action;
        }
        
        public void Start()
        {
            UnityTask.RunOnUIThread(_action);
        }
    }
}
