/*
 * In Awake, assigns a camera from CameraManager to the attached canvas, using the named camera or
 * else the main camera, and can force screen-space camera mode and set a sorting layer.
 */
using UnityEngine;

namespace ObleNia.CameraTools
{
  [RequireComponent(typeof(Canvas))]
  public class CanvasCameraSetup : MonoBehaviour
  {
    [SerializeField]
    protected bool forceScreenSpace;

    [Tooltip("Empty - Main camera")]
    [SerializeField]
    protected string cameraName;

    [SerializeField]
    protected string sortingLayer;

    protected void Awake()
    {
      var canvas = GetComponent<Canvas>();
      if (forceScreenSpace)
        canvas.renderMode = RenderMode.ScreenSpaceCamera;

      // An unknown name yields a null camera, because GetCamera returns null for it.
      canvas.worldCamera = !string.IsNullOrEmpty(cameraName) ? CameraManager.GetCamera(cameraName) : CameraManager.MainCamera;
      if (!string.IsNullOrEmpty(sortingLayer))
        canvas.sortingLayerName = sortingLayer;
    }
  }
}
