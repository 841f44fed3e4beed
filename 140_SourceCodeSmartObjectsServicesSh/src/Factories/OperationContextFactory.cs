/*
 * Produces the operation context for a service. A constructor builds an
 * OperationContextBuilderLocator and records the lookup key. Create then locates the builder
 * registered under that key, keeps the context it creates in a field and returns it. The two
 * constructors differ in what drives the lookup: a service object type string, or a describe type.
 */
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint.Locators;
using SourceCode.SmartObjects.Services.SharePoint.Operations;
using SourceCode.SmartObjects.Services.SharePoint.Providers;
using SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using System;
using System.Globalization;
using SourceCode.SmartObjects.Services.SharePoint.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Factories
{
  internal class OperationContextFactory
  {
    private readonly ILocator _operationContextBuilderLocator;
    /// <summary>
    /// The key used to locate the operation context builder.
    /// </summary>
    private readonly string _locatorKey;
    private IOperationContext _operationContext;

    public OperationContextFactory(ILogger logger, IServiceMarshalling serviceMarshalling, ISecurityManager securityManager,
      ServiceAssemblyBase serviceAssemblyBase, Configuration serviceSettings, string serviceObjectType)
    {
      _operationContextBuilderLocator =
        new OperationContextBuilderLocator(logger, serviceMarshalling, securityManager, serviceAssemblyBase, serviceSettings);
      _locatorKey = serviceObjectType;
    }

    /// <summary>
    /// Chains to the string constructor with a null key, the cast choosing that overload. It then
    /// replaces that locator with one that also receives describeType, so lookups use a null key
    /// against the describe-aware locator.
    /// </summary>
    public OperationContextFactory(ILogger logger, IServiceMarshalling serviceMarshalling, ISecurityManager securityManager,
      ServiceAssemblyBase serviceAssemblyBase, Configuration serviceSettings, ServiceObjectHelper.DescribeType describeType)
      : this(logger, serviceMarshalling, securityManager, serviceAssemblyBase, serviceSettings, (string)null)
    {
      _operationContextBuilderLocator =
        new OperationContextBuilderLocator(logger, serviceMarshalling, securityManager, serviceAssemblyBase,
          serviceSettings, describeType);
    }

    public IOperationContext Create()
    {
      var locator =
        _operationContextBuilderLocator.Locate<IOperationContextBuilder<IOperationContext>>(_locatorKey);

      // A key with no registered builder ends in an ArgumentException.
      if (locator == null)
      {
        throw new ArgumentException(
          string.Format(
            CultureInfo.InvariantCulture,
            Resources.error_ServiceObjectTypeNotFound));
      }

      _operationContext = locator.Create();
      return _operationContext;
    }
  }
}
