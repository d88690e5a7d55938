/*
 * Uses the same material handling as its base class but replaces the blend factor map, so both
 * modes scale the source colour by its own alpha: SrcAlpha with OneMinusSrcAlpha for Normal, and
 * SrcAlpha with One for Additive.
 */
using UnityEngine.Rendering;

namespace ObleNia
{
    public class VideoMaterialExtension : MaterialExtension
    {
        public VideoMaterialExtension(Ref<UnityEngine.Material> materialRef, Ref<float> highlightIntensity, Ref<GartevikBlendMode> blendMode, Ref<bool> effectGrayscale) : base(materialRef, highlightIntensity, blendMode, effectGrayscale)
        {
            // The map is assigned after the base constructor, which applies nothing, so the base
            // map is never used.
            this.blendModesMap = new System.Collections.Generic.Dictionary<GartevikBlendMode, UnityEngine.Rendering.BlendMode[]>
            {
                {GartevikBlendMode.Normal, new[] {UnityEngine.Rendering.BlendMode.SrcAlpha, UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha}},
                {GartevikBlendMode.Additive, new[] {UnityEngine.Rendering.BlendMode.SrcAlpha, UnityEngine.Rendering.BlendMode.One}}
            };
        }
    }
}
