/*
 * Registers a control assembly with the host server by running an external command-line utility.
 * It runs once per target and release version, unless the stored checksum differs. Execute checks
 * the run record in the database, runs the inherited Install step and starts the host service
 * through a lazily built StartService action. It then builds a REGISTER argument string and hands
 * it to InvokeControlUtil. InvokeControlUtil is also called by the cache-clearing action; it runs
 * one utility process at a time under a static lock, picks a writable folder for the executable,
 * and collects stdout and stderr into static buffers filled by the two event handlers. The run is
 * recorded in the database only when the utility exits with code zero and writes nothing to
 * stderr.
 */
extern alias release;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SourceCode.Install.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Package.Actions.Windows;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Actions
{
    using VersionData = release::SourceCode.Install.Release.VersionData;

    public class ControlUtil : InstallFile, ISpecialVariableStorage
    {
        /// <summary>
        /// Execute passes this condition to the database run check, and it defaults to
        /// RunCondition.Once.
        /// </summary>
        [ActionProperty(true, DefaultValue = RunCondition.Once)]
        public override RunCondition Run { get; set; }

        /// <summary>
        /// The output buffers are static, so this lock keeps two overlapping utility runs from
        /// writing into the same buffers.
        /// </summary>
        private static readonly object Sync = new object();
        private static StringBuilder _errorOutput;
        private static StringBuilder _standardOutput;

        /// <summary>
        /// ConnectionString defaults to a bracketed variable token. Destination and AssemblyName
        /// are joined by GetAssemblyPath. SupportFilePaths and ConnectionString become arguments of
        /// the REGISTER command.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("ConnectionString", true) { DefaultValue = "[K2HOSTCONNECTIONSTRING]", DesiredvalueType = DesiredValueType.K2ConnectionString, Required = true},
            new TargetParameter("Destination", true) { DesiredvalueType = DesiredValueType.Folder, Required = true},
            new TargetParameter("ReplaceWith", true)  { Required = true, DefaultValue = "Label" },
            new TargetParameter("SupportFilePaths", true) { Required = true },
            new TargetParameter("ControlTypeName", true) { Required = true },
            new TargetParameter("AssemblyName", true) { Required = true, DesiredvalueType = DesiredValueType.File }
        };

        /// <summary>
        /// Always reports success without calling the utility, so removing a target leaves the
        /// control registered.
        /// </summary>
        public override bool Uninstall(ITarget target)
        {
            return true;
        }

        /// <summary>
        /// Example: Destination "C:\Bin" and AssemblyName "Ctl.dll" give "C:\Bin\Ctl.dll".
        /// </summary>
        private string GetAssemblyPath(Target t)
        {
            return Path.Combine(t.GetValue(TargetParameters["Destination"]), t.GetValue(TargetParameters["AssemblyName"]));
        }

        public override bool Execute(ITarget target)
        {
            // Run records live in the host server database, whose connection string comes from the
            // StartService action's variables rather than from this target's ConnectionString
            // parameter.
            string connectionString = StartService.ActionVariables["[HOSTSERVERCONNECTIONSTRING]"].Value;
            // The id joins the target id and the latest release's internal version, so a new
            // release version yields a new id and the target runs again. Example: target "Reg" and
            // version "5.1" give "Reg 5.1".
            string checkId = $"{target.ID} {VersionData.LatestRelease.InternalVersion}";
            // When a record exists, the CRC decides the outcome: equal means skip with success,
            // and different means fall through and register again.
            if (ActionHelper.CheckDbIfTargetHasRun(checkId, connectionString, Run))
            {
                if (ActionHelper.CheckIfCurrentTargetMatchesCrc(checkId, connectionString, Crc))
                {
                    Log.Write("Target has run and last run matches current CRC, skipping");
                    return true;
                }
                Log.Write("Target has run but the last run does not match current CRC, re-running");
            }

            Log.Write("Controlutil: Start register.. ");
            // The inherited Install step runs before the cast check below, so it also runs for a
            // target that then throws.
            Install(target, this);

            Target t = target as Target;
            if (t == null)
            {
                // This throw is outside the try, so it reaches the caller instead of being logged
                // as a utility error.
                throw new Exception("Invalid target provided");
            }

            bool success = false;
            try
            {
                Log.Write("Invoke SourceCode SmartForms SDK Command-Line Utility");

                // Registration needs the host service running. If StartService.Execute reports
                // failure, the utility is never called and success stays false.
                if (StartHostService())
                {
                    success = RegisterControl(
                        GetAssemblyPath(t),
                        t.GetValue(TargetParameters["SupportFilePaths"]),
                        t.GetValue(TargetParameters["ConnectionString"]));
                }
                else
                {
                    Log.Write("Server was not started, cannot register control.");
                }

                if (success)
                {
                    Log.Write("Utility complete, no errors found.");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from starting the service or from registering are logged and become a
                // false result instead of propagating.
                Log.WriteError("Utility error: {0}", ex.ToString());
            }

            // Only a successful run is recorded, so a failed target has no new record and is
            // attempted again on the next run.
            if (success)
            {
                // write the ActionId and Crc to the database
                ActionHelper.UpdateDbForTarget(StartService.ActionVariables["[HOSTSERVERCONNECTIONSTRING]"].Value, checkId, Crc);
            }

            Log.Write("Completed.  Revert console binding.");
            return success;
        }

        /// <summary>
        /// Builds a DEREGISTER command with every value in quotes; the port is written as a plain
        /// number inside its quotes.
        /// </summary>
        private static bool Deregister(string controlTypeName, string assemblyPath, string host, uint port, string replaceWith)
        {
            Log.Write("Start ");
            bool result = InvokeControlUtil($"DEREGISTER -CONTROL:\"{controlTypeName}\" -ASSEMBLY:\"{assemblyPath}\" -HOST:\"{host}\" -PORT:\"{port}\" -REPLACEWITH:\"{replaceWith}\"");
            Log.Write("End ");
            return result;
        }

        private static bool RegisterControl(string assemblyPath, string supportFilePaths, string connectionString)
        {
            Log.Write("Start ");

            // The {1} placeholder is appended only when support paths are given; otherwise
            // string.Format ignores the supportFilePaths argument. Trim removes the trailing space
            // left when nothing is appended. Example: no support paths gives REGISTER
            // -ASSEMBLY:"a.dll" -CONNSTR:"cs".
            string argument = "REGISTER -ASSEMBLY:\"{0}\" -CONNSTR:\"{2}\" ";
            if (!string.IsNullOrEmpty(supportFilePaths))
            {
                argument += "-SUPPORT-ASSEMBLIES:\"{1}\"";
            }
            argument = argument.Trim();

            bool result = InvokeControlUtil(string.Format(argument, assemblyPath, supportFilePaths, connectionString));
            Log.Write("End ");
            return result;
        }


        /// <summary>
        /// Returns the bare executable name when the current directory is writable. Otherwise it
        /// returns a path inside a new temp subfolder that holds copies of the executable, its
        /// config file and one dependency assembly.
        /// </summary>
        private static string GetControlUtilLocation()
        {
            string result = "controlutil.exe";

            // CU requires a set of folder structures to be able to run.
            string tempFolderName = Guid.NewGuid().ToString();
            try
            {
                // First detect if CU in current folder is writable.
                using (File.Create(tempFolderName))
                {
                    Log.Write("File can be created in local folder.");
                }
                IOHelper.DeleteFile(tempFolderName);
                Log.Write("Current dir is writeable using default.");
            }
            catch (Exception)
            {
                Log.Write("Current dir is not writeable using %temp%.");
                string tempCU = Path.Combine(Path.GetTempPath(), "CU_" + tempFolderName);

                // The copy sources are relative paths, so they are read from the current
                // directory. The config copy is named after the executable plus ".config", the
                // name a .NET program looks for next to itself.
                result = Path.Combine(tempCU, result);

                // So copy relevant files in temp folder.
                IOHelper.CopyFile("Telerik.Web.UI.dll", Path.Combine(tempCU, @"Telerik.Web.UI.dll"));
                IOHelper.CopyFile("controlutil.exe", result);
                IOHelper.CopyFile("controlutil.exe.config", result + ".config");
            }
            return result;
        }

        /// <summary>
        /// Returns true only when the process exits within
        /// Settings.LongProcessTimeOutInMilliseconds with exit code zero and writes no error text.
        /// A timeout, a nonzero code, any stderr line or an exception gives false.
        /// </summary>
        internal static bool InvokeControlUtil(string args)
        {

            lock (Sync)
            {

                Log.WriteIndent("Start invoking controlutil.exe");
                // Masks the connection-string argument before logging by replacing everything
                // between its quotes with three asterisks.
                Log.Write("Args: {0}", args == null ? null : Regex.Replace(args, "-CONNSTR:\"[^\"]*\"", "-CONNSTR:\"***\""));
                bool success = false;

                // Locate CU.
                string executable = GetControlUtilLocation();

                Log.Write($"Using controlutil in location: {executable}");
                try
                {
                    // The async readers below need redirected output with UseShellExecute off. The
                    // working directory is the executable's folder, so a temp copy runs beside its
                    // copied files.
                    ProcessStartInfo start = new ProcessStartInfo(executable)
                    {
                        WorkingDirectory = Path.GetDirectoryName(executable),
                        Arguments = args,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        UseShellExecute = false,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        CreateNoWindow = true
                    };

                    // New buffers for each run, created under the lock, so each run logs only its
                    // own output.
                    _errorOutput = new StringBuilder();
                    _standardOutput = new StringBuilder();
                    Process p = new Process { StartInfo = start };
                    p.OutputDataReceived += OnOutputLine;
                    p.ErrorDataReceived += OnErrorLine;
                    // Handlers are attached before Start, and reading begins after it; Process
                    // requires this order for asynchronous reads.
                    p.Start();
                    p.BeginOutputReadLine();
                    p.BeginErrorReadLine();

                    // On timeout the process is killed and its exit code is never read, so success
                    // stays false.
                    if (p.WaitForExit(Settings.LongProcessTimeOutInMilliseconds))
                    {
                        // The parameterless wait returns once the async readers have reached end of stream.
                        p.WaitForExit();
                        int exitCode = p.ExitCode;
                        Log.Write("Exit code: {0}", exitCode);
                        success = exitCode == 0;
                    }
                    else
                    {
                        Log.Write("Process timeout, terminating...");
                        try
                        {
                            p.Kill();
                        }
                        catch (Exception ex)
                        {
                            Log.Write("Failed to terminate process: {0}", ex.ToString());
                        }

                    }

                    Log.Write("Output: {0}", _standardOutput.ToString());
                    string error = _errorOutput.ToString();
                    // Any non-empty stderr text marks failure, even when the exit code was zero.
                    if (!string.IsNullOrEmpty(error))
                    {
                        Log.WriteError("Error from controlutil output: {0}", error);
                        success = false;
                    }
                    else
                    {
                        Log.Write("No error output.");
                    }
                    p.Close();
                }
                catch (Exception ex)
                {
                    success = false;
                    Log.WriteError("Exception running control util: {0}", ex.ToString());
                }
                Log.WriteUnindent("End, result: {0}", success);
                return success;
            }
        }

        /// <summary>
        /// Skips null and empty lines; a null line signals the end of the stream.
        /// </summary>
        private static void OnErrorLine(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                _errorOutput.AppendLine(e.Data);
            }
        }

        /// <summary>
        /// Unlike the error handler, a null line still appends a newline, so the end-of-stream
        /// event adds one trailing blank line to the logged output.
        /// </summary>
        private static void OnOutputLine(object sender, DataReceivedEventArgs e)
        {
            if (e.Data == null)
            {
                _standardOutput.AppendLine();
            }
            else
            {
                _standardOutput.AppendLine(e.Data);
            }
        }

        private StartService _startService;

        /// <summary>
        /// Built on first use with a single placeholder target whose Action points back at this
        /// same StartService, so Execute can be handed that target. Later calls reuse the instance.
        /// </summary>
        private StartService StartService
        {
            get
            {
                if (_startService == null)
                {
                    _startService = new StartService();
                    _startService.Targets = new List<Target> { new Target("x", "[SERVICE_NAME]") };
                    _startService.Targets.First().Action = _startService;
                }
                return _startService;
            }
        }

        private bool StartHostService()
        {
            return StartService.Execute(StartService.Targets.First());
        }

        /// <summary>
        /// Passes the same variable collection on to the inner StartService, so both actions see
        /// the same values.
        /// </summary>
        public override void UpdateVariables(VariableCollection variables)
        {
            base.UpdateVariables(variables);
            StartService.UpdateVariables(variables);
        }

        /// <summary>
        /// Returns StartService's special variables followed by its ordinary variables; AddRange
        /// keeps any duplicates.
        /// </summary>
        public List<string> GetSpecialVariables()
        {
            Log.Write("Controlutil special variables");
            List<string> list = StartService.GetSpecialVariables();
            list.AddRange(StartService.GetVariables());
            return list;
        }

        public ControlUtil()
        {
        }
    }
}
