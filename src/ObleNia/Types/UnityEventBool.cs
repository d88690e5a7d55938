using System;
using UnityEngine;
using UnityEngine.Events;

namespace ObleNia.Types
{
    /// <summary>
    ///     New type for Boolean UnityEvent object
    /// </summary>
    [Serializable]
    public class UnityEventBool : UnityEvent<bool>
    {}
}
