/*
 * Turns library process instances into flat records and resolves each originator's display name
 * through a user and role cache. GetEnumerable hands the same cache to Convert for every instance,
 * so all lookups during one enumeration go through one cache object. PropertyToColumnMappings
 * pairs property names of this class with column names or expressions.
 */
using SourceCode.SmartObjects.Services.K2Management.Extensions;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using System;
    using System.Collections.Generic;
    using STW = SourceCode.Workflow.Management;

    using SourceCode.SmartObjects.Services.K2Management.Model.Cache;

    public class ProcessInstanceInfo
    {
        #region "Fields"
        /// <summary>
        /// Most keys map to the same name; ProcInstID maps to [PI].[Id] and ProcessFullName to
        /// FullName, while OriginatorDisplayName and Status have no entry.
        /// </summary>
        internal static readonly IDictionary<string, string> PropertyToColumnMappings = new Dictionary<string, string>
        {
            { "Folio", "Folio" },
            { "Originator", "Originator" },
            { "ProcID", "ProcID" },
            { "ProcInstID", "[PI].[Id]" },
            { "StartDate", "StartDate" },
            { "Version", "Version" },
            { "ProcessFullName", "FullName" },
            { "ProcSetId", "ProcSetId" }
        };
        #endregion

        #region "Properties"
        public string Folio { get; set; }
        public string Originator { get; set; }
        public string OriginatorDisplayName { get; set; }
        public int ProcID { get; set; }
        public int ProcInstID { get; set; }
        public DateTime StartDate { get; set; }
        public string Status { get; set; }
        public int Version { get; set; }
        public string ProcessFullName { get; set; }
        public int ProcSetId { get; set; }
        #endregion

        #region "Methods"
        internal static ProcessInstanceInfo Convert(STW.ProcessInstance value, UserRoleManagerCache userRoleManagerCache)
        {
            // Status is the text of the enum value from GetProcessInstanceStatus, and ProcID takes
            // the executing process ID rather than a set-level ID.
            var processInstanceInfo = new ProcessInstanceInfo
            {
                Folio = value.Folio,
                Originator = value.Originator,
                StartDate = value.StartDate,
                Status = value.GetProcessInstanceStatus().ToString(),
                ProcID = value.ExecutingProcID,
                ProcInstID = value.ID,
                ProcSetId = value.ProcSetID,
                ProcessFullName = value.ProcSetFullName
            };

            // Without a Process object Version stays 0.
            if (value.Process != null)
            {
                processInstanceInfo.Version = value.Process.VersionNumber;
            }

            // Runs after the initializer so it reads the Originator just copied. The cache must be
            // non-null, since it is called unconditionally.
            processInstanceInfo.OriginatorDisplayName = userRoleManagerCache.GetUserGroupDisplayName(processInstanceInfo.Originator);

            return processInstanceInfo;
        }

        internal static IEnumerable<ProcessInstanceInfo> GetEnumerable(IEnumerable<STW.ProcessInstance> values, UserRoleManagerCache userRoleManagerCache)
        {
            foreach (var c in values.EmptyIfNull()) { yield return Convert(c, userRoleManagerCache); }
        }
        #endregion
    }
}
