/*
 * Runs external programs synchronously and finds executables on the search path. Each Run variant
 * joins its arguments into one command line, escaping them with EscapeArgument except in
 * RunNoEscape. It starts the process without the shell, blocks until the process exits, and
 * returns the exit code. FindFileOnPath searches PATH before any extra directories and returns the
 * first match as a canonical path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;

using Telvatra.Core;

namespace Telvatra.OS
{

	public class Execute
	{
		public static string EscapeArgument(string arg)
		{
			//In the case of an empty argument, we add empty quotes. 
			if (string.IsNullOrEmpty (arg))
				return "\"\"";

			//If the argument contains white space we must quote it. This has the side effect of daisy chaining quote symbols so we check first.
			bool containsWhiteSpace = arg.IndexOf(' ') >= 0;
			// Only the space character triggers quoting; tabs do not. Inside quotes, backslashes
			// are doubled and quotes escaped, so a b"c becomes "a b\"c".
			if (containsWhiteSpace)
			{
				return "\"" + arg.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
			}

			// Without spaces only quotes are escaped and backslashes stay as they are, so x\y"z
			// becomes x\y\"z.
			return arg.Replace("\"", "\\\"");		
		}

        public static string FindFileOnPath(string exeName, string[] additionalPaths = null)
        {
            string value = Environment.GetEnvironmentVariable("PATH");

            List<string> searchPaths = new List<string>(value.Split(Path.PathSeparator));

            if (additionalPaths != null)
                searchPaths.AddRange(additionalPaths);

            foreach (string path in searchPaths)
            {
                if (File.Exists(Path.Combine(path, exeName)))
                {
                    return PathUtils.GetCanonicalPath(Path.Combine(path, exeName));
                }
            }

            // When no directory holds the file, the bare name comes back unchanged.
            return exeName;
        }



		public static int Run(string cmd, params string[] args)
		{
			Process proc = new Process();
			proc.StartInfo.FileName = cmd;

			proc.StartInfo.UseShellExecute = false;

			proc.StartInfo.Arguments = string.Join(" ", new List<string>(args).Select(EscapeArgument).ToArray());
			
			proc.Start();
			proc.WaitForExit();
			
			return (int)proc.ExitCode;
		}

		public static int RunHidden(string cmd, params string[] args)
		{
			Process proc = new Process();
			proc.StartInfo.FileName = cmd;
			
			proc.StartInfo.UseShellExecute = false;

			// This is the only difference from Run: no window is created for the child process.
			proc.StartInfo.CreateNoWindow = true;

			proc.StartInfo.Arguments = string.Join(" ", new List<string>(args).Select(EscapeArgument).ToArray());

			proc.Start();
			proc.WaitForExit();
			
			return (int)proc.ExitCode;
		}
		
		public static int RunNoEscape(string cmd, params string[] args)
		{
			Process proc = new Process();
			proc.StartInfo.FileName = cmd;
			
			proc.StartInfo.UseShellExecute = false;

			// Arguments are passed verbatim, so the caller must quote any that contain spaces.
			proc.StartInfo.Arguments = string.Join(" ", args);
			
			proc.Start();
			proc.WaitForExit();
			
			return (int)proc.ExitCode;
		}

    }
}
