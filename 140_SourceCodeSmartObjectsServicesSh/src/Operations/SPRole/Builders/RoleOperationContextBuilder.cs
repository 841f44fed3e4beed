namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRole.Builders
{
    using System.Collections.Generic;

    using SourceCode.Logging;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK;
    using SourceCode.SmartObjects.Services.SharePoint.Factories;
    using SourceCode.SmartObjects.Services.SharePoint.Locators;
    using SourceCode.SharePoint15.Client;
    using SourceCode.Hosting.Server.Interfaces;

    /// <summary>
    ///   A builder class to produce a role based operation context list.
    /// </summary>
    public class RoleOperationContextBuilder : ExecutionContextBuilderBase, IOperationContextBuilder<IOperationContext>
    {
        /// <summary>
        ///   Gets the <see cref="RoleOperationContext" /> list.
        /// </summary>
        /// <value>
        ///   The <see cref="RoleOperationContext" /> list.
        /// </value>
        public IList<IOperationContext> Result { get; private set; }

        /// <summary>
        ///   Initializes a new instance of the <see cref="RoleOperationContextBuilder" /> class.
        /// </summary>
        /// <param name="logger">
        ///   A valid <see cref="ILogger" /> reference.
        /// </param>
        /// <param name="serviceMarshalling">
        ///   A valid <see cref="IServiceMarshalling" /> reference.
        /// </param>
        /// <param name="securityManager">
        ///   A valid <see cref="ISecurityManager" /> reference.
        /// </param>
        public RoleOperationContextBuilder(ILogger logger, IServiceMarshalling serviceMarshalling, ISecurityManager securityManager, ServiceAssemblyBase serviceAssemblyBase)
            : base(logger, serviceMarshalling, securityManager, serviceAssemblyBase)
        {
            // Nothing to see here.
        }

        /// <summary>
        ///   Creates a <see cref="RoleOperationContext" /> instance.
        /// </summary>
        /// <returns>
        ///   The created <see cref="RoleOperationContext" /> instance.
        /// </returns>
        public IOperationContext Create()
        {
            // The plan is attached after the context is built, because the locator needs the
            // method name that the context carries.
            var roleExecutionContextInfo =
                new RoleOperationContext(InputProperties, ReturnProperties, Parameters, Logger, Context, Method, ServiceAssemblyBase);

            var locator = new ExecutionPlanLocator(new ClientExecutionPlanContext(Context, Logger), roleExecutionContextInfo.Method.Name, InputProperties, Parameters, ServiceAssemblyBase);
            // The method name is resolved against the role plans; an unknown name makes the plan
            // builder throw ArgumentException.
            var executionPlan = locator.Locate<IExecutionPlan>(ExecutionPlanType.Role);
            roleExecutionContextInfo.ExecutionPlan = executionPlan;
            // Result always holds just the one context that Create returns.
            Result = new List<IOperationContext> {roleExecutionContextInfo};
            return roleExecutionContextInfo;
        }
    }
}
