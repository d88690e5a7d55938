/*
 * Tests the boot sequence. A first start copies the database and assets, and a restart reuses the
 * saved state; quitting removes the crash marker. The update test serves a folder through
 * StaticServer over three boots: an update is installed, then the data is up to date, then a newer
 * app version stops the boot with an update request. Each body calls NextCheckDue so the next boot
 * checks the server again.
 */
using System;
using System.IO;
using System.IO.Compression;
using ObleNia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        [Fact]
        public void BootCopiesDataOnceAndRestartsFromTheSavedState()
        {
            var dataPath = Boot.NewFolder();
            Isolated.Run(FirstStart, dataPath);
            Isolated.Run(SecondStart, dataPath);
        }

        [Fact]
        public void DataUpdateFromTheServerIsLoadedThenUpToDateThenAnAppUpdateIsAsked()
        {
            // The update server's folder, as the README lays it out: the latest app version and
            // this version's update, the scripts with one of them changed.
            var root = Boot.NewFolder();
            var google = Directory.CreateDirectory(Path.Combine(root, "www", "Submit-Unity", "google")).FullName;
            File.WriteAllText(Path.Combine(google, "latest_version.txt"), "1.0.0");
            using (var shipped = ZipFile.OpenRead(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "assets.zip")))
            using (var update = ZipFile.Open(Path.Combine(google, "1.0.0_update.zip"), ZipArchiveMode.Create))
                foreach (var entry in shipped.Entries)
                {
                    // Only entries under "Scripts/" go into the update, with that prefix removed.
                    if (!entry.FullName.StartsWith("Scripts/"))
                        continue;
                    using (var from = new StreamReader(entry.Open()))
                    using (var to = new StreamWriter(update.CreateEntry(entry.FullName.Substring("Scripts/".Length)).Open()))
                        to.Write(from.ReadToEnd() + (entry.Name == "app_config.lua" ? "\nupdate_marker = \"updated\"\n" : ""));
                }

            Isolated.Run(UpdatedStart, root);
            Isolated.Run(UpToDateStart, root);
            // Raising the latest version after two boots makes the third boot find a newer app.
            File.WriteAllText(Path.Combine(google, "latest_version.txt"), "1.0.1");
            Isolated.Run(AppUpdateStart, root);
        }

        private static void UpdatedStart(string root)
        {
            // The server lives only for this body and is disposed at its end.
            using var server = new StaticServer(Path.Combine(root, "www"));
            var boot = Boot.Start(Path.Combine(root, "data"), server: server.Url);
            Assert.True(boot.Logged("Update successfully installed."));
            Assert.Equal("updated", LuaAppConfig.Get("update_marker", (string)null));
            NextCheckDue();
        }

        private static void UpToDateStart(string root)
        {
            using var server = new StaticServer(Path.Combine(root, "www"));
            var boot = Boot.Start(Path.Combine(root, "data"), server: server.Url);
            Assert.True(boot.Logged("Data is up to date."));
            Assert.False(boot.Logged("Update required."));
            Assert.Equal("updated", LuaAppConfig.Get("update_marker", (string)null));
            NextCheckDue();
        }

        private static void AppUpdateStart(string root)
        {
            using var server = new StaticServer(Path.Combine(root, "www"));
            var boot = Boot.Start(Path.Combine(root, "data"), server: server.Url, until: "AndroidMessage (stand-in)");
            Assert.True(boot.Logged("New application version detected: '1.0.1', current version: '1.0.0'"));
            Assert.False(boot.Logged("Scenes queue is empty"));
        }

        /// <summary>The checks come twelve hours apart: this one is due at once.</summary>
        private static void NextCheckDue()
        {
            // Stores the current time as the last check, which by the summary makes the next check
            // due at once.
            PlayerPrefs.SetString(ExtDataUpdater.CheckUpdateTimeKey, DateTime.UtcNow.ToBinary().ToString());
        }

        private static void FirstStart(string dataPath)
        {
            var boot = Boot.Start(dataPath);
            Assert.True(boot.Logged("Copying database done."));
            Assert.True(boot.Logged("Copying assets done."));
            Assert.True(boot.Logged("ExtDataUpdater: Checking updates done."));
            Assert.True(File.Exists(Path.Combine(dataPath, "data.db")));
            Assert.True(File.Exists(Path.Combine(dataPath, "Scripts", "application.lua")));
            // The scene is not present in the test engine, so this log line is expected.
            Assert.True(boot.Logged("ScenesManager: There is no scene with name: case_screen"));
            Assert.DoesNotContain(boot.Log, line => line.StartsWith("Exception"));
            // The value is stored so the restart can show that the database was kept, not copied
            // again.
            DataAccess.Instance.GlobalValueSet("test_marker", 7);
        }

        private static void SecondStart(string dataPath)
        {
            var boot = Boot.Start(dataPath);
            Assert.False(boot.Logged("Copying database"));
            Assert.False(boot.Logged("Copying assets"));
            Assert.Equal(7, DataAccess.Instance.GlobalValueGet("test_marker", 0));

            // Quitting ends the game cleanly: the crash marker of this run is removed.
            Assert.True(File.Exists(Path.Combine(dataPath, "crash")));
            UnityEngine.Application.Quit();
            // One frame lets the quit be handled before the crash marker is checked.
            boot.Frames(1);
            Assert.False(File.Exists(Path.Combine(dataPath, "crash")));
            Assert.DoesNotContain(boot.Log, line => line.StartsWith("Exception"));
        }
    }
}
