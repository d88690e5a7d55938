/*
 * Full-screen flashlight post-effect that renders the camera image through a material built from
 * the assigned shader. Radius and center are stored locally and pushed to the shader as
 * properties. The material is created lazily on first access and destroyed when the component is
 * disabled, so the next access builds a new one.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class FlashlightEffect : CameraEffectAbstract
{
  [SerializeField]
  protected Shader flashlightShader;

  private Material _material;
  protected Material material
  {
    get
    {
      if (_material == null)
      {
        _material = new Material(flashlightShader);
        // DontSave keeps the runtime material out of saved scenes.
        _material.hideFlags = HideFlags.DontSave;
      }
      return _material;
    }
  }

  private Camera _camera;
  protected Camera Camera
  {
    get { return _camera ?? (_camera = GetComponent<Camera>()); }
  }

  private float _radius;
  public float Radius
  {
    get { return _radius; }
    set
    {
      _radius = value;
      material.SetFloat("_Radius", value);
    }
  }

  private Vector2 _position;
  public Vector2 Position
  {
    get { return _position; }
    set
    {
      _position = value;
      material.SetVector("_Center", new Vector4(value.x, value.y, 0.0f, 0.0f));
    }
  }

  public override bool IsSupport()
  {
    // Reading material creates it, so the shader check comes first; a null shader stops the
    // expression before new Material is called.
    return SystemInfo.supportsImageEffects && flashlightShader && material.shader.isSupported;
  }

  protected void OnDisable()
  {
    if (_material)
      DestroyImmediate(_material);
  }

  protected void OnRenderImage(RenderTexture source, RenderTexture destination)
  {
    if (!flashlightShader)
      return;

    Graphics.Blit(source, destination, material);
  }
}
