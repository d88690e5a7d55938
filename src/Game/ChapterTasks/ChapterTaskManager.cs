/*
 * Tracks the current chapter's active and completed tasks. Their states are stored as scene values
 * under the task extension: true means active and false means completed. Each active task is built
 * from a table returned by the Lua function extern_GetTaskTable. Creating, deleting and unlocking
 * a task write back to the scene values, and Lua is notified through the extern_ callbacks.
 * Initialize must run first, because it stores the Lua helper that every later call uses.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Game.Collections;
using Game.Helpers;
using Game.Locations.Map;
using ObleNia;
using ObleNia.Chapters;
using NLua;
using UnityEngine;

namespace Game.ChapterTasks
{
	public class ChapterTaskManager
	{
		/// <summary>
		/// Scene-value extension for task states.
		/// </summary>
		private const string TaskDbExt = "c_task";
		/// <summary>
		/// Scene-value extension whose presence for a task name marks a paid task as already
		/// unlocked.
		/// </summary>
		private const string TaskUnlockDbExt = "c_task_unlock";
		private LuaScriptHelper _luaHelper;

		private readonly Dictionary<string, Task> _tasks = new Dictionary<string, Task>();
		private readonly HashSet<string> _completedTasks = new HashSet<string>();
		/// <summary>
		/// Matches event names such as "t3_farm", capturing 3 as the chapter index; the whole name
		/// must be a "t", digits, an underscore and non-whitespace.
		/// </summary>
		private static readonly Regex TaskRegex = new Regex(@"\At(\d+)_\S+$", RegexOptions.Compiled | RegexOptions.Singleline);
		public string LastCompletedTaskName { get; private set; }

		public int ActiveTasksCount
		{
			get { return _tasks.Count; }
		}

		/// <summary>
		/// Rebuilds the task state from saved scene values without writing anything back.
		/// LastCompletedTaskName ends up as the last completed entry in the stored order.
		/// </summary>
		public void Initialize(LuaScriptHelper luaHelper)
		{
			_luaHelper = luaHelper;

			var task = DataAccess.Instance.SceneValuesGetByExt(ChaptersManager.Instance.CurChapterName, ChaptersManager.Instance.CurChapter.MapSceneName, TaskDbExt);
			var taskNames = task["name"];
			var taskStates = task["value"];
			for (var i = 0; i < taskNames.Count; i++) {
				if ((bool)Convert.ChangeType(taskStates[i], typeof(bool))) { // task is active
					_addTask((string)taskNames[i]);
				} else { // task is finished
					var completedTaskName = (string)taskNames[i];
					_completedTasks.Add(completedTaskName);
					LastCompletedTaskName = completedTaskName;
				}
			}

			// Timers start only after every active task has been built.
			foreach (Task t in _tasks.Values) {
				t.InitTimer();
			}
		}

		/// <summary>
		/// A duplicate name only logs an error. Otherwise the task is built, saved as active, and
		/// Lua hears of the creation before the list update. If building throws, nothing is saved.
		/// </summary>
		public void CreateTask(string taskName)
		{
			if (_tasks.ContainsKey(taskName)) {
				Debug.LogErrorFormat("ChapterTaskManager: Task '{0}' already exists!", taskName);
				return;
			}

			_addTask(taskName);
			SaveActiveTask(taskName);

			_onTaskCreatedLua(taskName);
			_onTaskListUpdatedLua();
		}

		/// <summary>
		/// Builds a Task from Lua data. result[0] is the parameter table; a second result marks a
		/// typed task, and without one the task is a FarmItems task. Any parsing failure is
		/// rethrown with the task name.
		/// </summary>
		private void _addTask(string taskName)
		{
			object[] result;
			if (_luaHelper.CallFunction("extern_GetTaskTable", out result, taskName) == false) {
				throw new Exception("ChapterTaskManager: couldn't execute Lua function 'extern_GetTaskTable()'!");
			}

			// A missing Lua result counts as bad task data.
			if (result == null) throw new Exception(TextUtils.FArgs("ChapterTaskManager: 'extern_GetTaskTable()' returns wrong values for task '{0}'!", taskName));

			var jsonTable = ((LuaTable)result[0]);

			Task task;
			try {
				TaskType type;
				if (result.Length == 1) {
					type = TaskType.FarmItems;
				} else {
					// Element 1 of the table names the TaskType, parsed ignoring case.
					type = (TaskType)Enum.Parse(typeof(TaskType), (string)jsonTable[1], true);

					// a Pay task with a duration and the phone call icon is handled as a Call task
					var time = (int)(double)result[1];
					// For example, a Pay task with result[1] of 5 and icon "icon_phone_call"
					// becomes Call, while a duration of 3 keeps it Pay.
					if (type == TaskType.Pay && time > 3 && (string)jsonTable[4] == "icon_phone_call") {
						type = TaskType.Call;
					}
				}

				task = new Task(taskName, type);
				// Table slots per type: Visit uses cost(2), scene(3), quest item(4), dialogue(5)
				// and icon(6); Call and Pay use cost(2) and icon(4); Wait uses time(2), cost(3)
				// and icon(4). Lua numbers arrive as doubles and are truncated to int.
				switch (type) {
					case TaskType.Visit:
						task.cost = (int)Convert.ToDouble(jsonTable[2]);
						task.sceneName = (string)jsonTable[3];
						task.questItem = SafeGetValue<string>(jsonTable, 4);
						task.dialogue = SafeGetValue<string>(jsonTable, 5);
						task.icon = SafeGetValue<string>(jsonTable, 6);
						break;
					case TaskType.Call:
						task.cost = (int)Convert.ToDouble(jsonTable[2]);
						task.icon = SafeGetValue<string>(jsonTable, 4);
						task.SetSoundParameters(jsonTable);
						break;
					case TaskType.Pay:
						task.cost = (int)Convert.ToDouble(jsonTable[2]);
						task.icon = SafeGetValue<string>(jsonTable, 4);
						task.SetSoundParameters(jsonTable);
						break;
					case TaskType.Wait:
						task.time = (int)Convert.ToDouble(jsonTable[2]);
						task.cost = (int)Convert.ToDouble(jsonTable[3]);
						task.icon = SafeGetValue<string>(jsonTable, 4);
						task.SetSoundParameters(jsonTable);
						break;
					case TaskType.FarmItems:
						task.farmItems = new List<Task.FarmItem>();
						// Each entry that is a table holds an item name(1), a chance(2) and an
						// optional quantity(3) that defaults to 1; entries that are not tables, or
						// whose item is unknown, are skipped. Each accepted item is marked as
						// locked in a task and given the chance.
						foreach (object obj in jsonTable.Values) {
							LuaTable lt = obj as LuaTable;
							if (lt == null) continue;

							string itemName = (string)lt[1];
							ICollectionItem col = CollectionsManager.Instance.GetItem(itemName, true);
							if (col == null) continue;

							int chance = (int)Convert.ToDouble(lt[2]);
							double? quantityValue = lt[3] == null ? (double?)null : Convert.ToDouble(lt[3]);
							int quantity = quantityValue.HasValue ? (int)quantityValue.Value : 1;
							col.LockState = LockState.InTask;
							col.TaskChance = chance;
							task.farmItems.Add(new Task.FarmItem { item = col, quantity = quantity });
						}
						break;
				}

				// если у задачи есть доп. стоимость, значит она должна быть заблокирована до
				// тех пор, пока игрок не заплатит
				if (task.cost > 0) {
					// Only the presence of an unlock record is checked, not its value; UnlockTask
					// writes it.
					object unlockValue;
					if (!DataAccess.Instance.SceneValueTryGet(ChaptersManager.Instance.CurChapterName, ChaptersManager.Instance.CurChapter.MapSceneName, task.name, out unlockValue, TaskUnlockDbExt)) {
						task.locked = true;
					}
				}
			} catch (Exception e) {
				throw new Exception(TextUtils.FArgs("ChapterTaskManager: something wrong with parameters for task '{0}'! Exception: {1}", taskName, e.Message));
			}

			jsonTable.Dispose();

			// Dictionary.Add throws on an existing name; CreateTask checks for this first.
			_tasks.Add(taskName, task);
		}

		/// <summary>
		/// Returns defValue when the slot is missing, null or of another type; for example, a
		/// number in a string slot yields null.
		/// </summary>
		private T SafeGetValue<T>(LuaTable table, int index, T defValue = default(T))
		{
			if (!(table[index] is T)) return defValue;
			return (T)table[index];
		}

		private void SaveActiveTask(string taskName)
		{
			DataAccess.Instance.SceneValueSet(ChaptersManager.Instance.CurChapterName, ChaptersManager.Instance.CurChapter.MapSceneName, taskName, true, TaskDbExt);
		}

		/// <summary>
		/// Unknown names are logged by GetTask and ignored. Otherwise the task is saved as
		/// completed, moved to the completed set and becomes the last completed task, and then Lua
		/// is told that the list changed.
		/// </summary>
		public void DeleteTask(string taskName)
		{
			var curTask = GetTask(taskName);
			if (curTask == null) return;

			DataAccess.Instance.SceneValueSet(ChaptersManager.Instance.CurChapterName, ChaptersManager.Instance.CurChapter.MapSceneName, taskName, false, TaskDbExt);
			_tasks.Remove(taskName);
			_completedTasks.Add(taskName);
			LastCompletedTaskName = taskName;

			_onTaskListUpdatedLua();
		}

		/// <summary>
		/// The unlock record persists, so _addTask keeps the task unlocked on the next load.
		/// </summary>
		public void UnlockTask(string taskName)
		{
			var curTask = GetTask(taskName);
			if (curTask == null) return;

			curTask.locked = false;

			DataAccess.Instance.SceneValueSet(ChaptersManager.Instance.CurChapterName, ChaptersManager.Instance.CurChapter.MapSceneName, taskName, true, TaskUnlockDbExt);
		}

		/// <summary>
		/// Logs an error on a miss, so the callers that return early on null still leave a trace.
		/// </summary>
		public Task GetTask(string taskName)
		{
			Task curTask;
			if (_tasks.TryGetValue(taskName, out curTask)) {
				return curTask;
			} else {
				Debug.LogErrorFormat("ChapterTaskManager: There is no task with name '{0}'!", taskName);
			}

			return null;
		}

		/// <summary>
		/// Returns the first task in dictionary order with that scene name, or null if there is
		/// none.
		/// </summary>
		public Task GetTaskAssignedToLocation(string locName)
		{
			foreach (Task task in _tasks.Values) {
				if (task.sceneName == locName) {
					return task;
				}
			}

			return null;
		}

		public void DoTaskAction(string taskName, string actionName)
		{
			Task curTask = GetTask(taskName);
			if (curTask == null) return;

			_onTaskDoActionLua(curTask, actionName);
		}

		public void ExecuteTask(string taskName)
		{
			Task curTask = GetTask(taskName);
			if (curTask == null) return;

			_onExecuteTaskLua(curTask);
		}

		public IList<Task> GetTasksList()
		{
			return new List<Task>(_tasks.Values);
		}

		/// <summary>
		/// Scans the tasks in dictionary order. A locked task counts only when its cost is
		/// affordable. The first unlocked task decides the result: true, unless it is a Visit task
		/// whose map card is locked and the stars fall short of the card's unlock cost, which
		/// returns false at once.
		/// </summary>
		public bool IsAnyExecutableTask()
		{
			foreach (Task task in _tasks.Values) {
				if (task.locked) {
					if (CurrencyHelper.IsEnough(task.CurrencyType, task.Cost)) {
						return true;
					}
				} else {
					if (task.type == TaskType.Visit && ChaptersManager.Instance.CurChapter != null) {
						var mapScene = ChaptersManager.Instance.CurChapter.MapScene as MapAbstract;
						if (mapScene != null && mapScene.IsCardExists(task.sceneName)) {
							var sceneItem = (SceneItemLocCard)mapScene.GetItem(task.sceneName);
							if (sceneItem.IsLocked() && !CurrencyHelper.IsEnough(CurrencyType.Stars, sceneItem.GetUnlockStarCost())) {
								return false;
							}
						}
					}

					return true;
				}
			}

			return false;
		}

		public bool IsTaskExist(string taskName)
		{
			return _tasks.ContainsKey(taskName);
		}

		public bool IsTaskCompleted(string taskName)
		{
			return _completedTasks.Contains(taskName);
		}

		public bool IsTaskExistAndUnlocked(string taskName)
		{
			Task task;
			return _tasks.TryGetValue(taskName, out task) && !task.locked;
		}

		public bool IsEmpty()
		{
			return _tasks.Count == 0;
		}

		/// <summary>
		/// Schedules a local notification for each pending scheduler event named after a chapter
		/// task. The text comes from the string "N_" plus the event name in that chapter's locale
		/// group, which is loaded temporarily if it is not already present.
		/// </summary>
		public static void ScheduleLocalNotifications()
		{
			var events = EventScheduler.Instance.GetEventsList();

			for (int i = events.Count - 1; i >= 0; --i) {
				EventScheduler.Event evt = events[i];
				Match match = TaskRegex.Match(evt.Name);
				if (!match.Success) continue;

				int chapterIndex;
				if (!int.TryParse(match.Groups[1].Value, out chapterIndex)) continue;
				string chapterName = ChaptersManager.Instance.GetNameByIndex(chapterIndex);
				if (string.IsNullOrEmpty(chapterName)) continue;

				bool chapterLocLoaded = LocaleManager.Instance.IsGroupExists(chapterName);
				if (!chapterLocLoaded) ChaptersManager.Instance.LocalizationLoad(chapterName);
				LocaleManager.LocaleGroup localeGroup = LocaleManager.Instance.GetGroup(chapterName, false);
				if (localeGroup == null) continue;

				string notificationString;
				if (!localeGroup.TryGetString("N_" + evt.Name, out notificationString)) continue;
				// Localization loaded only for this lookup is destroyed again after the string is
				// found.
				if (!chapterLocLoaded) ChaptersManager.Instance.LocalizationDestroy(chapterName);

				// Remaining time is truncated to whole seconds, so 90.7 becomes 90; events already
				// due are skipped.
				var secToAchieve = evt.GetTimeRemains().TotalSeconds;
				if (secToAchieve > 0)
					LocalNotificationProvider.Schedule(notificationString, (int)secToAchieve);

			}
		}

		/// <summary>
		/// These wrappers return whether the Lua call ran, as reported by CallFunction.
		/// </summary>
		protected bool _onTaskCreatedLua(string taskName)
		{
			return _luaHelper.CallFunction("extern_OnTaskCreated", taskName);
		}

		protected bool _onTaskDoActionLua(Task task, string actionName)
		{
			return _luaHelper.CallFunction("extern_OnTaskDoAction", task, actionName);
		}

		protected bool _onExecuteTaskLua(Task task)
		{
			return _luaHelper.CallFunction("extern_OnExecuteTask", task);
		}

		protected bool _onTaskListUpdatedLua()
		{
			return _luaHelper.CallFunction("extern_OnTaskListUpdated");
		}

		/// <summary>
		/// Disposes every task still active when the manager is finalized.
		/// </summary>
		~ChapterTaskManager()
		{
			foreach (var import in _tasks.Values) {
				import.Dispose();
			}
		}
	}
}
