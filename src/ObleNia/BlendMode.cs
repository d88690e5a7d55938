using UnityEngine;

namespace ObleNia
{
    /// <summary>
    /// Not the type IMaterialProperties.Blend takes; that is GartevikBlendMode, and values need a
    /// cast to move between the two.
    /// </summary>
    public enum BlendMode {
        Normal,
        SoftAdditive,
    }
}
