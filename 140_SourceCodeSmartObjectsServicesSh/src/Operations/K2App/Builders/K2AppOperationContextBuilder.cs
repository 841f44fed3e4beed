/*
 * Builds a K2App operation context from the state held by the base builder and attaches the K2App
 * execution plan to it. The plan is located from the method name, input properties, parameters and
 * service assembly. The new context is also stored as the only item in Result.
 */
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Locators;

#pragma warning disable 618

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.K2App.Builders
{
    internal class K2AppOperationContextBuilder : ExecutionContextBuilderBase, IOperationContextBuilder<IOperationContext>
    {
        public IList<IOperationContext> Result { get; private set; }

        public K2AppOperationContextBuilder(ILogger logger, IServiceMarshalling serviceMarshalling, ISecurityManager securityManager, ServiceAssemblyBase serviceAssemblyBase)
            : base(logger, serviceMarshalling, securityManager, serviceAssemblyBase)
        {
        }

        public IOperationContext Create()
        {
            var operationContext = new K2AppOperationContext(ServiceObject, InputProperties, ReturnProperties, Parameters, Context, Logger, Method, ServiceAssemblyBase);
            // The locator gets a new plan context that wraps the same client Context and Logger.
            // It reads the method name from the context created above, so the context must exist
            // before the plan is located.
            var planLocator = new ExecutionPlanLocator(new ClientExecutionPlanContext(Context, Logger), operationContext.Method.Name, InputProperties, Parameters, ServiceAssemblyBase);
            var executionPlan = planLocator.Locate<IExecutionPlan>(ExecutionPlanType.K2App);
            operationContext.ExecutionPlan = executionPlan;
            // Each call replaces Result with a one-item list holding only the context built by
            // that call.
            Result = new List<IOperationContext> { operationContext };
            return operationContext;
        }
    }
}
