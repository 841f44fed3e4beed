using System;

namespace SourceCode.Workflow.Design.Escalations
{
    /// <summary>
    /// Default modes for an escalation working hours zone.
    /// </summary>
    public enum EscalationWorkingHoursZoneDefaultModes : int
    {
        /// <summary>
        /// Use server default TimeZoneInfo.
        /// </summary>
        UseServerDefault,

        /// <summary>
        /// Use user default TimeZoneInfo.
        /// </summary>
        UseUserDefault
    }
}
