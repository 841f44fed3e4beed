/*
 * Declares the session contract used by deployment clients: option flags for opening a session,
 * the side effects a package load reports, progress and mode enums, and the string keys passed to
 * GetOption and SetOption. A session holds a model and exposes package, validate, compare and
 * deploy work through Begin, End and Cancel calls, in-progress flags and observable result
 * streams.
 */
using System;
using System.Collections.Generic;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.Hosting.Server.Interfaces;
using System.IO;
using SourceCode.ComponentModel.Compare;
using SourceCode.ComponentModel.PackageItem;
using SourceCode.ComponentModel.Services;

namespace SourceCode.Deployment.Management
{
    /// <summary>
    /// Bit flags: All is 7 and leaves out IncludeDefinitions (8). A caller that also wants
    /// definitions passes All | IncludeDefinitions, which is 15.
    /// </summary>
    [Flags]
    public enum OpenSessionOptions
    {
        None = 0,
        ValidationResults = 1 << 0,
        ComparisonResults = 1 << 1,
        DeploymentResults = 1 << 2,
        IncludeDefinitions = 1 << 3,
        All = ValidationResults | ComparisonResults | DeploymentResults,
        ValidateAll = All,
        // Names of another version of the deployment client: the model, with its schema and runtime
        // items, comes with every opened session here, and dependency properties and sub items are
        // not loaded apart from it, so these ask for nothing more.
        Schema = None,
        Runtime = None,
        Model = None,
        DependencyPropertiesNotLoaded = None,
        NoDependencyProperties = None,
        NoSubItem = None
    }

    /// <summary>
    /// Bit flags: UpgradeOccurred is 3 and so carries the ModelChanged bit as well. A test for
    /// ModelChanged is therefore also true after an upgrade; Save is 4 and ValidateModel is 8.
    /// </summary>
    [Flags]
    public enum SessionLoadSideEffects
    {
        None = 0,
        ModelChanged = 1 << 0,
        UpgradeOccurred = 0 | (1<<0) | (1<<1),
        Save = 1 << 2,
        ValidateModel = 1 << 3
    }

    public enum ProgressState
    {
        NotStarted,
        Busy,
        Completed,
        Error
    }

    /// <summary>
    /// UploadResources shares Upload's value 4, so the two compare equal and cannot be told apart
    /// once stored.
    /// </summary>
    public enum SessionMode
    {
        Package,
        Validate,
        Compare,
        Deploy,
        Upload,
        Edit,
        Load,
        UploadResources = Upload
    }

    /// <summary>
    /// NoAnalyze, ExcludeAll, HaltOnError and AutoAnalyze appear both as read-only properties here
    /// and as SessionOptions keys for GetOption and SetOption.
    /// </summary>
    public interface ISession : IModelContainer, ISupportDefinition, ISupportVersioning, IModelPropertyChangeEvents
    {
        #region Properties ...

        bool AutoAnalyze { get; }
        bool ComparisonInProgress { get; }

        IComparisonResults ComparisonResults { get; }
        bool DeploymentInProgress { get; }
        IDeploymentResults DeploymentResults { get; }
        bool ExcludeAll { get; }
        bool HaltOnError { get; }
        string Name { get; }
        bool NoAnalyze { get; }
        bool PackagingInProgress { get; }
        IServiceProvider ServiceProvider { get; set; }
        FQName SessionOwner { get; }
        bool ValidationInProgress { get; }
        IValidationResults ValidationResults { get; }

        #endregion

        /// <summary>
        /// The External <see cref="IModel"/> is used to query against any other Models loaded into
        /// the <see cref="ISession"/>. One such instance is the TargetModel for solutions.
        /// </summary>
        IModel ExternalModel { get; }

        /// <summary>
        /// Triggered when any changes to the various options available on the Session
        /// </summary>
        event EventHandler OptionChangedEvent;

        /// <summary>
        /// Begin, End and Cancel members come in sets per operation. EndUpload has an overload
        /// taking an Exception, so an upload can be ended together with its failure.
        /// </summary>
        void BeginDeploy();
        void BeginPackageItems(PackageItemOptions options);
        void BeginUpload(int totalItemCount, int processedItemCount);
        void CancelCompare();
        void CancelDeploy();
        void CancelPackageItems();
        void CancelValidate();
        void ClearAllConflicts();
        void ClearAllValidationResults();
        void ClearCache();
        ComparisonResult Compare(ITypedItem item);
        DeploymentPlan CreateDeploymentPlan(string sessionName);
        void Deploy();
        bool DiscoverItems(PackageItemOptions options, out IEnumerable<ComplexType> items);
        void EndDeploy();
        PackageItemResult EndPackageItems();
        void EndUpload();
        void EndUpload(Exception e);
        void ExcludeConflict(ComparisonResult result);
        void ExcludeValidationResults(IValidationResults results);
        void ExpireItemCache(ITypedItem item);
        IEnumerable<ComplexType> GetBaseTypes();
        object GetOption(string setting);
        /// <summary>
        /// The generic overload takes a fallback that defaults to default(T), for example false for
        /// GetOption&lt;bool&gt;(SessionOptions.HaltOnError).
        /// </summary>
        T GetOption<T>(string setting, T defaultValue = default(T));
        IValidationResults GetReferenceInfo(QueryValidationOptions options);
        /// <summary>
        /// streamId is optional and defaults to null. The returned flags are SessionLoadSideEffects
        /// values, such as ModelChanged or Save.
        /// </summary>
        SessionLoadSideEffects Load(Stream packageStream, int? streamId = null);
        void OnCommitChangeChangeset(IChangesetManagerService service, IModelChangeset changeset);
        void OnRevertChangeChangeset(IChangesetManagerService service, IModelChangeset changeset);
        PackageItemResult PackageItems(PackageItemOptions options);
        void RemoveRelatedConflicts(uint itemId);
        void ResetConflict(ComparisonResult result);
        void ResolveConflict(ComparisonResult result);
        SyncState Send(SyncState state);
        void SetOption(string setting, object value);
        /// <summary>
        /// Observers can receive comparison, deployment and validation results one at a time.
        /// Disposing the returned IDisposable is the usual IObservable way to stop receiving them.
        /// </summary>
        IDisposable Subscribe(IObserver<ComparisonResult> observer);
        IDisposable Subscribe(IObserver<DeploymentResult> observer);
        IDisposable Subscribe(IObserver<ValidationResult> observer);
        void SynchroniseDeployment();
        void Synchronize();
        IValidationResults Validate(ITypedItem item);

        /// <summary>
        /// Requests the version number of the Host
        /// </summary>
        /// <returns>The version of the host (eg. 4.4562.1.0)</returns>
        Version GetHostVersion();

        IEnumerable<TypeRef> GetSPSitesForMapping(string serverURL, string rootWebURL);
    }

    /// <summary>
    /// Resolves an integer resource id to its Stream. It is internal, so only this assembly sees
    /// it.
    /// </summary>
    internal interface IStreamContainer
    {
        Stream GetResource(int id);
    }

    /// <summary>
    /// String keys for GetOption and SetOption. The documented ones hold bool values that default
    /// to false.
    /// </summary>
    public static class SessionOptions
    {
        /// <summary>
        /// Skips analyzing any resources in the model.
        /// </summary>
        /// <remarks>
        /// Type: <see cref="bool"/><br/>
        /// Default: <c>false</c>
        /// </remarks>
        public const string NoAnalyze = "NoAnalyze";
        /// <summary>
        /// Ensures that every item structure is set so that they are not included in the package.
        /// </summary>
        /// <remarks>
        /// Type: <see cref="bool"/><br/>
        /// Default: <c>false</c>
        /// </remarks>
        public const string ExcludeAll = "ExcludeAll";
        /// <summary>
        /// Stops any operation from progressing due to any error preventing progress.
        /// </summary>
        /// <remarks>
        /// Type: <see cref="bool"/><br/>
        /// Default: <c>false</c>
        /// </remarks>
        public const string HaltOnError = "HaltOnError";

        public const string ValidationMode = "ValidationMode";
        public const string SessionIsPermanent = "SessionIsPermanent";
        /// <summary>
        /// Performs an analysis of the structures within the system, ensuring that the various
        /// structures link to resources that actually exist (eg. stray Data instances with a Map,
        /// or Forms pointing to a DLL with a different key) 
        /// </summary>
        /// <remarks>
        /// Type: <see cref="bool"/><br/>
        /// Default: <c>false</c>
        /// </remarks>
        public const string AutoAnalyze = "AutoAnalyze";
        public const string SharePointAutoRemap = "SharePointAutoRemap";
        /// <summary>
        /// Internal, so code outside this assembly cannot name this key.
        /// </summary>
        internal const string DeploymentRestrictionMinVersionOnly = "DeploymentRestrictionMinVersionOnly";
        /// <summary>
        /// Specifies the intent of the deployment.
        /// </summary>
        public const string DeploymentIntent = "DeploymentIntent";
    }
}
