namespace SourceCode.SmartObjects.Services.CloudIdentity
{
    using System;
    using System.Security.Principal;
    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.Sync.Runtime.Cloud.Interfaces;

    using Properties;
    using ServiceObjects;
    using SourceCode.SmartObjects.Services.ServiceSDK;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

    /// <summary>
    ///  A Service Assembly that represents this Service being deployed into CALRELIO.
    /// </summary>
    public class Broker : ServiceAssemblyBase, IHostableType
    {
        /// <summary>
        /// Set by Init; stays null until the host calls it, so IsCurrentUserAdmin and the
        /// hosted-service lookup rely on Init having run first.
        /// </summary>
        IServiceMarshalling _serviceMarshalling;
        IServerMarshaling _serverMarshalling;

        // marked as internal for unit testing
        internal ICloudIdentityService _syncService;

        internal const string ServiceName = "CloudIdentityBroker";

        /// <summary>
        /// Resolves the hosted service lazily and caches it. A value injected through the internal
        /// constructor is used as is and the host is never asked. If Init was not called, the
        /// null-conditional makes the lookup yield null and the getter throws instead of failing
        /// later.
        /// </summary>
        internal ICloudIdentityService CloudIdentityService
        {
            get
            {
                if (_syncService == null)
                {
                    _syncService = (ICloudIdentityService)_serviceMarshalling?.GetHostedService(typeof(ICloudIdentityService));

                    // A missing hosted service is reported here as InvalidOperationException; the
                    // next access tries the lookup again because nothing was cached.
                    if (_syncService == null)
                    {
                        throw new InvalidOperationException(string.Format(Resources.ServiceNotHostedExceptionMsg, typeof(ICloudIdentityService).Name));
                    }
                }

                return _syncService;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public Broker() { }

        /// <summary>
        /// Constructor for use when in hosted mode.
        /// </summary>
        internal Broker(ICloudIdentityService cloudIdentityService)
        {
            _syncService = cloudIdentityService;
        }

        /// <summary>
        /// Describe the Service Object.
        /// </summary>
        /// <returns>The schema JSON.</returns>
        /// <remarks>CALRELIO edits the Service Instance in the server temporarily while using it and then cancels the edit transaction (so the Service Instance is not modified on the server). 
        /// For example: Service Instance is configured with other user credentials, so any server side operation will be done with those credentials, not the admin user that started the Service Instance in edit mode.
        /// YOU MUST FORCE IMPERSONATE at the beginning of all the methods that interact with any resources using the Service Instance properties and force revert at the finally.
        /// Example 1: when the SmartBox starts a Service Instance in edit mode to add any method or smart object, etc.
        /// Example 2: using the SourceCode.Sync.Services framework with the Ontology Assemblies that interact with the Service Instance and the resources in them.</remarks>
        public override string DescribeSchema()
        {
            // Set the service properties
            Service.Name = ServiceName;
            Service.MetaData.DisplayName = Resources.ServiceDisplayName;
            Service.MetaData.Description = Resources.ServiceDescription;

            // The folder structure in Service instance properties.
            var serviceFolders = new ServiceFolders();

            // With existing service objects, only those whose Type matches Provider.Name get their
            // schema described. Objects of other types are skipped, and if none match, no Provider
            // schema is added.
            if (Service.ServiceObjects.Count > 0)
            {
                for (int i = 0; i < Service.ServiceObjects.Count; i++)
                {
                    string serviceObjectType = Service.ServiceObjects[i].Type;

                    if (string.Equals(serviceObjectType, Provider.Name))
                    {
                        Provider.DescribeSchema(Service, serviceFolders);
                        continue;
                    }
                }
            }
            else
            {
                // An empty service (first describe) always gets the Provider service object
                // created.
                Provider.DescribeSchema(Service, serviceFolders);
            }

            // Assigned after all Provider.DescribeSchema calls, because they receive the same
            // folders instance.
            Service.ServiceFolders = serviceFolders;

            // force impersonation for any custom calls to back end
            // when working at runtime
            ForceImpersonate();

            // Impersonation is forced before the base describe runs, so anything the base does
            // with the instance properties uses the configured credentials.
            return base.DescribeSchema();
        }

        /// <summary>
        /// Gets the broker's config section that is exposed when viewing a Service Instance.
        /// </summary>
        /// <returns>The config section.</returns>
        /// <remarks>We need to force impersonation here because we need to read the server config values.
        /// Example: when CALRELIO Studio shows the config section when the developer interacts with the Service Instance in the SmartBox.</remarks>
        public override string GetConfigSection()
        {
            // Must precede the base call, which reads server config values under the impersonated
            // identity.
            ForceImpersonate();
            return base.GetConfigSection();
        }

        /// <summary>
        /// Executes the Service.
        /// </summary>
        public override void Execute()
        {
            try
            {
                // Runtime always disables fallback impersonation but just to be safe here as well.
                ServicePackage.AllowFallbackToSelf = false;

                // Force impersonate for any custom calls to back end while it is running.
                ForceImpersonate();

                // Security verification
                if (!IsCurrentUserAdmin())
                {
                    // Thrown inside the try, so the package is still marked unsuccessful before
                    // the exception leaves.
                    throw new UnauthorizedAccessException(Resources.error_RequiresAdminRights);
                }

                // Execute the Service Object

                foreach (ServiceObject serviceObject in Service.ServiceObjects)
                {
                    string serviceObjectName = serviceObject.Name;

                    // Matches on Name here, whereas DescribeSchema matches on Type; service
                    // objects whose name differs from Provider.Name are not executed.
                    if (string.Equals(serviceObjectName, Provider.Name))
                    {
                        // One Provider per matching service object; every method on it runs in
                        // order, and each call replaces ServicePackage.ResultTable, so only the
                        // last method's table remains.
                        Provider so = new Provider(this);

                        foreach (Method method in serviceObject.Methods)
                        {
                            so.Execute(method.Name);
                        }
                    }
                }

                ServicePackage.IsSuccessful = true;
            }
            catch (Exception)
            {
                // Any failure, including the admin check, leaves IsSuccessful false and rethrows
                // the original exception with its stack.
                ServicePackage.IsSuccessful = false;
                throw;
            }
        }

        /// <summary>
        /// Extends the Service.
        /// </summary>
        public override void Extend()
        {
        }

        /// <summary>
        /// Returns true if the current user is a CALRELIO Administrator.
        /// </summary>
        /// <returns></returns>
        internal bool IsCurrentUserAdmin()
        {
            // Reverts to the process identity (IntPtr.Zero) for the admin check so it runs as the
            // server account rather than the forced impersonation; the using block restores the
            // prior identity afterwards.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                var securityManager = _serviceMarshalling.GetSecurityManagerContext();
                var sessionManager = _serviceMarshalling.GetSessionManagerContext();
                var fqn = securityManager.GetSessionPrimaryCredentials(sessionManager.CurrentSessionCookie).FullyQualifiedName;


                // Any failure of the remote call, including a non-bool result failing the cast, is
                // treated as not admin, so Execute rejects the caller.
                try
                {
                    return (bool)_serverMarshalling.SingletonMarshal(
                        "K2Server", // IntegrationServer class implementing the functionality.
                        "VerifyAdminUser", // Method name.      
                         new object[] { fqn.FQN }, // Unprocessed args will be passed directly to the method.
                         securityManager.GetDefaultServerSession());
                }
                catch
                {
                    // Drop to return false
                }
            }

            return false;
        }

        /// <summary>
        /// Modifies the internal configuration to force using impersonation, 
        /// mainly for debugging during design-time to avoid impersonation errors
        /// because in Workflow Management Server operations, at runtime impersonation 
        /// is always on by default. It forces turning off OAuth.
        /// </summary>
        internal void ForceImpersonate()
        {
            // Both flags are set together: impersonation on and OAuth off, so the instance
            // credentials are used instead of a token.
            Service.ServiceConfiguration.ServiceAuthentication.Impersonate = true;
            Service.ServiceConfiguration.ServiceAuthentication.UseOAuth = false;
        }

        /// <summary>
        /// Host entry point; must run before any admin check or hosted-service lookup.
        /// </summary>
        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            _serviceMarshalling = serviceMarshalling;
            _serverMarshalling = serverMarshaling;
        }

        public void Unload()
        {
        }
    }
}
