namespace SourceCode.Sync.Storage.Sql.Interfaces
{
    using System;

    /// <summary>
    /// Receives the engine's lifecycle events as Start/Stop/Failed triples, so an implementation
    /// can pair a Start with its Stop or Failed to time or trace one unit of work. No member
    /// returns a value, so callers cannot tell whether an event was recorded.
    /// </summary>
    public interface ISyncEngineRepoLogger
    {
        /// <summary>
        /// Occurs when a new Synchronization instance is Created for an environment.
        /// </summary>
        /// <param name="environmentId">Environment Id</param>
        /// <param name="connectionString">Environment connectionstring</param>
        void CreateSyncInstance(Guid environmentId, string connectionString);

        /// <summary>
        /// Occurs when processing of provider instructions for a specified environment has encountered an
        /// exception.
        /// </summary>
        /// <param name="environmentId">Identifier of the environment.</param>
        /// <param name="e">The exception that would have halted execution.</param>
        void ProcessAsyncFailed(Guid environmentId, Exception e);

        /// <summary>
        /// Occurs when processing of provider instructions for a specified environment is about to start.
        /// </summary>
        /// <param name="environmentId">Identifier of the environment.</param>
        /// <param name="instructionCount">Number of instructions(s) to process.</param>
        /// <param name="providerName">Provider type/name</param>
        /// <param name="providerInstanceName">Provider instance/name</param>
        void ProcessAsyncStart(Guid environmentId, int instructionCount, string providerName, string providerInstanceName);

        /// <summary>
        /// Occurs when processing of provider instructions for a specified environment has completed.
        /// </summary>
        /// <param name="environmentId">Identifier of the environment.</param>
        void ProcessAsyncStop(Guid environmentId);

        /// <summary>
        /// Occurs when processing a syncstate for a provider
        /// </summary>
        /// <param name="environmentId">Identifier of the environment.</param>
        /// <param name="providerName">Provider type/name</param>
        /// <param name="providerInstanceName">Provider instance/name</param>
        /// <param name="syncState">Sync State serialized (optional)</param>
        void ProcessSyncStateAsyncStart(Guid environmentId, string providerName, string providerInstanceName, string syncState);

        /// <summary>
        /// Occurs when done processing the syncstate for a provider
        /// </summary>
        /// <param name="environmentId">Identifier of the environment.</param>
        void ProcessSyncStateAsyncStop(Guid environmentId);

        /// <summary>
        /// Occurs when processing the syncstate for a provider has encountered an exception.
        /// </summary>
        /// <param name="environmentId">Identifier of the environment.</param>
        /// <param name="e">The exception that would have halted execution.</param>
        void ProcessSyncStateAsyncFailed(Guid environmentId, Exception e);

        /// <summary>
        /// Occurs when execution of the core engine has started.
        /// </summary>
        void InitializeStart();

        /// <summary>
        /// Occurs when execution of the core engine has completed.
        /// </summary>
        void InitializeStop();

        /// <summary>
        /// Occurs when an attempt to perform a work-object synchronization has started.
        /// </summary>
        void StartStart();

        /// <summary>
        /// Occurs when an attempt to perform a work-object synchronization has encountered an exception.
        /// </summary>
        /// <param name="e">The exception that would have halted execution.</param>
        void StartFailed(Exception e);

        /// <summary>
        /// Occurs when an attempt to perform a work-object synchronization has succeeded; completely.
        /// </summary>
        /// <param name="badgerLinkStatus">Indicates whether or not a connection exists to BadgerWorks.</param>
        void StartStop(bool badgerLinkStatus);

        /// <summary>
        /// Occurs when the engine has decided to run a synchronization cycle.
        /// </summary>
        void SyncStart();

        /// <summary>
        /// Occurs when the engine has finished its synchronization cycle.
        /// </summary>
        /// <param name="configuredInterval">Indicates the number of seconds until the next attempt to synchronize.</param>
        void SyncStop(int configuredInterval);

        /// <summary>
        /// Occurs when the engine has encountered an exception during synchronization.
        /// </summary>
        /// <param name="e">The specific exception that caused the failure.</param>
        void SyncFailed(Exception e);

        /// <summary>
        /// Occurs when the engine enters its inner-loop.
        /// </summary>
        void LoopStart();

        /// <summary>
        /// Occurs when the engine has reached the end of its inner-loop.
        /// </summary>
        void LoopStop();

        /// <summary>
        /// Occurs when the engine has encountered an exception during the inner-loop operations.
        /// </summary>
        /// <param name="e">The exception.</param>
        void LoopFailed(Exception e);

        /// <summary>
        /// Occurs when the engine is about to execute an operation on a generic object.
        /// </summary>
        /// <param name="environmentId">Identifier of the environment.</param>
        /// <param name="objectType">Indicates the type of object in scope.</param>
        /// <param name="operationType">Indicates the type of operation being executed.</param>
        /// <param name="args">Arbitrary string argument(s) for the operation.</param>
        void GenericStart(Guid environmentId, SyncEngineRepoLogger.GenericObjectType objectType, SyncEngineRepoLogger.GenericOperationType operationType, params object[] args);

        /// <summary>
        /// Occurs when the engine has encountered an exception during execution of an operation on a generic object.
        /// </summary>
        /// <param name="environmentId">Identifier of the environment.</param>
        /// <param name="objectType">Indicates the type of object in scope.</param>
        /// <param name="operationType">Indicates the type of operation being executed.</param>
        /// <param name="ex">The exception.</param>
        void GenericFailed(Guid environmentId, SyncEngineRepoLogger.GenericObjectType objectType, SyncEngineRepoLogger.GenericOperationType operationType, Exception ex);

        /// <summary>
        /// Occurs when the engine has completed an operation on a generic object.
        /// </summary>
        /// <param name="environmentId">Identifier of the environment.</param>
        /// <param name="objectType">Indicates the type of object in scope.</param>
        /// <param name="operationType">Indicates the type of operation being executed.</param>
        void GenericStop(Guid environmentId, SyncEngineRepoLogger.GenericObjectType objectType, SyncEngineRepoLogger.GenericOperationType operationType);

        /// <summary>
        /// Occurs when a object validation begins.
        /// </summary>
        void ValidationStart();

        /// <summary>
        /// Occurs when an object has been validated resulting in invalid.
        /// </summary>
        /// <typeparam name="T">The script type.</typeparam>
        /// <param name="dto">The transport type.</param>
        /// <param name="reason">The reason the object is invalid.</param>
        void ValidationStop<T>(T dto, string reason);

        /// <summary>
        /// Occurs when a object validation results in a validation failure.
        /// </summary>
        /// <typeparam name="T">The script type.</typeparam>
        /// <param name="dto">The transport type.</param>
        /// <param name="exceptionMessage">The validation exception message.</param>
        void ValidationFailure<T>(T dto, string exceptionMessage);

        /// <summary>
        /// Free-form informational event outside the Start/Stop/Failed pairs; infoFor names the
        /// subject the message concerns.
        /// </summary>
        void GenericInfo(string infoFor, string message);

        /// <summary>
        /// Free-form warning event; task names the step that produced it, alongside the subject in
        /// infoFor.
        /// </summary>
        void GenericWarning(string infoFor, string task, string message);
    }
}
