/*
 * Centres the active camera on the scene and sets its orthographic size, using per-aspect-ratio
 * settings when an entry exists for the current screen ratio. The ratio is rounded to two places
 * and used as the key into cameraParams for both the position shift and the height. CameraMaxSize
 * computes its value on first read and caches it.
 */
using System;
using ObleNia;
using ObleNia.CameraTools;
using UnityEngine;

public class CamFittedScene : SceneBase
{
    [Serializable]
    public class CamParamDict : SerializableDictionary<float, SceneCameraParam> {}
    
    [SerializeField]
    [HideInInspector]
    protected CamParamDict cameraParams;
    [SerializeField]
    [HideInInspector]
    protected bool overrideDefaultSize;
    [SerializeField]
    [HideInInspector]
    protected int cameraHeight;
    
    [Serializable]
    public struct SceneCameraParam
    {
        public Vector2 sceneShift;
        public int cameraHeight;
    }

    float _camMaxSize;
    /// <summary>
    /// Width over height rounded to two places. For example, 1920x1080 gives 1.777… and becomes
    /// 1.78. The key must match a cameraParams key exactly, so a ratio stored as 1.777 would never
    /// be found.
    /// </summary>
    static float AspectRatioValue => 
        (float) Math.Round((float) Screen.width / Screen.height, 2);

    public override void SetupCamera()
    {
        CamFittedScene.SceneCameraParam sceneCameraParam;
        // With no entry for the current ratio, the shift is zero and the camera sits at the exact
        // scene centre.
        var sceneShift = !(cameraParams.TryGetValue(AspectRatioValue, out sceneCameraParam)) ? Utils.vector2Zero : sceneCameraParam.sceneShift;
        var cam        = CameraManager.ActiveCamera;
        var camPos     = cam.transform.position;
        var camSize    = Size;
        // The centre is half the scene width and height plus the shift. For example, a 2048-wide
        // scene with shift.x = 10 puts x at 1034.
        camPos.x = camSize.x / 2 + sceneShift.x;
        camPos.y = Size.y / 2 + sceneShift.y;
        cam.transform.position = camPos;
        CameraManager.SetOrthographicSize(cam, CameraMaxSize);
    }
    
    public override float CameraMaxSize
    {
        get
        {
            // Any positive value is reused, so a later change of screen ratio does not alter the
            // size. A non-positive result is recomputed on each read.
            if (_camMaxSize > 0f)
            {
                return _camMaxSize;
            }
            
            int cameraHeight;
            SceneCameraParam sceneCameraParam;
            if (cameraParams.TryGetValue(AspectRatioValue, out sceneCameraParam))
            {
                cameraHeight = sceneCameraParam.cameraHeight;
            }
            else
            {
                // The inspector height is used only when overrideDefaultSize is set. Otherwise
                // zero selects the base size.
                cameraHeight = overrideDefaultSize ? this.cameraHeight : 0;
            }
            // The stored height is the full visible height, and the orthographic size is half of
            // it. For example, 1080 gives 540.
            _camMaxSize = cameraHeight != 0 ? cameraHeight/2f : base.CameraMaxSize;
            return _camMaxSize;
        }
    }
}
