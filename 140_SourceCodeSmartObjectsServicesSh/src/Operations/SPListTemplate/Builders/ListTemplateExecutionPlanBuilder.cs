/*
 * Chooses the read execution plan for a list template method by its name. Create lowercases
 * MethodName with the invariant culture and maps each of the two known names to a plan that
 * ReadPlanIndex builds from the plan context and input properties. Any other name throws.
 */
using System;
using System.Collections.Generic;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListTemplate.Plans;
using Properties = SourceCode.SmartObjects.Services.SharePoint.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListTemplate.Builders
{
    internal class ListTemplateExecutionPlanBuilder : ExecutionPlanBuilderBase, IExecutionPlanBuilder<IExecutionPlan>
    {
        internal ListTemplateExecutionPlanBuilder(IClientExecutionPlanContext clientExecutionPlanContext, string methodName
            , IList<Property> inputProperties, IList<MethodParameter> parameters, ServiceAssemblyBase serviceAssemblyBase)
            : base(clientExecutionPlanContext, methodName, inputProperties, parameters, serviceAssemblyBase)
        {
        }

        public IExecutionPlan Create()
        {
            // Invariant lowercasing makes the match case-insensitive, so GetListTemplates and
            // getlisttemplates pick the same plan.
            switch(MethodName.ToLowerInvariant())
            {
                case "getlisttemplates":
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetListTemplatesExecutionPlan();

                case "getlisttemplate":
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetListTemplateExecutionPlan();
            }

            // This is reached for any unmatched name, including an empty one; a null MethodName
            // throws NullReferenceException earlier, at ToLowerInvariant.
            throw new ArgumentException(string.Format(Properties.Resources.error_ExecutionPlanNotFoundForMethod, MethodName));
        }
    }
}
