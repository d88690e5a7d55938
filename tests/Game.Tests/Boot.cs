using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Boots the game as the host does, on the shipped data and a fresh (or given) writable folder,
    /// stepping frames until the start has handed over to scene loading.
    /// </summary>
    public sealed class Boot
    {
        public readonly string DataPath;
        public readonly List<string> Log = new List<string>();

        private Boot(string dataPath)
        {
            DataPath = dataPath;
        }

        /// <param name="addToScene">builds more objects of the start scene before the host's own</param>
        /// <param name="package">another package than the shipped one, for Application.dataPath</param>
        /// <param name="server">the host's --server</param>
        /// <param name="launchLink">the host's --deeplink</param>
        /// <param name="until">the log line that ends the start, when it is not scene loading</param>
        public static Boot Start(string dataPath = null, Action addToScene = null, string package = null,
            string server = null, string launchLink = null, string until = "ScenesManager: Scenes queue is empty")
        {
            EngineHost.Reset();
            var boot = new Boot(dataPath ?? NewFolder());
            Program.Configure(AppContext.BaseDirectory, boot.DataPath, package, server);
            Application.logMessageReceived += (message, stack, type) => boot.Log.Add(type + ": " + message);
            if (addToScene != null)
                addToScene();
            StartScene.Build(launchLink);
            boot.StepUntil(() => boot.Logged(until));
            return boot;
        }

        public static string NewFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public bool Logged(string part)
        {
            return Log.Exists(line => line.Contains(part));
        }

        /// <summary>Steps frames, in real time, until the condition holds; fails after 20 seconds.</summary>
        public void StepUntil(Func<bool> condition, double seconds = 20)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out; log:\n" + string.Join("\n", Log));
                EngineHost.Step();
                Thread.Sleep(1);
            }
        }

        public void Frames(int count, float deltaTime = 1f / 60f)
        {
            for (var i = 0; i < count; i++)
                EngineHost.Step(deltaTime);
        }
    }
}
