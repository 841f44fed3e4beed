/*
 * Chooses the execution plan for a site template method by its name: each of the two read methods
 * gets a plan from ReadPlanIndex, built over the client plan context and the input properties, and
 * any other name is rejected. The constructor only hands its arguments to
 * ExecutionPlanBuilderBase, which exposes them to Create.
 */
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPSiteTemplate.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSiteTemplate.Builders
{
    internal class SiteTemplateExecutionPlanBuilder :
        ExecutionPlanBuilderBase,
        IExecutionPlanBuilder<IExecutionPlan>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SiteTemplateExecutionPlanBuilder"/> class.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="inputProperties">The input properties.</param>
        /// <param name="parameters">The method parameters.</param>
        /// <param name="serviceAssemblyBase">The service assembly base.</param>
        internal SiteTemplateExecutionPlanBuilder(IClientExecutionPlanContext clientExecutionPlanContext,
            string methodName,
            IList<Property> inputProperties,
            IList<MethodParameter> parameters,
            ServiceAssemblyBase serviceAssemblyBase)
            : base(clientExecutionPlanContext,
                  methodName,
                  inputProperties,
                  parameters,
                  serviceAssemblyBase)
        {
        }

        /// <inheritdoc />
        public IExecutionPlan Create()
        {
            // Lowercasing makes the match case-insensitive, so "GetSiteTemplates" and
            // "getsitetemplates" both select the list plan; a null MethodName would throw here
            // before any case is tried.
            switch (MethodName.ToLowerInvariant())
            {
                // List method: the plan is built from query fields derived from the input
                // properties.
                case "getsitetemplates":
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties)
                        .GetWebTemplatesExecutionPlan();

                // Single read: the plan looks up one template by the Title input property.
                case "getsitetemplate":
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties)
                        .GetWebTemplateByTitleExecutionPlan();
                default:
                    // Unknown names fail with the method name in the message instead of returning
                    // a null plan.
                    throw new ArgumentException(string.Format(Resources.error_ExecutionPlanNotFoundForMethod, MethodName));
            }
        }
    }
}
