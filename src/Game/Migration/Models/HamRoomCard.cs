/*
 * Reads one room card from save data and computes its star value. It reads the locked flag and
 * pass count, then either the collection items for endless mode or the visibility and collectible
 * flags for story cases. Stars come from a ScoreNormalizer whose thresholds are fetched from the
 * Lua function helpers.GetRoomStarTask for this card name. The saved score is fed in, and the
 * normalizer's CurrentValue becomes Stars.
 */
namespace Game.Migration.Models
{
    using System;
    using ObleNia.Tools;

    public class HamRoomCard
    {
        public HamRoomCard(string name, MigrationDataReader reader, bool endlessMode, LuaScriptHelper lueHelper)
        {
            Name = name;

            reader.Read<bool>("FlagLocked", x => Locked = x);
            reader.Read<int>("CounterPasses", x => CounterPasses = x);

            if (endlessMode)
            {
                // Items are comma-separated, and empty entries are dropped.
                reader.Read<string>("CollectionItems", x => CollectionItems = x.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            }
            else
            {
                reader.Read<bool>("Visible", x => Visible = x);
                reader.Read<bool>("AssignedCollectible", x => Collectible = x);
            }

            // Calculate stars
            var scoreHandler = new ScoreNormalizer();
            // Story cards use 5 star thresholds and endless cards use 8.
            int scoreIndicatorsCount = !endlessMode ? 5 : 8;
            scoreHandler.Initialize(true, 0d, scoreIndicatorsCount, (index) =>
            {
                NLua.LuaTable luaTable;
                // Lua indices start at 1, hence index + 1. The score arrives as a long or double and is
                // truncated to long.
                lueHelper.CallFunction<NLua.LuaTable>("helpers.GetRoomStarTask", out luaTable, Name, index + 1);
                long score = (long)Convert.ToDouble(luaTable["Score"]);
                // The Lua table is disposed once its score has been read.
                luaTable.Dispose();
                return score;
            });

            reader.Read<int>("Score", x =>
            {
                scoreHandler.AddScore(x);
                // Stars is set only inside this callback, so otherwise it keeps its default of 0.
                Stars = scoreHandler.CurrentValue;
            });
        }

        public string Name { get; private set; }

        public bool Visible { get; private set; }

        public bool Locked { get; private set; }

        public bool Collectible { get; private set; }

        public double Stars { get; private set; }

        public int CounterPasses { get; private set; }

        public string[] CollectionItems { get; private set; }
    }
}
