/*
 * Loads Texture2D objects from a path, from managed bytes or from an unmanaged memory holder. The
 * async path load is a coroutine that delivers its texture through the RetTexture callback.
 * supressNotFound applies only to the two path loads.
 */
using UnityEngine;
using System.Collections;
using ObleNia.ResourceSystem;

public interface ITextureReader
{
    Texture2D LoadTexture(string texturePath, bool supressNotFound = false);
    Texture2D LoadTextureFromBytes(byte[] dataBytes);
    Texture2D LoadTextureFromBytesPtr(UnmanagedMemHolder dataBytes);
    IEnumerator LoadTextureAsync(string texturePath, TextureLoader.RetTexture retTexture, bool supressNotFound = false);

}
