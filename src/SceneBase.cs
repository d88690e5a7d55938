/*
 * Base component for a scene. It tracks whether the scene is active and in focus, and counts
 * entries, storing that count per chapter and scene through DataAccess. It also derives the
 * scene's world size and, from that, the camera's orthographic size. OrderedInit reads the stored
 * count and hands this instance to every child component that requires it. Subclasses hook in
 * through the virtual OnActivate, OnFocus and related methods, which the Base methods call only on
 * real state changes.
 */
using ObleNia;
using ObleNia.CameraTools;
using ObleNia.Chapters;
using UnityEngine;
using ObleNia.ResourceSystem;
using ObleNia.Scene;

[DisallowMultipleComponent, RequireComponent(typeof(ScenesManagerHelperBegin), typeof(ScenesManagerHelperEnd))]
public class SceneBase : MonoBehaviour, IComponentInitOrder
{
    private Vector2? _sceneSize;
    private float _cameraMaxSize;
    
    public string SceneName { get { return name; } }
    public bool InFocus { get; private set; }
    public bool Active { get; private set; }
    public int EntryCount { get; private set; }

    #region IComponentInitOrder
    public InitOrderList Order { get { return InitOrderList.SceneBase; } }
    public void OrderedInit()
    {
        // A missing value defaults to 0.
        EntryCount = (int)DataAccess.Instance.SceneValueGet(ChaptersManager.Instance.CurChapterName, this.SceneName, "entryCount", 0, string.Empty);
        
        foreach (var child in Utils.AllObjectsOf(this.transform))
        {
            var requireInstanceComp = child.GetComponents<IRequireSceneInstance>();
            foreach (var comp in requireInstanceComp)
            {
                comp.SetSceneInstance(this);
            }
        }
    }
    #endregion
    
    protected void Awake()
    {}

    protected void Start()
    {}

    public virtual void OnInit()
    {}

    protected void Update()
    {
        OnUpdate();
    }
    protected virtual void OnUpdate()
    {}



    #region ON_ACTIVATE, ON_DEACTIVATE

    public void OnActivateBase()
    {
        if (Active)
            return;
        Active = true;
        // Focus is set before OnActivate, so OnFocus follows activation unless focus was lost in
        // between.
        InFocus = true;
        OnActivate();

        ++EntryCount;
        // The incremented count is written back under the same chapter and scene key it was read
        // from.
        DataAccess.Instance.SceneValueSet(ChaptersManager.Instance.CurChapterName, this.SceneName, "entryCount", EntryCount, string.Empty);

        if (InFocus)
            OnFocus();
    }
    public void OnDeactivateBase()
    {
        if (!Active)
            return;
        Active = false;
        OnDeactivate();
    }
    public void OnFocusBase()
    {
        // Focus changes are ignored while the scene is inactive.
        if (InFocus || !Active)
            return;
        InFocus = true;
        OnFocus();
    }
    public void OnFocusLostBase()
    {
        if (!InFocus || !Active)
            return;
        InFocus = false;
        OnFocusLost();
    }

    #endregion
    
    #region CAMERA SETUP

    public virtual void SetupCamera()
    {
        var cam = CameraManager.ActiveCamera;
        CameraManager.SetOrthographicSize(cam, CameraMaxSize);
        var pos = cam.transform.position;
        var size = Size;
        // Moves the camera to the scene's midpoint and keeps its z.
        pos.x = size.x / 2;
        pos.y = Size.y / 2;
        cam.transform.position = pos;
    }

    public virtual float CameraMaxSize
    {
        get
        {
            // Cached once positive. Example: a 16x16 scene on a 2048x1024 screen gives a height of
            // floor(16/2048*1024) = 8, so the size is 4.
            if(_cameraMaxSize > 0)
                return _cameraMaxSize;
            var height = GetOptimalCamHeight(Size, new Vector2(Screen.width, Screen.height));
            _cameraMaxSize = height / 2;
            return _cameraMaxSize;
        }
    }

    public virtual Vector2 Size
    {
        get
        {
            if (_sceneSize != null) 
                return _sceneSize.Value;
            _sceneSize = GetDefaultSize(SceneName);
            return _sceneSize.Value;
        }
    }
    #endregion


    #region INNER

    protected virtual void OnActivate()
    {}

    protected virtual void OnDeactivate()
    {}

    protected virtual void OnFocus()
    {}

    protected virtual void OnFocusLost()
    {}
    
    protected virtual void OnDestroy()
    {}
    #endregion



    public static Vector2 GetDefaultSize(string sceneName)
    {
        var resManager = ResManagerProvider.Get<IGraphSceneResource>();
        
        if(!resManager.HasResource(sceneName, null))
            return AppGlobal.Constants.DefaultSceneSize;
        
        var profile = resManager.GetResource(sceneName).LoadedProfile;
        // World size in units; for example, a resolution of 2000x1000 at 100 ppu gives 20x10.
        return profile.Resolution / profile.Ppu;
    }

    public static float GetOptimalCamHeight(Vector2 sceneSize, Vector2 aspectRatio)
    {
        // When the screen is wider than the scene, the height is fitted to the scene width;
        // otherwise the full scene height is used.
        if (aspectRatio.x / aspectRatio.y > sceneSize.x / sceneSize.y)
        {
            return Mathf.Floor(sceneSize.x / aspectRatio.x * aspectRatio.y);
        }
        return (sceneSize.y);
    }
}
