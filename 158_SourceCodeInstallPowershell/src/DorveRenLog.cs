/*
 * Finds installer trace logs and outputs one of them, or the whole list, through a cmdlet.
 * ProcessRecord picks a log in the order given in its summary. GetAllLogs merges the logs from the
 * install directory's Setup\Log folder with those from a folder under the temp path. GetLogs
 * gathers each folder as a map of full path to last write time in UTC. Each map is rebuilt by
 * SortDictionaryByDate, which adds its entries oldest first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using SourceCode.Install.System;

namespace SourceCode.Install.Powershell
{
    [Cmdlet(VerbsCommon.Get, "DorveRenLog")]
    [OutputType(typeof(Package.InstallPackage))]
    public class DorveRenLog : Cmdlet
    {
        [Parameter(ValueFromPipeline = true, Position = 0), Alias("p")]
        public string LogFile { get; set; }

        [Parameter, Alias("l")]
        public SwitchParameter List { get; set; }

        [Parameter, Alias("w", "write")]
        public SwitchParameter WriteToConsole { get; set; }

        /// <summary>
        /// Priority: an explicit LogFile, then the List switch, then the current logger file, then
        /// the latest log found.
        /// </summary>
        protected override void ProcessRecord()
        {
            if (!string.IsNullOrEmpty(LogFile))
            {
                // An explicit path is wrapped and returned as an InstallLog object; WriteToConsole
                // is not applied on this path.
                WriteObject(new InstallLog(LogFile));
                return;
            }

            if (List)
            {
                // The whole path-to-time dictionary is written as one object, not as one record
                // per log.
                WriteObject(GetAllLogs());
                return;
            }

            var logFile = Logging.Log.LogFile;
            if (string.IsNullOrEmpty(logFile) || !File.Exists(logFile))
            {
                // Falls back to the most recently written log;
                // First throws when no logs are found.
                logFile = GetAllLogs().OrderByDescending(l => l.Value).First().Key;
            }

            var log = new InstallLog(logFile);
            // With WriteToConsole, the log's ToString text is emitted instead of the InstallLog
            // object.
            if (WriteToConsole)
                WriteObject(log.ToString());
            else
                WriteObject(log);
        }

        public static Dictionary<string, DateTime> GetAllLogs()
        {
            var logs = GetInstallDirLogs();
            // Temp-folder logs are added to the install directory map, and the combined map is
            // then rebuilt in write-time order.
            foreach (var log in GetTempLogs())
            {
                logs.Add(log.Key, log.Value);
            }
            return SortDictionaryByDate(logs);
        }

        public static Dictionary<string, DateTime> GetInstallDirLogs()
        {
            return GetLogs(Path.Combine(Windows.DefaultFolderPaths.InstallDir, "Setup\\Log"));
        }

        public static Dictionary<string, DateTime> GetTempLogs()
        {
            return GetLogs(Path.Combine(Path.GetTempPath(), "CALRELIO Setup Log"));
        }

        public static Dictionary<string, DateTime> GetLogs(string folder)
        {
            var logs = new Dictionary<string, DateTime>();
            // A missing folder contributes no logs.
            if (!Directory.Exists(folder))
                return logs;
            foreach (var file in Directory.GetFiles(folder, "InstallerTrace*.log"))
            {
                // UTC write times keep the ordering free of local time zone and daylight saving
                // shifts.
                logs.Add(file, new FileInfo(file).LastWriteTimeUtc);
            }
            return SortDictionaryByDate(logs);
        }

        private static Dictionary<string, DateTime> SortDictionaryByDate(Dictionary<string, DateTime> dictionary)
        {
            var sorted = new Dictionary<string, DateTime>();
            // Entries are re-added in ascending write time, so a log written at 09:00 is added
            // before one written at 10:05.
            foreach (var entry in dictionary.OrderBy(key => key.Value))
            {
                sorted.Add(entry.Key, entry.Value);
            }
            return sorted;
        }
    }
}
