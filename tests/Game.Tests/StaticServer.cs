using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Game.Tests
{
    /// <summary>
    /// A static-file server over a folder, as the README has a user start one for the host's
    /// --server: python3's http.server on a free local port, stopped when disposed.
    /// </summary>
    public sealed class StaticServer : IDisposable
    {
        public readonly string Url;
        private readonly Process _process;

        public StaticServer(string folder)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            _process = Process.Start(new ProcessStartInfo("python3", "-m http.server " + port + " --bind 127.0.0.1 --directory \"" + folder + "\"")
                { RedirectStandardOutput = true, RedirectStandardError = true });
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            for (var tries = 0; ; tries++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        return;
                }
                catch (SocketException) when (tries < 100)
                {
                    Thread.Sleep(50);
                }
            }
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
            _process.Dispose();
        }
    }
}
