/*
 * Reads users and groups from a legacy security manager and writes create-user, create-group and
 * group-membership sync instructions through a writer, then flushes them to the sync controller.
 * Identities come from the role provider configured for the label and from every group provider
 * listed for that label. SyncAsync sets the order: InitializeDependencies must run first because
 * every other method reads the fields it sets. After that come the reads, manager linking,
 * instruction writing and the flush. Most steps log and swallow their own failures so one bad
 * provider or identity does not end the run. Many of their catch blocks rethrow
 * OperationCanceledException when the shared token is cancelled.
 */
namespace SourceCode.Sync.Providers.Legacy
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;
  using SourceCode.Hosting.Server.Interfaces;
  using SourceCode.Sync.Identity;
  using SourceCode.Sync.Interfaces;
  using SourceCode.Sync.Providers.Legacy.Properties;

  /// <summary>
  /// Each SyncAsync call replaces the instance fields below, so one instance serves one run at a
  /// time.
  /// </summary>
  public class LegacyProvider : ISyncProvider<ISyncResult>
  {
    /// <summary>
    /// Used as the prefix of the log source, giving sources such as
    /// "SourceCode.Sync.Providers.Legacy.LegacyProvider.GetUsers".
    /// </summary>
    private const string NAMESPACE = "SourceCode.Sync.Providers.Legacy.LegacyProvider";
    /// <summary>
    /// Passed as the extra FindUsers argument only for role providers whose runtime type name
    /// matches the prefix checked in GetRoleProviderGroupMembers.
    /// </summary>
    private const string SYNC_LEGACY_NOT_FULL = "SYNC_LEGACY_NOT_FULL";

    /// <summary>
    /// InstructionWriter for CreateGroup, CreateUser, CreateGroupMember sync-instructions
    /// </summary>
    internal ISyncInstructionWriter _writer;

    /// <summary>
    /// Security manager to establish the connection with legacy security management
    /// </summary>
    internal ISecurityManager _securityManager;

    /// <summary>
    /// Logger for debugging purpose
    /// </summary>
    internal ISyncProviderLogger _logger;

    /// <summary>
    /// The name of the providers configured for the label
    /// </summary>
    internal string _label;

    /// <summary>
    /// A global token for cancellation
    /// </summary>
    internal CancellationToken _cancellationToken;

    /// <summary>
    /// Drives the whole run: initialize, read, link managers, write instructions, flush, and build
    /// the result from the writer's counters.
    /// </summary>
    public async Task<ISyncResult> SyncAsync(ISyncContext context, CancellationToken token)
    {
      // Any exception that reaches this level is logged and rethrown, and the finally block logs
      // completion on success and failure alike.
      try
      {
        //Enable Error Resume For This Thread
        System.Threading.Thread.SetData(System.Threading.Thread.GetNamedDataSlot("IS_ResumeOnError"), true);
        // This must come first, because the writer, security manager, logger, label and token
        // fields are all null or default until it runs.
        InitializeDependencies(context, token);

        // Get the data from the security manager
        RoleProviderContext roleProviderContext = GetRoleProviderContext();
        // Group providers are resolved once and reused both for listing groups and for reading
        // memberships per group.
        IEnumerable<IGroupProvider> groupProviders = GetGroupProviders();

        ICollection<ISyncIdentity> users = GetUsers(roleProviderContext);
        // The list holds role-provider groups followed by group-provider groups, and a group found
        // by both is kept twice.
        ICollection<ISyncIdentity> groups = GetGroups(roleProviderContext, groupProviders);

        // Set the manager relationsships
        List<ISyncIdentity> identities = new List<ISyncIdentity>();
        // Users and groups are combined so that a manager name can match either kind of identity.
        identities.AddRange(users);
        identities.AddRange(groups);
        // This has to run before SyncUsers and SyncGroups, because ManagerKey stays SyncKey.Empty
        // until SetManager fills it.
        SetManagers(identities);

        // Syncronize everything
        SyncUsers(users);
        SyncGroups(groups);
        // Memberships are written after all users and groups, and each group's member list is read
        // from the providers again here.
        SyncProviderGroupMembers(roleProviderContext, groupProviders, groups);

        // This is the last cancellation check; once the flush starts, cancellation is left to
        // FlushAsync and its token.
        _cancellationToken.ThrowIfCancellationRequested();

        // Write the syncinstructions to the sync-controller
        await context.Controller.FlushAsync(token);

        // The counters come from the writer created for this run, so they cover only the
        // instructions written in this call.
        var result = new IdentityProviderSyncResult
        {
          IdentityCount = _writer.IdentityCount,
          LinkCount = _writer.LinkCount,
          PropertyCount = _writer.PropertyCount
        };

        LogInfoMessage(nameof(SyncAsync), string.Format(Properties.Resource.logSyncAsyncResult, _writer.IdentityCount, _writer.LinkCount, _writer.PropertyCount));

        //Disable Error Resume For This Thread
        System.Threading.Thread.FreeNamedDataSlot("IS_ResumeOnError");
        return result;
      }
      catch (Exception ex)
      {
        // When initialization fails before _logger is set on a fresh instance, this log is
        // skipped, because the log helpers use a null-conditional call.
        LogErrorMessage(nameof(SyncAsync), string.Format(Properties.Resource.logFail, ex.ToString()));
        throw;
      }
      finally
      {
        LogInfoMessage(nameof(SyncAsync), Properties.Resource.logComplete);
      }
    }

    /// <summary>
    /// Gets the RoleProvider instance and its user and group properties.
    /// </summary>
    /// <returns></returns>
    internal RoleProviderContext GetRoleProviderContext()
    {
      // The label chooses which role provider the security manager returns; a null provider is
      // tolerated later and yields no users or groups.
      IRoleProvider roleProvider = _securityManager.GetRoleProviderContext(_label);

      // These dictionaries hold property names with null values and are passed as the property set
      // to FindUsers and FindGroups.
      var userProperties = GetUserProperties(roleProvider);
      var groupProperties = GetGroupProperties(roleProvider);

      return new RoleProviderContext(roleProvider, userProperties, groupProperties);
    }

    /// <summary>
    /// Validates necessary dependences, set the dependences to the properties and log the initialization.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="token"></param>
    internal void InitializeDependencies(ISyncContext context, CancellationToken token)
    {
      if (context == null)
      {
        // A null context fails here before any field is set.
        throw new ArgumentNullException();
      }

      // A missing dependency raises InvalidOperationException, which SyncAsync logs and rethrows,
      // so the whole sync stops.
      _securityManager = context.Dependencies.Get<ISecurityManager>();
      if (_securityManager == null)
      {
        throw new InvalidOperationException(string.Format(Resource.exDependencyRequired, nameof(ISecurityManager)));
      }

      _logger = context.Dependencies.Get<ISyncProviderLogger>();
      if (_logger == null)
      {
        throw new InvalidOperationException(string.Format(Resource.exDependencyRequired, "ILogger"));
      }

      // The null-conditional chain turns a missing Controller into a null label, which then fails
      // the empty check below.
      _label = context?.Controller?.ProviderName;
      if (string.IsNullOrEmpty(_label))
      {
        throw new ArgumentNullException("context.Controller.ProviderName");
      }

      // A new writer per run starts its identity, link and property counters fresh for the result
      // built in SyncAsync.
      _writer = new SyncInstructionWriter(context, token, _logger);
      _cancellationToken = token;

      LogInfoMessage(nameof(InitializeDependencies), string.Format(Properties.Resource.logConfiguredLabel, _label));
    }


    /// <summary>
    /// A null provider or a null property map gives an empty dictionary rather than null.
    /// </summary>
    internal Dictionary<string, object> GetUserProperties(IRoleProvider roleProvider)
    {
      return GetProperties(roleProvider?.QueryUserProperties()?.Keys);
    }

    internal Dictionary<string, object> GetGroupProperties(IRoleProvider roleProvider)
    {
      return GetProperties(roleProvider?.QueryGroupProperties()?.Keys);
    }

    internal Dictionary<string, object> GetGroupProperties(IGroupProvider groupProvider)
    {
      // The provider's result is cast to IDictionary<string, object> to reach its Keys; a result
      // of another type throws InvalidCastException. The call in GetGroupProviderGroups sits
      // outside its try block.
      return GetProperties(((IDictionary<string, object>)groupProvider?.QueryGroupProperties())?.Keys);
    }

    /// <summary>
    /// Only the names matter: each key maps to null, so the result works as a list of property
    /// names to request.
    /// </summary>
    internal Dictionary<string, object> GetProperties(ICollection<string> keys)
    {
      var properties = new Dictionary<string, object>();
      if (keys != null)
      {
        foreach (string key in keys)
        {
          // Keys come from a dictionary's Keys collection, so they are distinct and Add does not
          // throw for duplicates.
          properties.Add(key, null);
        }
      }

      return properties;
    }

    /// <summary>
    /// Sets the manager's idenitity for all identies.
    /// </summary>
    /// <param name="identities"></param>
    internal void SetManagers(ICollection<ISyncIdentity> identities)
    {
      // A null collection leaves every ManagerKey empty.
      if (identities == null)
      {
        return;
      }

      foreach (ISyncIdentity identity in identities)
      {
        // Each identity scans the whole list, so the cost grows with the square of the count; for
        // example, 1,000 users and 200 groups mean 1,200 scans of 1,200 entries.
        identity.SetManager(identities);
      }
    }

    /// <summary>
    /// Gets a collection of users calling FindUsers of the configured role provider.
    /// </summary>
    /// <param name="roleProviderContext"></param>
    /// <returns></returns>
    internal ICollection<ISyncIdentity> GetUsers(RoleProviderContext roleProviderContext)
    {
      LogInfoMessage(nameof(GetUsers), Resource.logStart);
      var results = new List<ISyncIdentity>();
      // Without a role provider the method logs this case and returns an empty list instead of
      // failing.
      if (roleProviderContext?.Provider == null)
      {
        LogInfoMessage(nameof(GetUsers), string.Format(Resource.logNullObject, "RoleProvider"));
      }
      else
      {
        try
        {
          _cancellationToken.ThrowIfCancellationRequested();
          // Null goes in the first argument, where GetRoleProviderGroupMembers passes a group
          // name. Cast is lazy, so a non-IUser element throws only during enumeration, inside this
          // try block.
          IEnumerable<IUser> users = roleProviderContext.Provider.FindUsers(null, roleProviderContext.UserProperties)?.Cast<IUser>();

          // Count() enumerates the result once and the loop enumerates it again.
          LogInfoMessage(nameof(GetUsers), string.Format(Resource.logFoundIdentities, users?.Count() ?? 0, "RoleProvider"));
          if (users != null)
          {
            foreach (IUser user in users)
            {
              results.Add(new SyncIdentity(user));
            }
          }
        }
        catch (OperationCanceledException) when (_cancellationToken.IsCancellationRequested)
        {
          throw;
        }
        catch (Exception ex)
        {
          // On a failure partway through, the users added before it are still returned.
          LogErrorMessage(nameof(GetUsers), string.Format(Resource.logFail, ex.ToString()));
        }
      }

      LogInfoMessage(nameof(GetUsers), Resource.logComplete);
      return results;
    }

    /// <summary>
    /// Creates the user sync-instructions for every identity synchronized from the security manager.
    /// </summary>
    /// <param name="users"></param>
    internal void SyncUsers(ICollection<ISyncIdentity> users)
    {
      LogInfoMessage(nameof(SyncUsers), Resource.logStart);
      try
      {
        _cancellationToken.ThrowIfCancellationRequested();
        if (users != null)
        {
          foreach (ISyncIdentity user in users)
          {
            // Cancellation is checked before each user, so a long list stops promptly once the
            // token is cancelled.
            _cancellationToken.ThrowIfCancellationRequested();
            // Null entries are skipped silently here, while CreateUserSyncInstruction would log
            // them as an error.
            if (user != null)
            {
              // CreateUser sync instruction for every user and its properties and manager
              CreateUserSyncInstruction(user);
            }
          }
        }
      }
      catch (OperationCanceledException) when (_cancellationToken.IsCancellationRequested)
      {
        throw;
      }
      catch (Exception ex)
      {
        LogErrorMessage(nameof(SyncUsers), string.Format(Resource.logFail, ex.ToString()));
      }

      LogInfoMessage(nameof(SyncUsers), Resource.logComplete);
    }

    internal void CreateUserSyncInstruction(ISyncIdentity user)
    {
      // Every exception from the writer is logged and swallowed here, including cancellation, so
      // the caller's loop goes on to the next user.
      try
      {
        if (user == null)
        {
          throw new ArgumentNullException(nameof(user));
        }

        _writer.WriteUserSyncInstruction(user);
      }
      catch (Exception ex)
      {
        LogErrorMessage(nameof(CreateUserSyncInstruction), string.Format(Resource.logFail, ex.ToString()));
      }
    }

    /// <summary>
    /// Gets a collection of groups from the group providers of the securitymanager.
    /// </summary>
    /// <param name="roleProviderContext"></param>
    /// <param name="groupProviders"></param>
    /// <returns></returns>
    internal ICollection<ISyncIdentity> GetGroups(RoleProviderContext roleProviderContext, IEnumerable<IGroupProvider> groupProviders)
    {
      LogInfoMessage(nameof(GetGroups), Resource.logStart);
      // GetRoleProviderGroups returns a List, so Add works on the returned ICollection.
      ICollection<ISyncIdentity> results = GetRoleProviderGroups(roleProviderContext);

      foreach (ISyncIdentity group in GetAllGroupProviderGroups(groupProviders))
      {
        results.Add(group);
      }

      LogInfoMessage(nameof(GetGroups), Resource.logComplete);
      return results;
    }

    /// <summary>
    /// Creats a CreateGroup sync-instruction for every group synchronized from the security manager.
    /// </summary>
    /// <param name="groups"></param>
    internal void SyncGroups(ICollection<ISyncIdentity> groups)
    {
      LogInfoMessage(nameof(SyncGroups), Resource.logStart);
      try
      {
        // Unlike SyncUsers, cancellation is checked only once before the loop, and null groups
        // reach CreateGroupSyncInstruction, which logs them as errors.
        _cancellationToken.ThrowIfCancellationRequested();
        if (groups != null)
        {
          foreach (ISyncIdentity group in groups)
          {
            CreateGroupSyncInstruction(group);
          }
        }
      }
      catch (OperationCanceledException) when (_cancellationToken.IsCancellationRequested)
      {
        throw;
      }
      catch (Exception ex)
      {
        LogErrorMessage(nameof(SyncGroups), string.Format(Resource.logFail, ex.ToString()));
      }

      LogInfoMessage(nameof(SyncGroups), Resource.logComplete);
    }

    internal void SyncProviderGroupMembers(RoleProviderContext roleProviderContext, IEnumerable<IGroupProvider> groupProviders, ICollection<ISyncIdentity> groups)
    {
      LogInfoMessage(nameof(SyncProviderGroupMembers), Resource.logStart);

      // Count() here is the LINQ extension; on a null collection it logs 0 and the loop below is
      // skipped.
      LogInfoMessage(nameof(SyncProviderGroupMembers), string.Format(Resource.logSyncGroups, groups?.Count() ?? 0));
      if (groups != null)
      {
        foreach (ISyncIdentity group in groups)
        {
          if (group != null)
          {
            // SyncGroupMembers is not wrapped in a try block, so a writer failure or cancellation
            // ends the loop for the remaining groups and propagates to SyncAsync.
            SyncGroupMembers(group, roleProviderContext, groupProviders);
          }
        }
      }

      LogInfoMessage(nameof(SyncProviderGroupMembers), Resource.logComplete);
    }

    /// <summary>
    /// Gets a collection of groups from the role provider of the securitymanager.
    /// </summary>
    /// <param name="roleProviderContext"></param>
    /// <returns></returns>
    internal ICollection<ISyncIdentity> GetRoleProviderGroups(RoleProviderContext roleProviderContext)
    {
      LogInfoMessage(nameof(GetRoleProviderGroups), Resource.logStart);
      var results = new List<ISyncIdentity>();
      // As in GetUsers, a missing role provider is logged and gives an empty list.
      if (roleProviderContext?.Provider == null)
      {
        LogInfoMessage(nameof(GetRoleProviderGroups), string.Format(Resource.logNullObject, "RoleProvider"));
      }
      else
      {
        try
        {
          _cancellationToken.ThrowIfCancellationRequested();
          // Null again fills the first FindGroups argument, and the lazy Cast throws only while
          // enumerating, inside this try block.
          IEnumerable<IGroup> groups = roleProviderContext.Provider.FindGroups(null, roleProviderContext.GroupProperties)?.Cast<IGroup>();

          LogInfoMessage(nameof(GetRoleProviderGroups), string.Format(Resource.logFoundIdentities, groups?.Count() ?? 0, "RoleProvider"));
          if (groups != null)
          {
            foreach (IGroup role in groups)
            {
              results.Add(new SyncIdentity(role));
            }
          }
        }
        catch (OperationCanceledException) when (_cancellationToken.IsCancellationRequested)
        {
          throw;
        }
        catch (Exception ex)
        {
          LogErrorMessage(nameof(GetRoleProviderGroups), string.Format(Resource.logFail, ex.ToString()));
        }
      }

      LogInfoMessage(nameof(GetRoleProviderGroups), Resource.logComplete);
      return results;
    }

    /// <summary>
    /// Gets a collection of groups from all group providers of the securitymanager.
    /// </summary>
    /// <param name="groupProviders"></param>
    /// <returns></returns>
    internal ICollection<ISyncIdentity> GetAllGroupProviderGroups(IEnumerable<IGroupProvider> groupProviders)
    {
      LogInfoMessage(nameof(GetAllGroupProviderGroups), Resource.logStart);
      List<ISyncIdentity> results = new List<ISyncIdentity>();
      if (groupProviders == null)
      {
        LogInfoMessage(nameof(GetAllGroupProviderGroups), string.Format(Resource.logNullObject, "GroupProviders"));
      }
      else
      {
        // Each provider is read independently; a failing or null provider contributes an empty
        // list, because GetGroupProviderGroups catches the error.
        foreach (IGroupProvider groupProvider in groupProviders)
        {
          ICollection<ISyncIdentity> groups = GetGroupProviderGroups(groupProvider);
          results.AddRange(groups);
        }
      }

      LogInfoMessage(nameof(GetAllGroupProviderGroups), Resource.logComplete);
      return results;
    }

    /// <summary>
    /// Creates a sync instrutcion to create the group.
    /// </summary>
    /// <param name="group"></param>
    internal void CreateGroupSyncInstruction(ISyncIdentity group)
    {
      // Any write failure, including a null group, is logged and swallowed so SyncGroups
      // continues.
      try
      {
        if (group == null)
        {
          throw new ArgumentNullException(nameof(group));
        }

        _writer.WriteGroupSyncInstruction(group);
      }
      catch (Exception ex)
      {
        LogErrorMessage(nameof(CreateGroupSyncInstruction), string.Format(Resource.logFail, ex.ToString()));
      }
    }

    /// <summary>
    /// Gets a collection of IGroupProvider instances from the security manager.
    /// </summary>
    /// <returns></returns>
    internal IEnumerable<IGroupProvider> GetGroupProviders()
    {
      List<IGroupProvider> results = new List<IGroupProvider>();
      try
      {
        // The security manager returns provider keys for the label, and each key is resolved to a
        // provider instance below.
        List<string> groupProviders = _securityManager.GetLabelGroupProviders(_label);

        LogInfoMessage(nameof(GetGroupProviders), string.Format(Resource.logFoundGroupProviders, groupProviders?.Count() ?? 0));
        if (groupProviders != null)
        {
          foreach (var key in groupProviders)
          {
            _cancellationToken.ThrowIfCancellationRequested();
            IGroupProvider instance = _securityManager.GetGroupProviderContext(_label, key);
            // Keys that resolve to null are dropped, so the returned list contains no null
            // providers.
            if (instance != null)
            {
              results.Add(instance);
            }
          }
        }
      }
      catch (OperationCanceledException) when (_cancellationToken.IsCancellationRequested)
      {
        throw;
      }
      catch (Exception ex)
      {
        // On failure the providers already resolved are kept and returned.
        LogErrorMessage(nameof(GetGroupProviders), string.Format(Resource.logFail, ex.ToString()));
      }

      return results;
    }

    /// <summary>
    ///  Gets a collection of sync identities of a group provider.
    /// </summary>
    /// <param name="provider"></param>
    /// <returns></returns>
    internal ICollection<ISyncIdentity> GetGroupProviderGroups(IGroupProvider provider)
    {
      // This runs outside the try block, so an exception while reading the property names
      // propagates to the caller instead of being logged here.
      var properties = GetGroupProperties(provider);

      var results = new List<ISyncIdentity>();
      try
      {
        _cancellationToken.ThrowIfCancellationRequested();
        // A null provider throws NullReferenceException here, which the general catch logs before
        // returning an empty list.
        IEnumerable<IGroup> groups = provider.GetGroups(properties)?.Cast<IGroup>();

        LogInfoMessage(nameof(GetGroupProviderGroups), string.Format(Resource.logFoundIdentities, groups?.Count() ?? 0, "GroupProvider"));

        if (groups != null)
        {
          foreach (IGroup group in groups)
          {
            results.Add(new SyncIdentity(group));
          }
        }
      }
      catch (OperationCanceledException) when (_cancellationToken.IsCancellationRequested)
      {
        throw;
      }
      catch (Exception ex)
      {
        LogErrorMessage(nameof(GetGroupProviderGroups), string.Format(Resource.logFail, ex.ToString()));
      }

      return results;
    }

    /// <summary>
    /// Gets from all group and role providers their members and syncs the group membership relation with sync-instructions.
    /// </summary>
    /// <param name="group"></param>
    /// <param name="roleProviderContext"></param>
    /// <param name="groupProviders"></param>
    internal void SyncGroupMembers(ISyncIdentity group, RoleProviderContext roleProviderContext, IEnumerable<IGroupProvider> groupProviders)
    {
      // Callers already filter out null groups, so this throw only affects direct calls.
      if (group == null)
      {
        throw new ArgumentNullException(nameof(group));
      }

      // Members are looked up by group Name, not ID, in both the role provider and the group
      // providers.
      string groupName = group.Name;

      LogInfoMessage(nameof(SyncGroupMembers), string.Format(Resource.logStartForGroup, groupName));

      _cancellationToken.ThrowIfCancellationRequested();

      // Read UserProviders
      List<string> groupMembers = GetRoleProviderGroupMembers(groupName, roleProviderContext);

      // Read GroupProviders
      if (groupProviders != null)
      {
        foreach (IGroupProvider provider in groupProviders)
        {
          _cancellationToken.ThrowIfCancellationRequested();
          if (provider != null)
          {
            List<string> membersFromProvider = GetGroupProviderGroupMembers(groupName, provider);
            groupMembers.AddRange(membersFromProvider);
          }
        }
      }

      // Write sync-instuction for group membership
      _writer.WriteGroupMemberSyncInstruction(group, groupMembers.Distinct());

      LogInfoMessage(nameof(SyncGroupMembers), string.Format(Resource.logCompleteForGroup, groupName));
    }

    /// <summary>
    /// Calls FindUsers to get group membership from the role provider of the securitymanager.
    /// </summary>
    /// <param name="groupName"></param>
    /// <param name="roleProviderContext"></param>
    /// <returns></returns>
    internal List<string> GetRoleProviderGroupMembers(string groupName, RoleProviderContext roleProviderContext)
    {
      LogInfoMessage(nameof(GetRoleProviderGroupMembers), string.Format(Resource.logStartForGroup, groupName));
      var results = new List<string>();
      if (roleProviderContext?.Provider == null)
      {
        LogInfoMessage(nameof(GetRoleProviderGroupMembers), string.Format(Resource.logNullObject, "RoleProvider"));
      }
      else
      {
        try
        {
          IEnumerable<IUser> users;
          // The runtime type name is matched by ordinal prefix, and only matching providers get
          // the extra SYNC_LEGACY_NOT_FULL argument.
          if (roleProviderContext.Provider.GetType().ToString().StartsWith("SourceCode.Security.Providers.LdapProvider", StringComparison.Ordinal))
          {
            users = roleProviderContext.Provider.FindUsers(groupName, roleProviderContext.UserProperties, SYNC_LEGACY_NOT_FULL)?.Cast<IUser>();
          }
          else
          {
            users = roleProviderContext.Provider.FindUsers(groupName, roleProviderContext.UserProperties)?.Cast<IUser>();
          }

          LogInfoMessage(nameof(GetRoleProviderGroupMembers), string.Format(Resource.logFoundUsersForGroup, users?.Count() ?? 0, groupName));
          if (users != null)
          {
            // Only UserID is kept, so the member list holds IDs even though lookups are by group
            // name.
            results.AddRange(users.Select(x => x.UserID));
          }
        }
        catch (Exception ex)
        {
          // This catch has no cancellation filter, so every failure, including cancellation, is
          // logged and an empty or partial list is returned.
          LogErrorMessage(nameof(GetRoleProviderGroupMembers), string.Format(Resource.logFailGetGroupMembers, groupName, ex.ToString()));
        }
      }

      LogInfoMessage(nameof(GetRoleProviderGroupMembers), string.Format(Resource.logCompleteForGroup, groupName));
      return results;
    }

    /// <summary>
    /// Calls GetGroupMembers to get group membership from the group providers of the securitymanager.
    /// </summary>
    /// <param name="groupName"></param>
    /// <param name="provider"></param>
    /// <returns></returns>
    internal List<string> GetGroupProviderGroupMembers(string groupName, IGroupProvider provider)
    {
      LogInfoMessage(nameof(GetGroupProviderGroupMembers), string.Format(Resource.logStartForGroup, groupName));
      var results = new List<string>();

      // SyncGroupMembers skips null providers, so this branch only logs when the method is called
      // directly.
      if (provider == null)
      {
        LogErrorMessage(nameof(GetGroupProviderGroupMembers), string.Format(Resource.logFail, string.Format(Resource.logNullObject, "GroupProvider")));
      }
      else
      {
        try
        {
          // Get group's members from this provider
          IDictionary<string, IdentityType> members = provider.GetGroupMembers(groupName);
          LogInfoMessage(nameof(GetGroupProviderGroupMembers), string.Format(Resource.logFoundUsersForGroup, members?.Count() ?? 0, groupName));

          if (members != null)
          {
            // Only the dictionary keys are used; each member's IdentityType is ignored, so user
            // and group members are mixed in one list.
            results.AddRange(members.Keys);
          }
        }
        catch (Exception ex)
        {
          // Failures here are logged at info level, while the role-provider counterpart logs them
          // as errors.
          LogInfoMessage(nameof(GetGroupProviderGroupMembers), string.Format(Resource.logFailGetGroupMembers, groupName, ex.ToString()));
        }

        LogInfoMessage(nameof(GetGroupProviderGroupMembers), string.Format(Resource.logCompleteForGroup, groupName));
      }

      return results;
    }

    private void LogInfoMessage(string methodName, string message)
    {
      // A null logger makes logging a no-op, which lets these helpers run before
      // InitializeDependencies has set _logger.
      _logger?.LogInfoMessage(string.Format("{0}.{1}", NAMESPACE, methodName), message);
    }

    private void LogErrorMessage(string methodName, string message)
    {
      _logger?.LogErrorMessage(string.Format("{0}.{1}", NAMESPACE, methodName), message);
    }
  }
}
