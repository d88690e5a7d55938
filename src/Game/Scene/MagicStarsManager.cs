/*
 * Shows and hides configurable star particle effects on scene items, with each effect defined by
 * name in a Lua table called "magic_stars". The constructor reads that table once into a
 * case-insensitive dictionary of prefab names and optional Lua setup functions. Show creates a
 * particle from the named prefab with the item's transform, runs the entry's setup function on the
 * new particle and the item, and records the pair. Hide and Clear destroy recorded particles
 * through the shared particles group. Destroy runs Clear, then disposes the held Lua functions.
 */
using System;
using System.Collections.Generic;
using ObleNia;
using ObleNia.Scene.SceneItems;
using NLua;
using UnityEngine;

namespace Game.Scene
{
    public class MagicStarsManager : IMagicStarsManager
    {
        private readonly IParticlesGroup _particlesGroup;
        /// <summary>
        /// Holds at most one particle per scene item; an entry exists only while that item shows
        /// stars, added by Show and removed by InternalDeleteParticle.
        /// </summary>
        private readonly Dictionary<ObleNia.Scene.SceneItems.ISceneItem, GartevikParticle> _itemAssociations = 
            new Dictionary<ObleNia.Scene.SceneItems.ISceneItem, GartevikParticle>();
        /// <summary>
        /// Filled once by the constructor and emptied by Destroy; lookups ignore case, so "Sparkle"
        /// and "sparkle" resolve to the same entry.
        /// </summary>
        private readonly Dictionary<string, MagicStarsParameters> _magicStars = 
            new Dictionary<string, MagicStarsParameters>(StringComparer.OrdinalIgnoreCase);

        public MagicStarsManager(IParticlesGroup particlesGroup)
        {
            if (particlesGroup == null)
            {
                throw new ArgumentNullException("particlesGroup");
            }

            _particlesGroup = particlesGroup;

            // Because the table is read only here, every name later passed to Show must already be
            // in "magic_stars" when the manager is constructed.
            ReadMagicStarsLuaTable();
        }

        public void Show(ObleNia.Scene.SceneItems.ISceneItem item, string magicStarName)
        {
            if (!ValidateSceneItem(item))
            {
                return;
            }

            // A second Show on the same item logs an error and keeps the existing particle; call
            // Hide first to switch the item to another effect.
            if (_itemAssociations.ContainsKey(item))
            {
                Debug.LogErrorFormat("MagicStarsManager: Item '{0}\" already have magic stars.", item.Name);
                return;
            }

            MagicStarsParameters parameters;
            if (!TryGetMagicStarsParameters(magicStarName, out parameters))
            {
                return;
            }

            var particle = _particlesGroup.CreateParticle(parameters.prefabName, item.GameObject.transform, string.Empty, true);
            // An entry whose "setupFunc" was missing or not a function is still stored, so Show
            // still creates its particle and skips only this call.
            if (parameters.setupLuaFunction != null)
            {
                parameters.setupLuaFunction.Call(particle.Particle, item);
            }

            _itemAssociations.Add(item, particle);
        }
        
        public void Hide(ObleNia.Scene.SceneItems.ISceneItem item)
        {
            if (!ValidateSceneItem(item))
            {
                return;
            }

            // Passes true for unregisterAnimation, whereas Clear passes false; hiding an item that
            // has no stars does nothing, because InternalDeleteParticle acts only on recorded
            // items.
            InternalDeleteParticle(item, true);
        }

        public bool IsMagicStarsExist(ObleNia.Scene.SceneItems.ISceneItem item)
        {
            if (!ValidateSceneItem(item))
            {
                return false;
            }

            return _itemAssociations.ContainsKey(item);
        }

        public ICollection<ObleNia.Scene.SceneItems.ISceneItem> GetItemsWithMagicStars()
        {
            // Returns the dictionary's live key view rather than a copy, so it reflects later Show
            // and Hide calls, and changing the manager while enumerating it throws.
            return _itemAssociations.Keys;
        }

        public void Clear()
        {
            // Keys are copied first because InternalDeleteParticle removes entries, and removing
            // entries while enumerating the live key collection would throw.
            foreach (var item in _itemAssociations.Keys.ToList())
            {
                InternalDeleteParticle(item, false);
            }
        }

        public void Destroy()
        {
            // Particles are destroyed before the Lua functions are disposed; after Destroy every
            // Show logs "Can't found" because the configuration dictionary is empty.
            Clear();
            foreach (var parameters in _magicStars)
            {
                parameters.Value.Destroy();
            }
            _magicStars.Clear();
        }

        private void ReadMagicStarsLuaTable()
        {
            // The using block disposes the top-level table once reading ends; each stored
            // parameter set keeps only the prefab string and the function reference taken from its
            // entry.
            using (var magicStars = LuaAppConfig.LuaHelper.LuaObject["magic_stars"] as LuaTable)
            {
                if (magicStars == null)
                {
                    Debug.LogError("MagicStarsManager: Can't read magic stars lua table named \"magic_stars\".");
                    return;
                }

                foreach (KeyValuePair<object, object> magicStar in magicStars)
                {
                    var key = magicStar.Key as string;
                    if (string.IsNullOrEmpty(key))
                    {
                        Debug.LogError("MagicStarsManager: Incorrect key in lua table named \"magic_stars\".");
                        continue;
                    }

                    // Because the dictionary ignores case, two Lua keys that differ only in case
                    // count as duplicates; the first one enumerated is kept.
                    if (_magicStars.ContainsKey(key))
                    {
                        Debug.LogErrorFormat("MagicStarsManager: Dublicate key \"{0}\" exist in lua table named \"magic_stars\".",
                            key);
                        continue;
                    }

                    var value = magicStar.Value as LuaTable;
                    if (value == null)
                    {
                        Debug.LogError("MagicStarsManager: Incorrect value in lua table named \"magic_stars\".");
                        continue;
                    }

                    // Entries are stored even if MagicStarsParameters logged a bad "prefab" or
                    // "setupFunc"; those errors do not stop the entry being added.
                    _magicStars.Add(key, new MagicStarsParameters(value));
                }
            }
        }

        private bool TryGetMagicStarsParameters(string magicStarsName, out MagicStarsParameters parameters)
        {
            // A null name makes Dictionary.TryGetValue throw ArgumentNullException instead of
            // logging.
            if (!_magicStars.TryGetValue(magicStarsName, out parameters))
            {
                Debug.LogErrorFormat("MagicStarsManager: Can't found magic star named \"{0}\". Please look in lua table named \"magic_stars\".", magicStarsName);
                return false;
            }

            return true;
        }

        private bool ValidateSceneItem(ObleNia.Scene.SceneItems.ISceneItem item)
        {
            if (item == null)
            {
                Debug.LogError("MagicStarsManager: Provided scene item is null.");
                return false;
            }

            return true;
        }

        private void InternalDeleteParticle(ObleNia.Scene.SceneItems.ISceneItem item, bool unregisterAnimation)
        {
            GartevikParticle particle;
            if (_itemAssociations.TryGetValue(item, out particle))
            {
                // The entry is removed before the particle is destroyed, so the item counts as
                // having no stars even if DestroyParticle fails.
                _itemAssociations.Remove(item);
                _particlesGroup.DestroyParticle(particle, unregisterAnimation);
            }
        }

        private struct MagicStarsParameters
        {
            public readonly string prefabName;
            public readonly LuaFunction setupLuaFunction;
            public MagicStarsParameters(LuaTable table)
            {
                prefabName = table["prefab"] as string;
                if (string.IsNullOrEmpty(prefabName))
                {
                    Debug.LogError("MagicStarsManager: Incorrect \"prefab\" parameter. Please look in lua table named \"magic_stars\".");
                }

                setupLuaFunction = table["setupFunc"] as LuaFunction;
                if (setupLuaFunction == null)
                {
                    Debug.LogError("MagicStarsManager: Incorrect \"setupFunc\" parameter. Please look in lua table named \"magic_stars\".");
                }
            }

            public void Destroy()
            {
                if (setupLuaFunction != null)
                {
                    // Releases the Lua function reference; only Destroy calls this, after every
                    // particle has been removed.
                    setupLuaFunction.Dispose();
                }
            }
        }
    }
}
