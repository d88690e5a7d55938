/*
 * Finds one player profile's encoded save files under the persistent data folder, decodes them,
 * and passes the JSON readers to the migration entities. Migrate clears JsonData first.
 * FindUserSaves then reads the profile name from current_profile.txt and collects that profile's
 * .save files, using the profile's own .bak file when its .save file is missing. DecodeUserSaves
 * XOR-decodes and checksum-checks each file, parses its JSON, and stores a reader keyed by profile
 * name, case name or endless-mode key. FindUserSaves sets the static _profileName and
 * UserProfileDirectory, which decoding depends on, so it must run first.
 */
namespace Game.Migration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using ObleNia;
    using UnityEngine;

    /// <summary>
    /// Migration tool.
    /// </summary>
    public static class MigrationManager
    {
        /// <summary>
        /// Keys are compared case-insensitively and are the profile name, a "caseNN" name or the
        /// endless-mode key. Dictionary.Add throws on a duplicate key.
        /// </summary>
        private static readonly IDictionary<string, MigrationDataReader> JsonData = new Dictionary<string, MigrationDataReader>(
            StringComparer.OrdinalIgnoreCase);

        private static string _profilesDirectory;

        private static string _profileName;

        public static string ProfilesDirectory
        {
            get
            {
                // The path is built on first access and then cached.
                if (_profilesDirectory == null)
                {
                    _profilesDirectory =
                        Utils.PathCombine(
                            Application.persistentDataPath,
                            MigrationConstants.Developer,
                            MigrationConstants.AppName,
                            MigrationConstants.ProfilesFolder);
                }

                return _profilesDirectory;
            }
        }

        public static string UserProfileDirectory { get; private set; }

        public static bool EnableMigrationLog { get; set; }

        public static bool Migrate()
        {
            JsonData.Clear();

            List<string> userSaves = FindUserSaves();
            DecodeUserSaves(userSaves);
            // Returns false without migrating anything when there is no profile name or no file
            // decoded successfully.
            if (!string.IsNullOrEmpty(_profileName) && JsonData.Count > 0)
            {
                var playerEntity = new PlayerEntity();
                // The player entity is shared with the case entity and is migrated before it,
                // because the list is walked in order.
                var migrationEntities = new List<IMigrationEntity>(3)
                {
                    playerEntity,
                    new CaseEntity(playerEntity),
                    new EndlessModeEntity()
                };

                foreach (IMigrationEntity entity in migrationEntities)
                {
                    entity.Migrate(_profileName, JsonData);
                }

                DataAccess.Instance.GlobalValueSet("migration_state", 1);
                return true;
            }
            return false;
        }

        private static List<string> FindUserSaves()
        {
            Debug.Log("MigrationManager: ProfilesDirectory = " + ProfilesDirectory);

            var saveFiles = new List<string>();
            if (!Directory.Exists(ProfilesDirectory))
            {
                Debug.Log("MigrationManager: Profile directory not found. " + ProfilesDirectory);
                return saveFiles;
            }

            string migrationFile = Utils.PathCombine(ProfilesDirectory, "current_profile.txt");
            var migrationFileLines = !File.Exists(migrationFile) ? new string[] { } : File.ReadAllLines(migrationFile, Encoding.UTF8);
            // Only the first line of the file is used as the profile name. A missing or empty file
            // leaves it null and ends the search.
            _profileName = migrationFileLines.Length > 0 ? migrationFileLines[0] : null;
            Debug.Log("MigrationManager: ProfileName = " + _profileName);
            if (string.IsNullOrEmpty(_profileName))
                return saveFiles;

            // Find UserProfileDirectory
            UserProfileDirectory = Utils.PathCombine(ProfilesDirectory, _profileName);
            if (!Directory.Exists(UserProfileDirectory))
            {
                Debug.Log("MigrationManager: User profile directory not found. " + UserProfileDirectory);
                return saveFiles;
            }

            string[] userSaves = Directory.GetFiles(UserProfileDirectory);
            Debug.Log("MigrationManager: UsetFolder = " + UserProfileDirectory);

            // Maps the file name without its extension to the full path. For example,
            // "alice_case03.save" is stored under the key "alice_case03".
            var datas = new Dictionary<string, string>(8, StringComparer.OrdinalIgnoreCase);
            var backupsDatas = new Dictionary<string, string>(8, StringComparer.OrdinalIgnoreCase);
            string backupName = _profileName + MigrationConstants.BackupExtension;
            foreach (var saveFile in userSaves)
            {
                string filename = saveFile.ExtractFilename();

                if (filename.HasExtension(MigrationConstants.SaveExtension))
                {
                    string key = filename.Replace(MigrationConstants.SaveExtension, string.Empty, StringComparison.OrdinalIgnoreCase);
                    datas.Add(key, saveFile);
                }
                else if (string.Equals(backupName, filename, StringComparison.OrdinalIgnoreCase))
                {
                    string key = filename.Replace(MigrationConstants.BackupExtension, string.Empty, StringComparison.OrdinalIgnoreCase);
                    backupsDatas.Add(key, saveFile);
                }
            }

            // A backup is used only when no .save file exists under the same key. For example, if
            // alice.save is absent but alice.bak exists, the backup path is used for the key
            // "alice".
            foreach (var kvp in backupsDatas)
            {
                if (!datas.ContainsKey(kvp.Key))
                {
                    datas.Add(kvp.Key, kvp.Value);
                    Debug.LogWarning("Restore data from backup: " + kvp.Value);
                }
            }

            saveFiles.AddRange(datas.Values);
            Debug.Log("MigrationManager: Save files count: " + saveFiles.Count);
            return saveFiles;
        }

        /// <summary>
        /// Decodes the save files and fills data.
        /// </summary>
        private static void DecodeUserSaves(List<string> userSaves)
        {
            // The key bytes come from the ASCII encoding of a fixed string and are repeated across
            // the data during decoding.
            byte[] password = Encoding.ASCII.GetBytes("SAVE_FILE_KEY_PLACEHOLDER");

            string plyerFilename = _profileName + MigrationConstants.SaveExtension;
            string plyerBackupFilename = _profileName + MigrationConstants.BackupExtension;

            // Doubled braces stay literal in string.Format. For profile "alice" this gives
            // ^alice_(case\d{2}|endless_mode)(\.save|\.bak)$, and group 1 becomes the JsonData
            // key.
            string formatSafe = "^{0}_(case\\d{{2}}|{1})(\\{2}|\\{3})$";
            string format = string.Format(formatSafe, _profileName, MigrationConstants.EndlessMode, MigrationConstants.SaveExtension, MigrationConstants.BackupExtension);
            Regex rg = new Regex(format, (RegexOptions.ECMAScript | RegexOptions.IgnoreCase));

            foreach (var file in userSaves)
            {
                var encodedData = File.ReadAllBytes(file);
                // Decoding changes encodedData in place. A null result (file too short or wrong
                // checksum) skips the file.
                var decodedContent = DecodeFileContentsToJson(encodedData, password);
                if (decodedContent == null)
                {
                    continue;
                }

                var fileData = fastJSON.JSON.Parse(decodedContent) as IDictionary<string, object>;
                // The profile's own file, whether a .save file or a restored backup, is stored
                // under the profile name.
                if (file.HasFilename(plyerFilename) || file.HasFilename(plyerBackupFilename))
                {
                    JsonData.Add(_profileName, new MigrationDataReader(fileData, EnableMigrationLog));
                    Debug.Log("MigrationManager: A user save file was found. " + file);
                }
                else
                {
                    var path = file.ExtractFilename();
                    var match = rg.Match(path);
                    // This pattern always produces three groups on success (the whole match plus
                    // two captures). Files matching neither pattern are skipped.
                    if (match.Success && match.Groups.Count == 3)
                    {
                        JsonData.Add(match.Groups[1].Value, new MigrationDataReader(fileData, EnableMigrationLog));
                        Debug.Log("MigrationManager: A chapter save file was found. " + file);
                    }
                }
            }
        }

        /// <summary>
        /// Decodes the content of the file contents to json.
        /// </summary>
        /// <param name="encodedData">The encoded data.</param>
        /// <param name="password">The password.</param>
        /// <returns>Decoded json.</returns>
        private static string DecodeFileContentsToJson(byte[] encodedData, byte[] password)
        {
            // crypt data
            int checkSumsSize = 4;
            // The layout is an encoded payload followed by a 4-byte checksum trailer. The checksum
            // is the uint sum of the encoded payload bytes and wraps on overflow.
            uint calcCheckSum = 0;
            int passSize = password.Length;
            int dataSize = encodedData.Length - checkSumsSize;
            // Input shorter than 4 bytes is rejected. Exactly 4 bytes gives an empty payload whose
            // checksum is 0.
            if (dataSize < 0)
            {
                Debug.LogErrorFormat("MigrationManager: Decode json error. Data too short.");
                return null;
            }

            for (int i = 0; i < dataSize; ++i)
            {
                calcCheckSum += encodedData[i];
                // The checksum is added before the XOR, so it covers the encoded bytes. Byte i
                // uses key byte i mod key length; for example, with a 5-byte key, byte 7 uses
                // key[2].
                encodedData[i] = (byte)(encodedData[i] ^ password[i % passSize]);
            }

            // get checksums
            byte[] checkSums = new byte[checkSumsSize];
            for (int i = 0; i < checkSums.Length; ++i)
            {
                checkSums[i] = encodedData[dataSize + i];
            }

            // With a 4-byte trailer, ToUInt32 is used, reading the bytes in the machine's byte
            // order.
            ulong savedCheckSum = checkSumsSize != 8 ? BitConverter.ToUInt32(checkSums, 0) : BitConverter.ToUInt64(checkSums, 0);
            if (savedCheckSum != calcCheckSum)
            {
                Debug.LogErrorFormat("MigrationManager: Decode json error. Incorrect check sum.");
                return null;
            }

            // Only the payload is decoded as UTF-8; the checksum trailer is excluded.
            return Encoding.UTF8.GetString(encodedData, 0, dataSize);
        }
    }
}
