/*
 * Decodes JNG images with the native FastJng library and turns the decoded pixels into a Texture2D
 * through TextureReaderUtils. Input can be an asset path resolved by AssetBundlesManager as a
 * TextAsset, a managed byte array or an UnmanagedMemHolder. The asynchronous path loads the asset
 * in a coroutine and fills a TextureLoader.RetTexture. Both DecompressTexture overloads share one
 * decode sequence and differ only in where the input bytes live.
 */
using System;
using UnityEngine;
using System.Collections;

namespace ObleNia.TextureReaders
{
  class JngReader : ITextureReader
  {
    static readonly string LogPrefix = "JngReader: ";
    public Texture2D LoadTexture(string texturePath, bool supressNotFound = false)
    {
      // The file is stored as a TextAsset. Its bytes are decoded first, and the asset is unloaded
      // on both the success and failure paths, since the texture is built from the separately
      // decoded data.
      TextAsset rawBytes = ResourceSystem.AssetBundlesManager.Instance.Load<TextAsset>(texturePath);
      if(rawBytes == null)
      {
        if (!supressNotFound)
          Debug.LogErrorFormat(LogPrefix + "Can't load jng file: '{0}'!", texturePath);
        return null;
      }

      var data = new TextureReaderUtils.TextureData();
      if (!DecompressTexture(rawBytes.bytes, data))
      {
        Debug.LogErrorFormat(LogPrefix + "Can't decompress jng file: '{0}'!", texturePath);
        Resources.UnloadAsset(rawBytes);
        return null;
      }

      Resources.UnloadAsset(rawBytes);
      return TextureReaderUtils.CreateTextureFromTextureData(data);
    }

    public Texture2D LoadTextureFromBytes(byte[] dataBytes)
    {
      var data = new TextureReaderUtils.TextureData();
      if (!DecompressTexture(dataBytes, data))
      {
        Debug.LogErrorFormat(LogPrefix + "Can't decompress texture!");
        return null;
      }
      return TextureReaderUtils.CreateTextureFromTextureData(data);
    }

    public Texture2D LoadTextureFromBytesPtr(ResourceSystem.UnmanagedMemHolder dataBytes)
    {
      var data = new TextureReaderUtils.TextureData();
      if (!DecompressTexture(dataBytes, data))
      {
        Debug.LogErrorFormat(LogPrefix + "Can't decompress texture!");
        return null;
      }
      return TextureReaderUtils.CreateTextureFromTextureData(data);
    }

    public IEnumerator LoadTextureAsync(string texturePath, TextureLoader.RetTexture retTexture, bool supressNotFound = false)
    {
      var rawTextureData = new TextureReaderUtils.TextureData();
      yield return LoadTextureDataAsync(texturePath, rawTextureData, supressNotFound);
      // A zero data handle means no decoded pixels were produced, and retTexture is then left
      // untouched.
      if(rawTextureData.texData.Handle == IntPtr.Zero)
        yield break;

      retTexture.texture = TextureReaderUtils.CreateTextureFromTextureData(rawTextureData);
    }

    static IEnumerator LoadTextureDataAsync(string texturePath, TextureReaderUtils.TextureData rawTextureData, bool supressNotFound)
    {
      // CoroutineStarter runs the bundle load as its own coroutine and keeps its return value,
      // which is read once that coroutine finishes.
      var assetRequest = CoroutineStarter.StartCoroutine<TextAsset>(ResourceSystem.AssetBundlesManager.Instance.LoadAsync<TextAsset>(texturePath));
      yield return assetRequest.Coroutine;
      var textAsset = assetRequest.ReturnVal;
      if (textAsset == null)
      {
        if(!supressNotFound)
          Debug.LogErrorFormat(LogPrefix + "Can't load jng file: '{0}'!", texturePath);
        yield break;
      }

      var assetRawBytes = textAsset;
      // A missing byte array ends the load without a log entry, unlike a missing asset, which is
      // logged unless suppressed.
      if (assetRawBytes == null || assetRawBytes.bytes == null)
      {
        yield break;
      }
      if (!DecompressTexture(assetRawBytes.bytes, rawTextureData))
      {
        Debug.LogErrorFormat(LogPrefix + "Can't decompress jng file: '{0}'!", texturePath);
        Resources.UnloadAsset(assetRawBytes);
        yield break;
      }
      Resources.UnloadAsset(assetRawBytes);
    }

    /// <summary>
    /// Creates a decoder handle, decodes into native memory, and stores the size, format and pixels
    /// in data. A negative handle is an error code. On failure the handle is destroyed and
    /// decoderId reset to 0; on success it stays in data.decoderId.
    /// </summary>
    static bool DecompressTexture(byte[] inBytes, TextureReaderUtils.TextureData data)
    {
      data.decoderId = FastJng.InitHandle();
      if (data.decoderId < 0)
      {
        Debug.LogErrorFormat("FastJng.InitHandle error code: {0}", data.decoderId);
        return false;
      }

      bool hasAlpha;
      IntPtr decData = IntPtr.Zero;
      int decSize = 0;

      var res = FastJng.DecompressJng(data.decoderId, inBytes, (uint)inBytes.Length, ref decData, ref decSize,
        out hasAlpha, out data.width, out data.height);
      // The decoded buffer is wrapped as external memory before the result is checked, so
      // data.texData is set even when decoding fails.
      data.texData = ResourceSystem.UnmanagedMemHolder.CreateFromExternal(decData, decSize);
      data.format = hasAlpha ? TextureFormat.RGBA32 : TextureFormat.ARGB32;

      if (!res)
      {
        FastJng.DestroyHandle(data.decoderId);
        data.decoderId = 0;
        return false;
      }
      return true;
    }

    /// <summary>
    /// Follows the same sequence as the byte-array overload, but passes the holder's native pointer
    /// and size straight to the decoder.
    /// </summary>
    static bool DecompressTexture(ResourceSystem.UnmanagedMemHolder inBytes, TextureReaderUtils.TextureData data)
    {
      data.decoderId = FastJng.InitHandle();
      if (data.decoderId < 0)
      {
        Debug.LogErrorFormat("FastJng.InitHandle error code: {0}", data.decoderId);
        return false;
      }

      bool hasAlpha;
      IntPtr decData = IntPtr.Zero;
      int decSize = 0;

      var res = FastJng.DecompressJng(data.decoderId, inBytes.Handle, (uint)inBytes.Size, ref decData, ref decSize,
        out hasAlpha, out data.width, out data.height);
      data.texData = ResourceSystem.UnmanagedMemHolder.CreateFromExternal(decData, decSize);
      data.format = hasAlpha ? TextureFormat.RGBA32 : TextureFormat.ARGB32;

      if (!res)
      {
        FastJng.DestroyHandle(data.decoderId);
        data.decoderId = 0;
        return false;
      }

      return true;
    }
  }
}
