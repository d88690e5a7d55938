/*
 * Computes SHA-1 digests of files, formats them as hex, and keeps a per-path record of file add
 * and delete events for printing. For a file whose extension is in the text list, carriage-return
 * bytes are dropped before hashing. A file with CRLF line endings therefore hashes the same as its
 * LF copy, while all other files are hashed byte for byte. FileOperationResult stores one status
 * letter per path, and each later event for that path overwrites it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography;

namespace Telvatra
{
    namespace Tools
	{
	    public class HashUtil
	    {
	        /// <summary>
	        /// Matching is exact and case-sensitive, so a file ending in .CS is hashed as binary.
	        /// </summary>
	        static readonly String[] textExtensions = {".c", ".cpp", ".cc", ".cxx", ".m", ".mm", ".h", ".hxx", ".hpp", ".dsp", ".dsw", ".sh", ".txt", ".pl", ".py", ".meta", ".cs", ".rb", ".php", ".plist", ".pbxproj", ".lua", ".gitignore", ".gradle", ".java", ".xml", ".js", ".pro", ".properties", ".modulemap"};
		
	        public static byte[] ComputeWeakSHA1ForTextFile(string filename)
	        {
	            string fileExtension = Path.GetExtension(filename);
	            if (!textExtensions.Contains(fileExtension)) // Not a text file
	            {
	                using (System.Security.Cryptography.SHA1 sha1 = System.Security.Cryptography.SHA1.Create())
	                {
	                    using (FileStream stream = File.OpenRead(filename))
	                    {
	                        return sha1.ComputeHash(stream);
	                    }
	                }
	            }
	            else
	            {
	                const int bufferSize = 8192;
	                var buffer = new byte[bufferSize];

	                using (var stream = File.OpenRead(filename))
	                {
	                    using (var sha1 = System.Security.Cryptography.SHA1.Create())
	                    {
	                        int bytesRead = 0;
	                        while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
	                        {
	                            // Filtering each buffer separately is enough because a carriage
	                            // return is a single byte and can't be split across reads. For
	                            // example, the bytes a, CR, LF, b are hashed as a, LF, b.
	                            byte[] filteredBytes = buffer.Take(bytesRead).Where(x => x != 13).ToArray();
	                            sha1.TransformBlock(filteredBytes, 0, filteredBytes.Length, filteredBytes, 0);
	                        }
	                        // A zero-length final block completes the hash so sha1.Hash can be
	                        // read; all data was already fed in the loop.
	                        sha1.TransformFinalBlock(new byte[1], 0, 0);

	                        return sha1.Hash;
	                    }
	                }
	            }
	        }
			
			public static string HashToString(byte[] array)
	        {
				string strHash = String.Empty;
				
				for (int i = 0; i < array.Length; i++)
				{
					// Each byte becomes two lowercase hex digits, so {0x0A, 0xFF} gives "0aff"; an
					// empty array gives an empty string.
					strHash += String.Format("{0:x2}", array[i]);
				}
				
				return strHash;
	        }
		}

        public class UnrecognizedOptionException : Exception
        {
            public UnrecognizedOptionException()
            {
            }

            public UnrecognizedOptionException(string message)
            : base(message)
            {
            }
        }

        public class FileOperationResult
        {
            /// <summary>
            /// Keys are paths after separator conversion. Values are 'A' for a first add, 'U' for
            /// an add of a path already present, and 'D' for a delete. The last event wins.
            /// </summary>
            private Dictionary<string, char> fileLog = new Dictionary<string, char>();

            public void LogAddFile(string path)
            {
                path = Core.PathUtils.ConvertPathSeparatorToUnix(path);
                if (fileLog.ContainsKey(path))
                {
                    // A path that was deleted and then added again also lands here because its key
                    // remains, so add, delete, add leaves 'U'.
                    fileLog[path] = 'U';
                }
                else
                {
                    fileLog[path] = 'A';
                }
            }

            public void LogDeleteFile(string path)
            {
                path = Core.PathUtils.ConvertPathSeparatorToUnix(path);
                fileLog[path] = 'D';
            }

            public void PrintResults()
            {
                foreach (var item in fileLog)
                {
                    Console.WriteLine(" {0} {1}", item.Value, item.Key);
                }
            }
        }
	}
}
