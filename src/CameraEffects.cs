/*
 * Registers each camera's effect components in a static table keyed by the game object's name, so
 * effects can be fetched by camera name and effect type. Awake stores every supported effect under
 * its concrete type and disables every effect, whether stored or not. OnDestroy removes the entry
 * for the cached name.
 */
using System;
using System.Collections.Generic;
using ObleNia;
using UnityEngine;

/// <summary>
/// Class container for multiple camera post-effects
/// </summary>
[RequireComponent(typeof(Camera))]
[DisallowMultipleComponent]
public class CameraEffects : MonoBehaviour
{
  /// <summary>
  /// Shared by all instances, so two cameras with the same object name cannot both register.
  /// </summary>
  private static readonly Dictionary<string, CameraEffects> CamList = new Dictionary<string, CameraEffects>();

  //-----

  private string _name;
  /// <summary>
  /// Keyed by concrete runtime type, so GetEffect&lt;T&gt; finds an effect only when T is exactly
  /// that type, not a base class.
  /// </summary>
  private readonly Dictionary<Type, CameraEffectAbstract> _effects = new Dictionary<Type, CameraEffectAbstract>();

  //-----

  protected void Awake()
  {
    // Cached so OnDestroy and the error messages use the name seen at registration.
    _name = name;
    if (CamList.ContainsKey(_name))
    {
      Debug.LogError(TextUtils.FArgs("CameraEffects: gameObject with name '{0}' already registered!", _name), gameObject);
      return;
    }
    CamList.Add(_name, this);

    var effects = GetComponents<CameraEffectAbstract>();
    foreach (var effect in effects)
    {
      if (effect.IsSupport())
        _effects.Add(effect.GetType(), effect);

      // Unsupported effects are disabled too, although they are not stored.
      effect.enabled = false;
    }
  }

  public static CameraEffects GetInstance(string camName)
  {
    CameraEffects cam;
    if (CamList.TryGetValue(camName, out cam))
      return cam;

    Debug.LogError(TextUtils.FArgs("CameraEffects: There is no camera with name '{0}'!", camName));
    return null;
  }

  public static T GetEffect<T>(string camName) where T : CameraEffectAbstract
  {
    CameraEffects cam = GetInstance(camName);
    return cam == null ? null : cam.GetEffect<T>();
  }

  public T GetEffect<T>() where T : CameraEffectAbstract
  {
    CameraEffectAbstract effect;
    if (_effects.TryGetValue(typeof(T), out effect))
      return (T)effect;

    Debug.LogError(TextUtils.FArgs("There is no such effect: '{0}' on camera '{1}'", typeof(T), _name), gameObject);
    return null;
  }

  protected void OnDestroy()
  {
    CamList.Remove(_name);
  }
}
