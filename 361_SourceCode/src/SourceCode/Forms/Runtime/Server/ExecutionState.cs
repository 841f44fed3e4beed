namespace SourceCode.Forms.Runtime.Server
{
    /// <summary>
    /// The state of the execution context.
    /// </summary>
    internal enum ExecutionState
    {
        /// <summary>
        /// The context is performing an action.
        /// </summary>
        Action,

        /// <summary>
        /// The context is performing a condition.
        /// </summary>
        Condition
    }
}
