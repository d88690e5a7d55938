/*
 * Imports the endless-mode case's save data into the data store. The constructor reads the case
 * name, max energy and item-distribution flag, and uses the fixed map scene "em_map". It opens the
 * case's _chapter.lua for room-card star values. It then runs ImportMap and ImportTasks, writes
 * chapter values, and stores a per-location max energy for each unlocked card. Unlike the story
 * import, locked cards are skipped entirely, collection items are added, and no personages or
 * forced collectible flags are handled.
 */
namespace Game.Migration.Models
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using ObleNia;

    public class HamEndlessCase
    {
        private readonly MigrationDataReader _caseReader;
        private readonly DataAccess _dataAccess;
        private readonly LuaScriptHelper _luaHelper;

        public HamEndlessCase(MigrationDataReader reader)
        {
            _caseReader = reader;
            _dataAccess = DataAccess.Instance;

            _caseReader.Read<string>("case_name", x => CaseName = x);
            // Unlike the story case, no fallback is given for max_energy.
            _caseReader.Read<int>("max_energy", x => MaxEnergy = x);
            _caseReader.Read<bool>("combine_items_distributed", x => CombineItemsDistributed = x);

            MapSceneName = "em_map";
            string luaPath = Utils.PathCombine(ExtDataUpdater.LuaScriptsPath, "Chapters", CaseName, "_chapter.lua");
            _luaHelper = new LuaScriptHelper(luaPath, this);
            ImportMap();
            ImportTasks();

            _dataAccess.ChapterValueSet(CaseName, "max_energy", (double)MaxEnergy);
            _dataAccess.ChapterValueSet(CaseName, "entryCount", EntryCount);
            _dataAccess.ChapterValueSet(CaseName, "combine_items_distributed", CombineItemsDistributed);

            // RoomCards is always a list after ImportMap, even when the dashboard is missing.
            foreach (var roomCard in RoomCards)
            {
                if (roomCard.Locked)
                {
                    continue;
                }

                // The key has the form "max_energy_<room>". The "em_rhianna_parlor" room takes the
                // case's MaxEnergy, while every other unlocked room copies its own saved value.
                string locationMaxEnergy = "max_energy_" + roomCard.Name;
                if (string.Equals(roomCard.Name, "em_rhianna_parlor", StringComparison.OrdinalIgnoreCase))
                {
                    _dataAccess.ChapterValueSet(CaseName, locationMaxEnergy, (double)MaxEnergy);
                    continue;
                }

                _caseReader.Read<int>(locationMaxEnergy, x => _dataAccess.ChapterValueSet(CaseName, locationMaxEnergy, (double)x));
            }

            _luaHelper.Dispose();
            _luaHelper = null;
        }

        public string MapSceneName { get; private set; }

        public string CaseName { get; private set; }

        public int EntryCount { get; private set; }

        public int MaxEnergy { get; private set; }

        public List<HamRoomCard> RoomCards { get; private set; }

        public string LastCompletedTask { get; private set; }

        public List<HamEndlessModeTask> CurrentTasks { get; private set; }

        public bool CombineItemsDistributed { get; private set; }

        private void ImportMap()
        {
            RoomCards = new List<HamRoomCard>();
            MigrationDataReader dashboard = null;
            _caseReader.Read<MigrationDataReader>("rooms", x =>
            {
                x.Read<MigrationDataReader>("Dashboard", d => dashboard = d);
            });
            // Without a dashboard, no map values are written and EntryCount stays 0.
            if (dashboard == null)
            {
                return;
            }

            dashboard.LogEntity += "map.";

            // Entry counter
            dashboard.Read<int>("EntryCounter", x => EntryCount = x);

            // Room cards
            dashboard.Read<MigrationDataReader>("RoomCards", cards =>
            {
                RoomCards = new List<HamRoomCard>(cards.Keys.Count);
                foreach (var roomCard in cards.Keys)
                {
                    cards.Read<MigrationDataReader>(roomCard, c =>
                    {
                        c.LogEntity = c.LogEntity + roomCard + '.';
                        RoomCards.Add(new HamRoomCard(roomCard, c, true, _luaHelper));
                    });
                }
            });

            // Apply data
            _dataAccess.SceneValueSet(CaseName, MapSceneName, "entryCount", EntryCount);
            foreach (var roomCard in RoomCards)
            {
                if (roomCard.Locked)
                {
                    continue;
                }

                // Each collected item is added to the endless store of this room before the room's
                // counters are written.
                foreach (var item in roomCard.CollectionItems)
                {
                    _dataAccess.EndlessAddItem(CaseName, roomCard.Name, item);
                }

                _dataAccess.SceneValueSet(CaseName, roomCard.Name, "entryCount", roomCard.CounterPasses);
                _dataAccess.SceneValueSet(CaseName, MapSceneName, roomCard.Name, roomCard.Stars, "stars_prgrs");
                _dataAccess.SceneValueSet(CaseName, MapSceneName, roomCard.Name, roomCard.CounterPasses, "success_complete");
                // Every card reaching this point is unlocked, so the unlock flag is always true
                // here.
                _dataAccess.SceneValueSet(CaseName, MapSceneName, roomCard.Name, true, "card_unlock");
            }
        }

        private void ImportTasks()
        {
            _caseReader.Read<MigrationDataReader>("primary_tasks", tasks =>
            {
                tasks.LogEntity += "tasks.";

                tasks.Read<string>("LastCompletedTask", c => LastCompletedTask = c, true);

                Regex rg = new Regex(@"^cell_(\d{2})$", (RegexOptions.ECMAScript | RegexOptions.IgnoreCase));
                foreach (var tKey in tasks.Keys)
                {
                    Match match = rg.Match(tKey);
                    if (match.Success && match.Groups.Count == 2)
                    {
                        int ordinal;
                        if (!int.TryParse(match.Groups[1].Value, out ordinal))
                        {
                            continue;
                        }

                        if (CurrentTasks == null)
                        {
                            CurrentTasks = new List<HamEndlessModeTask>(2);
                        }

                        tasks.Read<MigrationDataReader>(
                            tKey,
                            t =>
                            {
                                // The suffix is added to each task's own reader, so each task logs
                                // under its own cell path.
                                t.LogEntity = t.LogEntity + tKey + '.';
                                CurrentTasks.Add(new HamEndlessModeTask(ordinal, t));
                            });
                    }
                }
            });

            if (!string.IsNullOrEmpty(LastCompletedTask))
            {
                // The last completed task is marked finished (false). The sorted current tasks are
                // then marked active (true).
                _dataAccess.SceneValueSet(CaseName, MapSceneName, LastCompletedTask, false, "c_task");
            }

            if (CurrentTasks != null)
            {
                CurrentTasks.Sort(new HamTaskComparer());
                foreach (var task in CurrentTasks)
                {
                    _dataAccess.SceneValueSet(CaseName, MapSceneName, task.Name, true, "c_task");
                }
            }
        }
    }
}
