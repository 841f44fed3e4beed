/*
 * Picks the execution plan for a user/group field operation from the method name. The base class
 * supplies the client plan context, service properties and input properties. Only "Search" maps to
 * a plan.
 */
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPUserGroupField.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPUserGroupField.Builders
{
    class UserGroupFieldExecutionPlanBuilder : ExecutionPlanBuilderBase, IExecutionPlanBuilder<IExecutionPlan>
    {
        internal UserGroupFieldExecutionPlanBuilder(IClientExecutionPlanContext clientExecutionPlanContext,
            string methodName, IList<Property> inputProperties, IList<MethodParameter> parameters,
            ServiceAssemblyBase serviceAssemblyBase)
            : base(clientExecutionPlanContext, methodName, inputProperties, parameters, serviceAssemblyBase)
        {
        }

        public IExecutionPlan Create()
        {
            // A C# string switch compares ordinally and is case-sensitive, so "search" or "SEARCH"
            // reaches the default branch.
            switch (MethodName)
            {
                case "Search":
                    // ReadPlanIndex is built from the shared client plan context, the service
                    // properties and the input properties, and its Search() returns the finished
                    // plan.
                    return new ReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties).Search();

                default:
                    // Any other method name fails here, and the resource format string receives
                    // that name.
                    throw new ArgumentException(
                        string.Format(Resources.error_ExecutionPlanNotFoundForMethod, MethodName));
            }
        }
    }
}
