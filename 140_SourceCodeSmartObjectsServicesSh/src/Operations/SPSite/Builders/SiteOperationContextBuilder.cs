/*
 * Creates the operation context for one site method call and attaches the execution plan it will
 * run. Create builds a SiteOperationContext from the inputs the base builder holds. It then asks
 * an ExecutionPlanLocator for the Site plan matching that context's method name, stores the plan
 * on the context, and keeps the context as the only entry in Result.
 */
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Locators;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSite.Builders
{
    /// <summary>
    /// Site OperationContextBuilder.
    /// </summary>
    public class SiteOperationContextBuilder : ExecutionContextBuilderBase, IOperationContextBuilder<IOperationContext>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SiteOperationContextBuilder" /> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="serviceMarshalling">The service marshalling.</param>
        /// <param name="securityManager">The security manager.</param>
        /// <param name="serviceAssemblyBase">The service assembly base.</param>
        public SiteOperationContextBuilder(
            ILogger logger,
            IServiceMarshalling serviceMarshalling,
            ISecurityManager securityManager,
            ServiceAssemblyBase serviceAssemblyBase)
            : base(logger, serviceMarshalling, securityManager, serviceAssemblyBase)
        {
        }

        /// <summary>
        /// Gets the result.
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        public IList<IOperationContext> Result { get; private set; }

        /// <summary>
        /// Creates IOperationContext.
        /// </summary>
        /// <returns>Site ExecutionContextInfo.</returns>
        public IOperationContext Create()
        {
            // The context is built first because the plan lookup below takes the method name from
            // it.
            var siteExecutionContextInfo = new SiteOperationContext(
                this.InputProperties,
                this.ReturnProperties,
                this.Parameters,
                this.Logger,
                this.Context,
                this.Method,
                this.ServiceAssemblyBase);

            // A new ClientExecutionPlanContext is made for each call from the same client context
            // and logger, so each call's plan starts from its own plan context.
            var executionPlanLocator = new ExecutionPlanLocator(
                new ClientExecutionPlanContext(this.Context, this.Logger),
                siteExecutionContextInfo.Method.Name,
                this.InputProperties,
                this.Parameters,
                this.ServiceAssemblyBase);

            // The Site plan type, together with the method name passed to the locator above,
            // decides which plan comes back.
            IExecutionPlan siteExecutionPlan = executionPlanLocator.Locate<IExecutionPlan>(ExecutionPlanType.Site);
            siteExecutionContextInfo.ExecutionPlan = siteExecutionPlan;

            // Result is replaced on every call and holds only the latest context.
            this.Result = new List<IOperationContext>() { siteExecutionContextInfo };

            return siteExecutionContextInfo;
        }
    }
}
