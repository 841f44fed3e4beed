/*
 * Builds the execution plan that searches for people, and optionally groups, behind a SharePoint
 * user-or-group field. Search parses the method filter held in the shared dynamic PlanData and
 * picks one of three paths. A filter with an ID value goes to the SPGroup plan's principal lookup.
 * A set selection scope goes to that plan's users-in-group lookup, with a rewritten filter and an
 * added Id input. Otherwise it builds user commands, plus group commands when the mode is
 * PeopleAndGroups. Each path writes ReturnType and its filters into PlanData before building the
 * command from the same context, and the filter builders turn the K2_Int_* search values into
 * Contains conditions on the target property names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.System.GenericsExtensions;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Plans;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using FilterObjects = SourceCode.SmartObjects.Services.SharePoint15.Common.FilterObjects;
using SPGroupPlans = SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Plans;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPUserGroupField.Plans
{
    using Service = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Service;

    /// <summary>
    /// Holds no state beyond the three constructor arguments, all shared with the caller rather
    /// than owned.
    /// </summary>
    internal class ReadPlanIndex
    {
        /// <summary>
        /// This is the caller's list. Search can add an "Id" property to it, so calling Search
        /// twice on the same list adds the property twice.
        /// </summary>
        private readonly IList<Property> _inputProperties;
        private readonly ClientExecutionPlanContext _clientExecutionPlanContext;
        private readonly Service _serviceProperties;

        public ReadPlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, Service serviceProperties, IList<Property> inputProperties)
        {
            _inputProperties = inputProperties;
            _clientExecutionPlanContext = clientExecutionPlanContext;
            _serviceProperties = serviceProperties;
        }

        public IExecutionPlan Search()
        {
            //Workaround for dynamic behavior
            dynamic data = _clientExecutionPlanContext.PlanData;
            // MethodFilter arrives as serialized text and is parsed once; every filter builder
            // below derives its filter from this parsed result.
            LogicalFilter originalFilter = FilterObjects.GetLogicalFilter((string)data.MethodFilter);

            // Any ID condition, whatever its value, skips the selection settings and looks the
            // principal up directly.
            if (FilterObjects.GetValuesByPropertyName(originalFilter, "ID").Any())
            {
                data.ReturnType = "ListItem"; //UMField query cases are handled by sharepoint
                return new SPGroupPlans.ReadPlanIndex(_clientExecutionPlanContext, _inputProperties).GetPrincipalsExecutionPlan();
            }

            // Both service properties default to an empty string when they are not configured.
            string userSelectionMode = _serviceProperties.GetServicePropertyValue("UserSelectionMode", string.Empty);

            string userSelectionScope = _serviceProperties.GetServicePropertyValue("UserSelectionScope", string.Empty);

            // An empty scope or "0" means no group restriction. Any other value, such as "7", is
            // passed on as the Id of the group whose users are searched.
            if (string.IsNullOrEmpty(userSelectionScope) || userSelectionScope.Equals("0", StringComparison.OrdinalIgnoreCase))
            {
                return GetUsersAndGroupsExecutionPlan(originalFilter, userSelectionMode);
            }
            data.ReturnType = "User";
            // This overwrites the caller's filter. It becomes null unless the filter has all three
            // of user name, display name and email.
            data.MethodFilter = CreateUsersInGroupFilter(originalFilter); //In order to reuse the method  GetUsersForGroupByIdExecutionPlan
            // The scope text is used as the group Id as-is, with no parsing.
            _inputProperties.Add(new Property("Id") { Value = userSelectionScope });
            return new SPGroupPlans.ReadPlanIndex(_clientExecutionPlanContext, _inputProperties).GetUsersForGroupByIdExecutionPlan();
        }

        /// <summary>
        /// Always adds the user command; adds the group commands only for PeopleAndGroups. PlanData
        /// is rewritten before each command is created, so the order of assignments here matters.
        /// </summary>
        private IExecutionPlan GetUsersAndGroupsExecutionPlan(Filter originalFilter, string userSelectionMode)
        {
            List<QueryField> queryFields = _inputProperties.GetQueryFieldsFromSearchProperties();
            SPExecutionPlan executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);

            //Workaround for dynamic behavior
            dynamic data = _clientExecutionPlanContext.PlanData;
            data.ReturnType = "Object";
            // The session owner's label is kept in PlanData. It is used below as the FQN prefix
            // that picks out groups.
            data.K2Label = ((IServiceMarshalling)data.ServiceMarshalling).GetSessionManagerContext().CurrentSessionOwner.Label;
            // This may be null, as CreateUsersFilter returns null when any of its three search
            // values is missing.
            data.UMUserMethodFilter = CreateUsersFilter(originalFilter);
            executionPlan.Commands.Add(ReadCommands.GetUMUsers(_clientExecutionPlanContext));

            // The comparison is exact and case-sensitive, so any other mode value gets a plan with
            // the user command only.
            if (!userSelectionMode.Equals("PeopleAndGroups")) return executionPlan;

            data.UMGroupMethodFilter = CreateGroupsFilter(originalFilter, "Name");
            // This wraps the Name filter from the line above. If the label is empty or whitespace,
            // this call throws before any group command is added.
            data.UMGroupMethodFilter = CreateExcludeSPGroupsFitler(data.UMGroupMethodFilter, data.K2Label);
            executionPlan.Commands.Add(ReadCommands.GetUMGroups(_clientExecutionPlanContext));

            // The same user-name search value is reused, matched against the SharePoint group
            // Title instead of the Name property.
            data.MethodFilter = CreateGroupsFilter(originalFilter, "Title");//SharePoint property name
            data.GroupRetrievals = PropertyRetrievals.GetGroupRetrievals();
            SPClientCommand getSPGroups = SPGroupPlans.ReadCommands.GetGroupsCommand(_clientExecutionPlanContext, queryFields, true);
            executionPlan.Commands.Add(getSPGroups);

            executionPlan.ClientExecutionPlanContext = _clientExecutionPlanContext;
            return executionPlan;
        }

        /// <summary>
        /// The result is "FQN starts with label", joined with AND to the given filter only when
        /// that filter is a LogicalFilter. A null filter yields the StartsWith condition alone.
        /// </summary>
        private static Filter CreateExcludeSPGroupsFitler(Filter originalFilter, string label)
        {
            if (string.IsNullOrWhiteSpace(label))
            {
                throw new ArgumentNullException("label");
            }

            PropertyExpression startWithProperty = new PropertyExpression("FQN", PropertyType.Text);
            ValueExpression startWithValue = new ValueExpression(label, PropertyType.Text);
            StartsWith startsWith = new StartsWith(startWithProperty, startWithValue);

            LogicalFilter rightFilter = originalFilter as LogicalFilter;
            return rightFilter != null ? (Filter)new And(rightFilter, startsWith) : startsWith;
        }

        /// <summary>
        /// This needs all three values and uses only the first of each. For example, with user name
        /// "ann", display name "Ann" and email "ann@x", the result is Name contains "ann" OR
        /// DisplayName contains "Ann" OR Email contains "ann@x". Each value keeps its original
        /// type.
        /// </summary>
        private static Filter CreateUsersFilter(Filter originalFilter)
        {
            List<ValueExpression> userNames = FilterObjects.GetValuesByPropertyName(originalFilter, "K2_Int_UserName").ToList();
            List<ValueExpression> userDisplayNames = FilterObjects.GetValuesByPropertyName(originalFilter, "K2_Int_UserDisplayName").ToList();
            List<ValueExpression> userEmails = FilterObjects.GetValuesByPropertyName(originalFilter, "K2_Int_UserEmail").ToList();

            if (userNames.Count == 0 || userDisplayNames.Count == 0 || userEmails.Count == 0)
            {
                return null;
            }

            //Name in UM
            PropertyExpression nameProperty = new PropertyExpression("Name", userNames.First().Type);
            ValueExpression nameValue = new ValueExpression(userNames.First().Value, userNames.First().Type);
            Contains nameContains = new Contains(nameProperty, nameValue);

            //DisplayName in UM
            PropertyExpression displayNameProperty = new PropertyExpression("DisplayName", userDisplayNames.First().Type);
            ValueExpression displayNameValue = new ValueExpression(userDisplayNames.First().Value, userDisplayNames.First().Type);
            Contains displayNameContains = new Contains(displayNameProperty, displayNameValue);

            //Email in UM
            PropertyExpression emailProperty = new PropertyExpression("Email", userEmails.First().Type);
            ValueExpression emailValue = new ValueExpression(userEmails.First().Value, userEmails.First().Type);
            Contains emailContains = new Contains(emailProperty, emailValue);

            return new Or(new Or(nameContains, displayNameContains), emailContains);
        }

        /// <summary>
        /// Only the first user-name value is used. The caller picks the property it is matched
        /// against, such as Name or Title.
        /// </summary>
        private static Filter CreateGroupsFilter(Filter originalFilter, string nameProperty)
        {
            ValueExpression userName = FilterObjects.GetValuesByPropertyName(originalFilter, "K2_Int_UserName").FirstOrDefault();

            if (userName == null)
            {
                return null;
            }

            PropertyExpression groupNameProperty = new PropertyExpression(nameProperty, userName.Type);
            ValueExpression nameValue = new ValueExpression(userName.Value, userName.Type);
            return new Contains(groupNameProperty, nameValue);
        }

        /// <summary>
        /// Same rule and shape as CreateUsersFilter, but it targets the SPGroup users-in-group
        /// properties UserLogInName, UserTitle and UserEmail.
        /// </summary>
        private static Filter CreateUsersInGroupFilter(Filter originalFilter)
        {
            List<ValueExpression> userNames = FilterObjects.GetValuesByPropertyName(originalFilter, "K2_Int_UserName").ToList();
            List<ValueExpression> userDisplayNames = FilterObjects.GetValuesByPropertyName(originalFilter, "K2_Int_UserDisplayName").ToList();
            List<ValueExpression> userEmails = FilterObjects.GetValuesByPropertyName(originalFilter, "K2_Int_UserEmail").ToList();

            if (userNames.Count == 0 || userDisplayNames.Count == 0 || userEmails.Count == 0)
            {
                return null;
            }

            PropertyExpression nameProperty = new PropertyExpression("UserLogInName", userNames.First().Type);
            ValueExpression nameValue = new ValueExpression(userNames.First().Value, userNames.First().Type);
            Contains nameContains = new Contains(nameProperty, nameValue);

            PropertyExpression displayNameProperty = new PropertyExpression("UserTitle", userDisplayNames.First().Type);
            ValueExpression displayNameValue = new ValueExpression(userDisplayNames.First().Value, userDisplayNames.First().Type);
            Contains displayNameContains = new Contains(displayNameProperty, displayNameValue);

            PropertyExpression emailProperty = new PropertyExpression("UserEmail", userEmails.First().Type);
            ValueExpression emailValue = new ValueExpression(userEmails.First().Value, userEmails.First().Type);
            Contains emailContains = new Contains(emailProperty, emailValue);

            return new Or(new Or(nameContains, displayNameContains), emailContains);
        }
    }
}
