using UnityEngine;

namespace ObleNia
{
    /// <summary>
    /// Ids of the properties of the game's sprite shaders that MaterialExtension writes.
    /// </summary>
    public static class ShaderUtils
    {
        public static readonly int HighlightId = Shader.PropertyToID("_Highlight");
        public static readonly int BlendSrcFactorId = Shader.PropertyToID("_SrcBlend");
        public static readonly int BlendDstFactorId = Shader.PropertyToID("_DstBlend");
    }
}
