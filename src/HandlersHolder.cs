/*
 * Keeps one process-wide registry that maps names to delegates, so code can register a callback
 * under a name and other code can invoke it later by that name without holding a reference to it.
 * Callers must invoke with the CallAction overload whose argument types match the registered
 * delegate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HandlersHolder
{
    private static HandlersHolder _instance;

    /// <summary>
    /// Names are compared with the default case-sensitive string comparer; 32 is only the initial
    /// capacity.
    /// </summary>
    private readonly Dictionary<string, Delegate> _handlers = new Dictionary<string, Delegate>(32);

    private HandlersHolder() { }

    public static HandlersHolder Instance
    {
        // Creates the registry on first access; the static field is the only shared state.
        get { return _instance ?? (_instance = new HandlersHolder()); }
    }

    public void AddHandler(string handlerName, Delegate handlerDelegate)
    {
        // A duplicate name keeps the first delegate and only logs an error, so replacing a handler
        // requires RemoveHandler first.
        if (_handlers.ContainsKey(handlerName))
        {
            Debug.LogError("Handler with name '" + handlerName + "' already exists!");
            return;
        }

        _handlers.Add(handlerName, handlerDelegate);
    }

    public void RemoveHandler(string handlerName)
    {
        if (!_handlers.ContainsKey(handlerName))
        {
            Debug.LogError("Handler with name '" + handlerName + "' is not exists!");
            return;
        }

        _handlers.Remove(handlerName);
    }

    public bool CallAction(string handlerName)
    {
        // An unknown name returns false without logging; if the stored delegate is not exactly an
        // Action, the cast throws InvalidCastException.
        if (!_handlers.ContainsKey(handlerName)) { return false; }

        ((Action)(_handlers[handlerName]))();

        return true;
    }

    public bool CallAction<T>(string handlerName, T arg)
    {
        if (!_handlers.ContainsKey(handlerName)) { return false; }

        ((Action<T>)(_handlers[handlerName]))(arg);

        return true;
    }

    public bool CallAction<T1, T2>(string handlerName, T1 arg1, T2 arg2)
    {
        if (!_handlers.ContainsKey(handlerName)) { return false; }

        ((Action<T1, T2>)(_handlers[handlerName]))(arg1, arg2);

        return true;
    }
}
