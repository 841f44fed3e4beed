namespace SourceCode.Forms.Runtime.Server
{
    /// <summary>
    /// The type of execution engine being used.
    /// </summary>
    internal enum ExecutionEngineType
    {
        /// <summary>
        /// Explicitly zero, so it is the default engine type.
        /// </summary>
        SO = 0,
        WF
    }
}
