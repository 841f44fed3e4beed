using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Locators;
using SourceCode.SmartObjects.Services.SharePoint.Operations;
using SourceCode.SmartObjects.Services.SharePoint.Providers;
using SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig;
using SourceCode.SmartObjects.Services.SharePoint15.Common;

namespace SourceCode.SmartObjects.Services.SharePoint.Factories
{
  /// <summary>
  /// Class for generation of service objects and their respective properties and methods.
  /// </summary>
  public class ServiceObjectFactory : IFactory<IList<ServiceObject>>
  {
    /// <summary>
    /// The describe type selects both the operation context builder and the service object builder.
    /// </summary>
    private ServiceObjectHelper.DescribeType _describeType;
    private ILogger _logger;
    private IOperationContext _operationContext;
    private Configuration _serviceSettings;

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceObjectFactory"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="serviceMarshalling">The service marshalling.</param>
    /// <param name="securityManager">The security manager.</param>
    /// <param name="serviceAssemblyBase">The service assembly base.</param>
    /// <param name="describeType">Service Object type to describe for obtaining meta data for runtime/design-time UI.</param>
    /// <param name="serviceSettings">contains service config settings if called by runtime</param>
    public ServiceObjectFactory(ILogger logger, IServiceMarshalling serviceMarshalling, ISecurityManager securityManager, ServiceAssemblyBase serviceAssemblyBase, ServiceObjectHelper.DescribeType describeType, Configuration serviceSettings)
    {
      _describeType = describeType;
      _serviceSettings = serviceSettings;
      _logger = logger;
      // The operation context is created eagerly in the constructor, so a missing or unknown
      // describe type fails at construction, not in Create.
      var operationContextFactory =
        new OperationContextFactory(logger, serviceMarshalling, securityManager, serviceAssemblyBase, _serviceSettings, _describeType);
      _operationContext = operationContextFactory.Create();
    }

    /// <inheritdoc />
    /// <summary>
    /// Creates the specified in parameters.
    /// </summary>
    /// <returns>IEnumerable&lt;SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject&gt; that contains all generated SharePoint service objects.</returns>
    public IList<ServiceObject> Create()
    {
      // A new locator is built on every call, which uses the settings that were given at
      // construction.
      var listServiceObjectLocator = new ServiceObjectBuilderLocator(_logger, _operationContext, _serviceSettings);
      // The locator result is used directly. If no builder matches the describe type, the call
      // fails on null rather than with a descriptive error.
      return listServiceObjectLocator.Locate<IServiceObjectsBuilder>(_describeType).CreateServiceObjects();
    }
  }
}
