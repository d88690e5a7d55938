using System;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The start: points the engine stand-in at the shipped data and a writable folder, builds the
    /// first scene's objects and runs the player loop until the game quits or the frames run out.
    /// Usage: host [--data DIR] [--frames N] [--server URL] [--deeplink URL]
    /// </summary>
    public static class Program
    {
        /// <summary>The game's update and content servers, which --server stands in for.</summary>
        private static readonly string[] UpdateServers = { "https://updates.example", "https://content.example" };

        public static int Main(string[] args)
        {
            var dataDir = "userdata";
            var frames = 600;
            string server = null, deeplink = null;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--data")
                    dataDir = args[i + 1];
                else if (args[i] == "--frames")
                    frames = int.Parse(args[i + 1]);
                else if (args[i] == "--server")
                    server = args[i + 1];
                else if (args[i] == "--deeplink")
                    deeplink = args[i + 1];
                else
                {
                    Console.Error.WriteLine("usage: host [--data DIR] [--frames N] [--server URL] [--deeplink URL]");
                    return 2;
                }
            }

            Configure(AppContext.BaseDirectory, Path.GetFullPath(dataDir), server: server);
            StartScene.Build(deeplink);
            var ran = 0;
            while (ran < frames && !EngineHost.QuitRequested)
            {
                // Frames are paced at 60 a second, so that the game's requests and timers see real time pass.
                EngineHost.Step();
                ran++;
                Thread.Sleep(16);
            }
            Console.WriteLine("host: {0} frames, {1}", ran, EngineHost.QuitRequested ? "the game quit" : "frame count reached");
            return 0;
        }

        /// <summary>
        /// The shipped data lies in the output folder, as Assets.targets lays it out; package names
        /// another package than the shipped one; server, when given, serves the game's update and
        /// content servers' files.
        /// </summary>
        public static void Configure(string shipped, string persistentDataPath, string package = null, string server = null)
        {
            EngineHost.Configure(package ?? Path.Combine(shipped, "package.apk"), Path.Combine(shipped, "StreamingAssets"),
                persistentDataPath, Path.Combine(shipped, "Resources"));
            if (server != null)
                foreach (var origin in UpdateServers)
                    EngineHost.RedirectRequests(origin, server);
        }
    }
}
