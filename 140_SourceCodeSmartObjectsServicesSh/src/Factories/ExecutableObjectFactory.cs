/*
 * Resolves the executable object for a service assembly. The constructor works out a type key,
 * builds an operation context for that key through OperationContextFactory, and wraps the context
 * in a builder locator. Create then asks that locator for the builder registered under the same
 * key, so the key computed once in the constructor drives both lookups.
 */
using System;
using System.Globalization;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint.Locators;
using SourceCode.SmartObjects.Services.SharePoint.Operations;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;

namespace SourceCode.SmartObjects.Services.SharePoint.Factories
{
  public class ExecutableObjectFactory : IFactory<IExecutableObject>
  {
    private IExecutableObject _executableObject;
    private readonly ILocator _executableObjectLocator;
    private readonly string _serviceObjectType;

    public ExecutableObjectFactory(ILogger logger, IServiceMarshalling serviceMarshalling, ISecurityManager securityManager,
      ServiceAssemblyBase serviceAssemblyBase)
    {
      _serviceObjectType = serviceAssemblyBase.GetServiceObjectType();

      // Item-level types are keyed by their association instead. For a case-insensitive match on
      // ListItem, Document or DocumentSet, the key becomes the AssociationType service property of
      // the first service object, with string.Empty passed as the fallback.
      if (StringComparer.OrdinalIgnoreCase.Equals(_serviceObjectType, "ListItem") ||
          StringComparer.OrdinalIgnoreCase.Equals(_serviceObjectType, "Document") ||
          StringComparer.OrdinalIgnoreCase.Equals(_serviceObjectType, "DocumentSet"))
      {
        _serviceObjectType =
          serviceAssemblyBase
            .Service
            .ServiceObjects[0]
            .MetaData
            .ServiceProperties
            .GetServicePropertyValue(
              "AssociationType",
              string.Empty).ToString();
      }

      // Service settings are passed as null on this path, so the context builders receive no
      // settings object from here.
      var operationContextFactory =
        new OperationContextFactory(logger, serviceMarshalling, securityManager, serviceAssemblyBase,
          null, _serviceObjectType);
      var operationContext = operationContextFactory.Create();
      _executableObjectLocator = new ExecutableObjectBuilderLocator(operationContext);
    }

    public IExecutableObject Create()
    {
      var locator =
        _executableObjectLocator.Locate<IExecutableObjectBuilder<IExecutableObject>>(
          _serviceObjectType);

      // An unknown key yields no builder and ends in an ArgumentException rather than a null
      // result.
      if (locator == null)
      {
        throw new ArgumentException(
          string.Format(
            CultureInfo.InvariantCulture,
            Resources.error_ServiceObjectTypeNotFound));
      }

      // The created object is kept in a field as well as returned, and each call overwrites it.
      _executableObject = locator.Create();
      return _executableObject;
    }
  }
}
