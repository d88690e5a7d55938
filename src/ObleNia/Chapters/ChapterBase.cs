/*
 * Holds one chapter's runtime state and forwards its lifecycle events to a Lua script, with each
 * event calling a matching extern_ function. Initialize reads the stored entry count, loads the
 * script and two scene names from its chapter_settings table, builds the loading queue and starts
 * scene loading. When loading ends, the finish callback runs, the task manager is set up from the
 * Lua context, extern_OnStart fires, and the incremented entry count is saved. Completed scenes
 * are tracked only in memory, while personage outfits are stored through DataAccess under the map
 * scene.
 */
using System;
using System.Collections.Generic;

using Game.ChapterTasks;
using ObleNia;
using static ObleNia.UI.LoadingScreen;
using UnityEngine;
using Game.Locations.Map;

namespace ObleNia.Chapters
{
  public class ChapterBase
  {
    public ChapterBase(string chapterName)
    {
      Name = chapterName;
    }

    public string Name { get; private set; }
    public int EntryCount { get; private set; }

    public LuaScriptHelper LuaHelper { get; private set; }
    public ChapterTaskManager TaskManager { get; private set; }
    public MapAbstract MapScene { get; private set; }

    public string MapSceneName { get; private set; }
    public string QuestItemsScene { get; private set; }
    
    public virtual Rect SceneViewArea
    {
      // x must be set before xMax and y before yMax, because xMax and yMax set width and height
      // relative to the current x and y. Width therefore equals the screen aspect ratio.
      get { return new Rect { x = 0.0f, xMax = (float)Screen.width / (float)Screen.height, y = 0.14322917f, yMax = 0.9348958f }; }
    }

    protected System.Action onFinishLoading;
    protected HashSet<string> markedScenes = new HashSet<string>();

    //-----

    public void Initialize(string luaScriptPath, System.Action onFinish = null)
    {
      // Defaults to 0 for a chapter never entered before.
      EntryCount = (int)DataAccess.Instance.ChapterValueGet(Name, "entryCount", 0);
      onFinishLoading = onFinish;

      // _initialize already starts scene loading before extern_OnInit is called.
      _initialize(luaScriptPath);
      _onInitLua();
    }

    protected virtual void _initialize(string luaScriptPath)
    {
      TaskManager = new ChapterTaskManager();
      LuaHelper = new LuaScriptHelper();
      // With no script path, both scene names stay null, but the Lua hooks are still called on the
      // helper.
      if (!string.IsNullOrEmpty(luaScriptPath))
      {
        LuaHelper.LoadScript(luaScriptPath, this);
        object[] retVals;
        retVals = LuaHelper.LuaObject.DoString("return chapter_settings.QuestItemsRoom", "chunk");
        // A name is taken only when the chunk returns exactly one value.
        if (retVals.Length == 1)
          QuestItemsScene = (string)retVals[0];
        retVals = LuaHelper.LuaObject.DoString("return chapter_settings.MapScene", "chunk");
        if (retVals.Length == 1)
          MapSceneName = (string)retVals[0];
      }
      SetupLoadingQueue();
      
      OnLoadingBegin();
      // OnLoadingEnd is the completion callback, so the remaining setup happens there.
      ScenesManager.Instance.StartLoading(ViewType.Progress, this.OnLoadingEnd, ScenesParamSetter.GetSceneParam);
    }

    #region Map

    public void RegisterMap(MapAbstract instance)
    {
      MapScene = instance;
    }

    #endregion

    #region Events

    public virtual void OnUpdate()
    {
      _onUpdateLua();
    }

    public virtual void OnLoadingBegin()
    {
      _onLoadingBeginLua();
    }

    public void OnLoadingEnd()
    {
      _onLoadingEndLua();

      // onFinishLoading runs before the task manager is initialised and before extern_OnStart.
      if (onFinishLoading != null)
        onFinishLoading();

      TaskManager.Initialize(LuaHelper);
      _onStartLua();

      // Prefix increment: a stored 2 makes both EntryCount and the saved value 3.
      DataAccess.Instance.ChapterValueSet(Name, "entryCount", ++EntryCount);
    }

    public virtual void OnSceneSwitch()
    {
      _onSceneSwitchLua();
    }

    public virtual void OnSceneOverlayOpen()
    {
      _onSceneOverlayOpenLua();
    }

    public virtual void OnSceneOverlayClose()
    {
      _onSceneOverlayCloseLua();
    }

    #endregion

    public virtual void SetupLoadingQueue()
    {
      _setupLoadingQueueLua();
    }

    public virtual void OnDestroy()
    {
      _onDestroyLua();
      // The Lua destroy hook runs before the helper is disposed, since it needs the Lua context.
      LuaHelper.Dispose();

      TaskManager = null;
      LuaHelper = null;
      MapScene = null;
    }

    #region Checking completed scenes

    public virtual void MarkSceneCompleted(string sceneName)
    {
      // A repeated mark only logs a warning; the set is never written to storage here.
      if (markedScenes.Contains(sceneName))
      {
        Debug.LogWarningFormat("ChapterBase: Scene '{0}' already marked as completed", sceneName);
        return;
      }

      markedScenes.Add(sceneName);
    }

    public virtual bool IsSceneCompleted(string sceneName)
    {
      return markedScenes.Contains(sceneName);
    }

    #endregion

    public int GetScenePlayCost(string sceneName)
    {
      double retVal;
      if (LuaHelper.CallFunction("helpers.GetRoomPlayCost", out retVal, sceneName))
        return (int)retVal;

      Debug.LogError("Chapter: Couldn't execute Lua function 'helpers.GetRoomPlayCost'!");
      return 0;
    }

    #region Personages outfit

    public void SetPersonageOutfit(string persName, string outfitName)
    {
      // MapSceneName is the scene key, and it stays null if the script did not set it.
      DataAccess.Instance.SceneValueSet(Name, MapSceneName, persName, outfitName, "pers_outfit");
    }

    public string GetPersonageOutfit(string persName)
    {
      return (string)DataAccess.Instance.SceneValueGet(Name, MapSceneName, persName, persName, "pers_outfit");
    }

    #endregion

    #region Lua methods

    protected bool _onInitLua()
    {
      // Each wrapper returns CallFunction's result for the named Lua function, and every caller in
      // this class ignores it.
      return LuaHelper.CallFunction("extern_OnInit");
    }

    protected bool _onStartLua()
    {
      return LuaHelper.CallFunction("extern_OnStart");
    }

    protected bool _onUpdateLua()
    {
      return LuaHelper.CallFunction("extern_OnUpdate");
    }

    protected bool _onLoadingBeginLua()
    {
      return LuaHelper.CallFunction("extern_OnLoadingBegin");
    }

    protected bool _onLoadingEndLua()
    {
      return LuaHelper.CallFunction("extern_OnLoadingEnd");
    }

    protected bool _onSceneSwitchLua()
    {
      return LuaHelper.CallFunction("extern_OnSceneSwitch");
    }

    protected bool _onSceneOverlayOpenLua()
    {
      return LuaHelper.CallFunction("extern_OnSceneOverlayOpen");
    }

    protected bool _onSceneOverlayCloseLua()
    {
      return LuaHelper.CallFunction("extern_OnSceneOverlayClose");
    }

    protected bool _setupLoadingQueueLua()
    {
      return LuaHelper.CallFunction("extern_SetupLoadingQueue");
    }

    protected bool _onDestroyLua()
    {
      return LuaHelper.CallFunction("extern_OnDestroy");
    }
    #endregion
  }
}
