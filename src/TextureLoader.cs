/*
 * Loads Texture2D objects from a path, a byte array or unmanaged memory, picking a reader for the
 * requested GraphResourcesFormats value. Readers are registered lazily on the first lookup, and
 * one PVR reader serves the pvr, etc and dxt formats. Path-based loads build the file name from
 * the path and the format and name the texture after it. Synchronous and coroutine variants exist
 * for one path or many; the list variants keep one entry per path, with null where loading failed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using ObleNia.ResourceSystem;

public static class TextureLoader {
	private static string LogPrefix = "TextureLoader: ";

	public class RetTexture {
		public Texture2D texture;
	}

	public class RetTextures {
		public List<Texture2D> textures = new List<Texture2D>();
		public List<Texture2D> alphaTextures = new List<Texture2D>();
	}

	public delegate void LoadTextureEndDelegate( Texture2D loadedTexture );
	public delegate void LoadTexturesEndDelegate( List<Texture2D> loadedTextures );

	//-------------------------------------------------------------------------

	private static Dictionary<GraphResourcesFormats, ITextureReader> _registeredReaders;

	/// <summary>
	/// Built on first access; a format with no entry gives a null reader, and each load method then
	/// logs an error and returns null.
	/// </summary>
	private static Dictionary<GraphResourcesFormats, ITextureReader> RegisteredReaders {
		get {
			if( _registeredReaders != null ) {
				return _registeredReaders;
			}

			_registeredReaders = new Dictionary<GraphResourcesFormats, ITextureReader>();
			RegisterReader(new ObleNia.TextureReaders.JngReader(), GraphResourcesFormats.jng);
			RegisterReader(new ObleNia.TextureReaders.PngReader(), GraphResourcesFormats.png);

			var pvrReader = new ObleNia.TextureReaders.PvrReader();
			RegisterReader(pvrReader, GraphResourcesFormats.pvr);
			RegisterReader(pvrReader, GraphResourcesFormats.etc);
			RegisterReader(pvrReader, GraphResourcesFormats.dxt);

			return _registeredReaders;
		}
	}

	private static void RegisterReader( ITextureReader reader, params GraphResourcesFormats[] formats ) {
		foreach( var format in formats ) {
			// Dictionary.Add throws if a format is registered twice.
			_registeredReaders.Add(format, reader);
		}
	}

	private static ITextureReader GetReaderByFormat( GraphResourcesFormats textureFormat ) {
		ITextureReader reader;
		RegisteredReaders.TryGetValue(textureFormat, out reader);
		return reader;
	}

	//-------------------------------------------------------------------------

	public static Texture2D LoadTexture( string path, GraphResourcesFormats textureFormat, bool supressNotFound = false ) {
		// Inserts the enum name, e.g. "ui/icon" with png becomes "ui/icon.png.bytes".
		string texturePath = path + '.' + textureFormat + ".bytes";

		var textureReader = GetReaderByFormat(textureFormat);
		if( textureReader == null ) {
			Debug.LogErrorFormat(LogPrefix + "Can't find texture reader for format: {0}", textureFormat.ToString());
			return null;
		}

		var outTexture = textureReader.LoadTexture(texturePath, supressNotFound);
		if( outTexture != null ) {
			// Names the texture after the file it came from; not set when the reader returned
			// null.
			outTexture.name = texturePath;
		}

		return outTexture;
	}

	public static Texture2D LoadTexture( byte[] data, GraphResourcesFormats textureFormat ) {
		var textureReader = GetReaderByFormat(textureFormat);
		if( textureReader == null ) {
			Debug.LogErrorFormat(LogPrefix + "Can't find texture reader for format: {0}", textureFormat.ToString());
			return null;
		}

		// Byte-based loads do not name the texture, since no path is known.
		var outTexture = textureReader.LoadTextureFromBytes(data);
		return outTexture;
	}

	public static Texture2D LoadTexture( UnmanagedMemHolder data, GraphResourcesFormats textureFormat ) {
		var textureReader = GetReaderByFormat(textureFormat);
		if( textureReader == null ) {
			Debug.LogErrorFormat(LogPrefix + "Can't find texture reader for format: {0}", textureFormat.ToString());
			return null;
		}
		
		var outTexture = textureReader.LoadTextureFromBytesPtr(data);
		return outTexture;
	}

	public static List<Texture2D> LoadTextures( List<string> paths, GraphResourcesFormats textureFormat, bool supressNotFound = false ) {
		var textures = new List<Texture2D>(paths.Count);
		for( var i = 0; i < paths.Count; i++ ) {
			// A failed load adds null, so each result index matches its path index.
			textures.Add(LoadTexture(paths[i], textureFormat, supressNotFound));
		}

		return textures;
	}

	public static IEnumerator LoadTextureAsync( string path, GraphResourcesFormats textureFormat, RetTexture retTexture, LoadTextureEndDelegate doneFunc = null, bool supressNotFound = false ) {
		string texturePath = path + '.' + textureFormat + ".bytes";

		var textureReader = GetReaderByFormat(textureFormat);
		if( textureReader == null ) {
			Debug.LogErrorFormat(LogPrefix + "Can't find texture reader for format: {0}", textureFormat.ToString());
			// Ends without calling doneFunc, and retTexture keeps whatever texture it held before.
			yield break;
		}

		// Yielding the reader's coroutine makes a Unity coroutine wait for it to finish before
		// retTexture is read.
		yield return textureReader.LoadTextureAsync(texturePath, retTexture, supressNotFound);
		if( retTexture.texture != null ) {
			retTexture.texture.name = texturePath;
		}

		if( doneFunc != null ) {
			doneFunc(retTexture.texture);
		}
	}

	public static IEnumerator LoadTexturesAsync( List<string> paths, GraphResourcesFormats textureFormat, RetTextures retTextures, System.Action progressAction, LoadTexturesEndDelegate doneFunc = null, bool supressNotFound = false ) {
		var textures = new List<Texture2D>(paths.Count);
		for( var i = 0; i < paths.Count; i++ ) {
			// A fresh holder per path means a failed load leaves null here instead of the previous
			// path's texture.
			var result_texture = new RetTexture(); //не пинайте за лишний new
			// Loads run one after another, never in parallel; progressAction fires once per
			// finished path.
			yield return LoadTextureAsync(paths[i], textureFormat, result_texture, null, supressNotFound);
			// Each result goes both into the caller's holder and into the list handed to doneFunc;
			// alphaTextures is not filled here.
			retTextures.textures.Add(result_texture.texture);
			textures.Add(result_texture.texture);

			if( progressAction != null ) {
				progressAction();
			}
		}

		if( doneFunc != null ) {
			doneFunc(textures);
		}
	}
}
