/*
 * Maps an event method name to an execution plan. GetEventReceivers and RegisterEvent are handed
 * to a new ReadPlanIndex built from the client context and input properties. Four other recognized
 * names produce no plan, and any other name raises ArgumentException.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPEvent.Builders
{
    using System;
    using System.Collections.Generic;
    using ServiceSDK.Objects;
    using ServiceSDK;
    using SourceCode.SharePoint15.Client;
    using SourceCode.SmartObjects.Services.SharePoint.Factories;
    using SourceCode.SmartObjects.Services.SharePoint.Properties;

    internal class EventExecutionPlanBuilder : ExecutionPlanBuilderBase, IExecutionPlanBuilder<IExecutionPlan>
    {
        internal EventExecutionPlanBuilder(IClientExecutionPlanContext clientExecutionPlanContext, string methodName, IList<Property> inputProperties, IList<MethodParameter> parameters, ServiceAssemblyBase serviceAssemblyBase)
            : base(clientExecutionPlanContext, methodName, inputProperties, parameters, serviceAssemblyBase)
        {

        }

        public IExecutionPlan Create()
        {
            switch (MethodName)
            {
                case "GetEventReceivers":
                    return new SourceCode.SmartObjects.Services.SharePoint.Operations.SPEvent.Plans.ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetEventReceiversExecutionPlan();
                case "RegisterEvent":
                    return new SourceCode.SmartObjects.Services.SharePoint.Operations.SPEvent.Plans.ReadPlanIndex(ClientExecutionPlanContext, InputProperties).RegisterEventExecutionPlan();
                case "RegisterSiteEvent":
                // RegisterSiteEvent and the three removal names are accepted but build nothing.
                // Control leaves the switch and Create returns null for them.
                case "RemoveAllEventsForSite":
                case "RemoveAllEvents":
                case "RemoveSpecificEvents":
                    break;
                default:
                    // The switch is case-sensitive, so a differently cased name or a null
                    // MethodName lands here and fails with the method name in the message.
                    throw new ArgumentException(string.Format(Resources.error_ExecutionPlanNotFoundForMethod, MethodName));
            }
            return null;
        }
    }
}
