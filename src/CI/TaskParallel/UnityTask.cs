/*
 * Generic task that runs a function and stores its return value in Result, chaining follow-up work
 * through the inherited _continuation field. Each ContinueWith or ContinueOnUIThread call
 * overwrites that field, so only the most recently registered continuation is kept.
 */
using System;
using CI.TaskParallel.Core;

namespace CI.TaskParallel
{
    public class UnityTask<TResult> : UnityTask
    {
        public UnityTask(Func<TResult> function)
        {
            Action action = () =>
            {
                try
                {
                    this.Result = function();
                }
                catch
                {
                    // The exception is swallowed: Result keeps its default value and only State
                    // records the fault.
                    this.State = UnityTaskState.Faulted;
                }
            };
            
            Initialise(action);
        }
        
        public TResult Result { get; set; }
        
        public UnityTask ContinueWith(Action<UnityTask<TResult>> action)
        {
            Action act = () =>
            {
                action(this);
            };
            var task = new UnityTask(act);
            _continuation = task;
            return task;
        }

        public UnityTask<NewTResult> ContinueWith<NewTResult>(Func<UnityTask<TResult>, NewTResult> function)
        {
            // The continuation receives this task itself, so it reads Result and State rather than
            // a bare value.
            var task = new UnityTask<NewTResult>(() => function(this));
            _continuation = task;
            return task;
        }

        public void ContinueOnUIThread(Action<UnityTask<TResult>> action)
        {
            Action act = () =>
            {
                action(this);
            };
            _continuation = new UnityUITask(act);
        }
    }
}
