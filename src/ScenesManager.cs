/*
 * Loads Unity scenes additively, keeps each loaded scene's root object and SceneBase script in a
 * registry, and switches which scene is shown. A load is a coroutine over a queue. LoadScene or
 * StartLoading starts Load, which loads each queued scene in turn and relies on two helpers in
 * that scene: ScenesManagerHelperBegin's Awake (SceneInitBegin) hands over the root object, and
 * ScenesManagerHelperEnd's Start (SceneInitEnd) registers the scene. A scene can also be opened as
 * a close-up over the current one, drawn through a separate camera, while the focus of the other
 * scenes is pushed onto a stack and given back on close. Before loading another scene, inactive
 * autoDestroy scenes are unloaded, least recently activated first, once ScenesInMemoryMax of them
 * are loaded.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

using ObleNia;
using ObleNia.Scene;
using ObleNia.UI;
using ObleNia.Chapters;
using ObleNia.ResourceSystem;
using ObleNia.ResourceSystem.Loading;
using ObleNia.CameraTools;
using static ObleNia.LuaAppScriptReflection;
using Game.Scene;

public class ScenesManager : MonoBehaviour
{
    /// <summary>
    /// Registry entry for one scene: AddSceneToQueue creates it with only the name, and
    /// SceneInitEnd fills in the object and script, then moves it into _scenesList.
    /// </summary>
    private class SceneData
    {
        public string sceneName;
        public GameObject gameObject;
        public SceneBase sceneScript;
        /// <summary>
        /// When true the scene counts toward _scenesInMemory and may be evicted by Load; the
        /// GetSceneParamMethod callback can set it to false in SceneInitEnd.
        /// </summary>
        public bool autoDestroy = true;
    }

    /// <summary>
    /// Called by SceneInitEnd for each newly loaded scene; it supplies a type name to try
    /// attaching, a fallback type, and the value of the scene's autoDestroy flag.
    /// </summary>
    public delegate void GetSceneParamMethod(string sceneName, out string tryAttachScript, out System.Type defAttachScript, out bool autoDestroy);
    /// <summary>
    /// Chooses which view LoadScene passes to LoadingScreen.Show; with None, Show is not called at
    /// all.
    /// </summary>
    public enum LoadingScreenType
    {
        Progress,
        Endless,
        Fast,
        None // don't switch loading screen type
    }
    /// <summary>
    /// Set by LoadScene or StartLoading and run once at the end of Load.
    /// </summary>
    private System.Action _loadingFinishAction;
    private GetSceneParamMethod _gspMethod;

    public static ScenesManager Instance { get; private set; }

    private ScenesManager() {}

    /// <summary>
    /// Only the first instance becomes Instance; any later one still subscribes its own loader
    /// events.
    /// </summary>
    protected void Awake ()
    {
        if (!Instance)
            Instance = this;

        _resourceTaskAsyncLoader.SubscibeEvents();
    }

    protected void OnDestroy ()
    {
        _resourceTaskAsyncLoader.UnSubscibeEvents();
    }

    /// <summary>
    /// Returns false if the scene is already current or a close-up is open. A loaded scene is
    /// switched to at once; otherwise the switch runs in the loading-finished action, and the
    /// returned value is LoadScene's while the later switch result is discarded.
    /// </summary>
    public bool SwitchScene(string sceneName,
                            GetSceneParamMethod gspMethod = null,
                            System.Action switchSuccessEvent = null,
                            LoadingScreenType lsType = LoadingScreenType.None)
    {
        if (sceneName == _curSceneName)
            return false;

        if (_closeup)
        {
            Debug.LogErrorFormat("ScenesManager: Couldn't switch to scene '{0}' while close-up is opened!", sceneName);
            return false;
        }

        if (_scenesList.ContainsKey(sceneName))
            return _switchScene(sceneName, switchSuccessEvent);

        return LoadScene(sceneName, lsType, () => {
                _switchScene(sceneName, switchSuccessEvent);
            }, gspMethod);
    }

    /// <summary>
    /// Requires sceneName to be in _scenesList, as the indexer throws otherwise. The old scene is
    /// deactivated first, so its OnFocusLostBase and OnDeactivateBase run before the new scene's
    /// camera setup and OnActivateBase.
    /// </summary>
    private bool _switchScene(string sceneName, System.Action switchSuccessEvent)
    {
        SceneBase curSceneBase = _scenesList[sceneName].sceneScript;
        if(!curSceneBase) 
        {
            Debug.LogErrorFormat("ScenesManager: '{0}' is not a SceneBase scene. Can't switch to it!", sceneName);
            return false;
        }

        // When no scene is current yet, _curSceneName is empty and SceneSetActive returns at once.
        SceneSetActive(_curSceneName, false);

        _curSceneName = sceneName;

        curSceneBase.SetupCamera();
        SceneManager.SetActiveScene(curSceneBase.gameObject.scene);

        SceneSetActive(sceneName, true);

        if (switchSuccessEvent != null)
            switchSuccessEvent();

        return true;
    }

    /// <summary>
    /// Same flow as SwitchScene, but the scene opens as a close-up over the current one.
    /// onCloseHandler is stored before loading starts and is replaced by every call that passes the
    /// checks.
    /// </summary>
    public bool OpenCloseup(string sceneName,
                            GetSceneParamMethod gspMethod = null,
                            System.Action openSuccessEvent = null,
                            LoadingScreenType lsType = LoadingScreenType.None,
                            System.Action<bool> onCloseHandler = null)
    {
        if (sceneName == _curSceneName)
            return false;

        if (_closeup)
        {
            Debug.LogErrorFormat("ScenesManager: Couldn't switch to close-up '{0}' while another close-up is opened!", sceneName);
            return false;
        }

        _onCloseCloseup = onCloseHandler;

        if (_scenesList.ContainsKey(sceneName))
            return _openCloseup(sceneName, openSuccessEvent);

        return LoadScene(sceneName, lsType, () =>
            {
                _openCloseup(sceneName, openSuccessEvent);
            }, gspMethod);
    }

    /// <summary>
    /// The close-up scene's objects are moved to the "_closeupCamera" layer, and the close-up
    /// rectangle is sized to the scene's Size and centred on half of it. For example, a size of
    /// 800x600 gives centre (400, 300), width 800 and height 600. The previous scene stays active;
    /// it only loses focus.
    /// </summary>
    private bool _openCloseup(string sceneName, System.Action openSuccessEvent)
    {
        SceneBase curSceneBase = _scenesList[sceneName].sceneScript;
        if(!curSceneBase)
        {
            Debug.LogErrorFormat("ScenesManager: '{0}' is not a SceneBase scene. Can't switch to it!", sceneName);
            return false;
        }

        SceneTools.SetLayerForCamera(curSceneBase.transform, "_closeupCamera");
        CameraManager.SetActiveCamera("_closeupCamera");

        Vector2 sceneSize = curSceneBase.Size;
        CloseupHandler.Instance.SetActive(true);
        CloseupHandler.Instance.SetRect(CameraManager.ActiveCamera, (int)(sceneSize.x / 2f), (int)(sceneSize.y / 2f),
                                        (int)sceneSize.x, (int)sceneSize.y);
        // Focus is pushed while the close-up scene is still inactive, so that scene is not part of
        // the pushed frame.
        PushToLostFocus();

        _closeup = true;
        // Remembered so that _closeCloseup can make the previous scene current again.
        _prevSceneName = _curSceneName;
        _curSceneName = sceneName;

        SceneManager.SetActiveScene(curSceneBase.gameObject.scene);
        SceneSetActive(sceneName, true);

        if (openSuccessEvent != null)
            openSuccessEvent();

        return true;
    }

    public void CloseCloseup()
    {
        _closeCloseup(false);
    }

    public void ForceCloseCloseup()
    {
        _closeCloseup(true);
    }

    /// <summary>
    /// Both public paths do the same work; forced is only passed on to the close handler.
    /// </summary>
    private void _closeCloseup(bool forced)
    {
        if (!_closeup)
        {
            Debug.LogErrorFormat("ScenesManager: There is no opened close-up!");
            return;
        }

        CloseupHandler.Instance.SetActive(false);
        CameraManager.SetMainCameraAsActive();
        // The close-up scene is deactivated here but stays loaded.
        SceneSetActive(_curSceneName, false);

        _closeup = false;
        _curSceneName = _prevSceneName;

        // The previous scene is made active again only if it is still loaded. Otherwise there is
        // no current scene after closing.
        SceneData prevSceneData;
        if (!string.IsNullOrEmpty(_curSceneName) && _scenesList.TryGetValue(_curSceneName, out prevSceneData))
            SceneManager.SetActiveScene(prevSceneData.sceneScript.gameObject.scene);
        else
            _curSceneName = string.Empty;
        // Gives focus back to the scenes that held it when the close-up was opened.
        PopFromLostFocus();

        // Called last, so the handler already sees the previous scene as current.
        if (_onCloseCloseup != null)
            _onCloseCloseup(forced);
    }

    /// <summary>
    /// Does nothing for an empty name or an unchanged state. Activating an autoDestroy scene moves
    /// its name to the back of _scenesRemoveOrderList, which keeps that list ordered from least to
    /// most recently activated for eviction in Load.
    /// </summary>
    public void SceneSetActive(string sceneName, bool fActive)
    {
        if (string.IsNullOrEmpty(sceneName))
            return;

        SceneData sceneData;
        if (!_scenesList.TryGetValue(sceneName, out sceneData))
        {
            Debug.LogError("ScenesManager: There is no scene with name: " + sceneName);
            return;
        }

        if (sceneData.gameObject.activeSelf == fActive)
            return;

        if (fActive)
        {
            sceneData.gameObject.SetActive(true);
            if (sceneData.sceneScript)
                sceneData.sceneScript.OnActivateBase();

            if (sceneData.autoDestroy)
            {
                _scenesRemoveOrderList.Remove(sceneName);
                _scenesRemoveOrderList.AddLast(sceneName);
            }
        }
        else
        {
            // Focus is taken before deactivation, so a scene is never left focused while inactive.
            if (sceneData.sceneScript)
            {
                sceneData.sceneScript.OnFocusLostBase();
                sceneData.sceneScript.OnDeactivateBase();
            }
            sceneData.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A scene counts as available if Unity can load it by name or AssetBundlesManager returns a
    /// path for it.
    /// </summary>
    private static bool IsSceneAvailable(string sceneName)
    {
        return (Application.CanStreamedLevelBeLoaded(sceneName)) ||
               (!string.IsNullOrEmpty(AssetBundlesManager.Instance.GetScenePathByName(sceneName)));
    }

    /// <summary>
    /// Only one load runs at a time. For a scene that is already loaded, it returns false but still
    /// calls loadingFinish at once. Scenes queued earlier through AddSceneToQueue are loaded in the
    /// same pass, because the queue is not cleared here.
    /// </summary>
    public bool LoadScene(string sceneName, LoadingScreenType lsType, System.Action loadingFinish = null, GetSceneParamMethod gspMethod = null)
    {
        if (_loading)
        {
            Debug.LogError("ScenesManager: Loading already in progress. Can't start new one!");
            return false;
        }

        if (!IsSceneAvailable(sceneName))
        {
            Debug.LogError("ScenesManager: There is no scene with name: " + sceneName);
            return false;
        }

        if (_scenesList.ContainsKey(sceneName))
        {
            if (loadingFinish != null)
                loadingFinish();
            return false;
        }

        switch (lsType)
        {
            case LoadingScreenType.Progress:
                LoadingScreen.Instance.Show(LoadingScreen.ViewType.Progress, GetLoadingProgress);
                break;
            case LoadingScreenType.Endless:
                LoadingScreen.Instance.Show(LoadingScreen.ViewType.Endless, null);
                break;
            case LoadingScreenType.Fast:
                LoadingScreen.Instance.Show(LoadingScreen.ViewType.Fast, null);
                break;
        }

        // Stored per load; a second load is refused while _loading is set, so these are not
        // overwritten mid-load.
        _loadingFinishAction = loadingFinish;
        _gspMethod = gspMethod;
        AddSceneToQueue(sceneName);
        _curQueueIndex = 0;
        _loading = true;
        StartCoroutine(Load());

        return true;
    }

    /// <summary>
    /// The queue can only change between loads. A duplicate name is refused with a warning, and an
    /// already loaded scene returns true without being queued.
    /// </summary>
    public bool AddSceneToQueue(string sceneName)
    {
        if (_loading)
        {
            Debug.LogError("ScenesManager: Loading in progress. Can't add to the queue!");
            return false;
        }

        for (int i = _scenesQueue.Count-1; i >= 0; i--)
        {
            if (_scenesQueue[i].sceneName == sceneName)
            {
                Debug.LogWarning("ScenesManager: Scene is already in the queue: " + sceneName);
                return false;
            }
        }

        if (!IsSceneAvailable(sceneName))
        {
            Debug.LogError("ScenesManager: There is no scene with name: " + sceneName);
            return false;
        }

        if (_scenesList.ContainsKey(sceneName))
            return true;

        _scenesQueue.Add(new SceneData {sceneName = sceneName});

        return true;
    }

    /// <summary>
    /// Loads whatever AddSceneToQueue has gathered, and always shows the given loading-screen view
    /// with the progress callback.
    /// </summary>
    public void StartLoading(LoadingScreen.ViewType lsType, System.Action loadingFinish = null, GetSceneParamMethod gspMethod = null)
    {
        if (_loading)
        {
            Debug.LogError("ScenesManager: Loading is already in progress. Can't start new one!");
            return;
        }

        if (_scenesQueue.Count == 0)
        {
            Debug.LogError("ScenesManager: Scenes queue is empty. Nothing to load!");
            return;
        }

        _loadingFinishAction = loadingFinish;
        _gspMethod = gspMethod;

        LoadingScreen.Instance.Show(lsType, GetLoadingProgress);

        _loading = true;
        StartCoroutine(Load());
    }

    #region Stack
    /// <summary>
    /// Takes focus from every active scene whose SceneBase is in focus and pushes their names as
    /// one frame. PopFromLostFocus returns focus to that same frame, so calls must be paired, as
    /// the close-up open and close do.
    /// </summary>
    public void PushToLostFocus()
    {
        var stackList = new LinkedList<string>();
        foreach(var scene in _scenesList)
        {
            var sceneData = scene.Value;
            if (!sceneData.gameObject.activeSelf || sceneData.sceneScript == null || !sceneData.sceneScript.InFocus)
                continue;

            stackList.AddLast(scene.Key);
            sceneData.sceneScript.OnFocusLostBase();
        }
        _lostFocusStack.Push(stackList);
    }

    public void PopFromLostFocus()
    {
        if (_lostFocusStack.Count == 0)
        {
            Debug.LogError("ScenesManager: PopFromLostFocus() called with empty stack!");
            return;
        }

        var stackList = _lostFocusStack.Pop();
        foreach(var scene in stackList)
        {
            // DestroyScene removes a destroyed scene's name from the newest frame that holds it,
            // so that it is not looked up here after its removal.
            _scenesList[scene].sceneScript.OnFocusBase();
        }
    }

    /// <summary>
    /// Ignores scenes that are not loaded and names already marked; DestroyMarked later erases the
    /// marked ones.
    /// </summary>
    public void MarkSceneForErase(string sceneName)
    {
        if (!_scenesList.ContainsKey(sceneName))
            return;

        if (!_toDestroyList.Contains(sceneName))
            _toDestroyList.AddLast(sceneName);
    }

    public void DestroyMarked()
    {
        if (_toDestroyList.Count == 0)
            return;

        // The handler is built with an action that calls Resources.UnloadUnusedAssets, and each
        // scene unload gets its own callback from AddEvent.
        var handler = new MultipleEventsHandler(() => Resources.UnloadUnusedAssets());

        // Iterates over a copy because DestroyScene removes each name from _toDestroyList.
        foreach (string toDestroy in new List<string>(_toDestroyList))
        {
            DestroyScene(toDestroy, handler.AddEvent());
        }
    }

    /// <summary>
    /// For an active scene, focus and activation are dropped first. The current close-up is closed
    /// instead, and any other current scene leaves _curSceneName empty. The Unity unload runs
    /// asynchronously, but all bookkeeping is removed at once, so the name is gone from every list
    /// before unloading ends.
    /// </summary>
    public void DestroyScene(string sceneName, System.Action onComplete = null)
    {
        SceneData sceneData;
        if (!_scenesList.TryGetValue(sceneName, out sceneData))
            return;

        SceneBase sceneBase = sceneData.sceneScript;
        if (sceneBase && sceneBase.Active)
        {
            bool needFocus = true;
            if (sceneName == _curSceneName)
            {
                if (_closeup)
                {
                    CloseCloseup();
                    // CloseCloseup already deactivates the scene through SceneSetActive, which
                    // calls OnFocusLostBase and OnDeactivateBase, so they are not called twice.
                    needFocus = false;
                }
                else
                    _curSceneName = string.Empty;
            }

            if (needFocus)
            {
                sceneBase.OnFocusLostBase();
                sceneBase.OnDeactivateBase();
            }
        }

        LocaleManager.Instance._deleteSceneStrings(sceneName);
        // onComplete runs only after Unity finishes unloading the scene.
        StartCoroutine(_unloadSceneAsync(sceneName, onComplete));

        _scenesList.Remove(sceneName);
        _chapterScenes.Remove(sceneName);
        _storedActiveScenes.Remove(sceneName);
        if (sceneData.autoDestroy)
        {
            _scenesRemoveOrderList.Remove(sceneName);
            // Decremented only for autoDestroy scenes, matching the increment in SceneInitEnd.
            _scenesInMemory--;
        }

        var node = _toDestroyList.Find(sceneName);
        if (node != null)
            _toDestroyList.Remove(node);

        // Stack enumeration starts at the newest frame, and only the first frame holding the name
        // is cleaned.
        foreach (var stackList in _lostFocusStack)
        {
            node = stackList.Find(sceneName);
            if (node == null)
                continue;

            stackList.Remove(node);
            break;
        }
    }

    private static IEnumerator _unloadSceneAsync(string sceneName, System.Action onComplete)
    {
        yield return SceneManager.UnloadSceneAsync(sceneName);

        if (onComplete != null)
            onComplete();
    }
    #endregion

    /// <summary>
    /// Destroys every scene recorded as loaded while a chapter was loaded, after force-closing any
    /// open close-up.
    /// </summary>
    public void DestroyChapterScenes()
    {
        // An open close-up is force-closed first, so its focus entry is popped and the close
        // handler is called.
        if (_closeup)
            _closeCloseup(true);
        _closeup = false;
        _prevSceneName = null;

        var handler = new MultipleEventsHandler(() => Resources.UnloadUnusedAssets());
        // Copied because DestroyScene removes each name from _chapterScenes during the loop.
        var chapter = new List<string>(_chapterScenes);
        foreach (string scene in chapter)
        {
            DestroyScene(scene, handler.AddEvent());
        }
        _chapterScenes.Clear();
    }

    /// <summary>
    /// Destroys every inactive autoDestroy scene; active scenes and those with autoDestroy off are
    /// kept.
    /// </summary>
    public void DestroyUnusedScenes()
    {
        var handler = new MultipleEventsHandler(() => Resources.UnloadUnusedAssets());
        var scenesList = new List<SceneData>(_scenesList.Values);
        foreach (SceneData sceneData in scenesList)
        {
            if (sceneData.gameObject.activeSelf || !sceneData.autoDestroy)
                continue;

            DestroyScene(sceneData.sceneName, handler.AddEvent());
        }
    }

    /// <summary>
    /// User controls stay disabled for the whole pass, and the resource loader and Lua are told
    /// when the pass starts and ends. Each queued scene goes through eviction, additive loading,
    /// resource tasks, ordered init, and a wait for SceneInitEnd. Afterwards the queue is cleared,
    /// the loading screen hidden, the finish action run, and the elapsed time reported.
    /// </summary>
    private IEnumerator Load()
    {
        AppGlobal.UserControlsPushState();
        AppGlobal.UserControlsEnabled = false;

        float loadingStartTime = Time.time;

        _resourceTaskAsyncLoader.StartScenesLoading(_scenesQueue.Count);

        LuaHelper.CallFunction("extern_StartScenesLoading");

        for (int i = 0; i < _scenesQueue.Count; i++)
        {
            Debug.LogFormat("ScenesManager: Scene '{0}' loading start; queue index = {1}", _scenesQueue[i].sceneName, i);

            _curQueueIndex = i;
            // SceneInitBegin sets _curSceneGameObject and SceneInitEnd sets _sceneLoadingEndDone;
            // both are called by the helper components during this scene's load.
            _sceneLoadingEndDone = false;
            _curSceneGameObject = null;

            _resourceTaskAsyncLoader.BeginSceneLoading();

            var sceneName = _scenesQueue[i].sceneName;
            // These names are what DestroyChapterScenes later unloads together.
            if (ChaptersManager.Instance != null && ChaptersManager.Instance.IsChapterLoaded)
                _chapterScenes.Add(sceneName);

            // The queued entry's autoDestroy is still true here, since the callback only sets it
            // in SceneInitEnd. Inactive scenes are destroyed from the front until the count drops
            // below the maximum. For example, with A inactive at the front and B active, A is
            // destroyed and the count drops from 2 to 1; if both are active, nothing is destroyed
            // and the count reaches 3.
            if (_scenesQueue[i].autoDestroy && (_scenesInMemory >= ScenesInMemoryMax))
            {
                var handler = new MultipleEventsHandler(() => Resources.UnloadUnusedAssets());
                var removeEntry = _scenesRemoveOrderList.First;
                while (removeEntry != null)
                {
                    // Taken before DestroyScene removes the current node from the list.
                    var nextRemoveEntry = removeEntry.Next;

                    var sceneNameE = removeEntry.Value;
                    if (!_scenesList[sceneNameE].gameObject.activeSelf)
                    {
                        DestroyScene(sceneNameE, handler.AddEvent());
                        if (_scenesInMemory < ScenesInMemoryMax)
                            break;
                    }

                    removeEntry = nextRemoveEntry;
                }
            }

            // A scene found in an asset bundle is loaded by its bundle path after its bundle is
            // loaded; otherwise it is loaded by name.
            var scenePath = AssetBundlesManager.Instance.GetScenePathByName(sceneName);
            if (string.IsNullOrEmpty(scenePath))
            {
                _async = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            }
            else
            {
                AssetBundlesManager.Instance.GetOrLoadBundleByPath(scenePath);
                _async = SceneManager.LoadSceneAsync(scenePath, LoadSceneMode.Additive);
            }
            yield return _async;

            if (_resourceTaskAsyncLoader.HasAsyncLoading())
                yield return _resourceTaskAsyncLoader.LoadSceneResources();

            // ScenesManagerHelperBegin deactivated this root in Awake, so ordered init runs while
            // the scene is inactive and the root is activated only afterwards.
            if (_curSceneGameObject)
            {
                var scene = SceneManager.GetSceneByName(sceneName);
                // The scene file's directory is where LocaleManager loads this scene's strings
                // from.
                var directoryName = Path.GetDirectoryName(scene.path);
                if (directoryName != null)
                    LocaleManager.Instance._loadSceneStrings(sceneName, directoryName);

                var components = _curSceneGameObject.GetComponentsInChildren<IComponentInitOrder>();

                // Sort components by 'Order'
                for (int j = components.Length - 1; j > 0; j--)
                {
                    int maxIndex = j;
                    int maxOrder = (int)components[j].Order;

                    for (int k = j-1; k >= 0; k--)
                    {
                        int cmpOrder = (int)components[k].Order;
                        if (cmpOrder > maxOrder)
                        {
                            maxOrder = cmpOrder;
                            maxIndex = k;
                        }
                    }

                    var tmp = components[j];
                    components[j] = components[maxIndex];
                    components[maxIndex] = tmp;
                }

                // Call 'OrderedInit'
                for (int j = 0; j < components.Length; j++)
                {
                    components[j].OrderedInit();
                }
                _curSceneGameObject.SetActive(true);
            }
            else
                Debug.LogErrorFormat("ScenesManager: Scene '{0}' doesn't have 'ScenesManagerHelperBegin' script or it works wrong!", sceneName);

            // Waits at most one frame for SceneInitEnd. If the flag is already set, the counter
            // stays 0. Otherwise the counter becomes 1 and one frame passes; if the flag is still
            // unset, the counter becomes 2, the loop breaks and the error is logged.
            int isLoadedWaitCounter = 0;
            while (!_sceneLoadingEndDone)
            {
                if (++isLoadedWaitCounter <= 1)
                {
                    yield return null;
                    continue;
                }

                break;
            }
            if (isLoadedWaitCounter > 1)
                Debug.LogErrorFormat("ScenesManager: Scene '{0}' doesn't have 'ScenesManagerHelperEnd' script or some scripts executed with errors!", sceneName);

            _resourceTaskAsyncLoader.FinishSceneLoading();
        }

        _loading = false;
        _async = null;
        _scenesQueue.Clear();
        AppGlobal.UserControlsPopState();

        LoadingScreen.Instance.Hide();

        // Cleared before the call, and _loading is already false, so the action can start a new
        // load with its own finish action.
        if (_loadingFinishAction != null)
        {
            var loadingFinishAction = _loadingFinishAction;
            _loadingFinishAction = null;
            loadingFinishAction();
        }

        // Elapsed time since Load began, measured with Time.time.
        LuaHelper.CallFunction("extern_FinishScenesLoading", Time.time - loadingStartTime);
    }

    /// <summary>
    /// Called from ScenesManagerHelperBegin.Awake while the scene loads; it also hands the helper
    /// to the resource loader.
    /// </summary>
    public void SceneInitBegin(ScenesManagerHelperBegin helper)
    {
        _curSceneGameObject = helper.gameObject;

        _resourceTaskAsyncLoader.ExecuteAsyncLoading(helper);
    }

    /// <summary>
    /// Called from ScenesManagerHelperEnd.Start. It relies on _curQueueIndex pointing at the scene
    /// being loaded, and registers the scene only when the helper's object has no parent.
    /// </summary>
    public void SceneInitEnd(ScenesManagerHelperEnd accessOnly)
    {
        var sceneData = _scenesQueue[_curQueueIndex];
        string tryAttachScript = string.Empty;
        Type defAttachScript = null;

        if(_gspMethod != null)
        {
            _gspMethod(sceneData.sceneName, out tryAttachScript, out defAttachScript, out sceneData.autoDestroy);
        }

        var go = accessOnly.gameObject;
        if (go.transform.parent == null)
        {
            if (sceneData.autoDestroy)
                _scenesInMemory++;

            Component script = null;
            var sceneBase = go.GetComponent<SceneBase>();

            // 'tryAttachScript' should be first, because if scene attached in the editor will
            // be 'defAttachScript'(which can be equal to 'null') it will attach several scripts
            if (!string.IsNullOrEmpty(tryAttachScript))
            {
                // A name that Type.GetType cannot resolve leaves script null, so the fallback type
                // is tried.
                var scriptType = Type.GetType(tryAttachScript);
                if (scriptType != null)
                {
                    if (scriptType.IsSubclassOf(typeof(SceneBase)) ||
                        scriptType == typeof(SceneBase))
                    {
                        if (sceneBase == null)
                        {
                            script = go.AddComponent(scriptType);
                            sceneBase = script as SceneBase;
                        }
                        else
                        {
                            Debug.LogWarningFormat("ScenesManager: Scene '{0}' already has attached 'SceneBase' script. '{1}' doesn't attached!",
                                                   sceneData.sceneName, tryAttachScript);
                        }
                    }
                    else if (scriptType.IsSubclassOf(typeof(Component)))
                        script = go.AddComponent(scriptType);
                    else
                    {
                        Debug.LogErrorFormat("ScenesManager: '{0}' doesn't attached because it is not a Component! Scene: '{1}'",
                                             tryAttachScript, sceneData.sceneName);
                    }
                }
            }

            // The fallback is used whenever the first step attached nothing, including the case
            // where a SceneBase type was refused because one was already present.
            if (script == null && defAttachScript != null)
            {
                if (defAttachScript.IsSubclassOf(typeof(SceneBase)) ||
                    defAttachScript == typeof(SceneBase))
                {
                    if (sceneBase == null)
                        sceneBase = go.AddComponent(defAttachScript) as SceneBase;
                    else
                    {
                        Debug.LogWarningFormat("ScenesManager: Scene '{0}' already has attached 'SceneBase' script. '{1}' doesn't attached!",
                                               sceneData.sceneName, defAttachScript);
                    }
                }
                else if (defAttachScript.IsSubclassOf(typeof(Component)))
                    go.AddComponent(defAttachScript);
                else
                {
                    Debug.LogErrorFormat("ScenesManager: '{0}' doesn't attached because it is not a Component! Scene: '{1}'",
                                         defAttachScript, sceneData.sceneName);
                }
            }

            // A scene without any SceneBase is registered too, with a null sceneScript;
            // _switchScene and _openCloseup refuse such scenes.
            sceneData.gameObject = go;
            sceneData.sceneScript = sceneBase;
            _scenesList.Add(sceneData.sceneName, sceneData);
            if (sceneData.autoDestroy)
                _scenesRemoveOrderList.AddLast(sceneData.sceneName);

            // OnInit runs once per load; the scene then stays inactive until SceneSetActive
            // activates it.
            if (sceneBase)
                sceneBase.OnInit();

            go.SetActive(false);
        }
        else
            Debug.LogError("ScenesManager: ScenesManagerHelper must be attached to the scene's root gameobject. Scene: " + sceneData.sceneName);

        // Set even when registration failed, so Load does not also report a missing end helper.
        _sceneLoadingEndDone = true;
        Debug.LogFormat("ScenesManager: Scene '{0}' is successfully loaded and initialized.", sceneData.sceneName);
    }

    /// <summary>
    /// Passed to LoadingScreen as its progress callback and based on the current load operation.
    /// </summary>
    private float GetLoadingProgress()
    {
        return _resourceTaskAsyncLoader.GetLoadingProgress(_async);
    }

    /// <summary>
    /// Returns the dictionary's key view, which reflects scenes loaded or destroyed later.
    /// </summary>
    public ICollection<string> LoadedScenes
    {
        get { return _scenesList.Keys; }
    }

    public string CurSceneName
    {
        get { return _curSceneName; }
    }

    /// <summary>
    /// Returns null when no scene is current.
    /// </summary>
    public GameObject CurSceneGameObject
    {
        get
        {
            if (string.IsNullOrEmpty(_curSceneName))
                return null;
            return _scenesList[_curSceneName].gameObject;
        }
    }

    public GameObject GetSceneGameObject(string sceneName)
    {
        SceneData sceneData;
        if (!_scenesList.TryGetValue(sceneName, out sceneData))
            return null;

        return sceneData.gameObject;
    }

    public SceneBase GetSceneObject(string sceneName)
    {
        SceneData sceneData;
        if (!_scenesList.TryGetValue(sceneName, out sceneData))
            return null;

        return sceneData.sceneScript;
    }

    public SceneBase CurSceneObject
    {
        get
        {
            if (string.IsNullOrEmpty(_curSceneName))
                return null;
            return _scenesList[_curSceneName].sceneScript;
        }
    }

    public bool IsLoading
    {
        get { return _loading; }
    }

    public bool IsCloseup
    {
        get { return _closeup; }
    }

    /// <summary>
    /// RestoreScenesState later activates exactly these scenes and deactivates all others.
    /// DestroyScene drops unloaded names from this list.
    /// </summary>
    public void StoreScenesState()
    {
        _storedActiveScenes.Clear();
        foreach (var sceneData in _scenesList.Values)
        {
            if (sceneData.gameObject.activeSelf)
                _storedActiveScenes.Add(sceneData.sceneName);
        }
    }

    public void RestoreScenesState()
    {
        // Runs the normal SceneSetActive path, so activation callbacks and removal-order updates
        // happen as usual.
        foreach (var sceneData in _scenesList.Values)
        {
            SceneSetActive(sceneData.sceneName, _storedActiveScenes.Contains(sceneData.sceneName));
        }
    }

    /// <summary>
    /// Evaluated lazily, each time the result is enumerated.
    /// </summary>
    public IEnumerable<GameObject> GetActiveScenesGameObjects()
    {
        foreach (var sceneData in _scenesList.Values)
        {
            if (sceneData.gameObject.activeSelf)
                yield return sceneData.gameObject;
        }
    }

    /// <summary>
    /// Eviction threshold for autoDestroy scenes in Load, not a hard cap, since active scenes are
    /// never evicted.
    /// </summary>
    public const int ScenesInMemoryMax = 2;
    private int _scenesInMemory;
    private readonly List<SceneData> _scenesQueue = new List<SceneData>(7); // Scenes that will be loaded
    private string _prevSceneName;
    private string _curSceneName = string.Empty;
    private readonly IResourceTaskAsyncLoader _resourceTaskAsyncLoader = new ResourceTaskAsyncLoader();
    private AsyncOperation _async;
    private bool _loading;
    private int _curQueueIndex;
    private bool _sceneLoadingEndDone;
    private GameObject _curSceneGameObject;
    private readonly Dictionary<string, SceneData> _scenesList = new Dictionary<string, SceneData>(12);
    /// <summary>
    /// Ordered from least to most recently activated; Load evicts from the front.
    /// </summary>
    private readonly LinkedList<string> _scenesRemoveOrderList = new LinkedList<string>();
    private readonly LinkedList<string> _toDestroyList = new LinkedList<string>();
    /// <summary>
    /// One frame per PushToLostFocus, holding the names of the scenes that lost focus then.
    /// </summary>
    private readonly Stack<LinkedList<string>> _lostFocusStack = new Stack<LinkedList<string>>();
    private readonly HashSet<string> _chapterScenes = new HashSet<string>();
    private bool _closeup;
    /// <summary>
    /// Names of scenes that were active at the last StoreScenesState call.
    /// </summary>
    private List<string> _storedActiveScenes = new List<string>();
    private System.Action<bool> _onCloseCloseup;
}

/// <summary>
/// This script must be the very first component of the scene(Attached to the main object of the scene)
/// </summary>
public sealed class ScenesManagerHelperBegin : MonoBehaviour
{
    private ScenesManagerHelperBegin() {}

    /// <summary>
    /// Deactivating the root keeps the Start methods under it, including ScenesManagerHelperEnd's,
    /// from running until Load has run OrderedInit and reactivated the root.
    /// </summary>
    private void Awake()
    {
        gameObject.SetActive(false);
        ScenesManager.Instance.SceneInitBegin(this);
    }
}

/// <summary>
/// This script must be the very last component of the scene(Attached to a child of the main object of the scene)
/// </summary>
public sealed class ScenesManagerHelperEnd : MonoBehaviour
{
    private ScenesManagerHelperEnd() {}

    /// <summary>
    /// Start runs only after Load has reactivated the root, so this call marks the end of the
    /// scene's initialisation.
    /// </summary>
    private void Start()
    {
        ScenesManager.Instance.SceneInitEnd(this);
    }
}
