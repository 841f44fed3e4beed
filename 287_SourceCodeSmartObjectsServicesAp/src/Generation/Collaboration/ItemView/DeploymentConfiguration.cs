/*
 * Adds authorization-level seeding to the Collaboration app's deployment configuration view. After
 * the base app-setting rules are built, a separate view rule is created that writes every known
 * access level into the AuthorizationLevel SmartObject. The create handler is then given an action
 * that runs that rule.
 */
namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Collaboration.ItemView
{
    using System.Collections.Generic;
    using Base;
    using Base.ItemView;
    using Forms.Authoring;
    using Forms.Authoring.Eventing;
    using SmartObjects.Authoring;

    /// <summary>
    ///     A Collaboration app specific deploy configuration
    /// </summary>
    internal class DeploymentConfiguration : Base.ItemView.DeploymentConfiguration
    {
        /// <summary>
        /// The cast in the constructor throws InvalidCastException when the creator's app is not a
        /// CollaborationApp.
        /// </summary>
        protected CollaborationApp _iApp;

        internal DeploymentConfiguration(AppCreator appCreator)
            : base(appCreator) => _iApp = (CollaborationApp) appCreator.IApp;

        protected override void AppSettingAppSpecificRules(View publishedDeployConfig, Handler createHandler)
        {
            base.AppSettingAppSpecificRules(publishedDeployConfig, createHandler);
            // The rule is added to the view's events before the create handler references it by
            // its DefinitionGuid.
            Event authEvent = AddAppSettingAuthorization(publishedDeployConfig);
            publishedDeployConfig.Events.Add(authEvent);
            createHandler.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, authEvent.DefinitionGuid));
        }

        protected Event AddAppSettingAuthorization(View view)
        {
            // The hidden label's Guid is passed to AppSettingCreateViewrule together with the rows
            // to write.
            Control exist = ControlCreator.CreateDataLabel("hidden ExistAuthorization Data Label", false);
            view.Controls.Add(exist);
            ControlCreator.AddControlToGrid(0, 1, exist, GetBodyGridLayout(view.Canvas));
            IntermediateSmartObject authLevelSO = _iApp.GetSmartObjectByObjectName("AuthorizationLevel");
            // Write all of the Authorization Levels in as a possible default value
            var iml = new List<List<Mapping>>();
            // Each level adds one inner list of six property mappings to iml; with four levels the
            // rule receives four rows of six values.
            foreach (AccessRight accessLevel in AccessRight.Levels)
            {
                var l = new List<Mapping>();
                iml.Add(l);
                l.Add(RuleHelper.CreateValueMapping(MappingTargetType.ObjectProperty, authLevelSO.IDColumn,
                    accessLevel.Guid.ToString()));
                l.Add(RuleHelper.CreateValueMapping(MappingTargetType.ObjectProperty, "Title", accessLevel.Title));
                l.Add(RuleHelper.CreateValueMapping(MappingTargetType.ObjectProperty, "SortBy", accessLevel.SortBy.ToString()));
                l.Add(RuleHelper.CreateValueMapping(MappingTargetType.ObjectProperty, "Description", accessLevel.Description));
                // A row is marked as list default only when its Guid equals DefaultAccessLevel, so
                // no row is marked if that setting matches no level.
                l.Add(RuleHelper.CreateValueMapping(MappingTargetType.ObjectProperty, "IsListDefault",
                    _iApp.DefaultAccessLevel == accessLevel.Guid ? "Yes" : "No"));
                // Only the UserSpecific level is flagged as not valid for users; every other level
                // gets "Yes".
                l.Add(RuleHelper.CreateValueMapping(MappingTargetType.ObjectProperty, "ValidForUser",
                    accessLevel.Guid == AccessRight.UserSpecific.Guid ? "No" : "Yes"));
            }

            return AppSettingCreateViewrule("viewrule Add Authorization", exist.Guid, authLevelSO, iml, view.Guid,
                view.Name);
        }
    }
}
