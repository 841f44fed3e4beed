/*
 * Builds execution plans that delete a group, found either by its title or by its numeric id. Each
 * entry point reads its key from the input properties and builds a non-terminal lookup command. It
 * then hands that command to a shared helper, which appends a terminal delete command after it, so
 * the lookup is always first in the plan. Both commands and the plan share one context and its
 * plan data.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SharePoint15.Client;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using System;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Plans
{
    public class DeletePlanIndex
    {
        private IList<Property> _inputProperties;
        private ClientExecutionPlanContext _clientExecutionPlanContext;

        public DeletePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            _inputProperties = inputProperties;
            _clientExecutionPlanContext = clientExecutionPlanContext;
        }

        public IExecutionPlan DeleteGroupByNameExecutionPlan()
        {
            // Unlike the id path, the title is not checked here, so a null or empty value reaches
            // the lookup command as it is.
            string title = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Title.Name);

            SPClientCommand getGroupCommand = ReadCommands.GetGroupByNameCommand(_clientExecutionPlanContext, title, false);

            return PrepareDeleteGroupExecutionPlan(getGroupCommand);
        }

        public IExecutionPlan DeleteGroupByIdExecutionPlan()
        {
            var stringId = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name);

            // A missing or non-numeric id such as "12a" fails to parse and throws, naming the Id
            // display name; "12" becomes 12.
            if (!int.TryParse(stringId, out int id))
            {
                throw new ArgumentException(string.Format(Resources.error_InvalidRequiredInputProperty, PropertyDefinitions.Id.DisplayName));
            }

            SPClientCommand getGroupCommand = ReadCommands.GetGroupByIdCommand(_clientExecutionPlanContext, id, false);

            return PrepareDeleteGroupExecutionPlan(getGroupCommand);
        }

        private IExecutionPlan PrepareDeleteGroupExecutionPlan(SPClientCommand getGroupCommand)
        {
            SPExecutionPlan deleteExecutionPlan = new SPExecutionPlan(_clientExecutionPlanContext);

            dynamic planData = _clientExecutionPlanContext.PlanData;
            // Only id, title and login name are put in plan data as the retrievals, the smaller
            // list from PropertyRetrievals, rather than the full one used on create.
            planData.GroupRetrievals = PropertyRetrievals.GetMinimalGroupRetrievals();
            // The lookup is added before the delete, so it comes first in the command list.
            deleteExecutionPlan.Commands.Add(getGroupCommand);

            // True marks the delete as the terminal command, matching its place as the last of the
            // two.
            SPClientCommand deleteGroupCommand = DeleteCommands.DeleteGroupCommand(_clientExecutionPlanContext, true);
            deleteExecutionPlan.Commands.Add(deleteGroupCommand);

            return deleteExecutionPlan;
        }
    }
}
