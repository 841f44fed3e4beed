using System.Collections.Generic;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SharePoint15.Client.Repositories;
using SourceCode.SharePoint15.Client.Repositories.Extensions;
using GroupCollection = Microsoft.SharePoint.Client.GroupCollection;
using User = Microsoft.SharePoint.Client.User;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPUser.Plans
{
    /// <summary>
    /// Read commands for connection plans
    /// </summary>
    public static class ReadCommands
    {
        /// <summary>
        /// Gets the user by login name command.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        /// <param name="loginName">The user login name.</param>
        /// <param name="isTerminal">if set to <c>true</c> [is terminal].</param>
        public static SPClientCommand GetUserByLoginNameCommand(ClientExecutionPlanContext
        clientExecutionPlanContext,
        string loginName,
        bool isTerminal)
        {
            // Plan data is dynamic, so the property names set here must match exactly what the
            // UserFunctions query reads; a misspelling surfaces only at run time.
            dynamic planData = clientExecutionPlanContext.PlanData;
            planData.LoginName = loginName;
            // Caller-supplied retrievals are kept; the minimal set is only a fallback, so callers
            // that need full rows must set UserRetrievals before this command is built.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("UserRetrievals"))
            {
                // If the caller did not specify a specific list of fields to be retrieved,
                // default to a minimal set in order to optimize performance.
                planData.UserRetrievals = PropertyRetrievals.GetMinimalUserRetrievals();
            }
            var command = new RunResultQuery<User>(new UserFunctions().GetUserByLoginName);
            // The isTerminal flag is passed through to SPClientCommand unchanged, and the command
            // receives the same context whose PlanData was set above.
            return new SPClientCommand(isTerminal, command, clientExecutionPlanContext);
        }

        /// <summary>
        /// Gets the groups for user.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        /// <param name="isTerminal">if set to <c>true</c> [is terminal].</param>
        public static SPClientCommand GetGroupsForUserCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            // No plan data is set here, so the user to look up must already be in the context's
            // plan data when this command runs.
            var command = new RunResultQuery<GroupCollection>(new UserFunctions().GetGroupsForUser);
            return new SPClientCommand(isTerminal, command, clientExecutionPlanContext);
        }

        /// <summary>
        /// Gets the users by ids command.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        /// <param name="ids">The ids.</param>
        /// <param name="isTerminal">if set to <c>true</c> [is terminal].</param>
        public static SPClientCommand GetUsersByIdsCommand(ClientExecutionPlanContext clientExecutionPlanContext, List<int> ids, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("UserRetrievals"))
                planData.UserRetrievals = PropertyRetrievals.GetMinimalUserRetrievals();
            // The id list is stored as passed, without checks for empties or duplicates.
            planData.IdCollection = ids;
            var command = new RunResultQuery<IEnumerable<User>>(new UserFunctions().GetUsersByIds);
            return new SPClientCommand(isTerminal, command, clientExecutionPlanContext);
        }

        /// <summary>
        /// Gets the users by login names command.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        /// <param name="userLoginNames">The user login names.</param>
        /// <param name="isTerminal">if set to <c>true</c> [is terminal].</param>
        public static SPClientCommand GetUsersByLoginNamesCommand(ClientExecutionPlanContext clientExecutionPlanContext, List<string> userLoginNames, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            // The login names are stored as passed, without checks for empties or duplicates.
            planData.UserLoginNames = userLoginNames;
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("UserRetrievals"))
                planData.UserRetrievals = PropertyRetrievals.GetMinimalUserRetrievals();
            var command = new RunResultQuery<IEnumerable<User>>(new UserFunctions().GetUsersByLoginNames);
            return new SPClientCommand(isTerminal, command, clientExecutionPlanContext);
        }

        /// <summary>
        /// Gets the users using specified query fields.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        /// <param name="queryFields">The user query fields.</param>
        /// <param name="isTerminal">if set to <c>true</c> [is a terminal operation].</param>
        public static SPClientCommand GetUsersCommand(ClientExecutionPlanContext clientExecutionPlanContext, IList<QueryField> queryFields, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("UserRetrievals"))
            {
                // If the caller did not specify a specific list of fields to be retrieved,
                // default to a minimal set in order to optimize performance.
                planData.UserRetrievals = PropertyRetrievals.GetMinimalUserRetrievals();
            }
            var userFunctions = new UserFunctions();
            // Query fields are written after the retrieval default is resolved; both must be in
            // plan data before GetUsers runs.
            planData.QueryFields = queryFields;
            var command = new RunResultQuery<IEnumerable<User>>(userFunctions.GetUsers);
            return new SPClientCommand(isTerminal, command, clientExecutionPlanContext);
        }

        /// <summary>
        /// Checks whether the user is in any groups command.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        /// <param name="isTerminal">if set to <c>true</c> [is terminal].</param>
        public static SPClientCommand IsUserInAnyGroupsCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            // Like the group lookup, this relies on plan data already naming the user.
            var command = new RunResultQuery<bool>(new UserFunctions().IsUserInAnyGroups);
            return new SPClientCommand(isTerminal, command, clientExecutionPlanContext);
        }
    }
}
