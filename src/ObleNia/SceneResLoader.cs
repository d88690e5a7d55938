/*
 * A Unity component that loads one named group of scene sprite, video and audio resources through
 * shared resource managers, registering itself as the owner, and releases them when destroyed.
 * Video and audio are requested only when a path exists for the group. After loading, it walks its
 * own hierarchy so sprites and video players pick up the new resources. It also supplies these
 * loads as tasks for a loading queue, followed by the tasks of nested queue builders.
 */
using System;
using System.Collections.Generic;
using ObleNia.ResourceSystem;
using ObleNia.ResourceSystem.Loading;
using ObleNia.Scene;
using UnityEngine;

namespace ObleNia
{
	[ExecuteInEditMode]
	[DisallowMultipleComponent]
	public class SceneResLoader : MonoBehaviour, ILoadingQueueBuilder, IComponentInitOrder
	{
		/// <summary>
		/// Group key shared by every manager call; LoadResources refuses to run when it is empty.
		/// </summary>
		[HideInInspector]
		[SerializeField]
		private string _groupName;

		/// <summary>
		/// Cached by OnLoadResources so the recursive ChildWalker checks each flag once per call
		/// instead of querying managers per object.
		/// </summary>
		private bool _graphResLoaded;
		private bool _videoResLoaded;

		public InitOrderList Order
		{
			get { return InitOrderList.ResourceLoader; }
		}

		/// <summary>
		/// Only refreshes children from resources already held; it does not request any loads.
		/// </summary>
		public void OrderedInit()
		{
			OnLoadResources();
		}

		/// <summary>
		/// Non-forced release, so the managers can decide whether other holders still need the
		/// group.
		/// </summary>
		private void OnDestroy()
		{
			UnloadResources(false, true);
		}

		/// <summary>
		/// Each manager is asked only when this owner doesn't already hold the group, so repeated
		/// calls don't stack loads; the hierarchy is refreshed afterwards.
		/// </summary>
		public void LoadResources(bool forceLoad = false, bool showLog = true)
		{	
			if (string.IsNullOrEmpty(_groupName))
			{
				Debug.LogError("SceneResLoader: Group name is empty!");
				return;
			}

			var graphResManager = ResManagerProvider.Get<IGraphSceneResource>();
			if (!graphResManager.HasResource(_groupName, this))
				graphResManager.LoadResource(_groupName, this, forceLoad, showLog);

			var videoResManager = ResManagerProvider.Get<IVideoResource>();
			if (ResPathsProvider.Instance.HasResourcePath(ResourceType.Video, _groupName) && !videoResManager.HasResource(_groupName, this))
				videoResManager.LoadResource(_groupName, this, forceLoad: forceLoad, showLog: showLog);

			var audioResManager = ResManagerProvider.Get<IAudioResource>();
			if (ResPathsProvider.Instance.HasResourcePath(ResourceType.Audio, _groupName) && !audioResManager.HasResource(_groupName, this))
				audioResManager.LoadResource(_groupName, this, forceLoad: forceLoad, showLog: showLog);

			OnLoadResources();
		}

		public void OnLoadResources()
		{
			if (gameObject == null)
				return;

			var graphResManager = ResManagerProvider.Get<IGraphSceneResource>();
	        // A registered sprite group still counts as not loaded until its resource reports
	        // Loaded.
	        _graphResLoaded = graphResManager.HasResource(_groupName, this) && graphResManager.GetResource(_groupName).Loaded;

	        var videoResManager = ResManagerProvider.Get<IVideoResource>();
			_videoResLoaded = videoResManager.HasResource(_groupName, this);

			ChildWalker(gameObject.transform);
		}

		public void UnloadResources(bool forceUnload = false, bool showLog = true)
		{
			// Always passes true for logging, so the showLog argument has no effect here.
			ResManagerProvider.Get<IGraphSceneResource>().UnLoadResource(_groupName, this, forceUnload, true);

			var videoResManager = ResManagerProvider.Get<IVideoResource>();
			if (ResPathsProvider.Instance.HasResourcePath(ResourceType.Video, _groupName))
			{
				if (videoResManager.HasResource(_groupName, this))
					videoResManager.UnLoadResource(_groupName, this, forceUnload, true);
			}

			var audioResManager = ResManagerProvider.Get<IAudioResource>();
			if (ResPathsProvider.Instance.HasResourcePath(ResourceType.Audio, _groupName))
			{
				if (audioResManager.HasResource(_groupName, this))
					audioResManager.UnLoadResource(_groupName, this, forceUnload, true);
			}
		}

		/// <summary>
		/// Depth-first over the whole subtree; audio has no per-object refresh.
		/// </summary>
		private void ChildWalker(Transform goTransform)
		{
            // IMAGE
            var gartevikSprite = goTransform.GetComponent<GartevikSprite>();
	        if (_graphResLoaded)
	        {
                if (gartevikSprite != null)
					gartevikSprite.ApplySprite(true);
	        }

            // VIDEO
            var theoraVideoPlayer = goTransform.GetComponent<Video.TheoraVideoPlayer>();
			if (_videoResLoaded)
			{
				if (theoraVideoPlayer != null)
					theoraVideoPlayer.ResourceChanged();
			}

			var goCount = goTransform.childCount;
			for (var i = 0; i < goCount; i++)
				ChildWalker(goTransform.GetChild(i));
		}
		
		/// <summary>
		/// The sprite task is always yielded; video and audio tasks only when their paths exist.
		/// </summary>
		public IEnumerable<ResourceLoadTask> GetResourcesForLoading()
		{
			yield return new ResourceLoadTask(ResourceType.SceneSprite, _groupName, this);
			if (ResPathsProvider.Instance.HasResourcePath(ResourceType.Video, _groupName))
				yield return new ResourceLoadTask(ResourceType.Video, _groupName, this);
			if (ResPathsProvider.Instance.HasResourcePath(ResourceType.Audio, _groupName))
				yield return new ResourceLoadTask(ResourceType.Audio, _groupName, this);

			var components = this.GetComponentsInChildren<ILoadingQueueBuilder>();
			// Starts at 1 to skip the first match, which is this loader when it is the first
			// builder on its object, so it doesn't yield its own tasks again.
			for (var i = 1; i < components.Length; ++i)
			{
				foreach (var resourceLoadTask in components[i].GetResourcesForLoading())
					yield return resourceLoadTask;
			}
		}

		#region Locale resources for prototypes

		/// <summary>
		/// Numbering gives Retina 1 and Retina3 2.
		/// </summary>
		public enum Resolutions
		{
			None = -1,
			Default = 0,
			Retina,
			Retina3,
		}

		[Serializable]
		public class ResolutionInfo
		{
			public Resolutions resolutionName;
			public Vector2 position;
			public float width;
			public float height;
		}

		[Serializable]
		public class LocaleInfo
		{
			public string localeName;
			public List<ResolutionInfo> resolutionsList;
		}

		[Serializable]
		public class SpriteInfo
		{
			public string spriteName;
			public List<LocaleInfo> localesList;
		}

		#endregion
	}
}
