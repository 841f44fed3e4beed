/*
 * Assembles the operation context for a library operation. It wraps the builder's input
 * properties, return properties, parameters, logger, context, method and service assembly into a
 * LibraryOperationContext. It then asks an ExecutionPlanLocator for the library execution plan and
 * attaches that plan to the context. The finished context is kept as the only item in Result.
 */
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Locators;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPLibrary.Builders
{
    public class LibraryOperationContextBuilder : ExecutionContextBuilderBase, IOperationContextBuilder<IOperationContext>, IFactory<IOperationContext>
    {
        public IList<IOperationContext> Result { get; private set; }
        
        public LibraryOperationContextBuilder(ILogger logger, IServiceMarshalling serviceMarshalling, ISecurityManager securityManager, ServiceAssemblyBase serviceAssemblyBase) : base(logger,serviceMarshalling,securityManager, serviceAssemblyBase)
        {
        }

        public IOperationContext Create()
        {
            var operationContext = new LibraryOperationContext(InputProperties, ReturnProperties, Parameters, Logger,
                Context, Method, ServiceAssemblyBase);

            // The locator takes the method name from the new context, so the context has to be
            // built before the plan can be located.
            var executionPlanLocator = new ExecutionPlanLocator(new ClientExecutionPlanContext(Context, Logger),
                operationContext.Method.Name, InputProperties, Parameters, ServiceAssemblyBase);
            var executionPlan = executionPlanLocator.Locate<IExecutionPlan>((object) ExecutionPlanType.Library);
            operationContext.ExecutionPlan = executionPlan;

            // Result is replaced with a fresh one-item list on each call, and it is set only after
            // the plan has been attached.
            Result = new List<IOperationContext>
            {
                operationContext
            };

            return operationContext;
        }
    }
}
