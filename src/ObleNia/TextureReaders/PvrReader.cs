/*
 * Turns PVR container bytes into Unity textures. Each entry point (asset path sync or coroutine,
 * managed byte array, or UnmanagedMemHolder) hands its bytes to UnpackPvrIfPacked. That method
 * parses the fixed 52-byte header and checks the signature, the metadata size and the format. It
 * returns a TextureData saying where the pixel data starts, or null plus an ErrorCodes value that
 * the caller logs. TextureReaderUtils.CreateTextureFromTextureData then uploads the bytes after
 * the header into a new Texture2D. It also releases the pin, decoder handle and memory holder
 * carried by that TextureData, so each TextureData serves exactly one upload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ObleNia.ResourceSystem;
using UnityEngine;
using System.Runtime.InteropServices;

namespace ObleNia.TextureReaders
{
    internal class PvrReader : ITextureReader
    {
        /// <summary>
        /// Fixed header length: two 4-byte fields, one 8-byte pixel format and nine more 4-byte
        /// fields, 4+4+8+9×4 = 52, matching what PvrHeader reads.
        /// </summary>
        public const int PvrHeaderSize = 52;
        private static readonly string LogPrefix = "PvrReader: ";
        public enum ErrorCodes
        {
            NoErrors                 = 0,
            WrongPngData             = 1,
            WrongPvrHeader           = 2,
            UnsupportedTextureFormat = 3,
        }

        public Texture2D LoadTexture(string texturePath, bool supressNotFound = false)
        {
            // A missing asset returns null; supressNotFound only silences the log, not the null
            // result.
            TextAsset assetRawBytes = AssetBundlesManager.Instance.Load<TextAsset>(texturePath);
            if (assetRawBytes == null)
            {
                if (!supressNotFound)
                {
                    Debug.LogErrorFormat(LogPrefix + "Can't load pvr file: '{0}'!", texturePath);
                }
                
                return null;
            }
            
            ErrorCodes errorCode;
            var textureData = UnpackPvrIfPacked(assetRawBytes.bytes, out errorCode);
            
            if (textureData == null)
            {
                // Released before logging so the failing path does not keep the loaded asset
                // around.
                Resources.UnloadAsset(assetRawBytes);
                
                switch (errorCode)
                {
                    case ErrorCodes.WrongPvrHeader:
                        Debug.LogErrorFormat(LogPrefix + "Wrong pvr header for texture: '{0}'!", texturePath);
                        break;
                    case ErrorCodes.UnsupportedTextureFormat:
                        Debug.LogErrorFormat(LogPrefix + "Unsupported texture format for texture: '{0}'!", texturePath);
                        break;
                    default:
                        Debug.LogErrorFormat(LogPrefix + "Unsupported error code for texture: '{0}'!", texturePath);
                        break;
                }

                return null;
            }
            
            var texture = TextureReaderUtils.CreateTextureFromTextureData(textureData);
            // Unloaded only after the upload, which reads through a pinned array obtained from
            // this asset's bytes.
            Resources.UnloadAsset(assetRawBytes);
            return texture;
        }

        /// <summary>
        /// The array is pinned only for the duration of the upload inside
        /// CreateTextureFromTextureData, which unpins it.
        /// </summary>
        public Texture2D LoadTextureFromBytes(byte[] dataBytes)
        {
            ErrorCodes errorCode;
            var textureData = UnpackPvrIfPacked(dataBytes, out errorCode);
            if (textureData != null)
            {
                return TextureReaderUtils.CreateTextureFromTextureData(textureData);
            }

            switch (errorCode)
            {
                case ErrorCodes.WrongPvrHeader:
                    Debug.LogErrorFormat(LogPrefix + "Wrong pvr header!");
                    break;
                case ErrorCodes.UnsupportedTextureFormat:
                    Debug.LogErrorFormat(LogPrefix + "Unsupported texture format!");
                    break;
                default:
                    Debug.LogErrorFormat(LogPrefix + "Unsupported error code!");
                    break;
            }

            return null;
        }

        /// <summary>
        /// On success CreateTextureFromTextureData frees the holder passed in, so the caller must
        /// not free or reuse it; on failure it is left untouched for the caller.
        /// </summary>
        public Texture2D LoadTextureFromBytesPtr(UnmanagedMemHolder dataBytes)
        {
            ErrorCodes errorCode;
            var textureData = UnpackPvrIfPacked(dataBytes, out errorCode);
            if (textureData != null)
            {
                return TextureReaderUtils.CreateTextureFromTextureData(textureData);
            }

            switch (errorCode)
            {
                case ErrorCodes.WrongPvrHeader:
                    Debug.LogErrorFormat(LogPrefix + "Wrong pvr header!");
                    break;
                case ErrorCodes.UnsupportedTextureFormat:
                    Debug.LogErrorFormat(LogPrefix + "Unsupported texture format!");
                    break;
                default:
                    Debug.LogErrorFormat(LogPrefix + "Unsupported error code!");
                    break;
            }

            return null;
        }

        public IEnumerator LoadTextureAsync(string texturePath, TextureLoader.RetTexture retTexture, bool supressNotFound = false)
        {
            // Runs the bundle load as a nested coroutine, waits for it, then reads its result from
            // ReturnVal.
            var coroutine = CoroutineStarter.StartCoroutine<TextAsset>(AssetBundlesManager.Instance.LoadAsync<TextAsset>(texturePath));
            yield return coroutine.Coroutine;
            
            TextAsset assetRawBytes = coroutine.ReturnVal;
            if (assetRawBytes == null)
            {
                if (!supressNotFound)
                {
                    Debug.LogErrorFormat(LogPrefix + "Can't load pvr file: '{0}'!", texturePath);
                }
                
                // Every failure ends the coroutine without assigning retTexture.texture, leaving
                // whatever it held before.
                yield break;
            }
            
            ErrorCodes errorCode;
            var textureData = UnpackPvrIfPacked(assetRawBytes.bytes, out errorCode);
            
            if (textureData == null)
            {
                Resources.UnloadAsset(assetRawBytes);
                
                switch (errorCode)
                {
                    case ErrorCodes.WrongPvrHeader:
                        Debug.LogErrorFormat(LogPrefix + "Wrong pvr header for texture: '{0}'!", texturePath);
                        yield break;
                    case ErrorCodes.UnsupportedTextureFormat:
                        Debug.LogErrorFormat(LogPrefix + "Unsupported texture format for texture: '{0}'!", texturePath);
                        yield break;
                    default:
                        Debug.LogErrorFormat(LogPrefix + "Unsupported error code for texture: '{0}'!", texturePath);
                        yield break;
                }
            }
            
            retTexture.texture = TextureReaderUtils.CreateTextureFromTextureData(textureData);
            Resources.UnloadAsset(assetRawBytes);
        }

        /// <summary>
        /// Big-endian read: the first byte is the high byte, so {0x12, 0x34} gives 0x1234; this
        /// overload leaves the caller's index unchanged.
        /// </summary>
        public static UInt16 ByteToUInt16(byte[] byteArray, int index)
        {
            UInt16 retVal = (UInt16) ((byteArray[index++] << 8) | byteArray[index]);
            return retVal;
        }

        /// <summary>
        /// Same big-endian read, but it advances index by two so successive calls walk through the
        /// array.
        /// </summary>
        public static UInt16 ByteToUInt16(byte[] byteArray, ref int index)
        {
            UInt16 retVal = (UInt16) ((byteArray[index++] << 8) | byteArray[index++]);
            return retVal;
        }

        /// <summary>
        /// Little-endian read: the first byte is the low byte, so {0x34, 0x12} gives 0x1234.
        /// </summary>
        public static UInt16 ByteToUInt16L(byte[] byteArray, int index)
        {
            UInt16 retVal = (UInt16) ((byteArray[index++]) | (byteArray[index] << 8));
            return retVal;
        }

        public static UInt16 ByteToUInt16L(byte[] byteArray, ref int index)
        {
            UInt16 retVal = (UInt16) ((byteArray[index++]) | (byteArray[index++] << 8));
            return retVal;
        }

        public static UInt32 ByteToUInt32L(byte[] byteArray, int index)
        {
            UInt32 retVal = (UInt32) ((byteArray[index++]) | (byteArray[index++] << 8)) | (UInt32) (byteArray[index++] << 16) |
                            (UInt32) (byteArray[index] << 24);
            return retVal;
        }

        /// <summary>
        /// Big-endian 32-bit read that advances index by four; {0x00, 0x00, 0x01, 0x00} gives 256.
        /// </summary>
        public static UInt32 ByteToUInt32(byte[] byteArray, ref int index)
        {
            UInt32 retVal = (UInt32) (byteArray[index++] << 24) | (UInt32) (byteArray[index++] << 16) | (UInt32) (byteArray[index++] << 8) |
                            byteArray[index++];
            return retVal;
        }

        /// <summary>
        /// Little-endian 32-bit read that advances index by four, used for every 4-byte header
        /// field; {0x00, 0x01, 0x00, 0x00} gives 256.
        /// </summary>
        public static UInt32 ByteToUInt32L(byte[] byteArray, ref int index)
        {
            UInt32 retVal = (UInt32) ((byteArray[index++]) | (byteArray[index++] << 8) | (byteArray[index++] << 16)) | (UInt32) (byteArray[index++] << 24);
            
            return retVal;
        }

        /// <summary>
        /// Each byte is widened to UInt64 before shifting, so shifts of 32 or more keep their bits
        /// instead of wrapping as an int shift would.
        /// </summary>
        public static UInt64 ByteToUInt64L(byte[] byteArray, int index)
        {
            UInt64 retVal = ((UInt64) byteArray[index++]) | ((UInt64) byteArray[index++] << 8) |
                            ((UInt64) byteArray[index++] << 16) | ((UInt64) byteArray[index++] << 24) |
                            ((UInt64) byteArray[index++] << 32) | ((UInt64) byteArray[index++] << 40) |
                            ((UInt64) byteArray[index++] << 48) | ((UInt64) byteArray[index] << 56);
            return retVal;
        }

        /// <summary>
        /// Advances index by eight; PvrHeader uses it for the pixel format field.
        /// </summary>
        public static UInt64 ByteToUInt64L(byte[] byteArray, ref int index)
        {
            UInt64 retVal = ((UInt64) byteArray[index++]) | ((UInt64) byteArray[index++] << 8) | ((UInt64) byteArray[index++] << 16) | ((UInt64) byteArray[index++] << 24) |
                            ((UInt64) byteArray[index++] << 32) | ((UInt64) byteArray[index++] << 40) | ((UInt64) byteArray[index++] << 48) | ((UInt64) byteArray[index++] << 56);
            return retVal;
        }

        private class PvrHeader
        {
            /// <summary>
            /// The version field must equal one of these two values for the header to count as
            /// valid; any other value stops parsing after the first field.
            /// </summary>
            private const UInt32 PvrSignature    = 0x03525650;
            private const UInt32 PvrSignatureRev = 0x50556203;
            
            public UInt32 u32Version;
            public UInt32 u32Flags;
            public UInt64 u64PixelFormat;
            public UInt32 u32ColourSpace;
            public UInt32 u32ChannelType;
            public UInt32 u32Height;
            public UInt32 u32Width;
            public UInt32 u32Depth;
            public UInt32 u32NumSurfaces;
            public UInt32 u32NumFaces;
            public UInt32 u32MipMapCount;
            public UInt32 u32MetaDataSize;

            public readonly bool isValidHeader;
            /// <summary>
            /// Taken from PvrReader.PvrHeaderSize so pixel offsets are computed from the same 52
            /// bytes the constructor reads.
            /// </summary>
            public readonly int pvrHeaderSize = PvrReader.PvrHeaderSize;

            /// <summary>
            /// Reads fields in file order from offset 0 with the little-endian readers. The caller
            /// must supply at least 52 bytes, which both UnpackPvrIfPacked overloads check before
            /// constructing it.
            /// </summary>
            public PvrHeader(byte[] bytes)
            {
                int index = 0;

                this.u32Version = PvrReader.ByteToUInt32L(bytes, ref index);
                if (this.u32Version != PvrSignature && this.u32Version != PvrSignatureRev)
                {
                    this.isValidHeader = false;
                    return;
                }

                this.u32Flags       = ByteToUInt32L(bytes, ref index);
                this.u64PixelFormat = ByteToUInt64L(bytes, ref index);
                this.u32ColourSpace = ByteToUInt32L(bytes, ref index);
                this.u32ChannelType = ByteToUInt32L(bytes, ref index);
                this.u32Height      = ByteToUInt32L(bytes, ref index);
                this.u32Width       = ByteToUInt32L(bytes, ref index);
                this.u32Depth       = ByteToUInt32L(bytes, ref index);
                this.u32NumSurfaces = ByteToUInt32L(bytes, ref index);
                this.u32NumFaces    = ByteToUInt32L(bytes, ref index);
                this.u32MipMapCount = ByteToUInt32L(bytes, ref index);
                this.u32MetaDataSize = ByteToUInt32L(bytes, ref index);
                
                this.isValidHeader = true;
            }
            
            /// <summary>
            /// Maps only pixel format values 0, 1, 2, 3, 6 and 11. Any other value, including one
            /// with upper 32 bits set, returns the enum's zero value, which the unpack methods
            /// treat as unsupported.
            /// </summary>
            public TextureFormat UnityTextureFormat
            {
                get
                {
                    switch (this.u64PixelFormat)
                    {
                        case 0:
                            return TextureFormat.PVRTC_RGB2;
                        case 1:
                            return TextureFormat.PVRTC_RGBA2;
                        case 2:
                            return TextureFormat.PVRTC_RGB4;
                        case 3:
                            return TextureFormat.PVRTC_RGBA4;
                        case 6:
                            return TextureFormat.ETC_RGB4;
                        case 11:
                            return TextureFormat.DXT5;
                    }
                    return default(TextureFormat);
                }
            }
        }

        private static TextureReaderUtils.TextureData UnpackPvrIfPacked(byte[] rawBytes, out ErrorCodes errorCode)
        {
            errorCode = ErrorCodes.NoErrors;
        
            // Checked first so PvrHeader never reads past the array; a 40-byte array, for example,
            // fails here with WrongPvrHeader.
            if (rawBytes.Length < PvrReader.PvrHeaderSize)
            {
                errorCode = ErrorCodes.WrongPvrHeader;
                return null;
            }

            var pvrHeader = new PvrReader.PvrHeader(rawBytes);
            if (!pvrHeader.isValidHeader )
            {
                errorCode = ErrorCodes.WrongPvrHeader;
                return null;
            }

            // The subtraction cannot go negative because of the length check above. The metadata
            // must fit in the bytes after the header, so a 100-byte array leaves room for at most
            // 48.
            if (pvrHeader.u32MetaDataSize > (UInt32) (rawBytes.Length - PvrReader.PvrHeaderSize))
            {
                errorCode = ErrorCodes.WrongPvrHeader;
                return null;
            }
        
            // An unmapped format and one the current device cannot use are both reported as
            // UnsupportedTextureFormat.
            if (pvrHeader.UnityTextureFormat == default(TextureFormat) || !SystemInfo.SupportsTextureFormat(pvrHeader.UnityTextureFormat))
            {
                errorCode = ErrorCodes.UnsupportedTextureFormat;
                return null;
            }

            // Pinning keeps the managed array from moving while its address is used as a raw
            // pointer; CreateTextureFromTextureData frees this handle after the upload.
            var gcHandle = GCHandle.Alloc(rawBytes, GCHandleType.Pinned);
            var textureData = new TextureReaderUtils.TextureData();

            textureData.gcHandle = gcHandle;
            // Wrapped as external so that freeing the holder never hands the pinned managed array
            // to FreeHGlobal.
            textureData.texData  = UnmanagedMemHolder.CreateFromExternal(gcHandle.AddrOfPinnedObject(), rawBytes.Length);
            
            // Pixel data starts after the fixed header and the metadata block, so 15 bytes of
            // metadata give an offset of 67.
            textureData.headerSize = pvrHeader.pvrHeaderSize + (int) pvrHeader.u32MetaDataSize;
            textureData.width      = (int) pvrHeader.u32Width;
            textureData.height     = (int) pvrHeader.u32Height;
            textureData.format     = pvrHeader.UnityTextureFormat;

            return textureData;
        }

        private static TextureReaderUtils.TextureData UnpackPvrIfPacked(UnmanagedMemHolder rawBytes, out ErrorCodes errorCode)
        {
            errorCode = ErrorCodes.NoErrors;

            if (rawBytes.Size < PvrReader.PvrHeaderSize)
            {
                errorCode = ErrorCodes.WrongPvrHeader;
                return null;
            }

            // Only the header is copied into a managed array for parsing; the pixel data stays in
            // the unmanaged block.
            var headerBytes = new byte[PvrReader.PvrHeaderSize];
            Marshal.Copy(rawBytes.Handle, headerBytes, 0, PvrReader.PvrHeaderSize);
            
            var pvrHeader = new PvrReader.PvrHeader(headerBytes);
            if (!pvrHeader.isValidHeader)
            {
                errorCode = ErrorCodes.WrongPvrHeader;
                return null;
            }

            if (pvrHeader.u32MetaDataSize > (UInt32) (rawBytes.Size - PvrReader.PvrHeaderSize))
            {
                errorCode = ErrorCodes.WrongPvrHeader;
                return null;
            }
            
            if (pvrHeader.UnityTextureFormat == default(TextureFormat) || !SystemInfo.SupportsTextureFormat(pvrHeader.UnityTextureFormat))
            {
                errorCode = ErrorCodes.UnsupportedTextureFormat;
                return null;
            }

            var textureData = new TextureReaderUtils.TextureData();

            // The caller's holder is used directly, with no pin needed, so the upload frees it;
            // gcHandle stays default and is skipped when releasing.
            textureData.texData    = rawBytes;
            textureData.headerSize = pvrHeader.pvrHeaderSize + (int) pvrHeader.u32MetaDataSize;
            textureData.width      = (int) pvrHeader.u32Width;
            textureData.height     = (int) pvrHeader.u32Height;
            textureData.format     = pvrHeader.UnityTextureFormat;

            return textureData;
        }
    }






    internal static class TextureReaderUtils
    {
        /// <summary>
        /// Carries everything one upload needs; the unpack methods produce it and
        /// CreateTextureFromTextureData consumes it once.
        /// </summary>
        public class TextureData
        {
            public UnmanagedMemHolder texData;
            /// <summary>
            /// Set only when texData points into a pinned managed array; otherwise left default.
            /// </summary>
            public GCHandle           gcHandle;
            /// <summary>
            /// Byte offset from texData.Handle to the first pixel byte.
            /// </summary>
            public int                headerSize;
            public int                width;
            public int                height;
            public TextureFormat      format;
            /// <summary>
            /// -1 means no decoder handle; a value of 0 or more is passed to FastJng.DestroyHandle
            /// after the upload.
            /// </summary>
            public int                decoderId = -1;
        }

        public static Texture2D CreateTextureFromTextureData(TextureData data)
        {
            if (data.texData == null)
            {
                Debug.LogErrorFormat("There is no any raw data for texture to upload!!!");
                return null;
            }
        
            // No mipmap chain is created, and the last argument requests linear rather than sRGB
            // sampling.
            var texture = new Texture2D(data.width, data.height, data.format, false, true);
            texture.filterMode = FilterMode.Trilinear;
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.hideFlags = HideFlags.DontSave;

            // Skips the header and metadata so only pixel bytes reach the texture; a zero offset
            // uses the pointer as is.
            IntPtr texDataHandle = data.headerSize != 0
                ? new IntPtr(data.texData.Handle.ToInt64() + data.headerSize)
                : data.texData.Handle;

            // A 1091-byte block with a 67-byte header, for example, uploads 1024 bytes.
            int length = data.texData.Size - data.headerSize;
            
            // Must run before the pin, decoder handle and holder are released below, because it
            // reads through this pointer.
            texture.LoadRawTextureData(texDataHandle, length); //sets the raw data from unmanaged memory
            
            if (data.decoderId >= 0)
            {
                FastJng.DestroyHandle(data.decoderId);
            }
            if (data.gcHandle.IsAllocated)
            {
                data.gcHandle.Free();
            }

            // For external holders this leaves the memory alone; for holders from Alloc it
            // releases the unmanaged block.
            data.texData.Free();
            
            // LoadRawTextureData has already copied the bytes into the texture, so Apply can run
            // after the source is freed; makeNoLongerReadable drops the CPU-side copy once the
            // texture is uploaded.
            texture.Apply(updateMipmaps: false, makeNoLongerReadable: true);
            
            return texture;
        }
    }
}
