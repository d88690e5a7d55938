/*
 * Material properties applied onto a default material, with a callback that receives the changed
 * Material.
 */
using System;
using UnityEngine;

namespace ObleNia
{
    public interface IMaterialExtension: IMaterialProperties
    {
        void Apply(Material defaultMaterial);

        Action<Material> OnMaterialChanged { get; set; }

        void Destroy();
    }
}
