/*
 * Runs the server side of a deployment session: it builds or loads a model of typed items,
 * compares and validates them against the target, packages requested items with their
 * dependencies, and deploys them in a planned order. Most per-item work goes to runtime services
 * looked up by item reference and a HandlesTypeFlags value (Query, Compare, Validate,
 * DeploymentOrchestration), while collators found during planning get PreDeploy and PostDeploy
 * calls around the per-item deploys. InitializeRuntimeServices fills RuntimeServices, the
 * base-type cache and the default host version, which the lookups elsewhere in the class depend
 * on. Deployment and packaging run through delegates started with BeginInvoke; the matching End
 * methods and Dispose block on the stored IAsyncResult. Comparison, validation and deployment
 * results are shared collections guarded by ComparisonSync, ValidationSync and DeploymentSync, and
 * progress is reported through three ProgressResult objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Originators;
using SourceCode.ComponentModel.Services;
using SourceCode.ComponentModel.Support;
using SourceCode.Data.SmartObjects.Client;
using SourceCode.Deployment.Management;
using SourceCode.Deployment.Runtime.Extensibility;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Runtime.Services;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.SecureStore.Client;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.Utilities;

namespace SourceCode.Deployment.Runtime
{
    /// <summary>
    /// Session implementation that answers item queries, comparison, validation, packaging and
    /// deployment by delegating to the runtime and collation services given to
    /// InitializeRuntimeServices.
    /// </summary>
    internal class ServerSession : Session
    {
        /// <summary>
        /// Both constructors bind this to AsyncDeploy so BeginDeploy can start it with BeginInvoke
        /// and EndDeploy can collect its result with EndInvoke on the same delegate instance;
        /// Dispose nulls it.
        /// </summary>
        private Func<IDeploymentResults> _deployFunction;
        /// <summary>
        /// Bound to AsyncPackageItems; the returned tuple carries the discovered items and the
        /// packaging result so EndPackageItems can hand back either or both.
        /// </summary>
        private Func<PackageItemOptions, Tuple<IEnumerable<ComplexType>, PackageItemResult>> _packageFunction;
        /// <summary>
        /// Container supplied to InitializeRuntimeServices; its catalog parts and export
        /// definitions are read for base-type metadata, and Dispose swaps it out with
        /// Interlocked.Exchange so it is disposed at most once.
        /// </summary>
        private CompositionContainer _container;
        /// <summary>
        /// Non-null from BeginDeploy until EndDeploy finishes; EndDeploy and Dispose wait on its
        /// handle when the asynchronous call has not completed.
        /// </summary>
        private IAsyncResult _deploymentAsyncResult;
        /// <summary>
        /// Non-null from BeginPackageItems until EndPackageItems finishes; Dispose waits on it so
        /// packaging cannot run against fields that Dispose is about to null.
        /// </summary>
        private IAsyncResult _packageAsyncResult;
        /// <summary>
        /// Collators keyed by their runtime type handle, so one instance per collator class is kept
        /// and a later lookup of the same class replaces the earlier one. It is filled as a side
        /// effect of service lookup in CreateDeploymentPlan, which is why AsyncDeploy builds the
        /// plan before calling PreDeploy and PostDeploy on these values.
        /// </summary>
        private Dictionary<RuntimeTypeHandle, IDeploymentCollator> _collators = new Dictionary<RuntimeTypeHandle, IDeploymentCollator>();
        /// <summary>
        /// Assigned on the first InitializeRuntimeServices call only; later calls leave it
        /// unchanged. Nearly every lookup in this class goes through it.
        /// </summary>
        internal RuntimeServiceCollection RuntimeServices { get; private set; }

        /// <summary>
        /// Replaced on every InitializeRuntimeServices call that passes a non-null collection; used
        /// only to find collators for deployment orchestration.
        /// </summary>
        internal CollationServiceCollection CollationServices { get; private set; }
        /// <summary>
        /// Parsed from the non-empty CoreVersion property of the environment settings during
        /// initialization. When set, GetHostVersion returns it directly, and serializable items
        /// fetched or packaged without a HostVersion are stamped with it.
        /// </summary>
        private Version _defaultHostVersion;
        /// <summary>
        /// Work stack for package discovery, recreated at the start of every OnDiscoverItems call.
        /// Its name set also records every item ever pushed, which GetDependencies uses to avoid
        /// revisiting items.
        /// </summary>
        private TypedItemBaseStack _recursionPreventionStack;
        /// <summary>
        /// Name and namespace pairs already considered by GetDependencies in the current discovery
        /// run; a reference is expanded at most once per run because HashSet.Add returns false for
        /// a repeat.
        /// </summary>
        private HashSet<Tuple<string, string>> _referencesChecked;
        /// <summary>
        /// Never-expiring cache of base types built in InitializeRuntimeServices; it is excluded
        /// when Load builds the external reference model and serves as the context for model
        /// validation during packaging.
        /// </summary>
        private CachedQueryContext _baseTypeContext;

        public int SessionID { get; internal set; }

        public SessionMode SessionMode { get; internal set; }

        public bool DeploymentLoggingEnabled { get; internal set; }

        /// <summary>
        /// Progress of the current packaging run; AsyncPackageItems resets it to 0/0 and
        /// GetDependencies raises its total per dependency found.
        /// </summary>
        internal ProgressResult PackageProgress = new ProgressResult();
        /// <summary>
        /// Progress of the current deployment; DoDeployment sets its total to the number of plan
        /// items that have a deployment service.
        /// </summary>
        internal ProgressResult DeploymentProgress = new ProgressResult();
        /// <summary>
        /// Progress of an upload, driven by BeginUpload and the EndUpload overloads.
        /// </summary>
        internal ProgressResult UploadProgress = new ProgressResult();

        /// <summary>
        /// Creates a session with a new, empty model named after the session.
        /// </summary>
        internal ServerSession(IServiceProvider provider, string name, FQName owner)
            : base(provider, name, owner)
        {
            // An empty string is passed as the model's third argument.
            this.Model = SourceCode.ComponentModel.Model.Create(this, name, String.Empty);
            this._deployFunction = this.AsyncDeploy;
            this._packageFunction = this.AsyncPackageItems;
        }
        /// <summary>
        /// Creates a session whose model is read from an exported package stream. Unlike Load, this
        /// path does not check the package version, run upgraders or register the model with the
        /// session manager.
        /// </summary>
        internal ServerSession(IServiceProvider provider, string name, FQName owner, Stream packageStream) : base(provider, name, owner)
        {
            this._deployFunction = this.AsyncDeploy;
            this._packageFunction = this.AsyncPackageItems;
            // The stream is validated before Model.Load parses it.
            ValidatePackageStream(packageStream);
            this.Model = SourceCode.ComponentModel.Model.Load(packageStream, this);
        }
        /// <summary>
        /// Disposes the session while holding the monitor on this instance, so Close is serialized
        /// with any other code that locks the session object.
        /// </summary>
        internal void Close()
        {
            lock(this)
            {
                this.Dispose();
            }
        }
        /// <summary>
        /// Waits for any unfinished deployment or packaging call before disposing anything, because
        /// AsyncDeploy and AsyncPackageItems use the container, progress objects and service
        /// collections that are released here. The second block drops references even when
        /// disposing is false, but disposes objects only when it is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // WaitOne blocks indefinitely; a deployment that never completes keeps Dispose
                // waiting here.
                if (this._deploymentAsyncResult != null && !this._deploymentAsyncResult.IsCompleted)
                    this._deploymentAsyncResult.AsyncWaitHandle.WaitOne();
                if (this._packageAsyncResult != null && !this._packageAsyncResult.IsCompleted)
                    this._packageAsyncResult.AsyncWaitHandle.WaitOne();
                // Exchange reads and clears the field in one atomic step, so two concurrent
                // Dispose calls cannot both dispose the container.
                CompositionContainer container = Interlocked.Exchange(ref this._container, null);
                if (container != null)
                {
                    container.Dispose();
                }
                // Null checks are needed because Dispose may run a second time after these fields
                // have already been set to null below.
                if (this._collators != null)
                {
                    this._collators.Clear();
                }
                if (this.PackageProgress != null)
                {
                    this.PackageProgress.Reset();
                }
                if (this.DeploymentProgress != null)
                {
                    this.DeploymentProgress.Reset();
                }
                if (this.UploadProgress != null)
                {
                    this.UploadProgress.Reset();
                }
                if (this._baseTypeContext != null)
                {
                    this._baseTypeContext.Dispose();
                }
                if (this.RuntimeServices != null)
                {
                    this.RuntimeServices.Dispose();
                }
            }
            // Clearing references here, outside the disposing branch, also lets the finalization
            // path release them without calling Dispose on other objects.
            this._collators = null;
            this._baseTypeContext = null;
            this._deployFunction = null;
            this._packageFunction = null;
            this._defaultHostVersion = null;
            this.PackageProgress = null;
            this.DeploymentProgress = null;
            this.UploadProgress = null;
            this.RuntimeServices = null;
            this.CollationServices = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs every upgrader registered for each complex type's reference and returns true if any
        /// of them reported a change. The member list is copied with ToList first so an upgrader
        /// can alter Model.Members without breaking the enumeration. The options carry
        /// _defaultHostVersion, which is null until InitializeRuntimeServices has read the
        /// environment settings. Load turns a true result into the Save and ValidateModel side
        /// effects.
        /// </summary>
        private bool UpgradeModel()
        {
            bool modified = false;
            foreach (var complexType in this.Model.Members.OfType<ComplexType>().ToList())
            {
                var reference = complexType.GetReference();
                foreach (var upgrader in this.RuntimeServices.SupportingTypedItemRef(reference, HandlesTypeFlags.Query).OfType<IUpgradeableRuntimeService>())
                {
                    var options = UpgradeItemOptions.CreateUpgrade(complexType, this._defaultHostVersion);
                    // The bitwise OR keeps the flag true once any upgrader returns true; each
                    // later upgrader still runs because |= does not short-circuit.
                    modified |= upgrader.Upgrade(options);
                }
            }
            return modified;
        }
        /// <summary>
        /// Load a previously exported package.
        /// </summary>
        /// <param name="packageStream">Zip file stream</param>
        /// <param name="resourceId"></param>
        /// <returns>SessionLoadSideEffects flags for extra desired behaviors to apply during client orchestration.</returns>
        public override SessionLoadSideEffects Load(Stream packageStream, int? resourceId)
        {
            // The resource id is required even when SessionMode includes Load and the id is never
            // used.
            if (!resourceId.HasValue)
                throw new ArgumentNullException(nameof(resourceId));

            // The session manager is required; without it the load cannot open a session context
            // or register the deployment.
            var manager = this.GetService<ISessionManager>();
            if (manager == null)
            {
                throw new InvalidOperationException(Runtime.Resources.SessionManagerNotFound);
            }

            var result = SessionLoadSideEffects.None;
            // The session context stays open across parsing, version checking, upgrading and
            // registration, and is disposed before the external reference model is built.
            using (var context = manager.GetSessionContext(this.Name))
            {

                this.ValidatePackageStream(packageStream);
                this.Model = SourceCode.ComponentModel.Model.Load(packageStream, this);
                // The version check runs before UpgradeModel, so a package whose item versions the
                // host does not support is rejected before any upgrader touches it.
                this.ValidatePackageVersion();

                // Upgrades are reported as side effects instead of being saved here; the caller
                // decides to persist and revalidate the model.
                if (this.UpgradeModel())
                    result |= SessionLoadSideEffects.Save | SessionLoadSideEffects.ValidateModel;

                // Only a session whose mode lacks the Load flag registers a deployment and its
                // model items with the manager; a Load-mode session just reads the package into
                // memory.
                if (!this.SessionMode.HasFlag(SessionMode.Load))
                {
                    manager.StartDeployment(this.Name, resourceId.Value);
                    manager.CreateModelItems(this.Name, this.Model);
                }
            }

            // Need to refresh the cache completely after loading the package so that references may be resolved
            // Expensive and RAM inefficient but no way around it... pretty much everything is reference based.
            //
            // Exclude references to the BaseTypes context since there is no point polluting it with Model Items
            // Also exclude those for the current model (self-referencing Model Items - IData Items for example)
            this.ExternalModel = ExternalReferencesModel.Build(this.Model, this._baseTypeContext);

            // None when no upgrader changed anything, otherwise Save together with ValidateModel.
            return result;
        }

        /// <summary>
        /// Compares the host version with the package version, which is the lowest host version of
        /// the package items. The second IsSupported argument is true when the session deploys as
        /// system or the DeploymentRestrictionMinVersionOnly option is set (default false). On
        /// failure the exception message depends on platform: a Cloud host gets the repackage
        /// message, other platforms the upgrade message.
        /// </summary>
        private void ValidatePackageVersion()
        {
            // GetHostVersion and GetPackageVersion can throw here, before any logging;
            // GetPackageVersion throws InvalidPackageException when no item carries a usable
            // version.
            using (var hostVersion = new ProductVersion(this.GetHostVersion()))
            using (var packageVersion = new ProductVersion(this.GetPackageVersion()))
            {
                // The debug message records both product names and formatted versions before the
                // decision, so a rejection can be traced in the log.
                DeploymentServer.LogDebugMessage(nameof(this.ValidatePackageVersion),
                                                String.Format(CultureInfo.InvariantCulture,
                                                              Resources.DebugMessageValidatePackageVersion,
                                                              hostVersion.Name, hostVersion.FormattedVersion,
                                                              packageVersion.Name, packageVersion.FormattedVersion));

                if (!hostVersion.IsSupported(packageVersion, ((IDeployOptions)this).DeployAsSystem ||
                                             this.GetOption<bool>("DeploymentRestrictionMinVersionOnly", false)))
                {
                    throw new InvalidPackageException
                        (this.Model.Name, packageVersion.Version,
                         hostVersion.Platform == ProductPlatform.Cloud
                           ? Resources
                                .InvalidPackageExceptionMessageRepackage
                           : Resources.
                                 InvalidPackageExceptionMessageUpgrade);
                }
            }
        }

        /// <summary>
        /// Returns the cached default host version when initialization has set it; otherwise reads
        /// CoreVersion from the environment settings on each call. The Version constructor throws
        /// when that property is null or not a valid version string.
        /// </summary>
        public override Version GetHostVersion()
        {
            if (_defaultHostVersion != null) return _defaultHostVersion;

            using (var ct = GetEnvironmentSettings())
                return new Version(ct.GetPropertyValue("CoreVersion"));
        }

        /// <summary>
        /// Fetches the Default environment item, whose reference has the Environment settings type
        /// as base, with the Build option. The caller owns the returned type and both callers
        /// dispose it. A result that is not a ComplexType, including an empty result, raises
        /// MissingMemberException.
        /// </summary>
        private ComplexType GetEnvironmentSettings()
        {
            using (var environmentTypeRef = new TypeRef("Environment", "urn:SourceCode/EnvironmentSettings"))
            using (var defaultEnvironmentTypeRef = new TypeRef("Default",
                                                               "urn:SourceCode/EnvironmentSettings/Environments",
                                                               environmentTypeRef))
            {
                // The pattern match both tests the result type and binds it, so a null Result also
                // falls through to the throw.
                if (this.GetItem(GetItemOptions.CreateInclude(defaultEnvironmentTypeRef, GetOptionFlags.Build)).Result is
                    ComplexType ct)
                    return ct;
                throw new MissingMemberException(Resources.ErrorEnvironmentVersionNotFound);
            }
        }

        /// <summary>
        /// Finds the lowest HostVersion among the model's complex types, ignoring SmartForms and
        /// SharePoint descendants and items whose version is 0.0. Example: items at 5.3, 5.1 and a
        /// form at 4.0 give 5.1, because the form is excluded. A model holding only excluded or 0.0
        /// items throws InvalidPackageException with no version.
        /// </summary>
        internal Version GetPackageVersion()
        {
            const string SharePointNamespace = "urn:SourceCode/SharePoint";

            // This query is deferred, so Any and Min each enumerate the model members and re-run
            // the inheritance checks.
            var hostVersions =
                this.Model.Members.OfType<ComplexType>()
                    .Where(ct => !ct.IsInheritedFrom("urn:SourceCode/SmartForms") &&
                                 !ct.IsInheritedFrom(SharePointNamespace) &&
                                 !ct.HostVersion.Equals(new Version(0, 0)));
            if (hostVersions.Any())
            {
                // Version implements IComparable, so Min returns the smallest by major, minor,
                // build and revision in that order.
                var minVersion = hostVersions.Min(ct => ct.HostVersion);

                return minVersion;
            }
            throw new InvalidPackageException(this.Model.Name, null, Resources.InvalidPackageExceptionMessage);
        }
        /// <summary>
        /// A state marked for client execution runs immediately against this session and its
        /// returned state is passed back. Any other state is queued as a checkpoint request and the
        /// same state object is returned at once, without waiting for the request.
        /// </summary>
        public override SyncState Send(SyncState state)
        {
            if (state.ClientExecution)
                return state.Execute(this);
            var request = new CheckpointRequest(state);
            this.Enqueue(request);

            return state;
        }
        /// <summary>
        /// Reset comes first so counters and completion from a previous upload do not carry over;
        /// processedItemCount allows an upload to start with some items already counted.
        /// </summary>
        public override void BeginUpload(int totalItemCount, int processedItemCount)
        {
            this.UploadProgress.Reset();
            this.UploadProgress.SetCount(totalItemCount, processedItemCount);
        }
        /// <summary>
        /// Counts one finished item and completes the progress only when the processed count equals
        /// the total exactly. Example: with a total of 3 the third call completes it, while the
        /// first two only increment.
        /// </summary>
        public override void EndUpload()
        {
            this.UploadProgress.Increment();
            if (this.UploadProgress.ProcessedItemCount == this.UploadProgress.TotalItemCount)
                this.UploadProgress.Complete();
        }
        /// <summary>
        /// Counts the failed item like a finished one, but records the exception only if this item
        /// brings the count to the total; failures of earlier items are counted without being
        /// stored in the progress.
        /// </summary>
        public override void EndUpload(Exception e)
        {
            this.UploadProgress.Increment();
            if (this.UploadProgress.ProcessedItemCount == this.UploadProgress.TotalItemCount)
                this.UploadProgress.SetError(e);
        }
        /// <summary>
        /// Rejects a second packaging run while one is in progress. The flag set here is cleared by
        /// AsyncPackageItems' finally block or by CancelPackageItems.
        /// </summary>
        public override void BeginPackageItems(PackageItemOptions options)
        {
            if (this.PackagingInProgress)
            {
                throw new InvalidOperationException(Resources.ErrorPackagingInProgress);
            }

            this.PackagingInProgress = true;
            // The delegate runs asynchronously; no callback is registered, so the result is
            // collected only by EndPackageItems.
            this._packageAsyncResult = this._packageFunction.BeginInvoke(options, null, null);
        }

        /// <summary>
        /// Passes the model's NextId taken before waiting, so the overload below can tell whether
        /// packaging added model items; the item list it returns is discarded here.
        /// </summary>
        public override PackageItemResult EndPackageItems()
        {
            var itemsToPackage = Enumerable.Empty<ComplexType>();
            return this.EndPackageItems(this.Model.NextId, out itemsToPackage);
        }
        /// <summary>
        /// Waits for the packaging call, rethrows any exception it raised (EndInvoke propagates
        /// it), and returns its PackageItemResult. Items are handed back only when packaging
        /// succeeded and the model's NextId has moved past the caller's value, meaning new model
        /// items were created. Example: a caller that captured 10 sees items when packaging leaves
        /// NextId at 14, but not when it stays at 10.
        /// </summary>
        internal override PackageItemResult EndPackageItems(uint modelNextId, out IEnumerable<ComplexType> items)
        {
            items = Enumerable.Empty<ComplexType>();
            try
            {
                if (this._packageAsyncResult != null && !this._packageAsyncResult.IsCompleted)
                    this._packageAsyncResult.AsyncWaitHandle.WaitOne();
                var results = this._packageFunction.EndInvoke(this._packageAsyncResult);
                if (results.Item2.ItemsPackaged && modelNextId < this.Model.NextId)
                {
                    items = results.Item1;
                }
                return results.Item2;
            }
            finally
            {
                // Clearing the handle in finally means a later Dispose will not wait on a result
                // that was already ended, even when EndInvoke threw.
                this._packageAsyncResult = null;
            }
        }
        /// <summary>
        /// Synchronous deployment: starts the asynchronous call and blocks until it ends, so
        /// exceptions from AsyncDeploy surface here.
        /// </summary>
        public override void Deploy()
        {
            this.BeginDeploy();
            this.EndDeploy();
        }
        /// <summary>
        /// Prepares and starts an asynchronous deployment: marks it in progress, resets progress,
        /// expires every cached query entry and clears results from any previous deployment under
        /// DeploymentSync. Unless NoAnalyze is set, unresolved error conflicts abort with an
        /// exception listing each one whose source item is still in the model. An empty model also
        /// aborts. Only then is AsyncDeploy started.
        /// </summary>
        public override void BeginDeploy()
        {
            base.DeploymentInProgress = true;
            this.DeploymentProgress.Reset();
            base.CachedQueryContext.ExpireAll();

            lock (this.DeploymentSync)
                ((APIDeploymentResults)DeploymentResults).ClearItemsDirect();

            if (!this.NoAnalyze && this.ComparisonResults.HasConflictsOf(ValidationResultType.Error, ConflictResolution.Exclude))
            {
                var errorList = new StringBuilder();
                foreach (var result in this.ComparisonResults.Errors)
                {
                    // Errors whose source id no longer maps to a model item are left out of the
                    // list, though they still blocked the deployment.
                    var item = this.Model.GetModelItem<ITypedItem>(result.SourceId);
                    if (item != null)
                    {
                        errorList.AppendLine(String.Format(CultureInfo.InvariantCulture, Resources.NameNamespaceLine, item.Name, item.Namespace, result.Message));
                    }
                }
                throw new Exception(String.Format(Resources.ErrorCannotDeployWithConflicts, errorList));
            }

            var modelEmpty = false;
            // The member count is read under ModelSync so it is not taken while another thread
            // modifies the model.
            lock (this.ModelSync)
                modelEmpty = this.Model.Members.Count == 0;

            if (modelEmpty)
            {
                lock (this.DeploymentSync)
                {
                    throw new Exception(Resources.ErrorNoItemsToDeploy);
                }
            }

            // No callback is registered; EndDeploy must be called to collect the results and
            // surface any exception.
            this._deploymentAsyncResult = this._deployFunction.BeginInvoke(null, null);
        }
        /// <summary>
        /// Must follow BeginDeploy, because it dereferences the stored handle. It blocks until
        /// AsyncDeploy finishes, stores its results as the session's DeploymentResults, and
        /// rethrows any exception from the asynchronous call through EndInvoke.
        /// </summary>
        public override void EndDeploy()
        {
            try
            {
                if (!this._deploymentAsyncResult.IsCompleted)
                    this._deploymentAsyncResult.AsyncWaitHandle.WaitOne();
                base.DeploymentResults = this._deployFunction.EndInvoke(this._deploymentAsyncResult);
            }
            finally
            {
                // Cleared in finally so Dispose does not wait on an ended call.
                this._deploymentAsyncResult = null;
            }
        }


        /// <summary>
        /// Produces and stores a comparison result for one item, trying these in order: members of
        /// a Service-flagged root complex type are rejected; categories get an empty result; with
        /// NoAnalyze, items in listed or SharePoint namespaces are ignored; runtime services with
        /// the Compare flag may supply a result; otherwise a compare-only ValidationManager does.
        /// Exceptions become an error result, and the finally block merges the result into
        /// ComparisonResults and clears ComparisonInProgress.
        /// </summary>
        public override ComparisonResult Compare(ITypedItem item)
        {
            var manager = this.GetService<ISessionManager>();
            if (manager == null)
            {
                throw new InvalidOperationException(Runtime.Resources.SessionManagerNotFound);
            }

            // A member item whose owning root type carries the Service flag belongs to an abstract
            // service type, so comparing it is refused before any state changes.
            if (item is MemberItemBase)
            {
                var ct = item.GetRootParentOfType<ComplexType>();
                if (ct != null && ct.Flags.Contains(ComplexTypeFlags.Service))
                {
                    throw new InvalidOperationException(Resources.ErrorInvalidCompareOnAbstractType);
                }
            }

            var returnResult = default(ComparisonResult);
            using (var context = manager.GetSessionContext(this.Name))
            {
                ComparisonResult result = null;
                try
                {
                    this.ComparisonInProgress = true;
                    bool custom = false;

                    // Auto populate categories
                    if (item.IsInheritedFrom("Category", "urn:SourceCode/Category"))
                    {
                        // Here result stays null, so the finally block stores nothing and the
                        // category gets a fresh empty result that is not recorded.
                        returnResult = new ComparisonResult(item.Id);
                        return returnResult;
                    }
                    if (item is MemberItemBase)
                    {
                        var reference = item as MemberRefBase;
                        // The comparison services are looked up by reference: an item that is
                        // itself a reference is used as is, otherwise a referable item supplies
                        // its reference.
                        if (reference == null)
                        {
                            var referableItem = item as IReferableItem<MemberRefBase>;
                            if (referableItem != null)
                            {
                                reference = referableItem.GetReference();
                            }
                        }
                        // Without a reference the runtime-service step is skipped, and the generic
                        // validation path below produces the result.
                        if (reference == null)
                        {
                            returnResult = result;
                        }
                        else
                        {
                            // With analysis turned off, items whose root namespace is one of the
                            // listed ones are marked Ignore and stored by the finally block
                            // without asking any service; Service-flagged complex types are not
                            // affected by this shortcut.
                            if (this.NoAnalyze)
                            {
                                var ct = item as ComplexType;
                                if (ct == null || (!ct.Flags.Contains(ComplexTypeFlags.Service)))
                                {
                                    var rootNamespace = FormalNamespace.Parse(reference.Namespace).RootNamespace;
                                    switch (rootNamespace)
                                    {
                                        case "urn:SourceCode/Categories":
                                        case "urn:SourceCode/SmartObjects/ServiceObject":
                                        case "urn:SourceCode/SmartObjects/SmartObject":
                                        case "urn:SourceCode/SmartObjects/Association":
                                        case "urn:SourceCode/SmartObjects/SmartObjectData":
                                        case "urn:SourceCode/SmartForms/Form":
                                        case "urn:SourceCode/SmartForms/View":
                                        case "urn:SourceCode/WebWorkflows":
                                        case "urn:SourceCode/Workflows":
                                        case "urn:SourceCode/SharePoint/Items":
                                        case "urn:SourceCode/SharePoint":
                                        {
                                            result = new ComparisonResult(item.Id);
                                            result.Ignore();
                                            returnResult = result;
                                            return returnResult;
                                        }
                                        default:
                                        {
                                            // Contains is case-sensitive and ordinal here, so any
                                            // root namespace containing the exact text SharePoint
                                            // is ignored the same way as the listed ones.
                                            if (rootNamespace.Contains("SharePoint"))
                                            {
                                                // Autoresolve all SharePoint
                                                result = new ComparisonResult(item.Id);
                                                result.Ignore();
                                                returnResult = result;
                                                return returnResult;
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                            var ct1 = item as ComplexType;
                            // Service-flagged complex types skip the runtime services and go
                            // straight to the generic comparison.
                            if (ct1 == null || (!ct1.Flags.Contains(ComplexTypeFlags.Service)))
                            {
                                var options = this.GetService<IDeployOptions>();
                                foreach (var runtimeService in this.RuntimeServices.SupportingTypedItemRef(reference, HandlesTypeFlags.Compare))
                                {
                                    var customComparison = true;
                                    // The platform check runs only when no deploy options exist or
                                    // DeployAsSystem is off. An Incompatible result becomes an
                                    // error comparison and skips that service's own comparison;
                                    // later services in the loop still run and can replace it.
                                    if ((options == null || !options.DeployAsSystem) &&
                                        runtimeService is ISupportProductPlatform)
                                    {
                                        using (var ctx = new ProductPlatformContext(this, item))
                                        {
                                            ((ISupportProductPlatform)runtimeService).IsSupported(ctx);
                                            if (ctx.Result != null &&
                                                ctx.Result.Status == ProductPlatformResultStatus.Incompatible)
                                            {
                                                result = new ComparisonResult(ctx.Result.SourceId, ctx.Result.Code,
                                                                              ctx.Result.Message,
                                                                              ValidationResultType.Error);
                                                custom = true;
                                                customComparison = false;
                                            }
                                        }
                                    }
                                    if (customComparison && runtimeService is ISupportComparison)
                                    {
                                        using (var ctx = new ComparisonContext(this, item))
                                        {
                                            ((ISupportComparison)runtimeService).Compare(ctx);
                                            // Each service that returns a result overwrites the
                                            // previous one, so with several supporting services
                                            // the last non-null result is the one kept.
                                            if (ctx.Result != null)
                                            {
                                                result = ctx.Result;
                                                custom = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Generic comparison under ComparisonSync; the callback passed to
                    // ValidationManager reads ComparisonInProgress, the flag that CancelCompare
                    // clears.
                    if (!custom)
                    {
                        lock (this.ComparisonSync)
                        {
                            using (var managerControl = new ValidationManager(this, this.GetRequiredService<IQueryContext>(), ValidationOptions.CompareOnly,
                                                                              this.ValidationResults, this.ComparisonResults, () => base.ComparisonInProgress))
                            {
                                managerControl.Validate(item);
                                result = managerControl.ComparisonResults[item.Id];
                            }
                        }
                    }
                    // The method never returns null from this path: an item nobody reported on
                    // gets an empty comparison result.
                    if (result == null)
                    {
                        result = new ComparisonResult(item.Id);
                    }
                    returnResult = result;
                }
                catch (Exception e)
                {
                    DeploymentServer.LogErrorMessage(String.Format(CultureInfo.InvariantCulture, "CompareItem() Name: {0} NameSpace: {1}", item.Name, item.Namespace), e);
                    result = new ComparisonResult(item.Id, e);
                    returnResult = result;
                }
                finally
                {
                    // A stored result for the same source id absorbs the new one through Union and
                    // is logged when deployment logging is on; otherwise the new result is added
                    // directly. The caller still receives the new object, not the merged stored
                    // one.
                    if (result != null)
                    {
                        lock (this.ComparisonSync)
                        {
                            var refResult = base.ComparisonResults[result.SourceId];
                            if (refResult != null)
                            {
                                refResult.Union(result);
                                result = refResult;
                                if (this.DeploymentLoggingEnabled)
                                {
                                    manager.WriteModelItemStatus(this.SessionID, result);
                                }
                            }
                            else
                            {
                                ((APIComparisonResults)this.ComparisonResults).AddDirect(result);
                            }
                        }
                    }

                    // Reset even after exceptions, so a later comparison is not seen as cancelled
                    // or still running.
                    this.ComparisonInProgress = false;
                }
            }
            return returnResult;
        }
        /// <summary>
        /// Validates one item: runtime-service validation first, then for complex types a
        /// ValidationManager that skips comparison and follows references, adding to the same
        /// result set. The finally block replaces, under ValidationSync, every stored result whose
        /// source or source owner is this item with the new set, and clears ValidationInProgress.
        /// </summary>
        public override IValidationResults Validate(ITypedItem item)
        {
            var manager = this.GetService<ISessionManager>();
            if (manager == null)
            {
                throw new InvalidOperationException(Runtime.Resources.SessionManagerNotFound);
            }

            IValidationResults results = null;
            using (var context = manager.GetSessionContext(this.Name))
            {
                try
                {
                    this.ValidationInProgress = true;

                    // ValidateServiceItem never returns null, so the ValidationManager below
                    // always has a collection to add to.
                    results = ValidateServiceItem(item);
                    if (item is ComplexType)
                    {
                        using (var managerControl = new ValidationManager(this, this.CachedQueryContext, ValidationOptions.DoNotCompare | ValidationOptions.RecurseReferences, results))
                        {
                            managerControl.Validate(item);
                        }
                    }
                }
                catch (Exception e)
                {
                    DeploymentServer.LogErrorMessage(String.Format(CultureInfo.InvariantCulture, "ValidateItem(item) Name: {0} NameSpace: {1} ", item.Name, item.Namespace), e);
                    // The error collection is returned to the caller but not stored; the finally
                    // block still removes the item's old results and stores whatever the results
                    // variable held when the exception occurred.
                    var error = new ValidationResults(this);
                    error.Add(new ValidationResult(item, e));
                    return error;
                }
                finally
                {
                    lock (this.ValidationSync)
                    {
                        // Results are matched by the item itself or by their owner, so stale
                        // results on the item's members are removed as well; ToList snapshots them
                        // before removal.
                        var oldResults = this.ValidationResults.Where(x => x.Source.Equals(item) || (x.SourceOwner != null && x.SourceOwner.Equals(item))).ToList();
                        if (oldResults.Any())
                        {
                            foreach (var oldResult in oldResults)
                            {
                                ((APIValidationResults)this.ValidationResults).RemoveDirect(oldResult);
                            }
                        }
                        if (results != null)
                        {
                            foreach (var result in results)
                            {
                                ((APIValidationResults)this.ValidationResults).AddDirect(result);
                            }
                        }
                    }

                    this.ValidationInProgress = false;
                }
            }
            return results;
        }
        /// <summary>
        /// Marks a stored conflict as included and merges the supplied result into it, logging the
        /// new status when deployment logging is on; a conflict not yet stored is added as given,
        /// without calling Include on it.
        /// </summary>
        public override void ResolveConflict(ComparisonResult result)
        {
            lock (this.ComparisonSync)
            {
                var refResult = this.ComparisonResults[result.SourceId];
                if (refResult != null)
                {
                    refResult.Include();
                    refResult.Union(result);
                    if (this.DeploymentLoggingEnabled)
                    {
                        var manager = this.GetService<ISessionManager>();
                        manager.WriteModelItemStatus(this.SessionID, refResult);
                    }
                }
                else
                {
                    ((APIComparisonResults)this.ComparisonResults).AddDirect(result);
                }
            }
        }
        /// <summary>
        /// Marks the stored conflict for the same source id as excluded; the supplied result's
        /// content is not merged. If nothing is stored, the supplied result is added and then
        /// excluded.
        /// </summary>
        public override void ExcludeConflict(ComparisonResult result)
        {
            var refResult = this.ComparisonResults[result.SourceId];
            if (refResult != null)
            {
                refResult.Exclude();
                if (this.DeploymentLoggingEnabled)
                {
                    var manager = this.GetService<ISessionManager>();
                    manager.WriteModelItemStatus(this.SessionID, refResult);
                }
            }
            else
            {
                ((APIComparisonResults)this.ComparisonResults).AddDirect(result);
                result.Exclude();
            }
        }
        /// <summary>
        /// Resets the stored conflict, or adds the supplied one and resets it; no status is written
        /// to the deployment log here.
        /// </summary>
        public override void ResetConflict(ComparisonResult result)
        {
            var refResult = this.ComparisonResults[result.SourceId];
            if (refResult != null)
            {
                refResult.Reset();
            }
            else
            {
                ((APIComparisonResults)this.ComparisonResults).AddDirect(result);
                result.Reset();
            }
        }
        /// <summary>
        /// Removes each supplied result from the session's validation results.
        /// </summary>
        public override void ExcludeValidationResults(IValidationResults results)
        {
            foreach (var result in results)
            {
                ((APIValidationResults)this.ValidationResults).RemoveDirect(result);
            }
        }
        public override void ClearAllConflicts()
        {
            lock (this.ComparisonSync)
            {
                ((APIComparisonResults)this.ComparisonResults).ClearItemsDirect();
            }
        }
        public override void ClearAllValidationResults()
        {
            lock (this.ComparisonSync)
            {
                ((APIValidationResults)this.ValidationResults).ClearItemsDirect();
            }
        }
        /// <summary>
        /// The related results are copied to a list first, because removing them while enumerating
        /// GetRelated's sequence would disturb that enumeration.
        /// </summary>
        public override void RemoveRelatedConflicts(uint itemId)
        {
            foreach (var result in this.ComparisonResults.GetRelated(itemId).ToList().ToList())
            {
                ((APIComparisonResults)this.ComparisonResults).RemoveDirect(result);
            }
        }
        /// <summary>
        /// Builds the ordered deployment plan from the model and comparison results. The service
        /// lookup callback turns each item into a reference, records the collator for it in
        /// _collators, and returns the first DeploymentOrchestration runtime service or null; items
        /// with a null service are later skipped by DoDeployment. The result callbacks keep
        /// per-item results in a dictionary keyed by item id.
        /// </summary>
        public override DeploymentPlan CreateDeploymentPlan(string sessionName)
        {
            Func<ITypedItem, ISupportDeployment> compOfSer =
                item =>
                    {
                        //need an ITypedItem
                        TypedItemRefBase itemRef = item as TypedItemRefBase;
                        // Items that are neither references nor TypedItemBase cannot be looked up
                        // and get no service.
                        if (itemRef == null)
                        {
                            TypedItemBase itemTRef = item as TypedItemBase;
                            if (itemTRef == null)
                                return null;
                            else
                                itemRef = (itemTRef).GetReference();
                        }

                        //Get the collator first
                        var collator =
                            CollationServices.SupportingTypedItemRef(itemRef, HandlesTypeFlags.DeploymentOrchestration).FirstOrDefault();
                        // Only the first matching collator is kept per item; keyed by type handle,
                        // so several items handled by one collator class leave one entry.
                        if (collator != null)
                        {
                            var handle = collator.GetType().TypeHandle;
                            _collators[handle] = collator;
                        }

                        //Other runtime services
                        var service = RuntimeServices.SupportingTypedItemRef(itemRef, HandlesTypeFlags.DeploymentOrchestration).FirstOrDefault();

                        if (service == null)
                            return null;
                        return service;
                    };

            // Local to this plan; a new dictionary per call keeps results of earlier plans out of
            // this one.
            Dictionary<uint, DeploymentResult> results = new Dictionary<uint, DeploymentResult>();

            var order = new DeploymentSortOrder((SourceCode.ComponentModel.Model)this.Model, this.ComparisonResults);

            DeploymentPlan deploymentPlan;
            // ModelSync is held for the whole ordering so the model cannot change while the plan
            // is computed.
            lock (ModelSync)
            {
                // The model must be locked here to disallow modifying it while the order is being determined.
                deploymentPlan = order.CreatePlan(
                    this.GetService<IQueryContext>(),
                    compOfSer,
                    x =>
                        {
                            DeploymentResult result;
                            // TryGetValue leaves result null for an item without a recorded
                            // result, which the getter then returns.
                            results.TryGetValue(x.Id, out result);
                            return result;
                        },
                    (x, v) =>
                        {
                            // The setter records each result twice: in the session's
                            // DeploymentResults under DeploymentSync and in the local lookup used
                            // by the getter.
                            lock (DeploymentSync)
                            {
                                ((APIDeploymentResults)this.DeploymentResults).AddDirect(v);
                                results[x.Id] = v;
                            }
                        });
            }
            return deploymentPlan;
        }
        /// <summary>
        /// Body of an asynchronous deployment. It logs the start time, builds the plan (which also
        /// fills _collators), deploys through DoDeployment, then calls PostDeploy on each collator.
        /// The finally block clears DeploymentInProgress and logs the end time even when a step
        /// throws. If any result failed, a text report is written to the failure log, and errors
        /// while writing it are only logged.
        /// </summary>
        private IDeploymentResults AsyncDeploy()
        {
            var manager = this.GetService<ISessionManager>();
            if (manager == null)
            {
                throw new InvalidOperationException(Runtime.Resources.SessionManagerNotFound);
            }

            try
            {
                using (var context = manager.GetSessionContext(this.Name))
                {
                    // The same stopwatch is reset and reused for each item inside DoDeployment;
                    // after it returns, Elapsed holds the last measured interval.
                    var timer = new Stopwatch();

                    //Log the start time of the deployment
                    manager.UpdateDeploymentLogStartTime(this.Name);
                    // The plan must exist before PreDeploy and PostDeploy, since building it is
                    // what records the collators.
                    var plan = CreateDeploymentPlan(null);

                    //Add deployment entries to the database here
                    if (DoDeployment(DeploymentLoggingEnabled, manager, SessionID, this.ComparisonResults,
                                     plan, _collators, this.HaltOnError, this.DeploymentInProgress,
                                     this.GetService<IDeployOptions>(), this.NoAnalyze, this,
                                     item => ExpireItemCache(item),
                                     (totalItemCount, processedItemCount) =>
                                         DeploymentProgress.SetCount(totalItemCount, processedItemCount),
                                     () => DeploymentProgress.Increment(), timer) == Procede.Halt)
                        return DeploymentResults;

                    foreach (var collator in _collators.Values)
                    {
                        try
                        {
                            collator.PostDeploy(plan);
                        }
                        catch (Exception e)
                        {
                            DeploymentServer.LogErrorMessage("BeginDeploy[Post]", e);
                            // A PostDeploy failure is recorded against the model's id, not a
                            // single item.
                            var result = new DeploymentResult(this.Model.Id, DeploymentResultStatus.Failure, e.Message, e);
                            result.Duration = timer.Elapsed;
                            lock (DeploymentSync)
                            {
                                ((APIDeploymentResults)DeploymentResults).AddDirect(result);
                            }

                            // With HaltOnError, the first failing collator stops the remaining
                            // PostDeploy calls and the method returns through the finally block.
                            if (this.HaltOnError)
                                return DeploymentResults;
                        }

                    }
                }
            }
            finally
            {
                this.DeploymentInProgress = false;
                manager.UpdateDeploymentLogEndTime(this.Name);
            }

            try
            {
                // The report is written only after the finally block has logged the end time, and
                // only when at least one result has Failure status.
                if (DeploymentResults.Where(x => x.Result == DeploymentResultStatus.Failure).Any())
                {
                    var textWriter = new TextDeploymentResultWriter(this.Model.Name, this.SessionOwner.Name, DateTime.UtcNow);
                    using (var stringWriter = new StringWriter())
                    {
                        textWriter.WriteResults(stringWriter, DeploymentResults);
                        DeploymentServer.LogDeploymentFailure(stringWriter.ToString());
                    }

                }
            }
            catch (Exception e)
            {
                DeploymentServer.LogErrorMessage("AsyncDeploy[LogPersist]", e);
            }
            return DeploymentResults;
        }

        /// <summary>
        /// Answer of DoDeployment: Go when the method ran through, Halt when a pre-deploy failure
        /// stopped it under halt-on-error.
        /// </summary>
        public enum Procede
        {
            Go,
            Halt
        }

        // Returns whether or not to proceed with the deployment
        public static Procede DoDeployment(bool deploymentLoggingEnabled, ISessionManager sessionManager, int sessionId, IComparisonResults comparisonResults,
                                            DeploymentPlan deploymentPlan, Dictionary<RuntimeTypeHandle, IDeploymentCollator> collators, bool haltOnError,
                                            bool deploymentInProgress, IDeployOptions deployOptions, bool noAnalyze, IServiceProvider serviceProvider,
                                            Action<ITypedItem> expireItemCache, Action<int, int> setDeploymentProgressCount, Action incrementDeploymentProgress,
                                            Stopwatch timer)
        {
            if (deploymentLoggingEnabled)
            {
                // deployment logging, add all the deployment item entries ahead of time
                var sequenceNr = 0;
                // Items are numbered in plan order from 0, counting only items with a service.
                // Example: steps [[A, B], [C]] where B has no service give A sequence 0 and C
                // sequence 1. The logged name and namespace come from the matching comparison
                // result's target when one exists, otherwise from the item itself.
                deploymentPlan.SelectMany(step => step)
                    .Where(depItem => depItem.Service != null)
                    .Select(depItem =>
                            new
                            {
                                depItem,
                                target =
                                    (from comRes in comparisonResults
                                     where comRes.SourceId == depItem.Id
                                     select comRes.Target).FirstOrDefault()
                            })
                    .ToList()
                    .ForEach(itm => { sessionManager.LogItemDeployment(sessionId, itm.depItem.Id, sequenceNr, itm.target?.Name ?? itm.depItem.Item.Name, itm.target?.Namespace ?? itm.depItem.Item.Namespace); sequenceNr++; });
            }

            //Pre Deploy
            foreach (var collator in collators.Values)
            {
                try
                {
                    collator.PreDeploy(deploymentPlan);
                }
                catch (Exception e)
                {
                    // A PreDeploy exception fails every plan item that has no result yet, each
                    // with the same exception and the elapsed time; items that already carry a
                    // result keep it, and the next collator still runs.
                    foreach (var o in deploymentPlan.SelectMany(x => x))
                    {
                        if (o.DeploymentResult == null)
                        {
                            //Truly pre collation error, we do not halt deployment here because the servers will want to do a group fail, and will make that determination
                            //server side
                            DeploymentServer.LogErrorMessage("BeginDeploy[Pre]", e);
                            var error = new DeploymentResult(o.Item.Id, DeploymentResultStatus.Failure, e.Message, e);
                            error.Duration = timer.Elapsed;
                            o.DeploymentResult = error;
                        }
                    }
                }
            }

            // Checked across the whole plan, so with halt-on-error a single PreDeploy failure
            // stops deployment of every item.
            if (haltOnError)
            {
                if (deploymentPlan.SelectMany(o => o).Any(x => x.DeploymentResult != null && x.DeploymentResult.Result == DeploymentResultStatus.Failure))
                {
                    return Procede.Halt;
                }
            }
            //Deploy
            var services = deploymentPlan.SelectMany(o => o).Where(x => x.Service != null);

            setDeploymentProgressCount.Invoke(services.Count(), 0);
            foreach (var item in services)
            {
                // Items that already hold a result, for example from a PreDeploy failure, are
                // skipped and do not increment progress.
                if (item.DeploymentResult == null)
                {
                    var cur = item.Item;
                    ISupportDeployment runtimeService = item.Service;
                    try
                    {
                        // Leaving the loop from inside try still runs the finally block, so the
                        // item is counted in progress even though nothing was deployed.
                        if (!deploymentInProgress)
                            break;
                        // Compare already performs this platform check when analysis is on, so
                        // here it runs only under NoAnalyze, and never when deploying as system.
                        if ((!(deployOptions != null && deployOptions.DeployAsSystem)) &&
                            noAnalyze && runtimeService is ISupportProductPlatform)
                        {
                            timer.Reset();
                            using (var ctx = new ProductPlatformContext(serviceProvider, cur))
                            {
                                try
                                {
                                    timer.Start();
                                    ((ISupportProductPlatform)runtimeService).IsSupported(ctx);
                                }
                                finally
                                {
                                    timer.Stop();
                                }
                                if (ctx.Result != null && ctx.Result.Status == ProductPlatformResultStatus.Incompatible)
                                {
                                    var result = new DeploymentResult(ctx.Result.SourceId, DeploymentResultStatus.Failure, ctx.Result.Message);
                                    result.Duration = timer.Elapsed;
                                    item.DeploymentResult = result;

                                    // An incompatible item gets a failure result and the break
                                    // ends the whole deployment loop, not only this item; the
                                    // finally block logs it first.
                                    break;
                                }
                            }
                        }
                        // Reset before each step so a recorded Duration covers only that step's
                        // call.
                        timer.Reset();
                        using (var ctx = new DeploymentContext(serviceProvider, cur, comparisonResults))
                        {
                            try
                            {
                                timer.Start();
                                runtimeService.Deploy(ctx);
                            }
                            finally
                            {
                                timer.Stop();
                            }

                            // A service that leaves no result is treated as a failed deploy with a
                            // generic message.
                            DeploymentResult result = ctx.Result ?? new DeploymentResult(cur.Id, DeploymentResultStatus.Failure, Resources.MessageDeployFailed);
                            result.Duration = timer.Elapsed;
                            item.DeploymentResult = result;

                            //Wipe cached version of the item on deploy
                            expireItemCache.Invoke(cur);


                            if (result.Result == DeploymentResultStatus.Failure
                                && haltOnError)
                            {
                                //Don't check it it contains failure, because a partial
                                //for example complex type with no properties, is still a failure
                                //but if there are properties we still want to deploy them
                                break;
                            }
                        }
                    }
                    catch (System.Reflection.ReflectionTypeLoadException rtle)
                    {
                        // Collects the full names of the types that did load; the Types array of
                        // this exception holds null for each type that failed to load. Example:
                        // entries A, null and B produce the text A, newline, B, newline.
                        string strThrowableExceptions = "";
                        foreach (var type in rtle.Types)
                        {
                            if (type != null)
                            {
                                strThrowableExceptions = strThrowableExceptions + type.FullName + "\n";
                            }
                        }
                        var result = new DeploymentResult(cur.Id, DeploymentResultStatus.Failure, strThrowableExceptions, new Exception($"{rtle.Message}: {strThrowableExceptions}"));
                        result.Duration = timer.Elapsed;
                        item.DeploymentResult = result;
                    }

                    catch (Exception e)
                    {
                        DeploymentServer.LogErrorMessage($@"DeployItem(ComplexType ct) Item: {item.Item}", e);
                        var result = new DeploymentResult(cur.Id, DeploymentResultStatus.Failure, e.Message, e);
                        result.Duration = timer.Elapsed;
                        item.DeploymentResult = result;
                    }
                    finally
                    {
                        // Runs for every attempted item, including those that threw, so the log
                        // and progress stay in step with the loop.
                        if (deploymentLoggingEnabled && item.DeploymentResult != null)
                        {
                            sessionManager.LogItemDeploymentResult(sessionId, item.Id, item.DeploymentResult.Result, item.DeploymentResult.Duration, item.DeploymentResult.Exception?.Message, item.DeploymentResult.Exception?.StackTrace);
                        }

                        incrementDeploymentProgress.Invoke();
                    }
                }
            }
            // Go is returned even when some items failed, as long as the pre-deploy halt check did
            // not stop the method.
            return Procede.Go;
         }

        /// <summary>
        /// Clears the flag that Compare passes to ValidationManager through a callback; it does not
        /// wait for a running validation.
        /// </summary>
        public override void CancelValidate()
        {
            this.ValidationInProgress = false;
        }
        public override void CancelCompare()
        {
            this.ComparisonInProgress = false;
        }
        /// <summary>
        /// Only clears the flag; the deployment loop stops at its next check of the
        /// deploymentInProgress value it was given.
        /// </summary>
        public override void CancelDeploy()
        {
            this.DeploymentInProgress = false;
        }
        /// <summary>
        /// Clears the flag that BeginPackageItems checks, so a new packaging run can start.
        /// </summary>
        public override void CancelPackageItems()
        {
            this.PackagingInProgress = false;
        }
        /// <summary>
        /// Lets runtime services validate an item themselves. The reference is the item itself when
        /// it is a reference, or the one a referable item returns. The first Validate-flag service
        /// implementing ISupportValidation that returns non-null results decides; later services
        /// are not asked. An empty collection is returned when none does, never null.
        /// </summary>
        private IValidationResults ValidateServiceItem(ITypedItem item)
        {
            var reference = item as TypedItemRefBase;
            if (item is IReferableItem)
            {
                reference = ((IReferableItem)item).GetReference();
            }
            foreach (var runtimeService in this.RuntimeServices.SupportingTypedItemRef(reference, HandlesTypeFlags.Validate))
            {
                if (runtimeService is ISupportValidation)
                {
                    using (var ctx = new ValidationContext(this, item))
                    {
                        ((ISupportValidation)runtimeService).Validate(ctx);
                        if (ctx.Results != null)
                        {
                            return ctx.Results;
                        }
                    }
                }
            }
            return new ValidationResults(this);
        }

        /// <summary>
        /// Gathers reference details for a query result from every Query-flag service implementing
        /// ISupportReferenceInfo, appending all their results rather than stopping at the first.
        /// The reference is taken from the result's source owner: a complex type's own reference or
        /// the owner when it already is a reference; any other owner yields an empty collection.
        /// </summary>
        protected override IValidationResults OnGetReferenceInfo(QueryValidationOptions options)
        {
            (new ValidationResults(this)).Add(options.QueryResult);

            var results = new ValidationResults(this);
            var sourceOwner = options.QueryResult.SourceOwner;
            TypedItemRefBase reference = null;
            if (sourceOwner is ComplexType)
                reference = ((ComplexType)sourceOwner).GetReference();
            else if (sourceOwner is TypedItemRefBase)
                reference = (TypedItemRefBase)sourceOwner;
            if (reference != null)
            {
                foreach (var runtimeService in this.RuntimeServices.SupportingTypedItemRef(reference, HandlesTypeFlags.Query))
                {
                    if (runtimeService is ISupportReferenceInfo)
                    {
                        using (var ctx = new ReferenceInfoContext(this, options))
                        {
                            ((ISupportReferenceInfo)runtimeService).GetReferenceInfo(ctx);
                            if (ctx.Results != null)
                            {
                                results.AddRange(ctx.Results);
                            }
                        }
                    }
                }
            }
            return results;
        }

        public override object GetService(Type serviceType)
        {
            // Returns the session itself when asked for ServerSession, so code holding only the
            // service provider can reach it; other types go to the base implementation.
            if (typeof(ServerSession) == serviceType)
            {
                return this;
            }
            else
            {
                return base.GetService(serviceType);
            }
        }
        /// <summary>
        /// Sets up service lookup. Collation services are replaced whenever given; everything else
        /// runs once, while RuntimeServices is still null. Abstract service base types come from
        /// the container's catalog metadata and from each runtime service's GetBaseTypes, and are
        /// cached both in the never-expiring base-type context and the session cache. The
        /// environment settings then supply the default host version and cached property members.
        /// </summary>
        internal void InitializeRuntimeServices(CompositionContainer container, RuntimeServiceCollection runtimeServices, CollationServiceCollection collationServices)
        {
            this.CollationServices = collationServices ?? this.CollationServices;
            if (this.RuntimeServices == null)
            {
                this.RuntimeServices = runtimeServices;
                this._container = container;
                HashSet<ComplexType> baseTypes = new HashSet<ComplexType>(StandardQueryContext.Default);
                var nmspaces = new HashSet<string>();
                // Both part-level metadata and each export definition's metadata are read, since
                // base-type declarations can appear on either.
                foreach (var part in this._container.Catalog.Parts)
                {
                    ReadMetadata(baseTypes, nmspaces, part.Metadata);
                    foreach (var exportDefinition in part.ExportDefinitions)
                    {
                        var metadata = exportDefinition.Metadata;
                        ReadMetadata(baseTypes, nmspaces, metadata);
                    }
                }
                // Copied to a list so that registering services through AddRuntimeService below
                // cannot disturb the enumeration of Services.
                var runtimeServicesArray = runtimeServices.Services.ToList();
                foreach (var runtimeService in runtimeServicesArray)
                {
                    foreach (var baseType in runtimeService.GetBaseTypes())
                    {
                        baseTypes.Add(baseType);
                        var tuple = new Tuple<string, string>(baseType.Namespace, baseType.Name);
                        // Registers the service under the base type's namespace and name, which is
                        // how SupportingTypedItemRef can find it for items of that type.
                        this.RuntimeServices.AddRuntimeService(tuple, runtimeService);
                    }
                }
                this._baseTypeContext = new CachedQueryContext("BaseTypes", CacheOptions.NeverExpire);
                this._baseTypeContext.Add(baseTypes, GetOptionFlags.Default);
                base.CachedQueryContext.Add(baseTypes);
                // Runs after RuntimeServices is assigned, since fetching the environment settings
                // goes through this session's item lookup.
                if (this._defaultHostVersion == null)
                {
                    using (var environmentSettings = GetEnvironmentSettings())
                    {
                        foreach (var member in environmentSettings.Members.OfType<Property>())
                        {
                            var value = member.GetValue();
                            // Empty properties are only logged; they neither set the host version
                            // nor enter the cache.
                            if (!string.IsNullOrEmpty(value))
                            {
                                // Equals here is case-sensitive, so only a property named exactly
                                // CoreVersion sets the default host version.
                                if (member.Name.Equals("CoreVersion"))
                                {
                                    this._defaultHostVersion = new Version(value);
                                }
                                base.CachedQueryContext.Add(member);
                            }
                            else
                            {
                                DeploymentServer.LogDebugMessage(nameof(this.InitializeRuntimeServices),
                                                                String.Format(CultureInfo.InvariantCulture,
                                                                              Resources.DebugMessageProductVersionValueEmpty,
                                                                              member.Name));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tries each Query-flag service for the reference and returns the first non-null result; a
        /// service that throws is logged and the next one is tried. Serializable complex types
        /// without a HostVersion are stamped with the default host version. An empty result is
        /// returned when no service answers.
        /// </summary>
        protected override GetItemResult OnRemoteGetItem(GetItemOptions options)
        {
            var reference = options.Item;
            if (reference == null)
                throw new ArgumentNullException("memberRef");
            foreach (var runtimeService in this.RuntimeServices.SupportingTypedItemRef(reference, HandlesTypeFlags.Query))
            {
                try
                {
                    var result = runtimeService.GetItem(options);
                    if (result != null)
                    {
                        if (result.Result is ComplexType ct && ct.Flags.Contains(ComplexTypeFlags.Serializable))
                        {
                            if (ct.HostVersion == null)
                            {
                                ct.HostVersion = this._defaultHostVersion;
                            }
                        }
                        return result;
                    }
                }
                catch (Exception e)
                {
                    DeploymentServer.LogErrorMessage(String.Format(CultureInfo.InvariantCulture, "GetItem(MemberRefBase memberRef, GetOptions options) Item: {0} ItemFlag: {1}", options.Item, options.IncludeFlags), e);
                }
            }
            return new GetItemResult();
        }

        /// <summary>
        /// Answers a find request in one of three ways by selection mode.
        /// DirectlyUsedByTheDefinition asks every distinct service that declares all SearchAll bits
        /// and concatenates results, duplicates included. UsedByTheDefinition fetches the item and
        /// returns its distinct references. Other modes ask the Query-flag services for the
        /// reference and merge results into a set. In both service loops a
        /// SmartObjectMethodNotFoundException is rethrown as a plain Exception with the same
        /// message, while other errors are logged and skipped.
        /// </summary>
        protected override FindItemsResult OnRemoteFindItem(QueryItemOptions options)
        {

            var memberRef = options.Item;
            if (options.SelectionMode == QueryItemSelectionMode.DirectlyUsedByTheDefinition)
            {
                List<TypedItemRefBase> resultItems = new List<TypedItemRefBase>();
                foreach (var runtimeService in this.RuntimeServices.Services.Distinct())
                {
                    // The masked comparison requires every bit of SearchAll; a service declaring
                    // only some of those bits is not asked.
                    if (runtimeService is ISupportSearchOptions && (((ISupportSearchOptions)runtimeService).SearchOptions & SearchOptions.SearchAll) == SearchOptions.SearchAll)
                    {
                        try
                        {
                            FindItemsResult itemResult = runtimeService.FindItems(options);
                            resultItems.AddRange(itemResult.Result);

                        }
                        catch (SourceCode.SmartObjects.Client.SmartObjectMethodNotFoundException ex)
                        {
                            throw new Exception(ex.Message);
                        }
                        catch (Exception e)
                        {
                            DeploymentServer.LogErrorMessage($@"FindItems(MemberRefBase memberRef, QueryOptions options) Item: {options.Item} ItemFlag: {options.IncludeFlags}", e);
                        }
                    }
                }
                return new FindItemsResult(resultItems);
            }
            else if (options.SelectionMode == QueryItemSelectionMode.UsedByTheDefinition)
            {
                List<TypedItemRefBase> resultItems = new List<TypedItemRefBase>();
                try
                {
                    // Errors fetching the item or its references are logged and produce an empty
                    // result rather than an exception.
                    var complexType = GetItem(GetItemOptions.Create(options.Item)).Result;
                    if (complexType != null)
                    {
                        resultItems.AddRange(complexType.GetReferences().OfType<TypedItemRefBase>().Distinct());
                    }
                }
                catch (Exception e)
                {
                    DeploymentServer.LogErrorMessage(String.Format(CultureInfo.InvariantCulture, "FindItems(MemberRefBase memberRef, QueryOptions options) Item: {0} ItemFlag: {1}", options.Item, options.IncludeFlags), e);
                }
                return new FindItemsResult(resultItems);
            }
            else
            {
                //find the runtime service that this belongs to
                HashSet<TypedItemRefBase> resultItems = new HashSet<TypedItemRefBase>();
                foreach (var runtimeService in this.RuntimeServices.SupportingTypedItemRef(memberRef, HandlesTypeFlags.Query))
                {
                    try
                    {
                        FindItemsResult result = runtimeService.FindItems(options);
                        resultItems.UnionWith(result.Result);

                    }
                    catch (SourceCode.SmartObjects.Client.SmartObjectMethodNotFoundException ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    catch (Exception e)
                    {
                        DeploymentServer.LogErrorMessage(String.Format(CultureInfo.InvariantCulture, "FindItems(MemberRefBase memberRef, QueryOptions options) Item: {0} ItemFlag: {1}", options.Item, options.IncludeFlags), e);
                    }
                }
                return new FindItemsResult(resultItems);
            }
        }

        /// <summary>
        /// Returns the first non-null version list from a Query-flag service implementing
        /// ISupportVersioning, or null when none gives one. The inner catch lets the next service
        /// be tried after a failure; the outer catch covers failures in the service lookup itself.
        /// </summary>
        protected override ItemVersions OnGetItemVersions(MemberRefBase memberRef)
        {
            try
            {
                foreach (var runtimeService in this.RuntimeServices.SupportingTypedItemRef(memberRef, HandlesTypeFlags.Query))
                {
                    try
                    {
                        if (runtimeService is ISupportVersioning)
                        {
                            var result = ((ISupportVersioning)runtimeService).GetItemVersions(memberRef);
                            if (result != null)
                            {
                                return result;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        DeploymentServer.LogErrorMessage("GetItemVersions", e);
                    }
                }
            }
            catch (Exception e)
            {
                DeploymentServer.LogErrorMessage("GetItemVersions", e);
            }
            return null;
        }

        /// <summary>
        /// Returns the first non-null definition stream from the Query-flag services. Each service
        /// is cast straight to ISupportDefinition, so a service without that interface throws
        /// InvalidCastException, which is logged before the next service is tried. Null is returned
        /// when no service supplies a stream.
        /// </summary>
        protected override Stream OnGetItemDefinition(MemberRefBase memberRef)
        {
            foreach (var runtimeService in this.RuntimeServices.SupportingTypedItemRef(memberRef, HandlesTypeFlags.Query))
            {
                try
                {
                    var result = ((ISupportDefinition)runtimeService).GetItemDefinition(memberRef);
                    if (result != null)
                    {
                        return result;
                    }
                }
                catch (Exception e)
                {
                    DeploymentServer.LogErrorMessage(String.Format(CultureInfo.InvariantCulture, "GetItemDefinition(MemberRefBase memberRef) Name: {0} NameSpace: {1}", memberRef.Name, memberRef.Namespace), e);
                }
            }
            return null;
        }

        protected override IEnumerable<ComplexType> OnGetBaseTypes()
        {
            return base.CachedQueryContext.GetBaseTypes();
        }

        /// <summary>
        /// Turns export metadata into abstract service base types. All five keys must be present
        /// and hold arrays of the expected types; entries are read by index across the arrays. An
        /// entry with name and namespace becomes a Service and Abstract complex type, with a base
        /// reference when both base name and namespace are given, and with Serializable added when
        /// its flags include DeploymentOrchestration. Example: names {A, empty}, namespaces {n1,
        /// n2} make A a type in n1 and add n2 to the namespace set.
        /// </summary>
        private static void ReadMetadata(HashSet<ComplexType> baseTypes, HashSet<string> namespaces, IDictionary<string, object> md)
        {
            object name;
            object namespc;
            object bnamespc;
            object bname;
            object flgsValue;
            if (md.TryGetValue("Name", out name) && md.TryGetValue("Namespace", out namespc) && md.TryGetValue("BaseNamespace", out bnamespc) && md.TryGetValue("BaseName", out bname) && md.TryGetValue("Flags", out flgsValue))
            {
                if (name is string[] && namespc is string[] && bname is string[] && bnamespc is string[] && flgsValue is HandlesTypeFlags[])
                {
                    string[] names = (string[])name;
                    string[] namespcs = (string[])namespc;
                    string[] bnames = (string[])bname;
                    string[] bnamespcs = (string[])bnamespc;
                    HandlesTypeFlags[] flgs1 = (HandlesTypeFlags[])flgsValue;
                    // Only the name and namespace arrays are checked for equal length; the loop
                    // indexes the other three arrays by the same position.
                    if (names.Length == namespcs.Length)
                    {
                        for (int i = 0; i < names.Length; i++)
                        {
                            string stringName1 = names[i];
                            string stringNamespc1 = namespcs[i];
                            string stringBaseName1 = bnames[i];
                            string stringBaseNamepsc1 = bnamespcs[i];
                            HandlesTypeFlags flgs2 = flgs1[i];
                            if (!String.IsNullOrEmpty(stringNamespc1) && !String.IsNullOrEmpty(stringName1))
                            {
                                bool wasExplicitlyDeclared = (flgs2 & HandlesTypeFlags.DeploymentOrchestration) == HandlesTypeFlags.DeploymentOrchestration;

                                if (!String.IsNullOrEmpty(stringBaseNamepsc1) && !String.IsNullOrEmpty(stringBaseName1))
                                {
                                    ComplexType ct = new ComplexType(stringName1, stringNamespc1, new TypeRef(stringBaseName1, stringBaseNamepsc1)) { Flags = ComplexTypeFlags.Service | ComplexTypeFlags.Abstract };
                                    if (wasExplicitlyDeclared)
                                    {
                                        ct.Flags |= ComplexTypeFlags.Serializable;
                                    }
                                    baseTypes.Add(ct);
                                }
                                else
                                {
                                    ComplexType ct = new ComplexType(stringName1, stringNamespc1) { Flags = ComplexTypeFlags.Service | ComplexTypeFlags.Abstract };
                                    if (wasExplicitlyDeclared)
                                    {
                                        ct.Flags |= ComplexTypeFlags.Serializable;
                                    }
                                    baseTypes.Add(ct);
                                }
                            }
                            // An entry with a namespace but no name declares a whole namespace
                            // rather than a type.
                            if (!String.IsNullOrEmpty(stringNamespc1) && String.IsNullOrEmpty(stringName1))
                            {
                                namespaces.Add(stringNamespc1);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Expires the item in the session cache, then in each runtime service for the reference
        /// that implements ISupportCacheExpiry, so service-side caches do not serve the old
        /// version.
        /// </summary>
        protected override void OnExpireItemCache(TypedItemRefBase item)
        {
            this.CachedQueryContext.ExpireItem(item);
            foreach (var cacheExp in this.RuntimeServices.SupportingTypedItemRef(item, HandlesTypeFlags.Default).OfType<ISupportCacheExpiry>())
            {
                cacheExp.ExpireItem(item);
            }
        }
        /// <summary>
        /// Clears every cache-expiring service first, then the session cache.
        /// </summary>
        protected override void OnClearCache()
        {
            foreach (var cacheExp in this.RuntimeServices.Services.OfType<ISupportCacheExpiry>())
            {
                cacheExp.ExpireAll();
            }
            this.CachedQueryContext.ExpireAll();
        }

        #region [- Solution Packager -]

        /// <summary>
        /// Body of an asynchronous packaging run. Discovery selects the items; if it succeeds, they
        /// are optionally validated, added to the model, parent categories are added on request
        /// with requirements relaxed for references the package does not contain, and the model is
        /// revalidated. The tuple returns the items and a result marked successful or not. The
        /// finally block clears PackagingInProgress and completes the progress even when an
        /// exception escapes.
        /// </summary>
        private Tuple<IEnumerable<ComplexType>, PackageItemResult> AsyncPackageItems(PackageItemOptions options)
        {
            try
            {
                this.PackageProgress.SetCount(0, 0);

                IEnumerable<ComplexType> items;
                // OnDiscoverItems returns false when package validation found errors; the
                // discovered items are still returned with an unsuccessful result.
                if (this.OnDiscoverItems(options, out items))
                {
                    if (options.ValidatePackage)
                    {
                        // Validate collection (must actually occur in the runtime process since the items are not persisted into the model at this point
                        using (IValidationManager manager = new ValidationManager(this, this.CachedQueryContext,
                                                                                  ValidationOptions.DoNotCompare | ValidationOptions.RecurseReferences,
                                                                                  this.ValidationResults))
                        {
                            foreach (var item in items)
                            {
                                manager.Validate(item);
                            }
                        }
                        // HasErrors covers all stored validation results, so an error recorded
                        // earlier in the session also fails packaging here.
                        if (this.ValidationResults.HasErrors)
                        {
                            return new Tuple<IEnumerable<ComplexType>, PackageItemResult>(items, new PackageItemResult(this.ValidationResults, false));
                        }
                        // Before the model is validated and before the items are added to the model the base types must
                        // first be added to the validation context
                        this._baseTypeContext.Add(this.CachedQueryContext.GetBaseTypes());
                        ((IValidationManager)this.Model).Validate(this._baseTypeContext);
                    }
                    this.AddItemsToModel(items);
                    // Keeps the total raised by discovery and sets the processed count to the
                    // number of discovered items.
                    this.PackageProgress.SetCount(this.PackageProgress.TotalItemCount, items.Count());

                    //Include Parent categories if needed
                    if (options.IncludeParentCategories)
                    {
                        //Sort out the categories first
                        var catSet = new HashSet<ComplexType>();
                        // Category items themselves are skipped; only the categories of other
                        // items are gathered, and each one not already among the items raises the
                        // progress total by one.
                        foreach (var item in items)
                        {
                            if (!item.IsInheritedFrom("Category", "urn:SourceCode/Category"))
                            {
                                foreach (var catType in GetCategoryDependencies(item, options.ExcludedBaseTypes))
                                {
                                    if (!items.Contains(catType))
                                    {
                                        catSet.Add(catType);
                                        this.PackageProgress.SetCount(this.PackageProgress.TotalItemCount + 1, this.PackageProgress.ProcessedItemCount);
                                    }
                                }
                            }
                        }
                        this.AddItemsToModel(catSet);
                        this.PackageProgress.SetCount(this.PackageProgress.TotalItemCount, this.PackageProgress.TotalItemCount);

                        // ToList gives a new List, which is what makes the cast in the next
                        // statement valid; the discovered collection itself is a HashSet.
                        items = items.ToList();
                        ((List<ComplexType>)items).AddRange(catSet);

                        //Also do the category removal check
                        foreach (var item in items.Where(x => x.IsInheritedFrom("Category", "urn:SourceCode/Category")))
                        {
                            // A category reference that names neither a gathered category nor any
                            // packaged item, compared case-insensitively by name and namespace, is
                            // marked not required so it does not count as a missing dependency of
                            // the package.
                            foreach (var reference in item.References.OfType<TypeRef>())
                            {
                                bool found = catSet.Any(x => x.Name.Equals(reference.Name, StringComparison.OrdinalIgnoreCase) &&
                                                         x.Namespace.Equals(reference.Namespace, StringComparison.OrdinalIgnoreCase));
                                bool iscat = items.Any(x => x.Name.Equals(reference.Name, StringComparison.OrdinalIgnoreCase) &&
                                                   x.Namespace.Equals(reference.Namespace, StringComparison.OrdinalIgnoreCase));
                                if (!found && !iscat)
                                {
                                    reference.Required = false;
                                }
                            }
                        }

                        // Association references of packaged smart objects are made optional when
                        // the association itself is not in the package; this runs only when parent
                        // categories are included.
                        foreach (var item in items.Where(x => x.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects")))
                        {
                            foreach (var reference in item.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("SmartObject Association", "urn:SourceCode/SmartObjects")).Distinct())
                            {
                                if (!items.Any(x => x.Name.Equals(reference.Name, StringComparison.OrdinalIgnoreCase) && x.Namespace.Equals(reference.Namespace, StringComparison.OrdinalIgnoreCase)))
                                {
                                    reference.Required = false;
                                }
                            }
                        }
                    }

                    // Now to validate the model again
                    if (options.ValidatePackage)
                    {
                        foreach (var item in items)
                        {
                            // Stored error results belonging to a packaged item or its members are
                            // removed before revalidating, so the model validation below sets the
                            // final state; ToList snapshots them before removal.
                            foreach (var validationResult in this.ValidationResults.Where(x => ((x.Source.Id == item.Id) || (x.SourceOwner != null && (x.SourceOwner.Id == item.Id))) && x.Type == ValidationResultType.Error).ToList())
                            {
                                this.ValidationResults.Remove(validationResult);
                            }
                        }
                        // Before the model is validated and before the items are added to the model the base types must
                        // first be added to the validation context
                        this._baseTypeContext.Add(this.CachedQueryContext.GetBaseTypes());
                        ((IValidationManager)this.Model).Validate(this._baseTypeContext);
                    }
                    // The successful result carries both the session's validation results and the
                    // model's own, plus the model properties.
                    return new Tuple<IEnumerable<ComplexType>, PackageItemResult>(items, new PackageItemResult(this.ValidationResults, ((IValidationManager)this.Model).ValidationResults, true, this.Model.ModelProperties));
                }
                return new Tuple<IEnumerable<ComplexType>, PackageItemResult>(items, new PackageItemResult(this.ValidationResults, false));
            }
            finally
            {
                base.PackagingInProgress = false;
                this.PackageProgress.Complete();
            }
        }

        /// <summary>
        /// Lazily yields the category references of a category and their subcategories. A reference
        /// that does not resolve to a ComplexType is skipped.
        /// </summary>
        public IEnumerable<ComplexType> GetSubCategories(ComplexType categoryCT, PackageItemOptions options)
        {
            foreach (TypeRef reference in categoryCT.References)
            {
                // Only references that inherit from the Category type are followed.
                if (reference.IsInheritedFrom("Category", "urn:SourceCode/Category"))
                {
                    // Each subcategory is fetched through the packaging lookup, so it is packaged
                    // and re-cached like any other item.
                    var catReferenceComplexType = this.PackageItemInternal(options, GetItemOptions.Create(reference)).Result as ComplexType;
                    if (catReferenceComplexType == null)
                    {
                        continue;
                    }

                    // Depth-first: a category is yielded before its own subcategories. No visited
                    // set is kept, so a category reached by two paths is yielded twice; the caller
                    // collects them into a HashSet.
                    yield return catReferenceComplexType;

                    if (catReferenceComplexType.References.Count > 0)
                    {
                        foreach (var subcategories in this.GetSubCategories(catReferenceComplexType,options))
                        {
                            yield return subcategories;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Chooses the items to package. Each distinct requested item is resolved to a complex type
        /// and pushed on a fresh work stack with its mode; categories requested in None mode also
        /// collect their subcategories, which GetDependencies uses when deciding dependency flags.
        /// The loop then pops items until the stack is empty, while GetDependencies and
        /// GetAssociations push more. Only serializable types are kept, each name and namespace
        /// once. With validation on, runtime-service validation results are stored and the return
        /// value reports whether any errors exist.
        /// </summary>
        protected override bool OnDiscoverItems(PackageItemOptions options, out IEnumerable<ComplexType> items)
        {
            var returnItems = new HashSet<ComplexType>();

            _recursionPreventionStack = new TypedItemBaseStack();
            _referencesChecked = new HashSet<Tuple<string, string>>();

            var categoriesHashSet = new HashSet<ComplexType>();

            // Build up the item stack so that recursion may be used to recurse references.
            foreach (var exportItem in options.Items.Distinct())
            {
                ITypedItem item = exportItem.Item1;
                ComplexType type = null;
                // A requested reference is packaged through the services; a requested complex type
                // is used as is; any other item kind is ignored.
                if (item is TypeRef)
                {
                    type = this.PackageItemInternal(options, GetItemOptions.Create((TypeRef)item)).Result as ComplexType;
                }
                if (item is ComplexType)
                {
                    type = (ComplexType)item;
                }

                // Intially Build the Categories reference list
                if (type != null)
                {
                    // For Category go fetch the subcategories as well
                    if (item.IsInheritedFrom("Category", "urn:SourceCode/Category") && exportItem.Item2 == PackageItemMode.None)
                    {
                        categoriesHashSet.Add(type);
                        foreach (var subCategory in GetSubCategories(type, options))
                        {
                            categoriesHashSet.Add(subCategory);
                        }
                        item = type;
                    }

                    // The stack refuses a second push of the same name and namespace, so a
                    // duplicate request under another mode is dropped and the first mode wins.
                    _recursionPreventionStack.Push(new Tuple<ITypedItem, PackageItemMode, bool>(type, exportItem.Item2, false));
                }
            }
            
            // First go over the main branches and fetch the relevant references
            while (_recursionPreventionStack.Count > 0)
            {
                Tuple<ITypedItem, PackageItemMode, bool> reference;
                // Items pushed by GetDependencies and GetAssociations during this loop are popped
                // in later iterations until none remain.
                if (_recursionPreventionStack.TryPop(out reference))
                {
                    ComplexType type = null;
                    if (reference.Item1 is TypeRef)
                    {
                        type = this.PackageItemInternal(options, GetItemOptions.Create((TypeRef)reference.Item1)).Result as ComplexType;
                    }
                    if (reference.Item1 is ComplexType)
                    {
                        type = (ComplexType)reference.Item1;
                    }

                    if (type != null && type.Flags.Contains(ComplexTypeFlags.Serializable))
                    {

                        // Service Instance types always get the Service flag, whatever mode they
                        // were requested in.
                        if (type.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects"))
                        {
                            type.Flags |= ComplexTypeFlags.Service;
                        }

                        // This name and namespace check is case-sensitive, unlike the
                        // case-insensitive checks used for categories and associations.
                        if (!returnItems.Where(x => x.Name.Equals(type.Name) &&
                                                               x.Namespace.Equals(type.Namespace)).Any())
                        {
                            // None mode packages the item with its full dependency walk.
                            if (reference.Item2 == PackageItemMode.None)
                            {
                                this.GetDependencies(options, type, options.ExcludedBaseTypes, false, categoriesHashSet);
                                returnItems.Add(type);
                            }
                            else
                            {
                                // The mode must equal the Service and Data combination exactly;
                                // SmartObjectData types are excluded from this step.
                                if (reference.Item2 == (PackageItemMode.Service | PackageItemMode.Data) &&
                                    !type.IsInheritedFrom("SmartObjectData", "urn:SourceCode/SmartObjects"))
                                {
                                    type.Flags |= ComplexTypeFlags.Service;
                                    returnItems.Add(type);
                                }

                                // Conditionally remove Workflow Control workflows
                                if (type.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow"))
                                {
                                    // Each process referenced by a workflow is fetched and decided
                                    // by the workflow's Service flag, and is added to the result
                                    // either way.
                                    foreach (var process in type.References.OfType<TypeRef>()
                                                                .Where(x => x.IsInheritedFrom("Process", "urn:SourceCode/Workflow")))
                                    {
                                        var refType = this.GetItem(GetItemOptions.Create(process)).Result as ComplexType;
                                        if (refType != null)
                                        {
                                            // A workflow without the Service flag clears the flag
                                            // on its processes; removing before adding replaces
                                            // any equal entry already collected with the fetched
                                            // instance.
                                            if (!type.Flags.Contains(ComplexTypeFlags.Service))
                                            {
                                                // Remove from process list
                                                returnItems.Remove(refType);
                                                // If Workflow Control is not selected then do not package its dependencies
                                                refType.Flags &= ~ComplexTypeFlags.Service;
                                            }
                                            else if (type.Flags.Contains(ComplexTypeFlags.Service))
                                            {
                                                // For a Service workflow, a process not requested on
                                                // its own in None mode gets the Service flag; if it
                                                // was requested that way, the workflow loses its
                                                // flag instead.
                                                if (!options.Items.Any(x => x.Item1.Name.Equals(refType.Name) && x.Item1.Namespace.Equals(refType.Namespace) &&
                                                                            x.Item2 == PackageItemMode.None))
                                                {
                                                    // Remove from process list
                                                    returnItems.Remove(refType);
                                                    refType.Flags |= ComplexTypeFlags.Service;
                                                }
                                                else
                                                {
                                                    // Make sure we don't pack the item in the process list for the server just the client
                                                    type.Flags &= ~ComplexTypeFlags.Service;
                                                }
                                            }
                                            returnItems.Add(refType);
                                        }
                                    }
                                }
                                // Conditionally remove Processes
                                if (type.IsInheritedFrom("Process", "urn:SourceCode/Workflow") && type.Flags.Contains(ComplexTypeFlags.Service) &&
                                    options.Items.Where(x => x.Item1.Name.Equals(type.Name) && x.Item1.Namespace.Equals("urn:SourceCode/WebWorkflows") &&
                                                             x.Item2 == PackageItemMode.None).Any())
                                {
                                    type.Flags &= ~ComplexTypeFlags.Service;
                                }
                                if (type.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects"))
                                {
                                    // May push association types whose other end is already
                                    // collected.
                                    this.GetAssociations(options, type, returnItems);
                                }
                                // In the non-None modes categories are not added here; they enter
                                // the package through the category handling in AsyncPackageItems.
                                if (!type.IsInheritedFrom("Category", "urn:SourceCode/Category"))
                                {
                                    returnItems.Add(type);
                                }
                            }
                        }
                    }
                }
            }
            items = returnItems;
            if (options.ValidatePackage)
            {
                foreach (ComplexType item in items)
                {
                    // ValidateServiceItem never returns null, so this pattern always matches and
                    // each result is added to the session's validation results.
                    if (this.ValidateServiceItem(item) is IValidationResults value)
                    {
                        foreach (ValidationResult v in value)
                        {
                            this.ValidationResults.Add(v);
                        }
                    }
                }
                return !this.ValidationResults.HasErrors;
            }
            return true;
        }

        /// <summary>
        /// Fetches an item for packaging. Each Query-flag service is tried in turn: a packaging
        /// service gets a PackagingContext, and its result is stamped with the default host version
        /// when missing and re-cached; otherwise the session's normal GetItem lookup is used. The
        /// first non-null result is returned, a throwing service is logged and skipped, and an
        /// empty result is returned when nothing answers.
        /// </summary>
        private GetItemResult PackageItemInternal(PackageItemOptions packageOptions, GetItemOptions options)
        {
            var reference = options.Item;
            if (reference == null)
                throw new ArgumentNullException("memberRef");
            var supportedRuntimeServices = this.RuntimeServices.SupportingTypedItemRef(reference, HandlesTypeFlags.Query).ToArray();

            // No supporting service is not an error here: the exception is only built for logging,
            // and the loop below then does nothing, giving an empty result.
            if (supportedRuntimeServices.Length == 0)
            {
                PackagingNotSupportedException ex = new PackagingNotSupportedException(string.Format(CultureInfo.InvariantCulture, Resources.NoSupportingRuntimeService, options.Item.Name, options.Item.Namespace));

                DeploymentServer.LogErrorMessage(string.Format(CultureInfo.InvariantCulture,
                                                               Resources.PackageItemInternalExceptionLog,
                                                               options.Item, options.IncludeFlags), ex);
            }
            foreach (var runtimeService in supportedRuntimeServices)
            {
                try
                {
                    GetItemResult itemResult = null;
                    if (runtimeService is ISupportPackaging)
                    {
                        using (var context = new PackagingContext(this, this.Model.ModelProperties, packageOptions, options))
                        {
                            ((ISupportPackaging)runtimeService).Package(context);
                            if (context.Result != null)
                            {
                                if (context.Result != null && context.Result.Flags.Contains(ComplexTypeFlags.Serializable))
                                {
                                    if (context.Result.HostVersion == null)
                                    {
                                        context.Result.HostVersion = this._defaultHostVersion;
                                    }
                                }

                                itemResult = new GetItemResult(context.Result);

                                //refresh the cache of the item
                                this.CachedQueryContext.ExpireItem(context.Result);
                                //save or the cache will FAIL
                                this.CachedQueryContext.Add(context.Result, options.IncludeFlags);
                            }
                        }
                    }
                    // Falls back to the regular lookup when the service cannot package or produced
                    // nothing.
                    if (itemResult == null)
                    {
                        itemResult = this.GetItem(options);
                    }
                    if (itemResult != null)
                    {
                        return itemResult;
                    }
                }
                catch (Exception e)
                {
                    DeploymentServer.LogErrorMessage(string.Format(CultureInfo.InvariantCulture,
                                                                   Resources.PackageItemInternalExceptionLog,
                                                                   options.Item, options.IncludeFlags), e);
                }
            }
            return new GetItemResult();
        }

        /// <summary>
        /// Queues associations of a smart object for packaging. For each association reference, the
        /// packaged association's first property reference whose target is not this smart object
        /// (compared case-insensitively) marks the other end. The association is pushed only when
        /// that other end is already collected, in Data mode and with the third value true when the
        /// packaging mode is Service. Example: with A and B associated, processing A after B is
        /// collected pushes the association; processing B later tries again, but the stack refuses
        /// the repeat name.
        /// </summary>
        private void GetAssociations(PackageItemOptions options, ComplexType ct, HashSet<ComplexType> returnItems)
        {
            foreach (
                var assoRef in
                    ct.References.OfType<TypeRef>()
                      .Where(x => x.IsInheritedFrom("SmartObject Association",
                                                    "urn:SourceCode/SmartObjects")))
            {
                var assoCt = this.PackageItemInternal(options, GetItemOptions.Create(assoRef)).Result as ComplexType;
                if (assoCt != null && assoCt.Flags.Contains(ComplexTypeFlags.Serializable))
                {
                    // These conditions are required to determine whether the child and parent properties are present for the same association reference
                    var reference =
                        assoCt.References.OfType<PropertyRef>()
                              .Where(
                                  x =>
                                  !(((MemberRefBase)x.Target).Name.Equals(ct.Name, StringComparison.OrdinalIgnoreCase) &&
                                    ((MemberRefBase)x.Target).Namespace.Equals(ct.Namespace, StringComparison.OrdinalIgnoreCase)))
                              .FirstOrDefault();
                    if (reference != null
                        && returnItems.Where(
                            x =>
                            x.Name.Equals(((MemberRefBase)reference.Target).Name,StringComparison.OrdinalIgnoreCase) &&
                            x.Namespace.Equals(((MemberRefBase)reference.Target).Namespace, StringComparison.OrdinalIgnoreCase)).Any())
                    {
                        this._recursionPreventionStack.Push(
                            new Tuple<ITypedItem, PackageItemMode, bool>(assoCt, PackageItemMode.Data, options.PackageItemMode == PackageItemMode.Service));
                    }
                }
            }
        }

        /// <summary>
        /// Walks the required type references used by an item, recursively. It filters out return
        /// types, some SharePoint and SmartForms base types, items already pushed or checked,
        /// cached base types, SmartForms Action and Handler, excluded base types and references
        /// whose base type is not abstract. Each remaining serializable dependency may get its
        /// Service flag set or cleared, or a halt, from mode and category rules; it raises the
        /// progress total, is walked further unless halted or flagged Service, and is pushed on the
        /// work stack.
        /// </summary>
        private void GetDependencies(PackageItemOptions options, ComplexType ct, IEnumerable<TypedItemRefBase> excludeBaseTypes,
            bool haltAfterFirstLevelDependency = false, HashSet<ComplexType> categoriesToCheck = null)
        {
            foreach (var reference in FindItems(QueryItemOptions.Create(ct.GetReference(), QueryItemSelectionMode.UsedByTheDefinition)).Result.OfType<TypeRef>().Where(x => x.Required).Distinct())
            {
                // Starts from the caller's value; discovery passes false.
                bool mustHalt = haltAfterFirstLevelDependency;
                // Ordinal EndsWith does not apply here: the default overload is culture-sensitive,
                // which makes no difference for this ASCII suffix.
                if (!reference.Namespace.EndsWith("/ReturnType"))
                {
                    if (reference.BaseType != null && reference.BaseType.Namespace.Equals("urn:SourceCode/SharePoint") && (reference.BaseType.Name.Equals("Field", StringComparison.OrdinalIgnoreCase) || reference.BaseType.Name.Equals("Server", StringComparison.OrdinalIgnoreCase) || reference.BaseType.Name.Equals("List", StringComparison.OrdinalIgnoreCase) || reference.BaseType.Name.Equals("Site", StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }
                    if (reference.BaseType != null && reference.BaseType.Namespace.Equals("urn:SourceCode/SmartForms") && (reference.BaseType.Name.Equals("Rule", StringComparison.OrdinalIgnoreCase) || reference.BaseType.Name.Equals("State", StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }
                    // Short-circuiting means the checked set records a reference only once it
                    // passes the stack test; from then on it counts as checked even if a later
                    // filter rejects it. This set, not the stack, stops a cycle back to a
                    // dependency still being walked, since that dependency is pushed only after
                    // its own walk.
                    if (!this._recursionPreventionStack.Contains(reference) && this._referencesChecked.Add(new Tuple<string, string>(reference.Name, reference.Namespace)) && !base.CachedQueryContext.ContainsBaseType(reference))
                    {
                        // True unless both the name is Action and the namespace is SmartForms
                        // (case-insensitive); the next line applies the same test for Handler.
                        bool notAction = !reference.Name.Equals("Action", StringComparison.OrdinalIgnoreCase) || !reference.Namespace.Equals("urn:SourceCode/SmartForms", StringComparison.OrdinalIgnoreCase);
                        if (notAction && (!reference.Name.Equals("Handler", StringComparison.OrdinalIgnoreCase) || !reference.Namespace.Equals("urn:SourceCode/SmartForms", StringComparison.OrdinalIgnoreCase)))
                        {
                            bool exclude = false;
                            foreach (var excludeType in excludeBaseTypes)
                            {
                                if (reference.IsInheritedFrom(excludeType.Name, excludeType.Namespace))
                                {
                                    exclude = true;
                                    break;
                                }
                            }
                            if (!exclude)
                            {
                                // Only dependencies with no base type or an abstract base type are
                                // packaged; the cached base type is cast to ComplexType to read
                                // its flags.
                                if (reference.BaseType == null || ((ComplexType)base.CachedQueryContext.GetItem(GetItemOptions.Create(reference.BaseType)).Result).Flags.Contains(ComplexTypeFlags.Abstract))
                                {
                                    var complexType = this.PackageItemInternal(options, GetItemOptions.Create(reference)).Result as ComplexType;
                                    if (complexType != null && complexType.Flags.Contains(ComplexTypeFlags.Serializable))
                                    {
                                        if (options.PackageItemMode != PackageItemMode.None)
                                        {
                                            if (!complexType.IsInheritedFrom("Category", "urn:SourceCode/Category"))
                                            {
                                                // Only the first category found for the dependency
                                                // is used; the lazy query stops after it.
                                                var categoryCT = GetCategoryDependencies(complexType, options.ExcludedBaseTypes).FirstOrDefault();
                                                var categoryExists = false;
                                                if (categoryCT != null && categoriesToCheck != null && categoriesToCheck.Count > 0)
                                                {
                                                    // Iterates every category to check. One that
                                                    // references the dependency's category or is that
                                                    // category clears Service in Service mode or halts
                                                    // in Data mode, and stops further changes. Earlier
                                                    // non-matching categories set Service or halt first.
                                                    // Example: checks X then Y with category Y: X sets
                                                    // Service, Y clears it, ending cleared.
                                                    foreach (var categoryCheckCT in categoriesToCheck)
                                                    {
                                                        bool found =
                                                            categoryCheckCT.References.Count(
                                                                x =>x.Name.Equals(categoryCT.Name) &&x.Namespace.Equals(categoryCT.Namespace)) > 0;
                                                        bool oldCategory = categoryCheckCT.Name.Equals(categoryCT.Name) && categoryCheckCT.Namespace.Equals(categoryCT.Namespace);
                                                        if (found || oldCategory)
                                                        {
                                                            if (options.PackageItemMode == PackageItemMode.Service)
                                                            {
                                                                complexType.Flags &= ~ComplexTypeFlags.Service;
                                                            }
                                                            else if (options.PackageItemMode == PackageItemMode.Data)
                                                            {
                                                                mustHalt = true;
                                                            }
                                                            categoryExists = true;
                                                            continue;
                                                        }
                                                        if (categoryExists)
                                                        {
                                                            continue;
                                                        }
                                                        if (options.PackageItemMode == PackageItemMode.Service)
                                                        {
                                                            complexType.Flags |= ComplexTypeFlags.Service;
                                                        }
                                                        else if (options.PackageItemMode == PackageItemMode.Data)
                                                        {
                                                            mustHalt = true;
                                                        }
                                                    }
                                                }
                                                else if (options.PackageItemMode == PackageItemMode.Service)
                                                {
                                                    if (complexType.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects") ||
                                                        complexType.IsInheritedFrom("View", "urn:SourceCode/SmartForms") ||
                                                        complexType.IsInheritedFrom("Form", "urn:SourceCode/SmartForms") ||
                                                        complexType.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow"))
                                                    {
                                                        complexType.Flags |= ComplexTypeFlags.Service;
                                                    }
                                                }

                                                // A dependency is halted when no category matched
                                                // (or a halt is already set), unless the parent is a
                                                // Workflow, Process or SharePoint WorkflowSetting or
                                                // the dependency is an association.
                                                if ((!categoryExists || mustHalt) && !ct.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow") &&
                                                    !ct.IsInheritedFrom("Process", "urn:SourceCode/Workflow") &&
                                                    !ct.IsInheritedFrom("WorkflowSetting", "urn:SourceCode/SharePoint") &&
                                                    !complexType.IsInheritedFrom("SmartObject Association",
                                                                                 "urn:SourceCode/SmartObjects"))
                                                {
                                                    mustHalt = true;
                                                }
                                                // Dependencies with a SharePoint base type are
                                                // always walked further, overriding any halt set
                                                // above.
                                                if (reference.BaseType != null && reference.BaseType.Namespace.Equals("urn:SourceCode/SharePoint"))
                                                {
                                                    mustHalt = false;
                                                }
                                            }
                                            else
                                            {
                                                // Category dependencies join the set to check, so
                                                // categories found earlier in the walk affect
                                                // decisions for later dependencies.
                                                categoriesToCheck.Add(complexType);
                                            }
                                        }
                                        // Raises the total by one and sets the processed count to
                                        // zero for each accepted dependency.
                                        this.PackageProgress.SetCount(this.PackageProgress.TotalItemCount + 1, 0);
                                        // A halted or Service-flagged dependency is packaged
                                        // itself but its own dependencies are not walked.
                                        if (!mustHalt && (complexType.Flags & ComplexTypeFlags.Service) != ComplexTypeFlags.Service)
                                        {
                                            this.GetDependencies(options, complexType, excludeBaseTypes, false, categoriesToCheck);
                                        }
                                        // Pushed after its own walk, so the stack refuses any
                                        // later push of the same name; the third value is true
                                        // when the packaging mode is Service.
                                        this._recursionPreventionStack.Push(new Tuple<ITypedItem, PackageItemMode, bool>(complexType, options.PackageItemMode, options.PackageItemMode == PackageItemMode.Service));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lazily yields a type's categories and, depth-first after each, that category's own
        /// categories. Nothing is yielded when any excluded base type inherits from Category. Only
        /// serializable categories are yielded and followed; no visited set is kept.
        /// </summary>
        private IEnumerable<ComplexType> GetCategoryDependencies(ComplexType ct, IEnumerable<TypedItemRefBase> excludeBaseTypes)
        {
            if (excludeBaseTypes.Any(x => x.IsInheritedFrom("Category", "urn:SourceCode/Category")))
            {
                yield break;
            }

            // Only direct references count here, and only those inheriting from the Category type;
            // the find runs when enumeration starts, not when the method is called.
            var references = FindItems(QueryItemOptions.Create(ct.GetReference(), QueryItemSelectionMode.DirectlyUsedByTheDefinition)).Result
                                         .OfType<TypeRef>().Where(x => x.IsInheritedFrom("Category", "urn:SourceCode/Category"));
            foreach (var reference in references)
            {
                var referenceComplexType = GetItem(GetItemOptions.Create(reference)).Result as ComplexType;
                if (referenceComplexType != null && referenceComplexType.Flags.Contains(ComplexTypeFlags.Serializable))
                {
                    yield return referenceComplexType;
                    foreach (var subReferenceCT in GetCategoryDependencies(referenceComplexType, excludeBaseTypes))
                    {
                        yield return subReferenceCT;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the smart object references a SmartObjectData type for which the model
        /// holds at least one complex type with the same name and namespace.
        /// </summary>
        private bool SmartObjectHasData(ComplexType smartObject)
        {
            foreach (var reference in smartObject.References.OfType<TypeRef>())
            {
                if (reference.IsInheritedFrom("SmartObjectData", "urn:SourceCode/SmartObjects"))
                {
                    if (this.Model.GetModelItemsByName<ComplexType>(reference.Name, reference.Namespace).Any())
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Finds the SharePoint site service by building a reference in the SharePoint Items
        /// namespace with Site as base type; the reference is used only to select the service. If
        /// the first supporting service is not of that concrete type, an empty sequence is
        /// returned.
        /// </summary>
        public override IEnumerable<TypeRef> GetSPSitesForMapping(string serverURL, string rootWebURL)
        {
            var typeRef = new TypeRef("na", "urn:SourceCode/SharePoint/Items", new TypeRef("Site", "urn:SourceCode/SharePoint"));
            var sharepointRuntimeService = this.RuntimeServices.SupportingTypedItemRef(typeRef, HandlesTypeFlags.Default).FirstOrDefault() as SourceCode.Runtime.Services.SharePoint.SPSiteServiceRuntimeService;
            if (sharepointRuntimeService != null)
            {
                return sharepointRuntimeService.GetSPSitesForMapping(serverURL, rootWebURL);
            }
            return Enumerable.Empty<TypeRef>();
        }

        #endregion

        // Used during deployment to dynamically locate a deployment service and
        // collation component for a supplied item
        private ISupportDeployment GetSupportingService(ITypedItem item)
        {
            //need an ITypedItem
            TypedItemRefBase itemRef = item as TypedItemRefBase;
            // Resolves the same service and collator as the lookup callback in
            // CreateDeploymentPlan: references are used directly, base items through their
            // reference, and other items get null.
            if (itemRef == null)
            {
                TypedItemBase itemTRef = item as TypedItemBase;
                if (itemTRef == null)
                    return null;
                else
                    itemRef = (itemTRef).GetReference();
            }

            //Get the collator first
            var collator =
                CollationServices.SupportingTypedItemRef(itemRef, HandlesTypeFlags.DeploymentOrchestration).FirstOrDefault();
            if (collator != null)
            {
                // Stored by type handle, so the latest collator of a given class replaces an
                // earlier one.
                var handle = collator.GetType().TypeHandle;
                _collators[handle] = collator;
            }

            //Other runtime services
            var service = RuntimeServices.SupportingTypedItemRef(itemRef, HandlesTypeFlags.DeploymentOrchestration).FirstOrDefault();

            if (service == null)
                return null;
            return service;
        }


        /// <summary>
        /// Stack of pending discovery entries that refuses duplicates by name and namespace. The
        /// entry tuple holds the item, its package mode and a flag; every name pushed stays in the
        /// set after popping, so an item is accepted at most once until Clear.
        /// </summary>
        internal class TypedItemBaseStack
        {
            /// <summary>
            /// LIFO order: the entry pushed last is popped first.
            /// </summary>
            private Stack<Tuple<ITypedItem, PackageItemMode, bool>> TR;
            /// <summary>
            /// Records every name and namespace ever pushed; TryPop does not remove from it.
            /// </summary>
            private HashSet<Tuple<string, string>> HS;
            public TypedItemBaseStack()
            {
                TR = new Stack<Tuple<ITypedItem, PackageItemMode, bool>>();
                HS = new HashSet<Tuple<string, string>>();
            }
            /// <summary>
            /// Pushes the item in None mode with the flag false; returns false and pushes nothing
            /// when the name and namespace were already pushed.
            /// </summary>
            public bool Push(ITypedItem tr)
            {
                if (HS.Add(Tuple.Create(tr.Name, tr.Namespace)))
                {
                    TR.Push(new Tuple<ITypedItem, PackageItemMode, bool>(tr, PackageItemMode.None, false));
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Same duplicate rule as the single-item overload, keyed on the tuple's item name and
            /// namespace, keeping the supplied mode and flag.
            /// </summary>
            public bool Push(Tuple<ITypedItem, PackageItemMode, bool> tuple)
            {
                if (HS.Add(Tuple.Create(tuple.Item1.Name, tuple.Item1.Namespace)))
                {
                    TR.Push(tuple);
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Returns false with a null entry when the stack is empty.
            /// </summary>
            public bool TryPop(out Tuple<ITypedItem, PackageItemMode, bool> tr)
            {
                if (TR.Count > 0)
                {
                    tr = TR.Pop();
                    return true;
                }
                tr = null;
                return false;
            }
            /// <summary>
            /// Answers whether the name and namespace were ever pushed, not whether the entry is
            /// still waiting on the stack.
            /// </summary>
            public bool Contains(ITypedItem tr)
            {
                return HS.Contains(Tuple.Create(tr.Name, tr.Namespace));
            }
            public int Count
            {
                get { return TR.Count; }
            }
            /// <summary>
            /// Clears both the pending entries and the history, so previously seen items can be
            /// pushed again.
            /// </summary>
            public void Clear()
            {
                HS.Clear();
                TR.Clear();
            }
        }
    }
}
