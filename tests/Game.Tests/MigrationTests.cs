/*
 * Tests the import of an older profile, kept under Landetia/HAA/Profiles in the data folder, into
 * the game's database at boot. The first test writes an encoded player save and a case save, boots
 * to check values in DataAccess, Player and the chapter and scene tables, then boots again to see
 * that no migration runs. The second test calls MigrationManager.Migrate directly on a missing
 * profile, a short save and a bad checksum, then on a backup file. Encode writes saves in the
 * format the migration reads.
 */
using System;
using System.IO;
using System.Text;
using DataAccessLayer;
using Game.Collections;
using Game.Migration;
using Game.Paintings;
using Xunit;

namespace Game.Tests
{
    public class MigrationTests
    {
        // Numbers are saved as [value, type tag]; 5 is int. 262 = 0x106: assembled, 6 parts.
        private const string PlayerSave = @"{
            ""app_install_date"": [1600000000, 5], ""user_uuid"": ""old-user"",
            ""diamonds"": [120, 5], ""gold"": [3000, 5], ""energy_refill_count"": [2, 5], ""energy"": [15, 5], ""energy_bonus"": [2, 5],
            ""hints"": [4, 5], ""multi_hints"": [2, 5], ""xp_level"": [1, 5], ""xp_points"": [30, 5],
            ""ColManager"": { ""magnifier"": [3, 5] }, ""PicManager"": { ""DashboardNotification"": true, ""case01_1"": [262, 5] },
            ""facebook"": { ""login_reward"": true }, ""intro_shown"": true, ""iap_count"": [1, 5], ""iap_total"": [199, 5],
            ""real_pay"": { ""1600000100"": { ""iap_name"": ""diamonds1"", ""complete_date"": [1600000100, 5] } },
            ""claimed_rewards"": { ""20200101120000"": true }, ""case_progress"": { ""case01"": [40, 5] } }";

        /// <summary>
        /// Case save for case01. Task "t2" of cell_01 and the outfit pair "anna=red" are expected
        /// later as scene values under c01_map.
        /// </summary>
        private const string CaseSave = @"{
            ""case_name"": ""case01"", ""stars"": [5, 5], ""max_energy"": [25, 5],
            ""rooms"": { ""Dashboard"": { ""EntryCounter"": [2, 5], ""RoomCards"": {} } },
            ""primary_tasks"": { ""CompletedTasks"": ""t1"", ""cell_01"": { ""Name"": ""t2"", ""Cost"": [10, 5], ""TaskState"": ""WaitStart"" } },
            ""personage_name"": ""anna"", ""pers_outfits"": ""anna=red"" }";

        [Fact]
        public void BootMigratesAnOlderProfileOnce()
        {
            var dataPath = Boot.NewFolder();
            var profile = Path.Combine(dataPath, "Landetia", "HAA", "Profiles");
            Directory.CreateDirectory(Path.Combine(profile, "bob"));
            // current_profile.txt names the profile folder to read. The trailing newline is
            // allowed.
            File.WriteAllText(Path.Combine(profile, "current_profile.txt"), "bob\n");
            File.WriteAllBytes(Path.Combine(profile, "bob", "bob.save"), Encode(PlayerSave));
            // The case save is named after the profile plus "_" and the case name.
            File.WriteAllBytes(Path.Combine(profile, "bob", "bob_case01.save"), Encode(CaseSave));
            Isolated.Run(Migrated, dataPath);
            Isolated.Run(Restarted, dataPath);
        }

        private static void Migrated(string dataPath)
        {
            Boot.Start(dataPath);
            var db = DataAccess.Instance;
            // migration_state is 1 after the import; the second test checks that it is absent
            // after failed attempts.
            Assert.Equal(1, db.GlobalValueGet("migration_state", 0));
            Assert.Equal("old-user", Player.Id);
            Assert.Equal(new[] { 3000, 120, 17, 4, 2 }, new[] { Player.Gold, Player.Diamonds, Player.Energy, Player.Hints, Player.MultiHints });
            // The saved iap_total of 199 is read as 1.99.
            Assert.Equal(1.99, db.GlobalValueGet("iap_total", 0.0));
            // The saved iap_name "diamonds1" is stored with the full product id prefix.
            Assert.Equal(1, new PurchasesDbAccess().GetPurchasesCount("com.landetia.haa.diamonds1"));
            // The key of claimed_rewards becomes a numeric gift id.
            Assert.True(GiftsDbAccess.IsGiftStored(20200101120000));
            Assert.Equal(40.0, db.ChapterValueGet("case01", "case_progress", 0.0));
            Assert.Equal(5.0, db.ChapterValueGet("case01", "stars", 0.0));
            // Task t2, waiting to start in the save, is stored as unlocked under scene c01_map.
            Assert.Equal(true, db.SceneValueGet("case01", "c01_map", "t2", false, "c_task_unlock"));
            // "anna=red" is split at "=": the personage anna gets the outfit red.
            Assert.Equal("red", db.SceneValueGet("case01", "c01_map", "anna", "", "pers_outfit"));
        }

        private static void Restarted(string dataPath)
        {
            var boot = Boot.Start(dataPath);
            // The restart logs nothing from MigrationManager at all, so the import is not
            // repeated.
            Assert.False(boot.Logged("MigrationManager"));
            Assert.Equal(3000, Player.Gold);
            // ColManager's magnifier count becomes the collection item's quantity.
            Assert.Equal(3, CollectionsManager.Instance.GetItem("magnifier").Quantity);
            var painting = PaintingsManager.Instance.Paintings.Find(x => x.SerializationId == "case01_1");
            Assert.True(painting.Assembled);
        }

        [Fact]
        public void NoProfileOrABadSaveWritesNothingAndABackupStandsInForAMissingSave()
        {
            Isolated.Run(NoProfileBody);
        }

        private static void NoProfileBody()
        {
            // With no folder given, Boot uses a new one, so no profile directory exists yet.
            var boot = Boot.Start();
            Assert.True(boot.Logged("MigrationManager: Profile directory not found."));
            var profile = MigrationManager.ProfilesDirectory;
            Directory.CreateDirectory(Path.Combine(profile, "bob"));
            // The profile folder exists but current_profile.txt does not.
            Assert.False(MigrationManager.Migrate());
            File.WriteAllText(Path.Combine(profile, "current_profile.txt"), "alice");
            // The current profile names "alice", a folder that does not exist.
            Assert.False(MigrationManager.Migrate());

            File.WriteAllText(Path.Combine(profile, "current_profile.txt"), "bob");
            // Two bytes are shorter than the four-byte checksum.
            File.WriteAllBytes(Path.Combine(profile, "bob", "bob.save"), new byte[2]);
            Assert.False(MigrationManager.Migrate());
            Assert.True(boot.Logged("MigrationManager: Decode json error. Data too short."));
            var save = Encode(PlayerSave);
            // Flipping one bit in the first byte changes the byte sum by one, so the stored sum no
            // longer matches.
            save[0] ^= 1;
            File.WriteAllBytes(Path.Combine(profile, "bob", "bob.save"), save);
            Assert.False(MigrationManager.Migrate());
            Assert.True(boot.Logged("MigrationManager: Decode json error. Incorrect check sum."));
            // None of the failures writes migration_state or any wallet value.
            Assert.False(DataAccess.Instance.GloabalValueIsExists("migration_state"));
            Assert.Equal(0, Player.Gold);

            File.Delete(Path.Combine(profile, "bob", "bob.save"));
            // With bob.save gone, bob.bak is read in its place.
            File.WriteAllBytes(Path.Combine(profile, "bob", "bob.bak"), Encode(PlayerSave));
            Assert.True(MigrationManager.Migrate());
            Assert.Equal(3000, Player.Gold);
        }

        /// <summary>A save file as MigrationManager reads it: the json xor-ed with the key, then
        /// the sum of the xor-ed bytes.</summary>
        private static byte[] Encode(string json)
        {
            var key = Encoding.ASCII.GetBytes("SAVE_FILE_KEY_PLACEHOLDER");
            var data = Encoding.UTF8.GetBytes(json);
            uint sum = 0;
            for (var i = 0; i < data.Length; i++)
            {
                // The key repeats over the data through i % key.Length.
                data[i] ^= key[i % key.Length];
                // The sum is over the xor-ed bytes, not the plain json, and wraps in a uint.
                sum += data[i];
            }
            var file = new byte[data.Length + 4];
            data.CopyTo(file, 0);
            // The sum takes the last four bytes in the machine's byte order: 10 bytes of data make
            // a 14-byte file.
            BitConverter.GetBytes(sum).CopyTo(file, data.Length);
            return file;
        }
    }
}
