/*
 * Keeps a material slot, reached through Ref wrappers, in step with three visual settings:
 * highlight intensity, blend mode and a grayscale shader keyword. Apply records the default
 * material and pushes all three settings, while each property setter stores its value and then
 * pushes only that setting. While every setting is neutral (highlight 0 or below, Normal blend,
 * grayscale off), the slot holds the default material. Otherwise it holds a copy of the default,
 * created once per default material and cached. OnMaterialChanged fires whenever the slot is
 * swapped, and Destroy releases the cached copies.
 */
using System;
using System.Collections.Generic;
using ObleNia.ResourceSystem;
using UnityEngine;
using UnityEngine.Rendering;

namespace ObleNia
{
    public class MaterialExtension : IMaterialExtension, IMaterialProperties
    {
        protected readonly Ref<float> highlightIntensity;
        protected readonly Ref<GartevikBlendMode> blendMode;
        protected readonly Ref<Material> material;
        protected readonly Ref<bool> effectGrayscale;

        /// <summary>
        /// Maps each blend mode to its source and destination blend factors, in that order. A
        /// subclass may replace the map in its constructor. ApplyBlendMode rejects any mode missing
        /// from the map.
        /// </summary>
        protected Dictionary<GartevikBlendMode, UnityEngine.Rendering.BlendMode[]> blendModesMap;
        private Material _defaultMaterial;
        /// <summary>
        /// Custom copies are keyed by the instance ID of the default material they were cloned
        /// from. A later Apply with a different default therefore gets its own copy, and earlier
        /// copies stay cached until Destroy.
        /// </summary>
        private Dictionary<int, Material> _cachedMaterials;

        public MaterialExtension(Ref<Material> materialRef, Ref<float> highlightIntensity, Ref<GartevikBlendMode> blendMode, Ref<bool> effectGrayscale)
        {
            blendModesMap = new Dictionary<GartevikBlendMode, UnityEngine.Rendering.BlendMode[]>
            {
                {GartevikBlendMode.Normal, new[] {UnityEngine.Rendering.BlendMode.One, UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha}},
                {GartevikBlendMode.Additive, new[] {UnityEngine.Rendering.BlendMode.One, UnityEngine.Rendering.BlendMode.One}}
            };
            this.material = materialRef;
            this.highlightIntensity = highlightIntensity;
            this.blendMode = blendMode;
            this.effectGrayscale = effectGrayscale;
        }

        #region IMaterialProperties
        public float HighlightIntensity
        {
            get { return highlightIntensity.Value; }

            set
            {
                // The value is stored before it is applied because CreateCustomMaterial, through
                // UseCustomMaterial, reads every setting back from the Refs.
                highlightIntensity.Value = value;
                ApplyHighlight(value);
            }
        }

        public GartevikBlendMode Blend
        {
            get { return blendMode.Value; }

            set
            {
                blendMode.Value = value;
                ApplyBlendMode(value);
            }
        }

        public bool EffectGrayscale
        {
            get { return effectGrayscale.Value; }

            set
            {
                effectGrayscale.Value = value;
                ApplyEffectGrayscale(value);
            }
        }
        #endregion

        /// <summary>
        /// Clearing the callback stops any later slot swap from notifying the former listener.
        /// </summary>
        public void Destroy()
        {
            DestroyCustomMaterials();
            _defaultMaterial = null;
            OnMaterialChanged = null;
        }

        public void Apply(Material defaultMaterial)
        {
            // Until this runs, every Apply* method returns early, so properties set before Apply
            // only store their values.
            _defaultMaterial = defaultMaterial;
            // Only the first of these three calls can swap the slot; the next two find the right
            // material already in place and raise no further OnMaterialChanged.
            ApplyHighlight(HighlightIntensity);
            ApplyBlendMode(Blend);
            ApplyEffectGrayscale(EffectGrayscale);
        }

        public Action<Material> OnMaterialChanged { get; set; }

        /// <summary>
        /// Example: highlight 0, Normal blend and grayscale off give false, so the default material
        /// is used; raising only the highlight to 0.5 makes this true.
        /// </summary>
        protected bool UseCustomMaterial { get { return this.HighlightIntensity > 0 || this.Blend != GartevikBlendMode.Normal || this.EffectGrayscale; } }

        protected void ApplyHighlight(float highlight)
        {
            if (_defaultMaterial == null)
                return;

            // Create custom material
            if (CreateCustomMaterial())
                material.Value.SetFloat(ShaderUtils.HighlightId, highlight);
        }

        protected void ApplyBlendMode(GartevikBlendMode blend)
        {
            if (_defaultMaterial == null)
                return;

            // When every setting is neutral, the slot has just been set back to the default, and
            // its blend factors are left untouched.
            if (!CreateCustomMaterial())
                return;

            UnityEngine.Rendering.BlendMode[] bm;
            // An unmapped mode returns here after the custom copy is already in the slot.
            if (!blendModesMap.TryGetValue(blend, out bm))
            {
                Debug.LogWarningFormat("MaterialExtension: Blend mode {0} not supported.", blend);

                return;
            }

            material.Value.SetInt(ShaderUtils.BlendSrcFactorId, (int)bm[0]);
            material.Value.SetInt(ShaderUtils.BlendDstFactorId, (int)bm[1]);
        }

        protected void ApplyEffectGrayscale(bool effectGrayscaleParam)
        {
            if (_defaultMaterial == null)
                return;

            // Create custom material
            if (CreateCustomMaterial())
            {
                if (effectGrayscaleParam)
                    material.Value.EnableKeyword("EFFECT_GRAYSCALE");
                else
                    material.Value.DisableKeyword("EFFECT_GRAYSCALE");
            }
        }

        /// <summary>
        /// Returns true only when the slot now holds the custom copy, so callers may write settings
        /// to it. False means the default is in the slot, and callers then write nothing, which
        /// leaves the default material unchanged.
        /// </summary>
        private bool CreateCustomMaterial()
        {
            if (!UseCustomMaterial)
            {
                // Set default material
                if (material.Value != _defaultMaterial)
                {
                    material.Value = _defaultMaterial;

                    if (OnMaterialChanged != null)
                        OnMaterialChanged(material.Value);
                }

                return false;
            }

            if (_cachedMaterials == null)
                _cachedMaterials = new Dictionary<int, Material>(1);

            Material cachedMaterial;
            int defaultMaterialInstanceId = _defaultMaterial.GetInstanceID();

            // A copy is cloned from the default on first need and marked DontSave so that Unity
            // does not save it with the scene.
            if (!_cachedMaterials.TryGetValue(defaultMaterialInstanceId, out cachedMaterial))
            {
                // Create custom material
                cachedMaterial = new Material(_defaultMaterial)
                {
                    hideFlags = HideFlags.DontSave,
                    name = "Custom"
                };

                _cachedMaterials.Add(defaultMaterialInstanceId, cachedMaterial);
            }

            // The comparison keeps OnMaterialChanged from firing when the copy is already in the
            // slot.
            if (material.Value != cachedMaterial)
            {
                material.Value = cachedMaterial;

                if (OnMaterialChanged != null)
                    OnMaterialChanged(material.Value);
            }

            return true;
        }

        private void DestroyCustomMaterials()
        {
            if (_cachedMaterials != null)
            {
                foreach (var kvp in _cachedMaterials)
                {
                    // The slot is cleared before the copy is destroyed so that it never refers to
                    // a destroyed material. The first check uses Unity's implicit bool, which is
                    // false for null or destroyed objects.
                    if (material.Value && material.Value == kvp.Value)
                        material.Value = null;

                    ResourceHelper.Destroy(kvp.Value);
                }

                _cachedMaterials.Clear();
            }
        }
    }
}
