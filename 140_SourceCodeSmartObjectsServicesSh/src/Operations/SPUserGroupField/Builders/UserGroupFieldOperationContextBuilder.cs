/*
 * Assembles the operation context for a user/group field call and gives it its execution plan
 * before handing it back. The new context is built from the inherited inputs, parameters, logger,
 * context, method and marshalling. Its MethodFilter and ServiceMarshalling go into a dynamic bag,
 * which the ClientExecutionPlanContext receives. That plan context goes to ExecutionPlanLocator,
 * which is asked for a UserGroupField plan.
 */
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Locators;
using SourceCode.Hosting.Server.Interfaces;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPUserGroupField.Builders
{
    class UserGroupFieldOperationContextBuilder : ExecutionContextBuilderBase, IOperationContextBuilder<IOperationContext>
    {
        public IList<IOperationContext> Result { get; private set; }

        public UserGroupFieldOperationContextBuilder(ILogger logger,
            IServiceMarshalling serviceMarshalling,
            ISecurityManager securityManager, ServiceAssemblyBase serviceAssemblyBase)
            : base(logger, serviceMarshalling, securityManager, serviceAssemblyBase)
        {
        }

        public IOperationContext Create()
        {
            var executionContext = new UserGroupFieldOperationContext(InputProperties, ReturnProperties, Parameters, Logger, Context, Method, ServiceAssemblyBase,
                ServiceMarshalling);

            // An ExpandoObject lets the two values travel as named members without a dedicated
            // type. They must be read from executionContext after it is constructed.
            dynamic dynamicObject = new System.Dynamic.ExpandoObject();

            dynamicObject.MethodFilter = executionContext.MethodFilter;
            dynamicObject.ServiceMarshalling = executionContext.ServiceMarshalling;

            ClientExecutionPlanContext optionalClientExecutionPlanContext = new ClientExecutionPlanContext(Context, Logger, dynamicObject);

            // The method name comes from the new context's Method, so the plan matches the method
            // being executed.
            var executionPlanLocator = new ExecutionPlanLocator(optionalClientExecutionPlanContext, executionContext.Method.Name, InputProperties, Parameters, ServiceAssemblyBase);
            var executionPlan = executionPlanLocator.Locate<IExecutionPlan>(ExecutionPlanType.UserGroupField);

            // The plan is attached before the context is returned, so a caller receives a context
            // that already carries its plan.
            executionContext.ExecutionPlan = executionPlan;

            // Result is replaced on every call and holds only the most recent context.
            Result = new List<IOperationContext>
            {
                executionContext
            };

            return executionContext;
        }
    }
}
