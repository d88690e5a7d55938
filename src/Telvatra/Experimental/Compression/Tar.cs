/*
 * Reads and writes POSIX ustar archives over a file or a stream. A Tar is opened for reading,
 * where ExtractAll walks 512-byte headers and their data blocks into a directory. Otherwise it is
 * opened for writing, where Add and AddFiles emit a header built in PosixHeader followed by the
 * content padded to 512-byte blocks. Every header's checksum comes from PosixHeader.Checksum, and
 * an all-zero block (checksum 256) marks the end. Close, also reached through Dispose, writes the
 * two zero blocks that end an archive, so it must run once after the last Add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using Telvatra.Core;
using Telvatra.Exceptions;

namespace Telvatra.Experimental.Compression
{
  public class Tar : IDisposable
  {
    /// <summary>
    /// At most one of reader and writer is set by the constructors, and that choice selects read or
    /// write mode; both are null after Close.
    /// </summary>
    private BinaryReader reader;
    private BinaryWriter writer;

#region Posix Header

/*

struct posix_header
{                             // byte offset
  char name[100];               //   0
  char mode[8];                //   100
  char uid[8];                 //   108
  char gid[8];                 //   116
  char size[12];               //   124
  char mtime[12];              //   136
  char chksum[8];              //   148
  char typeflag;               //   156
  char linkname[100];          //   157
  char magic[6];               //   257
  char version[2];             //   263
  char uname[32];              //   265
  char gname[32];              //   297
  char devmajor[8];            //   329
  char devminor[8];            //   337
  char prefix[155];            //   345
                               //   500
};

*/

  class PosixHeader
  {
    /// <summary>
    /// Fields are read and written in declaration order and total 500 bytes, plus 12 bytes of pad,
    /// making one 512-byte block. Fresh arrays are zero, so unset bytes act as NUL terminators and
    /// padding.
    /// </summary>
    public byte[] name = new byte[100];
    public byte[] mode = new byte[8];
    public byte[] uid = new byte[8];
    public byte[] gid = new byte[8];
    public byte[] size = new byte[12];
    public byte[] mtime = new byte[12];
    public byte[] chksum = new byte[8];
    public byte typeflag;
    public byte[] linkname = new byte[100];
    public byte[] magic = new byte[6];
    public byte[] version = new byte[2];
    public byte[] uname = new byte[32];
    public byte[] gname = new byte[32];
    public byte[] devmajor = new byte[8];
    public byte[] devminor = new byte[8];
    public byte[] prefix = new byte[155];
    /// <summary>
    /// Read and written with the header, but excluded from the checksum.
    /// </summary>
    public byte[] pad = new byte[12];

    /// <summary>
    /// Copies the UTF-8 bytes to the start of dest without a terminator and relies on dest being
    /// zero-filled. Input longer than dest makes Array.Copy throw ArgumentException.
    /// </summary>
    public void AssignField(byte[] dest, string input)
    {
      var bytes = Encoding.UTF8.GetBytes(input);
      Array.Copy(bytes, dest, bytes.Length);
    }

    /// <summary>
    /// Writes v as zero-padded octal digits followed by a space and a NUL. For v = 420 and
    /// fieldSize 8, "644" is padded to fieldSize - 2 = 6 digits, "000644", then " " and "\0" make 8
    /// bytes. If the digits already fill the field, the terminators are dropped; more digits than
    /// the field holds makes Array.Copy throw.
    /// </summary>
    public void AssignFieldOctal(byte[] dest, int v, int fieldSize)
    {
      string octal = Convert.ToString(v, 8);
      while (octal.Length < fieldSize - 2)
        octal = "0" + octal;

      if (octal.Length < fieldSize)
        octal += " ";

      if (octal.Length < fieldSize)
        octal += "\0";

      var bytes = Encoding.UTF8.GetBytes(octal);
      Array.Copy(bytes, dest, bytes.Length);
    }
  
    /// <summary>
    /// Unsigned sum of every header byte except pad, counting the chksum field as eight spaces (32
    /// × 8 = 256) so the stored checksum does not affect its own value. An all-zero header
    /// therefore sums to exactly 256.
    /// </summary>
    public int Checksum()
    {
      int sum = 0;

      foreach (byte b in name) sum += b;
      foreach (byte b in mode) sum += b;
      foreach (byte b in uid) sum += b;
      foreach (byte b in gid) sum += b;
      foreach (byte b in size) sum += b;
      foreach (byte b in mtime) sum += b;
      sum += 32 * 8;
      sum += typeflag;
      foreach (byte b in linkname) sum += b;
      foreach (byte b in magic) sum += b;
      foreach (byte b in version) sum += b;
      foreach (byte b in uname) sum += b;
      foreach (byte b in gname) sum += b;
      foreach (byte b in devmajor) sum += b;
      foreach (byte b in devminor) sum += b;
      foreach (byte b in prefix) sum += b;

      return sum;
    }
  }

#endregion

    /// <summary>
    /// In-tar paths of directory entries already written by Add, checked before parent directories
    /// are written.
    /// </summary>
    private HashSet<string> directorySet = new HashSet<string>();

    /// <summary>
    /// When true, mtime is written as 0 so the output does not depend on file times or the clock.
    /// </summary>
    private bool noMtime;

    public Tar(string filename, FileMode mode, bool noMtime = false)
    {
      this.noMtime = noMtime;

      // Create, CreateNew and Truncate open for writing and Open opens for reading; any other
      // FileMode throws before a file is opened.
      if (mode == FileMode.CreateNew || mode == FileMode.Create || mode == FileMode.Truncate)
      {
        this.writer = new BinaryWriter(new FileStream(filename, mode));
      }
      else
      if (mode == FileMode.Open)
      {
        this.reader = new BinaryReader(new FileStream(filename, mode));
      }
      else
        throw new ArgumentException("Invalid file mode: " + mode.ToString());
    }

    public Tar(Stream stream, bool noMtime = false)
    {
      this.noMtime = noMtime;

      // A read-write stream is used for writing. A stream that allows neither leaves both fields
      // null, so Add and ExtractAll throw InvalidOperationException.
      if (stream.CanWrite)
      {
        this.writer = new BinaryWriter(stream);
      }
      else
      if (stream.CanRead)
      {
        this.reader = new BinaryReader(stream);
      }
    }

    public bool IsSeekable
    {
      get
      {
        // Reports false in write mode even if the stream can seek.
        if (this.reader == null)
          return false;
        return this.reader.BaseStream.CanSeek;
      }
    }

    public void Flush()
    {
      if (this.writer != null)
      {
        this.writer.Flush();
      }
    }

    // Dispose & Close

    public void Dispose()
    {
      // Lets a using block end the archive with its terminating blocks.
      this.Close();
    }

    /// <summary>
    /// Flushes and closes the underlying file/stream
    /// </summary>
    public void Close()
    {
      if (this.reader != null)
      {
        this.reader.Close();
        // Nulling the fields makes a second Close a no-op, so the terminator is written only once.
        this.reader = null;
      }

      if (this.writer != null)
      {
        // corret way of writing a Tar is to put two NULL posix blocks (1024 bytes) at the end of the stream

        byte[] nullBlock = new byte[512 * 2]; // all NULLs
        for (int i = 0; i < nullBlock.Length; ++i)
          nullBlock[i] = 0;

        // Two 512-byte zero blocks, 1024 bytes in all.
        this.writer.Write(nullBlock, 0, nullBlock.Length);

        this.writer.Close();
        this.writer = null;
      }
    }

    // Extraction

    private string CStringToString(byte[] cstr)
    {
      // Decodes up to the first NUL, or the whole array when the field is full, such as a 100-byte
      // name with no terminator.
      int pos = System.Array.FindIndex(cstr, x => x == 0);

      if (pos >= 0)
        return Encoding.UTF8.GetString(cstr, 0, pos);

      return Encoding.UTF8.GetString(cstr);
    }

    /// <summary>
    /// Returns the full destination path for an entry and rejects any that would land outside
    /// destDir, which means the current directory if null or empty. For destDir "/out", name
    /// "../etc/x" normalizes to "/etc/x", which neither equals "/out" nor starts with "/out/", so
    /// it throws. The appended separator also keeps "/out2/x" from passing. A rooted name makes
    /// Path.Combine return it unchanged, and it faces the same test. The comparison is ordinal, so
    /// case counts.
    /// </summary>
    private static string ResolveEntryPath(string destDir, string name)
    {
      string baseDir = Path.GetFullPath(string.IsNullOrEmpty(destDir) ? "." : destDir);
      string fullPath = Path.GetFullPath(Path.Combine(baseDir, name));
      string basePrefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;

      if (fullPath != baseDir && !fullPath.StartsWith(basePrefix, StringComparison.Ordinal))
        throw new Telvatra.Exceptions.InvalidDataException("Invalid tar file. entry path outside of destination directory");

      return fullPath;
    }

    public void ExtractAll(string destDir)    
    {
      // Make sure the tar was opened in read mode.
      if (this.reader == null)
        throw new InvalidOperationException("TAR not opened in read mode.");

      try
      {
        while (true)
        {
          // Reading the fields in layout order consumes one 512-byte block. Read returns short
          // counts at the end of the stream, while ReadByte for typeflag throws
          // EndOfStreamException, which ends the loop through the catch below.
          PosixHeader header = new PosixHeader();

          reader.Read(header.name, 0, header.name.Length);
          reader.Read(header.mode, 0, header.mode.Length);
          reader.Read(header.uid, 0, header.uid.Length);
          reader.Read(header.gid, 0, header.gid.Length);
          reader.Read(header.size, 0, header.size.Length);
          reader.Read(header.mtime, 0, header.mtime.Length);
          reader.Read(header.chksum, 0, header.chksum.Length);
          header.typeflag = reader.ReadByte();
          reader.Read(header.linkname, 0, header.linkname.Length);
          reader.Read(header.magic, 0, header.magic.Length);
          reader.Read(header.version, 0, header.version.Length);
          reader.Read(header.uname, 0, header.uname.Length);
          reader.Read(header.gname, 0, header.gname.Length);
          reader.Read(header.devmajor, 0, header.devmajor.Length);
          reader.Read(header.devminor, 0, header.devminor.Length);
          reader.Read(header.prefix, 0, header.prefix.Length);
          reader.Read(header.pad, 0, header.pad.Length);

          // Check if we hit a null posix block. This means the tar is done as we found the ending of the tar (which are 2 null blocks in a row)
          int sum = header.Checksum();
          // Only a block that is zero outside its chksum and pad bytes sums to 256, and a single
          // such block is enough to stop.
          if (sum == 256)
            break; // done

          // Trim strips the spaces the writer appends. A field that is not valid octal throws
          // FormatException, which is not caught here.
          if (Convert.ToInt32(this.CStringToString(header.chksum).Trim(), 8) != sum)
            throw new Telvatra.Exceptions.InvalidDataException("Invalid tar file. checksum invalid");
 
          // An entry is rejected only when the six magic bytes do not decode to exactly "ustar"
          // and the version is not "00"; passing either test lets it through.
          if (Encoding.UTF8.GetString(header.magic, 0, 6) != "ustar")
            if (header.version[0] != '0' || header.version[1] != '0')
              throw new Telvatra.Exceptions.InvalidDataException("Invalid tar file. magic and version mismatched");

          string prefix = this.CStringToString(header.prefix);
          string name = this.CStringToString(header.name);

          // With an all-zero prefix field, prefix decodes to "" and Path.Combine returns name
          // unchanged.
          if (header.prefix[0] != '\n') // i dunno why but this indicates there is no prefix
            name = Path.Combine(prefix, name);

          long size = Convert.ToInt64(this.CStringToString(header.size).Trim(), 8);
          // Resolved before anything is created, so an entry that escapes destDir throws without
          // writing.
          string entryPath = ResolveEntryPath(destDir, name);
          // Type '5' is a directory; every other type flag is extracted as a regular file.
          if (header.typeflag == '5')
          {
            Directory.CreateDirectory(entryPath);
          }
          else
          {
            string dirName = Path.GetDirectoryName(entryPath);
            if (!Directory.Exists(dirName))
              Directory.CreateDirectory(dirName);

            // Create the file, and write it's data out as its read. Should be faster than creating a file, copy a memory stream over, then close it.
            using (FileStream fs = System.IO.File.Create(entryPath))
            {
              byte[] data;
              // Reads whole 512-byte blocks but writes only the bytes still owed. A size of 1000
              // reads two blocks: the first writes 512 bytes and the second writes min(512, 488) =
              // 488, skipping its 24 padding bytes. A size of 0 reads nothing and leaves an empty
              // file.
              for (long sizeLeft = 0; sizeLeft < size; sizeLeft += 512)
              {
                data = reader.ReadBytes(512);
                int count = (int)Math.Min(512L, size - sizeLeft);
                fs.Write(data, 0, Math.Min(count, data.Length));
                // A short block means truncated data; the partial file stays on disk and the catch
                // ends extraction without an error.
                if (data.Length < 512)
                  throw new System.IO.EndOfStreamException();
              }
            }
          }
        }
      }
      catch (System.IO.EndOfStreamException)
      {
        // we hit the end of the tar file without finding the ending blocks.
      }

      // Make sure we are at the beginning of the data

      if (this.reader.BaseStream.CanSeek)
        this.reader.BaseStream.Seek(0, SeekOrigin.Begin);
    }

    // Creation

    private static long DateTimeToUnixTimestamp(DateTime time)
    {
      // Whole seconds since the Unix epoch; the cast truncates any fraction toward zero.
      return (long)(time.ToUniversalTime() - (new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc))).TotalSeconds;
    }

    /// <summary>
    /// Adds a file or directory from disk under its path relative to basePath, first writing
    /// entries for missing parent directories when addParentDirectories is true.
    /// </summary>
    public void Add(string filename, string basePath, bool addParentDirectories = true)
    {    
      // Make sure the tar was opened in write mode.
      if (this.writer == null)
        throw new InvalidOperationException("TAR not opened in write mode.");

      // The platform separator becomes '/', the separator stored inside the archive.
      string inTarPath = PathUtils.MakeRelativePath(filename, basePath).Replace(Path.DirectorySeparatorChar, '/');

      if (addParentDirectories)
      {
        // For "a/b/c.txt" the split gives three parts, and the loop visits the first two. It
        // passes PathUtils.CombinePath of the leading one, then the leading two, segments. Each
        // one not yet in directorySet is added with addParentDirectories false, and that call
        // records it.
        string[] splits = inTarPath.Split('/');

        for (int i = 0; i < splits.Length - 1; ++i)
        {
          string dir = PathUtils.CombinePath(splits.Take(i + 1).ToArray());

          if (!this.directorySet.Contains(dir) && !string.IsNullOrEmpty(dir))
            this.Add(Path.Combine(basePath, dir), basePath, false);
        }
      }

      FileInfo info = new FileInfo(filename);

      bool isDir = (info.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
      // Reparse points are skipped before any header is written.
      bool isSym = (info.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;

      if (isSym)
      {
        System.Console.WriteLine("Ignoring symlink {0} for now...", filename);
        return;
      }

      PosixHeader header = new PosixHeader();

      // ustar fits 255 UTF-8 bytes as prefix + '/' + name. Names under 100 bytes go in name
      // alone. Longer ones are split at the last slash within the first 155 characters, and the
      // part after it must fit in 100 bytes.
      var pathByteCount = Encoding.UTF8.GetByteCount(inTarPath);
      if (pathByteCount >= 256)
        throw new ArgumentException("Filename is too long.");

      if (pathByteCount < 100)
      {
        header.AssignField(header.name, inTarPath);  
      }
      else
      {
        string front = inTarPath.Substring(0, Math.Min(inTarPath.Length, 155));
        // For a 150-byte path whose last slash within the first 155 characters is at index 120,
        // the first 120 characters go to prefix and the rest to name. No slash, or a slash at
        // index 0, throws. A part after the slash longer than 100 bytes makes AssignField throw.
        int slashPos = front.LastIndexOf('/');
        if (slashPos > 0)
        {
          header.AssignField(header.prefix, inTarPath.Substring(0, slashPos));
          header.AssignField(header.name, inTarPath.Substring(slashPos + 1));
        }
        else
          throw new ArgumentException("Filename is too long.");
      }
              
      // The octal strings parse to 493 and 420, which AssignFieldOctal writes back as "000755 \0"
      // and "000644 \0".
      header.AssignFieldOctal(header.mode, Convert.ToInt32(isDir ? "0755" : "0644", 8), header.mode.Length);
      header.AssignFieldOctal(header.uid, 0, header.uid.Length);
      header.AssignFieldOctal(header.gid, 0, header.gid.Length);
      // Directories record size 0 and get no data blocks; a file's length is cast to int.
      header.AssignFieldOctal(header.size, isDir ? 0 : (int)info.Length, header.size.Length);
      header.AssignFieldOctal(header.mtime, !this.noMtime ? (int)Tar.DateTimeToUnixTimestamp(info.LastWriteTimeUtc) : 0, header.mtime.Length);
      // Defaults to a regular file; changed below for directories.
      header.typeflag = (byte)'0';

      if (isDir)
      {
        header.typeflag = (byte)'5';
        // Recording the path here keeps later parent-directory passes from writing it again.
        this.directorySet.Add(inTarPath);
      }

      if (isSym)
        header.typeflag = (byte)'2';
      
      header.AssignField(header.magic, "ustar");
      header.AssignField(header.version, "00");

      header.AssignField(header.uname, "root");
      header.AssignField(header.gname, "root");

      header.AssignFieldOctal(header.devmajor, 0, header.devmajor.Length);
      header.AssignFieldOctal(header.devminor, 0, header.devminor.Length);

      // Set last because the checksum covers every other field.
      header.AssignFieldOctal(header.chksum, header.Checksum(), header.chksum.Length);

      // write the header out
      this.writer.Write(header.name, 0, header.name.Length);
      this.writer.Write(header.mode, 0, header.mode.Length);
      this.writer.Write(header.uid, 0, header.uid.Length);
      this.writer.Write(header.gid, 0, header.gid.Length);
      this.writer.Write(header.size, 0, header.size.Length);
      this.writer.Write(header.mtime, 0, header.mtime.Length);
      this.writer.Write(header.chksum, 0, header.chksum.Length);
      this.writer.Write(header.typeflag);
      this.writer.Write(header.linkname, 0, header.linkname.Length);
      this.writer.Write(header.magic, 0, header.magic.Length);
      this.writer.Write(header.version, 0, header.version.Length);
      this.writer.Write(header.uname, 0, header.uname.Length);
      this.writer.Write(header.gname, 0, header.gname.Length);
      this.writer.Write(header.devmajor, 0, header.devmajor.Length);
      this.writer.Write(header.devminor, 0, header.devminor.Length);
      this.writer.Write(header.prefix, 0, header.prefix.Length);
      this.writer.Write(header.pad, 0, header.pad.Length);

      if (!isDir)
      {
        using (FileStream fs = System.IO.File.OpenRead(filename))
        {
          byte[] data = new byte[512];

          // The buffer is cleared after each block, so the final partial block is zero-padded to
          // 512 bytes. A 1000-byte file writes 1024 bytes of data.
          while (fs.Read(data, 0, data.Length) > 0)
          {
            this.writer.Write(data, 0, data.Length);
            Array.Clear(data, 0, data.Length);
          }
        }
      }

      // Flushed after each entry so its bytes reach the stream before the next call.
      this.writer.Flush();
    }

    /// <summary>
    /// Adds one entry from a stream under the given in-tar name, used as-is with no separator
    /// conversion, no parent directories and no directorySet update. A null stream gives a
    /// directory entry with mode 0755, type '5' and size 0. The header records stream.Length while
    /// data is read from the current position, so the stream is expected to be at its start. mtime
    /// is the current time unless noMtime is set.
    /// </summary>
    public void Add(string filename, Stream stream)
    {    
      // Make sure the tar was opened in write mode.
      if (this.writer == null)
        throw new InvalidOperationException("TAR not opened in write mode.");

      bool isSym = (stream == null);

      PosixHeader header = new PosixHeader();

      var nameByteCount = Encoding.UTF8.GetByteCount(filename);
      if (nameByteCount >= 256)
        throw new ArgumentException("Filename is too long.");

      if (nameByteCount < 100)
      {
        header.AssignField(header.name, filename);  
      }
      else
      {
        string front = filename.Substring(0, Math.Min(filename.Length, 155));
        int slashPos = front.LastIndexOf('/');
        if (slashPos > 0)
        {
          header.AssignField(header.prefix, filename.Substring(0, slashPos));
          header.AssignField(header.name, filename.Substring(slashPos + 1));
        }
        else
          throw new ArgumentException("Filename is too long.");
      }
              
      header.AssignFieldOctal(header.mode, Convert.ToInt32(!isSym ? "0644" : "0755", 8), header.mode.Length);
      header.AssignFieldOctal(header.uid, 0, header.uid.Length);
      header.AssignFieldOctal(header.gid, 0, header.gid.Length);
      header.AssignFieldOctal(header.size, !isSym ? (int)stream.Length : 0, header.size.Length);
      header.AssignFieldOctal(header.mtime, !this.noMtime ? (int)Tar.DateTimeToUnixTimestamp(DateTime.UtcNow) : 0, header.mtime.Length);
      header.typeflag = (byte)'0';

      if (isSym)
        header.typeflag = (byte)'5';
      
      header.AssignField(header.magic, "ustar");
      header.AssignField(header.version, "00");

      header.AssignField(header.uname, "root");
      header.AssignField(header.gname, "root");

      header.AssignFieldOctal(header.devmajor, 0, header.devmajor.Length);
      header.AssignFieldOctal(header.devminor, 0, header.devminor.Length);

      header.AssignFieldOctal(header.chksum, header.Checksum(), header.chksum.Length);

      // write the header out
      this.writer.Write(header.name, 0, header.name.Length);
      this.writer.Write(header.mode, 0, header.mode.Length);
      this.writer.Write(header.uid, 0, header.uid.Length);
      this.writer.Write(header.gid, 0, header.gid.Length);
      this.writer.Write(header.size, 0, header.size.Length);
      this.writer.Write(header.mtime, 0, header.mtime.Length);
      this.writer.Write(header.chksum, 0, header.chksum.Length);
      this.writer.Write(header.typeflag);
      this.writer.Write(header.linkname, 0, header.linkname.Length);
      this.writer.Write(header.magic, 0, header.magic.Length);
      this.writer.Write(header.version, 0, header.version.Length);
      this.writer.Write(header.uname, 0, header.uname.Length);
      this.writer.Write(header.gname, 0, header.gname.Length);
      this.writer.Write(header.devmajor, 0, header.devmajor.Length);
      this.writer.Write(header.devminor, 0, header.devminor.Length);
      this.writer.Write(header.prefix, 0, header.prefix.Length);
      this.writer.Write(header.pad, 0, header.pad.Length);

      if (!isSym)
      {
        byte[] data = new byte[512];

        // Same zero-padded 512-byte blocks as the file overload.
        while (stream.Read(data, 0, data.Length) > 0)
        {
          this.writer.Write(data, 0, data.Length);
          Array.Clear(data, 0, data.Length);
        }
      }

      this.writer.Flush();
    }

    /// <summary>
    /// Each file is added with its parent directories relative to baseDir; directorySet keeps
    /// shared parents from being written twice across files.
    /// </summary>
    public void AddFiles(string[] files, string baseDir)
    {
      foreach (string filename in files)
        Add(filename, baseDir, true);
    }
  }
}
