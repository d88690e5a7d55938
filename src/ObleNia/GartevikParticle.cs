/*
 * Unity component that draws its particle system with a sprite, loaded by group name and rendered
 * as a mesh built from the sprite's outline. A loader first runs the tasks from
 * GetResourcesForLoading, then OrderedInit caches the renderer and particle system, assigns the
 * sprite and starts playback. Play, Pause, Cancel and Update share waitOnComplete so OnComplete
 * fires once when a non-looping run ends, and OnDestroy releases the claimed group.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using ObleNia.ResourceSystem;
using ObleNia.ResourceSystem.Loading;
using ObleNia.Scene;
using UnityEngine;

namespace ObleNia
{
	/// <summary>
	/// Provide particle behaviours.
	/// Asynchronously load sprite group with asset bundles and show particle.
	/// This class demands automatic initialization in ObleNiaManager via ISceneItem interface.
	/// Particle system will play on awake.
	/// </summary>
	[DisallowMultipleComponent]
	[RequireComponent(typeof (ParticleSystem))]
	[ExecuteInEditMode]
	public class GartevikParticle : MonoBehaviour, ILoadingQueueBuilder, IComponentInitOrder, IAnimationEntity, IMaterialProperties
	{
		#region Public implementation

		[SerializeField]
		protected string spriteName;

		[SerializeField]
		protected string spriteGroup;

		[SerializeField, UsedImplicitly]
		protected bool playOnAwake;

		#endregion

		public ParticleSystem Particle { get; private set; }

		public string Sprite
		{
			get { return spriteName; }
			set
			{
				spriteName = value;
				AssignResource();
			}
		}

		public string Group
		{
			get { return spriteGroup; }
			// Changing the group clears the name without reassigning, so the sprite already on the
			// renderer stays until Sprite is set again.
			set
			{
				spriteGroup = value;
				spriteName = null;
			}
		}

		#region IMaterialProperties

		[SerializeField]
		private float _highlightIntensity;
		[SerializeField]
		private GartevikBlendMode _blendMode;
		[SerializeField]
		private bool _effectGrayscale;

		public float HighlightIntensity
		{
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

		#endregion

		#region ILoadingQueueBuilder

		public IEnumerable<ResourceLoadTask> GetResourcesForLoading()
		{
			if(!string.IsNullOrEmpty(spriteGroup))
			{
				// Records the group actually requested, so OnDestroy releases that one even if
				// Group changes later.
				_claimedGroup = spriteGroup;
				yield return new ResourceLoadTask(ResourceType.ParticleSprite, spriteGroup, this);
			}
		}

		#endregion

		#region IComponentInitOrder

		public InitOrderList Order
		{
			get
			{
				return InitOrderList.SceneItems;
			}
		}

		public void OrderedInit()
		{
			_renderer = GetComponent<ParticleSystemRenderer>();
			Particle = GetComponent<ParticleSystem>();

			// playOnEnable is reset, then set only when autoplay was wanted but the object is
			// inactive, so OnEnable starts playback later.
			playOnEnable = false;

			AssignResource();

			if(playOnAwake && gameObject.activeInHierarchy)
				Restart();
			else
				playOnEnable = true;
		}

		#endregion

		#region IAnimationEntity

		public void Restart()
		{
			Particle.Clear(true);
			Play();

			if(!Particle.isPlaying)
				Debug.LogWarning("Can't restart particle system.", gameObject);
		}

		public void Play()
		{
			Particle.Play(true);

			// Only non-looping runs are watched, so a looping system never raises OnComplete from
			// Update.
			waitOnComplete = !Particle.main.loop;
		}

		public void Pause()
		{
			Particle.Pause(true);

			waitOnComplete = false;
		}

		public void Resume()
		{
			Play();
		}

		public void Cancel(bool callOnComplete)
		{
			Particle.Stop(true);

			// OnComplete runs on cancel only when asked and a non-looping run is still pending,
			// then the flag is cleared so Update cannot fire it again.
			if (callOnComplete && waitOnComplete && OnComplete != null)
				OnComplete();

			waitOnComplete = false;
		}

		public Action OnComplete { get; set; }

		#endregion

		#region Unity messages

		protected void OnEnable()
		{
			if(playOnAwake && playOnEnable)
				Play();
		}

		protected void Update()
		{
			// IsAlive(true) includes child systems, so completion waits for every child's
			// particles too.
			if(waitOnComplete && !Particle.IsAlive(true))
			{
				waitOnComplete = false;

				if(OnComplete != null)
					OnComplete();
			}
		}

		protected void OnDisable()
		{
			playOnEnable = playOnAwake;
		}

		protected void OnDestroy()
		{
			UnAssignResource();

			MaterialExtension.Destroy();
		}

		#endregion

		#region IBlending

		protected void SetSprite(LoadedSprite loadedSprite)
		{
			// Without a cached renderer (before OrderedInit) the sprite is not applied at all.
			if(_renderer == null)
				return;

			// With no sprite the renderer gets no mesh and render mode None, so nothing is drawn.
			if(loadedSprite == null)
			{
				_renderer.mesh = null;

				if(_renderer.sharedMaterial != null)
				{
					_renderer.sharedMaterial.mainTexture = null;
				}

				_renderer.renderMode = ParticleSystemRenderMode.None;

				return;
			}
			
			// Set before Apply, so the sprite texture is assigned to whatever material
			// MaterialExtension passes back.
			MaterialExtension.OnMaterialChanged = m =>
			{
				m.mainTexture = loadedSprite.sprite.texture;
			};

			MaterialExtension.Apply(loadedSprite.spriteMaterial);

			Sprite sprite = loadedSprite.sprite;

			// Each vertex is offset by minus half the rect size; a 64 by 32 rect moves vertices by
			// (-32, -16).
			var delta = sprite.rect.size * 0.5f;

			Mesh mesh = new Mesh
			{
				name = sprite.name,
				vertices = Array.ConvertAll(sprite.vertices, v => new Vector3(v.x - delta.x, v.y - delta.y)),
				triangles = Array.ConvertAll(sprite.triangles, s => (int)s),
				uv = sprite.uv
			};

			_renderer.mesh = mesh;
			_renderer.renderMode = ParticleSystemRenderMode.Mesh;
		}
		#endregion

		#region Private/protected functions

		private ParticleSystemRenderer _renderer;

		private string _claimedGroup;

		private IMaterialExtension _materialExtension;

		protected IMaterialExtension MaterialExtension
		{
			get
			{
				// Built on first access; the material getter and setter read _renderer on every
				// call.
				if (_materialExtension == null)
				{
					var materialRef = new Ref<Material>(() => _renderer.sharedMaterial, v => _renderer.sharedMaterial = v);
					var highlightIntensityRef = new Ref<float>(() => _highlightIntensity, x => _highlightIntensity = x);
					var blendModeRef = new Ref<GartevikBlendMode>(() => _blendMode, x => _blendMode = x);
					var effectGrayscaleRef = new Ref<bool>(() => _effectGrayscale, x => _effectGrayscale = x);

					_materialExtension = new MaterialExtension(materialRef, highlightIntensityRef, blendModeRef, effectGrayscaleRef);
				}

				return _materialExtension;
			}
		}

		protected bool playOnEnable;
		protected bool waitOnComplete;

		#endregion

		#region Private functions

		private void AssignResource()
		{
			var resManager = ResManagerProvider.Get<IGraphParticleSystemResource>();

			// An empty group or name, or a missing resource, ends in SetSprite(null), which clears
			// the renderer.
			var resource = !string.IsNullOrEmpty(spriteGroup) ? resManager.GetResource(spriteGroup) : null;
			var loadedSprite = !string.IsNullOrEmpty(spriteName) && resource != null ? resource.GetLoadedSprite(spriteName, true) : null;

			SetSprite(loadedSprite);
		}

		private void UnAssignResource()
		{
			// Uses the current Group if no load was requested; nothing is released when both are
			// empty.
			var group = _claimedGroup ?? spriteGroup;

			if(string.IsNullOrEmpty(group))
				return;

			var resource = ResManagerProvider.Get<IGraphParticleSystemResource>();

			resource.UnLoadResource(group, this, false, true);
		}
		#endregion
	}
}
