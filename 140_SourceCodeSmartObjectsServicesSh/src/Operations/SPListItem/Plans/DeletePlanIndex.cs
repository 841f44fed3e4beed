/*
 * Builds an execution plan that deletes one SharePoint list item by its ID. The ID is checked
 * first. The plan then reads the list whose ID is held in the context's PlanData, fetching only
 * minimal list properties. A delete command runs last and honours an optional flag for ignoring a
 * missing item.
 */
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans
{
    using Service = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Service;

    public class DeletePlanIndex : SPListItemPlanBase
    {
        public DeletePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, Service serviceProperties, IList<Property> inputProperties, IList<MethodParameter> parameters)
            : base(clientExecutionPlanContext, serviceProperties, inputProperties, parameters)
        {
        }

        public IExecutionPlan DeleteListItemPlan()
        {
            int id;
            // An ID that does not parse as an int, such as "abc", throws before any command is
            // built.
            if (!int.TryParse(InputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name), out id))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_InvalidRequiredInputProperty, "ID"));
            }

            // Get the setting for ignoring missing item on delete
            var ignoreMissing = ServiceObjectHelper.GetPropertyValue("K2_Int_IgnoreMissingItem", InputProperties, false);

            var plan = new SPExecutionPlan(ClientExecutionPlanContext); 

            // This sets PlanData on the context object that is passed to the list read command
            // below, so it must come before that command is created.
            ClientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetMinimalListRetrievals();

            // The list read goes in first and is not terminal; the delete that follows is the
            // terminal command.
            plan.Commands.Add(SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, (Guid)ClientExecutionPlanContext.PlanData.ListId, isTerminal: false));

            plan.Commands.Add(DeleteCommands.DeleteListItemByIdCommand(ClientExecutionPlanContext, id, ignoreMissingItem: ignoreMissing, isTerminal: true));

            plan.ClientExecutionPlanContext = ClientExecutionPlanContext;

            return plan;
        }
    }
}
