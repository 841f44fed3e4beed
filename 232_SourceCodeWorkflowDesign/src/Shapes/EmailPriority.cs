namespace SourceCode.Workflow.Design.Shapes
{
    /// <summary>
    /// Provides collection of email priorities.
    /// </summary>
    public enum EmailPriority
    {
        /// <summary>Normal.</summary>
        Normal = 0,
        /// <summary>Low.</summary>
        Low = 1,
        /// <summary>High.</summary>
        High = 2
    }

}
