/*
 * Tests that Unity log calls reach ha_custom_log.txt in the data folder, and that the old log
 * moves to a ".bak" file on a restart or once it passes 2 MB. The rotation test boots twice on one
 * folder; the second boot checks the first boot's lines.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LogWriterTests
    {
        [Fact]
        public void TheUnityLogIsWrittenToTheLogFile()
        {
            Isolated.Run(WriteBody);
        }

        private static void WriteBody()
        {
            var boot = Boot.Start();
            Debug.Log("log writer test: a message");
            Debug.LogError("log writer test: an error");

            var text = File.ReadAllText(LogPath(boot.DataPath));
            // The boot itself writes the device line before any test message.
            Assert.Contains("Device model: ", text);
            // The boot's own lines, then the test's: each entry its type, then its message.
            Assert.Contains("Copying database done.", text);
            // Each entry is its type and a tab with the rest of that line, then the message on the
            // next line. Both LF and CRLF endings are accepted.
            Assert.Matches(@"Log\t[^\n]*\r?\nlog writer test: a message\r?\n", text);
            // An error entry is followed by a stack trace, which shows up as an "at " line.
            Assert.Matches(@"Error\t[^\n]*\r?\nlog writer test: an error\r?\n\s*at ", text);
        }

        [Fact]
        public void ARestartOrALongLogMovesTheOldLogToTheBackup()
        {
            var dataPath = Boot.NewFolder();
            Isolated.Run(FirstStart, dataPath);
            // Run on the same folder, this second body is a restart.
            Isolated.Run(SecondStart, dataPath);
        }

        private static void FirstStart(string dataPath)
        {
            Boot.Start(dataPath);
            Debug.Log("log writer test: first start");
        }

        private static void SecondStart(string dataPath)
        {
            Boot.Start(dataPath);
            Assert.Contains("log writer test: first start", File.ReadAllText(LogPath(dataPath) + ".bak"));
            Assert.DoesNotContain("log writer test: first start", File.ReadAllText(LogPath(dataPath)));

            // Past 2 MB, the next message starts a new file and the long one becomes the backup.
            Debug.Log(new string('x', 2 * 1024 * 1024));
            Debug.Log("log writer test: after the long one");
            Assert.Equal("log writer test: after the long one", File.ReadAllLines(LogPath(dataPath))[1]);
            Assert.True(new FileInfo(LogPath(dataPath) + ".bak").Length > 2 * 1024 * 1024);
        }

        private static string LogPath(string dataPath)
        {
            return Path.Combine(dataPath, "ha_custom_log.txt");
        }
    }
}
