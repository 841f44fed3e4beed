/*
 * Builds the operation context for a site template call and attaches its execution plan. Create
 * wraps the base class's input, return and parameter properties in a SiteTemplateOperationContext,
 * makes a ClientExecutionPlanContext from the same Context and Logger, then asks an
 * ExecutionPlanLocator for a SiteTemplate plan keyed on the method name and stores it on the
 * context. The context is returned directly and as the sole entry of Result.
 */
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Locators;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSiteTemplate.Builders
{
    public class SiteTemplateOperationContextBuilder :
        ExecutionContextBuilderBase,
        IOperationContextBuilder<IOperationContext>
    {
        public IList<IOperationContext> Result { get; private set; }

        public SiteTemplateOperationContextBuilder(
            ILogger logger,
            IServiceMarshalling serviceMarshalling,
            ISecurityManager securityManager,
            ServiceAssemblyBase serviceAssemblyBase)
            : base(logger, serviceMarshalling, securityManager, serviceAssemblyBase)
        {
        }
        /// <summary>
        /// Used for creating a single operation context
        /// </summary>
        /// <returns></returns>
        public IOperationContext Create()
        {
            // The base properties are read once into locals so the context and the locator receive
            // the same lists.
            IList<Property> inputProperties = InputProperties;
            IList<Property> returnProperties = ReturnProperties;
            IList<MethodParameter> parameters = Parameters;
            var context = new SiteTemplateOperationContext(inputProperties,
                returnProperties,
                parameters,
                Logger,
                Context,
                Method,
                ServiceAssemblyBase);

            // To create an execution plan we need to create the context.
            var clientExecutionPlanContext = new ClientExecutionPlanContext(
                Context,
                Logger);

            // The method name comes from the new context's Method, so the context must be built
            // before the locator.
            var executionPlanLocator = new ExecutionPlanLocator(clientExecutionPlanContext,
                context.Method.Name,
                inputProperties,
                parameters,
                ServiceAssemblyBase);

            var executionPlan = executionPlanLocator.Locate<IExecutionPlan>(ExecutionPlanType.SiteTemplate);

            context.ExecutionPlan = executionPlan;

            // Result is replaced on each call, holding only the latest context.
            Result = new List<IOperationContext>
            {
                context
            };

            return context;
        }
    }
}
