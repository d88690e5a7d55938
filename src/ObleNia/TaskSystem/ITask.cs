/*
 * Panel item that can be marked, optionally with a finish callback.
 */
using System;

namespace ObleNia.TaskSystem
{
    public interface ITask : IPanelItem
    {
        void SetMarked(Action finishAction = null);
        bool IsMarked { get; }
        void ResetToDefault();
    }
}
