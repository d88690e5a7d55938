using UnityEngine;

/// <summary>
/// Blurs what the camera renders, through the blur shader, while enabled (the conversation window
/// blurs the scene UI under it).
/// </summary>
[DisallowMultipleComponent]
public class BlurEffect : CameraEffectAbstract
{
  [SerializeField]
  protected Shader blurShader;

  private Material _material;
  protected Material material
  {
    get
    {
      if (_material == null)
      {
        _material = new Material(blurShader);
        _material.hideFlags = HideFlags.DontSave;
      }
      return _material;
    }
  }

  public override bool IsSupport()
  {
    return SystemInfo.supportsImageEffects && blurShader && material.shader.isSupported;
  }

  protected void OnDisable()
  {
    if (_material)
      DestroyImmediate(_material);
  }

  protected void OnRenderImage(RenderTexture source, RenderTexture destination)
  {
    if (!blurShader)
      return;

    Graphics.Blit(source, destination, material);
  }
}
