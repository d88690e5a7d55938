/*
 * Two-value blend mode set through the Blend property of material properties.
 */
using UnityEngine;

namespace ObleNia
{
    public enum GartevikBlendMode {
        Normal,

        Additive,
    }
}
