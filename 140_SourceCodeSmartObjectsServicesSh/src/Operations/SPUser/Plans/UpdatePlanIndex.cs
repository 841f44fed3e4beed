/*
 * Builds SharePoint client execution plans that add one user or several users to a group, or
 * remove them from it. Each public method first calls a private prepare method, which reads the
 * group id and login name input properties and stores them, with user and group retrieval
 * expressions, on the shared dynamic PlanData. The prepare method also queues a read of the user
 * or users and a read of the group. The public method then reads the group id and login names back
 * from PlanData to build the update command, so the prepare call must come first.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Strings;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Plans;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPUser.Plans
{
    public class UpdatePlanIndex
    {
        private IList<Property> _inputProperties;
        /// <summary>
        /// PlanData on this context is written by the prepare methods and read by the public
        /// methods, so one instance carries state between the two steps.
        /// </summary>
        private ClientExecutionPlanContext _clientExecutionPlanContext;

        public UpdatePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            _clientExecutionPlanContext = clientExecutionPlanContext;
            _inputProperties = inputProperties;
        }

        public IExecutionPlan AddUsersToGroupExecutionPlan()
        {
            var plan = PrepareUsersToGroupOperationExecutionPlan();

            int groupId = _clientExecutionPlanContext.PlanData.GroupId;
            List<string> loginNames = _clientExecutionPlanContext.PlanData.UsersLoginNames;
            // The update command takes true as its last argument, while the read commands queued
            // during preparation take false.
            SPClientCommand updateCommand = UpdateCommands.AddUsersToGroupCommand(_clientExecutionPlanContext, loginNames, groupId, true);
            // Appended after the two read commands, so it is the last entry in plan.Commands.
            plan.Commands.Add(updateCommand);

            return plan;
        }

        public IExecutionPlan AddUserToGroupExecutionPlan()
        {
            IExecutionPlan plan = PrepareUserToGroupOperationExecutionPlan();

            int groupId = _clientExecutionPlanContext.PlanData.GroupId;
            string loginName = _clientExecutionPlanContext.PlanData.UserLoginName;
            SPClientCommand updateCommand = UpdateCommands.AddUserToGroupCommand(_clientExecutionPlanContext, loginName, groupId, true);
            plan.Commands.Add(updateCommand);
            // The single-user variants also assign the context to the returned plan; the
            // multi-user variants only pass it to the SPExecutionPlan constructor.
            plan.ClientExecutionPlanContext = _clientExecutionPlanContext;
            return plan;
        }

        public IExecutionPlan RemoveUsersFromGroupExeuctionPlan()
        {
            var plan = PrepareUsersToGroupOperationExecutionPlan();

            int groupId = _clientExecutionPlanContext.PlanData.GroupId;
            List<string> loginNames = _clientExecutionPlanContext.PlanData.UsersLoginNames;
            SPClientCommand updateCommand = UpdateCommands.RemoveUsersFromGroupCommand(_clientExecutionPlanContext, loginNames, groupId, true);
            plan.Commands.Add(updateCommand);

            return plan;
        }

        public IExecutionPlan RemoveUserFromGroupExecutionPlan()
        {
            IExecutionPlan plan = PrepareUserToGroupOperationExecutionPlan();

            int groupId = _clientExecutionPlanContext.PlanData.GroupId;
            string loginName = _clientExecutionPlanContext.PlanData.UserLoginName;
            SPClientCommand updateCommand = UpdateCommands.RemoveUserFromGroupCommand(_clientExecutionPlanContext, loginName, groupId, true);
            plan.Commands.Add(updateCommand);
            plan.ClientExecutionPlanContext = _clientExecutionPlanContext;
            return plan;
        }

        private IExecutionPlan PrepareUserToGroupOperationExecutionPlan()
        {
            // Declared dynamic, so member assignments such as UserLoginName and GroupId are bound
            // at run time, not checked when compiling.
            dynamic planData = _clientExecutionPlanContext.PlanData;
            int groupId;
            // An id such as "12" parses to 12, while "abc", an empty value or a number beyond the
            // int range fails TryParse and throws ArgumentException naming the property's display
            // name.
            if (!int.TryParse(_inputProperties.GetPropertyStringValue(PropertyDefinitions.GroupId.Name), out groupId))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_InvalidRequiredInputProperty, PropertyDefinitions.GroupId.DisplayName));
            }
            string loginName = _inputProperties.GetPropertyStringValue(PropertyDefinitions.LoginName.Name);
            planData.UserLoginName = loginName;
            SPExecutionPlan plan = new SPExecutionPlan(_clientExecutionPlanContext);
            planData.GroupId = groupId;
            Expression<Func<User, object>>[] userRetrievals = PropertyRetrievals.GetUserRetrievals();
            planData.UserRetrievals = userRetrievals;
            var groupRetrievals = SPGroup.Plans.PropertyRetrievals.GetMinimalGroupRetrievals();
            planData.GroupRetrievals = groupRetrievals;

            // The group read is built before the user read but added to the plan after it.
            SPClientCommand readGroupCommand = SPGroup.Plans.ReadCommands.GetGroupByIdCommand(_clientExecutionPlanContext, groupId, false);

            SPClientCommand readUserCommand = ReadCommands.GetUserByLoginNameCommand(_clientExecutionPlanContext,
                loginName, false);

            // The user read is queued first and the group read second.
            plan.Commands.Add(readUserCommand);
            plan.Commands.Add(readGroupCommand);

            return plan;
        }

        private IExecutionPlan PrepareUsersToGroupOperationExecutionPlan()
        {
            dynamic planData = _clientExecutionPlanContext.PlanData;
            int groupId;
            if (!int.TryParse(_inputProperties.GetPropertyStringValue(PropertyDefinitions.GroupId.Name), out groupId))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_InvalidRequiredInputProperty, PropertyDefinitions.GroupId.DisplayName));
            }
            string loginNames = _inputProperties.GetPropertyStringValue(PropertyDefinitions.LoginName.Name);
            // Login names are separated by semicolons, and empty entries are dropped, so "a;;b;"
            // yields "a" and "b", and an empty string yields no names.
            var userNames = loginNames.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> logins = new List<string>();
            if (userNames.Any())
            {
                foreach (var loginName in userNames)
                {
                    logins.Add(loginName);
                }
            }
            // This same list instance is passed to the users read command below and later read
            // back by the public methods for the update command.
            planData.UsersLoginNames = logins;
            SPExecutionPlan plan = new SPExecutionPlan(_clientExecutionPlanContext);
            planData.GroupId = groupId;
            Expression<Func<User, object>>[] userRetrievals = PropertyRetrievals.GetUserRetrievals();
            planData.UserRetrievals = userRetrievals;
            var groupRetrievals = SPGroup.Plans.PropertyRetrievals.GetMinimalGroupRetrievals();
            planData.GroupRetrievals = groupRetrievals;

            // All collected login names go into a single read command, not one command per user.
            SPClientCommand readUserCommand = ReadCommands.GetUsersByLoginNamesCommand(_clientExecutionPlanContext,
                logins, false);

            SPClientCommand readGroupCommand = SPGroup.Plans.ReadCommands.GetGroupByIdCommand(_clientExecutionPlanContext, groupId, false);
           
            plan.Commands.Add(readUserCommand);
            plan.Commands.Add(readGroupCommand);

            return plan;
        }
    }
}
