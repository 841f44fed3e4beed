/*
 * Assembles the operation context for a lookup call and attaches its execution plan. It wraps the
 * inputs, return properties, parameters, logger, context and method from the base builder into a
 * LookupOperationContext. It then uses ExecutionPlanLocator to find the Lookup plan for that
 * method's name and stores the plan on the new context.
 */
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Locators;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPLookup.Builders
{
    internal class LookupOperationContextBuilder : ExecutionContextBuilderBase,
        IOperationContextBuilder<IOperationContext>
    {
        public LookupOperationContextBuilder(ILogger logger, IServiceMarshalling serviceMarshalling,
            ISecurityManager securityManager, ServiceAssemblyBase serviceAssemblyBase)
            : base(logger, serviceMarshalling, securityManager, serviceAssemblyBase)
        {
        }

        public IList<IOperationContext> result { get; private set; }

        public IOperationContext Create()
        {
            var executionInfo = new LookupOperationContext(InputProperties, ReturnProperties, Parameters, Logger,
                Context, Method, ServiceAssemblyBase);

            // A new client plan context is created on each call, from the same Context and Logger
            // the operation context uses.
            var executionPlanLocator = new ExecutionPlanLocator(
                new SourceCode.SharePoint15.Client.ClientExecutionPlanContext(Context, Logger), executionInfo.Method.Name,
                InputProperties, Parameters, ServiceAssemblyBase);

            var plan = executionPlanLocator.Locate<IExecutionPlan>(ExecutionPlanType.Lookup);

            executionInfo.ExecutionPlan = plan;

            // Each call overwrites result with a one-item list that holds only this context.
            result = new List<IOperationContext> {executionInfo};

            return executionInfo;
        }
    }
}
