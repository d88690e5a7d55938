/*
 * A named set of particle instances created from a shared prefab container and tracked until
 * destroyed. CreateParticleInternal instantiates a prefab, loads and initialises each
 * GartevikParticle in it, sets parent and camera layer, and may register it with AnimationHandler.
 * Non-looping particles started by PlayParticle are removed automatically, through the handler's
 * completion callback or, with no handler id, the particle's own OnComplete.
 * DestroyParticleInternal and DestroyAll drop entries and destroy the game objects.
 */
using System;
using System.Collections.Generic;
using ObleNia.Scene;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ObleNia
{
	public class ParticlesGroup : IParticlesGroup
	{
		private readonly ParticlesPrefabsContainer _prefabsContainer;
		private readonly List<ParticleInternal> _createdParticles;

		public ParticlesGroup(string groupName, ParticlesPrefabsContainer prefabsContainer)
		{
			Name = groupName;
			_prefabsContainer = prefabsContainer;
			_createdParticles = new List<ParticleInternal>();
		}

		#region Public functions

		public string Name { get; private set; }

		public GartevikParticle CreateParticle(string prefabName, Transform parent = null, string layerCamera = "", bool registerAnimation = false)
		{
			GartevikParticle particle = CreateParticleInternal(prefabName, false, registerAnimation, parent, layerCamera);

			return particle;
		}


		public GartevikParticle PlayParticle(string prefabName, Vector2 position, Transform parent = null, string layerCamera = "")
		{
			GartevikParticle particle = CreateParticleInternal(prefabName, true, true, parent, layerCamera);

			if (!particle)
				return null;

			particle.transform.position = position;

			return particle;
		}

		public void DestroyParticle(GartevikParticle particle, bool unregisterAnimation = true)
		{
			DestroyParticleInternal(particle, unregisterAnimation);
		}
		#endregion

		#region Private functions

		private void InitParticle(GartevikParticle particle)
		{
			// GetComponentsInChildren includes the root, and each component's load tasks run
			// before its OrderedInit, which assigns the sprite.
			GartevikParticle[] components = particle.GetComponentsInChildren<GartevikParticle>();

			foreach(GartevikParticle gartevikParticle in components)
			{
				foreach(var loadTask in gartevikParticle.GetResourcesForLoading())
				{
					loadTask.Load();
				}

				gartevikParticle.OrderedInit();
			}
		}

		public void DestroyAll()
		{
			foreach (ParticleInternal particleInternal in _createdParticles)
			{
				Object.Destroy(particleInternal.particle.gameObject);
			}

			_createdParticles.Clear();
		}

		public IAnimationHandler AnimationHandler { get; set; }

		protected void OnAnimationComplete(int id, bool forced)
		{
			// We are sure that at least one animation with provided id exists, so we can use "Find"
			ParticleInternal particleInternal = _createdParticles.Find(x => x.animHandlerId == id);

			// ParticleInternal is a struct, so Find yields a default with a null particle when no
			// id matches; false is passed so the handler completing this animation is not asked to
			// cancel it.
			if (particleInternal.particle != null)
				DestroyParticleInternal(particleInternal.particle, false);
			else
				Debug.LogErrorFormat("ParticlesGroup: Can't remove animation wit id: {0}.", id);
		}

		protected GartevikParticle CreateParticleInternal(string prefabName, bool supportAutoDestroy, bool registerAnimation, Transform parent, string layerCamera)
		{
			GartevikParticle particlePrefab;
			if (!_prefabsContainer.TryGetByName(prefabName, out particlePrefab))
			{
				Debug.LogErrorFormat("ParticlesGroup: Particle prefab named \"{0}\" not found.", prefabName);
				return null;
			}

			GartevikParticle particle = Object.Instantiate(particlePrefab);
			InitParticle(particle);

			if (parent != null)
				particle.transform.SetParent(parent, false);

			// Null leaves layers unchanged, an empty string uses the active camera's layer, and
			// any other value names a camera.
			if (layerCamera != null)
			{
				if (layerCamera == String.Empty)
					SceneTools.SetActiveCameraLayer(particle.transform);
				else
					SceneTools.SetLayerForCamera(particle.transform, layerCamera);
			}

			// Auto-removal needs both PlayParticle and a non-looping system; a looping prefab
			// played this way is never removed automatically, and the handler only receives a
			// completion callback when removal applies.
			bool supportAutoRemove = supportAutoDestroy && !particle.Particle.main.loop;
			bool hasAnimationHandler = AnimationHandler != null && registerAnimation;
			int? animId = null;
			if (hasAnimationHandler) 
				animId = AnimationHandler.RegisterEx(particle, supportAutoRemove ? OnAnimationComplete : (Action<int, bool>) null, true);

			ParticleInternal pi = new ParticleInternal
			{
				particle = particle,
				animHandlerId = animId
			};

			_createdParticles.Add(pi);

			// Without a handler id the particle destroys itself through OnComplete, driven by its
			// own Update polling.
			if (supportAutoRemove && !animId.HasValue)
				particle.OnComplete = () => { DestroyParticle(particle); };

			return particle;
		}

		protected void DestroyParticleInternal(GartevikParticle particle, bool alsoInAnimHandler)
		{
			// Matched by reference; a particle not from this group or already removed only logs an
			// error.
			ParticleInternal particleInternal = _createdParticles.Find(x => x.particle == particle);

			if (particleInternal.particle != null)
			{
				_createdParticles.Remove(particleInternal);

				if (AnimationHandler != null)
				{
					if (alsoInAnimHandler && particleInternal.animHandlerId.HasValue)
						AnimationHandler.Cancel(particleInternal.animHandlerId.Value);
				}

				Object.Destroy(particle.gameObject);
			}
			else
				Debug.LogError("ParticlesGroup: Can't remove particle.", particle);
		}
		#endregion

		#region internals types

		protected struct ParticleInternal
		{
			public GartevikParticle particle;
			public int? animHandlerId;
		}
		#endregion
	}
}
