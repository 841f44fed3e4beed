using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Principal;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Models.Scim;
using SourceCode.Models.Scim.Exceptions;
using SourceCode.Models.Scim.Paging;
using SourceCode.Models.Scim.Patching;
using SourceCode.Models.Scim.RequestOptions;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Sync.Abstractions.Enums;
using SourceCode.Sync.Enums;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Identity.Interfaces;
using SourceCode.Sync.Interfaces;
using SourceCode.Sync.Providers.Scim;
using SourceCode.Sync.Providers.Scim.Interfaces;
using SourceCode.Sync.Runtime.Exceptions;
using SourceCode.Sync.Runtime.Interfaces;
using SourceCode.Sync.Runtime.Properties;
using SourceCode.Sync.Runtime.Validation;
using SourceCode.Sync.Storage.Sql.Interfaces;
using IdentityType = SourceCode.Sync.Identity.Enums.IdentityType;

namespace SourceCode.Sync.Runtime
{
    /// <summary>
    /// Implements a synchronization local client.
    /// </summary>
    /// <seealso cref="IDisposable" />
    internal class SyncLocalClient : ISyncClient, IDisposable, IUnloadable
    {
        #region Internal Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SyncLocalClient"/> class.
        /// </summary>
        /// <param name="serviceMarshalling">The service marshalling.</param>
        /// <param name="syncRepository">The synchronize repository.</param>
        /// <param name="scimRepository">The SCIM repository.</param>
        /// <exception cref="ArgumentNullException">serviceMarshalling</exception>
        internal SyncLocalClient(
            IServiceMarshalling serviceMarshalling,
            ISyncRepository syncRepository,
            IScimRepository scimRepository,
            Func<IDependencyResolver, ISyncEngine> engineFactory)
        {
            if (serviceMarshalling == null)
            {
                throw new ArgumentNullException("serviceMarshalling");
            }

            if (syncRepository == null)
            {
                throw new ArgumentNullException("syncRepository");
            }

            _serviceMarshalling = serviceMarshalling;
            _syncRepository = syncRepository;
            _scimRepository = scimRepository;

            // get HostServer related items
            _logger = (ILogger)serviceMarshalling.GetHostedService(typeof(ILogger));
            // Environment and server IDs are read once. They are used in every engine built and
            // every provider instance lock taken by this client.
            _environmentId = serviceMarshalling.GetLoadBalancedServerManagerContext().Environment.Guid;
            _serverId = serviceMarshalling.GetLoadBalancedServerManagerContext().CurrentServerId;

            if (engineFactory == null)
            {
                // With no factory given, engines are built by GetSyncEngine, bound to this
                // environment and repository.
                _engineFactory = GetSyncEngine;
            }
            else
            {
                _engineFactory = engineFactory;
            }

            // Only set an auto check for active/unexecuted schedules on the HostServer.
            if (Environment.GetEnvironmentVariable("K2_HOSTSERVER_MAINTENANCE") != "1")
            {
                // One-shot timer with the period set to Infinite. CheckActiveSchedules re-arms it
                // when it finishes, so checks never overlap and each one starts 60 seconds after
                // the previous one ends.
                _refreshSchedulesTimer = new Timer(CheckActiveSchedules, null, SyncRefreshInterval,
                    Timeout.Infinite);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncLocalClient"/> class.
        /// </summary>
        /// <param name="serviceMarshalling">The service marshalling.</param>
        /// <param name="syncRepository">The synchronize repository.</param>
        public SyncLocalClient(IServiceMarshalling serviceMarshalling, ISyncRepository syncRepository, IScimRepository scimRepository)
            : this(serviceMarshalling, syncRepository, scimRepository, null)
        {
        }
        #endregion

        #region Internal Constants
        /// <summary>
        /// Interval to refresh the list of schedules
        /// </summary>
        internal const int SyncRefreshInterval = 60000;

        internal const string ScimApiRole = "SCIM API";
        #endregion

        #region Internal Methods
        /// <summary>
        /// Gets the dependency resolver.
        /// </summary>
        /// <param name="providerInstance">The sync provider instance.</param>
        /// <returns></returns>
        internal IDependencyResolver GetDependencyResolver(IProviderInstance providerInstance)
        {
            var dependencyResolver = new DependencyResolver();

            // The logger is registered first and for every provider type. An unparsable or missing
            // provider type leaves it as the only dependency.
            if (_logger != null)
            {
                dependencyResolver.Add((ISyncProviderLogger)new SyncProviderLogger(_logger));
                _logger.LogInfoMessage(
                    nameof(ISyncService),
                    string.Format(Resources.logger_ResolverDependencyAdded, nameof(ISyncProviderLogger))
                );
            }

            // get the provider type
            if (providerInstance.Provider?.Type != null && Enum.TryParse(providerInstance.Provider.Type.Type, out ProviderType providerType))
            {
                switch (providerType)
                {
                    case ProviderType.Dynamic:
                        break;

                    case ProviderType.Ldap:
                    case ProviderType.Salesforce:
                    case ProviderType.AzureAD:
                    case ProviderType.SharePoint:

                        // IAccessTokenService is registered only when the host provides an OAuth
                        // service. Otherwise the provider gets no token service.
                        var oauthService = (IOAuthService)_serviceMarshalling.GetHostedService(typeof(IOAuthService));
                        if (oauthService != null)
                        {
                            dependencyResolver.Add<IAccessTokenService>(new AccessTokenService(oauthService));
                            _logger?.LogInfoMessage(
                                nameof(ISyncService),
                                string.Format(Resources.logger_ResolverDependencyAdded, nameof(IAccessTokenService))
                            );
                        }
                        break;

                    case ProviderType.Legacy:

#pragma warning disable IDE0045 // Convert to conditional expression
#pragma warning disable CS0618 // Type or member is obsolete
                        // The security manager is added only when the host context implements
                        // ISecurityManager.
                        if (_serviceMarshalling.GetSecurityManagerContext() is ISecurityManager securityManager)
#pragma warning restore CS0618 // Type or member is obsolete
                        {
                            dependencyResolver.Add(securityManager);
                            _logger?.LogInfoMessage(
                                nameof(ISyncService),
                                string.Format(Resources.logger_ResolverDependencyAdded, nameof(ISecurityManager))
                            );
                        }
#pragma warning restore IDE0045 // Convert to conditional expression
                        break;

                    case ProviderType.RestApi:

                        // Each resolver gets its own IHttpClientFactory from a fresh service
                        // collection.
                        IServiceCollection httpServiceCollection = new ServiceCollection();
                        httpServiceCollection.AddHttpClient();

                        var serviceProvider = httpServiceCollection.BuildServiceProvider();
                        var httpClientFactory = serviceProvider.GetService<IHttpClientFactory>();

                        dependencyResolver.Add(httpClientFactory);

                        var restApioauthService = (IOAuthService)_serviceMarshalling.GetHostedService(typeof(IOAuthService));
                        if (restApioauthService != null)
                        {
                            dependencyResolver.Add<IAccessTokenService>(new AccessTokenService(restApioauthService));
                            _logger?.LogInfoMessage(
                                nameof(ISyncService),
                                string.Format(Resources.logger_ResolverDependencyAdded, nameof(IAccessTokenService))
                            );
                        }
                        break;

                    case ProviderType.SCIM:

                        // The SCIM identity service is scoped to this provider and instance name.
                        dependencyResolver.Add<IScimIdentityService>(new ScimIdentityService(_scimRepository, providerInstance.Provider.Name, providerInstance.Name));
                        break;
                }
            }

            return dependencyResolver;
        }

        /// <summary>
        /// Gets the sync engine.
        /// </summary>
        /// <param name="depdendencyResolver">The depdendency resolver.</param>
        /// <returns></returns>
        internal ISyncEngine GetSyncEngine(IDependencyResolver depdendencyResolver)
        {
            return new SyncEngine(
                _environmentId,
                _syncRepository,
                depdendencyResolver
            );
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Queries the database for sync jobs that are ready to be fired off.
        /// This method should fire off scheduled jobs, and emits warnings if the
        /// schedule missed the window, and does not un-do the last sync state.
        /// </summary>
        /// <param name="state">if set to <c>true</c> [state].</param>
        internal void CheckActiveSchedules(object state)
        {
            // Holding _syncLock for the whole pass blocks manual StartSync calls until every ready
            // instance has been queued. StartSync takes the same lock again, which Monitor allows
            // on the same thread.
            lock (_syncLock)
            {
                _logger.LogMethodExecution(() =>
                {
                    IEnumerable<IProviderInstance> providerInstances = _syncRepository.ListProviderInstancesReadyForSync();

                    if (providerInstances != null)
                    {
                        foreach (IProviderInstance p in providerInstances)
                        {
                            try
                            {
                                // Scheduled runs never skip deletes, carry no resource data and
                                // cannot be cancelled by a token.
                                StartSync(p?.Provider?.Name, p.Name, false, null, CancellationToken.None);
                            }
                            catch (SyncRunningException)
                            {
                                // Treat as a success
                                // The sync is running, meaning the schedule is most likley being factored by
                                // CALRELIO Connect loadbalancing.
                            }
                        }
                    }
                }, SyncService.LoggerMessageSource, false);
            }

            // The timer is re-armed after the lock is released and after every provider instance
            // has been offered, so one slow pass only delays the next check.
            _refreshSchedulesTimer?.Change(SyncRefreshInterval, Timeout.Infinite);
        }

        /// <summary>
        /// Starts the asynchronous synchronize.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <param name="providerInstanceName">Name of the provider instance.</param>
        /// <param name="skipDeleted">if set to <c>true</c> [skip deleted].</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public async Task StartSyncAsync(string providerName, string providerInstanceName, bool skipDeleted, CancellationToken cancellationToken)
        {
            // execute the sync inside Task.Run to spin off a new thread so the caller does not block
            await Task.Run(() => StartSync(providerName, providerInstanceName, skipDeleted, null, cancellationToken));
        }

        /// <summary>
        /// Starts the process operation asynchronous.
        /// </summary>
        /// <param name="providerInstanceID">The provider instance.</param>
        /// <param name="resourceId">The resource identifier.</param>
        /// <param name="resourceMethod">The resource method.</param>
        /// <param name="resourceType">Type of the resource.</param>
        /// <param name="resourceContent">Content of the resource.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public async Task<string> StartProcessOperationAsync(string providerInstanceID, string resourceId, ResourceMethod resourceMethod, ResourceType resourceType, string resourceContent, CancellationToken cancellationToken)
        {
            var userroleHelper = new UserRoleManagerServer();
            userroleHelper.CreateConnection();
            using (userroleHelper.Connection)
            {
                // ConfigurationManager returns null for a missing "HostServer" entry, which makes
                // this line throw before any role check.
                userroleHelper.Connection.Open(ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString);
                // The role check runs on the calling thread before any work is handed to the
                // thread pool. A caller without the role is refused before the repository is
                // touched.
                if (!userroleHelper.CheckUserInRole(ScimApiRole))
                {
                    throw new SecurityException("You do not have the required role to access this endpoint.");
                }
            }
            // The connection is already disposed here, and role membership is not checked again on
            // the worker thread.
            return await Task.Run(() => StartProcessOperation(providerInstanceID, resourceId, resourceMethod, resourceType, resourceContent, cancellationToken));
        }
        #endregion

        /// <summary>
        /// Each job is only cancelled here. It is removed from _syncJobs by the queue callback when
        /// its run ends.
        /// </summary>
        public void Unload()
        {
            lock (_syncJobsLock)
            {
                foreach (var syncJob in _syncJobs)
                {
                    syncJob.Cancel();
                }
            }
        }

        #region Private Methods

        /// <summary>
        /// Starts the process operation.
        /// </summary>
        /// <param name="providerInstanceID">The provider instance.</param>
        /// <param name="resourceId">The resource identifier.</param>
        /// <param name="resourceMethod">The resource method.</param>
        /// <param name="resourceType">Type of the resource.</param>
        /// <param name="resourceContent">Content of the resource.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException">Unable to find provider instance with Id: " + providerInstanceID</exception>
        internal string StartProcessOperation(string providerInstanceID, string resourceId, ResourceMethod resourceMethod, ResourceType resourceType, string resourceContent, CancellationToken cancellationToken)
        {
            var providerInstances = _syncRepository.ListProviderInstances();
            var providerName = string.Empty;
            var providerInstanceName = string.Empty;
            var providerType = string.Empty;
            if (providerInstances != null)
            {
                foreach (var instance in providerInstances)
                {
                    // Exact, case-sensitive match against Id.ToString(), so the caller's ID must
                    // use the same text form. The first matching instance wins.
                    if (instance.Id.ToString() == providerInstanceID)
                    {
                        providerName = instance.Provider?.Name;
                        providerInstanceName = instance.Name;
                        providerType = instance.Provider?.Type?.Type;
                        break;
                    }
                }
            }

            // An unknown ID, or an instance without a provider, leaves this empty and ends in the
            // InvalidOperationException below.
            if (!string.IsNullOrEmpty(providerName))
            {
                //// Convert resource type
                IdentityType identityType = IdentityType.Unknown;
                switch (resourceType)
                {
                    case ResourceType.User:
                        identityType = IdentityType.User;
                        break;

                    case ResourceType.Group:
                        identityType = IdentityType.Group;
                        break;
                }

                IValidator validator = null;
                // Get and Query are read-only and are not validated.
                switch (resourceMethod)
                {
                    case ResourceMethod.Post:
                    case ResourceMethod.Delete:
                    case ResourceMethod.Patch:
                    case ResourceMethod.Put:

                        // validate resource, duplicates are handled by the work method
                        validator = GetValidator(providerName, providerInstanceName, resourceId, resourceType, resourceMethod, resourceContent);
                        break;
                }

                if (validator != null)
                {
                    validator.Validate();
                }

                // Build key depending on resource method
                string resourceKey = string.Empty;

                switch (resourceMethod)
                {
                    // For a create, the key comes from the posted content before the job runs, so
                    // the result can be read back by that key afterwards.
                    case ResourceMethod.Post:

                        // Generate resourceKey from data
                        switch (resourceType)
                        {
                            case ResourceType.User:
                                resourceKey = JsonConvert.DeserializeObject<ScimUser>(resourceContent).GenerateKey();
                                break;

                            case ResourceType.Group:
                                resourceKey = JsonConvert.DeserializeObject<ScimGroup>(resourceContent).GenerateKey();
                                break;
                        }

                        break;

                    case ResourceMethod.Delete:
                    case ResourceMethod.Put:
                    case ResourceMethod.Patch:

                        // Find existing resourceKey
                        var env = _scimRepository.GetIdentityAsync(providerName, providerInstanceName, resourceId, identityType, true, 100);
                        var scimIdentity = env.GetAwaiter().GetResult();
                        if (scimIdentity != null)
                        {
                            resourceKey = scimIdentity.Key;
                        }
                        else
                        {
                            throw new ScimRequestProcessingException("Missing resource.", HttpStatusCode.NotFound, ScimErrorKind.NoTarget); 
                        }
                        break;
                }

                switch (resourceMethod)
                {
                    case ResourceMethod.Post:
                    case ResourceMethod.Delete:
                    case ResourceMethod.Patch:
                    case ResourceMethod.Put:

                        // The name is the current UTC tick count zero-padded to 19 digits, so
                        // names of equal length sort in time order as plain strings. For example,
                        // 638000000000000000 ticks gives "0638000000000000000".
                        ISyncData syncData = new ScimData
                        {
                            Name = string.Format("{0:D19}", DateTime.UtcNow.Ticks),
                            ProviderInstanceID = providerInstanceID,
                            ResourceId = resourceKey,
                            ResourceType = resourceType,
                            ResourceMethod = resourceMethod,
                            ResourceContent = resourceContent
                        };
                        var syncJob = new SyncJob(providerName, providerInstanceName, false, syncData, cancellationToken);
                        // RunSyncJob is called directly rather than through StartSync, so this job
                        // skips the _syncJobs duplicate check and the queue. It blocks this thread
                        // until the engine call returns. It throws SyncRunningException to the
                        // caller when the instance lock cannot be taken.
                        RunSyncJob(syncJob); 
                        break;
                }

                //// Get identity and return result
                //// It might not be available yet since jobs are processed in a queue.

                string output = string.Empty;

                // Delete returns an empty string. Post, Put and Patch read the identity back by
                // key, and Get reads it by resource ID.
                switch (resourceMethod)
                {
                    case ResourceMethod.Post:
                    case ResourceMethod.Put:
                    case ResourceMethod.Patch:

                        var env = _scimRepository.GetIdentityByKeyAsync(providerName, providerInstanceName, resourceKey, identityType, true, 100);
                        var scimIdentity = env.GetAwaiter().GetResult();
                        output = GetIdentityString(scimIdentity, identityType);
                        break;

                    case ResourceMethod.Get:

                        var get_env = _scimRepository.GetIdentityAsync(providerName, providerInstanceName, resourceId, identityType, true, 100);
                        var get_scimIdentity = get_env.GetAwaiter().GetResult();
                        output = GetIdentityString(get_scimIdentity, identityType);
                        break;

                    case ResourceMethod.Query:
                        
                        // for queries, resourceContent carries the options object
                        var requestOptions = JsonConvert.DeserializeObject<ScimRequestOptions>(resourceContent);

                        switch (resourceType)
                        {
                            case ResourceType.User:
                                // QueryResourcesAsync runs synchronously and returns the page
                                // itself, which is serialised whole together with its paging
                                // fields.
                                output = JsonConvert.SerializeObject(QueryResourcesAsync<ScimUser>(providerName, providerInstanceName, identityType, requestOptions));
                                break;

                            case ResourceType.Group:
                                output = JsonConvert.SerializeObject(QueryResourcesAsync<ScimGroup>(providerName, providerInstanceName, identityType, requestOptions));
                                break;
                        }
                        break;
                }

                return output;
            }
            else
            {
                throw new InvalidOperationException(string.Format(Resources.error_ProviderInstanceNotFound, providerInstanceID));
            }
        }

        /// <summary>
        /// Gets the validator.
        /// </summary>
        /// <param name="scimId">The SCIM identifier</param>
        /// <param name="resourceType">Type of the resource.</param>
        /// <param name="resourceMethod">The resource method.</param>
        /// <param name="resourceContent">Content of the resource.</param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException">Validator for Resource Method: " + resourceMethod.ToString()
        /// or
        /// Validator for Resource Type: " + resourceType.ToString()</exception>
        private IValidator GetValidator(string providerName, string providerInstanceName, string scimId, ResourceType resourceType, ResourceMethod resourceMethod, string resourceContent)
        {
            switch (resourceType)
            {
                case ResourceType.User:
                    switch (resourceMethod)
                    {
                        case ResourceMethod.Post:
                            return new UserCreateValidator(JsonConvert.DeserializeObject<ScimUser>(resourceContent),
                                _scimRepository, providerName, providerInstanceName);
                        case ResourceMethod.Delete:
                            return new UserDeleteValidator(scimId, _scimRepository, providerName, providerInstanceName);
                        case ResourceMethod.Patch:
                            // The stored identity is loaded before the validator is built, because
                            // the patch validator takes it alongside the patch.
                            var scimIdentity = _scimRepository.GetIdentityAsync(providerName, providerInstanceName, scimId, IdentityType.User, true).GetAwaiter().GetResult();
                            return new UserPatchValidator(JsonConvert.DeserializeObject<ScimUserPatch>(resourceContent),
                                _scimRepository, providerName, providerInstanceName, scimId, scimIdentity);
                        case ResourceMethod.Put:
                            return new UserReplaceValidator(JsonConvert.DeserializeObject<ScimUser>(resourceContent),
                                _scimRepository, providerName, providerInstanceName, scimId);
                        default:
                            throw new NotSupportedException("Validator for Resource Method: " + resourceMethod.ToString()); // should never happen
                    }
                case ResourceType.Group:
                    switch (resourceMethod)
                    {
                        case ResourceMethod.Post:
                            return new GroupCreateValidator(JsonConvert.DeserializeObject<ScimGroup>(resourceContent),
                                _scimRepository, providerName, providerInstanceName);
                        case ResourceMethod.Delete:
                            return new GroupDeleteValidator(scimId, _scimRepository, providerName, providerInstanceName);
                        case ResourceMethod.Patch:
                            var scimIdentity = _scimRepository.GetIdentityAsync(providerName, providerInstanceName, scimId, IdentityType.Group, true).GetAwaiter().GetResult();
                            return new GroupPatchValidator(JsonConvert.DeserializeObject<ScimGroupPatch>(resourceContent),
                                _scimRepository, providerName, providerInstanceName, scimId, scimIdentity);
                        case ResourceMethod.Put:
                            return new GroupReplaceValidator(JsonConvert.DeserializeObject<ScimGroup>(resourceContent),
                                _scimRepository, providerName, providerInstanceName, scimId);
                        default:
                            throw new NotSupportedException("Validator for Resource Method: " + resourceMethod.ToString()); // should never happen
                    }
                default:
                    throw new NotSupportedException("Validator for Resource Type: " + resourceType.ToString()); // should never happen
            }
        }

        /// <summary>
        /// Gets the identity string.
        /// </summary>
        /// <param name="scimIdentity">The SCIM identity.</param>
        /// <param name="identityType">Type of the identity.</param>
        /// <returns></returns>
        internal string GetIdentityString(IScimIdentity scimIdentity, IdentityType identityType)
        {
            // A null identity becomes a 404. An identity type other than User or Group returns an
            // empty string.
            if (scimIdentity == null)
            {
                throw new ScimRequestProcessingException("Missing resource.", HttpStatusCode.NotFound, ScimErrorKind.NoTarget);
            }

            var output = string.Empty;

            switch (identityType)
            {
                case IdentityType.User:
                    output = scimIdentity.ToScimUser().ToJson();
                    break;
                case IdentityType.Group:
                    output = scimIdentity.ToScimGroup().ToJson();
                    break;
            }

            return output;
        }

        /// <summary>
        /// Queries the SCIM identities
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <param name="providerInstanceName">Name of the provider instance.</param>
        /// <param name="identityType">Type of the identity.</param>
        /// <param name="requestOptions">The request options.</param>
        /// <returns></returns>
        internal ScimPagedResult<T> QueryResourcesAsync<T>(string providerName, string providerInstanceName, IdentityType identityType, ScimRequestOptions requestOptions) where T : ScimResource
        {
            var env = _scimRepository.QueryIdentitiesAsync(providerName, providerInstanceName, identityType, requestOptions);
            var identityPage = env.GetAwaiter().GetResult();
            var pageResult = new ScimPagedResult<T>
            {
                StartIndex = identityPage.StartIndex,
                PageSize = identityPage.PageSize,
                TotalRowCount = identityPage.TotalRowCount
            };

            // An empty page returns only the paging fields, with no results added.
            if (identityPage.Results.Count.Equals(0))
            {
                return pageResult;
            }
            switch (identityType)
            {
                case IdentityType.User:
                    // T must match identityType; otherwise the "as" cast adds null entries.
                    pageResult.Results.AddRange(identityPage.Results.Select(x => x.ToScimUser() as T));
                    break;
                case IdentityType.Group:
                    pageResult.Results.AddRange(identityPage.Results.Select(x => x.ToScimGroup() as T));
                    break;
            }
            return pageResult;
        }

        /// <summary>
        /// Starts the synchronize.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <param name="providerInstanceName">Name of the provider instance.</param>
        /// <param name="skipDeleted">also if set to <c>true</c> [skip deleted].</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <exception cref="ObjectDisposedException">Thrown when a sync is started and the SyncLocalClient is disposed.</exception>
        internal void StartSync(string providerName, string providerInstanceName, bool skipDeleted, ISyncData syncData, CancellationToken cancellationToken)
        {
            // An empty name is rejected the same way as null, and before the disposed check.
            if (string.IsNullOrEmpty(providerName))
            {
                throw new ArgumentNullException(nameof(providerName));
            }

            if (disposedValue)
            {
                throw new ObjectDisposedException(nameof(SyncLocalClient));
            }

            // A token that is already cancelled stops the request here, before the job is created
            // or queued.
            cancellationToken.ThrowIfCancellationRequested();

            // we need a lock to ensure that only 1 sync operation can go through
            // at a time, and other potentially concurrently running syncs can not
            // also check see the provider instance is unlocked
            lock (_syncLock)
            {
                var syncJob = new SyncJob(providerName, providerInstanceName, skipDeleted, syncData, cancellationToken);

                // Lock order is _syncLock, then _syncJobsLock. Unload and the queue callback take
                // only _syncJobsLock, so the reverse order never occurs.
                lock (_syncJobsLock)
                {
                    // check to see if there is a job running
                    // that matches the job we just created
                    if (_syncJobs.Any(a =>
                        a.Key.Equals(syncJob.Key, StringComparison.OrdinalIgnoreCase)))
                    {
                        throw new SyncRunningException(providerInstanceName, _serverId);
                    }

                    _syncJobs.Add(syncJob);
                }

                // create the sync job queue if it hasnt already been created
                // the jobs are not run in parallel in order to control issues
                // with database connectivity, and have to wait in a queue
                if (_syncJobQueue == null)
                {
                    // The queue is created once, lazily, while _syncLock is held. Its second
                    // argument is SyncProviderSlots, or 2 when the repository, its config or the
                    // value is null. That value is read only on the first start and never
                    // refreshed.
                    _syncJobQueue = new QueueConsumer<SyncJob>((j) =>
                    {
                        try
                        {
                            RunSyncJob(j);
                        }
                        finally
                        {
                            // Removal and disposal run whether or not RunSyncJob threw. Without
                            // this, the key would stay in _syncJobs and every later start for that
                            // instance would throw SyncRunningException.
                            lock (_syncJobsLock)
                            {
                                _syncJobs.Remove(j);
                            }

                            j?.Dispose();
                        }
                    }, _syncRepository?.GetProviderConfig()?.SyncProviderSlots ?? 2);
                }

                _syncJobQueue.Add(syncJob);
            }
        }

        /// <summary>
        /// Runs the synchronize job.
        /// </summary>
        /// <param name="syncJob">The synchronize job.</param>
        internal void RunSyncJob(SyncJob syncJob)
        {
            _logger.LogMethodExecution(() =>
            {
                IProviderInstance providerInstance = null;

                // get the servers that are not running
                var runningServerIds = _serviceMarshalling.GetLoadBalancedServerManagerContext()
                    .GetLoadBalancedServers().Where(x => !x.IsRunning).Select(x => x.ServerId);

                // try and lock the provider instance so no other servers can, well be me!
                if (_syncRepository.TryLockProviderInstance(syncJob.ProviderName, syncJob.ProviderInstanceName, _serverId, runningServerIds, out providerInstance))
                {
                    if (providerInstance == null)
                    {
                        throw new InvalidOperationException(string.Format(Resources.error_ProviderInstanceNotFound, syncJob.ProviderInstanceName));
                    }

                    // No need to dispose these, the engine does its own disposal
                    IDependencyResolver dependencyResolver = null;
                    ISyncEngine syncEngine = null;

                    using (var syncJobProgress = new SyncProviderProgress(_syncRepository))
                    {
                        // Start is recorded before the try block, so a throw from SyncStart itself
                        // is not passed to SyncFailed.
                        try
                        {
                            syncJobProgress.SyncStart(providerInstance);
                        }
                        catch
                        {
                            // remove the lock on the provider instance
                            _syncRepository.UpdateProviderInstanceActiveServerId(providerInstance.Id, null);
                            throw;
                        }

                        // Current principal may not necessarily be the HostServer
                        // Needs to save this principal and then we can restore it when this gets hit again
                        IPrincipal previousPrincipal = Thread.CurrentPrincipal;

                        try
                        {
                            // A job cancelled while it waited in the queue stops here and is
                            // recorded as failed.
                            syncJob.CancellationToken.ThrowIfCancellationRequested();
                            dependencyResolver = GetDependencyResolver(providerInstance);
                            dependencyResolver.Add<ISyncProviderProgress>(syncJobProgress);
                            syncEngine = _engineFactory(dependencyResolver);

                            // for the purpose of the sync the HostServer needs to be impersonating
                            // the crawler service account, so that it is in a proper state to get a
                            // connection and start the sync
                            using (WindowsIdentity.Impersonate(IntPtr.Zero))
                            using (WindowsIdentity hostServerIdentity = WindowsIdentity.GetCurrent())
                            {
                                Thread.CurrentPrincipal = new WindowsPrincipal(hostServerIdentity);

                                var syncResult = syncEngine.StartProviderSyncAsync(syncJob.ProviderName, syncJob.ProviderInstanceName, syncJob.SkipDeleted, syncJob.Syncdata, syncJob.CancellationToken).GetAwaiter().GetResult();

                                // A result that is not an identity result is recorded as zero
                                // counts with a message, and the sync still counts as complete.
                                if (syncResult != null && syncResult is IIdentityProviderSyncResult)
                                {
                                    syncJobProgress.UpdateProgress(((IIdentityProviderSyncResult)syncResult).IdentityCount, ((IIdentityProviderSyncResult)syncResult).PropertyCount, ((IIdentityProviderSyncResult)syncResult).LinkCount);
                                }
                                else
                                {
                                    syncJobProgress.UpdateProgress(0, 0, 0, "Unknown Sync Result");
                                }

                                syncJobProgress.SyncComplete();

                                // we only set Provider Instance LastSync here for provider full syncs
                                // different behaviour is needed for webhook resource syncs
                                _syncRepository.UpdateProviderInstanceLastSync(providerInstance.Id, DateTimeOffset.Now);
                            }
                        }
                        catch (Exception ex)
                        {
                            syncJobProgress.SyncFailed(ex);
                            // The failure is recorded on the progress record first, then rethrown
                            // unchanged to the queue callback or to StartProcessOperation.
                            throw;
                        }
                        finally
                        {
                            // Resume principal
                            Thread.CurrentPrincipal = previousPrincipal;

                            // remove the lock on the provider instance
                            _syncRepository.UpdateProviderInstanceActiveServerId(providerInstance.Id, null);
                            (dependencyResolver as IDisposable)?.Dispose();
                            (syncEngine as IDisposable)?.Dispose();
                        }
                    }
                }
                else
                {
                    // Reached only when the lock was refused. The holder's server ID is reported
                    // when the repository returned the instance.
                    throw new SyncRunningException(providerInstance?.Name ?? syncJob.ProviderInstanceName, providerInstance?.ActiveServerId);
                }
            }, SyncService.LoggerMessageSource);
        }
        #endregion

        #region IDisposable Support
        /// <summary>
        /// Once disposedValue is set, StartSync refuses new jobs, and the timer no longer triggers
        /// schedule checks.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _refreshSchedulesTimer?.Dispose();
                    _syncJobQueue?.Dispose();
                }

                // The queue reference is cleared even when not disposing.
                _syncJobQueue = null;

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Serialises job creation and queuing in StartSync, and also each whole schedule pass.
        /// </summary>
        private readonly object _syncLock = new object();

        /// <summary>
        /// Guards _syncJobs, which the queue threads and Unload change as well.
        /// </summary>
        private readonly object _syncJobsLock = new object();

        /// <summary>
        /// Jobs that are queued or running on this server. Their keys block duplicate starts until
        /// the queue callback removes them.
        /// </summary>
        private readonly HashSet<SyncJob> _syncJobs = new HashSet<SyncJob>();

        private readonly ISyncRepository _syncRepository;
        private readonly IScimRepository _scimRepository;
        private readonly ILogger _logger;
        private readonly Guid _environmentId;
        private readonly int _serverId;

        /// <summary>
        /// Gets the web service marshalling context.
        /// </summary>
        /// <value>
        /// The service execution context.
        /// </value>
        private readonly IServiceMarshalling _serviceMarshalling;

        private readonly Func<IDependencyResolver, ISyncEngine> _engineFactory;

        private QueueConsumer<SyncJob> _syncJobQueue;

        private readonly Timer _refreshSchedulesTimer;

        private bool disposedValue; // To detect redundant calls
        #endregion
    }
}
