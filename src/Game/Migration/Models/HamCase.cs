/*
 * Imports one story case's save data into the data store. The constructor reads the case name,
 * stars and max energy, then derives the "cNN_" prefix and the map scene name. It opens the case's
 * _chapter.lua script, which room cards call to turn scores into stars. ImportMap, ImportTasks and
 * ImportPersonages then run in that order, followed by the case-level writes. ImportTasks relies
 * on the EntryCount set by ImportMap, because a case without current tasks may reset it. If no
 * prefix can be derived, the constructor returns early, before any import or Lua helper exists.
 */
namespace Game.Migration.Models
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Text.RegularExpressions;
    using UnityEngine;
    using ObleNia;

    public class HamCase
    {
        private readonly MigrationDataReader _caseReader;
        private readonly LuaScriptHelper _luaHelper;

        /// <summary>
        /// When forceCollectible is not null, it replaces every room card's own collectible flag.
        /// progress drives the empty-task handling.
        /// </summary>
        public HamCase(MigrationDataReader reader, int progress, bool? forceCollectible)
        {
            _caseReader = reader;

            _caseReader.Read<string>("case_name", x => CaseName = x);
            _caseReader.Read<int>("stars", x => Stars = x);
            // The final argument supplies a callback that sets MaxEnergy to Player.EnergyCap.
            _caseReader.Read<int>("max_energy", x => MaxEnergy = x, true, () => MaxEnergy = Player.EnergyCap);
            Progress = progress;

            // For example, "Case04" yields groups "C" and "04", giving the prefix "C04_" and the
            // map scene "C04_map". The letter case of the name is kept.
            Regex rg = new Regex(@"^(c)ase(\d{2})$", (RegexOptions.ECMAScript | RegexOptions.IgnoreCase));
            var caseNameMatch = rg.Match(CaseName);
            if (caseNameMatch.Success && caseNameMatch.Groups.Count == 3)
            {
                var sb = new StringBuilder();
                // Starts at 1 to skip group 0, the whole match.
                for (int i = 1, l = caseNameMatch.Groups.Count; i < l; i++)
                {
                    sb.Append(caseNameMatch.Groups[i].Value);
                }

                sb.Append('_');
                CasePrefix = sb.ToString();
            }
            else
            {
                Debug.LogErrorFormat("HamCase: Can't get case prefix.");
                return;
            }

            MapSceneName = CasePrefix + "map";
            // The script path is LuaScriptsPath/Chapters/<case name>/_chapter.lua.
            string luaPath = Utils.PathCombine(ExtDataUpdater.LuaScriptsPath, "Chapters", CaseName, "_chapter.lua");
            _luaHelper = new LuaScriptHelper(luaPath, this);
            ImportMap(forceCollectible);
            ImportTasks();
            ImportPersonages();

            var dataAccess = DataAccess.Instance;
            // These chapter values are written after the imports, so EntryCount reflects any reset
            // made by ProcessingEmptyTaskList.
            dataAccess.ChapterValueSet(CaseName, "stars", (double)Stars);
            dataAccess.ChapterValueSet(CaseName, "max_energy", (double)MaxEnergy);
            dataAccess.ChapterValueSet(CaseName, "entryCount", EntryCount);
            _luaHelper.Dispose();

            _luaHelper = null;
        }

        public string CasePrefix { get; private set; }

        public string MapSceneName { get; private set; }

        public string CaseName { get; private set; }

        public int EntryCount { get; private set; }

        public int Stars { get; private set; }

        public int MaxEnergy { get; private set; }

        public int Progress { get; private set; }

        public List<HamRoomCard> RoomCards { get; private set; }

        public string[] CompletedTaskNames { get; private set; }

        public string LastCompletedTask { get; private set; }

        public List<HamTask> CurrentTasks { get; private set; }

        public Dictionary<string, string> PersonagesOutfits { get; private set; }

        private void ImportMap(bool? forceCollectible)
        {
            RoomCards = new List<HamRoomCard>();
            MigrationDataReader dashboard = null;
            _caseReader.Read<MigrationDataReader>("rooms", x =>
            {
                x.Read<MigrationDataReader>("Dashboard", d => dashboard = d);
            });
            // Without rooms.Dashboard, RoomCards stays empty and no map values are written, so
            // EntryCount keeps its default of 0.
            if (dashboard == null)
            {
                return;
            }

            // LogEntity grows as a dotted path used for logging. Each card below appends its own
            // name.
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
                        RoomCards.Add(new HamRoomCard(roomCard, c, false, _luaHelper));
                    });
                }
            });

            var dataAccess = DataAccess.Instance;
            dataAccess.SceneValueSet(CaseName, MapSceneName, "entryCount", EntryCount);
            dataAccess.SceneValueSet(CaseName, MapSceneName, "save_migration", true);

            foreach (var roomCard in RoomCards)
            {
                dataAccess.SceneValueSet(CaseName, roomCard.Name, "entryCount", roomCard.CounterPasses);
                dataAccess.SceneValueSet(CaseName, MapSceneName, roomCard.Name, roomCard.Stars, "stars_prgrs");
                // A non-null forceCollectible overrides the flag read from the card.
                dataAccess.SceneValueSet(CaseName, MapSceneName, roomCard.Name, forceCollectible ?? roomCard.Collectible, "card_collectible");
                dataAccess.SceneValueSet(CaseName, MapSceneName, roomCard.Name, roomCard.CounterPasses, "success_complete");
                dataAccess.SceneValueSet(CaseName, MapSceneName, roomCard.Name, roomCard.Visible, "item_vis");
                // Locked cards get no card_unlock value at all.
                if (!roomCard.Locked)
                {
                    dataAccess.SceneValueSet(CaseName, MapSceneName, roomCard.Name, true, "card_unlock");
                }
            }
        }

        private void ImportTasks()
        {
            _caseReader.Read<MigrationDataReader>("primary_tasks", tasks =>
            {
                tasks.LogEntity += "tasks.";

                // The comma-separated list drops empty entries, so "t1,,t2" becomes ["t1", "t2"].
                tasks.Read<string>("CompletedTasks", c => CompletedTaskNames = c.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), true);
                tasks.Read<string>("LastCompletedTask", t => LastCompletedTask = t, true);

                // Task cells are keys such as "cell_03", which gives ordinal 3. With ECMAScript,
                // \d matches only ASCII digits, so any match parses.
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
                            CurrentTasks = new List<HamTask>(2);
                        }

                        tasks.LogEntity = tasks.LogEntity + tKey + '.';
                        tasks.Read<MigrationDataReader>(tKey, t => CurrentTasks.Add(new HamTask(ordinal, t)));
                    }
                }
            });

            var dataAccess = DataAccess.Instance;
            if (CompletedTaskNames != null)
            {
                foreach (var taskName in CompletedTaskNames)
                {
                    // Completed tasks are written with false. Current tasks are then written with
                    // true below.
                    dataAccess.SceneValueSet(CaseName, MapSceneName, taskName, false, "c_task");
                }
            }

            if (CurrentTasks == null)
            {
                // Processing case (chapter) without CurrentTasks.
                ProcessingEmptyTaskList();
                return;
            }

            // Sorting by ordinal makes the values get written in cell order.
            CurrentTasks.Sort(new HamTaskComparer());
            foreach (var task in CurrentTasks)
            {
                dataAccess.SceneValueSet(CaseName, MapSceneName, task.Name, true, "c_task");

                // The unlock flag is written only for tasks that cost something and are waiting to
                // start or have a timer running or finished.
                if (task.Cost > 0 && (
                        task.TaskState == CaseTaskState.WaitStart ||
                        task.TaskState == CaseTaskState.TimerFinish ||
                        task.TaskState == CaseTaskState.TimerInProgress))
                {
                    dataAccess.SceneValueSet(CaseName, MapSceneName, task.Name, true, "c_task_unlock");
                }
            }
        }

        /// <summary>
        /// Handles a case with no task cells. A fully complete case (Progress 100) is left alone.
        /// An untouched case (no completed tasks, a single entry, Progress 0) has its map entry
        /// count reset to 0. Otherwise LastCompletedTask is restored as active and unlocked, and an
        /// error is logged if there is progress but no such task.
        /// </summary>
        private void ProcessingEmptyTaskList()
        {
            if (Progress == 100)
            {
                return;
            }

            var dataAccess = DataAccess.Instance;
            if ((CompletedTaskNames == null || CompletedTaskNames.Length == 0) && EntryCount == 1 && Progress == 0)
            {
                // The reset value is also written at chapter level by the constructor afterwards.
                EntryCount = 0;
                dataAccess.SceneValueSet(CaseName, MapSceneName, "entryCount", EntryCount);
                return;
            }

            if (string.IsNullOrEmpty(LastCompletedTask))
            {
                if (Progress != 0)
                {
                    Debug.LogError("LastCompletedTask is null or empty. Can't restore case task.");
                }

                return;
            }

            dataAccess.SceneValueSet(CaseName, MapSceneName, LastCompletedTask, true, "c_task");
            dataAccess.SceneValueSet(CaseName, MapSceneName, LastCompletedTask, true, "c_task_unlock");
        }

        private void ImportPersonages()
        {
            var dbAccess = DataAccess.Instance;

            _caseReader.Read<string>("personage_name", x =>
            {
                if (!string.IsNullOrEmpty(x))
                {
                    dbAccess.ChapterValueSet(CaseName, "Personages", x);
                }
            });

            _caseReader.Read<string>("pers_outfits", x =>
            {
                if (!string.IsNullOrEmpty(x))
                {
                    // Entries are separated by ';' or ',' and have the form name=outfit, so
                    // "anna=red;ben=blue" gives two pairs. A token like "a=" or "a=b=c" is logged
                    // as an error, and a repeated name keeps its last value.
                    var items = x.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    PersonagesOutfits = new Dictionary<string, string>(items.Length);
                    foreach (var item in items)
                    {
                        var outfit = item.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                        if (outfit.Length == 2)
                        {
                            PersonagesOutfits[outfit[0]] = outfit[1];
                        }
                        else
                        {
                            Debug.LogErrorFormat("HamCase: Can't get personage outfit. Token {0}.", item);
                        }
                    }
                }
            }, true);

            // Stays null when pers_outfits is absent or empty.
            if (PersonagesOutfits == null)
            {
                return;
            }

            foreach (var outfit in PersonagesOutfits)
            {
                dbAccess.SceneValueSet(CaseName, MapSceneName, outfit.Key, outfit.Value, "pers_outfit");
            }
        }
    }
}
