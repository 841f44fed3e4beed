/*
 * Builds the operation context for a list method and attaches the execution plan it will run.
 * Create first makes a ListOperationContext from the builder's inputs. It then uses that context's
 * method name to locate a List-type plan through an ExecutionPlanLocator over a new client plan
 * context. Finally it sets the plan on the context and records the context as the only entry of
 * Result.
 */
using SourceCode.SmartObjects.Services.SharePoint.Factories;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Builders
{
    using System.Collections.Generic;

    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.Logging;
    using SourceCode.SharePoint15.Client;
    using SourceCode.SmartObjects.Services.ServiceSDK;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.SharePoint.Locators;

    public class ListOperationContextBuilder : ExecutionContextBuilderBase, IOperationContextBuilder<IOperationContext>
    {
        public IList<IOperationContext> Result { get; private set; }

        public ListOperationContextBuilder(ILogger logger, IServiceMarshalling serviceMarshalling, ISecurityManager securityManager, ServiceAssemblyBase serviceAssemblyBase)
            : base(logger, serviceMarshalling, securityManager, serviceAssemblyBase)
        {
        }
        public IOperationContext Create()
        {
            var operationContext = new ListOperationContext(this.InputProperties, this.ReturnProperties, Parameters, this.Logger, this.Context, this.Method, this.ServiceAssemblyBase);
            // The context has to exist before this line, because the plan is chosen by
            // operationContext.Method.Name.
            var executionPlanLocator = new ExecutionPlanLocator(new ClientExecutionPlanContext(Context, this.Logger), operationContext.Method.Name, this.InputProperties, this.Parameters, this.ServiceAssemblyBase);
            var executionPlan = executionPlanLocator.Locate<IExecutionPlan>(ExecutionPlanType.List);
            operationContext.ExecutionPlan = executionPlan;
            this.Result = new List<IOperationContext> { operationContext };
            return operationContext;
        }
    }
}
