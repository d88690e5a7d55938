// Stand-in for the native JNG image decoder FastJng that the texture readers call. It decodes no
// pixels: it reads the image's size from the JNG header and hands back a blank RGBA image of that
// size. Only the members the game calls.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public static class FastJng
{
	private static readonly byte[] Signature = { 0x8B, (byte)'J', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A };

	// Each decoder handle owns the image it decoded last; handles start at 1.
	private static readonly Dictionary<int, IntPtr> Decoders = new Dictionary<int, IntPtr>();
	private static int _lastHandle;

	public static int InitHandle()
	{
		lock (Decoders)
		{
			var handle = ++_lastHandle;
			Decoders[handle] = IntPtr.Zero;
			return handle;
		}
	}

	// Frees the handle and its image; an unknown handle is ignored.
	public static void DestroyHandle(int handle)
	{
		lock (Decoders)
		{
			if (Decoders.TryGetValue(handle, out var image))
			{
				Decoders.Remove(handle);
				if (image != IntPtr.Zero)
					Marshal.FreeHGlobal(image);
			}
		}
	}

	public static bool DecompressJng(int handle, byte[] data, uint length, ref IntPtr outData, ref int outSize, out bool hasAlpha, out int width, out int height)
	{
		var header = new byte[Math.Min(length, 25u)];
		Array.Copy(data, header, header.Length);
		return Decompress(handle, header, ref outData, ref outSize, out hasAlpha, out width, out height);
	}

	public static bool DecompressJng(int handle, IntPtr data, uint length, ref IntPtr outData, ref int outSize, out bool hasAlpha, out int width, out int height)
	{
		var header = new byte[Math.Min(length, 25u)];
		Marshal.Copy(data, header, 0, header.Length);
		return Decompress(handle, header, ref outData, ref outSize, out hasAlpha, out width, out height);
	}

	// The file starts with the 8-byte signature and then the JHDR chunk: its length, "JHDR", the
	// width and height (big-endian), and the colour type, where 12 and 14 carry alpha.
	private static bool Decompress(int handle, byte[] header, ref IntPtr outData, ref int outSize, out bool hasAlpha, out int width, out int height)
	{
		hasAlpha = false;
		width = 0;
		height = 0;
		if (header.Length < 25)
			return false;
		for (int i = 0; i < Signature.Length; i++)
		{
			if (header[i] != Signature[i])
				return false;
		}
		if (header[12] != 'J' || header[13] != 'H' || header[14] != 'D' || header[15] != 'R')
			return false;

		width = ReadBigEndian(header, 16);
		height = ReadBigEndian(header, 20);
		hasAlpha = header[24] == 12 || header[24] == 14;
		if (width <= 0 || height <= 0)
			return false;

		lock (Decoders)
		{
			if (!Decoders.TryGetValue(handle, out var previous))
				return false;
			if (previous != IntPtr.Zero)
				Marshal.FreeHGlobal(previous);
			outSize = width * height * 4;
			outData = Marshal.AllocHGlobal(outSize);
			unsafe
			{
				new Span<byte>((void*)outData, outSize).Clear();
			}
			Decoders[handle] = outData;
		}
		return true;
	}

	private static int ReadBigEndian(byte[] bytes, int offset)
	{
		return (bytes[offset] << 24) | (bytes[offset + 1] << 16) | (bytes[offset + 2] << 8) | bytes[offset + 3];
	}
}
