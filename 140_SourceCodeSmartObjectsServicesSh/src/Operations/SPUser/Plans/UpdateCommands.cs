/*
 * Builds SPClientCommands that add users to a SharePoint group or remove users from it. Each
 * factory writes the group id and the login name or names into the shared context's PlanData. It
 * then binds a method of a new UserFunctions instance to a RunResultQuery or RunVoidQuery
 * delegate, and wraps it with the context and the isTerminal flag. The inputs live in PlanData,
 * not in the command, so a later call on the same context overwrites the values of earlier ones.
 */
using System.Collections.Generic;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Objects.Transformations;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Utilities;
using User = Microsoft.SharePoint.Client.User;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPUser.Plans
{
    public static class UpdateCommands
    {
        public static SPClientCommand AddUsersToGroupCommand(ClientExecutionPlanContext clientExecutionPlanContext,
                                                             List<string> usersLoginNames, int groupId,
                                                             bool isTerminal)
        {
            clientExecutionPlanContext.PlanData.GroupId = groupId;
            clientExecutionPlanContext.PlanData.UsersLoginNames = usersLoginNames;

            // The method group converts to a delegate typed to return the affected users, which
            // the command wraps.
            RunResultQuery<IEnumerable<User>> funtion = new UserFunctions().AddUsersToGroup;

            return new SPClientCommand(isTerminal, funtion, clientExecutionPlanContext);
        }

        public static SPClientCommand AddUserToGroupCommand(ClientExecutionPlanContext clientExecutionPlanContext,
                                                            string userLoginName, int groupId, bool isTerminal)
        {
            clientExecutionPlanContext.PlanData.GroupId = groupId;
            clientExecutionPlanContext.PlanData.UserLoginName = userLoginName;

            RunResultQuery<User> funtion = new UserFunctions().AddUserToGroup;

            return new SPClientCommand(isTerminal, funtion, clientExecutionPlanContext);
        }

        /// <summary>
        /// Stores the login names in PlanData.UsersLoginName and binds a void delegate, so this
        /// command returns no result.
        /// </summary>
        public static SPClientCommand RemoveUsersFromGroupCommand(ClientExecutionPlanContext clientExecutionPlanContext,
                                                                  List<string> usersLoginNames, int groupId,
                                                                  bool isTerminal)
        {
            clientExecutionPlanContext.PlanData.GroupId = groupId;
            clientExecutionPlanContext.PlanData.UsersLoginName = usersLoginNames;

            RunVoidQuery funtion = new UserFunctions().RemoveUsersFromGroup;

            return new SPClientCommand(isTerminal, funtion, clientExecutionPlanContext);
        }

        public static SPClientCommand RemoveUserFromGroupCommand(ClientExecutionPlanContext clientExecutionPlanContext,
                                                                 string userLoginName, int groupId, bool isTerminal)
        {
            clientExecutionPlanContext.PlanData.GroupId = groupId;
            clientExecutionPlanContext.PlanData.UserLoginName = userLoginName;

            // Like the other remove command, this binds a RunVoidQuery, so removing a user yields
            // no value.
            RunVoidQuery funtion = new UserFunctions().RemoveUserFromGroup;

            return new SPClientCommand(isTerminal, funtion, clientExecutionPlanContext);
        }
    }
}
