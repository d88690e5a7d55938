/*
 * Checks the event scheduler: events saved and restored across a restart, the debug console's tf
 * command moving time on, one-shot, restarted and repeating events, and calls kept for handlers
 * that were missing. Handlers are registered by name in HandlersHolder before Boot.Start, and each
 * event names its handler when created; firing calls that handler with a count. BuildConsole
 * places a fully wired DarkConsole in the start scene through Boot.Start's addToScene. Type then
 * feeds the console a command the way pressing Enter would.
 */
using System;
using System.Reflection;
using System.Threading;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class EventSchedulerTests
    {
        /// <summary>
        /// Static so that the handler lambda registered in RestoreAndMoveOn can add to it.
        /// </summary>
        private static int _calls;

        [Fact]
        public void EventIsSavedRestoredAndFiredWhenTheConsoleMovesTimeOn()
        {
            var dataPath = Boot.NewFolder();
            Isolated.Run(AddEvent, dataPath);
            Isolated.Run(RestoreAndMoveOn, dataPath);
        }

        private static void AddEvent(string dataPath)
        {
            Boot.Start(dataPath);
            // This first run only creates and saves the 60-second event, with no t1_done handler
            // registered.
            EventScheduler.Instance.GetOrAddEvent("t1_timer", "t1_done", 60);
        }

        private static void RestoreAndMoveOn(string dataPath)
        {
            // The handler must be registered before Boot.Start, which is when the saved event is
            // restored.
            HandlersHolder.Instance.AddHandler("t1_done", (Action<int>)(count => _calls += count));
            DarkConsole console = null;
            Boot.Start(dataPath, () => console = BuildConsole());
            var evt = EventScheduler.Instance.GetEvent("t1_timer");
            Assert.True(evt.IsActive());
            // Some time passed between the runs, so less than 60 seconds but at least 1 is
            // expected to remain.
            Assert.InRange(evt.GetTimeRemains().TotalSeconds, 1, 60);
            EngineHost.Step();
            Assert.Equal(0, _calls);

            // tf 60 moves scheduler time on by 60 seconds. The next step fires the event once with
            // a count of 1, and the event is no longer active.
            Type(console, "tf 60");
            EngineHost.Step();
            Assert.Equal(1, _calls);
            Assert.False(evt.IsActive());
        }

        [Fact]
        public void RepeatingEventIsReArmedAndInactiveOrStoppedEventsDoNotFire()
        {
            Isolated.Run(RulesBody);
        }

        private static void RulesBody()
        {
            var calls = new int[4];
            for (var i = 0; i < calls.Length; i++)
            {
                var index = i;
                HandlersHolder.Instance.AddHandler("t1_h" + i, (Action<int>)(count => calls[index] += count));
            }
            var boot = Boot.Start();
            var scheduler = EventScheduler.Instance;
            // A stopped event never calls t1_h2. An event created without a time stays inactive,
            // so t1_h1 is never called.
            scheduler.GetOrAddEvent("t1_stopped", "t1_h2", 1);
            scheduler.StopEvent("t1_stopped");
            var idle = scheduler.GetOrAddEvent("t1_idle", "t1_h1");

            // A restart with a later time is not fired at the earlier one.
            var later = scheduler.GetOrAddEvent("t1_later", "t1_h3", 1);
            // Restarted with 3 seconds, the event has still not fired and stays active 1.5 seconds
            // later, past its first 1-second end.
            scheduler.StartEvent("t1_later", 3);
            var end = DateTime.UtcNow.AddSeconds(1.5);
            boot.StepUntil(() => DateTime.UtcNow > end);
            Assert.Equal(0, calls[3]);
            Assert.True(later.IsActive());
            scheduler.StopEvent("t1_later");

            // A one-shot event that its own finish handler starts again stays active.
            var restarts = 0;
            // restarts++ == 0 is true only on the first call, so the handler starts t1_again
            // exactly once. The event stays active after firing.
            HandlersHolder.Instance.AddHandler("t1_again_h", (Action<int>)(count => { if (restarts++ == 0) scheduler.StartEvent("t1_again"); }));
            var again = scheduler.GetOrAddEvent("t1_again", "t1_again_h", 1);
            boot.StepUntil(() => restarts > 0);
            Assert.True(again.IsActive());
            scheduler.StopEvent("t1_again");

            // The last argument makes the event repeat. After its first fire it is re-armed with
            // at most 1 second left.
            var repeating = scheduler.GetOrAddEvent("t1_repeat", "t1_h0", 1, true);

            boot.StepUntil(() => calls[0] > 0);
            Assert.True(repeating.IsActive());
            Assert.InRange(repeating.GetTimeRemains().TotalSeconds, 0, 1);
            Assert.False(idle.IsActive());
            Assert.Equal(0, calls[1] + calls[2]);
        }

        [Fact]
        public void CallsMissedWithoutAHandlerAreKeptOverARestart()
        {
            var dataPath = Boot.NewFolder();
            Isolated.Run(FireUnhandled, dataPath);
            Isolated.Run(CountMissed, dataPath);
        }

        private static void FireUnhandled(string dataPath)
        {
            var boot = Boot.Start(dataPath);
            // No t1_late_h handler is registered, so the fire is counted instead. The next run
            // reads that count back.
            var evt = EventScheduler.Instance.GetOrAddEvent("t1_late", "t1_late_h", 1);
            boot.StepUntil(() => !evt.IsActive());
        }

        private static void CountMissed(string dataPath)
        {
            Boot.Start(dataPath);
            Assert.Equal(1, EventScheduler.Instance.GetEvent("t1_late").GetAndResetHandlerCallsCount("t1_late_h"));
        }

        // Boots as Boot.Start does, with the debug console in the start scene, as DCLoader's
        // dcObject would place it (scene content).
        private static DarkConsole BuildConsole()
        {
            var go = new GameObject("DarkConsole", typeof(RectTransform));
            // The object stays inactive while fields are filled. DarkConsole's Awake and OnEnable,
            // per Unity, wait for SetActive(true), so they find everything set.
            go.SetActive(false);
            var console = go.AddComponent<DarkConsole>();
            var scroll = Child<ScrollRect>(go);
            StartScene.Set(scroll, "m_Content", Child<RectTransform>(go));
            StartScene.Set(scroll, "m_Viewport", Child<RectTransform>(go));
            var view = Child<DCOptimizedScrollView>(go);
            StartScene.Set(view, "scrollRect", scroll);
            StartScene.Set(console, "optimizedScrollView", view);
            StartScene.Set(console, "scrollrect", scroll);
            StartScene.Set(console, "mainPanel", Child<RectTransform>(go));
            StartScene.Set(console, "logStringPrefab", Child<LogString>(go));
            StartScene.Set(console, "inputField", Child<InputField>(go));
            StartScene.Set(console, "logTextField", Child<Text>(go));
            StartScene.Set(console, "inputTextField", Child<Text>(go));
            StartScene.Set(console, "acPanel", Child<RectTransform>(go));
            StartScene.Set(console, "acStringObj", Child<Text>(go).gameObject);
            StartScene.Set(console, "btnHome", Child<Button>(go));
            StartScene.Set(console, "btnEnd", Child<Button>(go));
            go.SetActive(true);
            return console;
        }

        // What the console does with a command typed into its field and ended with Enter.
        private static void Type(DarkConsole console, string command)
        {
            // inputField is private, so it is read by reflection.
            var input = (InputField)typeof(DarkConsole).GetField("inputField", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(console);
            input.text = command;
            // Invoking onEndEdit is what ending the edit with Enter does, and it runs the typed
            // command.
            input.onEndEdit.Invoke(input.text);
        }

        private static T Child<T>(GameObject parent) where T : Component
        {
            var go = new GameObject(typeof(T).Name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            // A GameObject created with RectTransform already has it as its transform, so it is
            // returned rather than added a second time.
            return typeof(T) == typeof(RectTransform) ? (T)(Component)go.transform : go.AddComponent<T>();
        }
    }
}
