namespace SourceCode.Forms.Runtime.Server
{
    /// <summary>
    /// The result type for the execution.
    /// </summary>
    internal enum ResultType
    {
        /// <summary>
        /// Execution was successful, all targets were processed.
        /// </summary>
        Success = 0,

        /// <summary>
        /// Execution was not successful, none or few targets were processed.
        /// </summary>
        Failure,

        /// <summary>
        /// Execution has an unresolved error in an action or condition.
        /// </summary>
        Error,

        /// <summary>
        /// The engine should continue executing the next action, tipically after a condition check.
        /// </summary>
        Continue
    }
}
