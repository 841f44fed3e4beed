/*
 * Adjusts the Collaboration app's item navigation bar so the add-new entry shows only when the
 * current user may add. Update hides the existing add-new image and label, adds five hidden data
 * labels, and registers the app's may-user-add rule built from the UserAuthorization and
 * AuthorizationLevel SmartObjects. The view's Load rule is then extended to run that rule and, in
 * a later handler, reveal the add-new controls when the result label holds "Yes".
 */
namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Collaboration.ItemView
{
    using Base;
    using Base.ItemView;
    using Forms.Authoring.Eventing;
    using SmartObjects.Authoring;

    /// <summary>
    ///     A Collaboration app specific navigation bar
    /// </summary>
    internal class NavigationBar : Base.ItemView.NavigationBar
    {
        protected CollaborationApp _iApp;

        internal NavigationBar(AppCreator appCreator)
            : base(appCreator) => _iApp = (CollaborationApp) appCreator.IApp;

        public override void Update()
        {
            // The two add-new controls and the Load rule looked up below are not created in this
            // method, so they must already be in the view definition when this call returns.
            base.Update();
            SourceCode.Forms.Authoring.Control addNewData = RuleHelper.GetControl("NewApplication Data Label", ViewDefinition.Controls);
            SourceCode.Forms.Authoring.Control addNewImage = RuleHelper.GetControl("NewApplicationPicture", ViewDefinition.Controls);
            // Both add-new controls start hidden, so they stay hidden unless the check below
            // yields "Yes".
            RuleHelper.OverwriteProperty("IsVisible", "false", addNewImage.Properties);
            RuleHelper.OverwriteProperty("Text", "Add New Entry", addNewData.Properties);
            RuleHelper.OverwriteProperty("IsVisible", "false", addNewData.Properties);
            SourceCode.Forms.Authoring.GridLayout gridLayout = GetBodyGridLayout(ViewDefinition.Canvas);
            // These labels hold intermediate values; the list default, user and result labels are
            // passed to RuleMayUserAdd, which decides what they contain.
            SourceCode.Forms.Authoring.Control listAuth = ControlCreator.CreateDataLabel("hidden ListDefaultAuth Data Label", false);
            ViewDefinition.Controls.Add(listAuth);
            ControlCreator.AddControlToGrid(2, 0, listAuth, gridLayout);
            SourceCode.Forms.Authoring.Control userAuth = ControlCreator.CreateDataLabel("hidden UserAuth Data Label", false);
            ViewDefinition.Controls.Add(userAuth);
            ControlCreator.AddControlToGrid(2, 0, userAuth, gridLayout);
            SourceCode.Forms.Authoring.Control appLevelAuth = ControlCreator.CreateDataLabel("hidden ListAllowsAdd Data Label", false);
            ViewDefinition.Controls.Add(appLevelAuth);
            ControlCreator.AddControlToGrid(2, 0, appLevelAuth, gridLayout);
            SourceCode.Forms.Authoring.Control userLevelAuth = ControlCreator.CreateDataLabel("hidden UserAllowsAdd Data Label", false);
            ViewDefinition.Controls.Add(userLevelAuth);
            ControlCreator.AddControlToGrid(2, 0, userLevelAuth, gridLayout);
            SourceCode.Forms.Authoring.Control mayAdd = ControlCreator.CreateDataLabel("hidden UserMayAdd Data Label", false);
            ViewDefinition.Controls.Add(mayAdd);
            ControlCreator.AddControlToGrid(2, 0, mayAdd, gridLayout);
            IntermediateSmartObject userAuthSO = _iApp.GetSmartObjectByObjectName("UserAuthorization");
            IntermediateSmartObject authLevelSO = _iApp.GetSmartObjectByObjectName("AuthorizationLevel");
            Event ruleMayUserAdd = _iApp.RuleMayUserAdd(RuleType.View, ViewDefinition.Name, ViewDefinition.Guid,
                userAuthSO, authLevelSO, userAuth, listAuth, mayAdd);
            // The rule must be in the view's events before the Load rule references it by
            // DefinitionGuid.
            ViewDefinition.Events.Add(ruleMayUserAdd);
            Event loadRule = RuleHelper.GetEventByRuleName("viewrule Load", ViewDefinition.Events);
            // The call to the may-add rule goes into the first handler without conditions, ahead
            // of the If handler appended next, which reads the rule's result.
            RuleHelper.GetOrAddFirstConditionlessHandler(RuleType.View, loadRule).Actions.Add(
                RuleHelper.ExecuteAnotherRule(RuleType.View, ruleMayUserAdd.DefinitionGuid));
            int ifRule = loadRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            // This string must match the value the may-add rule writes into the result label, or
            // the add-new controls never appear.
            loadRule.Handlers[ifRule].Conditions.Add(
                RuleHelper.IfControlHasSpecificValue(RuleType.View, mayAdd.Guid, "Yes"));
            // ensure the add new button displays
            loadRule.Handlers[ifRule].Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View,
                ViewDefinition.Guid, true, addNewImage.Guid));
            loadRule.Handlers[ifRule].Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View,
                ViewDefinition.Guid, true, addNewData.Guid));
        }
    }
}
