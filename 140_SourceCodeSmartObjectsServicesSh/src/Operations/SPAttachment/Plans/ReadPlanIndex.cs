/*
 * Builds the plan that reads a list item's attachments from three commands added in order: load
 * the list by id, load the item by id, then fetch its attachments. The item id and the
 * ignore-missing-item flag come from the input properties. The list id must already be in the
 * shared plan data, where the missing-list setting and list retrievals are also written before the
 * list command is made.
 */
using System;
using System.Collections.Generic;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.Services;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPAttachment.Plans
{
    using PropertyRetrievals = SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.PropertyRetrievals;
    using Service = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Service;

    public class ReadPlanIndex : SPListItemPlanBase
    {
        public ReadPlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, Service serviceProperties, IList<Property> inputProperties, IList<MethodParameter> parameters)
            : base(clientExecutionPlanContext, serviceProperties, inputProperties, parameters)
        {
        }

        public IExecutionPlan GetAttachmentsExecutionPlan()
        {
            var listItemRowLimit = InputProperties.GetPropertyStringValue(PropertyDefinitions.RowLimit.Name);
            int listItemId;

            // The item id is required, so a missing or non-numeric value such as "abc" stops plan
            // building with an ArgumentException naming the Id field.
            if (!int.TryParse(InputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name), out listItemId))
            {
                throw new ArgumentException(string.Format(Resources.error_FieldFormat, PropertyDefinitions.Id.DisplayName));
            }

            var ignoreMissingItem = InputProperties.GetPropertyStringValue(PropertyDefinitions.IgnoreMissingItem.Name);
            bool ignoreMissingItemBool;

            // Only a parseable "true" or "false" is honoured, in any letter case; an empty,
            // missing or other value falls back to false.
            if (!bool.TryParse(ignoreMissingItem, out ignoreMissingItemBool))
            {
                ignoreMissingItemBool = false;
            }

            var spExecutionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            // These shared plan-data settings are written before any command is created, so a
            // missing list is not tolerated and only the minimal list retrievals are requested.
            ClientExecutionPlanContext.PlanData.IgnoreMissingList = false;
            ClientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetMinimalListRetrievals();

            // The cast fails when PlanData.ListId holds no Guid, so the caller must store the list
            // id in plan data before this method runs.
            var addListCommand = SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, (Guid)ClientExecutionPlanContext.PlanData.ListId, false, false);
            spExecutionPlan.Commands.Add(addListCommand);

            var addListItemCommand = SPListItem.Plans.ReadCommands.GetListItemByIdCommand(clientExecutionPlanContext: ClientExecutionPlanContext,
                listItemId: listItemId,
                folderServerRelativeUrl: null,
                ignoreMissingItem: ignoreMissingItemBool,
                isTerminal: true);

            spExecutionPlan.Commands.Add(addListItemCommand);

            spExecutionPlan.ClientExecutionPlanContext = ClientExecutionPlanContext;

            var addAttachmentsCommand = ReadCommands.GetListItemAttachments(ClientExecutionPlanContext, true);
            spExecutionPlan.Commands.Add(addAttachmentsCommand);

            return spExecutionPlan;
        }
    }
}
