using System;
using UnityEngine;
using UnityEngine.Events;

namespace ObleNia.Types
{
    /// <summary>
    ///     New type for String UnityEvent object
    /// </summary>
    [Serializable]
    public class UnityEventString : UnityEvent<string>
    {}
}
