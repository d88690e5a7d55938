/*
 * Decodes PNG data into Texture2D objects with Unity's Texture2D.LoadImage. Input can be an
 * AssetBundlesManager TextAsset path, a byte array or an asynchronous load; unmanaged input is not
 * supported.
 */
using System;
using System.Collections;
using UnityEngine;

namespace ObleNia.TextureReaders
{
  class PngReader : ITextureReader
  {

    static readonly string LogPrefix = "PngReader: ";
    public Texture2D LoadTexture(string texturePath, bool supressNotFound = false)
    {
      TextAsset rawBytes = ResourceSystem.AssetBundlesManager.Instance.Load<TextAsset>(texturePath);
      if(rawBytes == null)
      {
        if(!supressNotFound)
          Debug.LogErrorFormat(LogPrefix + "Can't load png file: '{0}'!", texturePath);
        return null;
      }

      // LoadImage replaces the 1x1 size with the image's own size. The texture is created linear
      // and without mipmaps, and DontSave keeps it out of scene saves.
      var texture = new Texture2D(1, 1, TextureFormat.ARGB32, false, true)
      {
        filterMode = FilterMode.Trilinear, 
        wrapMode = TextureWrapMode.Clamp, 
        hideFlags = HideFlags.DontSave,
      };
      // Passing true to LoadImage marks the texture non-readable, which frees its CPU-side pixel
      // copy after upload.
      if (!texture.LoadImage(rawBytes.bytes, true))
      {
        Debug.LogErrorFormat(LogPrefix + "Can't load image from data: '{0}'!", texturePath);
        Resources.UnloadAsset(rawBytes);
        return null;
      }
      Resources.UnloadAsset(rawBytes);
      return texture;
    }

    public Texture2D LoadTextureFromBytes(byte[] dataBytes)
    {
      var texture = new Texture2D(1, 1, TextureFormat.ARGB32, false, true)
                    {
                      filterMode = FilterMode.Trilinear,
                      wrapMode = TextureWrapMode.Clamp,
                      hideFlags = HideFlags.DontSave,
                    };
      if (!texture.LoadImage(dataBytes, true))
      {
        Debug.LogErrorFormat(LogPrefix + "Can't load image from bytes!");
        return null;
      }
      return texture;
    }

    public Texture2D LoadTextureFromBytesPtr(ResourceSystem.UnmanagedMemHolder dataBytes)
    {
      // Always throws NotSupportedException, so this reader cannot take UnmanagedMemHolder input.
      throw new NotSupportedException();
    }

    public IEnumerator LoadTextureAsync(string texturePath, TextureLoader.RetTexture retTexture, bool supressNotFound = false)
    {
      var assetRequest = CoroutineStarter.StartCoroutine<TextAsset>(ResourceSystem.AssetBundlesManager.Instance.LoadAsync<TextAsset>(texturePath));
      
      yield return assetRequest.Coroutine;

      var assetRawBytes = assetRequest.ReturnVal;
      // A null asset and a null byte array are both reported as not found, unless suppressed.
      if (assetRawBytes == null || assetRawBytes.bytes == null)
      {
        if(!supressNotFound)
          Debug.LogErrorFormat(LogPrefix + "Can't load png file: '{0}'!", texturePath);
        yield break;
      }

      retTexture.texture = new Texture2D(1, 1, TextureFormat.ARGB32, false, true)
                           {
                             filterMode = FilterMode.Trilinear,
                             wrapMode = TextureWrapMode.Clamp,
                             hideFlags = HideFlags.DontSave,
                           };
      if (retTexture.texture.LoadImage(assetRawBytes.bytes, true) == false)
      {
        Debug.LogErrorFormat(LogPrefix + "Can't load image from data: '{0}'!", texturePath);
      }

      // The source asset is unloaded whether or not decoding succeeded, since the texture holds
      // its own copy of the pixels.
      Resources.UnloadAsset(assetRawBytes);
    }
  }
}
