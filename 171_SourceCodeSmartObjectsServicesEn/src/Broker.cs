using System.Collections.Concurrent;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.FeatureSettings.Repository;
using SourceCode.SmartObjects.Services.FeatureSettings.Repository.Interfaces;
using SimpleInjector;
using SourceCode.Logging;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage
{
    [GeneratedCode("Skip Code Coverage", "1.0.0")]
    [ExcludeFromCodeCoverage]
    public class Broker : ServiceAssemblyBase, IHostableType
    {
        private IServiceMarshalling _serviceMarshalling;
        private IServerMarshaling _serverMarshaling;
        private Container _container;

        public override string DescribeSchema()
        {
            using (Container container = RegisterDependencies())
            {
                ICloudStorageBroker broker = container.GetInstance<ICloudStorageBroker>();

                broker.DescribeSchema();

                return base.DescribeSchema();
            }
        }

        public override void Execute()
        {
            using (Container container = RegisterDependencies())
            {
                ICloudStorageBroker broker = container.GetInstance<ICloudStorageBroker>();

                broker.Execute();
            }
        }

        public override void Extend()
        {
        }

        public override string GetConfigSection()
        {
            using (Container container = RegisterDependencies())
            {
                ICloudStorageBroker broker = container.GetInstance<ICloudStorageBroker>();
                
                broker.GetConfigSection();

                return base.GetConfigSection();
            }
        }

        private static readonly ConcurrentDictionary<object, string> _cache = new ConcurrentDictionary<object, string>();

        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            _serviceMarshalling = serviceMarshalling;
            _serverMarshaling = serverMarshaling;
        }

        public void Unload()
        {
        }

        private Container RegisterDependencies()
        {
            _container = new Container();

            // External dependencies required for proper operation
            _container.Register(() => _serviceMarshalling?.GetHostedService(typeof(ILogger)) as ILogger);
            _container.Register<ISecurityManager>(() => _serverMarshaling?.GetSecurityManagerContext());

            _container.Register<Wrappers.Interfaces.IServiceAssemblyBase>(() => new ServiceAssemblyBaseWrapper(this));
            _container.Register<Wrappers.Interfaces.IServiceInstance>(() => _container.GetInstance<Wrappers.Interfaces.IServiceAssemblyBase>()?.Service);
            _container.Register<Wrappers.Interfaces.IServiceConfiguration>(() => _container.GetInstance<Wrappers.Interfaces.IServiceInstance>()?.ServiceConfiguration);
            _container.Register<Wrappers.Interfaces.IServiceAuthentication>(() => _container.GetInstance<Wrappers.Interfaces.IServiceConfiguration>()?.ServiceAuthentication);
            _container.Register<Wrappers.Interfaces.IServicePackage>(() => _container.GetInstance<Wrappers.Interfaces.IServiceAssemblyBase>()?.ServicePackage ?? new ServicePackageWrapper(new ServicePackage()));

            // Broker and Broker dependencies
            _container.Register<ICloudStorageBroker, CloudStorageBroker>();
            _container.Register<IServicePackageWrapperFactory, SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers.ServicePackageWrapperFactory>();

            _container.Register<IServiceObjectHelper, ServiceObjectHelper>();
            _container.Register<IRestSharpFactory, RestSharpFactory>();
            _container.Register<IBrokerConfiguration, BrokerConfiguration>();
            _container.Register<ICloudElementsClient, CloudElementsClient>();
            _container.Register<IHostServerConfiguration, HostServerConfiguration>();
            _container.Register<IConfigurationRepository>(() => ConfigurationRepositoryFactory.Create(_container.GetInstance<ISecurityManager>()));
            _container.Register<IK2Data>(() => new K2Data("HostServerDB"));
            _container.Register<IEndpointFormatter>(() => new CloudStorageJsonEndpointFormatter(MessagesToLog), Lifestyle.Singleton);
            _container.Register<IAssemblyHelper, AssemblyHelper>(Lifestyle.Singleton);
            _container.Register<Wrappers.Interfaces.ICache<object, string>>(() => new ConcurrentDictionaryWrapper<object, string>(_cache), Lifestyle.Singleton);

            // Assemblies
            _container.Collection.Register(typeof(ServiceObjects.IDescribableServiceObject), typeof(Broker).Assembly);

            _container.Register<IContainerHelper>(() => new ContainerHelper(_container));

            return _container;
        }
    }
}
