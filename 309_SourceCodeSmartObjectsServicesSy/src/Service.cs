/*
 * Hosts the sync SmartObject service: DescribeSchema registers six service objects and their
 * folders, GetConfigSection returns the configuration, and Execute runs the methods that were
 * called. Init must run first, because it supplies the marshalling interfaces that both
 * SyncService and IsCurrentUserAdmin depend on. Execute turns impersonation on and checks that the
 * caller is an administrator. It then reverts to the process account and hands each service
 * object, matched by name, to its wrapper class, whose ValidateAndExecute fills the result table.
 * ServicePackage.IsSuccessful is set to true on success and to false when any exception is thrown.
 */
using System;
using System.Security.Principal;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Sync.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.Sync.ServiceObjects;
using SourceCode.SmartObjects.Services.Sync.Properties;

namespace SourceCode.SmartObjects.Services.Sync
{
    /// <summary>
    /// The hosting server treats this as a hostable type, so it receives marshalling interfaces
    /// through Init in addition to the service assembly callbacks.
    /// </summary>
    public class Service : ServiceAssemblyBase, IHostableType
    {
        /// <summary>
        /// Stays null until Init is called; the SyncService getter and IsCurrentUserAdmin read it.
        /// </summary>
        private IServiceMarshalling _serviceMarshalling;
        private IServerMarshaling _serverMarshalling;
        /// <summary>
        /// Holds the hosted sync service after the first successful lookup so later calls skip the
        /// lookup.
        /// </summary>
        private ISyncService _syncService;

        internal const string ServiceName = "SyncService";
        internal ISyncService SyncService
        {
            get
            {
                if(_syncService == null)
                {
                    // The null-conditional means a missing Init gives null here rather than a
                    // NullReferenceException, so both cases end in the same
                    // InvalidOperationException below.
                    _syncService = (ISyncService)_serviceMarshalling?.GetHostedService(typeof(ISyncService));

                    if (_syncService == null)
                    {
                        throw new InvalidOperationException(Resources.error_ISyncServiceNotHosted);
                    }
                }
                // Once it is set, the cached instance is returned on every later access without
                // asking the host again.
                return _syncService;
            }
        }
            

        #region Constructors

        public Service()
        {
            
        }

        #endregion

        #region Public Methods

        // This method is used to configure your Service Instance and its Service Objects.

        public override string DescribeSchema()
        {
            // Service
            Service.Name = ServiceName;
            Service.MetaData.DisplayName = Resources.ServiceDisplayName;
            Service.MetaData.Description = Resources.ServiceDescription;

            #region ServiceFolders

            // Recreate the folders if they already exist on the existing service object (e.g. when rolling in new changes).
            var folders = new ServiceFolders();
            // When the service already has service objects, only the types found among them are
            // described again; a type not in the six cases below is skipped and gets no folder
            // entry.
            if (Service.ServiceObjects.Count > 0)
            {
                for (var i = 0; i < Service.ServiceObjects.Count; i++)
                {
                    switch (Service.ServiceObjects[i].Type)
                    {
                        case Provider.Name:
                            Provider.DescribeSchema(Service, folders);
                            break;
                        case ProviderInstance.Name:
                            ProviderInstance.DescribeSchema(Service, folders);
                            break;
                        case ProviderInstanceRuntimeConfig.Name:
                            ProviderInstanceRuntimeConfig.DescribeSchema(Service, folders);
                            break;
                        case RunHistory.Name:
                            RunHistory.DescribeSchema(Service, folders);
                            break;
                        case Operation.Name:
                            Operation.DescribeSchema(Service, folders);
                            break;
                        case ProviderType.Name:
                            ProviderType.DescribeSchema(Service, folders);
                            break;
                    }
                }
            }
            else
            {
                // Create a new folder structure.
                Provider.DescribeSchema(Service, folders);
                // A new service gets all six service objects, described in this fixed order into
                // the same folder collection.
                ProviderInstance.DescribeSchema(Service, folders);
                ProviderInstanceRuntimeConfig.DescribeSchema(Service, folders);
                RunHistory.DescribeSchema(Service, folders);
                Operation.DescribeSchema(Service, folders);
                ProviderType.DescribeSchema(Service, folders);
            }
            // The folder set is assigned only after every DescribeSchema call has added to it, and
            // it replaces the previous set.
            Service.ServiceFolders = folders;

            #endregion

            // When creating a new service, setup authentication
            ForceImpersonate();

            // Return the generated service definition
            return base.DescribeSchema();
        }

        // This method is used to return the previously configured ConfigSection

        public override string GetConfigSection()
        {
            // Return the service config
            ForceImpersonate();
            // ForceImpersonate runs first, so the returned configuration always shows
            // impersonation on and OAuth off.
            return base.GetConfigSection();
        }

        // This method is used to execute your Service code with the previously configured Service and Service Object configuration.

        public override void Execute()
        {
            // Everything runs inside this try, so any failure, including the admin check, marks
            // the package as failed before the exception is rethrown.
            try
            {
                // Make sure the service always runs in impersonation
                ServicePackage.AllowFallbackToSelf = false;
                // With fallback to the service account disabled, the call must run under the
                // caller's identity for the admin check that follows.
                ForceImpersonate();

                // Throw exception if current user is not Admin
                if (!IsCurrentUserAdmin())
                {
                    // IsCurrentUserAdmin returns false on any internal error, so a missing Init or
                    // an unknown session also ends here.
                    throw new UnauthorizedAccessException(Resources.error_RequiresAdminRights);
                }

                // Revert to the process account to run the operations in the service
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // Loop through all the service instance's service objects
                    foreach (var serviceObject in Service.ServiceObjects)
                    {
                        // Matching is on the service object name. An unmatched name is skipped
                        // silently, and each matched object gets one wrapper that runs its methods
                        // in order, stopping at the first exception.
                        switch (serviceObject.Name)
                        {
                            #region Provider

                            case Provider.Name:
                                var provider = new Provider(this);
                                foreach(var method in serviceObject.Methods)
                                {
                                    provider.ValidateAndExecute(method.Name);
                                }
                                break;

                            #endregion

                            #region ProviderInstance

                            case ProviderInstance.Name:
                                var providerInstance = new ProviderInstance(this);
                                foreach (var method in serviceObject.Methods)
                                {
                                    providerInstance.ValidateAndExecute(method.Name);
                                }
                                break;

                            #endregion

                            #region ProviderInstanceRuntimeConfig

                            case ProviderInstanceRuntimeConfig.Name:
                                var providerInstanceRuntimeConfig = new ProviderInstanceRuntimeConfig(this);
                                foreach (var method in serviceObject.Methods)
                                {
                                    providerInstanceRuntimeConfig.ValidateAndExecute(method.Name);
                                }
                                break;

                            #endregion

                            #region RunHistory

                            case RunHistory.Name:
                                var runHistory = new RunHistory(this);
                                foreach (var method in serviceObject.Methods)
                                {
                                    runHistory.ValidateAndExecute(method.Name);
                                }
                                break;

                            #endregion

                            #region Operation

                            case Operation.Name:
                                var operation = new Operation(this);
                                foreach (var method in serviceObject.Methods)
                                {
                                    operation.ValidateAndExecute(method.Name);
                                }
                                break;

                            #endregion

                            #region ProviderType

                            case ProviderType.Name:
                                var providerType = new ProviderType(this);
                                foreach (var method in serviceObject.Methods)
                                {
                                    providerType.ValidateAndExecute(method.Name);
                                }
                                break;

                                #endregion
                        }
                    }
                }

                // Finally, set the service broker to successful if no Exceptions were thrown.
                ServicePackage.IsSuccessful = true;
            }
            catch (Exception)
            {
                // Mark the service call as failed and pass the exception on
                ServicePackage.IsSuccessful = false;
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// No extension behaviour is needed; the override is empty.
        /// </summary>
        public override void Extend()
        {
           
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reverts to the process account to query the security and session managers, gets the
        /// caller's fully qualified name from the current session cookie, and asks the server's
        /// VerifyAdminUser singleton over the default server session. Any exception, including a
        /// result that does not cast to bool, gives false.
        /// </summary>
        internal bool IsCurrentUserAdmin()
        {
            try
            {
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    var _securityManager = _serviceMarshalling.GetSecurityManagerContext();
                    var _sessionManager = _serviceMarshalling.GetSessionManagerContext();
                    var _caller = _securityManager.GetSessionPrimaryCredentials(_sessionManager.CurrentSessionCookie).FullyQualifiedName;
                    return (bool)_serverMarshalling.SingletonMarshal("K2Server", "VerifyAdminUser", new object[] { _caller.FQN }, _securityManager.GetDefaultServerSession());
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Called from DescribeSchema, GetConfigSection and Execute, so these authentication
        /// settings are reapplied on every entry point before the base class reads the
        /// configuration.
        /// </summary>
        internal void ForceImpersonate()
        {
            Service.ServiceConfiguration.ServiceAuthentication.Impersonate = true;
            Service.ServiceConfiguration.ServiceAuthentication.UseOAuth = false;
        }

        #endregion

        #region Public Service Methods

        /// <summary>
        /// The host must call this before Execute, because the admin check and the sync service
        /// lookup both read these fields.
        /// </summary>
        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            _serviceMarshalling = serviceMarshalling;
            _serverMarshalling = serverMarshaling;
        }

        #endregion

        #region Dispose & Unload

        /// <summary>
        /// Nothing is released here; the cached sync service reference stays on the instance.
        /// </summary>
        public void Unload()
        {
        }

        #endregion
    }
}
