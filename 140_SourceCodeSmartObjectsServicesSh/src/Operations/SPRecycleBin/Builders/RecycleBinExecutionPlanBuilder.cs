/*
 * Selects the execution plan for a recycle bin method by its name. Two read methods come from
 * ReadPlanIndex, restore comes from UpdatePlanIndex and delete comes from DeletePlanIndex. Every
 * index is built from the same client plan context and input properties. An unrecognised name
 * throws instead of returning a plan.
 */
using System.Collections.Generic;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPRecycleBin.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRecycleBin.Builders
{
    internal class RecycleBinExecutionPlanBuilder : ExecutionPlanBuilderBase, IExecutionPlanBuilder<IExecutionPlan>
    {
        internal RecycleBinExecutionPlanBuilder(IClientExecutionPlanContext clientExecutionPlanContext, string methodName, IList<Property> inputProperties, IList<MethodParameter> parameters, ServiceSDK.ServiceAssemblyBase serviceAssemblyBase)
            : base(clientExecutionPlanContext, methodName, inputProperties, parameters, serviceAssemblyBase)
        {
        }

        public IExecutionPlan Create()
        {
            // Lowercasing makes the match case-insensitive, so "GetRecycleBinItems" and
            // "GETRECYCLEBINITEMS" both select the list plan.
            switch (MethodName.ToLowerInvariant())
            {
                case "getrecyclebinitems":
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetRecycleBinItemsExecutionPlan();

                case "getrecyclebinitem":
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetRecycleBinItemByIdExecutionPlan();

                case "restoreitem":
                    // Restoring an item is served by the update plan index, not a create plan.
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).RestoreRecycleBinItemByIdExecutionPlan();

                case "deleterecyclebinitem":
                    return new DeletePlanIndex(ClientExecutionPlanContext, InputProperties).DeleteRecycleBinItemByIdExecutionPlan();

                default:
                    // The error message reports MethodName in its original casing, not the
                    // lowercased form used for matching.
                    throw new System.ArgumentException(string.Format(Resources.error_ExecutionPlanNotFoundForMethod, MethodName));
            }
        }
    }
}
