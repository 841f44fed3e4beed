/*
 * Publishes every type in this assembly that carries a service object attribute as the service
 * schema, along with its attributed methods, and then runs calls against those objects. The host
 * calls Init first. Init sets the shared static logger and host connection string and builds the
 * authorization check that Execute uses. DescribeSchema links each schema method to its reflected
 * method through the shared JSON formatter. Execute reads the two refresh endpoints from
 * configuration into static properties and handles serialization calls itself. Every other call
 * must pass the caller's authorization before it is handed to the base class.
 */
using System;
using System.Linq;
using System.Reflection;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.WebApiSettings.ServiceObjects;
using SourceCode.SmartObjects.Services.WebApiSettings.Interfaces;
using ServiceObject = SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject;

namespace SourceCode.SmartObjects.Services.WebApiSettings
{
    /// <summary>
    /// Contains the Web API settings service broker.
    /// </summary>
    public class Broker : ServiceAssemblyBase, IHostableType
    {
        #region Fields

        private IServerMarshaling _serverMarshaling;

        private IServiceMarshalling _serviceMarshalling;

        private ISessionManager _sessionManager;

        private ISecurityManager _securityManager;

        private IWorkflowManagementServerContext _workflowServerManagementContext;

        private IBrokerSecurity _brokerSecurity;

        /// <summary>
        /// Static, so it is shared by every broker instance in the process. Each Execute call sets
        /// it again from that instance's configuration.
        /// </summary>
        internal static string WorkflowRefreshEndpoint { get; set; }

        internal static string ODataRefreshEndpoint { get; set; }

        /// <summary>
        /// Set in Init from the current session's cookie, then passed to the workflow management
        /// context built there.
        /// </summary>
        internal static string HostServerConnectionString { get; set; }

        /// <summary>
        /// Taken from the host in Init and also handed to the shared formatter.
        /// </summary>
        internal static ILogger Logger { get; set; }

        #endregion

        #region Service Setup

        /// <summary>
        /// The addresses of the workflow and OData services' refresh operations, set per service
        /// instance.
        /// </summary>
        public override string GetConfigSection()
        {
            // Both keys are added before the base call, so the section it returns includes them.
            // Execute reads them back under the same keys.
            Service.ServiceConfiguration.Add(Constants.BrokerConfigSection.WorkflowRefreshEndpoint, false, string.Empty);
            Service.ServiceConfiguration.Add(Constants.BrokerConfigSection.ODataRefreshEndpoint, false, string.Empty);
            return base.GetConfigSection();
        }

        /// <summary>
        /// Generates the service object broker schema.
        /// </summary>
        /// <returns>
        /// Returns the service object broker schema.
        /// </returns>
        public override String DescribeSchema()
        {
            Service.Name = "WebAPISettings";
            Service.MetaData.DisplayName = "Web API Settings";

            // The false argument means only attributes declared on the type itself count, not ones
            // inherited from a base class.
            var types = from a in GetType().Assembly.GetTypes()
                        where a.GetCustomAttribute<ServiceObjectAttribute>(false) != null
                        select a;

            var so = Service.GetObjectTypesFolder();

            foreach (var type in types)
            {
                var serviceObject = new ServiceObject(type)
                {
                    Type = type.Name
                };

                // Automatically add any resolved types
                serviceObject.AddResolvedType(WebApiSettingsJsonSerializerEndpointFormatter.Instance, type);

                // Set the display name
                if (String.IsNullOrWhiteSpace(serviceObject.MetaData.DisplayName))
                    serviceObject.MetaData.DisplayName = type.GetDisplayName();

                foreach (var m in type.GetMethods())
                {
                    var methodAttribute = m.GetCustomAttribute<MethodAttribute>(false);
                    // Public methods with no MethodAttribute, or with a blank name on it, are
                    // skipped.
                    if (string.IsNullOrWhiteSpace(methodAttribute?.Name) || serviceObject == null) continue;
                    var serviceObjectMethods = serviceObject.Methods;
                    if (serviceObjectMethods == null) continue;
                    // Looks the method up by the attribute's name among those the ServiceObject
                    // built from the type. If none matches, the result is null and the method is
                    // skipped.
                    var serviceObjectMethod = serviceObjectMethods[methodAttribute.Name];
                    if (serviceObjectMethod == null) continue;

                    // This link is what GetResolvedMethod returns in Execute when the method is
                    // called.
                    serviceObjectMethod.AddResolvedMethod(m);
                }

                // Create the service object
                Service.ServiceObjects.Create(serviceObject);

                // Add the service object to folder
                so.Add(serviceObject);
            }

            // Add common types to system folder for serialization
            var serializationServiceObject = new SerializationServiceObject(WebApiSettingsJsonSerializerEndpointFormatter.Instance);
            // Guid and NameValue go in the system types folder, not the object types folder, so
            // the formatter can serialize them as common types.
            serializationServiceObject.AddServiceObject(Service, typeof(Guid), Service.GetSystemTypesFolder());
            serializationServiceObject.AddServiceObject(Service, typeof(NameValue), Service.GetSystemTypesFolder());

            ServicePackage.IsSuccessful = true;

            return base.DescribeSchema();
        }

        #endregion

        #region Execute

        /// <summary>
        /// If the service object execute method is missing, this is automatically called the first time a service object method is called.
        /// </summary>
        public override void Execute()
        {
            // Reads only the first service object and its first method, so each call is handled as
            // a single object and method.
            var serviceObject = Service.ServiceObjects[0];
            var method = serviceObject.Methods[0];
            // The `as string` cast leaves the property null when the configured value is missing
            // or is not a string.
            WorkflowRefreshEndpoint = Service.ServiceConfiguration[Constants.BrokerConfigSection.WorkflowRefreshEndpoint] as string;
            ODataRefreshEndpoint = Service.ServiceConfiguration[Constants.BrokerConfigSection.ODataRefreshEndpoint] as string;

            // If it's serialization, handle it here
            var methodType = method.GetEndpointMethodType();
            // Serialization calls return here, before the authorization check below.
            if (methodType == EndpointMethodType.Serialization)
            {
                var serializationServiceObject = new SerializationServiceObject(WebApiSettingsJsonSerializerEndpointFormatter.Instance);
                serializationServiceObject.Execute(method);
                ServicePackage.IsSuccessful = true;
                return;
            }

            var resolvedType = serviceObject.GetResolvedType(WebApiSettingsJsonSerializerEndpointFormatter.Instance);
            var resolvedMethod = method.GetResolvedMethod(WebApiSettingsJsonSerializerEndpointFormatter.Instance, resolvedType);

            // The primary credentials come from the current session cookie. With no security or
            // session manager the credential is null, and so is the name passed on below.
            var credential = _securityManager?.GetSessionPrimaryCredentials(_sessionManager?.CurrentSessionCookie);
            // The check uses the object's name, the caller's fully qualified name and the
            // reflected method. A false result ends the call with IsSuccessful false, and
            // base.Execute does not run.
            if (_brokerSecurity?.IsUserAuthorized(serviceObject.Name, credential?.FullyQualifiedName?.FQN, resolvedMethod) == false)
            {
                ServicePackage.IsSuccessful = false;
                return;
            }

            // The base class runs the resolved method.
            base.Execute();
        }

        #endregion

        /// <summary>
        /// Takes the host's contexts for the call: the logger, the caller's session and its
        /// connection to the host server, through which the call is authorized.
        /// </summary>
        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            _serviceMarshalling = serviceMarshalling;
            _serverMarshaling = serverMarshaling;
            // If serverMarshaling is null, the session and security managers stay null.
            _sessionManager = serverMarshaling?.GetSessionManagerContext();
            _securityManager = serverMarshaling?.GetSecurityManagerContext();
            Logger = serviceMarshalling?.GetHostedService(typeof(ILogger)) as ILogger;
            // The formatter is a shared singleton, so this logger reaches every Deserialize call,
            // including those in the service objects.
            WebApiSettingsJsonSerializerEndpointFormatter.Init(Logger);
            HostServerConnectionString = _securityManager?.GetSessionConnectionString(_sessionManager?.CurrentSessionCookie);
            // The connection string from the line above is used to reach the workflow server.
            _workflowServerManagementContext = new Contexts.WorkflowManagementServerContext(new SourceCode.Workflow.Management.WorkflowManagementServer(), HostServerConnectionString);
            // Execute uses this object to decide whether the caller may run each method.
            _brokerSecurity = new Security.BrokerSecurity(_workflowServerManagementContext, new Contexts.K2DbContext());
        }

        /// <summary>
        /// Unloads the service broker.
        /// </summary>
        public void Unload()
        {
        }

        /// <summary>
        /// Adds more endpoint-specific setup options to the service instance.
        /// </summary>
        public override void Extend()
        {
        }
    }
}
