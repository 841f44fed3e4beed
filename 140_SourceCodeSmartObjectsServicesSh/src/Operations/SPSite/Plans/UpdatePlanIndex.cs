/*
 * Builds execution plans that find a SharePoint site and then change it: updating its title and
 * description, adding or removing a user or group's permission, or stopping inheritance or
 * deleting unique permissions. Each public method first adds one read command and then appends one
 * update command. The read command is a subsite lookup when a relative URL other than "/" is
 * given, and a current-site lookup otherwise. Input values come from the constructor's property
 * list and are written into the context's PlanData. The permission methods read user, group and
 * URL back from PlanData, so the prepare step must run before the update command is built.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.System.GenericsExtensions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSite.Plans
{
    public class UpdatePlanIndex
    {
        /// <summary>
        /// Input properties; each method looks up the values it needs by the name of a property
        /// definition.
        /// </summary>
        private IList<Property> _inputProperties;
        /// <summary>
        /// Its PlanData is written by every plan method, so values set by one call stay there until
        /// a later call overwrites them.
        /// </summary>
        private ClientExecutionPlanContext _clientExecutionPlanContext;

        public UpdatePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            _clientExecutionPlanContext = clientExecutionPlanContext;
            _inputProperties = inputProperties;
        }

        /// <summary>
        /// Stores the user or group, permission level and relative URL in PlanData with minimal web
        /// retrievals, then adds the command that finds the site.
        /// </summary>
        private IExecutionPlan PrepareUsersOrGroupsPermissionsExecutionPlan()
        {
            var usersOrGroupsValue = _inputProperties.GetPropertyStringValue(PropertyDefinitions.UsersAndGroups.Name);
            var permissionLevelValue = _inputProperties.GetPropertyStringValue(PropertyDefinitions.PermissionLevel.Name);
            var relativeUrlProperty = _inputProperties.GetPropertyByName(PropertyDefinitions.RelativeUrl.Name);
            // A null Value gives a null URL, which takes the current-site branch below.
            string relativeUrl = relativeUrlProperty.Value != null ? relativeUrlProperty.Value.ToString() : null;

            var plan = new SPExecutionPlan(_clientExecutionPlanContext);

            // Set on both branches here, while UpdateSiteExecutionPlan sets it only on the subsite
            // branch.
            _clientExecutionPlanContext.PlanData.ForceCaseSensitivityRerun = true;
            _clientExecutionPlanContext.PlanData.UserOrGroup = usersOrGroupsValue;
            _clientExecutionPlanContext.PlanData.RelativeUrl = relativeUrl;
            _clientExecutionPlanContext.PlanData.PermissionLevel = permissionLevelValue;
            _clientExecutionPlanContext.PlanData.WebRetrievals = PropertyRetrievals.GetMinimalWebRetrievals();

            _clientExecutionPlanContext.PlanData.IgnoreMissingSubSite = false;
            // Starts from whether the context is root level; the subsite branch then forces false.
            // For example, "/teams/a" adds GetSubSitesCommand and sets IsRootPortal to false,
            // while "/" or an empty URL adds GetSiteCommand and keeps the computed value.
            _clientExecutionPlanContext.PlanData.IsRootPortal = ExecutionOperationContext.IsRootLevelSiteContext(_clientExecutionPlanContext.Context);
            if (!string.IsNullOrEmpty(relativeUrl) && !relativeUrl.Equals("/"))
            {
                // The relative URL property alone becomes the query filter for the subsite lookup.
                var queryFields = new List<Property>() { relativeUrlProperty }.GetQueryFieldsFromSearchProperties();
                var subSitesCommand = ReadCommands.GetSubSitesCommand(_clientExecutionPlanContext, queryFields);

                plan.Commands.Add(subSitesCommand);

                _clientExecutionPlanContext.PlanData.IsRootPortal = false;
            }
            else
            {
                var getSiteCommand = ReadCommands.GetSiteCommand(_clientExecutionPlanContext, false, false);
                plan.Commands.Add(getSiteCommand);
            }

            return plan;
        }

        public IExecutionPlan AddUserOrGroupPermissionToSiteExecutionPlan()
        {
            var plan = PrepareUsersOrGroupsPermissionsExecutionPlan();

            // Read back from PlanData as filled in by the prepare step, so they match the input;
            // the casts expect strings to have been stored there.
            var usersOrGroupsValue = (string)_clientExecutionPlanContext.PlanData.UserOrGroup;
            var permissionLevelValue = (string)_clientExecutionPlanContext.PlanData.PermissionLevel;

            var updateProjectCommand = UpdateCommands.AddUserOrGroupPermissionsToSiteCommand(_clientExecutionPlanContext, usersOrGroupsValue, permissionLevelValue);
            plan.Commands.Add(updateProjectCommand);

            return plan;
        }

        public IExecutionPlan RemoveUserOrGroupPermissionFromSiteExecutionPlan()
        {
            var plan = PrepareUsersOrGroupsPermissionsExecutionPlan();

            // Removal passes the relative URL and no permission level, while adding passes the
            // permission level and no URL.
            var relativeUrlValue = (string)_clientExecutionPlanContext.PlanData.RelativeUrl;
            var usersOrGroupValue = (string)_clientExecutionPlanContext.PlanData.UserOrGroup;

            var updateProjectCommand = UpdateCommands.RemoveUsersOrGroupPermissionsFromSiteCommand(_clientExecutionPlanContext, usersOrGroupValue, relativeUrlValue);
            plan.Commands.Add(updateProjectCommand);

            return plan;
        }

        public IExecutionPlan StopInheritingPermissionFromSiteExecutionPlan()
        {
            // Inheritance changes only need the site to be found, so no user, group or level is
            // read.
            var plan = PreparePermissionsForSiteExecutionPlan();

            var updateProjectCommand = UpdateCommands.StopInheritingPermissionsFromSiteCommand(_clientExecutionPlanContext);
            plan.Commands.Add(updateProjectCommand);

            return plan;
        }

        public IExecutionPlan DeleteUniquePermissionFromSiteExecutionPlan()
        {
            var plan = PreparePermissionsForSiteExecutionPlan();

            var updateProjectCommand = UpdateCommands.DeleteUniquePermissionsFromSiteCommand(_clientExecutionPlanContext);
            plan.Commands.Add(updateProjectCommand);

            return plan;
        }

        /// <summary>
        /// Unlike the permission plans, this one uses the default web retrievals and requires a
        /// relative URL.
        /// </summary>
        public IExecutionPlan UpdateSiteExecutionPlan()
        {
            var plan = new SPExecutionPlan(_clientExecutionPlanContext);

            string titleValue = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Title.Name);
            string descriptionValue = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Description.Name);
            var relativeUrlProperty = _inputProperties.GetPropertyByName(PropertyDefinitions.RelativeUrl.Name);
            string relativeUrl = relativeUrlProperty.Value != null ? relativeUrlProperty.Value.ToString() : null;
            _clientExecutionPlanContext.PlanData.WebRetrievals = PropertyRetrievals.GetDefaultWebRetrievals();

            // A missing or empty URL throws before any command is added; "/" passes and targets
            // the current site.
            if (string.IsNullOrEmpty(relativeUrl))
            {
                throw new System.ArgumentNullException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Properties.Resources.error_InvalidRequiredInputProperty, relativeUrl));
            }

            _clientExecutionPlanContext.PlanData.IsRootPortal = ExecutionOperationContext.IsRootLevelSiteContext(_clientExecutionPlanContext.Context);
            // The guard above already rejects empty URLs, so only the "/" test picks the branch.
            if (!string.IsNullOrEmpty(relativeUrl) && !relativeUrl.Equals("/"))
            {
                var queryFields = new List<Property>() { relativeUrlProperty }.GetQueryFieldsFromSearchProperties();
                // Set only on the subsite path; the current-site path leaves the flag as it was.
                _clientExecutionPlanContext.PlanData.ForceCaseSensitivityRerun = true;
                var subSitesCommand = ReadCommands.GetSubSitesCommand(_clientExecutionPlanContext, queryFields);

                plan.Commands.Add(subSitesCommand);
                _clientExecutionPlanContext.PlanData.IsRootPortal = false;
            }
            else
            {
                var getSiteCommand = ReadCommands.GetSiteCommand(_clientExecutionPlanContext, false, false);
                plan.Commands.Add(getSiteCommand);
            }


            // Added after the read command, so it runs against the site found first.
            var updateSiteProjectCommand = UpdateCommands.UpdateSiteCommand(_clientExecutionPlanContext, relativeUrl, titleValue, descriptionValue);
            plan.Commands.Add(updateSiteProjectCommand);

            return plan;
        }

        /// <summary>
        /// Uses the same site-finding logic as PrepareUsersOrGroupsPermissionsExecutionPlan but
        /// reads only the relative URL and does not touch IgnoreMissingSubSite or the user, group
        /// and level fields.
        /// </summary>
        private IExecutionPlan PreparePermissionsForSiteExecutionPlan()
        {
            var plan = new SPExecutionPlan(_clientExecutionPlanContext);

            var relativeUrlProperty = _inputProperties.GetPropertyByName(PropertyDefinitions.RelativeUrl.Name);
            string relativeUrl = relativeUrlProperty.Value != null ? relativeUrlProperty.Value.ToString() : null;
            _clientExecutionPlanContext.PlanData.WebRetrievals = PropertyRetrievals.GetMinimalWebRetrievals();

            _clientExecutionPlanContext.PlanData.ForceCaseSensitivityRerun = true;
            _clientExecutionPlanContext.PlanData.IsRootPortal = ExecutionOperationContext.IsRootLevelSiteContext(_clientExecutionPlanContext.Context);
            if (!string.IsNullOrEmpty(relativeUrl) && !relativeUrl.Equals("/"))
            {
                var queryFields = new List<Property>() { relativeUrlProperty }.GetQueryFieldsFromSearchProperties();
                var subSitesCommand = ReadCommands.GetSubSitesCommand(_clientExecutionPlanContext, queryFields);

                plan.Commands.Add(subSitesCommand);

                _clientExecutionPlanContext.PlanData.IsRootPortal = false;
            }
            else
            {
                var getSiteCommand = ReadCommands.GetSiteCommand(_clientExecutionPlanContext, false, false);
                plan.Commands.Add(getSiteCommand);
            }
            return plan;
        }
    }
}
