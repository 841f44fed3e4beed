/*
 * Hosts the sync service objects inside the SmartObject service assembly. DescribeSchema publishes
 * the schemas of six service objects. Execute checks that the caller is an administrator, then
 * hands each requested method to the matching service-object class. Init stores the two
 * marshalling interfaces and must run before Execute, because both the admin check and the lazily
 * resolved ISyncService read them. Execute impersonates for the admin check, reverts to the
 * process identity while the service objects run, and records success or failure on the service
 * package before any exception leaves.
 */
using System;
using System.Security;
using System.Security.Principal;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.Sync;
using SourceCode.Sync.Interfaces;
using SourceCode.SmartObjects.Services.Sync.Properties;

namespace SourceCode.SmartObjects.Services.Sync
{
    public class Service : ServiceAssemblyBase, IHostableType
    {
        /// <summary>
        /// Set only by Init. While it is null, SyncService throws InvalidOperationException and
        /// IsCurrentUserAdmin returns false, because IsCurrentUserAdmin swallows the resulting
        /// exception.
        /// </summary>
        private IServiceMarshalling _serviceMarshalling;
        private IServerMarshaling _serverMarshalling;
        private ISyncService _syncService;

        /// <summary>
        /// Used as the service instance name in DescribeSchema. The service objects pass the same
        /// literal to WithServiceType, so the two must stay equal.
        /// </summary>
        internal const string ServiceName = "SyncService";

        internal ISyncService SyncService
        {
            get
            {
                // Resolved once and cached, so later reads return the same instance without asking
                // the host again.
                if (_syncService == null)
                {
                    // The null-conditional call yields null when Init has not run. That case
                    // therefore ends in the same InvalidOperationException as a service the host
                    // does not provide.
                    _syncService = (ISyncService)_serviceMarshalling?.GetHostedService(typeof(ISyncService));
                    if (_syncService == null)
                        throw new InvalidOperationException(Resources.error_ISyncServiceNotHosted);
                }

                return _syncService;
            }
        }

        public Service() { }

        public override string DescribeSchema()
        {
            Service.Name = ServiceName;
            Service.MetaData.DisplayName = Resources.ServiceDisplayName;
            Service.MetaData.Description = Resources.ServiceDescription;
           
            ServiceFolders folders = new ServiceFolders();
            // When the package already lists service objects, only those whose Type matches one of
            // the six known names get a schema, and unknown types are passed over. When none are
            // listed, all six are described in a fixed order.
            if (Service.ServiceObjects.Count > 0)
            {
                for (var index = 0; index < Service.ServiceObjects.Count; index++)
                {
                    switch (Service.ServiceObjects[index].Type)
                    {
                        case ServiceObjects.Provider.Name:
                            ServiceObjects.Provider.DescribeSchema(Service, folders);
                            break;
                        case ServiceObjects.ProviderInstance.Name:
                            ServiceObjects.ProviderInstance.DescribeSchema(Service, folders);
                            break;
                        case ServiceObjects.ProviderInstanceRuntimeConfig.Name:
                            ServiceObjects.ProviderInstanceRuntimeConfig.DescribeSchema(Service, folders);
                            break;
                        case ServiceObjects.RunHistory.Name:
                            ServiceObjects.RunHistory.DescribeSchema(Service, folders);
                            break;
                        case ServiceObjects.Operation.Name:
                            ServiceObjects.Operation.DescribeSchema(Service, folders);
                            break;
                        case ServiceObjects.ProviderType.Name:
                            ServiceObjects.ProviderType.DescribeSchema(Service, folders);
                            break;
                    }
                }
            }
            else
            {
                ServiceObjects.Provider.DescribeSchema(Service, folders);
                ServiceObjects.ProviderInstance.DescribeSchema(Service, folders);
                ServiceObjects.ProviderInstanceRuntimeConfig.DescribeSchema(Service, folders);
                ServiceObjects.RunHistory.DescribeSchema(Service, folders);
                ServiceObjects.Operation.DescribeSchema(Service, folders);
                ServiceObjects.ProviderType.DescribeSchema(Service, folders);
            }

            // The folders filled by the individual DescribeSchema calls are attached only after
            // all of them have run.
            Service.ServiceFolders = folders;
            // Impersonation is forced on and OAuth off before the base class produces the schema
            // string.
            ForceImpersonate();

            return base.DescribeSchema();
        }

        public override string GetConfigSection()
        {
            ForceImpersonate();

            return base.GetConfigSection();
        }

        public override void Execute()
        {
            try
            {
                // Fallback to the service's own identity is switched off before anything else
                // runs.
                ServicePackage.AllowFallbackToSelf = false;
                ForceImpersonate();

                // Any failure inside the check counts as not admin. A missing Init or a failed
                // server call therefore also ends here with UnauthorizedAccessException.
                if (!IsCurrentUserAdmin())
                    throw new UnauthorizedAccessException(Resources.error_RequiresAdminRights);

                // Passing IntPtr.Zero reverts to the process identity for the duration of the
                // using block, so the service-object calls below run under that identity rather
                // than the caller's.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // Service objects run in package order, and within each one, methods run in
                    // the order listed. Each method name goes through ValidateAndExecute, which
                    // checks required properties before dispatching. Names that match none of the
                    // cases are skipped without error.
                    foreach (ServiceObject svcObject in Service.ServiceObjects)
                    {
                        switch (svcObject.Name)
                        {
                            case ServiceObjects.Provider.Name:
                                ServiceObjects.Provider provider = new ServiceObjects.Provider(this);
                                foreach (Method method in svcObject.Methods)
                                {
                                    provider.ValidateAndExecute(method.Name);
                                }
                                break;
                            case ServiceObjects.ProviderInstance.Name:
                                ServiceObjects.ProviderInstance providerInstance = new ServiceObjects.ProviderInstance(this);
                                foreach (Method method in svcObject.Methods)
                                {
                                    providerInstance.ValidateAndExecute(method.Name);
                                }
                                break;
                            case ServiceObjects.ProviderInstanceRuntimeConfig.Name:
                                ServiceObjects.ProviderInstanceRuntimeConfig providerInstanceRuntimeConfig = new ServiceObjects.ProviderInstanceRuntimeConfig(this);
                                foreach (Method method in svcObject.Methods)
                                {
                                    providerInstanceRuntimeConfig.ValidateAndExecute(method.Name);
                                }
                                break;
                            case ServiceObjects.RunHistory.Name:
                                ServiceObjects.RunHistory runHistory = new ServiceObjects.RunHistory(this);
                                foreach (Method method in svcObject.Methods)
                                {
                                    runHistory.ValidateAndExecute(method.Name);
                                }
                                break;
                            case ServiceObjects.Operation.Name:
                                ServiceObjects.Operation operation = new ServiceObjects.Operation(this);
                                foreach (Method method in svcObject.Methods)
                                {
                                    operation.ValidateAndExecute(method.Name);
                                }
                                break;
                            case ServiceObjects.ProviderType.Name:
                                ServiceObjects.ProviderType providerType = new ServiceObjects.ProviderType(this);
                                foreach (Method method in svcObject.Methods)
                                {
                                    providerType.ValidateAndExecute(method.Name);
                                }
                                break;
                        }
                    }
                }

                ServicePackage.IsSuccessful = true;
            }
            catch (Exception)
            {
                // The failure flag is set and the original exception is rethrown unchanged, so
                // callers see the service object's own error.
                ServicePackage.IsSuccessful = false;
                throw;
            }
        }

        public override void Extend()
        { }

        /// <summary>
        /// Returns true only when the server confirms that the session's primary credentials belong
        /// to an administrator. Any exception, including a null result failing the unboxing cast,
        /// yields false.
        /// </summary>
        internal bool IsCurrentUserAdmin()
        {
            try
            {
                // The session lookup and the server call both run as the process identity.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    var securityManager = _serviceMarshalling.GetSecurityManagerContext();
                    var sessionManager = _serviceMarshalling.GetSessionManagerContext();

                    // The current session cookie selects the caller's primary credentials, and
                    // their fully qualified name is what gets verified.
                    var fqn = securityManager.GetSessionPrimaryCredentials(sessionManager.CurrentSessionCookie).FullyQualifiedName;

                    // Marshalled as a singleton call on the server using the default server
                    // session. The boxed result is unboxed to bool.
                    return (bool)_serverMarshalling.SingletonMarshal("K2Server", "VerifyAdminUser", new object[] { fqn.FQN }, securityManager.GetDefaultServerSession());
                }
            }
            catch { return false; }
        }

        internal void ForceImpersonate()
        {
            // Written on every DescribeSchema, GetConfigSection and Execute call, so any other
            // configured value for these two settings is replaced each time.
            Service.ServiceConfiguration.ServiceAuthentication.Impersonate = true;
            Service.ServiceConfiguration.ServiceAuthentication.UseOAuth = false;
        }

        #region IHostableType Members

        /// <summary>
        /// Called by the host. Stores the marshalling interfaces that SyncService and
        /// IsCurrentUserAdmin read later.
        /// </summary>
        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            _serviceMarshalling = serviceMarshalling;
            _serverMarshalling = serverMarshaling;
        }

        public void Unload() { }

        #endregion
    }
}
