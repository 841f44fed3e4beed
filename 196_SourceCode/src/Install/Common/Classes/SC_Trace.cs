using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace SourceCode.Install.Common.Classes
{
	/// <summary>
	/// Static trace log shared by the whole setup process. All state is process-wide, and nothing
	/// is written until Instantiate switches the trace level from Off to Verbose.
	/// </summary>
	public class SC_Trace
	{
		#region Properties and Variables

		/// <summary>
		/// Holds every error passed to WriteError, already prefixed and formatted. ParseTrace also
		/// adds errors read back from earlier trace files.
		/// </summary>
		public static readonly List<string> LoggedErrors = new List<string>();

		public static readonly List<string> LoggedWarnings = new List<string>();

		static TraceLevel _traceLevel = TraceLevel.Off;

		public static string TraceFile;

		/// <summary>
		/// indicates there are error traces logged
		/// </summary>
		public static bool HasLoggedError { get { return LoggedErrors.Count > 0; } }

		/// <summary>
		/// indicates there are warning traces logged
		/// </summary>
		public static bool HasLoggedWarning { get { return LoggedWarnings.Count > 0; } }

		/// <summary>
		/// Indicates that the logging has been initialized
		/// </summary>
		public static bool Instantiated = false;

		/// <summary>
		/// Paths already read by ParseTrace, so parsing the same file again does not count its
		/// errors and warnings twice.
		/// </summary>
		public static List<string> ParsedTraceFiles = new List<string>();

		/// <summary>
		/// returns just the filename of the current trace file
		/// </summary>
		public static string TraceFileName { get { return Path.GetFileName(TraceFile); } }

		/// <summary>
		/// The name portion to use in the file name
		/// </summary>
		public static string NameTemplate;

		/// <summary>
		/// Log most trace messages to the console window also
		/// </summary>
		public static bool LogToConsole = false;
		#endregion Properties and Variables

		#region Public Methods

		/// <summary>
		/// Copies the trace file to the supplied directory.
		/// </summary>
		/// <param name="logDir"></param>
		public static void CopyLog(string logDir)
		{
			Write("Move log to folder: {0}", logDir);
			try
			{
				if (!string.IsNullOrEmpty(TraceFile) && File.Exists(TraceFile))
				{
					var fileName = Path.GetFileName(TraceFile);
					var newFile = Path.Combine(logDir, fileName);

					Directory.CreateDirectory(logDir);

					File.Copy(TraceFile, newFile, true);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Finds and returns the newest trace file from the setup directory
		/// </summary>
		/// <param name="setupDir"></param>
		/// <returns></returns>
		public static string FindLastTrace(string setupDir)
		{
			Write("Find last trace file for: {0}", setupDir);

			DateTime lastTimestamp = new DateTime(0);
			string result = string.Empty;

			// Only the "Log" subfolder is searched, and Directory.GetFiles throws if it is
			// missing. When no file name contains "InstallerTrace", an empty string is returned.
			foreach (string currentFile in Directory.GetFiles(Path.Combine(setupDir, "Log")))
			{
				if (currentFile.Contains("InstallerTrace"))
				{
					FileInfo fi = new FileInfo(currentFile);

					// Creation time, not the number in the name, decides which file is newest. The
					// strict comparison keeps the first of several equal times.
					if (fi.CreationTime > lastTimestamp)
					{
						lastTimestamp = fi.CreationTime;
						result = currentFile;
						Write("Found new: {0}", result);
					}
				}
			}

			Write("Newest file: {0}", result);
			return result;
		}

		/// <summary>
		/// Creates the initial log file and starts listening for messages
		/// </summary>
		public static void Instantiate()
		{
			Instantiate(string.Empty);
		}

		/// <summary>
		/// Creates the initial log file and starts listening for messages
		/// </summary>
		/// <param name="path">The filepath for the log file</param>
		/// <param name="nameTemplate">The name portion to use in the file name</param>
		public static void Instantiate(string path, string nameTemplate = "")
		{
			if (string.IsNullOrEmpty(path))
			{
				path = Path.Combine(Path.GetTempPath(), "K2 Setup Log");
			}

			string pathName = path;

			if (!Directory.Exists(pathName))
				Directory.CreateDirectory(pathName);

			_traceLevel = TraceLevel.Verbose;

			// The name is built after the directory exists, so the numbering scan sees the files
			// already there.
			TraceFile = GetFileName(pathName, nameTemplate);

			// Each call adds another listener and never removes one, so after a second call later
			// lines go to both files.
			TextWriterTraceListener myListener = new TextWriterTraceListener(TraceFile);
			Trace.Listeners.Add(myListener);
			Trace.AutoFlush = true;
			Trace.IndentSize = 3;
			myListener.TraceOutputOptions = TraceOptions.LogicalOperationStack;
			Trace.CorrelationManager.StartLogicalOperation("MainThread");

			// Headers and the logging class are set up only on the first call. Later calls still
			// open a new file and listener.
			if (!Instantiated)
			{
				// write standard log headers
				SC_Trace.Write("=================================================================");
				SC_Trace.Write(string.Empty);
				SC_Trace.Write(string.Empty);
				SC_Trace.Write(string.Empty);
				SC_Trace.Write("\t\tLegend:");
				SC_Trace.Write("\t\tTo find a warning search for the text 'Logged Warning'");
				SC_Trace.Write("\t\tTo find an error search for the text 'Logged Error'");
				SC_Trace.Write(string.Empty);
				SC_Trace.Write(string.Empty);
				SC_Trace.Write(string.Empty);
				SC_Trace.Write("=================================================================");

				Instantiated = true;

				// create new instance of the logging class
				// The logging class writes its own file in the same folder, as the listener holds TraceFile.
				SourceCode.Install.Logging.Log.Instantiate(new SourceCode.Install.Logging.InstallTrace(pathName, "", true));
			}
			else
			{
				SC_Trace.Write("Log already instantiated");
			}
		}

		/// <summary>
		/// Examines a trace file and looks for error or warning entries
		/// </summary>
		/// <param name="traceFile"></param>
		public static void ParseTrace(string traceFile)
		{
			Write("Parse trace file: {0}", traceFile);

			if (ParsedTraceFiles.Contains(traceFile))
			{
				Write("File already parsed");
				return;
			}

			foreach (string currentItem in File.ReadAllLines(traceFile))
			{
				// Legend lines contain "To find a" and also mention 'Logged Warning' and 'Logged
				// Error', so they are skipped to avoid counting them.
				if (!currentItem.Contains("To find a"))
				{
					// 17 is the length of " Logged Warning: " including its leading space, so only
					// the text after the marker is kept.
					if (currentItem.Contains("Logged Warning"))
					{
						// have a warning
						WriteWarning(currentItem.Substring(currentItem.IndexOf(" Logged Warning: ") + 17));
					}

					// 15 is the length of " Logged Error: ".
					if (currentItem.Contains("Logged Error"))
					{
						// have an error
						WriteError(currentItem.Substring(currentItem.IndexOf(" Logged Error: ") + 15));
					}
				}
			}

			// A path is recorded only after reading succeeds, so a file that threw can be parsed
			// again.
			ParsedTraceFiles.Add(traceFile);
			Write("File added to list of parsed trace files: {0}", traceFile);
			Write("Trace parse complete");
		}

		/// <summary>
		/// Sets the console font color when logging to the console
		/// </summary>
		/// <param name="color"></param>
		public static void SetConsoleColor(ConsoleColor color = ConsoleColor.Gray)
		{
			if (LogToConsole)
			{
				Console.ForegroundColor = color;
			}
		}

		/// <summary>
		/// Tracing - Warning wrapper to log warnings
		/// </summary>
		/// <param name="msg"></param>
		public static void WriteWarning(string msg, params object[] messageArgs)
		{
			SetConsoleColor(ConsoleColor.Yellow);

			// This prefix is the marker that ParseTrace and the legend's search text rely on.
			msg = "Logged Warning: " + msg;
			if (messageArgs == null || messageArgs.Length > 0) msg = FormatMessage(msg, messageArgs);
			LoggedWarnings.Add(msg);
			Write(msg);

			SetConsoleColor();
		}

		/// <summary>
		/// Tracing - Error wrapper to log errors
		/// </summary>
		/// <param name="msg"></param>
		public static void WriteError(string msg, params object[] messageArgs)
		{
			SetConsoleColor(ConsoleColor.Red);

			msg = "Logged Error: " + msg;
			if (messageArgs == null || messageArgs.Length > 0) msg = FormatMessage(msg, messageArgs);
			LoggedErrors.Add(msg);
			Write(msg);

			SetConsoleColor();
		}

		/// <summary>
		/// indexes the trace
		/// </summary>
		/// <param name="msg"></param>
		public static void WriteIndent(string msg)
		{
			// While Off, nothing is written and the indent does not change, so indent and unindent
			// stay paired.
			if (_traceLevel != TraceLevel.Off)
			{
				Write(msg);
				Trace.Indent();
			}
		}

		public static void WriteIndent(string msg, params object[] messageArgs)
		{
			WriteIndent(FormatMessage(msg, messageArgs));
		}

		/// <summary>
		/// unindexes the trace
		/// </summary>
		/// <param name="msg"></param>
		public static void WriteUnindent(string msg)
		{
			if (_traceLevel != TraceLevel.Off)
			{
				// Unindent comes first so the closing line lines up with the line that opened the
				// block.
				Trace.Unindent();
				Write(msg);
			}
		}
		public static void WriteUnindent(string msg, params object[] messageArgs)
		{
			WriteUnindent(FormatMessage(msg, messageArgs));
		}

		/// <summary>
		/// Trace wrapper
		/// </summary>
		/// <param name="msg"></param>
		public static void Write(string msg)
		{
			if (_traceLevel != TraceLevel.Off)
			{
				// Frame 1 is the direct caller. When that caller is inside SC_Trace, frame 2 is
				// used instead. Calls nested two deep inside SC_Trace, such as WriteIndent with
				// arguments, still report an SC_Trace method.
				StackTrace stackTrace = new StackTrace();
				System.Reflection.MethodBase method = stackTrace.GetFrame(1).GetMethod();
				//if the method was called from the trace class then look one level deeper to get source of log message
				if (method.DeclaringType.Equals(typeof(SC_Trace))) method = stackTrace.GetFrame(2).GetMethod();

				// The category reads "thread:indent: Type.Method", for example "1:2:
				// SharePoint.SetActions".
				Trace.WriteLine(
					string.Format("{0}:>> {1}", DateTime.Now.ToString("HH:mm:ss"), msg)
					, string.Format("{0}:{1}: {2}.{3}"
					, Thread.CurrentThread.ManagedThreadId
					, Trace.IndentLevel
					, method.DeclaringType.Name
					, method.Name)
					);

				if (LogToConsole)
				{
					Console.WriteLine(msg);
				}
			}
		}

		public static void Write(string msg, params object[] messageArgs)
		{
			Write(FormatMessage(msg, messageArgs));
		}

		#endregion Public Methods

		#region Private Methods
		private static string FormatMessage(string message, params object[] messageArgs)
		{
			// There is nothing to format.
			if (messageArgs == null || messageArgs.ToList().Any(x => x == null))
				return string.Format("Null trace received for message: {0}", message);

			return string.Format(message, messageArgs);
		}

		/// <summary>
		/// Determines the name for the next log file added to the supplied directory.
		/// Templates "InstallerTrace{yyMMdd}_{#}.log"
		/// </summary>
		/// <param name="path">The directory path for the log file</param>
		/// <returns>New log file name</returns>
		private static string GetFileName(string path, string nameTemplate = "")
		{
			if (string.IsNullOrEmpty(nameTemplate))
			{
				nameTemplate = "InstallerTrace";
			}

			// NameTemplate is set only once. A different nameTemplate on a later call is ignored.
			if (string.IsNullOrEmpty(NameTemplate))
			{
				NameTemplate = nameTemplate;
			}

			// determine the new file name
			string currentNameTemplate = string.Format("{0}{1}", NameTemplate, DateTime.Now.ToString("yyMMdd"));
			int currentFileNumber = 1;

			DirectoryInfo dirInfo = new DirectoryInfo(path);
			if (dirInfo.Exists)
			{
				// determine the highest number based on the filenames
				foreach (FileInfo fi in dirInfo.GetFiles(string.Format("{0}*.log", currentNameTemplate)))
				{
					// remove the extension from the filename
					string fileName = Path.GetFileNameWithoutExtension(fi.Name);
					// find the first underscore in the filename, if one exists
					int lastUnderscoreIdx = fileName.IndexOf('_');

					if (lastUnderscoreIdx > -1
						&& fileName.Substring(0, lastUnderscoreIdx).Equals(currentNameTemplate))
					{
						// the filename contains an underscore already, so there already is a file
						// with the name that we would've generated, so it should be incremented
						string currentNumberString = fileName.Substring(lastUnderscoreIdx + 1);
						int currentNumber = 0;

						// parse the highest file number, and incremenet it by 1
						if (Int32.TryParse(currentNumberString, out currentNumber))
						{
							// The result is the highest existing number plus one. For example,
							// files _1 and _3 give _4. Suffixes that do not parse as numbers are
							// ignored.
							if (currentFileNumber <= currentNumber)
								currentFileNumber = currentNumber + 1;
						}
					}
				}
			}

			return Path.Combine(path, String.Format("{0}_{1}.log", currentNameTemplate, currentFileNumber));
		}
		#endregion Private Methods
	}
}
