/*
 * Base for camera effect components that report whether they are supported.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public abstract class CameraEffectAbstract : MonoBehaviour
{
  public abstract bool IsSupport();
}
