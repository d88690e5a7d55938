-- The chapter "case01", run by ObleNia.Chapters.ChapterBase with the chapter as the global owner.
-- ChapterBase reads chapter_settings and calls the extern_ hooks; its ChapterTaskManager builds
-- each task from extern_GetTaskTable. Lua hands whole numbers to the C# as Int64 and the C# reads
-- both kinds, so the floats written here could as well be whole numbers.

luanet.load_assembly("Game")

local ScenesManager = luanet.import_type("ScenesManager")

chapter_settings = {
  MapScene = "case01_map",
  QuestItemsRoom = "case01_quest_items",
}

-- Tasks by name ("t<chapter index>_<name>"). A row is { type, parameters }:
--   Visit: cost, scene, quest item, dialogue, icon    Call, Pay: cost, -, icon
--   Wait: seconds, cost to skip, icon
-- A FarmItems task is a list of { collection item, drop chance, quantity }.
tasks = {
  t0_visit = { "Visit", 5.0, "case01_room1" },
  t0_call = { "Call", 3.0 },
  t0_pay = { "Pay", 100.0 },
  t0_wait = { "Wait", 60.0, 10.0 },
  t0_farm = { { "magnifier", 50.0, 2.0 } },
}

-- The row and its time in seconds, or the list alone for a FarmItems task.
function extern_GetTaskTable(name)
  local row = tasks[name]
  if type(row[1]) == "table" then
    return row
  end
  if row[1] == "Wait" then
    return row, row[2]
  end
  return row, 0.0
end

function extern_SetupLoadingQueue()
  local scenes = ScenesManager.Instance
  scenes:AddSceneToQueue(chapter_settings.MapScene)
  scenes:AddSceneToQueue(chapter_settings.QuestItemsRoom)
end

-- The chapter's scenes are loaded: a new chapter starts with its first task.
function extern_OnStart()
  local taskManager = owner.TaskManager
  if taskManager:IsEmpty() and taskManager.LastCompletedTaskName == nil then
    taskManager:CreateTask("t0_visit")
  end
end

-- A task is done when it is executed.
function extern_OnExecuteTask(task)
  owner.TaskManager:DeleteTask(task.name)
  return true
end
