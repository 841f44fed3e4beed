/*
 * Chooses the execution plan for a lookup method by its name. It uses the context, input
 * properties, parameters and service settings that the base builder holds. Only GetLookupItems is
 * recognized, and its plan comes from ReadPlanIndex.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPLookup.Plans;
using SourceCode.SmartObjects.Services.SharePoint;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SharePoint15.Client;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPLookup.Builders
{
    internal class LookupExecutionPlanBuilder : ExecutionPlanBuilderBase, IExecutionPlanBuilder<IExecutionPlan>
    {
        internal LookupExecutionPlanBuilder(IClientExecutionPlanContext clientExecutionPlanContext, string methodName, IList<Property> inputProperties, IList<MethodParameter> parameters, ServiceAssemblyBase serviceAssemblyBase)
            : base(clientExecutionPlanContext, methodName, inputProperties, parameters, serviceAssemblyBase)
        {
        }

        public IExecutionPlan Create()
        {
            // String switch matching is exact, so any other name throws an ArgumentException
            // naming the method. That includes GetLookupItems with different casing.
            switch (MethodName)
            {
                case "GetLookupItems":
                    return new ReadPlanIndex(ClientExecutionPlanContext, ServiceProperties).GetLookupItemsPlan();
                default:
                    throw new ArgumentException(string.Format(Resources.error_ExecutionPlanNotFoundForMethod, MethodName));
            }
        }
    }
}
