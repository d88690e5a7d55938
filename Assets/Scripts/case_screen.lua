-- The case screen's script (Game.Locations.CaseScreen, loaded with the CaseScreen as "owner" in
-- its own Lua state). Hooks that are absent do nothing.

game_settings = {}

function game_settings.IsEndlessModeEnabled()
  return false
end

function IsEndlessModeUnlocked()
  return false
end

-- Returning false lets the case screen load the chosen case.
function extern_OnClickFolder(folder)
  return false
end
