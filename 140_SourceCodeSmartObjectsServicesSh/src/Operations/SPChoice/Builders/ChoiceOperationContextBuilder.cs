/*
 * Builds the operation context for a choice method and attaches its plan in one step. The context
 * is created from the builder's inputs, and a locator picks the Choice plan for the method name.
 * The result is stored on the context and as the single entry of Result.
 */
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.Services;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Locators;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPChoice.Builders
{
    public class ChoiceOperationContextBuilder : ExecutionContextBuilderBase, IOperationContextBuilder<IOperationContext>
    {
        public IList<IOperationContext> Result { get; private set; }

        public ChoiceOperationContextBuilder(ILogger logger, IServiceMarshalling serviceMarshalling, ISecurityManager securityManager, ServiceAssemblyBase serviceAssemblyBase) : base(logger, serviceMarshalling, securityManager, serviceAssemblyBase)
        {
            // HandledPaging is set on the shared service assembly as soon as the builder is
            // constructed, so it holds even if Create is never called.
            serviceAssemblyBase.HandledPaging = true;
        }

        public new IOperationContext Create()
        {
            var operationContext = new ChoiceOperationContext(InputProperties, ReturnProperties, Parameters, Logger, Context, Method, ServiceAssemblyBase);
            var executionPlanLocator = new ExecutionPlanLocator(new ClientExecutionPlanContext(Context, Logger), operationContext.Method.Name, InputProperties, Parameters, ServiceAssemblyBase);
            var executionPlan = executionPlanLocator.Locate<IExecutionPlan>(ExecutionPlanType.Choice);
            operationContext.ExecutionPlan = executionPlan;
            Result = new List<IOperationContext> { operationContext };
            return operationContext;
        }
    }
}
