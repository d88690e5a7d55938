using ObleNia.ResourceSystem;
using ObleNia.ResourceSystem.Internal;
using UnityEngine;
using UnityEngine.UI;

namespace ObleNia.UI
{
    /// <summary>
    /// GartevikImage component.
    /// </summary>
    [AddComponentMenu("UI/Gartevik/GartevikImage")]
    [ExecuteInEditMode]
    public partial class GartevikImage : Image, IGartevikGraph, IMaterialProperties
    {
        /// <summary>
        /// The _sprite name.
        /// </summary>
        [SerializeField]
        string _spriteName;

        /// <summary>
        /// The _group name.
        /// </summary>
        [SerializeField]
        string _groupName;

        /// <summary>
        /// The _resource type.
        /// </summary>
        [SerializeField]
        ResourceType _resourceType = ResourceType.UISprite;


        /// <summary>
        /// The _highlight intensity.
        /// </summary>
        [SerializeField]
        float _highlightIntensity;

        /// <summary>
        /// The _blend mode.
        /// </summary>
        [SerializeField]
        GartevikBlendMode _blendMode;
        /// <summary>
        /// The effect grayscale.
        /// </summary>
        [SerializeField]
        bool _effectGrayscale;

        /// <summary>
        /// The _loaded sprite.
        /// </summary>
        LoadedSprite _loadedSprite;
        /// <summary>
        /// The material extension.
        /// </summary>
        IMaterialExtension _materialExtension;

        /// <summary>
        /// The _is dirty.
        /// </summary>
        bool _isDirty = true;

        /// <summary>
        /// GartevikImage.HighlightIntensity
        /// </summary>
        public float HighlightIntensity
        {
            get { return MaterialExtension.HighlightIntensity; }
            set { MaterialExtension.HighlightIntensity = value; }
        }

        /// <summary>
        /// GartevikImage.BlendMode
        /// </summary>
        public GartevikBlendMode Blend
        {
            get { return MaterialExtension.Blend; }
            set { MaterialExtension.Blend = value; }
        }

        public bool EffectGrayscale
        {
            get { return MaterialExtension.EffectGrayscale; }
            set { MaterialExtension.EffectGrayscale = value; }
        }

        public void SetDirty()
        {
            _isDirty = true;
        }

        /// <summary>
        /// Gets or sets the loaded sprite.
        /// </summary>
        /// <value>
        /// The loaded sprite.
        /// </value>
        public LoadedSprite LoadedSprite
        {
            get { return _loadedSprite; }
            set
            {
                _loadedSprite = value;

                // A null value keeps the stored sprite name, group and type, so
                // ApplySpriteInternal clears the image only if those are empty or the lookup
                // fails.
                if (_loadedSprite != null)
                {
                    _spriteName = _loadedSprite.sprite.name;
                    _groupName = _loadedSprite.groupName;
                    _resourceType = _loadedSprite.type;
                }

                // The given sprite is used directly instead of a lookup in the resource managers.
                ApplySpriteInternal(_loadedSprite, true);
            }
        }

        /// <summary>
        /// Gets or sets the sprite.
        /// </summary>
        /// <value>
        /// The sprite.
        /// </value>
        public string Sprite
        {
            get { return _spriteName; }
            set
            {
                _spriteName = value;
                ApplySprite();
            }
        }

        public void SetSprite(string spriteName, string groupName = null, ResourceType resourceType = ResourceType.Sprite)
        {
            // An unchanged request is skipped only while a sprite is already shown, so it still
            // retries after an earlier failed load.
            if (string.Equals(_spriteName, spriteName) && string.Equals(_groupName, groupName) && _resourceType == resourceType && sprite != null)
            {
                return;
            }

            _resourceType = resourceType;

            // For single sprites the name is a composite key carrying the group; an invalid key
            // leaves both names null, and the image is cleared.
            if (resourceType == ResourceType.Sprite)
            {
                _spriteName = null;
                _groupName = null;

                var key = new CompositeKey(spriteName);

                if (key.Valid)
                {
                    _spriteName = key.ResourceName;
                    _groupName = key.GroupName;
                }
            }
            else
            {
                _spriteName = spriteName;
                _groupName = groupName;
            }

            ApplySprite();
        }

        /// <summary>
        /// Gets the group.
        /// </summary>
        /// <value>
        /// The group.
        /// </value>
        public string Group
        {
            get { return _groupName; }
        }

        /// <summary>
        /// Gets the type of the res.
        /// </summary>
        /// <value>
        /// The type of the res.
        /// </value>
        public ResourceType ResType
        {
            get { return _resourceType; }
        }

        /// <summary>
        /// Sets the name of the sprite.
        /// </summary>
        /// <param name='spriteName'>
        /// Sprite name.
        /// </param>
        public void SetSpriteName(string spriteName)
        {
            // SetSpriteName, SetGroupName and SetResType change no display and do not mark the
            // image dirty; call ApplySprite afterwards.
            _spriteName = spriteName;
        }

        /// <summary>
        /// Sets the name of the group.
        /// </summary>
        /// <param name='groupName'>
        /// Group name.
        /// </param>
        public void SetGroupName(string groupName)
        {
            _groupName = groupName;
        }

        /// <summary>
        /// Sets the type of the res.
        /// </summary>
        /// <param name='resType'>
        /// Res type.
        /// </param>
        public void SetResType(ResourceType resType)
        {
            _resourceType = resType;
        }

        /// <summary>
        /// Raises the enable event.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            if (_isDirty)
            {
                ApplySprite();
            }
        }

        /// <summary>
        /// Update this instance.
        /// </summary>
        void Update()
        {
            if (_isDirty)
            {
                ApplySprite();
            }
        }

        /// <summary>
        /// Leaves names and the dirty flag untouched, so the next ApplySprite reloads the same
        /// sprite.
        /// </summary>
        public void ResetSprite()
        {
            _loadedSprite = null;
            sprite = null;
        }

        /// <summary>
        /// Applies the sprite.
        /// </summary>
        /// <param name="showLog">
        /// Show log.
        /// </param>
        public void ApplySprite(bool showLog = true)
        {
            ApplySpriteInternal(null, showLog);
        }

        /// <summary>
        /// Gets the loaded sprite from res managers.
        /// </summary>
        /// <returns>
        /// The loaded sprite from res managers.
        /// </returns>
        LoadedSprite GetLoadedSpriteFromResManagers()
        {
            LoadedSprite loadedSprite;

            if (_resourceType == ResourceType.Sprite)
            {
                var rmSingleSprite = ResManagerProvider.Get<IGraphSpriteResource>();
                // Single sprites are looked up with a key of the form "group:name".
                IGraphSpriteResource singleSprite = rmSingleSprite.GetResource(_groupName + ":" + _spriteName);
                loadedSprite = singleSprite == null ? null : singleSprite.LoadedSprite;
            }
            else
            {
                var rmGroupSprite = ResManagerProvider.Get<IGraphGroupResource>(_resourceType);
                IGraphGroupResource groupSprite = !rmGroupSprite.HasResource(_groupName, null)
                    ? null
                    : rmGroupSprite.GetResource(_groupName);

                loadedSprite = groupSprite == null ? null : groupSprite.GetLoadedSprite(_spriteName);
            }

            return loadedSprite;
        }

        /// <summary>
        /// Applies the sprite internal.
        /// </summary>
        /// <param name="lSprite">
        /// L sprite.
        /// </param>
        /// <param name="showLog">
        /// Show log.
        /// </param>
        void ApplySpriteInternal(LoadedSprite lSprite, bool showLog)
        {
            // The flag is cleared first, so a failed lookup is not retried on every Update;
            // SetDirty or a new load has to trigger it again.
            _isDirty = false;

            if (string.IsNullOrEmpty(_spriteName) || string.IsNullOrEmpty(_groupName))
            {
                ClearSpriteAndMaterial();

                UpdateMaterial();
                UpdateGeometry();

                return;
            }

            // The passed sprite takes priority; otherwise it is resolved from the group named in
            // the stored fields.
            _loadedSprite = lSprite != null ? lSprite : GetLoadedSpriteFromResManagers();



            if (_loadedSprite == null)
            {
                ClearSpriteAndMaterial();

                UpdateMaterial();
                UpdateGeometry();

                if (showLog)
                {
                    Debug.LogErrorFormat(gameObject, "GraphResManager: Can't get sprite '{0}' for group '{1}'!", _spriteName, _groupName);
                }

                return;
            }

            sprite = _loadedSprite.sprite;

            // Always the UI material here, whatever the resource type, unlike
            // GartevikButton.ApplyMaterialToTargetImage.
            MaterialExtension.Apply(_loadedSprite.uiMaterial);

            UpdateMaterial();
            UpdateGeometry();
        }

        protected override void OnDestroy()
        {
            MaterialExtension.Destroy();

            base.OnDestroy();
        }

        void ClearSpriteAndMaterial()
        {
            sprite = null;
            MaterialExtension.Destroy();
            // The extension's material is destroyed and the image falls back to the default
            // material, so no destroyed material stays assigned.
            material = defaultMaterial;
        }

        public IMaterialExtension MaterialExtension
        {
            get
            {
                if (_materialExtension == null)
                {
                    _materialExtension = new MaterialExtension(new Ref<Material>(() => material, newMaterial => { material = newMaterial; }),
                        new Ref<float>(() => _highlightIntensity, value => { _highlightIntensity = value; }),
                        new Ref<GartevikBlendMode>(() => _blendMode, value => { _blendMode = value; }),
                        new Ref<bool>(() => _effectGrayscale, value => { _effectGrayscale = value; }));
                }

                return _materialExtension;
            }
        }
    }
}
