using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint.Locators;
using SourceCode.SharePoint15.Client;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomyField.Builders
{
    /// <summary>
    /// Creates an instance of an taxonomyFieldOperationContext.
    /// </summary>
    internal class TaxonomyFieldOperationContextBuilder : ExecutionContextBuilderBase, IOperationContextBuilder<IOperationContext>
    {
        /// <summary>
        /// The result
        /// </summary>
        public IList<IOperationContext> Result { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaxonomyFieldOperationContextBuilder" /> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="serviceMarshalling">The service marshalling.</param>
        /// <param name="securityManager">The security manager.</param>
        /// <param name="serviceAssemblyBase">The service assembly base.</param>
        public TaxonomyFieldOperationContextBuilder(ILogger logger, IServiceMarshalling serviceMarshalling, ISecurityManager securityManager, ServiceAssemblyBase serviceAssemblyBase)
            : base(logger, serviceMarshalling, securityManager, serviceAssemblyBase)
        {
        }

        /// <summary>
        /// Creates an instance of an IOperationContext.
        /// </summary>
        /// <returns>
        /// A taxonomy field operation context.
        /// </returns>
        public IOperationContext Create()
        {
            // The context copies the method's filter when it is built, so it is ready to be placed
            // in the plan data on the next line.
            TaxonomyFieldOperationContext opCtx = new TaxonomyFieldOperationContext(InputProperties, ReturnProperties, Parameters, Logger, Context, Method, ServiceAssemblyBase);

            // The plan data is an ExpandoObject, so later steps can add members such as TermSetId
            // and SearchProps by name.
            dynamic planData = new System.Dynamic.ExpandoObject();
            planData.MethodFilter = opCtx.MethodFilter;

            // The plan context shares this planData object, so members added to it later are seen
            // by the plan.
            var clientPlanCtx = new ClientExecutionPlanContext(Context, Logger, planData);
            var planLocator = new ExecutionPlanLocator(clientPlanCtx, opCtx.Method.Name, InputProperties, Parameters, ServiceAssemblyBase);

            // The plan is built now, while the context is being built, so any error in building it
            // comes from this call.
            IExecutionPlan plan = planLocator.Locate<IExecutionPlan>(ExecutionPlanType.TaxonomyField);
            // The executable object reads this plan when it runs, so it has to be set before the
            // context is returned.
            opCtx.ExecutionPlan = plan;
            // Each call replaces Result with a new one-item list holding only the newest context.
            this.Result = new List<IOperationContext>() { opCtx };

            return opCtx;
        }
    }
}
