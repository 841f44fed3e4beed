namespace SourceCode.Threading
{
    /// <summary>
    /// Specifies how an operation is executed.
    /// </summary>
    public enum OperationSyncOption
    {
        /// <summary>
        /// The operation runs synchronously.
        /// </summary>
        Sync = 0,

        /// <summary>
        /// The operation runs asynchronously.
        /// </summary>
        Async = 1,
        Synchronous = Sync,
        WaitForResult = Sync,
        Block = Sync,
        Asynchronous = Async,
        NoWait = Async
    }
}
