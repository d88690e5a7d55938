using System.Collections.Generic;
using Game.Helpers.ResourceTasks;
using UnityEngine;

namespace Game.Helpers.RectLayout
{
	/// <summary>
	/// Layout scroll
	/// </summary>
	public enum RectLayoutScroll
	{
		/// <summary>
		/// Y-scrollrect
		/// </summary>
		Vertical,

		/// <summary>
		/// X-scrollrect
		/// </summary>
		Horizontal
	}

	/// <summary>
	/// Loading strategy of layout
	/// </summary>
	public enum RectLayoutStrategy
	{
		/// <summary>
		/// Load/Unload resourcses if items are in/out of the reect
		/// </summary>
		LoadUnload,

		/// <summary>
		/// Check resources loaded only
		/// </summary>
		Load
	}

	/// <summary>
	/// Instance of task resource rect layout element
	/// </summary>
	public interface IResourceTaskRectElement
	{
		/// <summary>
		/// Transform of the element
		/// </summary>
		RectTransform RectTransform { get; }

		/// <summary>
		/// Collection of element's resources
		/// </summary>
		List<IResourceTask> ResourceTasks { get; }

		/// <summary>
		/// Wait for all resources loaded
		/// </summary>
		void WaitLoading();
	}
}
