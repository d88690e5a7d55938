/*
 * These tests drive resource updating, zip packs in the package, and the downloader against files
 * built on disk. Publish lays out a content-server folder that StaticServer serves to a booted
 * game. A later Isolated.Run on the same data folder starts with fresh statics, so it behaves as a
 * restart of that install. The zip-pack tests boot on an edited copy of package.apk. Replace and
 * Write edit its entries in place, and a pack is cached per name and shared by owner objects until
 * the last owner unloads it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using ObleNia.ResourceSystem;
using ObleNia.UpdateSystem;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ResourcePacksTests
    {
        [Fact]
        public void AResourceUpdateIsDownloadedAndInstalledAndKeptWhenTheNextCheckFails()
        {
            // A single root is used for all runs: root/www is what the server serves and root/data
            // is the game's writable folder.
            var root = Boot.NewFolder();
            Publish(root, "1.0.1", "updated");
            Isolated.Run(UpdateBody, root);
            // No server is passed, so the version check fails and the update installed by the
            // previous run must stay in use.
            Isolated.Run(CheckWithoutNetworkBody, root);

            // A later version is fetched too, though the one installed before is still staged.
            Publish(root, "1.0.2", "updated again");
            // UpdateBody then expects bundles.ver to read 1.0.2, the text just published.
            Isolated.Run(UpdateBody, root);
        }

        /// <summary>
        /// The content server's folder, as the README lays it out: a newer version with its
        /// manifest and files info, and the changed bundle under its md5.
        /// </summary>
        private static void Publish(string root, string resourcesVersion, string note)
        {
            var www = Path.Combine(root, "www", "GameContent");
            // The manifest and files info sit under GameContent/1.0.0/<resources version>/Android,
            // and bundles sit under GameContent/Resources/Android named <name>_<md5>.
            var version = Directory.CreateDirectory(Path.Combine(www, "1.0.0", resourcesVersion, "Android")).FullName;
            var bundles = Directory.CreateDirectory(Path.Combine(www, "Resources", "Android")).FullName;
            // This file is overwritten by each call, so the server always advertises the latest
            // version published.
            File.WriteAllText(Path.Combine(www, "1.0.0", "resources_version.txt"), resourcesVersion);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "Packs", "Android"), Path.Combine(version, "Android"));
            var bundle = Path.Combine(root, "gamedata");
            // The note text marks which published bundle the game is actually loading.
            InstallBundleCopy(bundle, "Assets/GameData/update_note.txt", note);
            // The hash is taken over the final bytes as lowercase hex, because the bundle's file
            // name and its files-info entry must carry the same value.
            var md5 = Convert.ToHexString(MD5.HashData(File.ReadAllBytes(bundle))).ToLowerInvariant();
            // Moving the file clears the gamedata path, so the File.Copy in the next Publish does
            // not find an existing file.
            File.Move(bundle, Path.Combine(bundles, "gamedata_" + md5));
            // Only gamedata is listed, so the update concerns that bundle alone.
            File.WriteAllText(Path.Combine(version, "__files_info.json"), FilesInfo(("gamedata", md5)));
        }

        private static void UpdateBody(string root)
        {
            // The using declaration stops the server process when the body returns.
            using var server = new StaticServer(Path.Combine(root, "www"));
            var boot = Boot.Start(Path.Combine(root, "data"), server: server.Url);
            // Either line ends the wait; the bundles.ver assert then decides whether the published
            // version was really installed.
            boot.StepUntil(() => boot.Logged("ResourcesUpdater: There is nothing to update.") || boot.Logged("ResourcesUpdater: Updated file was installed at path"));
            var published = File.ReadAllText(Path.Combine(root, "www", "GameContent", "1.0.0", "resources_version.txt"));
            Assert.Equal(published, File.ReadAllText(Path.Combine(AssetBundlesManager.ResourcesPersistentDataPath, "bundles.ver")));
        }

        /// <summary>The installed pack is used from this start on; a failed check leaves it as it is.</summary>
        private static void CheckWithoutNetworkBody(string root)
        {
            var packs = Path.Combine(root, "data", "Packs");
            // A map from file name to MD5, taken before the restart, proves the failed check
            // rewrites no pack file.
            var before = Snapshot(packs);
            var boot = Boot.Start(Path.Combine(root, "data"));
            boot.StepUntil(() => boot.Logged("ResourcesUpdater: Update failed: Can't load version file from server!"));

            // A failed check leaves DetailedState at DownloadingBundleVersionError rather than
            // throwing.
            Assert.Equal(ResourcesUpdater.DetailedStates.DownloadingBundleVersionError, ResourcesUpdater.DetailedState);
            Assert.Equal(before, Snapshot(packs));
            // The version and note come from the first Publish ("1.0.1", "updated").
            Assert.Equal("1.0.1", AssetBundlesManager.BundlesVersion);
            Assert.Equal("updated", AssetBundlesManager.Instance.Load<TextAsset>("Assets/GameData/update_note.txt").text);
        }

        [Fact]
        public void TextReadsFromAZipPackInThePackage()
        {
            Isolated.Run(ZipPackBody);
        }

        private static void ZipPackBody()
        {
            // The package argument points Application.dataPath at the edited copy, and the logged
            // line confirms it was opened.
            var package = PackageWithZipPacks();
            Assert.True(Boot.Start(package: package).Logged("APK was opened at path: '" + package + "'"));
            // The arguments are the packs path, a pack name and an owner object that holds the
            // pack.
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
            // The name is looked up as "Texts" here and "texts" below, and the same instance comes
            // back for a second owner, so the lookup ignores case and the cache is shared.
            var pack = ZipPacksManager.TryToLoadZipPack(null, "Texts", first);
            Assert.Same(pack, ZipPacksManager.TryToLoadZipPack(null, "texts", second));
            Assert.Null(pack.TryGetEntryString("missing.txt"));
            Assert.Null(ZipPacksManager.TryToLoadZipPack(null, "unlisted", first)); // not in _internal_files.txt
            Assert.Null(ZipPacksManager.TryToLoadZipPack(null, "absent", first));   // not in the package
            Assert.Null(ZipPacksManager.TryToLoadZipPack(null, "unknown", first));  // not in __files_info.json
            // Unloading drops one owner's hold; a name never loaded gives false.
            Assert.True(ZipPacksManager.TryToUnLoadZipPack("texts", first));
            Assert.False(ZipPacksManager.TryToUnLoadZipPack("unknown", first));
            // Its last reference gone, the pack leaves the cache and is opened anew.
            Assert.True(ZipPacksManager.TryToUnLoadZipPack("texts", second));
            // Both owners released, so a new load returns a different instance.
            Assert.NotSame(pack, ZipPacksManager.TryToLoadZipPack(null, "texts", first));
        }

        [Fact]
        public void AWrongMd5IsNotKeptAndInstallStopsAtAMissingFile()
        {
            Isolated.Run(WrongMd5AndMissingFileBody);
        }

        private static void WrongMd5AndMissingFileBody()
        {
            var boot = Boot.Start();
            var www = Directory.CreateDirectory(Path.Combine(boot.DataPath, "www")).FullName;
            // The expected md5 "00" passed below does not equal this file's hash, so the download
            // must end Failed and its file must be removed.
            File.WriteAllText(Path.Combine(www, "file"), "2.0.1");
            using var server = new StaticServer(www);
            var bad = Path.Combine(boot.DataPath, "bad.ver");
            var downloader = Downloader.DownloadToFile(server.Url + "/file", bad, 0, "00");
            var done = false;
            // The downloader is disposed only after the coroutine has reported completion.
            using (downloader)
            {
                CoroutineStarter.StartCoroutine(downloader.Start(d => done = true));
                boot.StepUntil(() => done);
            }
            Assert.Equal(Downloader.DownloadState.Failed, downloader.State);
            Assert.False(File.Exists(bad));
            // A string that is not a URL yields null instead of a downloader.
            Assert.Null(Downloader.DownloadToMemory("not a url"));

            Directory.CreateDirectory(ResourcesUpdater.UpdatePathName);
            File.WriteAllText(ResourcesUpdater.PendingUpdateVersionFilePath, "1.0.2");
            // A pending version of 1.0.2 with a name that was never downloaded makes the install
            // return false.
            Assert.False(ResourcesUpdater.InstallUpdates(new[] { "not_downloaded" }));
            // The failed install leaves the shipped version in place instead of adopting the
            // pending one.
            Assert.Equal("1.0.0", AssetBundlesManager.BundlesVersion);

            // A file staged by the time its download starts counts as downloaded.
            var pack = new ResourcesPackState();
            pack.Init(new[] { new ResourceFilesInfo.ResourceFileInfo { name = "staged", caseNum = -1, size = 1, md5 = "ab" } });
            // The staged file name is the entry's name and md5 joined by an underscore,
            // "staged_ab", which is what lets it count as downloaded.
            File.WriteAllText(Path.Combine(ResourcesUpdater.UpdatePathName, "staged_ab"), "x");
            done = false;
            CoroutineStarter.StartCoroutine(pack.StartDownload(p => done = true));
            boot.StepUntil(() => done);
            // The download coroutine finishes without any network and leaves the pack
            // ReadyToFirstInstall.
            Assert.Equal(ResourcesPackState.PackState.ReadyToFirstInstall, pack.State);
        }

        private static void InstallBundleCopy(string path, string assetPath, string text)
        {
            // File.Copy throws if the path already exists, which is why Publish moves the built
            // bundle away each time.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "Packs", "gamedata"), path);
            using (var bundle = ZipFile.Open(path, ZipArchiveMode.Update))
                Write(bundle, assetPath, Encoding.ASCII.GetBytes(text));
        }

        private static string FilesInfo(params (string Name, string Md5)[] files)
        {
            // For ("gamedata", "abc") the result is
            // {"fileInfoList":[{"name":"gamedata","caseNum":-1,"size":0,"md5":"abc"}],"cases":[]}.
            var list = new JsonArray(files.Select(f => (JsonNode)new JsonObject
                { ["name"] = f.Name, ["caseNum"] = -1, ["size"] = 0, ["md5"] = f.Md5 }).ToArray());
            return new JsonObject { ["fileInfoList"] = list, ["cases"] = new JsonArray() }.ToJsonString();
        }

        private static Dictionary<string, string> Snapshot(string folder)
        {
            // Only top-level files are included, keyed by file name, so two snapshots compare
            // equal only if every file's bytes match.
            return Directory.GetFiles(folder).ToDictionary(Path.GetFileName, f => Convert.ToHexString(MD5.HashData(File.ReadAllBytes(f))));
        }

        /// <summary>
        /// A copy of the shipped package holding zip packs: "texts" is listed in the files info and
        /// the internal list, "unlisted" only in the files info, "absent" in both lists but not packed.
        /// </summary>
        private static string PackageWithZipPacks()
        {
            // A new folder for each call keeps the copy from colliding with an earlier one.
            var package = Path.Combine(Boot.NewFolder(), "package.apk");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "package.apk"), package);
            var pack = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after disposal, which writes the zip's
            // directory, so its bytes can be copied afterward.
            using (var zip = new ZipArchive(pack, ZipArchiveMode.Create, true))
                Write(zip, "notes.txt", Encoding.ASCII.GetBytes("From the zip pack"));
            using (var apk = ZipFile.Open(package, ZipArchiveMode.Update))
            {
                Write(apk, "assets/Packs/texts.zip", pack.ToArray());
                Write(apk, "assets/Packs/unlisted.zip", pack.ToArray());
                // Replace deletes the entry first, so Write adds a single entry under that name
                // rather than a second one.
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
            // The reader is disposed before the entry is deleted, and the text survives in memory
            // for the rewrite.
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
