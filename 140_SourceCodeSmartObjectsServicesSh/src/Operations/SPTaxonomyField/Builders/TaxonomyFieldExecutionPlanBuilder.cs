/*
 * Turns a taxonomy field method name into an execution plan: Create matches the MethodName held by
 * the base class and hands the stored plan context, service properties and input properties to
 * ReadPlanIndex, which builds the plan.
 */
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomyField.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomyField.Builders
{
    /// <summary>
    /// Used to build a execution plan.
    /// </summary>
    internal class TaxonomyFieldExecutionPlanBuilder : ExecutionPlanBuilderBase, IExecutionPlanBuilder<IExecutionPlan>
    {
        internal TaxonomyFieldExecutionPlanBuilder(IClientExecutionPlanContext clientExecutionPlanContext, string methodName, IList<Property> inputProperties, IList<MethodParameter> parameters, ServiceAssemblyBase serviceAssemblyBase)
            : base(clientExecutionPlanContext, methodName, inputProperties, parameters, serviceAssemblyBase)
        { }        

        /// <summary>
        /// Creates an instance of an IExecutionPlan.
        /// </summary>
        /// <returns>
        /// An IExecutionPlan instance.
        /// </returns>
        public IExecutionPlan Create()
        {
            // The match is an exact, case-sensitive string comparison, so a name differing only in
            // case falls to the default branch.
            switch (MethodName)
            {
                case "GetAllChildTermsInTermSet":
                    {
                        // A new ReadPlanIndex and a new plan are built on every call; nothing is
                        // cached here.
                        return new ReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties).GetAllChildTermsInTermSetPlan();
                    }
                default:
                    // Any other method name, including null, fails here, with the name formatted
                    // into the message.
                    throw new ArgumentException(string.Format(Resources.error_ExecutionPlanNotFoundForMethod, MethodName));
            }
        }
    }
}
