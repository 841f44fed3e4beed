/*
 * Builds SharePoint execution plans that read users. Each plan method takes its values from the
 * input properties and writes what its commands need into the shared context's PlanData. It then
 * adds one or two read commands to a new SPExecutionPlan and attaches the context. Every method
 * overwrites PlanData.UserRetrievals, so the last plan built from one instance decides which user
 * properties are loaded. The last command added to each plan is passed true for its final
 * argument.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.System.GenericsExtensions;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPUser.Plans
{
    /// <summary>
    /// Holds the input properties and the execution context for one read operation; both are set
    /// only in the constructor.
    /// </summary>
    public class ReadPlanIndex
    {
        private IList<Property> _inputProperties;
        private ClientExecutionPlanContext _clientExecutionPlanContext;

        public ReadPlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            _inputProperties = inputProperties;
            _clientExecutionPlanContext = clientExecutionPlanContext;
        }

        /// <summary>
        /// The query fields come from the search properties in the input. If one of them is named
        /// LoginName, a lookup by that login name is added before the list query, and then the plan
        /// has two commands, both passed true.
        /// </summary>
        public IExecutionPlan GetUsersExecutionPlan()
        {
            var queryFields = _inputProperties.GetQueryFieldsFromSearchProperties();

            var executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);

            // The retrievals are set before the commands are created, because each command
            // receives the same context object.
            _clientExecutionPlanContext.PlanData.UserRetrievals = PropertyRetrievals.GetUserRetrievals();

            // This is an existence check only, and it matches the property name "LoginName"
            // exactly, case included.
            if (queryFields.FirstOrDefault(u => u.PropertyName == "LoginName") != null)
            {
                // Get input user login name.
                var loginName = _inputProperties.GetPropertyStringValue(PropertyDefinitions.LoginName.Name);
                var getUserCommand = ReadCommands.GetUserByLoginNameCommand(_clientExecutionPlanContext, loginName, true);
                executionPlan.Commands.Add(getUserCommand);
            }
            var getGroupsCommand = ReadCommands.GetUsersCommand(_clientExecutionPlanContext, queryFields, true);
            executionPlan.Commands.Add(getGroupsCommand);

            executionPlan.ClientExecutionPlanContext = _clientExecutionPlanContext;
            return executionPlan;
        }

        /// <summary>
        /// The login name is both stored in PlanData.LoginName and passed directly to the single
        /// command.
        /// </summary>
        public IExecutionPlan GetUserByLoginNameExecutionPlan()
        {
            // Get input user login name.
            var loginName = _inputProperties.GetPropertyStringValue(PropertyDefinitions.LoginName.Name);

            var executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);

            _clientExecutionPlanContext.PlanData.LoginName = loginName;
            _clientExecutionPlanContext.PlanData.UserRetrievals = PropertyRetrievals.GetUserRetrievals();

            var getUserCommand = ReadCommands.GetUserByLoginNameCommand(_clientExecutionPlanContext, loginName, true);
            executionPlan.Commands.Add(getUserCommand);

            executionPlan.ClientExecutionPlanContext = _clientExecutionPlanContext;
            return executionPlan;
        }

        /// <summary>
        /// Parses a semicolon-separated list of integer ids, skipping empty entries. For example,
        /// "3;;12" gives [3, 12], while "3;x" throws with the error_InvalidIdFormat message. Null
        /// or empty input yields an empty list, and the command is still added.
        /// </summary>
        public IExecutionPlan GetUsersByIdsExecutionPlan()
        {
            // Get input user ids.
            var userIdsStringList = _inputProperties.GetPropertyStringValue(PropertyDefinitions.UserIds.Name);
            // Null becomes empty, so the Split and Any calls that follow cannot throw on a missing
            // input.
            userIdsStringList = userIdsStringList ?? string.Empty;

            var userIds = userIdsStringList.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);
            var userIdsIntList = new List<int>();
            // Any runs over the characters of the raw string, so an empty input skips parsing and
            // the id list stays empty.
            if (userIdsStringList.Any())
            {
                foreach (var userId in userIds)
                {
                    int convertedUserId;
                    var userGuidParse = int.TryParse(userId, out convertedUserId);
                    if (!userGuidParse)
                        throw new InvalidEnumArgumentException(Resources.error_InvalidIdFormat);

                    userIdsIntList.Add(convertedUserId);
                }
            }

            var executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);

            // The same list is stored in PlanData and also passed to the command.
            _clientExecutionPlanContext.PlanData.IdCollection = userIdsIntList;
            _clientExecutionPlanContext.PlanData.UserRetrievals = PropertyRetrievals.GetUserRetrievals();

            var getUsersByIdsCommand = ReadCommands.GetUsersByIdsCommand(_clientExecutionPlanContext, userIdsIntList, true);
            executionPlan.Commands.Add(getUsersByIdsCommand);

            executionPlan.ClientExecutionPlanContext = _clientExecutionPlanContext;
            return executionPlan;
        }
    

        /// <summary>
        /// The groups of the user given by the LoginName input.
        /// </summary>
        public IExecutionPlan GetGroupsForUserExecutionPlan()
        {
            var loginName = _inputProperties.GetPropertyStringValue(PropertyDefinitions.LoginName.Name);

            var executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);

            // The groups are loaded with the user, so they can be read when the plan ends.
            _clientExecutionPlanContext.PlanData.UserRetrievals = PropertyRetrievals.GetUserGroupsRetrievals();

            // The login lookup is added first and passed false. The groups command is added after
            // it and passed true, so the plan ends on the groups read.
            executionPlan.Commands.Add(ReadCommands.GetUserByLoginNameCommand(_clientExecutionPlanContext, loginName, false));
            executionPlan.Commands.Add(ReadCommands.GetGroupsForUserCommand(_clientExecutionPlanContext, true));

            executionPlan.ClientExecutionPlanContext = _clientExecutionPlanContext;
            return executionPlan;
        }
    }
}
