/*
 * MonoBehaviour singleton owning particle groups keyed by name without regard to case, all sharing
 * the serialized prefab container. CreateGroup rejects empty or duplicate names, GetGroup can
 * create a missing group on demand, and RemoveGroup destroys all of a group's particles before
 * dropping it. Awake publishes the instance; a second instance logs an error but still replaces
 * Instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObleNia
{
	/// <summary>
	/// ParticlesManager to simplify use and create new particles.
	/// </summary>
	public class ParticlesManager : MonoBehaviour, IParticlesManager
	{
		[SerializeField]
		protected ParticlesPrefabsContainer prefabsContainer;
		/// <summary>
		/// With OrdinalIgnoreCase, "Fx" and "FX" name one group, so creating the second fails as a
		/// duplicate.
		/// </summary>
		protected Dictionary<string, IParticlesGroup> particleGroups = new Dictionary<string, IParticlesGroup>(StringComparer.OrdinalIgnoreCase);

		#region Public functions

		public static IParticlesManager Instance { get; private set; }

		public IParticlesGroup CreateGroup(string groupName)
		{
			if (string.IsNullOrEmpty(groupName))
			{
				Debug.LogError("ParticlesManager: Can't create particle group with empty name.");
				return null;
			}

			if (particleGroups.ContainsKey(groupName))
			{
				Debug.LogErrorFormat("ParticlesManager: Can't create a new particle group because there already exists a group named \"{0}\".", groupName);
				return null;
			}

			var newGroup = new ParticlesGroup(groupName, prefabsContainer);
			particleGroups.Add(groupName, newGroup);
			return newGroup;
		}

		public IParticlesGroup GetGroup(string groupName, bool createEmpty)
		{
			IParticlesGroup group;
			// A null groupName makes the dictionary throw here before any check.
			if (particleGroups.TryGetValue(groupName, out group))
				return group;

			if (createEmpty)
				return CreateGroup(groupName);

			Debug.LogErrorFormat("ParticlesManager: Can't find a group of particles named \"{0}\".", groupName);

			return null;
		}

		public void RemoveGroup(string groupName)
		{
			if (particleGroups.ContainsKey(groupName))
			{
				particleGroups[groupName].DestroyAll();
				particleGroups.Remove(groupName);
			}
			else
				Debug.LogErrorFormat("ParticlesManager: Can't delete a particle group named \"{0}\", it does not exist.", groupName);
		}
		#endregion

		#region Unity messages

		protected void Awake()
		{
			if (Instance != null)
				Debug.LogError("Only one instance of ParticlesManager allowed!", gameObject);

			Instance = this;
		}
		#endregion
	}
}
