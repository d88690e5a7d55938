/*
 * Stores values through DataAccess at three scopes: scene values keyed by chapter and room,
 * chapter values, and global values. Each body runs in a fresh boot. The first writes one value of
 * each supported type at every scope, reads them back, then clears one chapter. The second covers
 * rejected types, numbers from Lua, quotes, replacement, typed reads and the decimal separator.
 */
using System.Globalization;
using Xunit;

namespace Game.Tests
{
    public class SavesTests
    {
        // One value of each type DataAccess supports.
        private static readonly object[] Values = { 42, 2.5f, 0.125, true, "text" };

        [Fact]
        public void ValuesOfEachTypeAreStoredReadBackAndAChapterCleared()
        {
            Isolated.Run(ValuesBody);
        }

        private static void ValuesBody()
        {
            Boot.Start();
            var db = DataAccess.Instance;
            for (var i = 0; i < Values.Length; i++)
            {
                // Key vi pairs with Values[i], so v1 holds 2.5f and v4 holds "text".
                db.SceneValueSet("t1_chapter", "t1_room", "v" + i, Values[i]);
                db.ChapterValueSet("t1_chapter", "v" + i, Values[i]);
                db.GlobalValueSet("t1_v" + i, Values[i]);
            }
            // A second chapter shows that clearing t1_chapter leaves other chapters untouched.
            db.ChapterValueSet("t1_other", "v0", 7);

            for (var i = 0; i < Values.Length; i++)
            {
                // Assert.Equal on objects also compares the boxed types, so 2.5f must come back as
                // a float, not a double; null is what an absent value returns.
                Assert.Equal(Values[i], db.SceneValueGet("t1_chapter", "t1_room", "v" + i, null));
                Assert.Equal(Values[i], db.ChapterValueGet("t1_chapter", "v" + i, null));
                Assert.Equal(Values[i], db.GlobalValueGet("t1_v" + i, null));
            }

            // Scene values and chapter values are cleared by separate calls; both run before the
            // checks.
            db.SceneClearChapter("t1_chapter");
            db.ChapterValueClearChapter("t1_chapter");
            Assert.False(db.SceneValueIsExists("t1_chapter", "t1_room", "v0"));
            Assert.False(db.ChapterValueIsExists("t1_chapter", "v0"));
            Assert.Equal(7, db.ChapterValueGet("t1_other", "v0", null));
            Assert.Equal(42, db.GlobalValueGet("t1_v0", null));
        }

        [Fact]
        public void UnsupportedTypesAreRejectedQuotesKeptAndValuesReplaced()
        {
            Isolated.Run(RulesBody);
        }

        private static void RulesBody()
        {
            var boot = Boot.Start();
            var db = DataAccess.Instance;

            // A decimal is refused with a logged error, and nothing is stored at either scope.
            db.GlobalValueSet("t1_decimal", 5m);
            db.SceneValueSet("t1_chapter", "t1_room", "t1_decimal", 5m);
            Assert.True(boot.Logged("DataAccess.ValueSet: type 'System.Decimal' is not supported!"));
            Assert.False(db.GloabalValueIsExists("t1_decimal"));
            Assert.False(db.SceneValueIsExists("t1_chapter", "t1_room", "t1_decimal"));

            // A whole number from Lua (Int64) is stored and read back as a Lua number.
            ObleNia.LuaAppScriptReflection.LuaHelper.LuaObject.DoString(
                "luanet.import_type('DataAccess').Instance:ChapterValueSet('case01', 'case_progress', 40)");
            // Lua passes 40 as an Int64, yet it reads back as the double 40.0.
            Assert.Equal(40.0, db.ChapterValueGet("case01", "case_progress", null));

            // Quotes in names and values, and a value set again is replaced, not duplicated.
            db.SceneValueSet("t1's", "room's", "it's", "don't", "ext's");
            db.SceneValueSet("t1's", "room's", "it's", "can't", "ext's");
            db.GlobalValueSet("it's", "'quoted'");
            Assert.Equal("can't", db.SceneValueGet("t1's", "room's", "it's", null, "ext's"));
            Assert.Null(db.SceneValueGet("t1's", "room's", "it's", null));
            // The "value" list holds a single entry, showing that the second set replaced the
            // first instead of adding a row.
            Assert.Equal(new object[] { "can't" }, db.SceneValuesGetByExt("t1's", "room's", "ext's")["value"]);
            Assert.Equal("'quoted'", db.GlobalValueGet("it's", null));

            // Typed reads convert the stored text; an absent value gives the default.
            db.GlobalValueSet("t1_xp", 3);
            // The stored 3 reads back converted to the double 3.0.
            Assert.Equal(3.0, db.GlobalValueGetAs<double>("t1_xp"));
            // Absent keys return the given default, here 3 and 4.
            Assert.Equal(3, db.GlobalValueGetAs("t1_absent", 3));
            Assert.Equal(4, db.ChapterValueGetAs("t1_chapter", "t1_absent", 4));

            // A fraction saved on a device whose decimal separator is a comma reads back the same.
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE a culture-sensitive format would write 1.5 as "1,5", while the reads
            // after the culture is restored must still give 1.5 and 2.5f.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            db.GlobalValueSet("t1_half", 1.5);
            db.ChapterValueSet("t1_chapter", "t1_half", 2.5f);
            // CurrentCulture belongs to the thread, not to the load context, so it is restored
            // before the reads and so that it does not carry into later tests.
            CultureInfo.CurrentCulture = culture;
            Assert.Equal(1.5, db.GlobalValueGet("t1_half", null));
            Assert.Equal(2.5f, db.ChapterValueGet("t1_chapter", "t1_half", null));
        }
    }
}
