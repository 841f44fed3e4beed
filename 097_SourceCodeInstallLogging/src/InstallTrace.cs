/*
 * Appends timestamped, caller-prefixed and indented log lines to a trace file through a buffered
 * StreamWriter. The constructor resolves the target: an existing file is appended to, and any
 * other path is treated as a folder in which a new daily numbered file is created. When a new file
 * is started and the legend is enabled, it also writes a legend and an environment header. Every
 * write goes through Write(string), which redacts unless Log.DebugLogging is on and skips logging
 * frames to find the real caller. After writing the line it counts toward a periodic flush. Finish
 * prints a summary through the static Log and closes the writer, and CopyLog flushes before
 * copying the file elsewhere.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace SourceCode.Install.Logging
{
    /// <summary>
    /// Provides functionality to enable tracing during installer execution.
    /// </summary>
    public class InstallTrace : Logging
    {
        public override event MessageLogged OnMessageLogged;

        /// <summary>
        /// Full path of the log file, chosen in the constructor either as the given existing file
        /// or as a generated unique name.
        /// </summary>
        public string TraceFile { get; set; }

        public string TraceFileName => Path.GetFileName(TraceFile);

        public string FinalDestination { get; set; }

        /// <summary>
        /// Opened in append mode with a 64 KB buffer, so lines can stay in memory until Flush runs;
        /// closed by Finish.
        /// </summary>
        StreamWriter _logWriter;

        /// <summary>
        /// Number of writes since the last flush, reset to zero by Flush.
        /// </summary>
        int _flushCounter;
        int _indentLevel;

        private int IndentLevel
        {
            get { return _indentLevel; }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }

                _indentLevel = value;
            }
        }

        /// <summary>
        /// On the sixth write since the last flush the counter exceeds 5 and the buffer is written
        /// out, so at most five lines wait in memory between automatic flushes.
        /// </summary>
        void TickFlushCounter()
        {
            _flushCounter++;

            if (_flushCounter > 5)
            {
                Flush();
            }
        }

        public void Flush()
        {
            _flushCounter = 0;
            // After Finish closes the writer its BaseStream is null, so this check skips the flush
            // rather than using a closed writer.
            if (_logWriter.BaseStream != null)
            {
                _logWriter.Flush();
            }
        }

        public override void Finish()
        {
            // Summary colors: red if any error was recorded, dark yellow if any warning was, green
            // otherwise.
            var mStatusColor = HasLoggedError ? ConsoleColor.Red : ConsoleColor.Green;
            var wStatusColor = HasLoggedWarning ? ConsoleColor.DarkYellow : ConsoleColor.Green;

            // The summary goes through the static Log, so it reaches whichever logger is
            // registered there and the console echo controlled by LogToConsole.
            Log.Write("");
            Log.Write("==================================================");
            Log.WriteImportant(string.Format("Logged warnings: {0}", LoggedWarnings.Count), wStatusColor);
            Log.WriteImportant(string.Format("Logged errors: {0}", LoggedErrors.Count), mStatusColor);
            Log.Write("");
            Log.Write(string.Format("Log location: {0}", TraceFile));
            Log.Write("==================================================");

            // Any exception from flushing or closing is swallowed; Instantiated is cleared only
            // when Close succeeds.
            try
            {
                _logWriter.Flush();
                _logWriter.Close();
                Instantiated = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// An empty path falls back to a subfolder of the user's temp folder. An existing file path
        /// sets Instantiated, which replaces the legend with a single "Log already instantiated"
        /// line.
        /// </summary>
        public InstallTrace(string path = "", string nameTemplate = "", bool showLegend = true)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Path.GetTempPath(), "CALRELIO Setup Log");
            }

            string file = path;

            if (File.Exists(file)) //path and file
            {
                TraceFile = file;
                Instantiated = true;
            }
            else //directory
            {
                if (!Directory.Exists(file))
                {
                    Directory.CreateDirectory(file);
                }

                // Reached for any path that is not an existing file; after creating the folder, a
                // new numbered file name is generated inside it.
                TraceFile = GetFileName(file, nameTemplate);
            }

            var folder = Path.GetDirectoryName(TraceFile);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // Append mode keeps earlier content when an existing file is reopened.
            _logWriter = new StreamWriter(TraceFile, true, Encoding.UTF8, 65536);

            // The legend and header are written only when a new file was generated and showLegend
            // is true.
            if (!Instantiated & showLegend)
            {
                Write("=================================================================");
                Write("");
                Write("");
                Write("");
                Write("\t\tLegend:");
                Write("\t\tTo find a warning search for the text 'Logged Warning'");
                Write("\t\tTo find an error search for the text 'Logged Error'");
                Write("");
                Write("");
                Write("");
                Write("=================================================================");
                Instantiated = true;
                Write("");
                Write(string.Format("Current User:     {0}\\{1}", Environment.UserDomainName, Environment.UserName));
                Write(string.Format("Running From:     {0}", Environment.CurrentDirectory));
                Write(string.Format("Command:          {0}", Environment.CommandLine));
                Write(string.Format("AssemblyVersion:  {0}", FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion));
                Write("");
                Write("=================================================================");

                // Flushes whichever InstallTrace is currently registered in Log; this instance
                // cannot be registered yet because its constructor has not returned.
                if (Log.Logger is InstallTrace)
                {
                    ((InstallTrace)Log.Logger).Flush();
                }
            }
            else
            {
                Write("Log already instantiated");
            }
        }

        public override void Write(string msg)
        {
            if (Disabled)
            {
                return;
            }

            int callStackLevelNum = 1;

            // With debug logging on, this file receives unredacted text, while console copies are
            // still redacted by WriteImportant and Log.WriteToConsole.
            if (!Log.DebugLogging)
            {
                msg = RedactionStore.RedactMessage(msg);
            }

            int retriesAllowed = 0;
            var caller = new System.Diagnostics.StackTrace();
            var method = caller.GetFrame(callStackLevelNum).GetMethod();
            // The frame is read before callStackLevelNum is incremented, so the first pass rereads
            // frame 1. Tracing Log.Write(msg, args) into Write(msg, args) and then here: frame 1
            // is InstallTrace, frame 2 is Log, and frame 3 is the real caller after three passes.
            // InstallTrace frames are always skipped, but Log frames are skipped only while
            // retriesAllowed is at most 2.
            while (method.DeclaringType == typeof(InstallTrace) || (method.DeclaringType == typeof(Log) && retriesAllowed <= 2))
            {
                // Override caller to skip one logging frame
                method = caller.GetFrame(callStackLevelNum++).GetMethod();

                retriesAllowed++;
            }

            // Produces lines such as "14:05:09:>> Setup.Run: Done", with two spaces per indent
            // level prepended afterwards.
            var logMsg = $"{DateTime.Now.ToString("HH:mm:ss")}:>> {method.DeclaringType.Name}.{method.Name}: {msg}";

            for (int i = 0; i < IndentLevel; i++)
            {
                logMsg = "  " + logMsg; //Keep these two spaces
            }

            // If file based logger, write to file
            if (_logWriter.BaseStream != null)
            {
                // Lines are written to the file only while the writer is still open.
                _logWriter.WriteLine(logMsg);
            }

            // LastMessage and the event receive the message without the timestamp, caller or
            // indentation.
            LastMessage = msg;
            OnMessageLogged?.Invoke(msg);

            TickFlushCounter();
        }

        public override void Write(string msg, params object[] messageArgs)
        {
            Write(FormatMessage(msg, messageArgs));
        }
        public override void WriteSpecial(string msg)
        {
            // FormatMessage with no arguments returns the text unchanged; it only adds the "Logged
            // Special" prefix here.
            Write("Logged Special: " + FormatMessage(msg));
        }

        public override void WriteSpecial(string msg, params object[] messageArgs)
        {
            WriteSpecial(FormatMessage(msg, messageArgs));
        }

        public override void WriteImportant(string msg)
        {
            var important = "!" + msg;
            // Always echoes to the console, redacted, independent of LogToConsole, and then writes
            // the same text to the file.
            System.Console.WriteLine(RedactionStore.RedactMessage(important));
            Write(important);
        }

        public override void WriteImportant(string msg, params object[] messageArgs)
        {
            WriteImportant(FormatMessage(msg, messageArgs));
        }

        public override void WriteError(string msg, params object[] messageArgs)
        {
            // The prefix is added before formatting, so placeholders in msg are still filled, and
            // LoggedErrors keeps the prefixed text.
            msg = "Logged Error: " + msg;
            LoggedErrors.Add(FormatMessage(msg, messageArgs));
            // FormatMessage replaces null arguments with "NULL" inside the array on the first
            // call, so this second call neither reports them again nor formats them differently.
            Write(FormatMessage(msg, messageArgs));
        }

        public override void WriteIndent(string msg)
        {
            Write(msg);
            IndentLevel++;
        }

        public override void WriteIndent(string msg, params object[] messageArgs)
        {
            WriteIndent(FormatMessage(msg, messageArgs));
            // WriteIndent(string) has already raised the level, so this overload raises it by two
            // in total.
            IndentLevel++;
        }

        public override void WriteUnindent(string msg)
        {
            Write(msg);
            IndentLevel--;
        }

        public override void WriteUnindent(string msg, params object[] messageArgs)
        {
            WriteUnindent(FormatMessage(msg, messageArgs));
            // WriteUnindent(string) has already lowered the level, so this overload lowers it by
            // two in total, still clamped at zero.
            IndentLevel--;
        }

        public override void WriteWarning(string msg, params object[] messageArgs)
        {
            msg = "Logged Warning: " + msg;
            // As with errors, the prefixed and formatted text is stored and then written.
            LoggedWarnings.Add(FormatMessage(msg, messageArgs));
            Write(FormatMessage(msg, messageArgs));
        }

        public override void WriteDebug(string msg, params object[] messageArgs)
        {
            msg = "DEBUG: " + msg;

            Write(FormatMessage(msg, messageArgs));
        }

        /// <summary>
        /// NameTemplate is set only on the first call, so later calls reuse the first template even
        /// if a different one is passed; an empty template becomes "InstallerTrace".
        /// </summary>
        protected string GetFileName(string path, string nameTemplate = "")
        {
            if (string.IsNullOrEmpty(nameTemplate))
            {
                nameTemplate = "InstallerTrace";
            }

            if (string.IsNullOrEmpty(this.NameTemplate))
            {
                this.NameTemplate = nameTemplate;
            }

            return GetUniqueFileName(path, this.NameTemplate);
        }

        /// <summary>
        /// Files are named template, then the current date as yyMMdd, then an underscore, a number
        /// and ".log". The number is one more than the highest existing number for today. For
        /// example, with &lt;base&gt;_1.log and &lt;base&gt;_3.log present the result is
        /// &lt;base&gt;_4.log. A missing folder, or no matching files, gives _1.
        /// </summary>
        public static string GetUniqueFileName(string path, string nameTemplate)
        {
            string maskBase = string.Format("{0}{1}", nameTemplate, DateTime.Now.ToString("yyMMdd"));

            int currentNameId = 1;

            // chart all the log files for the day
            var directoryInfo = new DirectoryInfo(path);
            if (directoryInfo.Exists)
            {
                foreach (var instance in directoryInfo.GetFiles(maskBase + "*.log"))
                {
                    string fileName = Path.GetFileNameWithoutExtension(instance.Name);

                    // Only names whose text before the first underscore equals maskBase and whose
                    // remainder parses as an integer count toward the next number.
                    int underscorePos = fileName.IndexOf('_');

                    int id;
                    if (underscorePos > -1 &&
                        fileName.Substring(0, underscorePos).Equals(maskBase) &&
                        int.TryParse(fileName.Substring(underscorePos + 1), out id))
                    {
                        if (currentNameId <= id)
                        {
                            currentNameId = id + 1;
                        }
                    }
                }
            }

            return Path.Combine(path, string.Format("{0}_{1}.log", maskBase, currentNameId));
        }

        /// <summary>
        /// Copies the log file to a new location.
        /// </summary>
        /// <param name="targetDirectory">Path to copy the log to</param>
        /// <returns>New log file path</returns>
        public string CopyLog(string targetDirectory)
        {
            Write("Move log to folder: {0}", targetDirectory);

            try
            {
                if (!string.IsNullOrEmpty(TraceFile) && File.Exists(TraceFile))
                {
                    // Flushing first makes the copy include buffered lines; the original file
                    // stays open and keeps receiving later writes.
                    Flush(); //Write out anything that hasn't been yet

                    var targetFile = Path.Combine(targetDirectory, Path.GetFileName(TraceFile));

                    Directory.CreateDirectory(targetDirectory);
                    // An existing file with the same name in the target folder is overwritten.
                    File.Copy(TraceFile, targetFile, true);

                    return targetFile;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and fall through to the empty-string return, as does a
                // missing or unset TraceFile.
                Log.Write(string.Format("Could not copy log file: {0}", ex.Message));
            }

            return string.Empty;
        }

        public override string ToString()
        {
            return LastMessage;
        }
    }
}
