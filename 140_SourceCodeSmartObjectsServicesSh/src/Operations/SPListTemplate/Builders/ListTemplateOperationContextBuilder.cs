/*
 * Builds one list-template operation context. Create makes a ListTemplateOperationContext from the
 * inputs held by the base builder, looks up the list-template execution plan for that context's
 * method name, attaches the plan, and stores the context as the only entry in Result.
 */
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Locators;
using Context = SourceCode.SharePoint15.Client.Context;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListTemplate.Builders
{
    public class ListTemplateOperationContextBuilder : ExecutionContextBuilderBase, IOperationContextBuilder<IOperationContext>, IFactory<IOperationContext>
    {
        #region Properties

        /// <summary>
        /// Stays null until Create runs; each call replaces it with a new one-item list.
        /// </summary>
        public IList<IOperationContext> Result { get; private set; }

        #endregion

        #region Contructors

        public ListTemplateOperationContextBuilder(ILogger logger, IServiceMarshalling serviceMarshalling, ISecurityManager securityManager, ServiceAssemblyBase serviceAssemblyBase)
            : base(logger, serviceMarshalling, securityManager, serviceAssemblyBase)
        { }

        #endregion

        #region IFactory<IOperationContext> Members

        public IOperationContext Create()
        {
            var operationContext = new ListTemplateOperationContext(InputProperties, ReturnProperties, Parameters, Logger, Context, Method, ServiceAssemblyBase);
            // The locator takes the method name from the new context, so the context must be built
            // before the plan is located.
            var executionPlanLocator = new ExecutionPlanLocator(new ClientExecutionPlanContext(Context, Logger), operationContext.Method.Name, InputProperties, Parameters, ServiceAssemblyBase);
            var executionPlan = executionPlanLocator.Locate<IExecutionPlan>(ExecutionPlanType.ListTemplate);
            operationContext.ExecutionPlan = executionPlan;
            // The same instance is both returned and stored in Result.
            Result = new List<IOperationContext> { operationContext };
            return operationContext;
        }

        #endregion
    }
}
