/*
 * Keeps a static registry of the cameras listed on one scene component, keyed by camera name, each
 * stored with the lowest set bit of its culling mask as its layer. Awake fills the registry and
 * records the main camera. Callers then look cameras up by name, choose an active camera, copy
 * position and orthographic size between cameras, and convert points between screen and world
 * space. When the active camera's size changes through this class, twice that size is passed to
 * AppGlobal's calculations, which are skipped if the size equals the last one seen.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ObleNia.CameraTools
{
  public class CameraManager : MonoBehaviour
  {
    [SerializeField]
    protected Camera[] cameras;

    public static Camera MainCamera { get; private set; }

    private static Camera _activeCam;
    /// <summary>
    /// Falls back to Camera.main until a camera has been made active.
    /// </summary>
    public static Camera ActiveCamera { get { return _activeCam ?? Camera.main; } }

    private static CameraManager _instance;
    /// <summary>
    /// Static, so it outlives the instance; Awake clears it before refilling, and camera names must
    /// be unique or Add throws.
    /// </summary>
    private static Dictionary<string, CameraInfo> _cameras = new Dictionary<string, CameraInfo>();
    /// <summary>
    /// Starts at 0, so a first active size of 0 does not trigger the calculations.
    /// </summary>
    private static float _prevOrthographicSize;

    protected void Awake()
    {
      // A second instance logs and returns without touching the registry.
      if (_instance != null)
      {
        Debug.LogError("Only one instance of 'CameraManager' allowed!");
        return;
      }
      _instance = this;
      _cameras.Clear();

      for (int i = 0; i < cameras.Length; ++i)
      {
        var cam = cameras[i];
        if (cam == null)
          continue;

        // Finds the camera's layer
        int b = 0, layer = 1;
        // The index of the first set bit becomes the layer. Example: cullingMask 12 (binary 1100)
        // fails at bits 0 and 1 and stops with b = 2.
        for (int cull = cam.cullingMask; b < 32; ++b)
        {
          if (0 < (cull & layer))
            break;
          layer = layer << 1;
        }

        int lr = -1;
        // An empty culling mask leaves b at 32, so the layer is recorded as -1.
        if (b < 32)
          lr = b;

        var info = new CameraInfo(cam, lr);
        _cameras.Add(cam.name, info);

        // Matched by reference, so MainCamera stays unset if Camera.main is not in the list.
        if (cam == Camera.main)
          MainCamera = cam;
      }
    }

    public static void SetActiveCamera(string cameraName)
    {
      var camInfo = _getCameraInfo(cameraName);
      if (camInfo == null)
        return;

      _activeCam = camInfo.Camera;
      UpdateCameraDependentValues(_activeCam.orthographicSize);
    }

    public static void SetMainCameraAsActive()
    {
      _activeCam = MainCamera;
      UpdateCameraDependentValues(_activeCam.orthographicSize);
    }

    public static void AdjustToMainCamera(string cameraName)
    {
      var camInfo = _getCameraInfo(cameraName);
      if (camInfo == null)
        return;

      // SetOrthographicSize also refreshes the dependent values if this camera is the active one.
      camInfo.Camera.transform.position = MainCamera.transform.position;
      SetOrthographicSize(camInfo.Camera, MainCamera.orthographicSize);
    }

    public static void AdjustToMainCamera(Camera camera)
    {
      camera.transform.position = MainCamera.transform.position;
      SetOrthographicSize(camera, MainCamera.orthographicSize);
    }

    public static void AdjustCameras(string sourceCamera, string targetCamera)
    {
      var srcCamInfo = _getCameraInfo(sourceCamera);
      var trgCamInfo = _getCameraInfo(targetCamera);
      if (srcCamInfo == null || trgCamInfo == null)
        return;

      trgCamInfo.Camera.transform.position = srcCamInfo.Camera.transform.position;
      SetOrthographicSize(trgCamInfo.Camera, srcCamInfo.Camera.orthographicSize);
    }

    public static void SetOrthographicSize(Camera camera, float size)
    {
      camera.orthographicSize = size;
      // Only the active camera's size feeds the dependent values; other cameras are just resized.
      if (camera == ActiveCamera)
        UpdateCameraDependentValues(size);
    }

    public static Camera GetCamera(string cameraName)
    {
      CameraInfo camInfo = _getCameraInfo(cameraName);
      return camInfo == null ? null : camInfo.Camera;
    }

    public static int GetActiveCameraLayer()
    {
      // Returns 0, not -1, when the active camera is not registered, for example an unlisted
      // Camera.main fallback.
      var camInfo = _getCameraInfo(ActiveCamera.name);
      return camInfo != null ? camInfo.Layer : 0;
    }

    public static int GetCameraLayer(string cameraName)
    {
      var camInfo = _getCameraInfo(cameraName);
      return camInfo != null ? camInfo.Layer : -1;
    }

    public static Camera GetCameraForLayer(int layer)
    {
      // Returns the first match in dictionary enumeration order when several cameras share a
      // layer.
      foreach (var info in _cameras.Values)
      {
        if (info.Layer == layer)
          return info.Camera;
      }
      return null;
    }

    public static Vector2 ScreenToWorldPoint(Vector2 pos)
    {
      // The Vector2 becomes a Vector3 with z = 0, and z is dropped from the result.
      return ActiveCamera.ScreenToWorldPoint(pos);
    }

    public static Vector2 ScreenToWorldPoint(string cameraName, Vector2 pos)
    {
      var camInfo = _getCameraInfo(cameraName);
      // An unknown name logs an error and yields Vector2.zero.
      return camInfo == null ? Vector2.zero : (Vector2)camInfo.Camera.ScreenToWorldPoint(pos);
    }

    public static Vector2 WorldToScreenPoint(Vector2 pos)
    {
      return ActiveCamera.WorldToScreenPoint(pos);
    }

    public static Vector2 WorldToScreenPoint(string cameraName, Vector2 pos)
    {
      var camInfo = _getCameraInfo(cameraName);
      return camInfo == null ? Vector2.zero : (Vector2)camInfo.Camera.WorldToScreenPoint(pos);
    }

    public static Vector2 TransformPosition(string sourceCamera, string targetCamera, Vector2 sourcePos)
    {
      float scale;
      return TransformPosition(sourceCamera, targetCamera, sourcePos, out scale);
    }

    /// <summary>
    /// Maps a world point seen by the source camera to the world point under the same screen
    /// position in the target camera. scale is the ratio of target to source orthographic size:
    /// sizes 5 and 10 give 2. Unknown cameras give zero with scale 1.
    /// </summary>
    public static Vector2 TransformPosition(string sourceCamera, string targetCamera, Vector2 sourcePos, out float scale)
    {
      var srcCamInfo = _getCameraInfo(sourceCamera);
      var trgCamInfo = _getCameraInfo(targetCamera);
      if (srcCamInfo == null || trgCamInfo == null)
      {
        scale = 1.0f;
        return Vector2.zero;
      }

      scale = trgCamInfo.Camera.orthographicSize / srcCamInfo.Camera.orthographicSize;
      Vector3 screenPos = srcCamInfo.Camera.WorldToScreenPoint(sourcePos);
      return trgCamInfo.Camera.ScreenToWorldPoint(screenPos);
    }

    public static Rect GetCameraWorldRect(string cameraName)
    {
      CameraInfo camInfo = _getCameraInfo(cameraName);
      return camInfo == null ? Rect.zero : GetCameraWorldRect(camInfo.Camera);
    }

    /// <summary>
    /// Treats the camera as orthographic and full-screen: half height is orthographicSize and half
    /// width scales with the screen aspect. Example: size 5 at 1920x1080 gives a half width of
    /// about 8.89, so a 17.78 by 10 rect centred on the camera.
    /// </summary>
    public static Rect GetCameraWorldRect(Camera camera)
    {
      Vector2 center = camera.transform.position;
      float sizeY = camera.orthographicSize;
      float sizeX = sizeY * Screen.width / Screen.height;
      return new Rect(center.x - sizeX, center.y - sizeY, sizeX * 2, sizeY * 2);
    }

    private static void UpdateCameraDependentValues(float orthographicSize)
    {
      if (orthographicSize == _prevOrthographicSize) // calculate only if orthographic size has changed
        return;
      _prevOrthographicSize = orthographicSize;

      // Both calculations receive the full view height, which is twice the orthographic half size.
      AppGlobal.CalcFingerShift(orthographicSize * 2);
      AppGlobal.CalcTouchPoly(orthographicSize * 2);
    }

    private static CameraInfo _getCameraInfo(string camName)
    {
      CameraInfo camInfo;
      if (_cameras.TryGetValue(camName, out camInfo))
        return camInfo;

      Debug.LogErrorFormat("{0}: There is no registered camera with name '{1}'!", _instance.GetType(), camName);
      return null;
    }

    /// <summary>
    /// Immutable pair of a registered camera and the layer found in Awake.
    /// </summary>
    private class CameraInfo
    {
      public CameraInfo(Camera camera, int layer)
      {
        Camera = camera;
        Layer = layer;
      }

      public Camera Camera { get; private set; }
      public int Layer { get; private set; }
    }
  }
}
