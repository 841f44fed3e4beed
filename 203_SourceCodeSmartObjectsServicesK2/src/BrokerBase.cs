/*
 * Turns the management service classes of this assembly into a SmartObject service. DescribeSchema
 * reflects over their public methods and publishes one service object for each. Execute later
 * receives one of those objects, resolves it back to its class and method, checks the install type
 * and the caller's rights, then invokes the method on a new instance built with this broker.
 * ApplySettings copies the instance settings into static members of K2ManagementServerBase on each
 * call, and Init does the same with the host's identity and security services. Every broker in the
 * process therefore shares those values, and the last writer wins.
 */
namespace SourceCode.SmartObjects.Services.K2Management
{
    using System;
    using System.Linq;
    using System.Reflection;

    using SourceCode.Hosting.Client.BaseAPI;
    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.SmartObjects.Services.Endpoints.Common;
    using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
    using SourceCode.SmartObjects.Services.K2Management.Attributes;
    using SourceCode.SmartObjects.Services.K2Management.Extensions;
    using SourceCode.SmartObjects.Services.K2Management.Properties;
    using SourceCode.SmartObjects.Services.K2Management.Workflow.Management;
    using SourceCode.SmartObjects.Services.ServiceSDK;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

    /// <summary>
    /// The service broker shared by the management and workspace brokers: publishes the public
    /// methods of every management service class of this assembly that its broker type includes
    /// as service objects, one a method, and runs
    /// each call on a new instance of the class after checking the install type and the caller's
    /// rights.
    /// </summary>
    [Serializable]
    public abstract class BrokerBase : ServiceAssemblyBase, IHostableType
    {
        /// <summary>
        /// GetConfigSection registers each of these keys with a default, and ApplySettings,
        /// HostServer and HostServerPort read them back under the same keys.
        /// </summary>
        const string HostServerSetting = "Host Server";
        const string HostServerPortSetting = "Host Server Port";
        const string WorkflowServerPortSetting = "Workflow Server Port";
        const string HostServerDatabaseSetting = "Host Server Database";

        /// <summary>
        /// Cache for ManagementSitePermission: it is null until the first read, and after that the
        /// workflow server is not asked again for the life of this broker.
        /// </summary>
        private ManagementSitePermission? _managementSitePermission;

        protected BrokerBase(BrokerType brokerType)
        {
            BrokerType = brokerType;
        }

        public BrokerType BrokerType { get; }

        public IServiceMarshalling ServiceMarshalling { get; private set; }

        public IServerMarshaling ServerMarshaling { get; private set; }

        /// <summary>
        /// Null until Init has run with a server marshaling; UserName then falls back to the
        /// configured session user or the run-as user.
        /// </summary>
        public ISessionManager SessionManager => ServerMarshaling?.GetSessionManagerContext();

        /// <summary>
        /// The caller: the owner of the host server session, else the user the instance runs as.
        /// </summary>
        public string UserName => SessionManager?.CurrentSessionOwner?.FQN
            ?? Service.ServiceConfiguration.ServiceAuthentication.SessionUserName
            ?? Service.ServiceConfiguration.ServiceAuthentication.UserName;

        /// <summary>
        /// The host server connection string for the caller's session: an integrated login to the
        /// configured host server.
        /// </summary>
        public string SessionConnectionString => GetConnectionString(HostServerPort);

        /// <summary>
        /// Rebuilt on each read from the static WorkflowServerPort, so it follows whatever the
        /// latest ApplySettings stored, cast from int to uint.
        /// </summary>
        public SourceCode.Workflow.Client.ConnectionSetup SessionWorkflowConnectionSetup => new SourceCode.Workflow.Client.ConnectionSetup { ConnectionString = GetConnectionString((uint)K2ManagementServerBase.WorkflowServerPort) };

        public bool HasPaging => ServicePackage.PageSize > 0;

        /// <summary>
        /// True only when the first service object's first method has a filter; the count checks
        /// keep the indexers from throwing when there are no objects or no methods.
        /// </summary>
        public bool HasFiltering => Service.ServiceObjects.Count > 0 && Service.ServiceObjects[0].Methods.Count > 0 && Service.ServiceObjects[0].Methods[0].Filter != null;

        /// <summary>
        /// The caller's rights on the management site, asked of the workflow server once a broker.
        /// </summary>
        public ManagementSitePermission ManagementSitePermission
        {
            get
            {
                // The first read opens a workflow management connection through this broker and
                // maps the admin answer to ServerAdmin or None.
                if (!_managementSitePermission.HasValue)
                {
                    using (var connection = new K2Connection<SourceCode.Workflow.Management.WorkflowManagementServer>(this))
                    {
                        _managementSitePermission = connection.Server.IsCurrentUserAdmin() ? ManagementSitePermission.ServerAdmin : ManagementSitePermission.None;
                    }
                }

                return _managementSitePermission.Value;
            }
        }

        private string HostServer => Service.ServiceConfiguration[HostServerSetting] as string;

        /// <summary>
        /// Parsed on every read; a missing, non-numeric or negative setting throws here.
        /// </summary>
        private uint HostServerPort => uint.Parse(Service.ServiceConfiguration[HostServerPortSetting].ToString());

        public bool CheckUserHasAccessAndSTSIRights()
        {
            // Any permission other than None counts as access.
            return ManagementSitePermission != ManagementSitePermission.None;
        }

        public bool CheckCategoriesForSecurityAdministrator()
        {
            var permission = ManagementSitePermission;
            // Only the three administrator levels pass.
            return permission == ManagementSitePermission.ServerAdmin || permission == ManagementSitePermission.SecurityAdmin || permission == ManagementSitePermission.SecurityWorkflowAdmin;
        }

        /// <summary>
        /// Adds the service objects of the broker.
        /// </summary>
        public abstract void AddServiceObjects();

        /// <summary>
        /// Names the service and adds a service object for every method of the management services
        /// that this broker type includes, then the serialization objects of their complex types.
        /// </summary>
        protected void AddServiceObjects(string name, string displayName)
        {
            Service.Name = name;
            Service.MetaData.DisplayName = displayName;

            var formatter = K2JsonEndpointFormatter.Instance;
            // Concrete management types are taken in full-name order and their qualifying methods
            // are flattened. The second orderby then re-sorts the whole list by method name.
            // Because LINQ ordering is stable, two methods named Get in types A.X and B.Y come out
            // A.X first.
            var methods = from type in typeof(BrokerBase).Assembly.GetTypes()
                          where !type.IsAbstract && type.IsManagementServerBase()
                          orderby type.FullName
                          from method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                          where method.IsPublicMethod(formatter) && method.IsIncludedForBrokerType(BrokerType)
                          orderby method.Name
                          select method;
            // ToList finishes the reflection query before the service is changed; each method
            // becomes one service object.
            foreach (var method in methods.ToList())
            {
                EndpointServiceObject.AddServiceObject(Service, formatter, method);
            }

            // Serialization objects for the complex types are added only after every method; empty
            // folders are then removed and the rest sorted.
            Service.AddSerializationServiceObjects(formatter);
            Service.ServiceFolders.RemoveEmptyFolders();
            Service.ServiceFolders.Sort();
        }

        public override string GetConfigSection()
        {
            // Defaults are the local host, host port 5555, workflow port 5252 and an
            // integrated-security connection to a local database; the shared default settings
            // follow before the base builds the section.
            Service.ServiceConfiguration.Add(HostServerSetting, true, "localhost");
            Service.ServiceConfiguration.Add(HostServerPortSetting, true, "5555");
            Service.ServiceConfiguration.Add(WorkflowServerPortSetting, true, "5252");
            Service.ServiceConfiguration.Add(HostServerDatabaseSetting, true, "Data Source=localhost;Initial Catalog=K2;Integrated Security=True");
            Service.AddDefaultConfigurationSettings();
            return base.GetConfigSection();
        }

        public override string DescribeSchema()
        {
            try
            {
                // Settings go to the statics first, so they match this instance while its objects
                // are built.
                ApplySettings();
                AddServiceObjects();
                ServicePackage.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                // On failure IsSuccessful stays unset and the error goes to ErrorHandling, yet the
                // base still describes whatever objects were added.
                this.ErrorHandling(ex);
            }

            return base.DescribeSchema();
        }

        public override void Execute()
        {
            try
            {
                ApplySettings();
                var formatter = K2JsonEndpointFormatter.Instance;
                // Each call carries one service object with one method, so only index zero is
                // read.
                var serviceObject = Service.ServiceObjects[0];
                var method = serviceObject.Methods[0];
                switch (method.GetEndpointMethodType())
                {
                    // Serialization methods run on the formatter alone, without the install-type
                    // and user checks below.
                    case EndpointMethodType.Serialization:
                        new SerializationServiceObject(formatter).Execute(method);
                        break;
                    default:
                        var type = serviceObject.GetResolvedType(formatter);
                        var methodInfo = method.GetResolvedMethod(formatter, type);
                        // Both checks run before the class is instantiated, so a denied call never
                        // constructs the service; when both would fail, the install-type message
                        // is the one reported.
                        if (!BrokerSecurity.IsInstallTypeAuthorized(methodInfo))
                            throw new UnauthorizedAccessException(string.Format(Resources.AccessDeniedForInstallType, methodInfo.Name, K2ManagementServerBase.InstallType));
                        if (!BrokerSecurity.IsUserAuthorized(method, methodInfo, this))
                            throw new UnauthorizedAccessException(string.Format(Resources.AccessDenied, UserName));
                        // A new instance is made for every call, with this broker as its
                        // constructor argument.
                        EndpointServiceObject.Execute(formatter, method, Activator.CreateInstance(type, this));
                        break;
                }

                ServicePackage.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                // Reflection wraps exceptions thrown inside the invoked constructor or method in
                // TargetInvocationException; the inner one is reported so the caller sees the real
                // error.
                this.ErrorHandling(ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex);
            }
        }

        public override void Extend()
        {
        }

        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            ServiceMarshalling = serviceMarshalling;
            ServerMarshaling = serverMarshaling;
            // These statics serve every management service in the process; a null marshaling
            // leaves them null.
            K2ManagementServerBase.IdentityService = serviceMarshalling?.GetHostedService(typeof(IIdentityService)) as IIdentityService;
            K2ManagementServerBase.SecurityManager = serverMarshaling?.GetSecurityManagerContext();
        }

        public void Unload()
        {
        }

        /// <summary>
        /// Hands the instance's settings to the management services.
        /// </summary>
        private void ApplySettings()
        {
            K2ManagementServerBase.HostServerDB = Service.ServiceConfiguration[HostServerDatabaseSetting] as string;
            // The SmartBox database is always the host server database.
            K2ManagementServerBase.SmartBoxDB = K2ManagementServerBase.HostServerDB;
            // A missing or non-numeric port throws here, and the catch in DescribeSchema or
            // Execute handles it.
            K2ManagementServerBase.WorkflowServerPort = int.Parse(Service.ServiceConfiguration[WorkflowServerPortSetting].ToString());
            K2ManagementServerBase.DefaultWorkflowServerConnectionString = GetConnectionString((uint)K2ManagementServerBase.WorkflowServerPort);
        }

        private string GetConnectionString(uint port)
        {
            // An integrated primary login to the configured host; only the port differs between
            // host server and workflow server connections.
            return new SCConnectionStringBuilder { Host = HostServer, Port = port, Integrated = true, IsPrimaryLogin = true }.ToString();
        }
    }
}
