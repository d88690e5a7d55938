-- The application script, run by ObleNia.LuaAppScriptReflection after the database, the chapters,
-- the inventory, app_config.lua, the paintings and the collections are loaded, and just before
-- BankManager reads the prices. It holds what the C# reads or calls here: prices (BankManager),
-- game_settings (Player, NativeDialog), the XP table (Player), extern_OnInit, which starts what no
-- C# code starts, and extern_OnScheduleLocalNotifications (LocalNotificationProvider, on pause).
-- Lua hands whole numbers to the C# as Int64 and the C# reads both kinds, so the floats written
-- here could as well be whole numbers.
-- C# types are reached with luanet.import_type, once their assembly is loaded.

luanet.load_assembly("Game")

local function import(typeName)
  return luanet.import_type(typeName)
end

-- In-app products (Price in cents) and the soft-currency packs bought with diamonds or gold.
prices = {
  Bundles = {
    { Diamonds = 50.0, Gold = 5000.0, Price = 199.0, ProductID = "com.landetia.haa.starterpack" },
  },
  HiddenOffers = {
    { ProductID = "com.landetia.haa.specialoffer", Diamonds = 100.0, Price = 299.0 },
  },
  Diamonds = {
    { Diamonds = 20.0, Price = 99.0, ProductID = "com.landetia.haa.diamonds1" },
    { Diamonds = 120.0, Price = 499.0, ProductID = "com.landetia.haa.diamonds2", Badge = "MostPopular" },
  },
  Gold = {
    { Gold = 1000.0, Price = 99.0, ProductID = "com.landetia.haa.gold1" },
  },
  -- Amount and Cost may be functions of the number of packs bought before.
  DynamicEnergy = {
    { Amount = 10.0, Cost = function(purchaseCount) return 5.0 + 5.0 * purchaseCount end },
  },
  Energy = {
    { Amount = 10.0, Cost = 5.0 },
    { Amount = 10.0, Cost = 500.0, IsGold = true },
  },
  Hints = {
    { Amount = 3.0, Cost = 5.0 },
  },
  MultiHints = {
    { Amount = 3.0, Cost = 10.0 },
  },
}

game_settings = {
  AddEnergyPerTime = 300.0,                                 -- seconds to refill one energy point
  AppStoreID = "APPSTORE_GOOGLE",                           -- the store's name in the "common" locale group
  AppStoreURI = "market://details?id=com.landetia.haa",     -- the rating page
}

function game_settings.MaxEnergy(newUser)
  return 20.0
end

-- XP needed for each player level.
local user_xp = { 100.0, 250.0, 500.0, 1000.0, 2000.0 }

function extern_GetUserXpTableLenth()
  return #user_xp
end

function extern_GetUserXpValue(level)
  return user_xp[level]
end

function extern_OnInit()
  local db = import("DataAccess").Instance

  import("ObleNia.Actions.Worker").Initialize()
  -- A player without a stored id is new.
  import("Game.Player").Initialize(not db:GloabalValueIsExists("user_id"))
  -- Saves of an older edition are taken over until a migration is recorded.
  if not db:GloabalValueIsExists("migration_state") then
    import("Game.Migration.MigrationManager").Migrate()
  end

  import("Game.Marketing.GameDeeplinkHandler").Initialize()
  import("Game.Ads.AdManager").Initialize()
  import("ObleNia.Social.Facebook").Init(true)
  -- A resource update that the check finds is downloaded and installed; it is used from the next
  -- start.
  import("ObleNia.UpdateSystem.ResourcesUpdater").CheckForUpdates(function(state, result)
    if result:ToString() == "Success" and state.MainPackState ~= nil then
      import("CoroutineStarter").StartCoroutine(state.MainPackState:StartDownload(function(pack)
        pack:InstallUpdate()
      end))
    end
  end)

  -- Components of the start scene.
  local options = import("Game.GameOptions").Instance
  options:Load()
  options:Apply()
  import("Game.GameCenterProvider").Instance:Initialize()
  import("Game.Analytics.CrashLogger").Instance:Initialize()
end

function extern_OnScheduleLocalNotifications()
  import("Game.ChapterTasks.ChapterTaskManager").ScheduleLocalNotifications()
end
