/*
 * Generates the administration view that a generated app runs once deployed, to seed its settings
 * and register itself. The constructor adds an intermediate view record to the AppFramework
 * component. Create copies a stored template view, adds two administrator parameters and keeps the
 * clone's Guid in _iView. Update reloads the saved view by that Guid, fills in placeholders and
 * rebuilds the "viewrule Load" rule. That rule fills the admin parameters from the current user
 * and then calls a chain of unbound rules, each built by an AppSetting helper: a read into a
 * hidden data label, then create calls that run only while that label is empty. Several helpers
 * also append rows to the shared AppSettings list and to the DefaultValues lists of framework
 * SmartObjects, which later steps read back by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Framework;
using SourceCode.HostClientAPI;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.AppWizard.Debugging;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ItemView
{
    /// <summary>
    /// Builds the deploy-config view on the inherited _iView, ViewDefinition and _appCreator
    /// members. Update relies on the Guid that Create stores in _iView.
    /// </summary>
    class DeploymentConfiguration : ViewBase
    {
        /// <summary>
        /// Fills in the intermediate view's identity. With NameSpace "NS" and SystemName "App", the
        /// system name is "NS.App.ItemView.DeploymentConfiguration".
        /// </summary>
        internal DeploymentConfiguration(AppCreator appCreator)
            : base(appCreator)
        {
            _iView.ObjectName = "DeploymentConfiguration";
            _iView.ViewType = ViewType.Framework;
            _iView.FrameworkType = FrameworkType.DeployConfig;
            // This category is replaced in Create by the Administration\Views path.
            _iView.Category = hn.FormatCategory(CategoryType.Views);
            _iView.SystemName = hn.NameSpace + "." + hn.SystemName + ".ItemView." + _iView.ObjectName;
            _iView.FriendlyName = hn.DisplayName + " " + RuleHelper.ConvertToFriendlyName(_iView.ObjectName);
            _iView.ClassType = GetType();
            // The record is added to the AppFramework component's view list here, so constructing
            // the object is enough to enrol the view.
            hn.GetAppComponent(AppComponentType.AppFramework).IntermediateViews.Add(_iView);
        }

        public override void Create()
        {
            // Places the generated view under the app's own Administration\Views folder instead of
            // the generic views category set in the constructor.
            _iView.Category = hn.Category + @"\Administration\Views";
            // The template definition is fetched by its fixed system name and wrapped in an
            // authoring View, so it can be renamed and extended before cloning.
            Forms.Authoring.View CopyFrom = new Forms.Authoring.View(ConnectionSettings.FormsManager.GetViewDefinition("com.K2.App.Framework.Core.ItemView.DeploymentConfiguration"));
            _appCreator.DebugOutput.WriteStringToDebugLog(ArtifactType.Artefact_View, CopyFrom.ToXml(), DebugOutput.GetCurrentMethod(), CopyFrom.Name, DebugOutput.GetLineNumber(), false);

            // Only the display name changes here. Placeholders and rules are rewritten later, in
            // Update.
            CopyFrom.DisplayName = _iView.FriendlyName;

            // Both parameters start as empty strings. The load rule built in Update checks that
            // AdminUniqueName is not specified and then fills both from the current user.
            CopyFrom.Parameters.Add("AdminUniqueName", ParameterDataType.String, "");  //This is the Administrator Unique Name
            CopyFrom.Parameters.Add("AdminDisplayName", ParameterDataType.String, "");  //This is the Administrator Display Name

            // The clone becomes the working definition, and its Guid is copied to _iView so that
            // Update can later fetch the saved view with the same Guid.
            ViewDefinition = CloneView(CopyFrom);
            _iView.Guid = ViewDefinition.Guid;
            StoreControlsFieldsParameters();
        }

        public override void Update()
        {
            // Update starts from the server copy stored under the Guid that Create recorded, not
            // from the in-memory clone.
            ViewDefinition = new Forms.Authoring.View(ConnectionSettings.FormsManager.GetViewDefinition(_iView.Guid));
            _appCreator.DebugOutput.WriteStringToDebugLog(ArtifactType.Artefact_View, ViewDefinition.ToXml(), DebugOutput.GetCurrentMethod(), ViewDefinition.Name, DebugOutput.GetLineNumber(), false);

            GetBodyGridLayout(ViewDefinition.Canvas);

            //Landing Form
            IntermediateForm landingForm = hn.GetForm(FormType.Landing, "Landing") ?? hn.GetFormsByType(FormType.Landing).FirstOrDefault();
            // Landing and Submit fall back to the first form of their type when no form has the
            // expected name. Administration and Report have no fallback and may be null, so every
            // use below checks for null.
            IntermediateForm submitForm = hn.GetForm(FormType.Submit, "Submit") ?? hn.GetFormsByType(FormType.Submit).FirstOrDefault();
            IntermediateForm administrationForm = hn.GetForm(FormType.Administration, "Administration");
            IntermediateForm reportForm = hn.GetForm(FormType.Report, "ReportDashboard");

            //Change Redirect Expressions that have a placeholder "yourformname"
            foreach (ControlExpression expression in ViewDefinition.Expressions)
            {
                // The cast assumes that every control expression in the template wraps a
                // FunctionExpression. Its parameters are edited in place through their XML.
                ExpressionCollection parameters = ((FunctionExpression)expression.Expression).Parameters;
                for (int i = 0; i < parameters.Count; i++)
                {
                    // "yourformnamehere" is tested before "yourformname" because the shorter token
                    // is a prefix of the longer one. Replacing the short token first would turn
                    // "yourformnamehere" into the form's system name followed by "here".
                    if (parameters[i].ToXml().Contains("yourformnamehere"))
                    {
                        // The expression's own name picks the target form, and Landing is tested
                        // first. If neither name matches, or the form is null, the placeholder is
                        // left in place.
                        if (expression.Name.Contains("Landing") && landingForm != null)
                            parameters[i] = Expression.FromXml(parameters[i].ToXml().Replace("yourformnamehere", landingForm.SystemName));
                        else if (expression.Name.Contains("Administration") && administrationForm != null)
                            parameters[i] = Expression.FromXml(parameters[i].ToXml().Replace("yourformnamehere", administrationForm.SystemName));
                    }
                    else if (parameters[i].ToXml().Contains("yourformname"))
                    {
                        // The same choice applies to the bare token. For example, with a landing
                        // form named "NS.App.Landing", a parameter holding "yourformname" inside
                        // an expression whose name contains "Landing" is re-parsed with
                        // "NS.App.Landing" in its place.
                        if (expression.Name.Contains("Landing") && landingForm != null)
                            parameters[i] = Expression.FromXml(parameters[i].ToXml().Replace("yourformname", landingForm.SystemName));
                        else if (expression.Name.Contains("Administration") && administrationForm != null)
                            parameters[i] = Expression.FromXml(parameters[i].ToXml().Replace("yourformname", administrationForm.SystemName));
                    }
                }
            }

            //Change Text Controls that has Placeholder
            //"{Application Name}" / Application Display Name
            foreach (Control control in ViewDefinition.Controls)
            {
                // Only properties named "Text" are scanned. Every occurrence of the placeholder in
                // that text is replaced.
                foreach (Property property in control.Properties)
                {
                    if (property.Name == "Text" && property.Value.Contains("{Application Name}"))
                    {
                        // The display name is HTML-encoded before insertion, so "R&D Requests"
                        // goes into the text as "R&amp;D Requests".
                        property.Value = property.Value.Replace("{Application Name}", System.Net.WebUtility.HtmlEncode(hn.DisplayName));
                    }
                }
            }

            //Change Picture Highlink LandingPage PK Values
            foreach (Event evt in ViewDefinition.Events)
            {
                // Template picture rules are found by their RuleFriendlyName property. A match
                // with an Administration form has its first handler's first action removed and a
                // navigation to that form's Guid added.
                if (evt.Properties.Cast<Property>().Any(prop => prop.Name == "RuleFriendlyName" && prop.Value == "When AdminMaintenance Picture is Clicked") && administrationForm != null)
                {
                    // RemoveAt(0) followed by Add puts the new navigation at the end of the action
                    // list, not where the removed action was.
                    evt.Handlers[0].Actions.RemoveAt(0);
                    evt.Handlers[0].Actions.Add(RuleHelper.NavigateToForm(RuleType.View, administrationForm.Guid));
                }
                else if (evt.Properties.Cast<Property>().Any(prop => prop.Name == "RuleFriendlyName" && prop.Value == "When AppLandingPage Picture is Clicked") && landingForm != null)
                {
                    // The landing-page picture rule gets the same swap, pointing to the landing
                    // form. It is skipped when no landing form was found.
                    evt.Handlers[0].Actions.RemoveAt(0);
                    evt.Handlers[0].Actions.Add(RuleHelper.NavigateToForm(RuleType.View, landingForm.Guid));
                }
            }

            //Set up View Rule
            Event viewruleLoad = RuleHelper.GetEventByRuleName("viewrule Load", ViewDefinition.Events);
            // The template's default load actions and handlers are discarded completely. The If
            // handler added next therefore sits at index 0, which the next lines rely on.
            viewruleLoad.Handlers[0].Actions.Clear(); //Remove default Load Rule Actions.
            viewruleLoad.Handlers.Clear(); //Remove default Load Rule Handlers.
            viewruleLoad.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));

            // The handler runs only when the AdminUniqueName parameter was not passed in.
            viewruleLoad.Handlers[0].Conditions.Add(RuleHelper.IfParameterNotSpecified(RuleType.View, "AdminUniqueName"));
            ActionCollection actions = viewruleLoad.Handlers[0].Actions;
            // Copies the current user's FQN and display name into the AdminUniqueName and
            // AdminDisplayName variables. The administrator create rule built by AppSettingAdmin
            // reads these variables.
            actions.Add(RuleHelper.TransferData(RuleType.View, _iView.Guid, new List<Mapping>() { RuleHelper.CreateBasicMapping(MappingTargetType.Variable, "AdminUniqueName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserFQN.ToString(), new Guid()), RuleHelper.CreateBasicMapping(MappingTargetType.Variable, "AdminDisplayName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserDisplayName.ToString(), new Guid()) }));

            // Every sub-rule below is a separate unbound event. The load rule only gets an
            // ExecuteAnotherRule action for each one, added to this handler.
            Handler createHandler = RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, viewruleLoad);

            //AppSettings
            IntermediateSmartObject appSettingSmartObject = hn.GetSmartObjectByType(AppComponentType.AppSetting);
            // A hidden data label acts as an existence marker: the sub-rule reads into it and
            // creates rows only when it stays empty.
            Control appSettingExistControl = RuleHelper.GetControl("hidden ExistTitleDetailAppSetting Data Label", ViewDefinition.Controls);
            Event titleDetailSetting = AppSettingCreateViewrule("viewrule Add AppSetting Form Title and Detail", appSettingExistControl.Guid, AppSettingType.FormTitleAndDetail, ViewDefinition.Guid, ViewDefinition.Name);
            ViewDefinition.Events.Add(titleDetailSetting);
            // The ExecuteAnotherRule actions are added in call order, so the title/detail rule is
            // invoked first, then the generic, specific, admin, workflow-form, lookup,
            // workflow-step and app-specific rules.
            createHandler.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, titleDetailSetting.DefinitionGuid));

            AppSettingAppGeneric(ViewDefinition, createHandler);
            AppSettingAppCentric(ViewDefinition, createHandler);
            AppSettingAdmin(ViewDefinition, createHandler);
            // This call adds WorkflowForm entries to the shared AppSettings list before building
            // its own rule, and its rule's mappings are built from those entries.
            AppSettingWorkflowForms(ViewDefinition, createHandler);
            AppSettingLookupDefaults(ViewDefinition, createHandler);
            AppSettingWorkflowStepDefaults(ViewDefinition, createHandler);
            // A virtual hook that is empty in this class. A derived generator can add extra rules
            // to createHandler here.
            AppSettingAppSpecificRules(ViewDefinition, createHandler);

            //Register App
            AppSettingRegisterApp(viewruleLoad, landingForm, submitForm, administrationForm, reportForm, ViewDefinition);

            // Each registration method fetches the load rule's last conditionless handler itself
            // and adds its own ExecuteAnotherRule action.
            AppSettingRegisterWorkspace(viewruleLoad, ViewDefinition);

            //Put Workspace Relative Url on the Label
            createHandler = RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, viewruleLoad);
            // Loads one AppSetting row, identified by a fixed ID, into the hidden
            // workspace-relative-URL data label.
            createHandler.Actions.Add(RuleHelper.ExecuteSmartObjectLoad(RuleType.View, appSettingSmartObject.Guid, appSettingSmartObject.IDColumn, "52902029-7d39-4718-9a1e-46fcf90999fe", RuleHelper.GetControl("hidden appsettingworkspacerelativeurl Data Label", ViewDefinition.Controls).Guid.ToString(), MappingTargetType.Control));
            // The finished definition is logged after all edits, which allows comparison with the
            // template XML logged in Create.
            _appCreator.DebugOutput.WriteStringToDebugLog(ArtifactType.Artefact_View, ViewDefinition.ToXml(), DebugOutput.GetCurrentMethod(), ViewDefinition.Name, DebugOutput.GetLineNumber(), true);
        }

        /// <summary>
        /// Builds an unbound rule with two If handlers. The first, with no condition, runs GetList
        /// and writes the ID column into returnToControlId. The second is conditioned on that
        /// control being empty and holds one Create action per mapping list. With two lists, two
        /// Create calls are generated. With none, the second handler has a condition but no
        /// actions.
        /// </summary>
        protected static Event AppSettingCreateViewrule(string ruleName, Guid returnToControlId, IntermediateSmartObject iSmartObject, List<List<Mapping>> createMappings, Guid viewId, string viewName)
        {
            Event eventRuleGetAllAppSettings = RuleHelper.NewUnboundRule(RuleType.View, ruleName, viewName, viewId);
            // Handlers.Add returns the new index, which is used instead of assuming positions 0
            // and 1. Callers still replace Handlers[0].Actions[0], so the read must stay first.
            int ifHandlerIndex = eventRuleGetAllAppSettings.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            // GetList is called with no input mappings. Its output maps the SmartObject's ID
            // column into the marker control.
            eventRuleGetAllAppSettings.Handlers[ifHandlerIndex].Actions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "GetList", iSmartObject.Guid, new List<Mapping>(), new List<Mapping>() { RuleHelper.CreateBasicMapping(MappingTargetType.Control, returnToControlId.ToString(), MappingSourceType.Field, iSmartObject.IDColumn, new Guid()) }));


            ifHandlerIndex = eventRuleGetAllAppSettings.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            // This condition guards the creates: rows are created only when the read in the first
            // handler left the marker control empty.
            eventRuleGetAllAppSettings.Handlers[ifHandlerIndex].Conditions.Add(RuleHelper.IfControlNotSpecified(RuleType.View, returnToControlId));
            foreach (List<Mapping> mapping in createMappings)
            {
                eventRuleGetAllAppSettings.Handlers[ifHandlerIndex].Actions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "Create", iSmartObject.Guid, mapping, new List<Mapping>()));
            }
            return eventRuleGetAllAppSettings;
        }

        /// <summary>
        /// This overload targets the AppSetting SmartObject. It needs at least one entry of the
        /// given type in AppSettings: that entry's Guid is read when replacing the first action,
        /// and a missing entry makes FirstOrDefault return null.
        /// </summary>
        protected Event AppSettingCreateViewrule(string ruleName, Guid returnToControlId, AppSettingType appSettingType, Guid viewId, string viewName)
        {
            IntermediateSmartObject appSettingSmartObject = hn.GetSmartObjectByObjectName("AppSetting");

            // Create mappings come from every AppSettings entry of the requested type, one Create
            // action each.
            Event eventRuleCreateAppSetting = AppSettingCreateViewrule(ruleName, returnToControlId, appSettingSmartObject, AppSettingMappings(appSettingType), viewId, viewName);
            // Replaces the unfiltered GetList from the base builder with a Load of the first
            // setting of this type by ID. Its Title goes into the marker control, so the creates
            // run only when that particular setting is absent.
            eventRuleCreateAppSetting.Handlers[0].Actions[0] = RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "Load", appSettingSmartObject.Guid, new List<Mapping>() { RuleHelper.CreateValueMapping(MappingTargetType.Xml, appSettingSmartObject.IDColumn, hn.AppSettings.FirstOrDefault(s => s.AppSettingType == appSettingType).Guid.ToString()) }, new List<Mapping>() {RuleHelper.CreateBasicMapping(MappingTargetType.Control, returnToControlId.ToString(), MappingSourceType.Field, "Title", new Guid())});

            return eventRuleCreateAppSetting;
        }

        /// <summary>
        /// Returns one mapping list per AppSettings entry of the given type, or an empty list when
        /// there are none. Each list carries the ID, sort order, title, value, description, group
        /// ID and IsDeleted set to false.
        /// </summary>
        protected List<List<Mapping>> AppSettingMappings(AppSettingType appSettingType)
        {
            IntermediateSmartObject appSettingSmartObject = hn.GetSmartObjectByType(AppComponentType.AppSetting);
            List<List<Mapping>> createMappings = new List<List<Mapping>>();
            // SortBy and the group Guid are converted to text, because every mapping here is a
            // literal value mapping.
            foreach (IntermediateAppSetting type in hn.AppSettings.Where(s => s.AppSettingType == appSettingType))
            {
                createMappings.Add(new List<Mapping>()
                {
                    RuleHelper.CreateValueMapping(MappingTargetType.Xml, appSettingSmartObject.IDColumn, type.Guid.ToString()),
                    RuleHelper.CreateValueMapping(MappingTargetType.Xml, "SortBy", type.SortBy.ToString()),
                    RuleHelper.CreateValueMapping(MappingTargetType.Xml, "Title", type.Title),
                    RuleHelper.CreateValueMapping(MappingTargetType.Xml, "Value", type.Value),
                    RuleHelper.CreateValueMapping(MappingTargetType.Xml, "Description", type.Detail),
                    RuleHelper.CreateValueMapping(MappingTargetType.Xml, "AppSettingGroupID", type.AppSettingGroup.Guid.ToString()),
                    RuleHelper.CreateIsDeletedMapping(false)
                });
            }
            return createMappings;
        }


        /// <summary>
        /// Adds the rule for generic settings, then rewrites its value mappings that name a view
        /// expression. A literal "Expression: N", where N is the management expression's name,
        /// becomes a reference to the view expression called N.
        /// </summary>
        protected void AppSettingAppGeneric(Forms.Authoring.View publishedDeployConfig, Handler createHandler)
        {
            Control appSettingExistControl = RuleHelper.GetControl("hidden ExistGenericAppSetting Data Label", publishedDeployConfig.Controls);
            Guid appSettingId = hn.AppSettings.FirstOrDefault(a => a.AppSettingType == AppSettingType.AppSettingGeneric).Guid;
            Event eventRuleCreateAppSetting = AppSettingCreateViewrule("viewrule Add Generic AppSetting", appSettingExistControl.Guid, AppSettingType.AppSettingGeneric, publishedDeployConfig.Guid, publishedDeployConfig.Name);
            publishedDeployConfig.Events.Add(eventRuleCreateAppSetting);
            createHandler.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, eventRuleCreateAppSetting.DefinitionGuid));

            // Every mapping of every action in both handlers is scanned, including those of the
            // Load action in the first handler.
            foreach (Handler handler in eventRuleCreateAppSetting.Handlers)
            {
                foreach (Action action in handler.Actions)
                {
                    foreach (Mapping parameter in action.Parameters)
                    {
                        // Only mappings that target "Value" and hold exactly the marker text are
                        // converted. Other values are sent as literals.
                        if (parameter.TargetID == "Value" && parameter.SourceValue == "Expression: " + Constants.FrameworkDeployConfigManagementExpression)
                        {
                            // The template view must contain an expression with this exact name.
                            // Otherwise controlExp is null and reading its Guid throws.
                            var controlExp = publishedDeployConfig.Expressions.Cast<ControlExpression>().FirstOrDefault(exp => exp.Name == Constants.FrameworkDeployConfigManagementExpression);
                            parameter.SourceID = controlExp.Guid.ToString();
                            parameter.SourceType = MappingSourceType.Expression;
                            // The source becomes the expression's Guid with type Expression.
                            // SourceValue is cleared so that the marker text is no longer sent as
                            // a literal.
                            parameter.SourceValue = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the rule for app-specific settings and then resolves the form and expression
        /// placeholders held in its value mappings.
        /// </summary>
        protected void AppSettingAppCentric(Forms.Authoring.View publishedDeployConfig, Handler createHandler)
        {
            Control appSettingExistControl = RuleHelper.GetControl("hidden ExistSpecificAppSetting Data Label", publishedDeployConfig.Controls);
            Event eventRuleCreateAppSetting = AppSettingCreateViewrule("viewrule Add Specific AppSetting", appSettingExistControl.Guid, AppSettingType.AppSettingSpecific, publishedDeployConfig.Guid, publishedDeployConfig.Name);
            publishedDeployConfig.Events.Add(eventRuleCreateAppSetting);
            createHandler.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, eventRuleCreateAppSetting.DefinitionGuid));

            // Any of these three forms may be missing. The branches below test for null, and a
            // placeholder whose form is missing is left as literal text.
            IntermediateForm appOverviewForm = hn.GetFormsByType(FormType.AppOverview).FirstOrDefault();
            IntermediateForm redirectForm = hn.GetFormsByType(FormType.Redirect).FirstOrDefault();
            IntermediateForm readOnlyForm = hn.GetForm(FormType.ReadOnly, "DisplayOtherValues");
            foreach (Handler handler in eventRuleCreateAppSetting.Handlers)
            {
                foreach (Action action in handler.Actions)
                {
                    foreach (Mapping parameter in action.Parameters)
                    {
                        // For each "Value" mapping, the branches are tried in order and only the
                        // first match is applied.
                        if (parameter.TargetID == "Value")
                        {
                            if (parameter.SourceValue == "Expression: " + Constants.FrameworkDeployConfigAdminExpression)
                            {
                                var controlExp = publishedDeployConfig.Expressions.Cast<ControlExpression>().FirstOrDefault(exp => exp.Name == Constants.FrameworkDeployConfigAdminExpression);
                                string formname = hn.GetFormsByType(FormType.Administration).First().SystemName;
                                parameter.SourceID = controlExp.Guid.ToString();
                                parameter.SourceType = MappingSourceType.Expression;
                                parameter.SourceValue = null;
                            }
                            else if (parameter.SourceValue == "Expression: " + Constants.FrameworkDeployConfigLandingExpression)
                            {
                                var controlExp = publishedDeployConfig.Expressions.Cast<ControlExpression>().FirstOrDefault(exp => exp.Name == Constants.FrameworkDeployConfigLandingExpression);
                                string formname = hn.GetFormsByType(FormType.Landing).First().SystemName;
                                parameter.SourceID = controlExp.Guid.ToString();
                                parameter.SourceType = MappingSourceType.Expression;
                                parameter.SourceValue = null;
                            }
                            else if (appOverviewForm != null && parameter.SourceValue == "App Overview Form System Name")
                            {
                                parameter.SourceValue = appOverviewForm.SystemName;
                            }
                            else if (redirectForm != null && parameter.SourceValue.Contains("{ResponseFormLink}"))
                            {
                                ControlExpression AppConcat = ExpressionResponseFormLink();
                                publishedDeployConfig.Expressions.Add(AppConcat);
                                parameter.SourceID = AppConcat.Guid.ToString();
                                parameter.SourceType = MappingSourceType.Expression;
                                parameter.SourceValue = null;
                            }
                            else if (readOnlyForm != null && parameter.SourceValue.Contains("{OtherValuesFormName}"))
                            {
                                // The whole value, not just the token, becomes the form's system
                                // name. For example, "See {OtherValuesFormName}" turns into just
                                // that system name.
                                parameter.SourceValue = readOnlyForm.SystemName;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when an AppLookup component exists. Each of its SmartObjects gets its own
        /// marker label and a rule that seeds the SmartObject's DefaultValues rows.
        /// </summary>
        protected void AppSettingLookupDefaults(Forms.Authoring.View publishedDeployConfig, Handler createHandler)
        {
            if (hn.AppComponents.Any(iac => iac.AppComponentType == AppComponentType.AppLookup))
            {
                foreach (IntermediateSmartObject smartobject in hn.GetAppComponent(AppComponentType.AppLookup).IntermediateSmartObjects)
                {
                    // The label is named after the object. For ObjectName "Priority", it is
                    // "hidden Priority Data Label".
                    Control appSettingExistControl = ControlCreator.CreateDataLabel("hidden " + smartobject.ObjectName + " Data Label", false);
                    publishedDeployConfig.Controls.Add(appSettingExistControl);
                    ControlCreator.AddControlToGrid(1, 0, appSettingExistControl, GetBodyGridLayout(publishedDeployConfig.Canvas));

                    List<List<Mapping>> createMappings = new List<List<Mapping>>();
                    // Each DefaultValues row becomes one Create call. Each XmlValue in the row
                    // maps its name to its text as a literal value.
                    foreach (List<XmlValue> defaultValue in smartobject.DefaultValues)
                    {
                        List<Mapping> createMapping = new List<Mapping>();
                        foreach (XmlValue xmlValue in defaultValue)
                        {
                            createMapping.Add(RuleHelper.CreateValueMapping(MappingTargetType.Xml, xmlValue.name, xmlValue.text));
                        }
                        createMappings.Add(createMapping);
                    }
                    Event eventRuleCreateAppSetting = AppSettingCreateViewrule("viewrule Add " + smartobject.ObjectName, appSettingExistControl.Guid, smartobject, createMappings, publishedDeployConfig.Guid, publishedDeployConfig.Name);
                    // Adds IsDeleted=false as an input to the first handler's GetList, the read
                    // that decides whether the creates run.
                    eventRuleCreateAppSetting.Handlers[0].Actions[0].Parameters.Add(RuleHelper.CreateIsDeletedMapping(false));
                    publishedDeployConfig.Events.Add(eventRuleCreateAppSetting);
                    createHandler.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, eventRuleCreateAppSetting.DefinitionGuid));
                }
            }
        }

        /// <summary>
        /// Runs only when a workflow with steps exists and an AppWorkflow component is present. It
        /// seeds defaults for SmartObjects whose ObjectName equals the SystemName of a design-time
        /// step.
        /// </summary>
        protected void AppSettingWorkflowStepDefaults(Forms.Authoring.View publishedDeployConfig, Handler createHandler)
        {
            // Read only when there is a workflow and an AppWorkflow component.
            if (hn.Workflow != null && hn.Workflow.Steps != null && hn.AppComponents.Any(iac => iac.AppComponentType == AppComponentType.AppWorkflow))
            {
                var appSettingSmartObjects = hn.GetAppComponent(AppComponentType.AppWorkflow).IntermediateSmartObjects;
                // Only steps of type DesignTime are considered. Other step types never produce a
                // rule.
                var workflowSteps = hn.Workflow.Steps.Where(s => s.Type == WorkflowStepType.DesignTime);
                List<IntermediateSmartObject> iSmartObjects = new List<IntermediateSmartObject>();
                // Each match is added once per matching step. If two design-time steps share a
                // SystemName, the same SmartObject is added twice and gets two rules.
                foreach (IntermediateWorkflowStep iWorkflowStep in workflowSteps)
                {
                    foreach (IntermediateSmartObject iSmartObject in appSettingSmartObjects)
                    {
                        if (iWorkflowStep.SystemName == iSmartObject.ObjectName)
                        {
                            iSmartObjects.Add(iSmartObject);
                        }
                    }
                }

                if (hn.AppComponents.Any(iac => iac.AppComponentType == AppComponentType.AppWorkflow))
                {
                    for (int i = 0; i < iSmartObjects.Count; i++)
                    {
                        string appSettingExistControlContent = "hidden " + iSmartObjects[i].ObjectName + " Data Label";
                        // A new hidden data label is added for each matched SmartObject to act as
                        // its existence marker.
                        var appSettingExistControlGuid = AddDataLabelToView(publishedDeployConfig, appSettingExistControlContent);

                        List<List<Mapping>> createMappings = new List<List<Mapping>>();
                        foreach (List<XmlValue> defaultValue in iSmartObjects[i].DefaultValues)
                        {
                            List<Mapping> createMapping = new List<Mapping>();
                            foreach (XmlValue xmlValue in defaultValue)
                            {
                                createMapping.Add(RuleHelper.CreateValueMapping(MappingTargetType.Xml, xmlValue.name, xmlValue.text));
                            }
                            // Unlike the lookup rules, each create row here carries
                            // IsDeleted=false, and the read in the first handler has no extra
                            // input.
                            createMapping.Add(RuleHelper.CreateIsDeletedMapping(false));
                            createMappings.Add(createMapping);
                        }
                        // The rule name appends " Users" to the object name, for example "viewrule
                        // Add Approve Users" for an object named "Approve".
                        Event eventRuleCreateAppSetting = AppSettingCreateViewrule("viewrule Add " + iSmartObjects[i].ObjectName + " Users", appSettingExistControlGuid, iSmartObjects[i], createMappings, publishedDeployConfig.Guid, publishedDeployConfig.Name);
                        publishedDeployConfig.Events.Add(eventRuleCreateAppSetting);
                        createHandler.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, eventRuleCreateAppSetting.DefinitionGuid));
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when at least one ReviewApproval or ReviewQuery form exists. It first adds a
        /// WorkflowForm setting for those forms to the shared AppSettings list, then builds a rule
        /// from them.
        /// </summary>
        protected void AppSettingWorkflowForms(Forms.Authoring.View publishedDeployConfig, Handler createHandler)
        {
            List<IntermediateForm> reviewApprovalForms = hn.GetFormsByType(FormType.ReviewApproval);
            List<IntermediateForm> reviewQueryForms = hn.GetFormsByType(FormType.ReviewQuery);

            if ((reviewApprovalForms.Count + reviewQueryForms.Count) > 0)
            {
                //Set up AppSetting Workflow Forms Rule
                string appSettingExistControlContent = "hidden ExistWorkflowClients Data Label";
                Control appSettingExistControl = RuleHelper.GetControl(appSettingExistControlContent, publishedDeployConfig.Controls);
                // Reuses the template's marker label when it exists. Otherwise a new one is added
                // to the view.
                Guid appSettingExistControlGuid = appSettingExistControl != null ? appSettingExistControl.Guid : AddDataLabelToView(publishedDeployConfig, appSettingExistControlContent);

                // Each approval form gets its own setting with a fresh Guid. Its value is the
                // form's system name, and the detail text requires a non-null Workflow.
                for (int i = 0; i < reviewApprovalForms.Count; i++)
                {
                    IntermediateAppSetting workflowFormAppSetting = new IntermediateAppSetting();
                    workflowFormAppSetting.Guid = Guid.NewGuid();
                    workflowFormAppSetting.Title = reviewApprovalForms[i].FriendlyName;
                    workflowFormAppSetting.Value = reviewApprovalForms[i].SystemName;
                    workflowFormAppSetting.Detail = "Form name for workflow (" + hn.Workflow.SystemName + ") client event, used in activity " + reviewApprovalForms[i].ObjectName + ".";
                    // SortBy is computed from the list size at the time of each add, so numbers
                    // run on. With 10 settings already present, the first new one gets 11 and the
                    // next gets 12.
                    workflowFormAppSetting.SortBy = hn.AppSettings.Count + 1;

                    workflowFormAppSetting.AppSettingType = AppSettingType.WorkflowForm;
                    workflowFormAppSetting.AppSettingGroup = AppSettingGroup.General;
                    hn.AppSettings.Add(workflowFormAppSetting);
                }
                // Only the first ReviewQuery form gets a setting, even when there are several.
                IntermediateForm reviewQueryForm = hn.GetFormsByType(FormType.ReviewQuery).FirstOrDefault();
                if (reviewQueryForm != null)
                {
                    IntermediateAppSetting workflowFormAppSetting = new IntermediateAppSetting();
                    workflowFormAppSetting.Guid = Guid.NewGuid();
                    workflowFormAppSetting.Title = reviewQueryForm.FriendlyName;
                    workflowFormAppSetting.Value = reviewQueryForm.SystemName;
                    workflowFormAppSetting.Detail = "Form name for workflow(" + hn.Workflow.SystemName + ")client event, used in activity " + reviewQueryForm.ObjectName + ".";
                    workflowFormAppSetting.SortBy = hn.AppSettings.Count + 1;

                    workflowFormAppSetting.AppSettingType = AppSettingType.WorkflowForm;
                    workflowFormAppSetting.AppSettingGroup = AppSettingGroup.General;
                    hn.AppSettings.Add(workflowFormAppSetting);
                }

                // This has to come after the adds above: the overload loads the first WorkflowForm
                // entry and creates all of them from the AppSettings list.
                Event eventRuleCreateAppSetting = AppSettingCreateViewrule("viewrule Add AppSetting Workflow Forms", appSettingExistControlGuid, AppSettingType.WorkflowForm, publishedDeployConfig.Guid, publishedDeployConfig.Name);
                publishedDeployConfig.Events.Add(eventRuleCreateAppSetting);
                createHandler.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, eventRuleCreateAppSetting.DefinitionGuid));
            }
        }

        /// <summary>
        /// Builds the rule that seeds the first administrator from the AdminUniqueName and
        /// AdminDisplayName variables filled by the load rule. Audit fields come from the current
        /// user and current date.
        /// </summary>
        protected void AppSettingAdmin(Forms.Authoring.View publishedDeployConfig, Handler createHandler)
        {
            Control administratorControl = RuleHelper.GetControl("hidden ExistAdministrators Data Label", publishedDeployConfig.Controls);

            IntermediateSmartObject administratorSmartObject = hn.GetSmartObjectByObjectName("Administrator");
            List<List<Mapping>> createMappings = new List<List<Mapping>>();
            createMappings.Add(new List<Mapping>()
            {
                RuleHelper.CreateBasicMapping(MappingTargetType.Xml, "UniqueName", MappingSourceType.Variable, "AdminUniqueName", new Guid()),
                RuleHelper.CreateBasicMapping(MappingTargetType.Xml, "DisplayName", MappingSourceType.Variable, "AdminDisplayName", new Guid()),
                RuleHelper.CreateValueMapping(MappingTargetType.Xml, "Description", "Administrator Added After Installation"),
                RuleHelper.CreateIsDeletedMapping(false),
                RuleHelper.CreateBasicMapping(MappingTargetType.Xml, "CreatedByDisplayName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserDisplayName.ToString(), new Guid()),
                RuleHelper.CreateBasicMapping(MappingTargetType.Xml, "CreatedByUniqueName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserFQN.ToString(), new Guid()),
                RuleHelper.CreateBasicMapping(MappingTargetType.Xml, "CreatedOn", MappingSourceType.SystemVariable, SystemVariable.CurrentDate.ToString(), new Guid()),
                RuleHelper.CreateBasicMapping(MappingTargetType.Xml, "ModifiedByDisplayName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserDisplayName.ToString(), new Guid()),
                RuleHelper.CreateBasicMapping(MappingTargetType.Xml, "ModifiedByUniqueName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserFQN.ToString(), new Guid()),
                RuleHelper.CreateBasicMapping(MappingTargetType.Xml, "ModifiedOn", MappingSourceType.SystemVariable, SystemVariable.CurrentDate.ToString(), new Guid())
            });

            // The base builder is called with a single create row, so exactly one Create call is
            // generated.
            Event eventRuleCreateAppSetting = AppSettingCreateViewrule("viewrule Add Administrator", administratorControl.Guid, administratorSmartObject, createMappings, publishedDeployConfig.Guid, publishedDeployConfig.Name);
            // Replaces the unfiltered read with a GetList of administrators where IsDeleted is
            // false, returning UniqueName into the marker. An administrator is therefore created
            // only while no non-deleted one exists.
            eventRuleCreateAppSetting.Handlers[0].Actions[0] = RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "GetList", administratorSmartObject.Guid, new List<Mapping>() { RuleHelper.CreateIsDeletedMapping(false) }, new List<Mapping>() { RuleHelper.CreateBasicMapping(MappingTargetType.Control, administratorControl.Guid.ToString(), MappingSourceType.Field, "UniqueName", new Guid()) });

            publishedDeployConfig.Events.Add(eventRuleCreateAppSetting);
            createHandler.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, eventRuleCreateAppSetting.DefinitionGuid));
        }

        /// <summary>
        /// An empty virtual hook. Overrides can add rules to createHandler, which are invoked after
        /// the workflow-step rules.
        /// </summary>
        protected virtual void AppSettingAppSpecificRules(Forms.Authoring.View publishedDeployConfig, Handler createHandler)
        {

        }

        /// <summary>
        /// Builds "viewrule Register App In Framework" with three handlers. The first reads the
        /// registered app by RegisteredAppId into two labels. The second runs when the namespace
        /// label is empty: it creates the app record and its form records. The third is an Else
        /// handler that updates the existing record.
        /// </summary>
        protected virtual void AppSettingRegisterApp(Event viewruleLoad, IntermediateForm landingForm, IntermediateForm submitForm, IntermediateForm adminForm, IntermediateForm reportForm, Forms.Authoring.View publishedDeployConfig)
        {
            Event eventRuleRegisterApp = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Register App In Framework", publishedDeployConfig.Name, publishedDeployConfig.Guid);
            publishedDeployConfig.Events.Add(eventRuleRegisterApp);

            Handler createHandler = RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, viewruleLoad);
            createHandler.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, eventRuleRegisterApp.DefinitionGuid));

            // This If handler has no condition and becomes index 0, so the Read below always runs
            // first.
            eventRuleRegisterApp.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));

            //Data Label that gets saved the Registered AppID
            string appSettingExistControlContent = "hidden AppIsRegistered Data Label";
            Control appSettingExistControl = RuleHelper.GetControl(appSettingExistControlContent, publishedDeployConfig.Controls);
            // Like the other marker labels, these two are taken from the template when present and
            // added to the view otherwise.
            Guid appSettingExistControlGuid = appSettingExistControl != null ? appSettingExistControl.Guid : AddDataLabelToView(publishedDeployConfig, appSettingExistControlContent);

            string appVersionExistControllContent = "hidden AppVersion Data Label";
            Control appVersionExistControl = RuleHelper.GetControl(appVersionExistControllContent, publishedDeployConfig.Controls);
            Guid appVersionExistControlGuid = appVersionExistControl != null ? appVersionExistControl.Guid : AddDataLabelToView(publishedDeployConfig, appVersionExistControllContent);

            // Default values for the registered-app object are kept on its intermediate
            // SmartObject and appended to its DefaultValues list.
            IntermediateSmartObject regAppSmartObject = (IntermediateSmartObject)hn.GetFrameworkObject(FrameworkType.RegisteredApplication);
            List<XmlValue> registerDefaultValue = new List<XmlValue>();
            // Fields include the app ID, a fixed sort order of 1000, "NS.App"-style namespace, the
            // name, version and description, IsDeleted/IsSystem set to "No", the type ID and the
            // category path.
            registerDefaultValue.Add(new XmlValue() { name = "ID", text = hn.RegisteredAppId.ToString() });
            registerDefaultValue.Add(new XmlValue() { name = "SortBy", text = "1000" });
            registerDefaultValue.Add(new XmlValue() { name = "App_Namespace", text = hn.NameSpace + "." + hn.SystemName });
            registerDefaultValue.Add(new XmlValue() { name = "App_Name", text = hn.DisplayName });
            registerDefaultValue.Add(new XmlValue() { name = "App_Version", text = Constants.AppVersion });
            registerDefaultValue.Add(new XmlValue() { name = "Description", text = hn.Description });
            registerDefaultValue.Add(new XmlValue() { name = "IsDeleted", text = "No" });
            registerDefaultValue.Add(new XmlValue() { name = "IsSystem", text = "No" });
            registerDefaultValue.Add(new XmlValue() { name = "AppTypeID", text = Constants.RegisteredAppTypeID.ToString() });
            registerDefaultValue.Add(new XmlValue() { name = "CategoryPath", text = hn.Category });
            regAppSmartObject.DefaultValues.Add(registerDefaultValue);

            //Based App Version
            eventRuleRegisterApp.Handlers[0].Actions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View, regAppSmartObject.Methods[CRUDL.Read], regAppSmartObject.Guid, new List<Mapping>() { RuleHelper.CreateValueMapping(MappingTargetType.Xml, "ID", hn.RegisteredAppId.ToString()) }, new List<Mapping>() { RuleHelper.CreateBasicMapping(MappingTargetType.Control, appSettingExistControlGuid.ToString(), MappingSourceType.Field, "App_Namespace", new Guid()), RuleHelper.CreateBasicMapping(MappingTargetType.Control, appVersionExistControlGuid.ToString(), MappingSourceType.Field, "App_Version", new Guid()) }));

            int ifHandlerIndex = eventRuleRegisterApp.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            // The Create branch depends only on the namespace label. An app that is already
            // registered skips it and falls through to the Else handler.
            eventRuleRegisterApp.Handlers[ifHandlerIndex].Conditions.Add(RuleHelper.IfControlNotSpecified(RuleType.View, appSettingExistControlGuid));
            List<Mapping> createMapping = new List<Mapping>();

            // The create mapping is built from the first row in DefaultValues. That is the row
            // added above only when the list started out empty.
            foreach (XmlValue xmlValue in regAppSmartObject.DefaultValues.FirstOrDefault())
            {
                createMapping.Add(RuleHelper.CreateValueMapping(MappingTargetType.Xml, xmlValue.name, xmlValue.text));
            }
            createMapping.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Xml, "CreatedOn", MappingSourceType.SystemVariable, SystemVariable.CurrentDate.ToString(), new Guid()));
            createMapping.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Xml, "CreatedByUniqueName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserFQN.ToString(), new Guid()));
            createMapping.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Xml, "CreatedByDisplayName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserDisplayName.ToString(), new Guid()));
            createMapping.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Xml, "ModifiedOn", MappingSourceType.SystemVariable, SystemVariable.CurrentDate.ToString(), new Guid()));
            createMapping.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Xml, "ModifiedByUniqueName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserFQN.ToString(), new Guid()));
            createMapping.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Xml, "ModifiedByDisplayName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserDisplayName.ToString(), new Guid()));
            eventRuleRegisterApp.Handlers[ifHandlerIndex].Actions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View, regAppSmartObject.Methods[CRUDL.Create], regAppSmartObject.Guid, createMapping, new List<Mapping>()));

            //Generate Rule to Register Dependent or main forms that do not exist
            IntermediateForm[] forms = { landingForm, submitForm, reportForm };
            for (int i = 0; i < forms.Length; i++)
            {
                if (forms[i] != null)
                    eventRuleRegisterApp.Handlers[ifHandlerIndex].Actions.Add(RegisterForm(forms[i]));
            }

            // The Else handler pairs with the If above and so runs when the app is already
            // registered.
            ifHandlerIndex = eventRuleRegisterApp.Handlers.Add(RuleHelper.NewElseHandler(RuleType.View));
            List<Mapping> updateMapping = new List<Mapping>();
            // The update keeps only the fields that may change. With the 16 create mappings (10
            // values and 6 audit fields), 6 are skipped, leaving ID, App_Name, App_Version,
            // Description, IsSystem, AppTypeID, CategoryPath and the three Modified fields, added
            // in reverse order.
            for (int i = createMapping.Count - 1; i >= 0; i--)
            {
                switch (createMapping[i].TargetID)
                {
                    case "SortBy":
                    case "App_Namespace":
                    case "CreatedOn":
                    case "CreatedByUniqueName":
                    case "CreatedByDisplayName":
                    case "IsDeleted":
                        continue;
                    default:
                        // Each kept mapping is cloned, so the Create and Update actions do not
                        // share Mapping instances.
                        updateMapping.Add(createMapping[i].Clone<Mapping>());
                        break;
                }
            }
            eventRuleRegisterApp.Handlers[ifHandlerIndex].Actions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View, regAppSmartObject.Methods[CRUDL.Update], regAppSmartObject.Guid, updateMapping, new List<Mapping>()));
        }

        /// <summary>
        /// Builds one Create action for a registered-app form record. The record gets a fresh
        /// random ID on each call, so registering the same form twice produces two records with
        /// different IDs.
        /// </summary>
        protected Action RegisterForm(IntermediateForm iForm)
        {
            IntermediateSmartObject regAppFormSmartObject = (IntermediateSmartObject)hn.GetFrameworkObject(FrameworkType.RegisteredApplicationForm);
            List<XmlValue> regAppFormDefaultValue = new List<XmlValue>();
            regAppFormDefaultValue.Add(new XmlValue() { name = "ID", text = Guid.NewGuid().ToString() });
            regAppFormDefaultValue.Add(new XmlValue() { name = "RegisteredAppId", text = hn.RegisteredAppId.ToString() });
            regAppFormDefaultValue.Add(new XmlValue() { name = "SystemName", text = iForm.SystemName });
            regAppFormDefaultValue.Add(new XmlValue() { name = "DisplayName", text = iForm.FriendlyName });
            // The form-type ID comes from the intermediate form, and both SystemName and
            // FormNameOrURL hold the form's system name.
            regAppFormDefaultValue.Add(new XmlValue() { name = "FormTypeID", text = iForm.RegisteredFormTypeId.ToString() });
            regAppFormDefaultValue.Add(new XmlValue() { name = "FormNameOrURL", text = iForm.SystemName });
            regAppFormDefaultValue.Add(new XmlValue() { name = "IsFullURL", text = "false" });
            regAppFormDefaultValue.Add(new XmlValue() { name = "IsDeleted", text = "false" });
            // The row is also appended to the form SmartObject's shared DefaultValues list, one
            // row per call.
            regAppFormSmartObject.DefaultValues.Add(regAppFormDefaultValue);

            List<Mapping> createMapping = new List<Mapping>();
            createMapping.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Xml, "CreatedOn", MappingSourceType.SystemVariable, SystemVariable.CurrentDate.ToString(), new Guid()));
            createMapping.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Xml, "CreatedByUniqueName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserFQN.ToString(), new Guid()));
            createMapping.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Xml, "CreatedByDisplayName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserDisplayName.ToString(), new Guid()));
            createMapping.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Xml, "ModifiedOn", MappingSourceType.SystemVariable, SystemVariable.CurrentDate.ToString(), new Guid()));
            createMapping.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Xml, "ModifiedByUniqueName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserFQN.ToString(), new Guid()));
            createMapping.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Xml, "ModifiedByDisplayName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserDisplayName.ToString(), new Guid()));

            // The audit mappings go in first, followed by one literal mapping per field of the row
            // built above.
            foreach (XmlValue value in regAppFormDefaultValue)
            {
                createMapping.Add(RuleHelper.CreateValueMapping(MappingTargetType.Xml, value.name, value.text));
            }
            //Add Form
            return RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "Create", regAppFormSmartObject.Guid, createMapping, new List<Mapping>());
        }

        /// <summary>
        /// Queries the server during generation for the link-style and target-type IDs. It then
        /// stores three rows on the workspace-link SmartObject's DefaultValues, read back by index
        /// 0, 1 and 2, and builds a rule that adds the app's workspace link under its header when
        /// no link exists there yet.
        /// </summary>
        protected virtual void AppSettingRegisterWorkspace(Event viewruleLoad, Forms.Authoring.View publishedDeployConfig)
        {
            IntermediateSmartObject regAppFormWorkspaceSchemeSmartObject = (IntermediateSmartObject)hn.GetFrameworkObject(FrameworkType.WorkspaceNavigationScheme);

            //Styles
            //LinkStyleHeader
            string linkStyleHeaderGuid = "43f89e75-20db-4703-bc0d-7d52fb8c251a";
            //Find LinkStyleHeader
            IntermediateSmartObject regAppFormWorkspaceLinkStyleSmartObject = (IntermediateSmartObject)hn.GetFrameworkObject(FrameworkType.WorkspaceNavigationLinkStyle);
            // A SmartObject client instance runs a List filtered by Name. The using block disposes
            // it after both queries.
            using (SmartObject titleStyleSmartObjectObj = ConnectionSettings.SmartObjectClientServer.GetSmartObject(regAppFormWorkspaceLinkStyleSmartObject.SystemName))
            {
                titleStyleSmartObjectObj.MethodToExecute = regAppFormWorkspaceLinkStyleSmartObject.Methods[CRUDL.List];
                titleStyleSmartObjectObj.Properties["Name"].Value = "Link";
                // The first list result's ID replaces the initial string in linkStyleHeaderGuid.
                // If no row matches, FirstOrDefault returns null and reading Properties throws.
                linkStyleHeaderGuid = ConnectionSettings.SmartObjectClientServer.ExecuteList(titleStyleSmartObjectObj).SmartObjectsList.Cast<SmartObject>().FirstOrDefault().Properties["ID"].Value;
                // Property values are cleared so that the second query filters by the new Name
                // alone.
                titleStyleSmartObjectObj.ClearPropertyValues();
                titleStyleSmartObjectObj.Properties["Name"].Value = "Header";
                string linkStyleLinkGuid = ConnectionSettings.SmartObjectClientServer.ExecuteList(titleStyleSmartObjectObj).SmartObjectsList.Cast<SmartObject>().FirstOrDefault().Properties["ID"].Value;
            }

            //TargetTypeGuid
            string targetTypeGuid = "7e271e5c-1bbf-4c82-b84c-2aa09d579d60";
            //Find SmartObject
            IntermediateSmartObject regAppFormWorkspaceTargetTypeSmartObject = (IntermediateSmartObject)hn.GetFrameworkObject(FrameworkType.WorkspaceNavigationTargetType);
            using (SmartObject titleStyleSmartObjectObj = ConnectionSettings.SmartObjectClientServer.GetSmartObject(regAppFormWorkspaceTargetTypeSmartObject.SystemName))
            {
                titleStyleSmartObjectObj.MethodToExecute = regAppFormWorkspaceTargetTypeSmartObject.Methods[CRUDL.List];
                titleStyleSmartObjectObj.Properties["Name"].Value = "Form";
                // The ID of the "Form" target type replaces the initial string. This query also
                // needs at least one matching row.
                targetTypeGuid = ConnectionSettings.SmartObjectClientServer.ExecuteList(titleStyleSmartObjectObj).SmartObjectsList.Cast<SmartObject>().FirstOrDefault().Properties["ID"].Value;
            }

            IntermediateSmartObject regAppFormWorkspaceLinkSmartObject = (IntermediateSmartObject)hn.GetFrameworkObject(FrameworkType.WorkspaceNavigationLink);

            string schemeId = hn.WorkspaceSchemeId.ToString();
            string headerGuid = hn.WorkspaceHeaderId.ToString();
            string headerName = hn.WorkspaceHeaderName;

            List<XmlValue> regAppFormDefaultValue = new List<XmlValue>();
            regAppFormDefaultValue.Add(new XmlValue() { name = "SchemeID", text = schemeId });
            regAppFormDefaultValue.Add(new XmlValue() { name = "HeaderName", text = headerName });
            regAppFormDefaultValue.Add(new XmlValue() { name = "LinkName", text = hn.DisplayName });
            // Row 0 (scheme, header name and link name) is the input for the ExistsInHeader check
            // below.
            regAppFormWorkspaceLinkSmartObject.DefaultValues.Add(regAppFormDefaultValue);

            regAppFormDefaultValue = new List<XmlValue>();
            regAppFormDefaultValue.Add(new XmlValue() { name = "ID", text = headerGuid });
            regAppFormDefaultValue.Add(new XmlValue() { name = "IsVisible", text = "Yes" });
            // Row 1 (header ID and IsVisible "Yes") is the input for SetVisible.
            regAppFormWorkspaceLinkSmartObject.DefaultValues.Add(regAppFormDefaultValue);
            // The link points at the form found by LandingFormId, whose system name becomes the
            // link's TargetPath.
            IntermediateForm landingForm = hn.GetForm(hn.LandingFormId);
            regAppFormDefaultValue = new List<XmlValue>();
            regAppFormDefaultValue.Add(new XmlValue() { name = "ID", text = Guid.NewGuid().ToString() });
            regAppFormDefaultValue.Add(new XmlValue() { name = "SchemeID", text = schemeId });
            regAppFormDefaultValue.Add(new XmlValue() { name = "Name", text = hn.DisplayName });
            regAppFormDefaultValue.Add(new XmlValue() { name = "Description", text = hn.DisplayName });
            regAppFormDefaultValue.Add(new XmlValue() { name = "Tooltip", text = hn.DisplayName });
            regAppFormDefaultValue.Add(new XmlValue() { name = "StyleID", text = linkStyleHeaderGuid });
            regAppFormDefaultValue.Add(new XmlValue() { name = "IsVisible", text = "Yes" });
            regAppFormDefaultValue.Add(new XmlValue() { name = "Icon", text = "<image><name>scnull</name><content>scnull</content></image>" });
            regAppFormDefaultValue.Add(new XmlValue() { name = "TargetTypeID", text = targetTypeGuid });
            regAppFormDefaultValue.Add(new XmlValue() { name = "TargetPath", text = landingForm.SystemName });
            regAppFormDefaultValue.Add(new XmlValue() { name = "ForceRefresh", text = "Yes" });
            regAppFormDefaultValue.Add(new XmlValue() { name = "HeaderID", text = headerGuid });
            regAppFormDefaultValue.Add(new XmlValue() { name = "HeaderName", text = headerName });

            // Row 2 holds the full link record. Lines below read it as DefaultValues[2], which is
            // correct only if this SmartObject's DefaultValues list started out empty.
            regAppFormWorkspaceLinkSmartObject.DefaultValues.Add(regAppFormDefaultValue);

            //Add Header Name Guid Control Holder
            Control headerNameGuidControll = ControlCreator.CreateDataLabel("hidden HeaderName Data Label", false);
            publishedDeployConfig.Controls.Add(headerNameGuidControll);
            // A new hidden label receives the LinkExists result that decides whether the link is
            // created.
            ControlCreator.AddControlToGrid(1, 0, headerNameGuidControll, GetBodyGridLayout(publishedDeployConfig.Canvas));

            Event eventRuleRegisterApp = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Add Apps Workspace Application Link", publishedDeployConfig.Name, publishedDeployConfig.Guid);
            publishedDeployConfig.Events.Add(eventRuleRegisterApp);

            //Attach to Load Rule 
            Handler createHandler = RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, viewruleLoad);
            createHandler.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, eventRuleRegisterApp.DefinitionGuid));

            // The first If handler has no condition and only runs the existence check.
            int ifHandlerIndex = eventRuleRegisterApp.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));



            List<Mapping> checkHeaderExistsMapping = new List<Mapping>();

            //Header
            foreach (XmlValue xmlValue in regAppFormWorkspaceLinkSmartObject.DefaultValues[0])
            {
                checkHeaderExistsMapping.Add(RuleHelper.CreateValueMapping(MappingTargetType.Xml, xmlValue.name, xmlValue.text));
            }

            // Calls the SmartObject's "ExistsInHeader" method with row 0 and writes its LinkExists
            // output into the hidden label.
            eventRuleRegisterApp.Handlers[ifHandlerIndex].Actions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "ExistsInHeader", regAppFormWorkspaceLinkSmartObject.Guid, checkHeaderExistsMapping, new List<Mapping>() { RuleHelper.CreateBasicMapping(MappingTargetType.Control, headerNameGuidControll.Guid.ToString(), MappingSourceType.Field, "LinkExists", new Guid()) }));

            //If Conidition to check if a Link exist if not exists that will add to header
            ifHandlerIndex = eventRuleRegisterApp.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            // The second handler runs only when the label holds the literal text "false". Any
            // other value, including an empty label, skips the create.
            eventRuleRegisterApp.Handlers[ifHandlerIndex].Conditions.Add(RuleHelper.IfControlHasSpecificValue(RuleType.View, headerNameGuidControll.Guid, "false"));
            List<Mapping> createAppLinkHeaderMapping = new List<Mapping>();
            foreach (XmlValue xmlValue in regAppFormWorkspaceLinkSmartObject.DefaultValues[1])
            {
                createAppLinkHeaderMapping.Add(RuleHelper.CreateValueMapping(MappingTargetType.Xml, xmlValue.name, xmlValue.text));
            }

            List<Mapping> createAppLinkMapping = new List<Mapping>();
            foreach (XmlValue xmlValue in regAppFormWorkspaceLinkSmartObject.DefaultValues[2])
            {
                createAppLinkMapping.Add(RuleHelper.CreateValueMapping(MappingTargetType.Xml, xmlValue.name, xmlValue.text));
            }

            // The header is made visible first, then the link record is created from row 2, in
            // that order within the same handler.
            eventRuleRegisterApp.Handlers[ifHandlerIndex].Actions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "SetVisible", regAppFormWorkspaceLinkSmartObject.Guid, createAppLinkHeaderMapping, new List<Mapping>()));
            eventRuleRegisterApp.Handlers[ifHandlerIndex].Actions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View, regAppFormWorkspaceLinkSmartObject.Methods[CRUDL.Create], regAppFormWorkspaceLinkSmartObject.Guid, createAppLinkMapping, new List<Mapping>()));
        }

        /// <summary>
        /// Builds a concatenation of an environment field and "/Form.aspx?_name=" plus the redirect
        /// form's system name. If the field holds B and the form is "NS.App.Redirect", the result
        /// is "B/Form.aspx?_name=NS.App.Redirect".
        /// </summary>
        protected ControlExpression ExpressionResponseFormLink()
        {
            FunctionExpression ConcatHyperLink = new FunctionExpression("Concatenate");
            ConcatHyperLink.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.EnvironmentField, _appCreator.GetEnvironmentField(Constants.smartFormsRuntimeSSLTypeId).FieldId.ToString(), ExpressionType.Property));
            // A redirect form must exist, otherwise FirstOrDefault returns null here.
            // AppSettingAppCentric calls this only after checking that one exists.
            ConcatHyperLink.Parameters.Add(RuleHelper.StringValueExpression("/Form.aspx?_name=" + hn.GetFormsByType(FormType.Redirect).FirstOrDefault().SystemName));
            // The caller adds the returned ControlExpression to the view and maps the setting's
            // value to its Guid.
            return new ControlExpression("Non-Hperlink Response Form Link", ConcatHyperLink);
        }
    }
}
