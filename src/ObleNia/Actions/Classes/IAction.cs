/*
 * Declares an action contract with a five-value lifecycle state, an id handed in later through
 * ApplyId, and a UnityEvent that passes the finished action itself.
 */
using UnityEngine.Events;

namespace ObleNia.Actions.Classes
{

    public enum ActionState
    {
        None,

        Started,

        Pending,

        Completed,

        Failed
    }

    public interface IAction 
    {
        long Id { get; }

        UnityEvent<IAction> OnFinish { get; }

        bool IsInstant { get; }

        bool IsRecoverable { get;  }

        ActionState State { get; }

        string Parameters { get; }

        string Tag { get; }

        void Start();

        void Complete();

        void ApplyId(long id);
    }
}
