/*
 * Tests the player's wallet, energy and level. Values are rewarded through Lua, spent through
 * CurrencyHelper, and kept across fresh boots on one folder. Between boots, RefillDue uses Sql to
 * move the saved energy timer into the past, as if the game had been closed that long. This makes
 * the refill count on the next boot predictable.
 */
using System;
using System.IO;
using Game.Helpers;
using Microsoft.Data.Sqlite;
using ObleNia;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Job 5: the player's wallet, energy and level, started by application.lua's extern_OnInit.
    /// </summary>
    public class PlayerTests
    {
        [Fact]
        public void WalletIsRewardedFromLuaSpentAndRechargedAcrossARestart()
        {
            var dataPath = Boot.NewFolder();
            Isolated.Run(EarnAndSpend, dataPath);
            // The due time lies 601 s back. With 300 s periods, that is the refill due then plus
            // two more.
            RefillDue(dataPath, 2 * 300 + 1);
            Isolated.Run(BackAfterTwoRefillPeriods, dataPath);
        }

        private static void EarnAndSpend(string dataPath)
        {
            var boot = Boot.Start(dataPath);
            Assert.Equal(Player.Id, DataAccess.Instance.GlobalValueGet("user_id", null));
            // The energy cap is 20, which the refill test below relies on.
            Assert.Equal(20, Player.EnergyCap);

            Lua("CurrencyHelper.Reward({gold = 100.0, diamonds = 10.0, hints = 3.0, multi_hints = 2.0, energy = 15.0, xp_points = 120.0})");
            var results = "";
            // The callback gets a bool, so each successful payment appends "True".
            CurrencyHelper.Pay(CurrencyType.Gold, 30, ok => results += ok, false);
            CurrencyHelper.Pay(CurrencyType.Hints, 1, ok => results += ok);
            CurrencyHelper.Pay(CurrencyType.Energy, 5, ok => results += ok);

            Assert.Equal("TrueTrueTrue", results);
            // 100 - 30 gold = 70, 3 - 1 hints = 2, 15 - 5 energy = 10. Diamonds and multi hints
            // are untouched.
            Assert.Equal(new[] { 70, 10, 2, 2, 10 }, new[] { Player.Gold, Player.Diamonds, Player.Hints, Player.MultiHints, Player.Energy });
            // 120 xp passes the 100 needed for level 2, as LevelBody shows.
            Assert.Equal(2, Player.LevelInt);
            // Energy at 10 is below the cap of 20, so the refill timer is running.
            Assert.True(EventScheduler.Instance.GetEvent(Player.EnergyTimerEventName).IsActive());
            Assert.DoesNotContain(boot.Log, line => line.StartsWith("Error: LuaScriptHelper"));
        }

        private static void BackAfterTwoRefillPeriods(string dataPath)
        {
            Boot.Start(dataPath);
            // The two periods missed while closed and the one now due: 10 + 3.
            Assert.Equal(new[] { 70, 10, 2, 2, 13 }, new[] { Player.Gold, Player.Diamonds, Player.Hints, Player.MultiHints, Player.Energy });
            Assert.Equal(120, Player.XpPoints);
            Assert.Equal(2, Player.LevelInt);
        }

        [Fact]
        public void SpendingBeyondTheBalanceIsRefusedAndRewardsKeepOnlyWholePositiveNumbers()
        {
            Isolated.Run(RefusalsBody);
        }

        private static void RefusalsBody()
        {
            var boot = Boot.Start();
            Player.ModifyGold(5);
            // Spending 6 from 5 is refused and leaves the balance as it was.
            Assert.False(Player.ModifyGold(-6));
            Assert.False(Player.ModifyEnergy(-1));
            Assert.False(CurrencyHelper.IsEnough(CurrencyType.Gold, 6));
            Assert.Equal(5, Player.Gold);
            Assert.Equal(0, Player.Energy);

            Lua("CurrencyHelper.Reward({gold = 2.9, diamonds = -4.0, hints = 'three', energy = 0.5})");
            // 2.9 gold adds 2 (5 + 2 = 7). The negative diamonds, the text hints and the 0.5
            // energy add nothing.
            Assert.Equal(new[] { 7, 0, 0, 0 }, new[] { Player.Gold, Player.Diamonds, Player.Hints, Player.Energy });
            Assert.True(boot.Logged("CurrencyHelper.Reward(): wrong value type! 'hints'"));
        }

        [Fact]
        public void EnergyRefillsUpToTheCapThenItsTimerStops()
        {
            var dataPath = Boot.NewFolder();
            Isolated.Run(EighteenEnergy, dataPath);
            // Ten periods from 18 would pass the cap, but energy stops at 20.
            RefillDue(dataPath, 10 * 300);
            Isolated.Run(BackAfterTenRefillPeriods, dataPath);
        }

        private static void EighteenEnergy(string dataPath)
        {
            Boot.Start(dataPath);
            Player.ModifyEnergy(18);
        }

        private static void BackAfterTenRefillPeriods(string dataPath)
        {
            Boot.Start(dataPath);
            Assert.Equal(20, Player.Energy);
            Assert.False(EventScheduler.Instance.GetEvent(Player.EnergyTimerEventName).IsActive());
        }

        [Fact]
        public void LevelRisesWhenTheXpTableThresholdIsReached()
        {
            Isolated.Run(LevelBody);
        }

        private static void LevelBody()
        {
            var boot = Boot.Start();
            Player.AddXp(99);
            // 99 xp stays at level 1 and does not set the new-level flag.
            Assert.Equal(1, Player.LevelInt);
            Assert.False(DataAccess.Instance.GloabalValueIsExists("player_new_level"));

            Player.AddXp(1);
            // One more point makes 100, which reaches level 2 and sets player_new_level.
            Assert.Equal(2, Player.LevelInt);
            Assert.True((bool) DataAccess.Instance.GlobalValueGet("player_new_level", false));

            Player.AddXp(0);
            // Zero xp is refused with a log line, and the total stays 100.
            Assert.True(boot.Logged("Invalid XP value: 0"));
            Assert.Equal(100, Player.XpPoints);
        }


        internal static void Lua(string chunk)
        {
            // The chunk runs in the fresh copy's Lua state. The local CurrencyHelper is put in
            // front of the chunk so it can call the helper; import_type finds it through the
            // context that Isolated enters.
            LuaAppScriptReflection.LuaHelper.LuaObject.DoString(
                "local CurrencyHelper = luanet.import_type('Game.Helpers.CurrencyHelper') " + chunk);
        }

        /// <summary>Makes the saved energy timer fall due the given seconds ago, as if the game had been closed.</summary>
        private static void RefillDue(string dataPath, int secondsAgo)
        {
            // Exactly one timer row has to match. Its time becomes the UTC ticks of the moment
            // secondsAgo back.
            Assert.Equal(1, Sql(dataPath, "UPDATE u_time_events SET time_long=@p1 WHERE name=@p2",
                DateTime.UtcNow.AddSeconds(-secondsAgo).Ticks, Player.EnergyTimerEventName));
        }

        /// <summary>Writes into the game's saved database as the test's own input.</summary>
        internal static int Sql(string dataPath, string text, params object[] values)
        {
            // Pooling=False closes the file for real on dispose, before the next fresh boot opens
            // data.db.
            using var db = new SqliteConnection("Pooling=False;Data Source=" + Path.Combine(dataPath, "data.db"));
            db.Open();
            var command = db.CreateCommand();
            command.CommandText = text;
            for (var i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + (i + 1), values[i]);
            return command.ExecuteNonQuery();
        }
    }
}
