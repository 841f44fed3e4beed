/*
 * Turns role input properties into SharePoint client execution plans for updating a role and for
 * adding or removing a user or group in it. Each public plan method reads string values from the
 * input list and stores retrieval settings on the shared context's PlanData; group plans store the
 * parsed id there too. Each then returns an SPExecutionPlan holding its commands. The membership
 * plans get two read commands, user or group then role, from a prepare step and append one update
 * command marked terminal; the role update plan holds that single terminal command. Every call
 * writes to the same PlanData, so one context holds the settings of the latest plan built.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPUser.Plans;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRole.Plans
{
    public class UpdatePlanIndex
    {
        /// <summary>
        /// Input values are looked up by property name through GetPropertyStringValue in each plan
        /// method except the prepare steps.
        /// </summary>
        private readonly IList<Property> _inputProperties;
        private readonly ClientExecutionPlanContext _clientExecutionPlanContext;

        public UpdatePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            _clientExecutionPlanContext = clientExecutionPlanContext;
            _inputProperties = inputProperties;
        }

        public IExecutionPlan UpdateRoleExecutionPlan()
        {
            // No input is checked here: the name, description, order and base permission strings
            // go to the update command as read.
            var currentName = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Name.Name);
            var description = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Description.Name);
            var order = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Order.Name);
            var basePermissions = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Basepermission.Name);

            // Full role retrievals are set before the command is built, where the membership plans
            // use the minimal set.
            _clientExecutionPlanContext.PlanData.RoleRetrievals = PropertyRetrievals.GetRoleRetrievals();

            var updateRoleCommand = UpdateCommands.UpdateRoleCommand(_clientExecutionPlanContext, currentName, description, order,
                 basePermissions, isTerminal: true);

            // The Commands initializer adds to the collection the plan already has rather than
            // assigning a new one.
            var executionPlan = new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands = { updateRoleCommand }
            };

            return executionPlan;
        }

        public IExecutionPlan AddUserToRoleExecutionPlan()
        {
            var roleName = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Name.Name);
            var loginName = _inputProperties.GetPropertyStringValue(PropertyDefinitions.UserName.Name);

            // Validates both inputs and yields a plan already holding the user and role reads, so
            // the add command lands third in list order.
            var executionPlan = PrepareUserRoleOperationExecutionPlan(roleName, loginName);

            var addUserToGroupCommand = UpdateCommands.AddUserToRoleCommand(_clientExecutionPlanContext, loginName, roleName, isTerminal: true);
            executionPlan.Commands.Add(addUserToGroupCommand);

            return executionPlan;
        }
        public IExecutionPlan RemoveUserFromRoleExecutionPlan()
        {
            var roleName = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Name.Name);
            var loginName = _inputProperties.GetPropertyStringValue(PropertyDefinitions.UserName.Name);

            // Same preparation as the add plan; only the appended terminal command differs.
            var executionPlan = PrepareUserRoleOperationExecutionPlan(roleName, loginName);

            var removeUserFromGroupCommand = UpdateCommands.RemoveUserFromGroupCommand(_clientExecutionPlanContext, loginName, roleName, isTerminal: true);
            executionPlan.Commands.Add(removeUserFromGroupCommand);

            return executionPlan;
        }

        /// <summary>
        /// Throws ArgumentException with the missing property's display name when the role or user
        /// name is null or empty. The role name is checked first, so with both missing only it is
        /// reported.
        /// </summary>
        private IExecutionPlan PrepareUserRoleOperationExecutionPlan(string roleName, string userName)
        {
            if (string.IsNullOrEmpty(roleName))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_InvalidRequiredInputProperty,
                    PropertyDefinitions.Name.DisplayName));
            }

            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_InvalidRequiredInputProperty,
                    PropertyDefinitions.UserName.DisplayName));
            }

            // User retrievals are assigned before the user read command is built, and minimal role
            // retrievals before the role read, pairing each setting with the command that follows
            // it.
            _clientExecutionPlanContext.PlanData.UserRetrievals = SPUser.Plans.PropertyRetrievals.GetUserRetrievals();

            var getUserCommand = SPUser.Plans.ReadCommands.GetUserByLoginNameCommand(_clientExecutionPlanContext, userName, isTerminal: false);

            _clientExecutionPlanContext.PlanData.RoleRetrievals = PropertyRetrievals.GetMinimalRoleRetrievals();

            var getRoleCommand = ReadCommands.GetRoleByNameCommand(_clientExecutionPlanContext, roleName, isTerminal: false);

            var executionPlan = new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands = { getUserCommand, getRoleCommand }
            };
            return executionPlan;
        }

        public IExecutionPlan AddGroupToRoleExecutionPlan()
        {
            var roleName = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Name.Name);
            var groupIdString = _inputProperties.GetPropertyStringValue(PropertyDefinitions.GroupId.Name);

            var executionPlan = PrepareGroupToRoleOperationExecutionPlan(roleName, groupIdString);

            // Reads back the id stored by the prepare step, which has already thrown on bad input;
            // for an input of "42", PlanData holds 42 and the cast yields 42.
            var groupId = (int)_clientExecutionPlanContext.PlanData.groupId;
            var addGroupToRoleCommand = UpdateCommands.AddGroupToRoleCommand(_clientExecutionPlanContext, groupId, roleName, isTerminal: true);
            executionPlan.Commands.Add(addGroupToRoleCommand);

            return executionPlan;
        }

        public IExecutionPlan RemoveGroupFromRoleExecutionPlan()
        {
            var roleName = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Name.Name);
            var groupIdString = _inputProperties.GetPropertyStringValue(PropertyDefinitions.GroupId.Name);

            var executionPlan = PrepareGroupToRoleOperationExecutionPlan(roleName, groupIdString);

            // Same read-back as the add plan; the prepare step has run just before, so PlanData
            // holds this call's id.
            var groupId = (int)_clientExecutionPlanContext.PlanData.groupId;
            var removeGroupFromRoleCommand = UpdateCommands.RemoveGroupFromRoleCommand(_clientExecutionPlanContext, groupId, roleName, isTerminal: true);
            executionPlan.Commands.Add(removeGroupFromRoleCommand);

            return executionPlan;
        }

        /// <summary>
        /// Unlike the user variant, this one is public. int.TryParse fails on null, empty,
        /// non-numeric or out-of-range text such as "2147483648", and each failure throws
        /// ArgumentException naming the group id property; surrounding whitespace, as in " 7 ",
        /// parses to 7.
        /// </summary>
        public IExecutionPlan PrepareGroupToRoleOperationExecutionPlan(string roleName, string groupIdString)
        {
            if (string.IsNullOrEmpty(roleName))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_InvalidRequiredInputProperty,
                    PropertyDefinitions.Name.DisplayName));
            }

            if (!int.TryParse(groupIdString, out var groupId))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_InvalidRequiredInputProperty,
                    PropertyDefinitions.GroupId.DisplayName));
            }

            // Keeps the parsed id on the shared PlanData so the add and remove plans can read it
            // back after this returns.
            _clientExecutionPlanContext.PlanData.groupId = groupId;
            _clientExecutionPlanContext.PlanData.UserRetrievals = SPGroup.Plans.PropertyRetrievals.GetMinimalGroupRetrievals();

            var getUserCommand = SPGroup.Plans.ReadCommands.GetGroupByIdCommand(_clientExecutionPlanContext, groupId, isTerminal: false);

            _clientExecutionPlanContext.PlanData.RoleRetrievals = PropertyRetrievals.GetMinimalRoleRetrievals();

            var getRoleCommand = ReadCommands.GetRoleByNameCommand(_clientExecutionPlanContext, roleName, isTerminal: false);

            // Group read first, role read second; the caller appends the terminal command after
            // both.
            var executionPlan = new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands = { getUserCommand, getRoleCommand }
            };
            return executionPlan;
        }
    }
}
