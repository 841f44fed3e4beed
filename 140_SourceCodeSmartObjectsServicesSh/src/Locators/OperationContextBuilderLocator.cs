/*
 * Produces operation-context builders in one of two modes, fixed by which constructor is used. The
 * five-argument constructor sets execute mode, where Locate maps a type key such as "ListItem" to
 * a type-specific builder that receives the logger, marshalling, security manager and service
 * assembly. The six-argument constructor chains to the first and then switches to describe mode.
 * In describe mode Locate ignores its key and returns a describe builder fed with the logger,
 * service assembly, settings and describe type. Each call creates a new builder; nothing is
 * cached.
 */
using System;
using ServiceSDK = SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Operations;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.K2App.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPChoice.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocumentSet.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPEvent.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListTemplate.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPLibrary.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPLookup.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPRecycleBin.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPRole.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPSite.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPSiteCollection.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPSiteTemplate.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomy.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomyField.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPUser.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPUserGroupField.Builders;
using Properties = SourceCode.SmartObjects.Services.SharePoint.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Locators
{
    using Common = SourceCode.SmartObjects.Services.SharePoint15.Common;
    /// <summary>
    /// CreatesOperationContext Builders
    /// </summary>
    internal class OperationContextBuilderLocator : ILocator
    {
        /// <summary>
        /// Set by the constructors and read by Locate. Execute builders use the logger,
        /// marshalling, security manager and assembly base, while the describe builder uses the
        /// logger, assembly base, settings and describe type.
        /// </summary>
        private ILogger _logger;
        private ISecurityManager _securityManager;
        private IServiceMarshalling _serviceMarshalling;
        private ServiceSDK.ServiceAssemblyBase _serviceAssemblyBase;
        /// <summary>
        /// Selects the branch in Locate; it starts as Execute, and only the describe constructor
        /// changes it.
        /// </summary>
        private OperationContextType _operationContextType;
        /// <summary>
        /// Left at its type default in execute mode, where it is never read.
        /// </summary>
        private Common.ServiceObjectHelper.DescribeType _describeType;
        private Configuration _serviceSettings;

        /// <summary>
        /// Execute-mode constructor. The settings are stored here, but only the describe builder
        /// reads them, so in this mode they have no effect on the builders returned.
        /// </summary>
        public OperationContextBuilderLocator(ILogger logger, IServiceMarshalling serviceMarshalling, ISecurityManager securityManager, ServiceSDK.ServiceAssemblyBase serviceAssemblyBase, Configuration serviceSettings)
        {
            _logger = logger;
            _securityManager = securityManager;
            _serviceMarshalling = serviceMarshalling;
            _serviceAssemblyBase = serviceAssemblyBase;
            _operationContextType = OperationContextType.Execute;
            _serviceSettings = serviceSettings;
        }

        /// <summary>
        /// The chained call runs first and sets Execute, so the two assignments below must come
        /// after it: they overwrite the mode with Describe and record which describe type to build.
        /// </summary>
        public OperationContextBuilderLocator(ILogger logger, IServiceMarshalling serviceMarshalling, ISecurityManager securityManager, ServiceSDK.ServiceAssemblyBase serviceAssemblyBase, Configuration serviceSettings, Common.ServiceObjectHelper.DescribeType describeType)
            : this(logger, serviceMarshalling, securityManager, serviceAssemblyBase, serviceSettings)
        {
            _describeType = describeType;
            _operationContextType = OperationContextType.Describe;
        }

        /// <summary>
        /// The inner helpers are called with the common builder interface as their type argument,
        /// and the result is then cast to the caller's T. T must therefore be that interface or a
        /// type the builder implements, or the cast throws InvalidCastException.
        /// </summary>
        public T Locate<T>(object locatorKey)
        {
            if(_operationContextType == OperationContextType.Execute)
            {
                return (T)LocateContextForExecute<IOperationContextBuilder<IOperationContext>>(locatorKey);
            }
            else
            {
                // In describe mode locatorKey is not examined, so any value, including null,
                // yields the same kind of describe builder.
                return (T)LocateContextForDescribe<IOperationContextBuilder<IOperationContext>>();
            }

        }

        private T LocateContextForExecute<T>(object locatorKey)
        {
            IOperationContextBuilder<IOperationContext> builderFactory;

            // Accepts the same 21 key strings as ExecutableObjectBuilderLocator, including
            // "Events" and the Choice/MultiChoice pair. A key added to one switch is not
            // recognised by the other unless it is added there too. A null key throws
            // NullReferenceException here.
            switch (locatorKey.ToString())
            {
                case "ListItem":
                    // Each execute builder gets the same four dependencies in the same order; the
                    // settings and the describe type are not passed.
                    builderFactory = new ListItemOperationContextBuilder(_logger, _serviceMarshalling, _securityManager, _serviceAssemblyBase);
                    break;

                case "Choice":
                case "MultiChoice":
                    builderFactory = new ChoiceOperationContextBuilder(_logger, _serviceMarshalling, _securityManager, _serviceAssemblyBase);
                    break;

                case "Lookup":
                    builderFactory = new LookupOperationContextBuilder(_logger, _serviceMarshalling, _securityManager, _serviceAssemblyBase);
                    break;

                case "UserGroupField":
                    builderFactory = new UserGroupFieldOperationContextBuilder(_logger, _serviceMarshalling, _securityManager, _serviceAssemblyBase);
                    break;

                case "List":
                    builderFactory = new ListOperationContextBuilder(_logger, _serviceMarshalling, _securityManager, _serviceAssemblyBase);
                    break;

                case "K2Application":
                    builderFactory = new K2AppOperationContextBuilder(_logger, _serviceMarshalling, _securityManager, _serviceAssemblyBase);
                    break;

                case "Library":
                    builderFactory = new LibraryOperationContextBuilder(_logger, _serviceMarshalling, _securityManager, _serviceAssemblyBase);
                    break;

                case "Document":
                    builderFactory = new DocumentOperationContextBuilder(_logger, _serviceMarshalling, _securityManager, _serviceAssemblyBase);
                    break;

                case "Site":
                    builderFactory = new SiteOperationContextBuilder(_logger, _serviceMarshalling, _securityManager, _serviceAssemblyBase);
                    break;

                case "DocumentSet":
                    builderFactory = new DocumentSetOperationContextBuilder(_logger, _serviceMarshalling, _securityManager, _serviceAssemblyBase);
                    break;

                case "ListTemplate":
                    builderFactory = new ListTemplateOperationContextBuilder(_logger, _serviceMarshalling, _securityManager, _serviceAssemblyBase);
                    break;

                case "SiteCollection":
                    builderFactory = new SiteCollectionOperationContextBuilder(_logger, _serviceMarshalling, _securityManager, _serviceAssemblyBase);
                    break;
                case "Taxonomy":
                    builderFactory = new TaxonomyOperationContextBuilder(_logger, _serviceMarshalling, _securityManager, _serviceAssemblyBase);
                    break;

                case "TaxonomyField":
                    builderFactory = new TaxonomyFieldOperationContextBuilder(_logger, _serviceMarshalling, _securityManager, _serviceAssemblyBase);
                    break;

                case "Events":
                    builderFactory = new EventOperationContextBuilder(_logger, _serviceMarshalling, _securityManager, _serviceAssemblyBase);
                    break;

                case "RecycleBin":
                    builderFactory = new RecycleBinOperationContextBuilder(_logger, _serviceMarshalling, _securityManager, _serviceAssemblyBase);
                    break;
                
                case "SiteTemplate":
                    builderFactory = new SiteTemplateOperationContextBuilder(_logger, _serviceMarshalling, _securityManager, _serviceAssemblyBase);
                    break;

                case "Group":
                    builderFactory = new GroupOperationContextBuilder(_logger, _serviceMarshalling, _securityManager, _serviceAssemblyBase);
                    break;

                case "User":
                    builderFactory = new UserOperationContextBuilder(_logger, _serviceMarshalling, _securityManager, _serviceAssemblyBase);
                    break;

                case "Role":
                    builderFactory = new RoleOperationContextBuilder(_logger, _serviceMarshalling, _securityManager, _serviceAssemblyBase);
                    break;

                // Unlike the field-builder locator, an unknown key is an error here: it throws
                // ArgumentOutOfRangeException with the key text as its parameter name and no
                // custom message.
                default:
                    throw new ArgumentOutOfRangeException(locatorKey.ToString());
            }

            return (T)builderFactory;
        }

        private T LocateContextForDescribe<T>()
        {
            // The double cast first widens the concrete builder to the common interface and then
            // converts it to T. The describe type chosen at construction is what distinguishes the
            // builders returned here.
            return (T)(IOperationContextBuilder<IOperationContext>)new DescribeOperationContextBuilder(_logger, _serviceAssemblyBase, _serviceSettings, _describeType);
        }
    }
}
