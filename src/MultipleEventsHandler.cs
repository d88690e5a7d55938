using System;

/// <summary>
/// Allows to call one finish action after a number of events callbacks called.
/// </summary>
public class MultipleEventsHandler
{
    /// <summary>
    /// The handler adds no locking, so all its callbacks are expected on one thread.
    /// </summary>
    private readonly Action _finishAction;
    private int _callCount;

    /// <summary>
    /// Creates handler.
    /// </summary>
    /// <param name="finishAction">Action which is called when all events callbacks was called.</param>
    public MultipleEventsHandler(Action finishAction)
    {
        _finishAction = finishAction;
    }

    /// <summary>
    /// Adds event. Can return callback which should be called after the event occured.
    /// </summary>
    /// <param name="action">Optional action which which will be called after the event.</param>
    public Action AddEvent(Action action = null)
    {
        Action checkCounter = () =>
        {
            // The finish action runs every time the count reaches zero or below, so calling a
            // callback twice or adding events after finishing fires it again.
            if (--_callCount <= 0)
                _finishAction();
        };

        // The counter is raised when the callback is created, not when the event happens, so
        // finish cannot fire until every returned callback has run.
        ++_callCount;

        if (action == null)
            return checkCounter;

        return () =>
        {
            // The user action runs first, so its effects are in place when the finish action runs.
            action();
            checkCounter();
        };
    }

    /// <summary>
    /// Adds event. Can return callback which should be called after the event occured.
    /// </summary>
    /// <typeparam name="T">Type of callback argument.</typeparam>
    /// <param name="action">Optional action which which will be called after the event.</param>
    public Action<T> AddEvent<T>(Action<T> action = null)
    {
        Action<T> checkCounter = v =>
        {
            if (--_callCount <= 0)
                _finishAction();
        };

        ++_callCount;

        if (action == null)
            return checkCounter;

        return v =>
        {
            action(v);
            checkCounter(v);
        };
    }

    /// <summary>
    /// Calls finish action.
    /// </summary>
    public void InvokeFinishAction()
    {
        // This ignores the counter, so callbacks still pending can fire the finish action again
        // later.
        _finishAction();
    }
}
