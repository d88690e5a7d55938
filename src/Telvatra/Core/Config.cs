using UnityEngine;

namespace Telvatra.Core
{
    /// <summary>
    /// The framework's settings asset, loaded from Resources as "TelvatraConfig" at the start and
    /// handed to TelvatraManager, the analytics providers and the ad provider.
    /// </summary>
    public class Config : ScriptableObject
    {
    }
}
