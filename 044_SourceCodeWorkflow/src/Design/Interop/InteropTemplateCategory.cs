namespace SourceCode.Workflow.Design.Interop
{
    /// <summary>
    /// Enumeration for defining all the possible template categories for normal workflow solution development
    /// </summary>
    public enum InteropTemplateCategory
    {
        /// <summary>
        /// Placeholder value for no template - should never be used
        /// </summary>
        None = 0,

        /// <summary>
        /// Template value for a solution
        /// </summary>
        Solution = 1,

        /// <summary>
        /// Template value for a project
        /// </summary>
        Project = 2,

        /// <summary>
        /// Template value for a process
        /// </summary>
        Process = 3,

        /// <summary>
        /// Template value for a codemodule
        /// </summary>
        CodeModule = 4,

        /// <summary>
        /// Template value for an activity
        /// </summary>
        Activity = 5,

        /// <summary>
        /// Template value for an event
        /// </summary>
        Event = 6,

        /// <summary>
        /// Template value for a line
        /// </summary>
        Line = 7,

        /// <summary>
        /// Template value for a escalation.
        /// </summary>
        Escalation = 8,
    }
}
