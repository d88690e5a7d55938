/*
 * Checks collections and paintings: combining a collection and paying its reward, fragments and
 * assembly, both kept across a restart, and how _collections.lua is read. Restart tests share one
 * folder between two Isolated.Run calls. The file tests first boot once so that the folder holds
 * the chapter scripts, since File.WriteAllText needs the directory to exist. They then rewrite or
 * delete _collections.lua there before the second boot reads it.
 */
using System.IO;
using System.Linq;
using Game.Collections;
using Game.Helpers;
using Game.Paintings;
using Xunit;

namespace Game.Tests
{
    public class CollectionsTests
    {
        [Fact]
        public void CombinedCollectionAndAssembledPaintingAreKeptAfterARestart()
        {
            var dataPath = Boot.NewFolder();
            Isolated.Run(CombineAndAssemble, dataPath);
            Isolated.Run(CheckKept, dataPath);
        }

        private static void CombineAndAssemble(string dataPath)
        {
            Boot.Start(dataPath);
            var manager = CollectionsManager.Instance;
            var coins = manager.Collections.Single(c => c.Name == "coins");
            // The collection's own item comes first, named like the collection, followed by its
            // five parts.
            Assert.Equal(new[] { "coins", "coins_1", "coins_2", "coins_3", "coins_4", "coins_5" }, coins.Items.Select(i => i.Name));
            // Each part gets one more and the magnifier one more. The restarted run expects coins
            // at 1 and coins_3 and the magnifier back at 0, so the combine used one of each and
            // produced one coins item.
            for (var i = 1; i <= 5; i++)
                manager.GetItem("coins_" + i).Quantity += 1;
            manager.GetItem("magnifier").Quantity += 1;
            Assert.True(coins.Combine());
            // The collection view pays the collection's reward once it is combined.
            var gold = Player.Gold;
            // Combine does not pay the reward; it is paid separately here, and the shipped coins
            // reward is expected to add 500 gold.
            CurrencyHelper.Reward(coins.Reward);
            Assert.Equal(gold + 500, Player.Gold);

            var painting = PaintingsManager.Instance.GetWinPainting("case01");
            // Fragments are added until none are free, then the painting is assembled. The next
            // run expects six found fragments, one assembled painting and no win painting left for
            // case01.
            while (painting.FreeFragments > 0)
                painting.AddFragment();
            painting.Assemble();
        }

        private static void CheckKept(string dataPath)
        {
            Boot.Start(dataPath);
            var manager = CollectionsManager.Instance;
            Assert.Equal(1, manager.GetItem("coins").Quantity);
            Assert.Equal(0, manager.GetItem("coins_3").Quantity);
            Assert.Equal(0, manager.GetItem("magnifier").Quantity);
            var painting = PaintingsManager.Instance.GetPainting("painting01");
            Assert.True(painting.Assembled);
            Assert.Equal(6, painting.FoundedFragments);
            Assert.Equal(1, PaintingsManager.Instance.GetNumberOfAssembledPaintings());
            Assert.Null(PaintingsManager.Instance.GetWinPainting("case01"));
        }

        /// <summary>
        /// Collection entries list a combine item with its count (2 magnifiers for coins, per the
        /// counts checked below) and a Chance table. Of the three, only coins is expected to load:
        /// cards is logged as not valid, and the third is refused with too few collection items
        /// (3). ItemsExtraParams sets a cost and currency per item. The second painting has three
        /// fields instead of two and is skipped.
        /// </summary>
        private const string TestCollections = @"
collections = {
  { 'coins', { 'magnifier', 2.0 }, Chance = { 1.0, 2.0, 3.0, 4.0, 5.0 }, Reward = { gold = 10.0 } },
  { 'cards', { 'magnifier', 1.0 }, Chance = { 1.0, 2.0, 3.0, 4.0, 5.0 } },
  { 'a', 'b', 'c', { 'magnifier', 1.0 }, Chance = { 1.0, 2.0, 3.0, 4.0, 5.0 }, Reward = { gold = 1.0 } },
  ItemsExtraParams = { magnifier = { Cost = 7.0, IsGold = true }, coins_1 = { Cost = 3.0 } },
}
paintings = {
  case01 = { { 'p1', 10.0 }, { 'p2', 20.0, 'extra' } },
}";

        [Fact]
        public void LoaderSkipsInvalidEntriesAndCombineNeedsEveryPartAndEnoughCombineItems()
        {
            var dataPath = Boot.NewFolder();
            Isolated.Run(FirstStart, dataPath);
            File.WriteAllText(CollectionsFile(dataPath), TestCollections);
            Isolated.Run(LoadTestCollections, dataPath);
        }

        private static void FirstStart(string dataPath)
        {
            Boot.Start(dataPath);
        }

        private static void LoadTestCollections(string dataPath)
        {
            var boot = Boot.Start(dataPath);
            var manager = CollectionsManager.Instance;
            Assert.Equal("coins", Assert.Single(manager.Collections).Name);
            Assert.True(boot.Logged("Collection \"cards\" not valid, skip."));
            Assert.True(boot.Logged("There are not enough collection items (3)."));

            // The uppercase lookup still finds the magnifier, so item names match without regard
            // to case. IsGold makes its currency gold, while coins_1, which has only a Cost, comes
            // out as diamonds.
            var magnifier = manager.GetItem("MAGNIFIER");
            Assert.Equal(7, magnifier.Cost);
            Assert.Equal(CurrencyType.Gold, magnifier.Currency);
            Assert.Equal(CurrencyType.Diamonds, manager.GetItem("coins_1").Currency);
            Assert.Null(manager.GetItem("unknown", false));

            var coins = manager.Collections[0];
            for (var i = 1; i <= 4; i++)
                manager.GetItem("coins_" + i).Quantity = 2;
            magnifier.Quantity = 4;
            // coins_5 is still 0, so Combine fails. coins_1 staying at 2 shows nothing is taken on
            // a failed combine.
            Assert.False(coins.Combine());
            Assert.Equal(2, manager.GetItem("coins_1").Quantity);
            manager.GetItem("coins_5").Quantity = 3;
            // Parts at 2, 2, 2, 2 and 3 with 4 magnifiers allow 2 combines. With 3 magnifiers it
            // drops to 1, which fits taking the least part quantity and the magnifiers divided by
            // 2, rounded down: min(2, 4/2) = 2, then min(2, 3/2) = 1.
            Assert.Equal(2, coins.GetPossibleCombineCount());
            magnifier.Quantity = 3;
            Assert.Equal(1, coins.GetPossibleCombineCount());

            // Paintings: an entry without exactly two fields is skipped; a painting is assembled
            // only once every fragment is found.
            Assert.True(boot.Logged("PaintingsManager: Incorrect picture settings."));
            var painting = Assert.Single(PaintingsManager.Instance.GetChapterPaintings("case01"));
            Assert.Equal("case01_1", painting.SerializationId);
            // One fragment is not all of them, so Assemble leaves the painting unassembled and
            // logs why.
            painting.AddFragment();
            painting.Assemble();
            Assert.False(painting.Assembled);
            Assert.True(boot.Logged("Can't to assemble \"p1\" painting."));
            for (var i = 0; i < 10; i++)
                painting.AddFragment();
            Assert.Equal(painting.TotalFragments, painting.FoundedFragments);
            // A chapter with no paintings gives a null list but an uncompleted count of 0.
            Assert.Null(PaintingsManager.Instance.GetChapterPaintings("case02"));
            Assert.Equal(0, PaintingsManager.Instance.GetUncompletedPicturesCount("case02"));
        }

        [Fact]
        public void MissingCollectionsFileIsLoggedAndLeavesNoCollections()
        {
            var dataPath = Boot.NewFolder();
            Isolated.Run(FirstStart, dataPath);
            File.Delete(CollectionsFile(dataPath));
            Isolated.Run(StartWithoutCollections, dataPath);
        }

        private static void StartWithoutCollections(string dataPath)
        {
            var boot = Boot.Start(dataPath);
            // Paintings and collections both come from the deleted file, so each manager logs its
            // own read failure and no collections are left.
            Assert.True(boot.Logged("PaintingsManager: Can't read paintings list."));
            Assert.True(boot.Logged("CollectionsManager: Can't read collections list."));
            Assert.Equal(0, CollectionsManager.Instance.Count);
        }

        private static string CollectionsFile(string dataPath)
        {
            return Path.Combine(dataPath, "Scripts", "Chapters", "_common_lua", "_collections.lua");
        }
    }
}
