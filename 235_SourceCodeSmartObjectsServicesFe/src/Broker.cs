/*
 * Hosts the feature settings service. Init stores the server marshalling and fills the shared
 * static managers in FeatureSettingsSettings, which every settings object built later depends on.
 * DescribeSchema and Execute each build a fresh SimpleInjector container, resolve concrete
 * FeatureSettingsServiceObject<> subclasses from this assembly, and delegate to them.
 * DescribeSchema either seeds default service metadata or lets each matching subclass add its
 * service objects. Execute picks one subclass from the typeFullName service property and hands it
 * the first service object, reporting errors through ServicePackage messages instead of throwing.
 */
using System;
using System.Data;
using System.Linq;
using SimpleInjector;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.FeatureSettings.Repository;
using SourceCode.SmartObjects.Services.FeatureSettings.Repository.Interfaces;
using SourceCode.SmartObjects.Services.FeatureSettings.Resources;
using SourceCode.SmartObjects.Services.FeatureSettings.ServiceObjects;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using NameOf = SourceCode.SmartObjects.Services.FeatureSettings.Resources.CommonNameOf;

namespace SourceCode.SmartObjects.Services.FeatureSettings
{
    public class Broker : ServiceAssemblyBase, IHostableType
    {
        /// <summary>
        /// Set by Init, and read by the container registrations only when something is resolved, so
        /// Init must have run before DescribeSchema or Execute resolve anything.
        /// </summary>
        private IServerMarshaling _serverMarshaling;

        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            _serverMarshaling = serverMarshaling;

            // Each static is set only while it is still null, so the first Init in the process
            // supplies the managers shared by all later settings objects.
            if (FeatureSettingsSettings.SecurityManageer == null)
            {
                FeatureSettingsSettings.SecurityManageer = _serverMarshaling.GetSecurityManagerContext();
            }
            if (FeatureSettingsSettings.SessionManager == null)
            {
                FeatureSettingsSettings.SessionManager = _serverMarshaling.GetSessionManagerContext();
            }
            if (FeatureSettingsSettings.IdentityService == null)
            {
                FeatureSettingsSettings.IdentityService = (IIdentityService)serviceMarshalling.GetHostedService(typeof(IIdentityService));
            }
            if (FeatureSettingsSettings.ServiceMarshalling == null)
            {
                FeatureSettingsSettings.ServiceMarshalling = serviceMarshalling;
            }
        }

        public void Unload()
        {

        }

        public override void Extend()
        {
        }

        /// <summary>
        /// Describes the service instance Service Objects
        /// Expects the 'Name' property to contain the namespace of the service
        /// </summary>
        /// <returns>The service instance as LOB XML.</returns>
        public override string DescribeSchema()
        {
            try
            {
                // An empty Name means no service instance is configured yet, so only the defaults
                // are filled in; otherwise every concrete subclass found by reflection describes
                // its own service objects into Service.
                if (string.IsNullOrEmpty(Service.Name))
                {
                    Service.Name = Constants.ServiceName;
                    Service.MetaData.DisplayName = NameOf.ServiceDisplayName;
                    Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode = AuthenticationMode.ServiceAccount;
                }
                else
                {
                    Type[] types = GetTypes();
                    using (var container = RegisterDependencies())
                    {
                        foreach (var type in types)
                        {
                            if (IsFeatureSettingsServiceObject(type))
                            {
                                // SimpleInjector builds a concrete type with constructor injection
                                // even without an explicit registration, and the dynamic call
                                // binds to the subclass's DescribeSchema at run time.
                                dynamic instance = container.GetInstance(type);
                                if (instance != null)
                                {
                                    instance.DescribeSchema(Service);
                                }
                            }
                        }
                    }
                }
            }
            catch (BrokerException brokerExp)
            {
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(brokerExp.Message, MessageSeverity.Error);
            }
            catch (Exception exp)
            {
                // Other exceptions are replaced by a generic resource message, so their detail
                // does not reach the caller; in either case base.DescribeSchema still runs and
                // returns the service XML.
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(Resources.ExceptionMessage.DescribeSchemaGenericException, MessageSeverity.Error);
            }
            return base.DescribeSchema();
        }

        /// <summary>
        /// Executes services objects functionality, breaking down the requirements for a specific service object into a class which handles all the functionality exposed to the user
        /// </summary>
        public override void Execute()
        {
            DataTable result = null;  //delegate to FeatureSettingsServiceObject implementation
            try
            {
                // Only the first service object in the request is executed; its typeFullName
                // service property, written by the subclass's DescribeSchema, names the class to
                // run.
                var serviceObject = Service.ServiceObjects[0];
                string typeFullName = null;
                var serviceProperties = serviceObject?.MetaData?.ServiceProperties;
                if (serviceProperties != null && serviceProperties.Count > 0)
                {
                    typeFullName = serviceProperties["typeFullName"] as string;
                }
                using (var container = RegisterDependencies())
                {
                    if (container == null)
                    {
                        throw new InvalidOperationException(Resources.ExceptionMessage.DiContainerNotSetup);
                    }
                    dynamic instance = null;
                    if (!string.IsNullOrWhiteSpace(typeFullName))
                    {
                        // Type.GetType with a namespace-qualified name and no assembly name
                        // searches the calling assembly and mscorlib, which covers the service
                        // object classes because they live in this assembly.
                        var type = Type.GetType(typeFullName);
                        if (IsFeatureSettingsServiceObject(type))
                        {
                            instance = container.GetInstance(type);
                        }
                    }
                    else
                    {
                        //default instance for exchange connection controls
                        instance = container.GetInstance<ExchangeSettingsServiceObject>();
                    }
                    // If typeFullName named a type that fails IsFeatureSettingsServiceObject,
                    // instance stays null and result is null without any error message being
                    // added.
                    result = instance?.Execute(serviceObject);
                }
                // The finally block still runs after this return: the result table and success are
                // set only when the package holds no Error-severity message, whether from the
                // catch below or added earlier.
                return;
            }
            catch (Exception exp)
            {
                ServicePackage.ServiceMessages.Add(exp.Message, MessageSeverity.Error, exp.StackTrace);
            }
            finally
            {
                if (ServicePackage.ServiceMessages.Any(a => a.MessageSeverity == MessageSeverity.Error))
                {
                    ServicePackage.IsSuccessful = false;
                }
                else
                {
                    ServicePackage.ResultTable = result;
                    ServicePackage.IsSuccessful = true;
                }
            }
        }

        internal virtual Type[] GetTypes()
        {
            var assembly = typeof(Broker).Assembly;
            return assembly.GetTypes();
        }

        /// <summary>
        /// Each call builds a new container, and the default SimpleInjector lifestyle is transient,
        /// so every resolution of FeatureSettingsSettings re-reads the current session cookie and
        /// connection string.
        /// </summary>
        internal virtual Container RegisterDependencies()
        {
            var container = new Container();
            // load service settings
            container.Register(() => FeatureSettingsSettings.Create(this.Service));

            // Initializers assign ServiceSettings after construction, because these service
            // objects receive their settings as a property rather than as a constructor argument.
            container.RegisterInitializer<ExchangeSettingsServiceObject>(a => a.ServiceSettings = container.GetInstance<FeatureSettingsSettings>());
            container.RegisterInitializer<Dynamics365ForSalesSettingsServiceObject>(a => a.ServiceSettings = container.GetInstance<FeatureSettingsSettings>());

            // Each registration's service type is the declared return type of its lambda;
            // AuthManager's constructor draws IServerMarshaling and ISessionManager from these
            // registrations.
            container.Register(() => _serverMarshaling);
            container.Register(() => _serverMarshaling.GetSecurityManagerContext());
            container.Register(() => _serverMarshaling.GetSessionManagerContext());
            container.Register<IConfigurationRepository>(() => ConfigurationRepositoryFactory.Create(container.GetInstance<ISecurityManager>()));
            container.Register<IAuthManager, AuthManager>();

            container.Collection.Register(typeof(FeatureSettingsServiceObject<>), new[] { typeof(Broker).Assembly });
            return container;
        }

        private bool IsFeatureSettingsServiceObject(Type type)
        {
            if (type == null) { return false; }
            // Only the direct base type is checked, so a match must be a non-abstract class
            // deriving immediately from FeatureSettingsServiceObject<T>;
            // Dynamics365ForSalesSettingsServiceObject, whose base is
            // FeatureSettingsServiceObject<Method>, passes.
            return type.IsInterface == false && type.IsAbstract == false && (type.BaseType?.IsGenericType ?? false) && type.BaseType?.GetGenericTypeDefinition() == typeof(FeatureSettingsServiceObject<>);
        }
    }
}
