using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Host;
using ObleNia.ResourceSystem;
using ObleNia.UpdateSystem;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ResourcePacksTests
    {
        [Fact]
        public void UpdateCheckWithoutNetworkKeepsInstalledPacksAndTheirTextReads()
        {
            Isolated.Run(UpdateCheckWithoutNetworkBody);
        }

        private static void UpdateCheckWithoutNetworkBody()
        {
            var dataPath = Boot.NewFolder();
            var packs = Directory.CreateDirectory(Path.Combine(dataPath, "Packs")).FullName;
            // A pack installed by an earlier update: the shipped bundle with one more text asset.
            InstallBundleCopy(Path.Combine(packs, "gamedata_1"), "Assets/GameData/update_note.txt", "installed");
            File.WriteAllText(Path.Combine(packs, "__files_info.json"), FilesInfo(("gamedata", "1")));
            File.WriteAllText(Path.Combine(packs, "bundles.ver"), "1.0.1");
            var before = Snapshot(packs);

            var boot = Boot.Start(dataPath);
            boot.StepUntil(() => boot.Logged("ResourcesUpdater: Update failed: Can't load version file from server!"));

            Assert.Equal(ResourcesUpdater.DetailedStates.DownloadingBundleVersionError, ResourcesUpdater.DetailedState);
            Assert.Equal(before, Snapshot(packs));
            Assert.Equal("1.0.1", AssetBundlesManager.BundlesVersion);
            Assert.Equal("installed", AssetBundlesManager.Instance.Load<TextAsset>("Assets/GameData/update_note.txt").text);
        }

        [Fact]
        public void TextReadsFromAZipPackInThePackage()
        {
            Isolated.Run(ZipPackBody);
        }

        private static void ZipPackBody()
        {
            var package = PackageWithZipPacks();
            Assert.True(Boot.Start(package: package).Logged("APK was opened at path: '" + package + "'"));
            var pack = ZipPacksManager.TryToLoadZipPack(AssetBundlesManager.AssetBundlesStreamingAssetsPath, "texts", new object());
            Assert.Equal("From the zip pack", pack.TryGetEntryString("notes.txt"));
        }

        [Fact]
        public void ZipPackOpensOnlyWhenListedAndPackedAndIsShared()
        {
            Isolated.Run(ZipPackRulesBody);
        }

        private static void ZipPackRulesBody()
        {
            var package = PackageWithZipPacks();
            Assert.True(Boot.Start(package: package).Logged("APK was opened at path: '" + package + "'"));
            object first = new object(), second = new object();
            var pack = ZipPacksManager.TryToLoadZipPack(null, "Texts", first);
            Assert.Same(pack, ZipPacksManager.TryToLoadZipPack(null, "texts", second));
            Assert.Null(pack.TryGetEntryString("missing.txt"));
            Assert.Null(ZipPacksManager.TryToLoadZipPack(null, "unlisted", first)); // not in _internal_files.txt
            Assert.Null(ZipPacksManager.TryToLoadZipPack(null, "absent", first));   // not in the package
            Assert.Null(ZipPacksManager.TryToLoadZipPack(null, "unknown", first));  // not in __files_info.json
            Assert.True(ZipPacksManager.TryToUnLoadZipPack("texts", first));
            Assert.False(ZipPacksManager.TryToUnLoadZipPack("unknown", first));
        }

        [Fact]
        public void InstallMovesStagedPacksAndVersionAndStopsAtAMissingFile()
        {
            Isolated.Run(InstallBody);
        }

        private static void InstallBody()
        {
            Boot.Start();
            var updates = Directory.CreateDirectory(ResourcesUpdater.UpdatePathName).FullName;
            var packs = AssetBundlesManager.ResourcesPersistentDataPath;
            InstallBundleCopy(Path.Combine(updates, "gamedata_2"), "Assets/GameData/update_note.txt", "staged");
            File.WriteAllText(Path.Combine(updates, "__files_info.json"), FilesInfo(("gamedata", "2")));
            File.WriteAllText(ResourcesUpdater.PendingUpdateVersionFilePath, "1.0.2");

            Assert.False(ResourcesUpdater.InstallUpdates(new[] { "not_downloaded" }));
            Assert.Equal("1.0.0", AssetBundlesManager.BundlesVersion);

            Assert.True(ResourcesUpdater.InstallUpdates(new[] { "gamedata_2" }));
            Assert.True(File.Exists(Path.Combine(packs, "gamedata_2")));
            Assert.False(File.Exists(Path.Combine(updates, "gamedata_2")));
            Assert.Contains("\"2\"", File.ReadAllText(Path.Combine(packs, "__files_info.json")));
            Assert.Equal("1.0.2", AssetBundlesManager.BundlesVersion);
        }

        [Fact]
        public void DownloaderChecksMd5AndKeepsOnlyWholeFiles()
        {
            Isolated.Run(DownloaderBody);
        }

        private static void DownloaderBody()
        {
            var boot = Boot.Start();
            var body = Encoding.ASCII.GetBytes("2.0.1");
            var md5 = Convert.ToHexString(MD5.HashData(body)).ToLowerInvariant();
            using var server = Serve(body, out var url);
            var good = Path.Combine(boot.DataPath, "good.ver");
            var bad = Path.Combine(boot.DataPath, "bad.ver");

            Assert.Equal(Downloader.DownloadState.Success, Download(boot, Downloader.DownloadToFile(url, good, 0, md5)));
            Assert.Equal("2.0.1", File.ReadAllText(good));
            Assert.Equal(Downloader.DownloadState.Failed, Download(boot, Downloader.DownloadToFile(url, bad, 0, "00")));
            Assert.False(File.Exists(bad));
            var memory = Downloader.DownloadToMemory(url);
            Assert.Equal(Downloader.DownloadState.Success, Download(boot, memory));
            Assert.Equal("2.0.1", memory.Text);
            Assert.Null(Downloader.DownloadToMemory("not a url"));
        }

        private static Downloader.DownloadState Download(Boot boot, IDownloader downloader)
        {
            var done = false;
            using (downloader)
            {
                CoroutineStarter.StartCoroutine(downloader.Start(d => done = true));
                boot.StepUntil(() => done);
                return downloader.State;
            }
        }

        /// <summary>Answers every request on a free local port with the body, until disposed.</summary>
        private static HttpListener Serve(byte[] body, out string url)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            url = "http://localhost:" + port + "/file";
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            System.Threading.Tasks.Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        var context = listener.GetContext();
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            });
            return listener;
        }

        private static void InstallBundleCopy(string path, string assetPath, string text)
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "Packs", "gamedata"), path);
            using (var bundle = ZipFile.Open(path, ZipArchiveMode.Update))
                Write(bundle, assetPath, Encoding.ASCII.GetBytes(text));
        }

        private static string FilesInfo(params (string Name, string Md5)[] files)
        {
            var list = new JsonArray(files.Select(f => (JsonNode)new JsonObject
                { ["name"] = f.Name, ["caseNum"] = -1, ["size"] = 0, ["md5"] = f.Md5 }).ToArray());
            return new JsonObject { ["fileInfoList"] = list, ["cases"] = new JsonArray() }.ToJsonString();
        }

        private static Dictionary<string, string> Snapshot(string folder)
        {
            return Directory.GetFiles(folder).ToDictionary(Path.GetFileName, f => Convert.ToHexString(MD5.HashData(File.ReadAllBytes(f))));
        }

        /// <summary>
        /// A copy of the shipped package holding zip packs: "texts" is listed in the files info and
        /// the internal list, "unlisted" only in the files info, "absent" in both lists but not packed.
        /// </summary>
        private static string PackageWithZipPacks()
        {
            var package = Path.Combine(Boot.NewFolder(), "package.apk");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "package.apk"), package);
            var pack = new MemoryStream();
            using (var zip = new ZipArchive(pack, ZipArchiveMode.Create, true))
                Write(zip, "notes.txt", Encoding.ASCII.GetBytes("From the zip pack"));
            using (var apk = ZipFile.Open(package, ZipArchiveMode.Update))
            {
                Write(apk, "assets/Packs/texts.zip", pack.ToArray());
                Write(apk, "assets/Packs/unlisted.zip", pack.ToArray());
                var info = JsonNode.Parse(Replace(apk, "assets/Packs/__files_info.json"));
                foreach (var name in new[] { "texts", "unlisted", "absent" })
                    info["fileInfoList"].AsArray().Add(new JsonObject { ["name"] = name + ".zip", ["caseNum"] = -1, ["size"] = 0, ["md5"] = "5" });
                Write(apk, "assets/Packs/__files_info.json", Encoding.ASCII.GetBytes(info.ToJsonString()));
                var internalFiles = Replace(apk, "assets/Packs/_internal_files.txt") + "\ntexts_5.zip\nabsent_5.zip\n";
                Write(apk, "assets/Packs/_internal_files.txt", Encoding.ASCII.GetBytes(internalFiles));
            }
            return package;
        }

        /// <summary>Removes the entry and gives its text, so that it can be written anew.</summary>
        private static string Replace(ZipArchive zip, string name)
        {
            var entry = zip.GetEntry(name);
            string text;
            using (var reader = new StreamReader(entry.Open()))
                text = reader.ReadToEnd();
            entry.Delete();
            return text;
        }

        private static void Write(ZipArchive zip, string name, byte[] data)
        {
            using (var stream = zip.CreateEntry(name).Open())
                stream.Write(data, 0, data.Length);
        }
    }
}
