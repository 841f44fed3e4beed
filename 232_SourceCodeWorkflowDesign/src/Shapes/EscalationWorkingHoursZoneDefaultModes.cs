namespace SourceCode.Workflow.Design.Shapes
{
    /// <summary>
    /// Provides a collection of default zone modes for escalation working hours.
    /// </summary>
    public enum EscalationWorkingHoursZoneDefaultModes
    {
        /// <summary>Use the server default.</summary>
        UseServerDefault = 0,
        /// <summary>Use the user default.</summary>
        UseUserDefault = 1
    }
}
