/*
 * Carries what one method execution needs: input and return properties, method parameters, logger,
 * client context, the method and the service assembly. The constructor fixes every value except
 * ExecutionPlan, which stays publicly settable and defaults to null. A static helper compares the
 * configured site URL with a context's site URL.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Operations
{
    using System;
    using System.Collections.Generic;
    using Microsoft.SharePoint.Client;
    using SourceCode.Logging;
    using SourceCode.SharePoint15.Client;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.SharePoint.Properties;

    internal class ExecutionOperationContext : IOperationContext, IAuditableOperationContext
    {
        public IList<Property> InputProperties { get; private set; }
        public IList<Property> ReturnProperties { get; private set; }
        public IList<MethodParameter> Parameters { get; private set; }
        public Context Context { get; private set; }
        public ILogger Logger { get; private set; }
        public Method Method { get; private set; }
        public ServiceSDK.ServiceAssemblyBase ServiceAssemblyBase { get; private set; }
        /// <summary>
        /// The only property with a public setter, so a plan can be attached after construction.
        /// </summary>
        public IExecutionPlan ExecutionPlan { get; set; }

        /// <summary>
        /// Rejects a method with a null or empty Name before assigning anything; the other
        /// arguments are stored as given, without checks.
        /// </summary>
        public ExecutionOperationContext(IList<Property> inputProperties, IList<Property> returnProperties, IList<MethodParameter> parameters, ILogger logger, Context context, Method method, ServiceSDK.ServiceAssemblyBase serviceAssemblyBase, IExecutionPlan executionPlan = null)
        {

            if (string.IsNullOrEmpty(method.Name))
            {
                throw new ArgumentNullException(Resources.error_MethodNotSet);
            }

            this.Logger = logger;
            this.Context = context;
            this.Method = method;
            this.InputProperties = inputProperties;
            this.ReturnProperties = returnProperties;
            this.Parameters = parameters;
            this.ExecutionPlan = executionPlan;
            this.ServiceAssemblyBase = serviceAssemblyBase;
        }

        /// <summary>
        /// Gets a value indicating whether this context represents a site collection context.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <returns>
        /// A boolean value indicating is the context is for the site collection.
        /// </returns>
        public static bool IsRootLevelSiteContext(Context context)
        {
            // We need to measure the configured Site Url against the initialized Context.
            Uri configuredSiteUri = new Uri(SharePointService.Configuration.SiteUrl);
            Uri contextSiteUri = new Uri(context.SiteUrl);

            return configuredSiteUri.Equals(contextSiteUri);
        }
    }
}
