using System.Collections.Generic;
using Game.Helpers.ResourceTasks;
using UnityEngine.Events;

namespace Game.Helpers
{
	/// <summary>
	/// Main interface for resource processing
	/// </summary>
	public interface IResourceTaskProcessor
	{
		/// <summary>
		/// Add single task for loading immediatelly
		/// </summary>
		/// <param name="task">Instance of the task for loading</param>
		/// <returns>True if there was no such task before</returns>
		bool Load(IResourceTask task);
		/// <summary>
		/// Add single task for loading with low priority
		/// </summary>
		/// <param name="task">Instance of the task for loading</param>
		void PreLoad(IResourceTask task);
		/// <summary>
		/// Add the task for unloading
		/// </summary>
		/// <param name="task">Instance of the task for unloading</param>
		/// <returns>True if there was no such task before</returns>
		bool UnLoad(IResourceTask task);

		/// <summary>
		/// Add the group of tasks for loading
		/// </summary>
		/// <param name="tasks">Collection of tasks to load</param>
		/// <returns>True if there was common tasks before in processor</returns>
		bool Load(ICollection<IResourceTask> tasks);

		/// <summary>
		///  Add the group of tasks for loading with low priority
		/// </summary>
		/// <param name="tasks">Collection of tasks to load</param>
		void PreLoad(ICollection<IResourceTask> tasks);

		/// <summary>
		/// Add the group of tasks for unloading
		/// </summary>
		/// <param name="tasks">Collection of tasks to unload</param>
		/// <returns>True if there was common tasks before in processor</returns>
		bool UnLoad(ICollection<IResourceTask> tasks);

		/// <summary>
		/// Clear all loaded tasks
		/// </summary>
		void ClearLoadedGroups();

		/// <summary>
		/// Stop all processing
		/// </summary>
		void StopProcessing();

		/// <summary>
		/// Get the number of items in loaded tasks group
		/// </summary>
		/// <param name="groupName">Group name</param>
		/// <returns>Number of loaded tasks</returns>
		int GetLoadedGroupItemsCount(string groupName);

		/// <summary>
		/// Remove the loaded tasks group
		/// </summary>
		/// <param name="groupName">Group name to remove</param>
		void RemoveLoadedGroup(string groupName);

		/// <summary>
		/// The event if processing queue is empty
		/// </summary>
		UnityEvent OnProcessingIdle { get; }

		/// <summary>
		/// The event if any task is loaded
		/// </summary>
		UnityEvent<IResourceTask> OnLoadingDone { get; }

		/// <summary>
		/// The event before any task is unloaded
		/// </summary>
		UnityEvent<IResourceTask> OnBeforeUnLoading { get; }

		/// <summary>
		/// Shut down the loading
		/// </summary>
		void ShutDownLoading();
	}
}
