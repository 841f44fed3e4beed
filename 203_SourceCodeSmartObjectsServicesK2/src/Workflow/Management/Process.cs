/*
 * Builds a flat view of a library process version, copying identity and version fields and
 * tallying its instances by status. Convert walks the instance collection once and increments one
 * counter per recognised status, and GetEnumerable applies Convert lazily to a sequence.
 */
using SourceCode.SmartObjects.Services.K2Management.Extensions;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using System;
    using System.Collections.Generic;
    using STW = SourceCode.Workflow.Management;

    public class Process
    {
        #region Properties
        public bool DefaultVersion { get; set; }
        public string FullName { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public int ProcessInstancesActive { get; set; }
        public int ProcessInstancesInError { get; set; }
        public int ProcessInstancesRunning { get; set; }
        public int ProcessInstancesStopped { get; set; }
        public int ProcID { get; set; }
        public int Version { get; set; }
        public string DisplayName { get; set; }
        #endregion

        #region Methods
        internal static Process Convert(STW.Process value)
        {
            var process = new Process
            {
                DefaultVersion = value.DefaultVersion,
                ModifiedBy = value.ExportUser,
                ModifiedDate = value.VersionDate,
                ProcID = value.ProcID,
                Version = value.VersionNumber,
                FullName = value.FullName
            };

            // With no instance collection the four counters stay at zero.
            if (value.Instances != null)
            {
                // Elements are typed object and cast to ProcessInstance, so an element of another
                // type ends the conversion with an InvalidCastException.
                foreach (object instance in value.Instances)
                {
                    var status = ((STW.ProcessInstance)instance).GetProcessInstanceStatus();
                    // A status outside the four cases is not counted anywhere, so the counters can
                    // sum to less than the number of instances; for example Active, Active, Error
                    // gives Active 2, InError 1, Running 0, Stopped 0.
                    switch (status)
                    {
                        case STW.ProcessInstanceStatus.Active:
                            process.ProcessInstancesActive++;
                            break;
                        case STW.ProcessInstanceStatus.Error:
                            process.ProcessInstancesInError++;
                            break;
                        case STW.ProcessInstanceStatus.Running:
                            process.ProcessInstancesRunning++;
                            break;
                        case STW.ProcessInstanceStatus.Stopped:
                            process.ProcessInstancesStopped++;
                            break;
                    }
                }
            }

            return process;
        }

        internal static IEnumerable<Process> GetEnumerable(IEnumerable<STW.Process> values)
        {
            // Lazy: each process is converted, and its instances counted, only when the caller
            // reaches it.
            foreach (var c in values.EmptyIfNull()) { yield return Convert(c); }
        }
        #endregion
    }
}
