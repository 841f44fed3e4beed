/*
 * Builds the operation context for a recycle bin method and attaches its execution plan before
 * returning it. The context is created from the inherited inputs, properties, parameters, logger,
 * Context, Method and service assembly. An ExecutionPlanLocator then resolves the plan from the
 * context's method name with the RecycleBin plan type, and Result records the context.
 */
using System.Collections.Generic;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Locators;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.Hosting.Server.Interfaces;
using ServiceAssemblyBase = SourceCode.SmartObjects.Services.ServiceSDK.ServiceAssemblyBase;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRecycleBin.Builders
{
    public class RecycleBinOperationContextBuilder : ExecutionContextBuilderBase, IOperationContextBuilder<IOperationContext>
    {
        public RecycleBinOperationContextBuilder(ILogger logger, IServiceMarshalling serviceMarshalling, ISecurityManager securityManager, ServiceAssemblyBase serviceAssemblyBase)
                : base(logger, serviceMarshalling, securityManager, serviceAssemblyBase)
        {
        }

        public IList<IOperationContext> Result { get; private set; }

        #region IFactory implementation

        public IOperationContext Create()
        {
            // The context is created first because the plan lookup below takes its method name
            // from executionInfo.Method.
            var executionInfo = new RecycleBinOperationContext(InputProperties, ReturnProperties, Parameters, Logger, Context, Method, ServiceAssemblyBase);

            // A new ClientExecutionPlanContext is built from the same Context and Logger for each
            // call, and the plan is located with the same inputs and parameters.
            var executionPlanLocator = new ExecutionPlanLocator(new ClientExecutionPlanContext(Context, Logger), executionInfo.Method.Name, InputProperties, Parameters, ServiceAssemblyBase);
            var executionPlan = executionPlanLocator.Locate<IExecutionPlan>(ExecutionPlanType.RecycleBin);
            // Code that runs the operation reads the plan from the context's ExecutionPlan, as
            // GetLookupItems does, so it must be set before the context is returned.
            executionInfo.ExecutionPlan = executionPlan;

            // Result is replaced on every call and holds only the context just built.
            Result = new List<IOperationContext> { executionInfo };
            return executionInfo;
        }

        #endregion
    }
}
