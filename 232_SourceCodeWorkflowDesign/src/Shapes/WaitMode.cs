namespace SourceCode.Workflow.Design.Shapes
{
    /// <summary>Constants for how the system should wait for split paths in a split step.</summary>
    public enum WaitMode
    {
        /// <summary>No wait</summary>
        None = 0,
        /// <summary>Wait for all.</summary>
        All = 1,
        /// <summary>Wait for first.</summary>
        First = 2,
        LastItemOnly,
        MoveToNext,
        WaitForActivityNumber
    }
}
