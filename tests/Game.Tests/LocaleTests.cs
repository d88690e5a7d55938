/*
 * Tests how the game loads localized strings. Each test writes a language pack into a new data
 * folder, then runs a body in a fresh copy of the game that boots under a chosen UI culture and
 * checks what LocaleManager loaded and logged. InstallPack lays out the pack's bundle files, and
 * NotificationTests also uses it. StartIn sets the culture only for the length of the boot.
 */
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

namespace Game.Tests
{
    public class LocaleTests
    {
        /// <summary>
        /// Prefix of the de-DE texts. Each file here pairs with the file of the same name under
        /// Assets/GameData/gui/_locale, as the bodies' checks show.
        /// </summary>
        private const string German = "Assets/Languages/de-DE/gui/_locale/";

        [Fact]
        public void TheFallbackLanguageFillsTheKeysTheLanguageLacks()
        {
            var dataPath = Boot.NewFolder();
            // The German text gives only one key, so any other key of the group has to come from
            // the GameData text.
            InstallPack(dataPath, German + "_common.txt", "rate_btn_rate = \"Bewerten\"");
            // The pack is written before the fresh copy boots, so the copy reads it at start.
            Isolated.Run(FallbackBody, dataPath);
        }

        private static void FallbackBody(string dataPath)
        {
            StartIn("de-DE", dataPath);
            // AppStart loaded the "common" group from the German text, then from GameData's.
            Assert.Equal("Bewerten", LocaleManager.Instance.GetString("common", "rate_btn_rate"));
            // "rate_btn_later" is absent from the German file, so "Later" is GameData's value
            // showing through.
            Assert.Equal("Later", LocaleManager.Instance.GetString("common", "rate_btn_later"));
        }

        [Fact]
        public void AMalformedFileIsRejectedWhole()
        {
            var dataPath = Boot.NewFolder();
            // Each file starts with a good line. Broken.txt has no GameData counterpart, and
            // CheckUpdates.txt does. Both have a second line that fails to parse: one has no "="
            // at all, the other has an unquoted value.
            InstallPack(dataPath,
                German + "Broken.txt", "good = \"fine\"\nbad line",
                German + "CheckUpdates.txt", "checking = \"Suche nach Updates...\"\nbtn_download = Laden");
            Isolated.Run(MalformedBody, dataPath);
        }

        private static void MalformedBody(string dataPath)
        {
            var boot = StartIn("de-DE", dataPath);
            // With no fallback text, nothing is loaded.
            Assert.False(LocaleManager.Instance.LoadStrings("Assets/GameData/gui/_locale/Broken"));
            // The good first line is not kept either: the group is never registered.
            Assert.False(LocaleManager.Instance.IsGroupExists("Broken"));
            Assert.True(boot.Logged("Error: LocaleManager: Can't parse string: 'bad line'"));
            // With one, the fallback alone is loaded (ExtDataUpdater's group, at start).
            Assert.Equal("Checking for updates...", LocaleManager.Instance.GetString("checkupdates", "checking"));
            Assert.True(boot.Logged("Error: LocaleManager: Can't parse string: 'btn_download = Laden'"));
        }

        [Fact]
        public void StringRulesOfTheInternalLanguage()
        {
            var dataPath = Boot.NewFolder();
            // Rules.txt uses CRLF endings and holds a ";" comment line, spaces around "=", inner
            // quotes, an escaped \n and two keys that differ only in case. The en-EN file is there
            // so the body can show it goes unread.
            InstallPack(dataPath,
                "Assets/GameData/gui/_locale/Rules.txt",
                "; a comment\r\nspaced   =   \"a = \"b\"\"\r\nlines = \"one\\ntwo\"\r\ndup = \"first\"\r\nDUP = \"second\"",
                "Assets/Languages/en-EN/gui/_locale/_common.txt", "rate_btn_rate = \"Not read\"");
            Isolated.Run(RulesBody, dataPath);
        }

        private static void RulesBody(string dataPath)
        {
            var boot = StartIn("en-US", dataPath);
            // The internal language reads GameData alone.
            Assert.Equal("Rate", LocaleManager.Instance.GetString("common", "rate_btn_rate"));

            Assert.True(LocaleManager.Instance.LoadStrings("Assets/GameData/gui/_locale/Rules"));
            // The group name is the file name in lower case, as "rules" here, and "common" from
            // "_common" and "checkupdates" elsewhere show.
            var group = LocaleManager.Instance.GetGroup("rules");
            // Only the outer quotes are stripped, and the spaces around "=" are dropped, so "a =
            // "b"" keeps its inner quotes.
            Assert.Equal("a = \"b\"", group.GetString("spaced"));
            // The two characters backslash and n in the file become a real newline.
            Assert.Equal("one\ntwo", group.GetString("lines"));
            // Keys ignore case; the first of two equal keys stays.
            Assert.Equal("first", group.GetString("Dup"));
            Assert.True(boot.Logged("Error: LocaleManager: Duplicated key 'DUP'"));
            // A missing key gives "!L!" plus the key instead of null.
            Assert.Equal("!L!missing", group.GetString("missing"));
            string value;
            // TryGetString reports the miss with false and a null value, without the marker text.
            Assert.False(group.TryGetString("missing", out value));
            Assert.Null(value);
        }

        private static Boot StartIn(string culture, string dataPath)
        {
            var previous = CultureInfo.CurrentUICulture;
            // CultureInfo lives outside the fresh copy and belongs to the running thread, so it is
            // restored in finally to keep it from leaking into other tests.
            CultureInfo.CurrentUICulture = new CultureInfo(culture);
            try
            {
                return Boot.Start(dataPath);
            }
            finally
            {
                CultureInfo.CurrentUICulture = previous;
            }
        }

        /// <summary>
        /// Installs, in the data folder's Packs, an asset bundle "lang" holding the given (path, text)
        /// pairs, beside the shipped "gamedata": its manifest and files list, as an update lays them.
        /// </summary>
        internal static void InstallPack(string dataPath, params string[] pathsAndTexts)
        {
            var packs = Directory.CreateDirectory(Path.Combine(dataPath, "Packs")).FullName;
            // The manifest bundle "Android" names "gamedata" and "lang" with empty dependency
            // lists.
            Zip(Path.Combine(packs, "Android"), "AssetBundleManifest", "{\"gamedata\": [], \"lang\": []}");
            // The (path, text) pairs become the entries of the "lang" bundle file.
            Zip(Path.Combine(packs, "lang_0"), pathsAndTexts);
            // The files list names both bundles, each with the md5 value "0".
            File.WriteAllText(Path.Combine(packs, "__files_info.json"),
                "{\"fileInfoList\": [{\"name\": \"gamedata\", \"md5\": \"0\"}, {\"name\": \"lang\", \"md5\": \"0\"}], \"cases\": []}");
        }

        private static void Zip(string path, params string[] pathsAndTexts)
        {
            // Arguments come in pairs: an even index holds an entry path and the next odd index
            // holds its text. An odd count throws at i + 1.
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
                for (var i = 0; i < pathsAndTexts.Length; i += 2)
                    using (var stream = zip.CreateEntry(pathsAndTexts[i]).Open())
                    {
                        // UTF8.GetBytes writes no BOM, so each entry holds the text's bytes alone.
                        var bytes = Encoding.UTF8.GetBytes(pathsAndTexts[i + 1]);
                        stream.Write(bytes, 0, bytes.Length);
                    }
        }
    }
}
