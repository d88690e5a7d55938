/*
 * Stores structured log records on disk and sends them in batches to a search server, alongside
 * thin wrappers over Unity's Debug log. RemoteLogger.Log serializes each record to JSON, encrypts
 * it with AES under the configured key, and appends it as one base64 line to a file in the
 * persistent data folder. A background thread from Start wakes every SendIntervalSecs, or when
 * signalled, and calls Flush. Flush renames that file to an in-transit file, decodes each line,
 * and sends the batch through SearchServer.CreateIndices, writing it back when no connection could
 * be made. The mutex object serializes appends to the log file with its rename. TelvatraLogger
 * formats with string.Format only when arguments are given.
 */
using System;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;


using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Telvatra
{
	namespace Logging
	{
		public class RemoteLogger
		{
			public class InitOptions
			{
				public string EndPoint;
				public byte[] EncryptionKey;
				public string IndexPrefix;
                /// <summary>
                /// The thread waits SendIntervalSecs * 1000 milliseconds, so the default of 60
                /// gives 60000.
                /// </summary>
                public int SendIntervalSecs = 60;
			}

			private InitOptions options;
			static byte[] encryptionKey = 
				{ 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
				  0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
			private object mutex = new object();
			private string logFile = System.IO.Path.Combine(Application.persistentDataPath, "data4.txt");
			private string inTransitLogFile = System.IO.Path.Combine(Application.persistentDataPath, "data4t.txt");
			private Telvatra.Analytics.SearchServer searchServer;
			private Thread thread;
			private bool quitFlag;
			/// <summary>
			/// Created signalled, so the thread's first wait returns at once and a flush runs as
			/// soon as Start is called.
			/// </summary>
			private System.Threading.AutoResetEvent waitEvent;

			public RemoteLogger(InitOptions options)
			{
                waitEvent = new System.Threading.AutoResetEvent(true);

				this.options = options;
				// Flush decrypts with this same key, so it must not change between writing records
				// and sending them.
				if (this.options.EncryptionKey == null)
					this.options.EncryptionKey = RemoteLogger.encryptionKey;

				this.searchServer = Telvatra.Analytics.SearchServer.Create(this.options.EndPoint);
				this.searchServer.SetOption("prefix", options.IndexPrefix);
			}

			//! The developers should explicitly call Stop(), but if they don't, we do our best to clean up the remote logging thread. 
			~RemoteLogger()
			{
				// Stop joins the thread, so finalization blocks until the last flush has finished.
				Stop();
			}


			public void Start()
			{
				// A second Start while the thread exists does nothing, so there is at most one
				// logger thread per instance.
				if (this.thread == null)
				{
					this.quitFlag = false;
					this.thread = new System.Threading.Thread(this.LoggerThread);
					this.thread.IsBackground = true;
					this.thread.Start();
				}
			}

			public void Stop()
			{
				if (this.thread != null)
				{
					this.quitFlag = true;
					// Setting the event wakes the thread early. It then runs one more Flush before
					// it sees quitFlag, so pending records are sent on Stop.
					this.waitEvent.Set();
					this.thread.Join();
					this.thread = null;
				}
			}

			private void LoggerThread()
			{

				while (!this.quitFlag)
				{
					// The wait ends on timeout or signal, and Flush follows either way. Exceptions
					// from Flush are caught and logged, so one failure doesn't end the loop.
					this.waitEvent.WaitOne(options.SendIntervalSecs * 1000);
					try
					{
						Flush();
					}
					catch (System.Exception e)
					{
						UnityEngine.Debug.LogError("Unhandled exception on the remote logger thread: " + e.Message);
					}
				}
			}

			//! Log method that decorates the object with the device id etc (server side), and submits it to the remote logger. 
			public void Log(Dictionary<string, object> data = null)
			{
                // The record is still written even if the thread isn't running, so it waits on
                // disk until a later Flush sends it.
                if (this.thread == null)
                    UnityEngine.Debug.LogError("Tried to call Log(), but RemoteLogger is not running. Be sure to call Start() first."); 

				lock (this.mutex)
				{
					// FileMode.Append creates the file if it is absent. The lock keeps this append
					// from racing Flush renaming the same file.
					using (StreamWriter writer = new StreamWriter(new FileStream(this.logFile, FileMode.Append)))
					{
						writer.WriteLine(System.Convert.ToBase64String(Telvatra.Cryptography.EncryptUtils.EncryptAES(System.Text.Encoding.UTF8.GetBytes(Telvatra.Web.Json.Serialize(data)), this.options.EncryptionKey)));
					}
				}
			}

			public void Flush()
			{
				// Locking this keeps the thread's flush and a direct Flush call from both moving
				// and reading the in-transit file.
				lock (this)
				{
					//If there is no log file then there is nothing to do. 
					if (!System.IO.File.Exists(this.logFile))
					{
						// Only the main log is checked, so a leftover in-transit file isn't sent
						// until a new record has been logged.
						return;
					}

					//See if there is an in transit log. 
					lock (this.mutex)
					{
						// A leftover in-transit file from an earlier flush is sent first, and the
						// main log waits for the next flush. Otherwise the main log is renamed, so
						// the next Log call starts a fresh file.
						if (!System.IO.File.Exists(this.inTransitLogFile))
						{
							System.IO.File.Move(this.logFile, this.inTransitLogFile);
						}
					}

					//Delete the in transit log file. 
					string[] lines = System.IO.File.ReadAllLines(this.inTransitLogFile);
					// The file is gone before sending, so records survive a failed send only
					// through the write-back in the callback below.
					System.IO.File.Delete(this.inTransitLogFile);

					List<Dictionary<string,object>> dataList = new List<Dictionary<string,object>>();
					foreach (string line in lines)
					{
						try
						{
							var data = (Dictionary<string,object>)Web.Json.Deserialize(System.Text.Encoding.UTF8.GetString(Cryptography.EncryptUtils.DecryptAES (System.Convert.FromBase64String(line), this.options.EncryptionKey)));
							dataList.Add(data);
						}
						catch (System.Exception e)
						{
							// A line that fails to decode is logged and skipped, so the rest of
							// the batch is still sent.
							UnityEngine.Debug.LogError ("Bad data deserialized from remote logging: " + e.Message);
						}
					}

					//Store on the remote server, in a callback check for a connection and store again if we couldn't connect. 
					this.searchServer.CreateIndices(dataList.ToArray(), 
					                                delegate (Analytics.SearchServer.Response response) 
					                                {
														// Only connect failures, timeouts and
														// name-resolution failures put the batch back in the
														// log file for the next flush. Any other error,
														// including a non-web exception, drops the batch.
														if (response.ErrorOccured)
														{
															if (response.Exception is System.Net.WebException)
															{
																System.Net.WebException webException = ((System.Net.WebException)response.Exception);
																switch (webException.Status)
																{
																	case System.Net.WebExceptionStatus.ConnectFailure:
																	case System.Net.WebExceptionStatus.Timeout:
																	case System.Net.WebExceptionStatus.NameResolutionFailure:
																		lock (this.mutex)
																		{
																			// Holding the same mutex as Log keeps these
																			// re-queued lines from interleaving with new records
																			// or with the rename in Flush.
																			using (StreamWriter writer = new StreamWriter(new FileStream(this.logFile, FileMode.Append)))
																			{
																				foreach (Dictionary<string, object> line in dataList)
																					writer.WriteLine(System.Convert.ToBase64String(Telvatra.Cryptography.EncryptUtils.EncryptAES(System.Text.Encoding.UTF8.GetBytes(Telvatra.Web.Json.Serialize(line)), this.options.EncryptionKey)));
																			}
																		}
																		break;
																}
															}
														}
					                                });
				}
			}
			}
	}

	namespace Logging		
	{
		/// <summary>
		/// With the Conditional attributes, calls and their argument expressions are compiled out
		/// unless TELVATRA_LOGGING or UNITY_EDITOR is defined.
		/// </summary>
		public class TelvatraLogger
		{
			[Conditional("TELVATRA_LOGGING")]
			[Conditional("UNITY_EDITOR")]
			public static void Log(string channel, string message, 
			                       params object[] parameters)
			{
				string formatted = message;
				// Formatting only when arguments are present lets literal braces pass through, so
				// "{x}" with no arguments is logged as {x}.
				if(parameters.Length > 0)
					formatted = string.Format (message, parameters);
			
				Debug.Log (formatted);
			}

			[Conditional("TELVATRA_LOGGING")]
			[Conditional("UNITY_EDITOR")]
			public static void Log(UnityEngine.Object context, string channel, string message, 
			                       params object[] parameters)
			{
				string formatted = message;
				if(parameters.Length > 0)
					formatted = string.Format (message, parameters);
			
				Debug.Log (formatted, context);
			}

			[Conditional("TELVATRA_LOGGING")]
			[Conditional("UNITY_EDITOR")]
			public static void Info(string message, params object[] parameters)
			{
				string formatted = message;
				if(parameters.Length > 0)
					formatted = string.Format(message, parameters);
				
				Debug.Log(formatted);
			}

			[Conditional("TELVATRA_LOGGING")]
			[Conditional("UNITY_EDITOR")]			
			public static void Info(UnityEngine.Object context, string message, params object[] parameters)
			{
				string formatted = message;
				if(parameters.Length > 0)
					formatted = string.Format(message, parameters);
				
				Debug.Log(formatted, context);
			}

			[Conditional("TELVATRA_LOGGING")]
			[Conditional("UNITY_EDITOR")]
			public static void Warning(string message, params object[] parameters)
			{
				string formatted = message;
				if(parameters.Length > 0)
					formatted = string.Format(message, parameters);

				Debug.LogWarning(formatted);
			}

			[Conditional("TELVATRA_LOGGING")]
			[Conditional("UNITY_EDITOR")]
			public static void Warning(UnityEngine.Object context, string message, params object[] parameters)
			{
				string formatted = message;
				if (parameters.Length > 0)
					formatted = string.Format(message, parameters);

				Debug.LogWarning(formatted, context);
			}

			[Conditional("TELVATRA_LOGGING")]
			[Conditional("UNITY_EDITOR")]
			public static void Error(string message, params object[] parameters)
			{
				string formatted = message;
				if(parameters.Length > 0)
					formatted = string.Format(message, parameters);
				
				Debug.LogError(formatted);
			}

			[Conditional("TELVATRA_LOGGING")]
			[Conditional("UNITY_EDITOR")]
			public static void Error(UnityEngine.Object context, string message, params object[] parameters)
			{
				string formatted = message;
				if (parameters.Length > 0)
					formatted = string.Format(message, parameters);

				Debug.LogError(formatted, context);
			}

			[Conditional("TELVATRA_LOGGING")]
			[Conditional("UNITY_EDITOR")]
			public static void Assert(bool condition, string message, params object[] parameters)
			{
				string formatted = message;
				if (parameters.Length > 0)
					formatted = string.Format(message, parameters);

				Debug.Assert (condition, formatted);
			}

			[Conditional("TELVATRA_LOGGING")]
			[Conditional("UNITY_EDITOR")]
			public static void Assert(UnityEngine.Object context, bool condition, string message, params object[] parameters)
			{
				string formatted = message;
				if (parameters.Length > 0)
					formatted = string.Format(message, parameters);

				Debug.Assert (condition, formatted, context);
			}

			/// <summary>
			/// Without the Conditional attributes, both Exception overloads are always compiled in
			/// and always log.
			/// </summary>
			public static void Exception(System.Exception e)
			{
				Debug.LogException (e);
			}

			public static void Exception(UnityEngine.Object context, System.Exception e)
			{
				Debug.LogException (e, context);
			}

			/// <summary>
			/// A FIXME is a task that must be fixed by a specific date.  If the date arrives in the editor, this call will throw an exception and crash the editor.
			/// </summary>
			/// <param name="expire">Expire.</param>
			/// <param name="message">Message.</param>
			/// <param name="parameters">Parameters.</param>
			[Conditional("TELVATRA_LOGGING")]
			[Conditional("UNITY_EDITOR")]
			public static void FixMe(DateTime expire, string message, params object[] parameters)
			{
				DateTime now = DateTime.Now;
				// Once the local clock reaches expire, the call throws InvalidProgramException;
				// before that, it does nothing.
				if (now >= expire)
					throw new System.InvalidProgramException(string.Format("FIXME: " + message + " (This FIXME expired on {0}, you must fix this to proceed.", expire));
			}

		}


	}
}
