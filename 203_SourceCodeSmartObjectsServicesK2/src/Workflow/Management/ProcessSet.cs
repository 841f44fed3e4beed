/*
 * Converts library process sets into plain objects, taking the modifier and modification date from
 * the set's default process version. GetEnumerable finds that default version for each set and
 * passes it to Convert.
 */
using SourceCode.SmartObjects.Services.K2Management.Extensions;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using System.Collections.Generic;
    using System.Linq;
    using STW = SourceCode.Workflow.Management;

    public class ProcessSet
    {
        #region Properties
        public string Description { get; set; }
        public string Folder { get; set; }
        public string FullName { get; set; }
        public string ModifiedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string Name { get; set; }
        public int ProcID { get; set; }
        public int ProcSetID { get; set; }
        public string DisplayName { get; set; }
        #endregion

        #region Methods
        internal static ProcessSet Convert(STW.ProcessSet value, STW.Process defaultProcess)
        {
            var processSet = new ProcessSet
            {
                Description = value.Description,
                FullName = value.FullName,
                Name = value.Name,
                ProcID = value.ProcID,
                ProcSetID = value.ProcSetID,
                Folder = value.Folder
            };

            // Without a default process ModifiedBy stays null and ModifiedDate stays
            // DateTime.MinValue.
            if (defaultProcess != null)
            {
                processSet.ModifiedBy = defaultProcess.ExportUser;
                processSet.ModifiedDate = defaultProcess.VersionDate;
            }

            return processSet;
        }

        internal static IEnumerable<ProcessSet> GetEnumerable(IEnumerable<STW.ProcessSet> values)
        {
            // If Processes is null, the null-conditional chain gives a null default process. If
            // several versions have DefaultVersion set, the first in collection order is used.
            foreach (var instance in values.EmptyIfNull())
            {
                // Get Default Process from process set.
                var defaultProcess = instance.Processes?.Cast<STW.Process>()?.Where(i => i.DefaultVersion)?.FirstOrDefault();
                // Each set is converted lazily as the caller enumerates.
                yield return Convert(instance, defaultProcess);
            }
        }
        #endregion
    }
}
