/*
 * Binds a SpriteRenderer to a sprite looked up by name, by group name and by resource type through
 * ResManagerProvider. ApplySprite does the lookup, puts the result on the renderer and hands its
 * material to a lazily built MaterialExtension. The highlight, blend and grayscale properties pass
 * through that extension, which reads and writes this component's serialized fields. A dirty flag,
 * set at creation or through SetDirty, makes OnEnable run ApplySprite again.
 */
using ObleNia.ResourceSystem;
using UnityEngine;

namespace ObleNia
{
	[ExecuteInEditMode]
	[AddComponentMenu("Gartevik/GartevikSprite")]
	[DisallowMultipleComponent]
	[RequireComponent(typeof(SpriteRenderer))]
	public class GartevikSprite : MonoBehaviour, IGartevikGraph, IMaterialProperties
	{
		[SerializeField] private string _spriteName;
		[SerializeField] private string _groupName;

		[SerializeField] private float _highlightIntensity;

		[SerializeField] private GartevikBlendMode _blendMode;
		[SerializeField] private bool _effectGrayscale;

		[SerializeField] private ResourceType _resourceType = ResourceType.SceneSprite;

		private SpriteRenderer _spriteRenderer;
		private LoadedSprite _loadedSprite;

		/// <summary>
		/// Starts true so the first OnEnable loads the sprite; ApplySprite clears it whatever the
		/// outcome.
		/// </summary>
		private bool _isDirty = true;
		/// <summary>
		/// Set only after a SpriteRenderer has been found, so a failed Init is tried again on the
		/// next ApplySprite.
		/// </summary>
		private bool _initDone;
		private IMaterialExtension _materialExtension;

		//__________________________________________________________________________________________________________
		public bool IsRotated
		{
			get
			{
				// With no renderer or no sprite this reports true; otherwise a sprite whose bounds
				// reach below x = 0 counts as rotated.
				if (_spriteRenderer == null || _spriteRenderer.sprite == null) return true;

				return _spriteRenderer.sprite.bounds.min.x < 0;
			}
		}

		public float HighlightIntensity
		{
			// These three properties go through MaterialExtension, which stores the value in the
			// matching serialized field through the Ref setters built below.
			get { return MaterialExtension.HighlightIntensity; }
			set { MaterialExtension.HighlightIntensity = value; }
		}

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

		//__________________________________________________________________________________________________________
		public void SetDirty()
		{
			_isDirty = true;
		}

		public LoadedSprite GetLoadedSprite
		{
			get { return _loadedSprite; }
		}

		public void SetSprite(string spriteName, string groupName, ResourceType resType)
		{
			_spriteName = spriteName;
			_groupName = groupName;
			_resourceType = resType;
			ApplySprite();
		}

		public string Sprite
		{
			get { return _spriteName; }
			set
			{
				_spriteName = value;
				ApplySprite();
			}
		}

		public string Group
		{
			get { return _groupName; }
		}

		public ResourceType ResType
		{
			get { return _resourceType; }
		}

		public void SetSpriteName(string spriteName)
		{
			// Unlike SetSprite and the Sprite setter, the three SetX methods only store the value;
			// call ApplySprite or SetDirty and re-enable to make it visible.
			_spriteName = spriteName;
		}

		public void SetGroupName(string groupName)
		{
			_groupName = groupName;
		}

		public void SetResType(ResourceType resType)
		{
			_resourceType = resType;
		}


		//__________________________________________________________________________________________________________
		private void Init()
		{
			_spriteRenderer = GetComponent<SpriteRenderer>();
			if (_spriteRenderer == null)
			{
				Debug.LogErrorFormat(gameObject,
					"GartevikSprite: Can't find SpriteRenderer component in game object '{0}'!", gameObject);
				return;
			}

			_initDone = true;
		}


		//! unity callbacks
		private void OnEnable()
		{
			if (_isDirty == false) return;

			ApplySprite();
		}

		public void ApplySprite(bool showLog = true)
		{
			// Cleared first, so even the early returns below keep OnEnable from retrying until
			// SetDirty is called.
			_isDirty = false;

			if (string.IsNullOrEmpty(_spriteName))
			{
				Debug.LogErrorFormat(gameObject, "GartevikSprite: Sprite name is empty in '{0}' game object!!!", name);
				ResetSprite();
				return;
			}

			// Plain Sprite resources are found by sprite name alone; every other resource type
			// needs a group to look the sprite up in.
			if (string.IsNullOrEmpty(_groupName) && _resourceType != ResourceType.Sprite)
			{
				Debug.LogErrorFormat(gameObject, "GartevikSprite: Group name is empty in '{0}' game object!!!", name);
				ResetSprite();
				return;
			}

			if (_initDone == false) Init();

			if (_resourceType == ResourceType.Sprite)
			{
				IGraphSpriteResource loadedResource =
					ResManagerProvider.Get<IGraphSpriteResource>(ResourceType.Sprite)
						.GetResource(_spriteName);

				// A missing resource returns without ResetSprite, so the renderer keeps the sprite
				// it already had.
				if (loadedResource == null) return;

				_loadedSprite = loadedResource.LoadedSprite;
			}
			else
			{
				IGraphGroupResource loadedResource =
					ResManagerProvider.Get<IGraphGroupResource>(_resourceType)
						.GetResource(_groupName);

				if (loadedResource == null) return;

				// Group resources hold many sprites; the sprite name picks one of them out of the
				// group found by _groupName.
				_loadedSprite = loadedResource.GetLoadedSprite(_spriteName, true);
			}

			if (_loadedSprite == null)
			{
				ResetSprite();
				return;
			}

			_spriteRenderer.sprite = _loadedSprite.sprite;
			// The loaded sprite brings its own material, which the extension applies to the
			// renderer's shared material.
			MaterialExtension.Apply(_loadedSprite.spriteMaterial);
		}

		public void ResetSprite()
		{
			if (_spriteRenderer != null)
			{
				_spriteRenderer.sprite = null;
				// The size is zeroed too, so a sliced or tiled renderer keeps no leftover area.
				_spriteRenderer.size = Vector2.zero;
			}

			_loadedSprite = null;
		}

		public void OnDestroy()
		{
			// The getter builds an extension if none exists yet, so this call always has an object
			// to destroy.
			MaterialExtension.Destroy();
		}

		protected IMaterialExtension MaterialExtension
		{
			get
			{
				if (_materialExtension == null)
				{
					// Each Ref pairs a getter and a setter closure, so the extension reads and
					// writes the live renderer and the serialized fields instead of copies.
					Ref<Material> material = new Ref<Material>(() => _spriteRenderer.sharedMaterial,
						x => { _spriteRenderer.sharedMaterial = x; });

					Ref<float> highlightIntesity =
						new Ref<float>(() => _highlightIntensity, x => { _highlightIntensity = x; });

					Ref<GartevikBlendMode> blendMode =
						new Ref<GartevikBlendMode>(() => _blendMode, x => { _blendMode = x; });

					Ref<bool> effectGrayscale =
						new Ref<bool>(() => _effectGrayscale, x => { _effectGrayscale = x; });

					_materialExtension = new MaterialExtension(material,
						highlightIntesity,
						blendMode,
						effectGrayscale);
				}

				return _materialExtension;
			}
		}
	}
}
