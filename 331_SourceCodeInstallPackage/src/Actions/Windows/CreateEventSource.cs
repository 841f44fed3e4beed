/*
 * Registers an event log source under a named log and can set that log's maximum size in
 * kilobytes. A new source is created, given a first informational entry, and then sized. For a
 * source that already exists, the log can only be enlarged, never shrunk. Any exception, including
 * the case where no log matches LogName, is logged as a warning and returns false.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Actions.Windows
{
    public class CreateEventSource : ActionBase
    {
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {   new TargetParameter("SourceName"),
            new TargetParameter("LogName"),
            new TargetParameter("MaximumKilobytes"),
            };

        public override bool Execute(Target target)
        {
            string eventSource = target.GetValue(TargetParameters["SourceName"]);
            string eventLogName = target.GetValue(TargetParameters["LogName"]);

            // 512 is only a starting value. If MaximumKilobytes is absent it is never used. If it
            // is present, TryParse overwrites it, with 0 on a failed parse, and
            // specifiedMaxKiloBytes stays false.
            int maxKiloBytes = 512;
            bool specifiedMaxKiloBytes = false;

            // Presence is tested on the target's own Parameters, not on this action's parameter
            // list.
            if (target.Parameters.ContainsKey("MaximumKilobytes"))
            {
                specifiedMaxKiloBytes = Int32.TryParse(target.GetValue(TargetParameters["MaximumKilobytes"]), out maxKiloBytes);
            }

            bool retval;

            try
            {
                if (!EventLog.SourceExists(eventSource))
                {
                    EventLog.CreateEventSource(eventSource, eventLogName);

                    // Waits two seconds after creating the source before the first entry is
                    // written to it.
                    Thread.Sleep(2000);
                    EventLog.WriteEntry(eventSource, string.Format("Binding EventLog Source {0}", eventSource), EventLogEntryType.Information);

                    if (specifiedMaxKiloBytes)
                    {
                        // First throws when no log is named LogName, and that exception lands in
                        // the catch below.
                        EventLog.GetEventLogs().First(x => x.Log == eventLogName).MaximumKilobytes = maxKiloBytes;
                    }
                }
                else
                {
                    Log.Write(string.Format("Event source {0} already exists", eventSource));
                    // Example: a log already at 1024 KB stays unchanged when 512 is requested, and
                    // is set to 2048 when 2048 is requested.
                    if (specifiedMaxKiloBytes && EventLog.GetEventLogs().First(x => x.Log == eventLogName).MaximumKilobytes < maxKiloBytes)
                    {
                        EventLog.GetEventLogs().First(x => x.Log == eventLogName).MaximumKilobytes = maxKiloBytes;
                        Log.Write(string.Format("Event source {0} MaximumKilobytes set to {1}", eventSource, maxKiloBytes));
                    }
                }
                retval = true;
            }
            catch (Exception ex)
            {
                Log.WriteWarning(string.Format("Could not create event source {0}", ex));
                retval = false;
            }

            return retval;
        }
    }
}
