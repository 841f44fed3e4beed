using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Services;
using SourceCode.Deployment.Management.Properties;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Deployment.Management
{
  /// <summary>
  /// Provides a management session for deploying and managing packaged items.
  /// </summary>
  /// <preliminary/>
  public sealed class ClientSession : Session, IClientSession
  {
    #region Fields

    private const string _serverType = "SourceCode.Deployment.Runtime.DeploymentServer";
    private PackageDeploymentManager _manager;

    #endregion

    #region Constructors

    /// <summary>
    /// Creates an empty model named after the session, resolves the deployment manager that every
    /// remote call goes through, and primes the query cache with the server's base types.
    /// OnGetBaseTypes reaches the server through _manager, so the manager has to be assigned before
    /// the cache is primed.
    /// </summary>
    internal ClientSession(IServiceProvider provider, string name, FQName owner) : base(provider, name, owner)
    {
      if (provider == null)
        throw new ArgumentNullException("provider");

      Model = SourceCode.ComponentModel.Model.Create(this, name, String.Empty);
      _manager = provider.GetRequiredService<PackageDeploymentManager>();
      CachedQueryContext.Add(GetBaseTypes(), GetOptionFlags.None);
    }

    /// <summary>
    /// Rebuilds a session from transferred SessionData. The chained constructor first creates an
    /// empty model, which is then replaced here by the transferred model. Result collections are
    /// overwritten only when the data carries them, so options that left a collection out keep the
    /// fresh empty one.
    /// </summary>
    internal ClientSession(IServiceProvider provider, SessionData data)
      : this(provider, data.SessionName, data.SessionOwner)
    {
      if (data == null)
        throw new ArgumentNullException("data");

      // With IncludeDefinitions the model travels as a serialized stream and must be reloaded.
      // Otherwise the live model object is reused as it is.
      if ((data.Options & OpenSessionOptions.IncludeDefinitions) == OpenSessionOptions.IncludeDefinitions)
      {
        // Validate the stream has an actual package inside it.
        ValidatePackageStream(data.ModelStream);

        // ValidatePackageStream reads the stream and moves its position, so it is rewound before
        // Model.Load reads it from the start.
        data.ModelStream.Seek(0, SeekOrigin.Begin);
        Model = SourceCode.ComponentModel.Model.Load(data.ModelStream, this);
      }
      else
        Model = data.Model;

      SessionOwner = data.SessionOwner;

      if (data.ValidationResults != null)
        ValidationResults = data.ValidationResults;

      if (data.ComparisonResults != null)
        ComparisonResults = data.ComparisonResults;

      if (data.DeploymentResults != null)
        DeploymentResults = data.DeploymentResults;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Indicates whether the session should disconnect when closed.
    /// </summary>
    public bool DisconnectOnClose
    {
      // The stored option is the inverse of this property. SessionIsPermanent true means the
      // session stays open, so DisconnectOnClose is false, and that is also the default when the
      // option is unset.
      get { return GetOption("SessionIsPermanent", true) == false; }
      set { SetOption("SessionIsPermanent", !value); }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Performs a comparison of the specified item with the target environment.
    /// </summary>
    /// <returns>Results detailing the differences between the two environments.</returns>
    /// <exception cref="ObjectDisposedException">If the session had already been disposed.</exception>
    /// <seealso cref="ComparisonResult"/>
    public override ComparisonResult Compare(ITypedItem item)
    {
      // The finally block clears ComparisonInProgress even when the server call or the cast
      // throws, so a failed compare never leaves the flag set.
      try
      {
        ComparisonInProgress = true;

        var request = new SendInstructionRequest(new BeginCompareItemState(item));
        BeginInstruction(request);
        EndInstruction(request);

        // The reply to a compare instruction is expected to be CompareItemResultReceivedState. Any
        // other reply type throws InvalidCastException here.
        var state = (CompareItemResultReceivedState)request.Result;

        // Merges the server results into the local collection under ComparisonSync, keyed by
        // SourceId. An existing entry absorbs the new result through Union, and an unknown
        // SourceId is added directly. A second compare of the same item therefore unions into its
        // entry rather than duplicating it.
        lock (ComparisonSync)
        {
          if (state.Results != null)
          {
            foreach (var result in state.Results)
            {
              var localResult = ComparisonResults[result.SourceId];

              if (localResult != null)
                localResult.Union(result);
              else
                ((APIComparisonResults)ComparisonResults).AddDirect(result);
            }
          }
        }

        // Returns the merged local entry rather than the raw server result, so callers see any
        // earlier resolutions that were unioned in.
        return ComparisonResults[item.Id];
      }
      finally
      {
        ComparisonInProgress = false;
      }
    }

    /// <summary>
    /// Performs validation on the specified item to ensure it can be deployed.
    /// </summary>
    /// <param name="item">The item to validate.</param>
    /// <returns>A collection of results detailing the validation performed.</returns>
    /// <exception cref="ObjectDisposedException">If the session had already been disposed.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="item"/> is <see langword="null"/>.</exception>
    public override IValidationResults Validate(ITypedItem item)
    {
      try
      {
        // If this is a category, ignore it.
        if (item.IsInheritedFrom("Category", "urn:SourceCode/Category"))
          return null;

        ValidationInProgress = true;

        var request = new SendInstructionRequest(new BeginValidateItemState(item));
        BeginInstruction(request);
        EndInstruction(request);

        var state = (ValidateItemResultsRecievedState)request.Result;
        var results = state.Results;

        // Replaces this item's earlier results: everything whose Source is the item, or whose
        // SourceOwner is the item, is removed before the new results are added. Without the
        // removal, repeated validation would pile up stale errors for the item.
        lock (ValidationSync)
        {
          var itemResults = ValidationResults.Where(x => x.Source.Equals(item) || (x.SourceOwner != null && x.SourceOwner.Equals(item))).ToList();

          if (itemResults.Any())
          {
            foreach (var errResult in itemResults)
              ((APIValidationResults)ValidationResults).RemoveDirect(errResult);
          }

          // Null entries in the server reply are skipped. ToList takes a snapshot before the
          // collection is changed.
          foreach (var result in results.ToList().Where(x => x != null))
            ((APIValidationResults)ValidationResults).AddDirect(result);
        }

        // Returns the server's collection as received, including any null entries that were
        // filtered out of the local copy.
        return results;
      }
      finally
      {
        ValidationInProgress = false;
      }
    }

    /// <summary>
    /// Resolves a difference found in a <see cref="ComparisonResult"/>.
    /// </summary>
    /// <param name="result">A <see cref="ComparisonResult"/> with one or more conflicts to resolve.</param>
    /// <exception cref="ObjectDisposedException">If the session had already been disposed.</exception>
    public override void ResolveConflict(ComparisonResult result)
    {
      // The instruction is started before the local collection changes, and it is ended after the
      // lock is released.
      var request = new SendInstructionRequest(new BeginResolveComparisonState(result));
      BeginInstruction(request);

      lock (ComparisonSync)
      {
        var existing = ComparisonResults[result.SourceId];

        if (existing != null)
        {
          // Mimics ComparisonResultCollection.Add
          existing.Include();
          existing.Union(result);
        }
        else
          ((APIComparisonResults)ComparisonResults).AddDirect(result);
      }

      EndInstruction(request);
    }

    /// <summary>
    /// Ignores a difference found in a <see cref="ComparisonResult"/>.
    /// </summary>
    /// <param name="result">A <see cref="ComparisonResult"/> with one or more conflicts to exclude.</param>
    /// <exception cref="ObjectDisposedException">If the session had already been disposed.</exception>
    public override void ExcludeConflict(ComparisonResult result)
    {
      // Only an existing local entry is marked excluded. An unknown SourceId changes nothing
      // locally, although the instruction is still sent to the server.
      var request = new SendInstructionRequest(new BeginExcludeComparisonState(result));
      BeginInstruction(request);

      lock (ComparisonSync)
      {
        var existing = ComparisonResults[result.SourceId];
        if (existing != null)
          existing.Exclude();
      }

      EndInstruction(request);
    }

    /// <summary>
    /// Resets a difference found in a <see cref="ComparisonResult"/>.
    /// </summary>
    /// <param name="result">A <see cref="ComparisonResult"/> with one or more conflicts to reset.</param>
    /// <exception cref="ObjectDisposedException">If the session had already been disposed.</exception>
    public override void ResetConflict(ComparisonResult result)
    {
      // Reset leaves the entry in the collection and only clears its resolution state. This step
      // runs outside ComparisonSync.
      var request = new SendInstructionRequest(new BeginResetComparisonState(result));
      BeginInstruction(request);

      var localResult = ComparisonResults[result.SourceId];
      if (localResult != null)
        localResult.Reset();

      EndInstruction(request);
    }

    /// <summary>
    /// Excludes the specified validation results from being both reported and deployed.
    /// </summary>
    /// <param name="results">The results to be excluded.</param>
    /// <exception cref="ObjectDisposedException">If the session had already been disposed.</exception>
    public override void ExcludeValidationResults(IValidationResults results)
    {
      // The server is told first, and local results are removed only after EndInstruction returns.
      // If the server call throws, the local collection is left unchanged.
      var request = new SendInstructionRequest(new BeginExcludeValidationState(results));
      BeginInstruction(request);
      EndInstruction(request);

      lock (ComparisonSync)
      {
        foreach (var result in results)
          ((APIValidationResults)ValidationResults).RemoveDirect(result);
      }
    }

    /// <summary>
    /// Clears any conflicts detected during comparison.
    /// </summary>
    /// <exception cref="ObjectDisposedException">If the session had already been disposed.</exception>
    public override void ClearAllConflicts()
    {
      // A null state asks the server to exclude every comparison. The callback swallows exceptions
      // because it runs on the completion path, where nothing could observe them.
      var request = new SendInstructionRequest(delegate(IAsyncResult r)
      {
        try
        {
          var syncReq = (SyncRequest)r;
          EndInstruction(syncReq);
        }
        catch { /* do not raise exceptions for async methods */}
      }, new BeginExcludeComparisonState(null));
      BeginInstruction(request);
      EndInstruction(request);

      // The local comparison results are emptied only after the server call has completed without
      // throwing.
      lock (ComparisonSync)
      {
        ((APIComparisonResults)ComparisonResults).ClearItemsDirect();
      }
    }

    /// <summary>
    /// Clears all validation results.
    /// </summary>
    /// <exception cref="ObjectDisposedException">If the session had already been disposed.</exception>
    public override void ClearAllValidationResults()
    {
      // The same pattern as ClearAllConflicts, this time for validation results. A null validation
      // state means all of them.
      var request = new SendInstructionRequest(delegate(IAsyncResult r)
      {
        try
        {
          var syncReq = (SyncRequest)r;
          EndInstruction(syncReq);
        }
        catch { /* do not raise exceptions for async methods */}
      }, new BeginExcludeValidationState(null));
      BeginInstruction(request);
      EndInstruction(request);

      lock (ComparisonSync)
      {
        ((APIValidationResults)ValidationResults).ClearItemsDirect();
      }
    }

    /// <summary>
    /// Removes the related conflicts by browsing the relationship graph of the item.
    /// </summary>
    /// <param name="itemId">The item id.</param>
    public override void RemoveRelatedConflicts(uint itemId)
    {
      // Related results are gathered by walking the item's relationship graph. The list is
      // materialized before removal, because removing items while the query is still enumerating
      // would change the sequence being read.
      var request = new SendInstructionRequest(new BeginRemoveRelatedComparisonState(itemId));
      BeginInstruction(request);

      lock (ComparisonSync)
      {
        foreach (var result in ComparisonResults.GetRelated(itemId).ToList().ToList())
          ((APIComparisonResults)ComparisonResults).RemoveDirect(result);
      }

      EndInstruction(request);
    }

    /// <summary>
    /// Deploys all items in the model.
    /// </summary>
    /// <exception cref="ArgumentException"><see cref="Session.Model"/> is <see langword="null"/>.</exception>
    public override void Deploy()
    {
      // Deploy runs synchronously. Errors raised during the server call are reported to observers
      // and are not rethrown, while the precondition failures below are thrown to the caller.
      if (Model == null)
        throw new ArgumentException(Resources.ModelCannotBeNull);

      // Unresolved conflicts block deployment unless NoAnalyze is set. With NoAnalyze the
      // comparison state is not checked at all.
      if (!NoAnalyze && ComparisonResults != null &&
          ComparisonResults.HasConflictsOf(ValidationResultType.Conflict,
                                           ConflictResolution.Unresolved))
        throw new Exception("Not all conflicts have been resolved");

      // Results from the previous run are cleared only when no deployment is running, so a deploy
      // started on top of an active one keeps that run's results. Setting the flag inside the same
      // lock makes the check and the set a single step.
      lock (DeploymentSync)
      {
        if (!DeploymentInProgress)
          ((APIDeploymentResults)DeploymentResults).ClearItemsDirect();

        DeploymentInProgress = true;
      }

      // Deployment changes items on the target, so every cached query result is expired before the
      // deployment starts.
      CachedQueryContext.ExpireAll();

      try
      {
        var request = new SendInstructionRequest(new BeginDeploySessionState(true));
        BeginInstruction(request);
        EndInstruction(request);
      }
      catch (Exception ex)
      {
        NotifyObserversOnDeploymentError(ex);
      }
      finally
      {
        // The in-progress flag is cleared on success and on failure.
        DeploymentInProgress = false;
      }
    }

    /// <summary>
    /// Returns a <see cref="DeploymentPlan" /> that provides detail about the deployment actions that will occur.
    /// </summary>
    /// <param name="sessionName">The name of a previously <see cref="Save(Stream)">saved</see> or
    ///   <see cref="Load(Stream, object)">loaded</see> session.
    /// </param>
    /// <returns>A <see cref="DeploymentPlan"/> that provides detail about the deployment actions that will occur.</returns>
    /// <exception cref="ArgumentException">The session specified by <paramref name="sessionName"/> has not been
    /// <see cref="Save(Stream)">saved</see> or <see cref="Load(Stream, object)">loaded</see>.</exception>
    public override DeploymentPlan CreateDeploymentPlan(string sessionName)
    {
      return _manager.CreateDeploymentPlan(sessionName);
    }

    /// <summary>
    /// Asynchronously deploys all items in the model.
    /// </summary>
    /// <exception cref="ArgumentException"><see cref="Session.Model"/> is <see langword="null"/>.</exception>
    public override void BeginDeploy()
    {
      // BeginDeploy applies the same preconditions as Deploy, but it does not clear
      // DeploymentInProgress. EndDeploy or CancelDeploy does that.
      if (Model == null)
        throw new ArgumentException(Resources.ModelCannotBeNull);

      if (!NoAnalyze && ComparisonResults != null &&
          ComparisonResults.HasConflictsOf(ValidationResultType.Conflict,
                                           ConflictResolution.Unresolved))
        throw new Exception("Not all conflicts have been resolved");

      lock (DeploymentSync)
      {
        if (!DeploymentInProgress)
          ((APIDeploymentResults)DeploymentResults).ClearItemsDirect();

        DeploymentInProgress = true;
      }

      CachedQueryContext.ExpireAll();


      // The false argument marks the deployment as asynchronous. Deploy passes true.
      var request = new SendInstructionRequest(new BeginDeploySessionState(false));
      BeginInstruction(request);
      EndInstruction(request);
    }

    /// <summary>
    /// Cause the client system to deploy so far.
    /// </summary>
    public override void SynchroniseDeployment()
    {
      // A checkpoint request waits for the deployment results the server has produced up to this
      // point.
      var request = new CheckpointRequest(new DeploySessionResultsRecievedState());
      BeginInstruction(request);
      EndInstruction(request);
    }

    /// <summary>
    /// Ends a call to <see cref="Session.BeginDeploy()"/>.
    /// </summary>
    public override void EndDeploy()
    {
      try
      {
        // Errors go to observers and are not rethrown. The flag is always cleared, so a failed run
        // never blocks the next deploy.
        EndInstruction(new SendInstructionRequest(new EndDeploySessionState()));
      }
      catch (Exception ex)
      {
        NotifyObserversOnDeploymentError(ex);
      }
      finally
      {
        DeploymentInProgress = false;
      }
    }

    /// <summary>
    /// Asynchronously packages items that have been added to the model.
    /// <seealso cref="Model.Items"/>
    /// </summary>
    /// <param name="options">Options to use when packaging items.</param>
    /// <remarks><para>The results of this operation are available via the <see cref="Session.EndPackageItems()"/> method.</para></remarks>
    public override void BeginPackageItems(PackageItemOptions options)
    {
      // Only one packaging operation may run per session. The flag stays set until EndPackageItems
      // or CancelPackageItems clears it.
      if (PackagingInProgress)
        throw new InvalidOperationException(Resources.ErrorPackagingInProgress);

      PackagingInProgress = true;

      var request = new SendInstructionRequest(new BeginPackageSessionState(options));

      BeginInstruction(request);
    }

    /// <summary>
    /// Ends a call to <see cref="Session.BeginPackageItems(PackageItemOptions)"/>.
    /// </summary>
    /// <returns>A <see cref="PackageItemResult" /> instance which contains information about the package operation.</returns>
    /// <remarks>Once this method returns the session can be disconnected or closed.</remarks>
    public override PackageItemResult EndPackageItems()
    {
      try
      {
        #region Server
        // Sends the model's NextId so the server can assign item IDs that do not collide with IDs
        // already issued by the local model.
        var request = new SendInstructionRequest(new EndPackageSessionState(((SourceCode.ComponentModel.Model)Model).NextId));
        BeginInstruction(request);
        EndInstruction(request);
        #endregion

        #region Client
        var result = (EndPackageSessionState)request.Result;
        var packageResult = result.PackageResult;
        // Local merging happens only when the server returned a result that has items. With no
        // items, the result is still returned and the flag is still cleared.
        if (packageResult != null && result.Items.Any())
        {
          #region Add Items

          // Items are added to the model only when the server reports that they were actually
          // packaged. The validation merge below runs in either case.
          if (packageResult.ItemsPackaged)
            AddItemsToModel(result.Items);

          #endregion

          #region Validate

          // Each item result replaces the existing result for the same source ID. Results without
          // a source are simply appended. Remove is called with null when no match exists.
          foreach (var valiResult in packageResult.ValidationResults)
          {
            if (valiResult.Source != null)
            {
              var removeResult = ValidationResults
                                   .Where(x => x.Source.Id == valiResult.Source.Id)
                                   .FirstOrDefault();
              ValidationResults.Remove(removeResult);
            }

            ValidationResults.Add(valiResult);
          }

          // Model-level results are merged only when the local model already holds some. If the
          // local collection is empty, the server's model results are dropped.
          if ((packageResult.ModelValidationResults != null)
              && (Model.ValidationResults != null) &&
              (Model.ValidationResults.Count > 0))
          {
            foreach (var valiResult in packageResult.ModelValidationResults)
            {
              var removeResult2 = Model.ValidationResults
                                     .Where(x => x.SourceID == valiResult.SourceID)
                                     .FirstOrDefault();
              Model.ValidationResults.Remove(removeResult2);
              Model.ValidationResults.Add(valiResult);
            }
          }

          #endregion

          #region Union Model Properties

          // Server-side model properties are unioned into the local ones, not swapped in for them.
          if (packageResult.ServerModelProperties != null)
            Model.ModelProperties.Union(packageResult.ServerModelProperties);

          #endregion
        }

        PackagingInProgress = false;

        return packageResult;
        #endregion
      }
      catch (Exception)
      {
        PackagingInProgress = false;
        throw;
      }
    }

    /// <summary>
    /// Loads a package from the server, and loads contents of the package into the current model.
    /// </summary>
    /// <param name="packageStream">A stream containing a previously composed package.</param>
    /// <param name="state">The user context.</param>
    /// <returns>Flags that indicate the changes to the session after load.</returns>
    public SessionLoadSideEffects Load(Stream packageStream, object state)
    {
      // Copy the stream so that we can run some
      // local validation.
      var modelCopy = new MemoryStream();
      // The caller's position is kept, so the upload starts from the same offset the copy was
      // taken from.
      var position = packageStream.Position;

      packageStream.CopyTo(modelCopy);

      // Set the position of the copy stream to the beginning
      modelCopy.Seek(0, SeekOrigin.Begin);
      packageStream.Seek(position, SeekOrigin.Begin);

      // Save the stream and get the stream id
      var streamId = _manager.UploadStreamSync(Name, packageStream, state);

      // Initiate load sequence
      SyncRequest sReq = null;

      // If the load instruction cannot be started, the uploaded stream is deleted so it does not
      // remain on the server. The exception is then rethrown.
      try
      {
        sReq = new SendInstructionRequest(new BeginLoadSessionState(Name, streamId));
        BeginInstruction(sReq);
      }
      catch
      {
        _manager.DeleteResource(streamId);
        throw;
      }

      // Check to see if we have a proper package, or just a regular file.
      ValidatePackageStream(modelCopy);

      // ValidatePackageStream moves the stream position, so the copy is rewound before Model.Load
      // reads it.
      modelCopy.Seek(0, SeekOrigin.Begin);
      Model = SourceCode.ComponentModel.Model.Load(modelCopy, this);

      // Finalize load sequence
      EndInstruction(sReq);

      // Get the server results.
      var result = (LoadSessionResultState)sReq.Result;

      // When the server reports ModelChanged, its model replaces the one just loaded locally.
      // Result collections are replaced only when the server sent them.
      if ((result.SideEffects & SessionLoadSideEffects.ModelChanged) == SessionLoadSideEffects.ModelChanged)
      {
        // Check to see if we have a proper package, or just a regular file.
        ValidatePackageStream(result.SessionData.ModelStream);

        result.SessionData.ModelStream.Seek(0, SeekOrigin.Begin);
        Model = SourceCode.ComponentModel.Model.Load(result.SessionData.ModelStream, this);

        if (result.SessionData.ValidationResults != null)
          ValidationResults = result.SessionData.ValidationResults;

        if (result.SessionData.ComparisonResults != null)
          ComparisonResults = result.SessionData.ComparisonResults;

        if (result.SessionData.DeploymentResults != null)
          DeploymentResults = result.SessionData.DeploymentResults;
      }

      return result.SideEffects;
    }

    /// <summary>
    /// Loads a previously saved deployment package into the current session.
    /// </summary>
    /// <param name="packageStream">A stream containing a previously composed package.</param>
    /// <param name="streamId">The manager stream ID to associate with any temporary resources.</param>
    /// <returns>A value defining how the session is affected by the load, as a combination of zero or more <see cref="SessionLoadSideEffects" />.</returns>
    /// <remarks>
    /// <para>This method will clear the defined <see cref="Session.Model">model</see>, also removing any
    /// <see cref="ItemValidationResult">item-level</see> or <see cref="ModelValidationResult">model-level</see>
    /// validation results.</para>
    /// <para>If any unmatched differences existed at the time <see cref="Session.Save(Stream)"/> was called, they
    /// will be re-stated.  In this case, <see cref="SessionLoadSideEffects.ComparisonResultsChanged" /> will be
    /// returned.</para>
    /// <para>If the package being loaded is a source control version, the version is added to the session.  If the
    /// version is not present on the target system, it will be marked as <see cref="DeploymentStatus.New" />.  In
    /// this case, <see cref="SessionLoadSideEffects.DeploymentResultsChanged" /> will be returned.</para>
    /// <para>If the item is a source item, it will be marked as a new item as this is the first instance the source
    /// has been loaded into this session.  In this case, <see cref="SessionLoadSideEffects.DeploymentResultsChanged" />
    /// will be returned.</para>
    /// </remarks>
    /// <exception cref="ObjectDisposedException">If the session had already been disposed.</exception>
    public override SessionLoadSideEffects Load(Stream packageStream, int? streamId = null)
    {
      // streamId is ignored. This overload always delegates with a null user state.
      return Load(packageStream, null);
    }

    /// <summary>
    /// Gets whether or not the session is disconnecting.
    /// </summary>
    public bool Disconnecting { get { return _disconnecting; } }

    /// <summary>
    /// Releases the unmanaged resources used by the <see cref="SourceCode.ComponentModel.IDevice"/> and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing)
    {
      // Only an explicit dispose that has not happened yet closes the server-side session, and
      // only while the connection is still up. A permanent session, meaning DisconnectOnClose is
      // false, is closed on the server explicitly.
      if (disposing && !Disposed)
      {
        #region Integrity Checks
        if (_manager != null &&
          _manager.Connection != null &&
          _manager.Connection.IsConnected)
        {
          // Close session.
          if (!DisconnectOnClose)
            _manager.CloseSession(Name);
        }
        #endregion

        // While the base class disposes, Send returns null instead of reaching the server, so
        // teardown does not send instructions.
        _disconnecting = true;
      }

      base.Dispose(disposing);

      // The flag is cleared after the base dispose, so Disconnecting is true only while
      // base.Dispose is running.
      _disconnecting = false;
    }

    /// <summary>
    /// Sends the specified state to the server, and returns the reply from the server.
    /// </summary>
    /// <param name="state">The state to send to the server.</param>
    /// <returns>The node's response for the specified instruction.</returns>
    public override SyncState Send(SyncState state)
    {
      // Returns null during disposal. Callers have to tolerate a null reply.
      if (_disconnecting)
        return null;

      return _manager.Send(Name, state);
    }

    /// <summary>
    /// Attempts to cancel an in-progress validation.
    /// </summary>
    /// <remarks>Cancel has no affect if no validation was in progress.</remarks>
    public override void CancelValidate()
    {
      if (ValidationInProgress)
      {
        // The flag is cleared before the server cancel is issued. Synchronize then drains pending
        // instructions so the next validation starts from a consistent state.
        ValidationInProgress = false;
        _manager.CancelValidationForSession(Name);
        // Synchronize call is needed, otherwise followup validate will have incorrect state
        Synchronize();
      }
    }

    /// <summary>
    /// Attempts to cancel an in-progress deployment.
    /// </summary>
    /// <remarks>Cancel has no affect if no deployment was in progress.</remarks>
    public override void CancelDeploy()
    {
      if (DeploymentInProgress)
      {
        // The server cancel comes before the flag is cleared here, the reverse of the order used
        // for validation and comparison.
        _manager.CancelDeploymentForSession(Name);
        DeploymentInProgress = false;
        // Synchronize call is needed, otherwise followup validate will have incorrect state
        Synchronize();
      }
    }

    /// <summary>
    /// Attempts to cancel an in-progress packaging.
    /// </summary>
    /// <remarks>Cancel has no affect if no packaging is in progress.</remarks>
    public override void CancelPackageItems()
    {
      if (PackagingInProgress)
      {
        _manager.CancelPackageForSession(Name);
        PackagingInProgress = false;
        // Synchronize call is needed, otherwise followup validate will have incorrect state
        Synchronize();
      }
    }

    /// <summary>
    /// Attempts to cancel an in-progress comparison.
    /// </summary>
    /// <remarks>Cancel has no affect if no comparison was in progress.</remarks>
    public override void CancelCompare()
    {
      if (ComparisonInProgress)
      {
        ComparisonInProgress = false;
        _manager.CancelComparisonForSession(Name);
        // Synchronize call is needed, otherwise followup validate will have incorrect state
        Synchronize();
      }
    }

    /// <summary>
    /// Gets the service object of the specified type.
    /// </summary>
    /// <param name="serviceType">An object that specifies the type of service object to get.</param>
    /// <returns>
    /// A service object of type service type.
    /// -or-
    /// null if no service object of type service type has been setup.
    /// </returns>
    public override object GetService(Type serviceType)
    {
      // The session itself is handed out for both its concrete type and its interface. Every other
      // type is resolved by the base class.
      if (typeof(ClientSession) == serviceType || typeof(IClientSession) == serviceType)
        return this;

      return base.GetService(serviceType);
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Invoked when an option was Set on this object.
    /// </summary>
    /// <param name="setting">The name of the setting that was changed.</param>
    /// <param name="value">The value of the setting.</param>
    /// <remarks>Use this method to update the server with the changed setting in the
    /// <see cref="GetOption{T}(string, T)" /> collection, if implementing a client session.</remarks>
    protected override void OnOptionChanged(string setting, object value)
    {
      // The base class records the option first, and then the change is mirrored to the
      // server-side session.
      base.OnOptionChanged(setting, value);

      // Send the option change up to be reflected on the model.
      _manager.SetSessionOption(Name, setting, value);
    }

    /// <summary>
    /// Gets the item types/templates that the current technology environment is able to provide.
    /// </summary>
    /// <returns>A collection of item types/templates that the current environment is capable
    /// of providing.</returns>
    protected override IEnumerable<ComplexType> OnGetBaseTypes()
    {
      return _manager.RemoteSessionCall<IEnumerable<ComplexType>>(_serverType, "GetBaseTypes", Name);
    }

    /// <summary>
    /// Gets the item versions available for a particular item.
    /// </summary>
    /// <param name="memberRef">A reference to an item.</param>
    /// <returns>A collection of item versions.</returns>
    /// <seealso cref="ItemVersion"/>
    /// <seealso cref="ItemVersions"/>
    protected override ItemVersions OnGetItemVersions(MemberRefBase memberRef)
    {
      if (memberRef == null)
        throw new ArgumentNullException("memberRef");

      return _manager.RemoteSessionCall<ItemVersions>(_serverType, "GetItemVersions", memberRef, Name);
    }

    /// <summary>
    /// Gets the definition of the specified item.
    /// </summary>
    /// <param name="memberRef">The item reference.</param>
    /// <returns>A stream of the item's definition.</returns>
    protected override Stream OnGetItemDefinition(MemberRefBase memberRef)
    {
      if (memberRef == null)
        throw new ArgumentNullException("memberRef");

      return _manager.RemoteSessionCall<Stream>(_serverType, "GetItemDefinition", memberRef, Name);
    }

    /// <summary>
    /// Stores a new item by an item reference object directly against the server, used by <see cref="GetItem(GetItemOptions)"/>.
    /// </summary>
    /// <param name="options">Options to control how the item is retrieved.</param>
    /// <returns>The result of the operation.</returns>
    protected override GetItemResult OnRemoteGetItem(GetItemOptions options)
    {
      return _manager.RemoteSessionCall<GetItemResult>(_serverType, "GetItem", options, Name);
    }

    /// <summary>
    /// Queries the system for items that are in the model were related with the provided item.
    /// </summary>
    /// <param name="options">Options to apply to the operation.</param>
    /// <returns>
    /// A collection of related items.
    /// </returns>
    protected override FindItemsResult OnRemoteFindItem(QueryItemOptions options)
    {
      return _manager.RemoteSessionCall<FindItemsResult>(_serverType, "FindItems", options, Name);
    }

    /// <summary>
    /// Returns the items and reference to the specified item.
    /// </summary>
    /// <param name="options">Options to apply to the operation.</param>
    /// <returns>
    /// A collection of items.
    /// </returns>
    protected override IValidationResults OnGetReferenceInfo(QueryValidationOptions options)
    {
      // Server reference info is copied into a collection owned by this session.
      ValidationResults results = new ValidationResults(this);
      results.AddRange(_manager.RemoteSessionCall<IValidationResults>(_serverType, "GetReferenceInfo", options, Name));

      return results;
    }

    /// <summary>
    /// Handles the commit change in change set.
    /// </summary>
    /// <param name="service">The service.</param>
    /// <param name="changeset">The changeset.</param>
    public override void OnCommitChangeChangeset(IChangesetManagerService service, IModelChangeset changeset)
    {
      // Changeset commits and reverts are queued rather than sent right away, so they reach the
      // server in order with other queued instructions.
      Enqueue(new SendInstructionRequest(new SyncApplyChangeset(changeset)));
    }

    /// <summary>
    /// Handles the revert change in change set.
    /// </summary>
    /// <param name="service">The service.</param>
    /// <param name="changeset">The changeset.</param>
    public override void OnRevertChangeChangeset(IChangesetManagerService service, IModelChangeset changeset)
    {
      // A revert sends only the target version number, not the changeset.
      Enqueue(new SendInstructionRequest(new SyncRevertChangeset(service.CurrentVersion)));
    }

    /// <summary>
    /// Invoked when a property is added to the current model.
    /// </summary>
    /// <param name="key">The property key of the model (case insensitive).</param>
    /// <param name="value">The value of the property.</param>
    internal override void OnModelPropertyAdded(string key, string value)
    {
      _manager.RemoteSessionCall<object[]>(_serverType, "AddModelProperty", key, value, Name);
    }

    /// <summary>
    /// Invoked when a property is removed from the current model.
    /// </summary>
    /// <param name="key">The property key of the model (case insensitive).</param>
    internal override void OnModelPropertyRemoved(string key)
    {
      _manager.RemoteSessionCall<object[]>(_serverType, "RemoveModelProperty", key, Name);
    }

    /// <summary>
    /// Invoked when a property is changed on the current model.
    /// </summary>
    /// <param name="key">The property key of the model (case insensitive).</param>
    /// <param name="value">The value of the property.</param>
    internal override void OnModelPropertySet(string key, string value)
    {
      _manager.RemoteSessionCall<object[]>(_serverType, "SetModelProperty", key, value, Name);
    }

    /// <summary>
    /// Searches the deployment agents and discovers the best available items to add to the deployment package.
    /// </summary>
    /// <param name="options">Options to control how the enumeration is performed.</param>
    /// <param name="items">Under success, the collection of items discovered.</param>
    /// <returns>
    /// <see langword="true"/> if successful; otherwise, <see langword="false"/>.
    /// </returns>
    /// <exception cref="ArgumentNullException">The server returned no data.</exception>
    protected override bool OnDiscoverItems(PackageItemOptions options, out IEnumerable<ComplexType> items)
    {
      // The server replies with a two-element array. Element 0 is the success flag and element 1
      // is the item collection. A null reply is raised as ArgumentNullException, as the
      // documentation above states.
      object[] data = _manager.RemoteSessionCall<object[]>(_serverType, "DiscoverItemsOnServer", options, Name);

      if (data != null)
      {
        items = (IEnumerable<ComplexType>)data[1];
        return (bool)data[0];
      }

      throw new ArgumentNullException("data");
    }

    /// <summary>
    /// Expires the item cache on the server.
    /// </summary>
    /// <param name="item">The item to expire.</param>
    protected override void OnExpireItemCache(TypedItemRefBase item)
    {
      // The server cache is expired first, then the local query cache for the item, so a query
      // made afterwards cannot be served from stale local data.
      _manager.RemoteSessionCall<object>(_serverType, "ExpireItemCache", item, Name);
      CachedQueryContext.ExpireItem(item);
    }

    /// <summary>
    /// Clears the entire session cache on the server.
    /// </summary>
    protected override void OnClearCache()
    {
      // The same order as OnExpireItemCache, but for the whole session.
      _manager.RemoteSessionCall<object>(_serverType, "ClearCache", Name);
      CachedQueryContext.ExpireAll();
    }

    /// <summary>
    /// Asks the host for its version number
    /// </summary>
    /// <returns>The build number</returns>
    public override Version GetHostVersion()
    {
      var request = new SendInstructionRequest(new BeginHostVersionState());
      BeginInstruction(request);
      EndInstruction(request);

      return ((HostVersionResultState)request.Result).Version;

    }

    /// <summary>
    /// Gets the sharepoint sites for site mapping.
    /// </summary>
    /// <param name="serverURL">The server URL.</param>
    /// <param name="rootWebURL">The root web URL.</param>
    public override IEnumerable<TypeRef> GetSPSitesForMapping(string serverURL, string rootWebURL)
    {
      var request = new SendInstructionRequest(new BeginGetSPSitesState(serverURL, rootWebURL));

      BeginInstruction(request);
      EndInstruction(request);

      return ((GetSPSitesResultsRecievedState)request.Result).Results;
    }

    #endregion
  }
}
