using UnityEngine.Events;

namespace ObleNia.Actions.Classes
{
    /// <summary>
    /// Base of the worker's actions. Start runs Execute; an instant action is then completed at
    /// once, any other one waits as Pending until Complete or Finish. Complete and a failed Finish
    /// raise OnFinish. Derived classes need a (tag, parameters) constructor, through which the
    /// Worker restores saved actions.
    /// </summary>
    public abstract class ActionBase : IAction
    {
        private class ActionEvent : UnityEvent<IAction>
        {
        }

        private readonly UnityEvent<IAction> _onFinish = new ActionEvent();

        public long Id { get; private set; }

        public UnityEvent<IAction> OnFinish { get { return _onFinish; } }

        public abstract bool IsInstant { get; }

        public abstract bool IsRecoverable { get; }

        public ActionState State { get; protected set; }

        public string Parameters { get; protected set; }

        public string Tag { get; protected set; }

        public void Start()
        {
            State = ActionState.Started;
            Execute();

            // Execute may already have finished the action.
            if (State != ActionState.Started)
                return;

            if (IsInstant)
                Complete();
            else
                State = ActionState.Pending;
        }

        public virtual void Complete()
        {
            State = ActionState.Completed;
            OnFinish.Invoke(this);
        }

        public void ApplyId(long id)
        {
            Id = id;
        }

        protected abstract void Execute();

        /// <summary>
        /// Ends the action from within: a success completes it, a failure marks it Failed.
        /// </summary>
        protected void Finish(bool success)
        {
            if (success)
            {
                Complete();
                return;
            }

            State = ActionState.Failed;
            OnFinish.Invoke(this);
        }
    }
}
