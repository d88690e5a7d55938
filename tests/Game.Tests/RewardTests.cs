/*
 * Tests that a RewardAction started through Worker stays pending in the database, grants nothing
 * until finished, survives a restart and pays only once. A pending row whose type name the game
 * cannot resolve is skipped while the other pending actions still complete.
 */
using ObleNia;
using ObleNia.Actions;
using ObleNia.Actions.Classes;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Job 6: deferred rewards, kept by Worker in u_actions until they are completed.
    /// </summary>
    public class RewardTests
    {
        [Fact]
        public void DeferredRewardSurvivesARestartAndIsGrantedOnce()
        {
            var dataPath = Boot.NewFolder();
            Isolated.Run(StartReward, dataPath);
            Isolated.Run(FinishReward, dataPath);
        }

        private static void StartReward(string dataPath)
        {
            Boot.Start(dataPath);
            // The reward is built and started from Lua with no callback (nil), as a script would
            // start it.
            LuaAppScriptReflection.LuaHelper.LuaObject.DoString(
                "local reward = luanet.import_type('Game.RewardAction')('daily', { gold = 100.0, diamonds = 5.0 }, 'daily_bonus') " +
                "luanet.import_type('ObleNia.Actions.Worker').Instance:StartActionLua(reward, nil)");
            // Starting the action grants nothing yet.
            Assert.Equal(0, Player.Gold);
        }

        private static void FinishReward(string dataPath)
        {
            var boot = Boot.Start(dataPath);
            Worker.Instance.FinishPendingActionsByTag("daily");
            // Finishing by type after the tag has already finished it pays nothing more, so the
            // totals below show a single grant.
            Worker.Instance.FinishPendingActionsByType("Game.RewardAction");
            Assert.Equal(100, Player.Gold);
            Assert.Equal(5, Player.Diamonds);
            Assert.True(boot.Logged("Worker: Finished 1 pending actions with tag \"daily\"."));
        }

        [Fact]
        public void APendingActionOfAnUnknownTypeIsSkippedAndTheOthersComplete()
        {
            Isolated.Run(UnknownTypeBody, Boot.NewFolder());
        }

        private static void UnknownTypeBody(string dataPath)
        {
            var boot = Boot.Start(dataPath);
            var operations = new CurrencyOperations(1) { new CurrencyOperation(CurrencyType.Hints, 2) };
            Worker.Instance.StartAction<RewardAction>(null, "shop", operations, "shop");
            // A pending row whose type name is no longer in the game, as after an update.
            PlayerTests.Sql(dataPath, "INSERT INTO u_actions_h (name) VALUES (@p1)", "Game.RemovedAction");
            // The row joins the name row just inserted with the "shop" tag row created by
            // StartAction, and is marked Pending.
            PlayerTests.Sql(dataPath, "INSERT INTO u_actions (name_id, tag_id, state, args) SELECT h.id, t.id, @p3, @p4 " +
                "FROM u_actions_h h, u_actions_t t WHERE h.name=@p1 AND t.name=@p2", "Game.RemovedAction", "shop", (int) ActionState.Pending, "s:x");

            Worker.Instance.FinishPendingActionsByTag("shop");
            Assert.True(boot.Logged("Can't get type for action instantiation."));
            // The real reward still grants its 2 hints after the unknown row is skipped.
            Assert.Equal(2, Player.Hints);
        }
    }
}
