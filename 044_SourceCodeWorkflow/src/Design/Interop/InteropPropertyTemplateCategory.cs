namespace SourceCode.Workflow.Design.Interop
{
    /// <summary>
    /// Enumeration for defining all the possible property categories for normal workflow solution development
    /// </summary>
    public enum InteropPropertyTemplateCategory
    {
        /// <summary>
        /// Placeholder value for no category - should never be used
        /// </summary>
        None = 0,

        /// <summary>
        /// Category value for an activity's general tab
        /// </summary>
        ActivityGeneral = 1,

        /// <summary>
        /// Category value for a process's data fields tab
        /// </summary>
        DataFields = 2,

        /// <summary>
        /// Category value for a slot destination rule page
        /// </summary>
        DestinationRule = 3,

        /// <summary>
        /// Category value for a destination queue's general tab
        /// </summary>
        DestQueueGeneral = 4,

        /// <summary>
        /// Category value for an activity's escalations tab
        /// </summary>
        Escalation = 5,

        /// <summary>
        /// Category value for an escalation's action tab
        /// </summary>
        EscalationAction = 6,

        /// <summary>
        /// Category value for an escalation's rule page
        /// </summary>
        EscalationRule = 7,

        /// <summary>
        /// Category value for an event's general tab
        /// </summary>
        EventGeneral = 8,

        /// <summary>
        /// Category value for an event's event item tab
        /// </summary>
        EventItem = 9,

        /// <summary>
        /// Category value for a process' exceptions tab
        /// </summary>
        Exceptions = 10,

        /// <summary>
        /// Category value for an event's export servers tab
        /// </summary>
        ExportServers = 11,

        /// <summary>
        /// Category value for any item's imports tab
        /// </summary>
        Imports = 12,

        /// <summary>
        /// Category value for a line's general tab
        /// </summary>
        LineGeneral = 13,

        /// <summary>
        /// Category value for a line's rules tab
        /// </summary>
        LineRules = 14,

        /// <summary>
        /// Category value for a codemodule's general tab
        /// </summary>
        ModuleGeneral = 15,

        /// <summary>
        /// Category value for a line's preceding rule page
        /// </summary>
        PrecedingRule = 16,

        /// <summary>
        /// Category value for a process's general tab
        /// </summary>
        ProcessGeneral = 17,

        /// <summary>
        /// Category value for a project's general tab
        /// </summary>
        ProjectGeneral = 18,

        /// <summary>
        /// Category value for any item's references tab
        /// </summary>
        References = 19,

        /// <summary>
        /// Category value for a line's start rule page
        /// </summary>
        StartRule = 20,

        /// <summary>
        /// Category value for a process' string table tab
        /// </summary>
        StringTable = 21,

        /// <summary>
        /// Category value for a line's succeeding rule page
        /// </summary>
        SucceedingRule = 22,

        /// <summary>
        /// Category value for a process' working hours tab
        /// </summary>
        WorkingHours = 23,

        /// <summary>
        /// Category value for a process' xml fields tab
        /// </summary>
        XmlFields = 24
    }
}
