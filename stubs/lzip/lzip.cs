// Stand-in for the native zip plug-in class lzip that ZipPack and ExtDataUpdater call, reading real
// zips through System.IO.Compression. Only the members the game calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

public static class lzip
{
	// What fstatFillSizes reports of one entry.
	public struct fileStat
	{
		public string name;
		public int nameSize;
		public long uncompSize;
		public bool isDirectory;
	}

	// An opened archive or a stat block, handed to the game as a handle.
	private static readonly Dictionary<long, object> Handles = new Dictionary<long, object>();
	private static long _lastHandle;

	private sealed class StatBlock
	{
		public byte[] nameBytes = new byte[0];
		public long uncompSize;
		public bool isDirectory;
	}

	// Opens the zip file at path; IntPtr.Zero when it can't be read as a zip.
	public static IntPtr zipArchive(string path)
	{
		try
		{
			return AddHandle(ZipFile.OpenRead(path));
		}
		catch (Exception)
		{
			return IntPtr.Zero;
		}
	}

	// Opens a zip held in unmanaged memory; the memory must outlive the archive handle.
	public static IntPtr zipArchive(string name, IntPtr data, int size)
	{
		try
		{
			return AddHandle(new ZipArchive(OpenMemory(data, size), ZipArchiveMode.Read));
		}
		catch (Exception)
		{
			return IntPtr.Zero;
		}
	}

	public static bool closeZipArchive(IntPtr zip)
	{
		var archive = RemoveHandle(zip) as ZipArchive;
		if (archive == null)
			return false;
		archive.Dispose();
		return true;
	}

	public static int zipTotalEntries(IntPtr zip)
	{
		var archive = GetHandle(zip) as ZipArchive;
		return archive == null ? 0 : archive.Entries.Count;
	}

	public static IntPtr zipFileStat()
	{
		return AddHandle(new StatBlock());
	}

	public static void freeZipFileStat(IntPtr stat)
	{
		RemoveHandle(stat);
	}

	// Fills the stat block with the entry at index.
	public static void initZipFileStat(IntPtr zip, IntPtr stat, int index)
	{
		var archive = (ZipArchive)GetHandle(zip);
		var block = (StatBlock)GetHandle(stat);
		var entry = archive.Entries[index];
		block.nameBytes = Encoding.UTF8.GetBytes(entry.FullName);
		block.uncompSize = entry.Length;
		block.isDirectory = entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\");
	}

	public static void fstatFillSizes(IntPtr stat, ref fileStat fs)
	{
		var block = (StatBlock)GetHandle(stat);
		fs.nameSize = block.nameBytes.Length;
		fs.uncompSize = block.uncompSize;
		fs.isDirectory = block.isDirectory;
	}

	// The entry's name, its first nameSize bytes decoded with encoding.
	public static string fillNameString(int nameSize, IntPtr stat, Encoding encoding)
	{
		var block = (StatBlock)GetHandle(stat);
		return encoding.GetString(block.nameBytes, 0, Math.Min(nameSize, block.nameBytes.Length));
	}

	// Reads the entry of the zip file at zipPath into buffer, which is at least the entry's size.
	public static bool entry2Buffer_no_allocate(string zipPath, string entry, byte[] buffer)
	{
		return ReadEntry(() => ZipFile.OpenRead(zipPath), entry, buffer, IntPtr.Zero, 0);
	}

	// The same from a zip held in unmanaged memory.
	public static bool entry2Buffer_no_allocate(string zipPath, string entry, byte[] buffer, IntPtr zipData, int zipSize)
	{
		return ReadEntry(() => new ZipArchive(OpenMemory(zipData, zipSize), ZipArchiveMode.Read), entry, buffer, IntPtr.Zero, 0);
	}

	// Reads the entry of the zip file at zipPath into unmanaged memory of bufferSize bytes.
	public static bool entry2Buffer_no_allocate(string zipPath, string entry, IntPtr buffer, int bufferSize)
	{
		return ReadEntry(() => ZipFile.OpenRead(zipPath), entry, null, buffer, bufferSize);
	}

	public static bool entry2Buffer_no_allocate(string zipPath, string entry, IntPtr buffer, int bufferSize, IntPtr zipData, int zipSize)
	{
		return ReadEntry(() => new ZipArchive(OpenMemory(zipData, zipSize), ZipArchiveMode.Read), entry, null, buffer, bufferSize);
	}

	// Unpacks every entry of the zip (the file at zipPath, or fileBuffer when zipPath is empty)
	// under outDir. progress[0] counts the files written. Returns 1 on success, -1 when the zip
	// can't be read and -2 when a file can't be written.
	public static int decompress_File(string zipPath, string outDir, int[] progress, byte[] fileBuffer)
	{
		ZipArchive archive;
		try
		{
			archive = string.IsNullOrEmpty(zipPath)
				? new ZipArchive(new MemoryStream(fileBuffer, false), ZipArchiveMode.Read)
				: ZipFile.OpenRead(zipPath);
		}
		catch (Exception)
		{
			return -1;
		}

		using (archive)
		{
			var root = Path.GetFullPath(outDir);
			foreach (var entry in archive.Entries)
			{
				var target = Path.Combine(root, entry.FullName);
				try
				{
					if (entry.FullName.EndsWith("/"))
					{
						Directory.CreateDirectory(target);
						continue;
					}
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					entry.ExtractToFile(target, true);
				}
				catch (InvalidDataException)
				{
					return -1;
				}
				catch (Exception)
				{
					return -2;
				}
				if (progress != null && progress.Length > 0)
					progress[0]++;
			}
		}
		return 1;
	}

	private static bool ReadEntry(Func<ZipArchive> open, string entryName, byte[] buffer, IntPtr target, int targetSize)
	{
		try
		{
			using (var archive = open())
			{
				var entry = archive.GetEntry(entryName);
				if (entry == null)
					return false;
				using (var input = entry.Open())
				{
					if (buffer != null)
						return ReadFully(input, new MemoryStream(buffer, true), buffer.Length);
					using (var output = OpenMemory(target, targetSize, true))
						return ReadFully(input, output, targetSize);
				}
			}
		}
		catch (Exception)
		{
			return false;
		}
	}

	// Copies the whole entry; it fails when the entry does not fit.
	private static bool ReadFully(Stream input, Stream output, long capacity)
	{
		var chunk = new byte[81920];
		long total = 0;
		int read;
		while ((read = input.Read(chunk, 0, chunk.Length)) > 0)
		{
			total += read;
			if (total > capacity)
				return false;
			output.Write(chunk, 0, read);
		}
		return true;
	}

	private static unsafe UnmanagedMemoryStream OpenMemory(IntPtr data, int size, bool write = false)
	{
		return write
			? new UnmanagedMemoryStream((byte*)data, size, size, FileAccess.Write)
			: new UnmanagedMemoryStream((byte*)data, size);
	}

	private static IntPtr AddHandle(object value)
	{
		lock (Handles)
		{
			var id = ++_lastHandle;
			Handles[id] = value;
			return new IntPtr(id);
		}
	}

	private static object GetHandle(IntPtr handle)
	{
		lock (Handles)
		{
			Handles.TryGetValue(handle.ToInt64(), out var value);
			return value;
		}
	}

	private static object RemoveHandle(IntPtr handle)
	{
		lock (Handles)
		{
			var id = handle.ToInt64();
			if (Handles.TryGetValue(id, out var value))
				Handles.Remove(id);
			return value;
		}
	}
}
