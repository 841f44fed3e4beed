/*
 * Chooses which top-level builder produces service objects for a describe request, keyed by a
 * ServiceObjectHelper.DescribeType. Field describes get a content builder, site or root web
 * describes get the management builder, and list describes get the hierarchical content builder.
 * The context and settings are checked on each call before the builder is chosen, and every
 * builder gets the same context, settings and logger.
 */
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Exceptions;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Operations;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListTemplate.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPSite.Builders;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using System;
using SourceCode.SmartObjects.Services.SharePoint.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Locators
{
    /// <summary>
    /// Service Object Builder Locator
    /// </summary>
    internal class ServiceObjectBuilderLocator : ILocator
    {
        /// <summary>
        /// Stored by the constructor without checks. Locate checks the context and settings, not
        /// the logger.
        /// </summary>
        IOperationContext _operationContext;
        Configuration _serviceSettings;
        ILogger _logger;

        /// <summary>
        /// Service Object Builder Locator constructor
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="operationContext"></param>
        /// <param name="serviceSettings"></param>
        public ServiceObjectBuilderLocator(ILogger logger, IOperationContext operationContext, Configuration serviceSettings)
        {
            _serviceSettings = serviceSettings;
            _operationContext = operationContext;
            _logger = logger;
        }

        /// <summary>
        /// Locate service object builder interface
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public T Locate<T>(object key)
        {
            IServiceObjectsBuilder serviceObjectsBuilder = null;
            // The null check runs on each Locate call, not in the constructor, so a locator built
            // with a null context or null settings only fails when it is used.
            if (_operationContext == null || _serviceSettings == null)
            {
                // Thrown with no message or parameter name, so the log does not say which value
                // was null.
                throw new ArgumentException();
            }
            // The key must be a boxed DescribeType. A null key throws NullReferenceException
            // before the switch runs.
            switch ((ServiceObjectHelper.DescribeType)key)
            {
                case ServiceObjectHelper.DescribeType.ByField:
                    // The full namespace picks the describe-specific ContentServiceObjectsBuilder.
                    serviceObjectsBuilder = new Operations.Describe.Builders.ContentServiceObjectsBuilder(_operationContext, _serviceSettings, _logger);
                    break;

                case ServiceObjectHelper.DescribeType.BySiteOrRootWeb:
                    serviceObjectsBuilder = new ManagementServiceObjectsBuilder(_operationContext, _serviceSettings, _logger);
                    break;

                case ServiceObjectHelper.DescribeType.ByList:
                    serviceObjectsBuilder = new HierarchialContentServiceObjectBuilder(_operationContext, _serviceSettings, _logger);
                    break;
            }

            // A DescribeType value with no case leaves the builder null, so null is returned cast
            // to T.
            return (T)(object)serviceObjectsBuilder;
        }
    }
}
