/*
 * Pairs a sprite resource, built from a composite key and a base path, with its reference counter.
 * Init may run only once, and both members are null before it runs.
 */
namespace ObleNia.ResourceSystem
{
    using System;

    using Internal;

    using UnityEngine;

    [Serializable]
    public class SpriteResourceInternal : ScriptableObject
    {
        [SerializeField] private SpriteResource _spriteResource;

        [SerializeField] private RefCounter _refCounter;


        public void Init(ICompositeKey compositeKey, string basePath, string loggerName)
        {
            if (_refCounter != null)
            {
                throw new ApplicationException("SpriteResource should be initialized only once.");
            }

            hideFlags = HideFlags.DontSave;
            _spriteResource = CreateInstance<SpriteResource>();
            // The resource is initialised with the type Sprite for every key passed in.
            _spriteResource.Init(compositeKey, basePath, ResourceType.Sprite);
            _spriteResource.hideFlags = HideFlags.DontSave;

            // The counter is created last, and its presence is what the guard above checks on a
            // second call.
            _refCounter = CreateInstance<RefCounter>();
            _refCounter.hideFlags = HideFlags.DontSave;
            _refCounter.SetupLog(loggerName);
        }

        public SpriteResource Resource
        {
            get { return _spriteResource; }
        }

        public RefCounter Refs
        {
            get { return _refCounter; }
        }
    }
}
