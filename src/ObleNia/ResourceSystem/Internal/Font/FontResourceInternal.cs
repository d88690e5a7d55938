/*
 * Wraps a font resource together with its reference counter. Init builds both and records the
 * caller as the first reference under the same key.
 */
namespace ObleNia.ResourceSystem.Internal.Font
{
    using System;

    using UnityEngine;

    [Serializable]
    public class FontResourceInternal : ScriptableObject
    {
        [SerializeField] private FontResource _fontResource;

        [SerializeField] private RefCounter _refCounter;

        public void Init(string key, Font font, object recipient, bool asyncMode, float startLoadingTime)
        {
            // DontSave keeps these objects, which are created at runtime, out of scene and asset
            // saving.
            hideFlags = HideFlags.DontSave;
            _fontResource = CreateInstance<FontResource>();
            _fontResource.Init(key, font, asyncMode, startLoadingTime);
            _fontResource.hideFlags = HideFlags.DontSave;

            _refCounter = CreateInstance<RefCounter>();
            _refCounter.SetupLog("FontResManager");
            _refCounter.hideFlags = HideFlags.DontSave;
            // Registering the recipient here means a newly created font entry already counts its
            // first user.
            Refs.AddReference(recipient, key);
        }

        public FontResource Resource
        {
            get { return _fontResource; }
        }

        public RefCounter Refs
        {
            get { return _refCounter; }
        }
    }
}
