/*
 * Assembles execution plans that update a SharePoint group, found either by its title or by its
 * numeric ID. Both entry points build a lookup command and hand it to one shared method. That
 * method reads the update values from the input properties and fills the context's dynamic plan
 * data. It then queues commands in order: find the group, optionally find the owner user, then the
 * terminal update. All commands share the same plan context, so values one step puts in the plan
 * data are visible to the others.
 */
using System.Collections.Generic;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using ServiceObjectHelper = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Plans
{
    public class UpdatePlanIndex
    {
        private IList<Property> _inputProperties;
        private ClientExecutionPlanContext _clientExecutionPlanContext;

        public UpdatePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            _clientExecutionPlanContext = clientExecutionPlanContext;
            _inputProperties = inputProperties;
        }

        public IExecutionPlan UpdateGroupByNameExecutionPlan()
        {
            // The Title input serves as both the lookup key and the new title, since the shared
            // method reads it again: Title "Approvers" finds group "Approvers" and writes
            // "Approvers" back.
            var groupName = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Title.Name);

            var getGroupCommand = Operations.SPGroup.Plans.ReadCommands.GetGroupByNameCommand(_clientExecutionPlanContext, groupName, isTerminal: false);

            return PrepareUpdateGroupExecutionPlan(getGroupCommand);
        }

        public IExecutionPlan UpdateGroupByIdExecutionPlan()
        {
            // The ID arrives as text and must parse as an int: "12" gives 12, while "abc" throws
            // an ArgumentException naming the ID property.
            if (!int.TryParse(_inputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name), out int groupId))
                throw new System.ArgumentException(string.Format(Properties.Resources.error_InvalidRequiredInputProperty, PropertyDefinitions.Id.DisplayName));

            var getGroupCommand = Operations.SPGroup.Plans.ReadCommands.GetGroupByIdCommand(_clientExecutionPlanContext, groupId, isTerminal: false);

            return PrepareUpdateGroupExecutionPlan(getGroupCommand);
        }

        private IExecutionPlan PrepareUpdateGroupExecutionPlan(SPClientCommand getGroupCommand)
        {
            var title = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Title.Name);
            var description = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Description.Name);

            // The null default means an unset flag reaches the update as null, not false.
            var allowEditMembership = ServiceObjectHelper.GetNullableBooleanPropertyValue(PropertyDefinitions.AllowEditMembership.Name, _inputProperties, null);
            var allowRequestToJoin = ServiceObjectHelper.GetNullableBooleanPropertyValue(PropertyDefinitions.AllowRequestToJoin.Name, _inputProperties, null);
            var autoAcceptRequestToJoin = ServiceObjectHelper.GetNullableBooleanPropertyValue(PropertyDefinitions.AutoAcceptRequestToJoin.Name, _inputProperties, null);
            var onlyAllowViewMembership = ServiceObjectHelper.GetNullableBooleanPropertyValue(PropertyDefinitions.OnlyAllowViewMembership.Name, _inputProperties, null);

            var owner = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.Owner.Name, _inputProperties);
            var requestToJoinLeaveEmailSetting = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.RequestToJoinLeaveEmailSetting.Name, _inputProperties);

            dynamic planData = _clientExecutionPlanContext.PlanData;
            // This is set every time, so the update command's own existence check finds it and
            // leaves it as is.
            planData.GroupRetrievals = PropertyRetrievals.GetGroupRetrievals();

            var spExecutionPlan = new SPExecutionPlan(_clientExecutionPlanContext);
            spExecutionPlan.Commands.Add(getGroupCommand);

            // With an owner, a user lookup by login name, loading LoginName, is queued between the
            // group lookup and the update; otherwise the plan data's User is set to null.
            if (!string.IsNullOrEmpty(owner))
            {
                // add the query to the execution plan to get the Owner User object 
                planData.UserRetrievals = new System.Linq.Expressions.Expression<System.Func<Microsoft.SharePoint.Client.User, object>>[]
                {
                    u => u.LoginName
                };

                var getUserCommand = Operations.SPUser.Plans.ReadCommands.GetUserByLoginNameCommand(_clientExecutionPlanContext, owner, isTerminal: false);

                spExecutionPlan.Commands.Add(getUserCommand);
            }
            else
                planData.User = null;

            var updateGroupCommand = UpdateCommands.UpdateGroupCommand(_clientExecutionPlanContext, title, description, allowEditMembership, allowRequestToJoin, autoAcceptRequestToJoin, onlyAllowViewMembership, owner, requestToJoinLeaveEmailSetting, isTerminal: true);

            spExecutionPlan.Commands.Add(updateGroupCommand);

            return spExecutionPlan;
        }
    }
}
