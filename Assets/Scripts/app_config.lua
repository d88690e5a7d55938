-- Application settings, read through ObleNia.LuaAppConfig (its own Lua state): only what the C#
-- reads. Absent keys fall back to the C# defaults (last_case_name: none).

-- Hints shown by one multi-hint (GameLocation, AbstractHoLocation).
multihint_objects_count = 3.0

-- Ad placement per ad key (AdManager.Initialize).
ad_placement_settings = {
  Interstitial = {
    InterstitialStartScene = "InterstitialStartScene",
  },
  RewardedVideo = {
    RewardedVideoFortuneWheel = "RewardedVideoFortuneWheel",
    RewardedVideoOutOfEnergy = "RewardedVideoOutOfEnergy",
    RewardedVideoOutOfTime = "RewardedVideoOutOfTime",
  },
}

-- Particle effects over found items: name = { prefab = "...", setupFunc = function(particleSystem, item) end }
-- (MagicStarsManager).
magic_stars = {}

-- Text colour of a character's phrases, 0xAARRGGBB (WinConversation).
function GetPersColor(persName)
  return 0xFF000000
end

-- Google Play Games ids by the game's keys (GameCenterProvider).
game_center = {}

function game_center.GetAchievementsTable()
  return {}
end

function game_center.GetLeaderBoardsTable()
  return { paintings_assembled = "paintings_assembled" }
end
