/*
 * Models one chapter task whose price, currency, button label and button behaviour all follow from
 * its TaskType and locked state. For Wait tasks the constructor registers a handler under the task
 * name that ends the timer, and picks up any event already scheduled under that name. DoAction
 * routes a button press to starting a timer, paying to skip or unlock, or running the task through
 * ChaptersManager.TaskManager. TimeEnd is the single exit of a timer: it clears timeEvent, deletes
 * the scheduled event, unlocks the task and fires endTimeAction. Dispose removes the handler again
 * for Wait tasks.
 */
using JetBrains.Annotations;
using ObleNia;
using ObleNia.Chapters;
using ObleNia.ResourceSystem.Internal;
using ObleNia.Windows;
using NLua;
using System;
using System.Collections.Generic;
using Game.Analytics;
using Game.Collections;
using Game.Helpers;
using Game.Windows;
using UnityEngine;

namespace Game.ChapterTasks
{
    public class Task : IDisposable
    {
        public string name;
        public TaskType type;
        public string icon;
        public int cost;
        public string dialogue;
        public string btnKey;
        public int time;
        public string sceneName;
        public string questItem;
        public List<FarmItem> farmItems;

        public bool locked;
        /// <summary>
        /// Null means no timer is running; Cost, ButtonTextKey and DoAction use it to tell a Wait
        /// task that still has to start from one that can only be skipped.
        /// </summary>
        public EventScheduler.Event timeEvent;

        /// <summary>
        /// Called once by TimeEnd and then cleared, so a new listener has to be set for each timer.
        /// </summary>
        public Action<Task> endTimeAction;

        /// <summary>
        /// True only while a skip payment started by DoAction is waiting for its result; TimeEnd
        /// uses it to close an open WinConfirmPay window if the timer finishes first.
        /// </summary>
        private bool _confirmPay;

        public Task(string name, TaskType type)
        {
            this.name = name;
            this.type = type;

            if(type == TaskType.Wait)
            {
                // The int argument is ignored; any call under this task's name ends the timer.
                HandlersHolder.Instance.AddHandler(name, (int v) =>
                {
                    TimeEnd();
                });

                // Returns null when nothing is scheduled under this name, which leaves the task in
                // the not-started state.
                timeEvent = EventScheduler.Instance.GetEvent(name);
            }
        }

        /// <summary>
        /// Stays null until SetSoundParameters runs, and also when the Lua table names no sounds.
        /// </summary>
        public TaskSoundSettings Sounds { get; private set; }

        /// <summary>
        /// Only Wait tasks registered a handler in the constructor, so only they remove one.
        /// </summary>
        public void Dispose()
        {
            if(type == TaskType.Wait)
                HandlersHolder.Instance.RemoveHandler(name);
        }


        public struct FarmItem
        {
            public ICollectionItem item;
            public int quantity;
        }

        /// <summary>
        /// Locked Wait tasks are free to start (no timer yet) and cost cost to skip once a timer
        /// runs; other locked tasks cost cost to unlock. Unlocked, only a Visit whose card is
        /// missing (the chapter's scene play cost) or a Pay task has a price; for example, an
        /// unlocked Visit whose card exists returns 0.
        /// </summary>
        public int Cost
        {
            get
            {
                if(locked)
                {
                    if(type == TaskType.Wait && timeEvent == null)
                        return 0;
                    return cost;
                }

                if(type == TaskType.Visit && !IsCardExists(sceneName))
                    return ChaptersManager.Instance.CurChapter.GetScenePlayCost(sceneName);

                if(type == TaskType.Pay)
                    return cost;

                return 0;
            }
        }

        /// <summary>
        /// Visit uses Energy only for the unlocked, card-missing case that Cost prices with the
        /// scene play cost; any other Visit uses Stars. An unknown type throws.
        /// </summary>
        public CurrencyType CurrencyType
        {
            get
            {
                switch(type)
                {
                    case TaskType.Visit:
                        if(!locked && !IsCardExists(sceneName))
                            return CurrencyType.Energy;
                        return CurrencyType.Stars;
                    case TaskType.Call:
                        return CurrencyType.Stars;
                    case TaskType.Wait:
                        return CurrencyType.Diamonds;
                    case TaskType.Pay:
                        return CurrencyType.Gold;
                    case TaskType.FarmItems:
                        return CurrencyType.Unknown;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// A non-empty btnKey overrides the type-based choice. Example: a locked Wait task with a
        /// running timer gives "BtnSkipTime", and the same task before its timer starts gives
        /// "StartTaskBtn".
        /// </summary>
        public string ButtonTextKey
        {
            get
            {
                if(!string.IsNullOrEmpty(btnKey))
                    return btnKey;

                switch(type)
                {
                    case TaskType.Visit:
                        if(locked)
                            return "BtnUnlock";
                        return !IsCardExists(sceneName) ? "StartTaskBtn" : "BtnVisit";
                    case TaskType.Call:
                        return "CallTaskBtn";
                    case TaskType.Wait:
                        if(!locked)
                            return "BtnDone";
                        return timeEvent == null ? "StartTaskBtn" : "BtnSkipTime";
                    case TaskType.Pay:
                        return !locked ? "BtnDone" : "BtnPay";
                    case TaskType.FarmItems:
                        return !IsFarmItemsCollected() ? "BtnDetails" : "BtnExecute";
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// updateTaskBtn is called whenever the task stays on screen; paths that execute the task
        /// do not call it.
        /// </summary>
        public void DoAction(WinChapterTasks win, Action updateTaskBtn)
        {
            switch(type)
            {
                case TaskType.Wait:
                    if(locked)
                    {
                        if(timeEvent == null)
                        {
                            // The finish listener is added under the same name the constructor
                            // registered its handler with, and the window starts showing this
                            // timer.
                            timeEvent = EventScheduler.Instance.AddEvent(name, time, false);
                            timeEvent.AddOnFinishListener(name);
                            win.StartTimer(this);
                            updateTaskBtn();
                        }
                        else
                        {
                            _confirmPay = true;
                            // The economy event is logged before TimeEnd clears timeEvent, while
                            // Cost still returns the skip price; after TimeEnd a still-locked Wait
                            // task would report 0.
                            CurrencyHelper.Pay(CurrencyType, Cost, result =>
                            {
                                _confirmPay = false;

                                if(result)
                                {
                                    Statistics.Instance.EconomyEvent(CurrencyType, -Cost, "skip_wait_task");
                                    TimeEnd();
                                }

                                updateTaskBtn();
                            }, true);
                        }
                    }
                    else
                    {
                        Execute();
                    }
                    break;

                case TaskType.Visit:
                case TaskType.Call:
                case TaskType.Pay:
                    if(locked)
                    {
                        // A successful unlock payment runs Call and Pay tasks straight away and
                        // skips the button refresh; a Visit task is only unlocked and its button
                        // refreshed.
                        CurrencyHelper.Pay(CurrencyType, Cost, result =>
                        {
                            if(result)
                            {
                                Statistics.Instance.EconomyEvent(CurrencyType, -Cost, "task");
                                ChaptersManager.TaskManager.UnlockTask(name);

                                if(type == TaskType.Call || type == TaskType.Pay)
                                {
                                    Execute();
                                    return;
                                }
                            }

                            updateTaskBtn();
                        }, false);
                    }
                    else
                    {
                        // An unlocked Pay task is executed here without a charge, although its
                        // Cost is non-zero; only an unlocked Visit with a missing card pays here.
                        if(Cost > 0 && type != TaskType.Pay)
                        {
                            CurrencyHelper.Pay(CurrencyType, Cost, result =>
                            {
                                if(result)
                                {
                                    Statistics.Instance.EconomyEvent(CurrencyType, -Cost, "task");
                                    Execute();
                                }
                                else
                                {
                                    updateTaskBtn();
                                }
                            }, true);
                        }
                        else
                        {
                            Execute();
                        }
                    }
                    break;

                case TaskType.FarmItems:
                    // The tasks window is closed before either branch, so the farm info action or
                    // the execution runs without it.
                    WindowsManager.Instance.CloseWindow<WinChapterTasks>();

                    if(IsFarmItemsCollected())
                        Execute();
                    else
                        DoAction("farm_task_info");
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// True when every entry's item Quantity reaches the required quantity, and true for an
        /// empty list; for example, needing 3 with 2 held stops the loop and returns false.
        /// </summary>
        public bool IsFarmItemsCollected()
        {
            var collected = true;

            for(var i = 0; i < farmItems.Count; i++)
            {
                var farmItem = farmItems[i];

                if(farmItem.item.Quantity >= farmItem.quantity)
                    continue;

                collected = false;
                break;
            }

            return collected;
        }

        /// <summary>
        /// Reattaches to an event that is still scheduled under this task's name; a call count
        /// above zero for this name ends the timer at once.
        /// </summary>
        public void InitTimer()
        {
            var timeEvent = EventScheduler.Instance.GetEvent(name);
            if(timeEvent != null)
            {
                this.timeEvent = timeEvent;
                var counter = timeEvent.GetAndResetHandlerCallsCount(name);
                if(counter > 0)
                    TimeEnd();
            }
        }


        public void SetSoundParameters(LuaTable table)
        {
            Sounds = TaskSoundSettings.Parse(table);
        }

        /// <summary>
        /// Looks up a card with the given name on the current chapter's map scene.
        /// </summary>
        protected bool IsCardExists(string cardName)
        {
            return ChaptersManager.Instance.CurChapter.MapScene.IsCardExists(cardName);
        }

        /// <summary>
        /// The null check makes TimeEnd act once per timer; a second call after timeEvent was
        /// cleared returns without unlocking or calling the listener again.
        /// </summary>
        protected void TimeEnd()
        {
            if(timeEvent == null)
                return;

            if(_confirmPay && WindowsManager.Instance.IsWindowOpened<WinConfirmPay>())
                WindowsManager.Instance.CloseWindow<WinConfirmPay>();

            timeEvent = null;
            EventScheduler.Instance.DeleteEvent(name);

            ChaptersManager.TaskManager.UnlockTask(name);

            if(endTimeAction != null)
                endTimeAction(this);
            endTimeAction = null;
        }

        /// <summary>
        /// Both helpers pass only the task name, so the task manager identifies the task by name.
        /// </summary>
        protected void DoAction(string actionName)
        {
            ChaptersManager.TaskManager.DoTaskAction(name, actionName);
        }

        protected void Execute()
        {
            ChaptersManager.TaskManager.ExecuteTask(name);
        }
    }
}
