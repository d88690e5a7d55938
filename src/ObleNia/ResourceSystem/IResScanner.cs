/*
 * Fluent scanner: it registers handlers per MonoBehaviour type, then scans the children of root
 * components.
 */
using System;
using UnityEngine;

namespace ObleNia.ResourceSystem
{
    public interface IResScanner
    {
        IResScanner AddTypeHandler<T>(Action<T> action) where T:MonoBehaviour;
        void ScanChilds(params Component[] rootObjects);
    }
}
