/*
 * Tests that wait timers become local notifications when the game pauses, and that notifications
 * are cancelled at start and on resume. Three fresh boots share one folder. The first adds a
 * chapter script folder. The second reads that chapter's index and installs locale texts keyed by
 * it. The third schedules timers and drives pause and resume through EngineHost.
 */
using System.IO;
using System.Text.RegularExpressions;
using ObleNia.Chapters;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class NotificationTests
    {
        private const string Chapter = "notification_test";

        [Fact]
        public void WaitTimersAreScheduledOnPauseAndCancelledAtStartAndResume()
        {
            var dataPath = Boot.NewFolder();
            Isolated.Run(AddChapter, dataPath);
            Isolated.Run(AddChapterStrings, dataPath);
            Isolated.Run(PauseAndResume, dataPath);
        }

        // The installed scripts get a chapter of the test's own.
        private static void AddChapter(string dataPath)
        {
            Boot.Start(dataPath);
            var folder = Directory.CreateDirectory(Path.Combine(dataPath, "Scripts", "Chapters", Chapter)).FullName;
            File.WriteAllText(Path.Combine(folder, "_chapter.lua"), "-- a chapter of the notification test\n");
        }

        // Its locale holds the texts of notifications for its timers "t<index>_wait" and "t<index>_idle".
        private static void AddChapterStrings(string dataPath)
        {
            Boot.Start(dataPath);
            // The chapter's index is known only after a boot has found the new folder, which is
            // why the texts are installed in a separate run.
            var index = ChaptersManager.Instance.GetIndexByName(Chapter);
            Assert.True(index >= 0);
            LocaleTests.InstallPack(dataPath, "Assets/GameData/_chapters/" + Chapter + "/locale.txt",
                "N_t" + index + "_wait = \"The wait is over\"\nN_t" + index + "_idle = \"Idle\"");
        }

        private static void PauseAndResume(string dataPath)
        {
            var boot = Boot.Start(dataPath);
            // Cancelling runs at start even when nothing was scheduled.
            Assert.True(boot.Logged("AndroidNotificationManager (stand-in): 0 notification(s) cancelled."));

            var index = ChaptersManager.Instance.GetIndexByName(Chapter);
            var scheduler = EventScheduler.Instance;
            // This timer has an hour to run and a text named after it, so it is the one expected
            // to be notified.
            scheduler.AddEvent("t" + index + "_wait", 3600);
            // Not notified: a timer with no time left, one without a notification text, one not named after a chapter.
            scheduler.AddEvent("t" + index + "_idle");
            scheduler.AddEvent("t" + index + "_other", 3600);
            scheduler.AddEvent("tx_wait", 3600);

            EngineHost.SendApplicationPause(true);
            // 3598 or 3599 s: some time passes between adding the timer and pausing.
            Assert.Contains(boot.Log, line => Regex.IsMatch(line, "'The wait is over' in 359[89] s kept"));

            EngineHost.SendApplicationPause(false);
            // Only the t<index>_wait notification was scheduled, so resume cancels exactly one.
            Assert.True(boot.Logged("AndroidNotificationManager (stand-in): 1 notification(s) cancelled."));
        }
    }
}
