/*
 * Builds the single operation context for a group method call and attaches the plan that will run
 * it. Create wraps the inherited properties, parameters, logger, context and method in a
 * GroupOperationContext. It passes that context's method filter to a ClientExecutionPlanContext,
 * then asks an ExecutionPlanLocator for a Group plan for the method's name. The plan is stored on
 * the context, which Create both returns and saves as the one item of Result.
 */
using System.Dynamic;
using System.Collections.Generic;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Locators;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Methods;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Builders
{
    public class GroupOperationContextBuilder : ExecutionContextBuilderBase, IOperationContextBuilder<IOperationContext>
    {
        #region Properties
        /// <summary>
        /// Null until Create runs. Each call replaces it with a new one-item list rather than
        /// adding to the old one.
        /// </summary>
        public IList<IOperationContext> Result { get; private set; }
        #endregion

        #region Constructors
        public GroupOperationContextBuilder(
            ILogger logger,
            IServiceMarshalling serviceMarshalling,
            ISecurityManager securityManager,
            ServiceAssemblyBase serviceAssemblyBase)
            : base(logger, serviceMarshalling, securityManager, serviceAssemblyBase)
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Provides a new instance of <see cref="IOperationContext" />.
        /// </summary>
        /// <returns>A instance of <see cref="IOperationContext" />.</returns>
        public IOperationContext Create()
        {
            var operationContext = new GroupOperationContext(
                InputProperties,
                ReturnProperties,
                Parameters,
                Logger,
                Context,
                Method,
                ServiceAssemblyBase);

            // The filter travels as a MethodFilter member on an ExpandoObject, so
            // ClientExecutionPlanContext gets a dynamic object and not the bare filter.
            dynamic methodFilter = new ExpandoObject();
            methodFilter.MethodFilter = operationContext.MethodFilter;

            var clientExecutionContext = new ClientExecutionPlanContext(Context, Logger, methodFilter);
            // The plan is looked up by operationContext.Method.Name, the name of the method held
            // by the context built just above.
            var planLocator = new ExecutionPlanLocator(clientExecutionContext, operationContext.Method.Name, InputProperties, Parameters, ServiceAssemblyBase);

            var executionPlan = planLocator.Locate<IExecutionPlan>(ExecutionPlanType.Group);

            // The plan is attached before the context is returned, so a caller always receives a
            // context that is already bound to its plan.
            operationContext.ExecutionPlan = executionPlan;

            Result = new List<IOperationContext>() { operationContext };

            return operationContext;
        }

        #endregion
    }
}
