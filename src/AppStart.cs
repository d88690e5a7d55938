/*
 * Starts the application from a single scene object. Start sets up logging, app variables, the APK
 * packs, the Telvatra configuration and a chain of managers, then shows an endless loading screen
 * and starts an external-data update coroutine. When that coroutine reports back, UpdateDbFileEnd
 * sets up the data layer and game managers, preloads particle and audio resources and queues two
 * scenes for loading. Update and OnApplicationPause pass events on to the Lua application script,
 * and OnDestroy releases what Start and UpdateDbFileEnd set up.
 */
using Game;
using Game.Analytics;
using Game.Collections;
using Game.Paintings;
using ObleNia;
using ObleNia.Actions;
using ObleNia.Audio;
using ObleNia.Chapters;
using ObleNia.Marketing;
using ObleNia.ResourceSystem;
using ObleNia.UI;
using UnityEngine;
using Telvatra.Core;

public class AppStart : MonoBehaviour
{
  private AppStart ()
  {}

  void Start ()
  {
    CI.TaskParallel.UnityTask.InitialiseDispatcher();
    LogWriter.Initialize();
    AppGlobal.InitAppVars();

    // Without the APK packs nothing else can load, so the app quits here.
    if (!ZipPacksManager.InitAndroidApk())
    {
      Debug.LogError("Fatal error. Can't open internal APK!");
      Application.Quit();
      return;
    }
    
    // Loading Telvatra configuration file.
    const string TelvatraCfgResName = "TelvatraConfig";
    Config cfgTelvatra = Resources.Load<Config>(TelvatraCfgResName);
    // A missing configuration stops start-up without quitting, so the loading screen is never
    // shown and no later step runs.
    if (cfgTelvatra == null)
    {
      Debug.LogError("Can't load Telvatra configuration file.");
      return;
    }
    Debug.Log("Telvatra configuration name: " + TelvatraCfgResName);
    TelvatraManager.Instance.Initialize(cfgTelvatra);
    
    Statistics.Initialize();

    AssetBundlesManager.Instance.InitNewAssetBundles();

    SortingOrderProvider.Initialize();

    LocaleManager.Initialize();

    LocalNotificationProvider.Initialize();
    LocalNotificationProvider.CancelAllNotifications();
    InAppMessagesHandler.Initialize();

    LocaleManager.Instance.LoadStrings("Assets/GameData/gui/_locale/_common", "common", false);

    LoadingScreen.Instance.LoadResources();
    LoadingScreen.Instance.Show(LoadingScreen.ViewType.Endless);

    ExtDataUpdater.Initialize();
    StartCoroutine(ExtDataUpdater.DoWork(UpdateDbFileEnd));
  }

  void UpdateDbFileEnd(bool result)
  {
    LoadingScreen.Instance.Hide();

    // A failed update hides the loading screen and quits, so none of the managers below is set up.
    if (!result)
    {
      Debug.LogError("Fatal update error. Restart application required!");
      Application.Quit();
      return;
    }

    QueriesHolder.Initialize();
    DataRequesterLocal.Initialize();
    DataAccess.Initialize();
    EventScheduler.Instance.LoadSavedData();

    ChaptersManager.Instance.Initialize();
    Inventory.Initialize();
    LuaAppConfig.Initialize();
    PaintingsManager.Instance.Initialize();
    CollectionsManager.Instance.Initialize();

    LuaAppScriptReflection.Initialize();

    Game.BankManager.Initialize();
    
    // Each load names this component as owner; OnDestroy unloads the same names with the same
    // owner.
    ResManagerProvider.Get<IGraphParticleSystemResource>().LoadResource("Particles", this, false);
    ResManagerProvider.Get<IAudioResource>().LoadResource("preload", this, false);
    ResManagerProvider.Get<IAudioResource>().LoadResource("common", this, false);

    ScenesManager.Instance.AddSceneToQueue("case_screen");
    ScenesManager.Instance.AddSceneToQueue("ui_windows");

    // LoadingEnd runs once the queued scenes have loaded, and GetParamFunc is asked for the
    // options of each scene.
    ScenesManager.Instance.StartLoading(LoadingScreen.ViewType.Progress, LoadingEnd, GetParamFunc);
  }

  void LoadingEnd()
  {
    ScenesManager.Instance.SceneSetActive("ui_windows", true);
    ScenesManager.Instance.SwitchScene("case_screen");
  }

  private static void GetParamFunc(string sceneName, out string tryAttachScript, out System.Type defAttachScript, out bool autoDestroy)
  {
    tryAttachScript = string.Empty;
    defAttachScript = null;
    // Only ui_windows is kept from automatic destruction, so LoadingEnd can activate it next to
    // case_screen.
    autoDestroy = sceneName != "ui_windows";
  }

  void Update()
  {
    LuaAppScriptReflection.OnUpdate();
  }

  private void OnApplicationPause(bool flag)
  {
    AppGlobal.OnApplicationPause.Invoke(flag);
    
    // The Lua call is skipped when the script helper has not been created yet or has already been
    // disposed.
    var luaHelper = LuaAppScriptReflection.LuaHelper;
    if (luaHelper != null)
      luaHelper.CallFunction("extern_OnApplicationPause", flag);
  }

  void OnDestroy()
  {
    Statistics.Instance.Destroy();

    ResManagerProvider.Get<IGraphParticleSystemResource>().UnLoadResource("Particles", this, false);

    ResManagerProvider.Get<IAudioResource>().UnLoadResource("preload", this, false);
    ResManagerProvider.Get<IAudioResource>().UnLoadResource("common", this, false);
    
    LoadingScreen.Instance.UnLoadResources();

    DataRequesterLocal.Destroy();

    // Inventory.Instance is null-checked because start-up can stop before Inventory.Initialize
    // runs.
    if (Inventory.Instance != null)
      Inventory.Instance.Destroy();

    Game.BankManager.Dispose();

    LuaAppScriptReflection.Dispose();
    LuaAppConfig.Dispose();

    AssetBundlesManager.Instance.UnloadAllOpenedBundles(false);
    
    LogWriter.Dispose();
  }
}
