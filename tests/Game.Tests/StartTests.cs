using System.IO;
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

        private static void FirstStart(string dataPath)
        {
            var boot = Boot.Start(dataPath);
            Assert.True(boot.Logged("Copying database done."));
            Assert.True(boot.Logged("Copying assets done."));
            Assert.True(boot.Logged("ExtDataUpdater: Checking updates done."));
            Assert.True(File.Exists(Path.Combine(dataPath, "data.db")));
            Assert.True(File.Exists(Path.Combine(dataPath, "Scripts", "application.lua")));
            Assert.True(boot.Logged("ScenesManager: There is no scene with name: case_screen"));
            Assert.DoesNotContain(boot.Log, line => line.StartsWith("Exception"));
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
            boot.Frames(1);
            Assert.False(File.Exists(Path.Combine(dataPath, "crash")));
            Assert.DoesNotContain(boot.Log, line => line.StartsWith("Exception"));
        }
    }
}
