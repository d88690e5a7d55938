/*
 * Attaches to a method parameter a static, parameterless method that returns candidate strings for
 * that argument. The constructor looks the method up by name on the given type. If no such method
 * exists it logs an error and GetACList stays null. Otherwise it binds the method as an
 * ACDelegate, and if the signature doesn't fit it logs the binding error instead.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[AttributeUsage(AttributeTargets.Parameter)]
public class DCAutoComplete : Attribute
{
    public DCAutoComplete(Type classType, string methodName)
    {
        MethodInfo mi = classType.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
        if (mi == null)
        {
            Debug.LogError(string.Format("DarkConsole: Error with 'DCAutoComplete' attribute: static method with name '{0}' is not found it the class '{1}'!", methodName, classType));
            return;
        }

        try
        {
            GetACList = (ACDelegate)Delegate.CreateDelegate(typeof(ACDelegate), mi);
        }
        catch (Exception ex)
        {
            Debug.LogError(string.Format("DarkConsole: Method '{0}.{1}' has wrong signature. Must be 'static IEnumerable<string> {1}()'.\nError message: {2}", classType, methodName, ex.Message));
        }
    }

    public ACDelegate GetACList { get; private set; }

    public delegate IEnumerable<string> ACDelegate();
}
