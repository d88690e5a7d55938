/*
 * Lists the current chapter's tasks, one ChapterTaskObject row per task, with a localized
 * description, an icon and an action button. Wait tasks also get a countdown. Live timers are
 * subscribed through RegisterTimer and recorded in three parallel lists so OnDestroy can
 * unsubscribe each one. Rows are indexed by task name so StartTimer and EndTime can find them
 * later. Farm-item icons are loaded on demand and tracked so they can be unloaded with the window.
 * With no tasks, a message is shown that depends on how many paintings are still uncompleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObleNia;
using ObleNia.Chapters;
using ObleNia.ResourceSystem;
using ObleNia.Windows;
using UnityEngine;
using UnityEngine.UI;
using Game.Collections;
using Game.UI;
using Game.Paintings;
using Game.Helpers;
using ObleNia.UI;
using ObleNia.ResourceSystem.Internal;

namespace Game.Windows
{
    /// <summary>
    /// Presents one task row; the window drives it entirely through these setters.
    /// </summary>
    public class ChapterTaskObject : MonoBehaviour
    {
        [SerializeField]
        protected CommonPayButton actionBtn;
        [SerializeField]
        protected GartevikImage iconImage;
        [SerializeField]
        protected Text taskText;
        [SerializeField]
        protected Text timeText;

        protected void Awake()
        {
            // The timer label starts hidden and only appears when ShowTimer is called for wait
            // tasks.
            timeText.gameObject.SetActive(false);
        }

        public CommonPayButton ActionButton { get { return actionBtn; } }

        public void SetTaskIcon(LoadedSprite icon)
        {
            iconImage.LoadedSprite = icon;
        }

        public void SetTaskText(string text)
        {
            taskText.text = text;
        }

        public void ShowTimer()
        {
            timeText.gameObject.SetActive(true);
        }

        public void SetTimer(string time)
        {
            timeText.text = time;
        }
    }
    public class WinChapterTasks : WinBase
    {
        [SerializeField]
        protected ChapterTaskObject taskObjectPrefab;
        [SerializeField]
        protected GameObject tasksPanel;
        [SerializeField]
        protected GameObject noTasksPanel;
        [SerializeField]
        protected Text noTasksText;
        [SerializeField]
        protected Transform tasksContentRoot;

        /// <summary>
        /// Parallel lists: entry i in each of the three belongs to the same RegisterTimer call,
        /// which appends to all of them together so OnDestroy can undo them by index.
        /// </summary>
        protected readonly List<Game.ChapterTasks.Task> timerTaskList = new List<Game.ChapterTasks.Task>();
        protected readonly List<Action<TimeSpan >> delegateList = new List<Action<TimeSpan>>();
        protected readonly List<Action<Game.ChapterTasks.Task>> delegateList1 = new List<Action<Game.ChapterTasks.Task>>();

        /// <summary>
        /// Keyed by task name; Dictionary.Add throws if two tasks share a name.
        /// </summary>
        protected readonly Dictionary<string, ChapterTaskObject> objects = new Dictionary<string, ChapterTaskObject>(); 

        /// <summary>
        /// Only icons confirmed present by GetIcon are recorded here, and UnloadFarmIcons releases
        /// exactly these.
        /// </summary>
        protected readonly List<ICompositeKey> farmItemsIcons = new List<ICompositeKey>(2);

        public override bool IsBackClickClose { get { return true; } }

        protected override void Initialize(params object[] args)
        {
            IList<Game.ChapterTasks.Task> taskList = ChaptersManager.TaskManager.GetTasksList();
            LocaleManager.LocaleGroup locale = LocaleManager.Instance.GetGroup(ChaptersManager.Instance.CurChapterName, true);

            for (int ind = 0; ind < taskList.Count; ind++)
            {
                var task = taskList[ind];

                var taskObj = Instantiate(taskObjectPrefab, tasksContentRoot, false);
                taskObj.SetTaskIcon(GetIcon(task));

                var taskText = locale.GetString(task.name);
                if (task.type == ChapterTasks.TaskType.Wait)
                {
                    // Converts to the largest fitting unit with integer division: 7200 gives 2 and
                    // "hPlural", 90 gives 1 and "mPlural", 45 stays 45 with "sPlural"; the plural
                    // index is appended to the key.
                    int time = task.time;
                    string postfix;
                    if (time >= 3600)
                    {
                        time /= 3600;
                        postfix = "hPlural";
                    }
                    else if (time >= 60)
                    {
                        time /= 60;
                        postfix = "mPlural";
                    }
                    else
                    {
                        postfix = "sPlural";
                    }
                    taskText = TextUtils.FArgs(taskText, time, Locale.GetString(postfix + TextUtils.GetPluralIndex(time)));
                }
                else if (task.type == ChapterTasks.TaskType.Pay)
                {
                    // Pay tasks show their cost with a gold plural form picked by the same plural
                    // index.
                    taskText = TextUtils.FArgs(taskText, task.Cost, Locale.GetString("GoldPlural" + TextUtils.GetPluralIndex(task.Cost)));
                }

                taskObj.SetTaskText(taskText);
                // The button shows the task's cost unless it is an unlocked Pay task, which shows
                // 0; for example, an unlocked pay task costing 100 displays 0.
                taskObj.ActionButton.SetParams(Locale.GetString(task.ButtonTextKey), task.CurrencyType, task.type != ChapterTasks.TaskType.Pay || task.locked ? task.Cost : 0);
                // task and taskObj are declared inside the loop, so each listener keeps its own
                // row and task.
                taskObj.ActionButton.onClick.AddListener(() =>
                    {
                        OnClickButton(taskObj, task);
                    });

                // A wait task with a time event gets a live countdown; one without an event but
                // unlocked shows a timer fixed at zero; a locked one without an event shows no
                // timer.
                if (task.type == ChapterTasks.TaskType.Wait)
                {
                    if (task.timeEvent != null)
                    {
                        RegisterTimer(task, taskObj);
                    }
                    else if (!task.locked)
                    {
                        taskObj.ShowTimer();
                        UpdateTimer(taskObj, TimeSpan.Zero);
                    }
                }

                objects.Add(task.name, taskObj);
            }
            // Toggles between the task list and the no-tasks message.
            SetTaskPanelActive(taskList.Count > 0);
        }

        /// <summary>
        /// Farm-item tasks use the first farm item's sprite, keyed by "&lt;collection&gt;_icon" and
        /// the item name, with "_common_items" when the item has no collection; other tasks use the
        /// task's icon, or a default chosen by type.
        /// </summary>
        protected LoadedSprite GetIcon(ChapterTasks.Task task)
        {
            if (task.type == ChapterTasks.TaskType.FarmItems)
            {
                if (task.farmItems.Count < 1)
                    return null;
                var farmItem = task.farmItems[0];
                ICollectionItem item = farmItem.item;
                string colName = item.Collection == null ? "_common_items" : item.Collection.Name;
                CompositeKey iconKey = new CompositeKey(colName + "_icon", item.Name);
                var resManager = ResManagerProvider.GetManager<IGraphSpriteResManager>();
                resManager.LoadResource(iconKey.FullKey, this, false, true);
                // The result is read through HasResource rather than the load call; only a found
                // icon is recorded for unloading and returned.
                if (resManager.HasResource(iconKey.FullKey, this))
                {
                    farmItemsIcons.Add(iconKey);
                    return resManager.GetResource(iconKey.FullKey).LoadedSprite;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                string icon = task.icon;
                if (icon == null)
                {
                    switch (task.type)
                    {
                        case ChapterTasks.TaskType.Visit: icon = "icon_find_object";
                            break;
                        case ChapterTasks.TaskType.Call: icon = "icon_phone_call";
                            break;
                        case ChapterTasks.TaskType.Wait: icon = "icon_wait_time";
                            break;
                        case ChapterTasks.TaskType.Pay: icon = "icon_pay";
                            break;
                        // A task type without a default icon and with no icon of its own throws
                        // here.
                        default: throw new System.ArgumentOutOfRangeException();
                    }
                }
                var scenesManager = ResManagerProvider.Get<IGraphSceneResource>();
                // Looks in the chapter's map scene first and falls back to the shared "common" UI
                // resource when the sprite is not there.
                var sprite = scenesManager.GetResource (ChaptersManager.Instance.CurChapter.MapSceneName).GetLoadedSprite (icon);
                if (sprite == null)
                {
                    var uiManager = ResManagerProvider.Get<IGraphUiResource>();
                    sprite = uiManager.GetResource("common").GetLoadedSprite(icon, true);
                }
                return sprite;
            }
        }

        /// <summary>
        /// Wires a countdown row to a task's time event: per-tick updates and the end-of-time
        /// action are subscribed, the periodic event starts with a period of 1000, and the text is
        /// set at once so it is correct before the first tick.
        /// </summary>
        protected void RegisterTimer(ChapterTasks.Task task, ChapterTaskObject obj)
        {
            obj.ShowTimer();
            Action<TimeSpan> del = (time) =>
                {
                    UpdateTimer(obj, time);
                };
            Action<ChapterTasks.Task> delegate1 = (tsk) =>
                {
                    EndTime(obj, tsk);
                };
            task.endTimeAction += delegate1;
            task.timeEvent.AddOnTimePeriodListener(del);
            task.timeEvent.StartPeriodicEvent(1000);
            UpdateTimer(obj, task.timeEvent.GetTimeRemains());

            timerTaskList.Add(task);
            delegateList.Add(del);
            delegateList1.Add(delegate1);
        }

        /// <summary>
        /// Undoes each RegisterTimer by the same index in all three lists; entries whose time event
        /// is now null are skipped entirely.
        /// </summary>
        protected override void OnDestroy ()
        {
            for (int ind = 0; ind < timerTaskList.Count; ind++)
            {
                var timeEvent = timerTaskList[ind].timeEvent;
                if (timeEvent != null)
                {
                    timeEvent.StopPeriodicEvent();
                    timeEvent.RemoveTimePeriodListener (delegateList [ind]);
                    timerTaskList[ind].endTimeAction -= delegateList1[ind];
                }
            }
            UnloadFarmIcons();
            base.OnDestroy();
        }

        protected void UpdateTimer(ChapterTaskObject taskObj, TimeSpan time)
        {
            float seconds = (float) time.TotalSeconds;
            // Negative remaining time is clamped to 0 so the display never counts below zero.
            if (seconds < 0) seconds = 0f;
            taskObj.SetTimer(Tools.TimeToString(seconds, true));
        }

        /// <summary>
        /// The timer row is looked up by task name, while the button is reset on the passed row and
        /// now shows the full cost.
        /// </summary>
        protected void EndTime(ChapterTaskObject taskObj, ChapterTasks.Task task)
        {
            UpdateTimer(objects[task.name], TimeSpan.Zero);
            taskObj.ActionButton.SetParams(Locale.GetString(task.ButtonTextKey), task.CurrencyType, task.Cost);
        }

        protected void SetTaskPanelActive(bool value)
        {
            tasksPanel.SetActive(value);
            noTasksPanel.SetActive(!value);
            // With no tasks, the message depends on uncompleted paintings: with 3 left it formats
            // "NoTasks_col" with 3 and the matching "colPlural" form; with 0 it shows "NoTasks".
            if (!value)
            {
                var uncompletedCount =
                    PaintingsManager.Instance.GetUncompletedPicturesCount(
                        ChaptersManager.Instance.CurChapterName);
                if (uncompletedCount > 0)
                {
                    var locGet = Locale.GetString("NoTasks_col");
                    var colLoc = LocaleManager.Instance.GetString("common", "colPlural" + TextUtils.GetPluralIndex(uncompletedCount));
                    noTasksText.text = TextUtils.FArgs(locGet, uncompletedCount, colLoc);
                }
                else
                {
                    noTasksText.text = Locale.GetString("NoTasks");
                }
            }

        }

        /// <summary>
        /// The task performs its own action with this window and a callback that resets the button
        /// to the full cost.
        /// </summary>
        protected void OnClickButton(ChapterTaskObject taskObj, ChapterTasks.Task task)
        {
            task.DoAction(this, () => taskObj.ActionButton.SetParams(Locale.GetString(task.ButtonTextKey), task.CurrencyType, task.Cost));
        }

        /// <summary>
        /// Called from outside to start a countdown for an existing row; the task's name must
        /// already be in objects, or the lookup throws.
        /// </summary>
        public void StartTimer(ChapterTasks.Task task)
        {
            RegisterTimer(task, objects[task.name]);
        }

        /// <summary>
        /// Releases every tracked farm icon with this window as the owner, then clears the list so
        /// a second call does nothing.
        /// </summary>
        protected void UnloadFarmIcons()
        {
            var manager = ResManagerProvider.GetManager<IGraphSpriteResManager>();
            foreach (var icon in farmItemsIcons)
            {
                manager.UnLoadResource(icon.FullKey, this, false, true);
            }
            farmItemsIcons.Clear();
        }
    }
}
