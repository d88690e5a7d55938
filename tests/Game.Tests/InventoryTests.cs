/*
 * Checks that Inventory and DataAccess's stored inventory agree on adds, removes, order and
 * duplicates, and on what a restart reloads. Restore boots on the folder that AddAndRemove saved
 * to.
 */
using ObleNia;
using Xunit;

namespace Game.Tests
{
    public class InventoryTests
    {
        [Fact]
        public void ItemsAreAddedRemovedCountedAndRestored()
        {
            var dataPath = Boot.NewFolder();
            Isolated.Run(AddAndRemove, dataPath);
            Isolated.Run(Restore, dataPath);
        }

        private static void AddAndRemove(string dataPath)
        {
            Boot.Start(dataPath);
            var inventory = Inventory.Instance;
            inventory.Add("t1_key", true);
            inventory.Add("t1_map", true);
            inventory.Add("t1_coin", true);
            inventory.Remove("t1_map", true);

            // Removing t1_map moves t1_coin up to index 1, and its stored count drops to 0.
            Assert.Equal(2, inventory.Count);
            Assert.Equal(1, inventory.IndexOf("t1_coin"));
            Assert.Equal(1, DataAccess.Instance.InvGetItemCount("t1_key"));
            Assert.Equal(0, DataAccess.Instance.InvGetItemCount("t1_map"));
        }

        private static void Restore(string dataPath)
        {
            Boot.Start(dataPath);
            var inventory = Inventory.Instance;
            Assert.Equal(2, inventory.Count);
            Assert.Equal("t1_key", inventory[0].Name);
            Assert.Equal("t1_coin", inventory[1].Name);
            Assert.False(inventory.HasItem("t1_map"));
            // Loading does not store the items again.
            Assert.Equal(1, DataAccess.Instance.InvGetItemCount("t1_key"));
        }

        [Fact]
        public void DuplicatesAreRefusedAndARemovedItemAddedAgainGoesLast()
        {
            Isolated.Run(RulesBody);
        }

        private static void RulesBody()
        {
            var boot = Boot.Start();
            var inventory = Inventory.Instance;
            inventory.Add("t1_key", true);
            // Names match without regard to case, so T1_KEY is refused and logged, and the stored
            // count stays 1.
            inventory.Add("T1_KEY", true);
            Assert.True(boot.Logged("Item \"T1_KEY\" exists."));
            Assert.Equal(1, inventory.Count);
            Assert.Equal(1, DataAccess.Instance.InvGetItemCount("t1_key"));

            inventory.Add("t1_map", true);
            inventory.Remove("t1_key", true);
            inventory.Add("t1_key", true);
            // A removed item that is added again goes to the end of the stored list, after t1_map.
            Assert.Equal(new object[] { "t1_map", "t1_key" }, DataAccess.Instance.InvGetList());
            Assert.Equal(1, DataAccess.Instance.InvGetItemCount("t1_key"));

            // Removing an unknown name is only logged and leaves both items in place.
            inventory.Remove("t1_none", true);
            Assert.True(boot.Logged("Can't found item with name \"t1_none\""));
            Assert.Equal(2, inventory.Count);
        }
    }
}
