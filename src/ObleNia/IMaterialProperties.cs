namespace ObleNia
{
    public interface IMaterialProperties
    {
        float HighlightIntensity { get; set; }

        /// <summary>
        /// Uses GartevikBlendMode, not BlendMode.
        /// </summary>
        GartevikBlendMode Blend { get; set; }

        bool EffectGrayscale { get; set; }
    }
}
