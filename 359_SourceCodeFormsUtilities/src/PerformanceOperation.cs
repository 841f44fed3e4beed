namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// The operations that performance is measured for.
    /// </summary>
    public enum PerformanceOperation
    {
        /// <summary>
        /// Add new operations after 2 so existing integer values stay the same.
        /// </summary>
        RuntimeWebClientInitialize = 0,
        RuntimeSmartObjectExecution = 1,
        DesignerAppStudioAJAXCall = 2
    }
}
