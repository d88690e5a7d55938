/*
 * Checks chapter loading and chapter tasks by booting the game with Boot.Start inside
 * Isolated.Run. Tests whose state must survive a restart make one folder with Boot.NewFolder and
 * pass it to two runs in turn, so the second run boots on whatever the first one saved there.
 * StartChapter is the shared start for the task tests: boot, load case01, then call OnLoadingEnd
 * by hand. It has to, because the test expects the chapter's scenes to be missing, which is only
 * logged, so nothing else reaches that step.
 */
using System;
using System.IO;
using System.Reflection;
using Game.ChapterTasks;
using Game.Collections;
using ObleNia.Chapters;
using Xunit;

namespace Game.Tests
{
    public class ChaptersTests
    {
        [Fact]
        public void LoadingAChapterRunsItsHooksUpToItsScenes()
        {
            Isolated.Run(LoadChapter);
        }

        private static void LoadChapter()
        {
            var boot = Boot.Start();
            var chapters = ChaptersManager.Instance;
            // Index 0 must be case01. _common_lua, which is also a folder under Scripts/Chapters,
            // must not count as a chapter, so its lookup gives -1.
            Assert.Equal("case01", chapters.GetNameByIndex(0));
            Assert.Equal(-1, chapters.GetIndexByName("_common_lua"));

            // LoadChapter returns true although no case01_map or case01_quest_items scene exists;
            // each miss is only logged.
            Assert.True(chapters.LoadChapter("case01"));
            Assert.Equal("case01_map", chapters.CurChapter.MapSceneName);
            Assert.True(boot.Logged("There is no scene with name: case01_map"));
            Assert.True(boot.Logged("There is no scene with name: case01_quest_items"));
            // The entry counter is still 0 here. The OnLoadingEnd call below is what raises it to
            // 1 and creates the first task, t0_visit.
            Assert.Equal(0, DataAccess.Instance.ChapterValueGetAs("case01", "entryCount", 0));

            // Once the scenes would have loaded, ScenesManager calls the chapter's loading end.
            chapters.CurChapter.OnLoadingEnd();
            Assert.True(ChaptersManager.TaskManager.IsTaskExist("t0_visit"));
            Assert.Equal(1, DataAccess.Instance.ChapterValueGetAs("case01", "entryCount", 0));
        }

        [Fact]
        public void TasksProgressByTheirRulesAndAreKeptAfterARestart()
        {
            var dataPath = Boot.NewFolder();
            // Both runs get the same folder, so CheckTasksKept boots on the task state that
            // ProgressTasks left behind.
            Isolated.Run(ProgressTasks, dataPath);
            Isolated.Run(CheckTasksKept, dataPath);
        }

        private static Boot StartChapter(string dataPath)
        {
            var boot = Boot.Start(dataPath);
            ChaptersManager.Instance.LoadChapter("case01");
            ChaptersManager.Instance.CurChapter.OnLoadingEnd();
            return boot;
        }

        private static void ProgressTasks(string dataPath)
        {
            StartChapter(dataPath);
            var tasks = ChaptersManager.TaskManager;

            // A task with a cost stays locked until it is paid: a Visit unlocks for stars.
            var visit = tasks.GetTask("t0_visit");
            Assert.True(visit.locked);
            Assert.Equal("BtnUnlock", visit.ButtonTextKey);
            Player.ModifyStars(8);
            var updated = false;
            // DoAction must call the callback it is given for updated to become true. The 3 stars
            // left after the unlock are exactly what the call task spends next, since the balance
            // then reads 0.
            visit.DoAction(null, () => updated = true);
            Assert.True(updated);
            Assert.False(visit.locked);
            Assert.Equal(3, Player.Stars);

            // Call (stars) and Pay (gold) run as soon as they are paid; the chapter completes them.
            tasks.CreateTask("t0_call");
            Assert.Equal(CurrencyType.Stars, tasks.GetTask("t0_call").CurrencyType);
            tasks.GetTask("t0_call").DoAction(null, null);
            Assert.True(tasks.IsTaskCompleted("t0_call"));
            Assert.Equal(0, Player.Stars);
            tasks.CreateTask("t0_pay");
            // ModifyGold takes a change, not a total, so adding 100 minus the current gold sets
            // the balance to exactly 100 whatever the boot left. Paying the task then brings it to
            // 0.
            Player.ModifyGold(100 - Player.Gold);
            tasks.GetTask("t0_pay").DoAction(null, null);
            Assert.True(tasks.IsTaskCompleted("t0_pay"));
            Assert.Equal(0, Player.Gold);

            // FarmItems: open, and ready once the collection items reach their quantity.
            tasks.CreateTask("t0_farm");
            var farm = tasks.GetTask("t0_farm");
            Assert.False(farm.locked);
            Assert.Equal("BtnDetails", farm.ButtonTextKey);
            var magnifier = CollectionsManager.Instance.GetItem("magnifier");
            Assert.Equal(LockState.InTask, magnifier.LockState);
            Assert.Equal(50, magnifier.TaskChance);
            // Raising the magnifier to 2 flips the farm button from details to execute with no
            // further call on the task, so the key follows the item quantities.
            magnifier.Quantity = 2;
            Assert.Equal("BtnExecute", farm.ButtonTextKey);

            // Wait: free to start; once its timer runs, the skip costs diamonds. The timer is
            // started as the tasks window (engine content) does.
            tasks.CreateTask("t0_wait");
            var wait = tasks.GetTask("t0_wait");
            Assert.Equal("StartTaskBtn", wait.ButtonTextKey);
            Assert.Equal(0, wait.Cost);
            // The event is named after the task and runs for the task's time, and the task name is
            // registered as its finish listener. Only after both steps does the button switch to
            // skip and the cost rise from 0 to 10 diamonds.
            wait.timeEvent = EventScheduler.Instance.AddEvent(wait.name, wait.time);
            wait.timeEvent.AddOnFinishListener(wait.name);
            Assert.Equal("BtnSkipTime", wait.ButtonTextKey);
            Assert.Equal(10, wait.Cost);
            Assert.Equal(CurrencyType.Diamonds, wait.CurrencyType);
        }

        private static void CheckTasksKept(string dataPath)
        {
            var boot = StartChapter(dataPath);
            var tasks = ChaptersManager.TaskManager;
            Assert.False(tasks.GetTask("t0_visit").locked);
            Assert.True(tasks.IsTaskCompleted("t0_call"));
            Assert.True(tasks.IsTaskCompleted("t0_pay"));
            Assert.Equal("BtnExecute", tasks.GetTask("t0_farm").ButtonTextKey);

            // The running wait is restored; when its time is up (the console's tf moves it on)
            // the task unlocks.
            var wait = tasks.GetTask("t0_wait");
            // The wait is still locked after the restart because its saved event is restored with
            // time left.
            Assert.True(wait.locked);
            Assert.Equal("BtnSkipTime", wait.ButtonTextKey);
            // TimeForward is non-public, so it is reached by reflection and moves the scheduler on
            // by the task's full time. The unlock happens on a later frame, hence StepUntil rather
            // than an immediate check.
            typeof(EventScheduler).GetMethod("TimeForward", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(EventScheduler.Instance, new object[] { wait.time });
            boot.StepUntil(() => !wait.locked);
            Assert.Equal("BtnDone", wait.ButtonTextKey);

            // The farm task is ready because the earlier run left the magnifier at 2, so executing
            // it completes it and records it as the last completed task.
            tasks.ExecuteTask("t0_farm");
            Assert.True(tasks.IsTaskCompleted("t0_farm"));
            Assert.Equal("t0_farm", tasks.LastCompletedTaskName);
        }

        [Fact]
        public void UnknownChaptersAndTasksAreRefused()
        {
            var dataPath = Boot.NewFolder();
            Isolated.Run(FirstStart, dataPath);
            // Between the two runs, a folder named !draft with a minimal _chapter.lua is added to
            // the chapters. The second run checks that it is not taken up as a chapter.
            var draft = Path.Combine(dataPath, "Scripts", "Chapters", "!draft");
            Directory.CreateDirectory(draft);
            File.WriteAllText(Path.Combine(draft, "_chapter.lua"), "chapter_settings = {}");
            Isolated.Run(RefuseUnknown, dataPath);
        }

        private static void FirstStart(string dataPath)
        {
            Boot.Start(dataPath);
        }

        private static void RefuseUnknown(string dataPath)
        {
            var boot = Boot.Start(dataPath);
            var chapters = ChaptersManager.Instance;
            Assert.Equal(-1, chapters.GetIndexByName("!draft"));
            // Only one chapter exists, so index 1 has no name.
            Assert.Null(chapters.GetNameByIndex(1));
            // With no chapter loaded yet, moving to the next one fails and logs that the current
            // chapter was never loaded. An unknown name or the out-of-range index 5 also returns
            // false and leaves nothing loaded.
            Assert.False(chapters.LoadNextChapter());
            Assert.True(boot.Logged("current chapter never been loaded"));
            Assert.False(chapters.LoadChapter("case99"));
            Assert.False(chapters.LoadChapter(5));
            Assert.False(chapters.IsChapterLoaded);

            chapters.LoadChapter(0);
            chapters.CurChapter.OnLoadingEnd();
            // With case01 loaded and no second chapter, moving on fails as the last chapter.
            Assert.False(chapters.LoadNextChapter());
            Assert.True(boot.Logged("current chapter is the last one"));

            var tasks = ChaptersManager.TaskManager;
            // OnLoadingEnd already created t0_visit, so a second create only logs, and the active
            // count stays 1.
            tasks.CreateTask("t0_visit");
            Assert.True(boot.Logged("Task 't0_visit' already exists!"));
            Assert.Equal(1, tasks.ActiveTasksCount);
            Assert.Null(tasks.GetTask("t0_none"));
            // A name with no task definition gives null from GetTask. CreateTask throws with a
            // message that names extern_GetTaskTable and leaves no task behind.
            var error = Assert.Throws<Exception>(() => tasks.CreateTask("t0_none"));
            Assert.Contains("extern_GetTaskTable", error.Message);
            Assert.False(tasks.IsTaskExist("t0_none"));
        }

    }
}
