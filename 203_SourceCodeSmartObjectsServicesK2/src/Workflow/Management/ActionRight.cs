/*
 * Translates action rights between this service's flat shape, which carries the actioner as a type
 * name plus a name, and the workflow management API's ActionRight, which nests them in an Actioner
 * object. The single-item Convert overloads do the field mapping. The GetEnumerable overloads
 * apply them lazily to sequences in either direction, and the collection overload copies API items
 * into an ActionRights collection. Because the sequences use yield, conversion errors surface
 * while the caller enumerates, not when GetEnumerable is called.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using SourceCode.SmartObjects.Services.K2Management.Extensions;
    using SourceCode.Workflow.Management;
    using System;
    using System.Collections.Generic;

    public class ActionRight
    {
        #region Properties
        public string ActionerName { get; set; }
        public string ActionerType { get; set; }
        /// <summary>
        /// Parses ActionerType case-insensitively and does not report failure. The result is
        /// whatever TryParse leaves in the variable, which on failure is the enum's zero value.
        /// </summary>
        public SourceCode.Workflow.Management.ActionerType ActionerTypeEnum
        {
            get
            {
                SourceCode.Workflow.Management.ActionerType actionerType = SourceCode.Workflow.Management.ActionerType.None;
                Enum.TryParse(this.ActionerType, true, out actionerType);
                return actionerType;
            }
        }

        public string ActivityName { get; set; }
        public bool Denied { get; set; }
        public string EventName { get; set; }
        public bool Execute { get; set; }
        public string Name { get; set; }
        public int ProcSetID { get; set; }
        #endregion Properties

        internal static SourceCode.Workflow.Management.ActionRight Convert(ActionRight value)
        {
            // Unlike ActionerTypeEnum, an unknown or null ActionerType is rejected here rather
            // than defaulted. Numeric strings such as "1" still parse.
            if (!Enum.TryParse(value.ActionerType, true, out SourceCode.Workflow.Management.ActionerType actionerType))
            {
                throw new ArgumentOutOfRangeException(nameof(ActionerType));
            }

            var actioner = new SourceCode.Workflow.Management.Actioner
            {
                ActionerType = actionerType,
                Name = value.ActionerName
            };

            return new SourceCode.Workflow.Management.ActionRight
            {
                Actioner = actioner,
                ActivityName = value.ActivityName,
                Denied = value.Denied,
                EventName = value.EventName,
                Execute = value.Execute,
                Name = value.Name,
                ProcSetID = value.ProcSetID
            };
        }

        /// <summary>
        /// Inverse of the overload above. ActionerType becomes the enum member name, which the
        /// case-insensitive parse accepts again on the way back. Actioner must be set, since its
        /// members are read directly.
        /// </summary>
        internal static ActionRight Convert(SourceCode.Workflow.Management.ActionRight value)
        {
            return new ActionRight
            {
                ActionerType = value.Actioner.ActionerType.ToString(),
                ActionerName = value.Actioner.Name,
                ActivityName = value.ActivityName,
                Denied = value.Denied,
                EventName = value.EventName,
                Execute = value.Execute,
                Name = value.Name,
                ProcSetID = value.ProcSetID
            };
        }

        /// <summary>
        /// Adds the API items to a new ActionRights collection one by one, keeping their order. The
        /// items go in as they are, without conversion.
        /// </summary>
        internal static SourceCode.Workflow.Management.ActionRights Convert(IEnumerable<SourceCode.Workflow.Management.ActionRight> values)
        {
            var actionRights = new SourceCode.Workflow.Management.ActionRights();
            foreach (SourceCode.Workflow.Management.ActionRight item in values.EmptyIfNull())
            {
                actionRights.Add(item);
            }

            return actionRights;
        }

        internal static IEnumerable<SourceCode.Workflow.Management.ActionRight> GetEnumerable(IEnumerable<ActionRight> values)
        {
            foreach (ActionRight item in values.EmptyIfNull())
            {
                yield return Convert(item);
            }
        }

        internal static IEnumerable<ActionRight> GetEnumerable(IEnumerable<SourceCode.Workflow.Management.ActionRight> values)
        {
            foreach (SourceCode.Workflow.Management.ActionRight item in values.EmptyIfNull())
            {
                yield return Convert(item);
            }
        }
    }
}
