/*
 * Reads a zip archive that is either a file on disk or a block of unmanaged memory, through the
 * lzip plugin. Init opens the archive once and records each file entry's name and uncompressed
 * size in a case-insensitive dictionary. It also notes whether any entry is a locale file, then
 * closes the archive. The read methods use the stored size to allocate an exact buffer and extract
 * one entry by name, so entries are found only after a successful Init. The two flags make
 * repeated Init calls return the first outcome without reopening.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ObleNia.ResourceSystem
{
    public class ZipPack
    {
        /// <summary>
        /// When set, the archive is read from this memory instead of Path, and the finalizer frees
        /// it.
        /// </summary>
        protected              UnmanagedMemHolder memoryZip;
        protected              bool               zipFailed;
        protected              bool               zipInitOk;
        protected readonly     string             logPrefix = "ZipPack: ";
        /// <summary>
        /// Maps entry name to uncompressed size in bytes, ignoring case in lookups.
        /// </summary>
        readonly Dictionary<string, int> _entriesDict = new Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);

        public string Name { get; private set; }
        public string Path { get; private set; }

        public ZipPack(string path)
        {
            Name       = System.IO.Path.GetFileName(path);
            Path       = path;
            memoryZip = null;
        }

        public ZipPack(string path, UnmanagedMemHolder memory)
        {
            Name       = System.IO.Path.GetFileName(path);
            Path       = path;
            memoryZip  = memory;
        }

        ~ZipPack()
        {
            if (memoryZip != null)
            {
                memoryZip.Free();
            }
        }

        public bool HasLocale { get; private set; }

        public bool Init()
        {
            if (zipFailed)
                return false;
            if (zipInitOk)
                return true;
            // The pack is marked failed before any work, so every early return leaves it failed
            // and later calls return false without retrying. Only the end of the method clears the
            // flag.
            zipFailed = true;

            var zipPtr  = IntPtr.Zero;

            // The file path is used only when no memory is held. Memory is used only with a
            // non-empty Name.
            if (memoryZip == null && !string.IsNullOrEmpty(Path)) //from file
            {
                if (!File.Exists(Path))
                {
                    Debug.LogErrorFormat(logPrefix + "Can't find zip archive at path: '{0}'!", Path);
                    return false;
                }

                zipPtr = lzip.zipArchive(Path);

                if (zipPtr == System.IntPtr.Zero)
                {
                    Debug.LogErrorFormat(logPrefix + "Can't open zip archive at path: '{0}'!", Path);
                    return false;
                }
            }
            else if (memoryZip != null && !string.IsNullOrEmpty(Name))
            {
                zipPtr = lzip.zipArchive(Name, memoryZip.Handle, memoryZip.Size);

                if (zipPtr == IntPtr.Zero)
                {
                    Debug.LogErrorFormat(logPrefix + "Can't open zip archive with name: '{0}' from raw bytes!", Name);
                    return false;
                }
            }

            // Reached when neither source applied, for example with no memory and an empty Path.
            if (zipPtr == System.IntPtr.Zero)
            {
                Debug.LogErrorFormat(logPrefix + "Can't open zip archive! Path and bytes variables are NULL!!!");
                return false;
            }

            var fileStat   = lzip.zipFileStat();
            var entriesNum = lzip.zipTotalEntries(zipPtr);

            if (fileStat == System.IntPtr.Zero)
            {
                Debug.LogErrorFormat(logPrefix + "Can't get lzip.zipFileStat struct!");
                lzip.closeZipArchive(zipPtr);
                return false;
            }

            var stat = new lzip.fileStat();
            for (var i = 0 ; i < entriesNum ; ++i)
            {
                lzip.initZipFileStat(zipPtr, fileStat, i);
                lzip.fstatFillSizes(fileStat, ref stat);
                // Entry names are decoded as ASCII.
                stat.name = lzip.fillNameString(stat.nameSize, fileStat, System.Text.Encoding.ASCII);
                if (stat.isDirectory)
                    continue;
                if (!HasLocale)
                {
                    // Becomes true once any file entry's name contains "_locale_" and stays true.
                    HasLocale = stat.name.Contains("_locale_");
                }

                // Names differing only in case map to the same key, and Dictionary.Add throws on a
                // repeated key.
                _entriesDict.Add(stat.name, (int)stat.uncompSize);
            }

            lzip.freeZipFileStat(fileStat);

            if (!lzip.closeZipArchive(zipPtr))
            {
                Debug.LogErrorFormat("ZipPack: Can't close archive '{0}'!", Name);
            }

            zipFailed = false;
            zipInitOk = true;

            return true;
        }

        public IEnumerable<string> EntriesNames
        {
            get { return _entriesDict.Keys; }
        }

        public bool HasEntryName(string entryName)
        {
            return _entriesDict.ContainsKey(entryName);
        }
        
        /// <summary>
        /// Returns null for an unknown name or a failed read. A zero-size entry gives an empty
        /// array without touching the archive.
        /// </summary>
        public byte[] TryGetEntryData(string entryName)
        {
            if (!_entriesDict.TryGetValue(entryName, out var uncompSize))
            {
                return null;
            }

            if (uncompSize == 0)
            {
                return new byte[0];
            }

            var bytes = new byte[uncompSize];
            if (memoryZip != null)
            {
                // For memory-backed packs, Path serves only as the archive's name alongside the
                // memory handle and size.
                if (lzip.entry2Buffer_no_allocate(Path, entryName, bytes, memoryZip.Handle, memoryZip.Size))
                {
                    return bytes;
                }
            }
            else
            {
                if (lzip.entry2Buffer_no_allocate(Path, entryName, bytes))
                {
                    return bytes;
                }
            }

            Debug.LogErrorFormat("Can't load entry '{0}' from zip pack '{1}'", entryName, Path);

            return null;
        }
        
        /// <summary>
        /// Extracts into newly allocated unmanaged memory of the entry's exact size. Unlike
        /// TryGetEntryData, a zero-size entry returns null here.
        /// </summary>
        public UnmanagedMemHolder TryGetEntryDataPtr(string entryName)
        {
            if (!_entriesDict.TryGetValue(entryName, out var uncompSize))
            {
                return null;
            }

            if (uncompSize == 0)
            {
                return null;
            }

            var bytes = UnmanagedMemHolder.Alloc(uncompSize);
            
            if (memoryZip != null)
            {
                if (lzip.entry2Buffer_no_allocate(Path, entryName, bytes.Handle, bytes.Size, memoryZip.Handle, memoryZip.Size))
                {
                    return bytes;
                }
            }
            else
            {
                if (lzip.entry2Buffer_no_allocate(Path, entryName, bytes.Handle, bytes.Size))
                {
                    return bytes;
                }
            }

            Debug.LogErrorFormat("Can't load entry '{0}' from zip pack '{1}'", entryName, Path);

            return null;
        }

        public string TryGetEntryString(string entryName)
        {
            var data = TryGetEntryData(entryName);

            if (data == null)
            {
                return null;
            }

            using (var stream = new MemoryStream(data))
            {
                using (var reader = new StreamReader(stream, System.Text.Encoding.ASCII))
                {
                    // The whole entry is decoded as ASCII.
                    var text = reader.ReadToEnd();
                    return text;
                }
            }
        }

        public List<string> TryGetEntryStrings(string entryName)
        {
            var data = TryGetEntryData(entryName);

            if (data == null)
            {
                return null;
            }

            using (var stream = new MemoryStream(data))
            {
                using (var reader = new StreamReader(stream, System.Text.Encoding.ASCII))
                {
                    var lines  = new List<string>();
                    while (true)
                    {
                        var line = reader.ReadLine();
                        // Empty lines are skipped. ReadLine returns null only at the end of the
                        // data, which ends the loop.
                        if (line == string.Empty)
                            continue;
                        if (line == null)
                            break;
                        lines.Add(line);
                    }

                    return lines;
                }
            }
        }
    }
}
