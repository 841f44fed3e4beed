/*
 * Builds and then wires up the survey Submit form for a generated app. Create generates the form
 * definition from a template that includes the submit action bar, places the Header view on a tab,
 * adds two hidden data labels, and binds an expression that builds an HTML invite anchor. Update
 * runs later and reloads the stored definition from the forms manager by FormDefinition.Guid, so
 * the form must be retrievable under that Guid by then. It then adds load, close, validation,
 * submit, workflow and notification rules. Update finds the hidden labels by the exact names
 * Create gives them, so those names must stay in step.
 */
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.Resources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.AppForm
{
    /// <summary>
    /// Form generator for the survey Submit step. It builds on FormBase's shared fields (_iApp,
    /// _appCreator, FormDefinition) and its helper methods.
    /// </summary>
    internal class Submit : FormBase
    {
        /// <summary>
        /// Used as the tab title in Create and as the validation-group title in Update. The same
        /// text therefore labels both the view's tab and its validation messages.
        /// </summary>
        private string _headerTitle = "Survey Detail";
        internal Submit(AppCreator appCreator) : base(appCreator)
        {
            // The registered form type is set at construction, so it is already in place when
            // Create or Update runs.
            _iForm.RegisteredFormTypeId = Constants.FormTypeIdSubmit;
        }

        public override void Create()
        {
            //Form
            string name = _iApp.DisplayName + " Submit Form";
            // FirstOrDefault yields null when the app has no survey-owner component. That value
            // goes unchanged into AddRelativeParameters and StoreDetails.
            var appowner = _iApp.AppComponents.FirstOrDefault(ac => ac.AppComponentType == AppComponentType.AppSurveyOwner);
            // Only the Guid of this action-bar framework object is used. It is passed to Generate
            // with the ".Form.Submit" template key.
            var actionBarIntermediateObj = _iApp.GetFrameworkObject(FrameworkType.ActionBarSubmit);

            FormDefinition = Generate(".Form.Submit", name, new[] { actionBarIntermediateObj.Guid });

            // Adds a string form parameter named ApplicationTypeID to the generated definition.
            AddParameter(FormDefinition, "ApplicationTypeID", ParameterDataType.String);

            // Update fetches this same ItemStandard "Header" view again as submitView and looks up
            // its controls, fields and rules by name.
            var headerView = _iApp.GetView(ViewSubType.ItemStandard, "Header");

            // The returned Guid identifies this view's placement on the form. The invite-link
            // expression below uses it to scope the ApplicationReference field to this instance.
            Guid validPanelGuid = AddViewToFormTab(_headerTitle, true, true, 1, headerView.Guid, FormDefinition.Panels[0], FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);

            // A 4x1 grid named "hidden SaveState" goes into the first panel's areas. Only cells
            // (0,0) and (1,0) are filled below.
            GridLayout gl = ControlCreator.CreateGridControl("hidden SaveState", 4, 1, FormDefinition.Controls, FormDefinition.Panels[0].Areas);

            var lblInviteLink = ControlCreator.CreateDataLabel("hidden InviteLink Data Label");
            // Each label must also be in FormDefinition.Controls, because Update finds it there by
            // name through RuleHelper.GetControl.
            FormDefinition.Controls.Add(lblInviteLink);
            ControlCreator.AddControlToGrid(0, 0, lblInviteLink, gl);

            // At load, Update fills this label with the value of the "Response Form Link" app
            // setting. The invite anchor reads it from here.
            var lblFormLink = ControlCreator.CreateDataLabel("hidden ResponseForm Data Label");
            FormDefinition.Controls.Add(lblFormLink);
            ControlCreator.AddControlToGrid(1, 0, lblFormLink, gl);

            // Concatenates seven parts into an anchor. For example, if the response-form label
            // holds F, the query-string InstanceID is 42 and the header reference is R7, the
            // result is <a href="F&InstanceID=42&SurveyUniqueRef=R7">Survey Response</a>.
            var functionExp = new FunctionExpression("Concatenate");
            functionExp.Parameters.Add(RuleHelper.StringValueExpression(@"<a href="""));
            functionExp.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.FormData, ExpressionType.String, lblFormLink.Guid.ToString(), lblFormLink.Name, lblFormLink.Name));
            functionExp.Parameters.Add(RuleHelper.StringValueExpression(@"&InstanceID="));
            // InstanceID comes from the page query string, not from view data.
            functionExp.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.QueryString, "InstanceID", ExpressionType.String));
            functionExp.Parameters.Add(RuleHelper.StringValueExpression(@"&SurveyUniqueRef="));
            functionExp.Parameters.Add(RuleHelper.FormViewPropertyExpression(new PropertyExpression(PropertyExpressionSourceType.View, headerView.FieldDefinitionIds["ApplicationReference"].ToString(), ExpressionType.String), validPanelGuid));
            functionExp.Parameters.Add(RuleHelper.StringValueExpression(@""">Survey Response</a>"));

            // The expression is registered on the form and bound to the invite label in two ways:
            // as its Expression object and as a ControlExpression property holding the
            // expression's Guid.
            var controlExpMsg = new ControlExpression("Build Invite Link", functionExp);
            FormDefinition.Expressions.Add(controlExpMsg);
            lblInviteLink.Expression = controlExpMsg;
            lblInviteLink.Properties.Add("ControlExpression", controlExpMsg.Guid);

            // Passes the owner component and header view to the shared base routine. The owner may
            // be null, as noted above.
            AddRelativeParameters(FormDefinition, appowner, headerView, true);

            // Records the form as a Submit form for the header view's object, under the
            // Forms/Owner category.
            StoreDetails(FormType.Submit, headerView.ObjectName, _iApp.FormatCategory(CategoryType.Forms, CategoryType.Owner), appowner);
        }

        public override void Update()
        {
            //Need the View which is associated to the SmartObject of the AppComponent for this form type
            IntermediateView submitView = _iApp.GetView(ViewSubType.ItemStandard, "Header");

            // Get the form we created using the OOB API.
            FormDefinition = new Form(ConnectionSettings.FormsManager.GetFormDefinition(FormDefinition.Guid));
            // Writes the XML of the freshly fetched definition to the debug log before any rules
            // are added.
            _appCreator.DebugOutput.WriteStringToDebugLog(Debugging.ArtifactType.Artefact_Form, FormDefinition.ToXml(), Debugging.DebugOutput.GetCurrentMethod(), FormDefinition.Name, Debugging.DebugOutput.GetLineNumber());

            // The close rule sends the user back to the app's landing form.
            AddFormruleClose(RuleHelper.NavigateToForm(RuleType.Form, _iApp.LandingFormId), FormDefinition);

            // Later steps append actions to loadEvent.Handlers[0], so this call must return an
            // event with at least one handler.
            Event loadEvent = FormruleLoadWithFramework(FormType.Submit, false, FormDefinition);
            Tuple<string, string> titles = Constants.GetAppSettingText(FormType.Submit, _iApp.DisplayName, "Submit");
            StoreFormTitleDetail(titles.Item1, titles.Item2, "Submit", FormDefinition.Name, loadEvent);

            //Get the internal ActionBar intermediateView
            IntermediateView actionBar = GetActionBar(FormDefinition.Panels[0].Areas);

            //Get Ids for the different areas
            Guid actionBarContainerGuid = (GetAreaItem(FormDefinition.Panels[0].Areas, actionBar.Guid)).Guid;
            // The area-item Guids locate the action bar, form footer and Header view within the
            // first panel. The rules below use them as instance targets.
            Guid formFooterAreaId = (GetAreaItem(FormDefinition.Panels[0].Areas, _iApp.GetFrameworkObject(FrameworkType.FormFooter).Guid)).Guid;
            Guid wrapAreaId = (GetAreaItem(FormDefinition.Panels[0].Areas, submitView.Guid)).Guid;

            //Add additional bits to Formrule:Load
            loadEvent.Handlers[0].Actions.Add(RuleHelper.ShowOrHideControl(actionBar.Guid, true, actionBar.ControlDefinitionIds["Submit Button"], actionBarContainerGuid));
            loadEvent.Handlers[0].Actions.Add(RuleHelper.ShowOrHideControl(RuleType.Form, RuleType.View, submitView.Guid, false, submitView.ControlDefinitionIds["Extended Check Box"], wrapAreaId));
            loadEvent.Handlers[0].Actions.Add(RuleHelper.ShowOrHideControl(RuleType.Form, RuleType.View, submitView.Guid, false, submitView.ControlDefinitionIds["Extended Label"], wrapAreaId));

            // The view's ActiveFrom Calendar gets a default value of "now" through a value-path
            // mapping on the calendar's DefaultValue. It is targeted at the view instance
            // wrapAreaId.
            const MappingTargetType defVal = MappingTargetType.DefaultValue;
            const string calId = "Calendar";

            var sourceMapprStartDate = RuleHelper.CreateValuePathMapping(defVal, "DefaultValue", calId, submitView.ControlDefinitionIds["ActiveFrom Calendar"].ToString(), "now");
            sourceMapprStartDate.TargetInstanceGuid = wrapAreaId;

            loadEvent.Handlers[0].Actions.Add(RuleHelper.SetControlProperties(submitView.Guid, submitView.ControlDefinitionIds["ActiveFrom Calendar"], new List<Mapping> { sourceMapprStartDate }, wrapAreaId));

            IntermediateSmartObject appSetting = _iApp.GetSmartObjectByType(AppComponentType.AppSetting);
            // Loads the app-setting SmartObject record whose ID matches the setting titled
            // "Response Form Link". Its Value goes into the hidden ResponseForm label that the
            // invite anchor reads. A setting with that title must exist, because FirstOrDefault
            // would return null and .Guid would then throw.
            loadEvent.Handlers[0].Actions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.Form, "Load", appSetting.Guid, new List<Mapping>{RuleHelper.CreateValueMapping(MappingTargetType.PropertyData, appSetting.IDColumn, _iApp.AppSettings.FirstOrDefault(s=> s.Title == "Response Form Link" ).Guid.ToString())},
                new List<Mapping>{ RuleHelper.CreateBasicMapping(MappingTargetType.SubmitValueForLastSubmit, RuleHelper.GetControl("hidden ResponseForm Data Label", FormDefinition.Controls).Guid.ToString(), MappingSourceType.String, "Value")}));

            //Change Submit Button Text
            var sourceMapping = RuleHelper.CreateValueMapping(MappingTargetType.DefaultValue, "Text", actionBarContainerGuid, "Invite Users");
            // The mapping's target path is the Submit button's control ID, so the "Invite Users"
            // text replaces that button's caption. The action goes on the last handler without
            // conditions, creating one if none exists.
            sourceMapping.TargetPath = actionBar.ControlDefinitionIds["Submit Button"].ToString();
            RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, loadEvent).Actions.Add(RuleHelper.SetControlProperties(actionBar.Guid, actionBar.ControlDefinitionIds["Submit Button"], new List<Mapping> { sourceMapping }, actionBarContainerGuid));

            //Validation
            var validatefrm = RuleHelper.NewUnboundRule(RuleType.Form, "formrule Validate " + submitView.FriendlyName, FormDefinition.Name, FormDefinition.Guid);
            FormDefinition.Events.Add(validatefrm);
            this.CreateValidationGroupActionHandlers(validatefrm.Handlers, FormDefinition.Guid, _headerTitle, submitView.GetValidationGroup(wrapAreaId, true), FormDefinition.ValidationGroups, formFooterAreaId);
            validatefrm.Handlers.Add(this.ValidateSurveyDatesHandler(this._headerTitle, submitView, wrapAreaId, formFooterAreaId));

            // The standard validate-for-save rule is reused, with its name and friendly name
            // changed to "formrule Validate For Submit".
            var validateFormOnSubmit = AddFormruleValidateForSave(FormDefinition.Guid, FormDefinition.Name, formFooterAreaId);
            RuleHelper.OverwriteProperty("RuleName", "formrule Validate For Submit", validateFormOnSubmit.Properties);
            RuleHelper.OverwriteProperty("RuleFriendlyName", "formrule Validate For Submit", validateFormOnSubmit.Properties);
            FormDefinition.Events.Add(validateFormOnSubmit);

            // The last handler of that rule runs the validate rule above. For example, with three
            // handlers the action goes on index 2.
            var linkHandlerIndex = (validateFormOnSubmit.Handlers.Count) - 1;
            validateFormOnSubmit.Handlers[linkHandlerIndex].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, validatefrm.DefinitionGuid));

            //Submit
            var submitfrm = AddFormruleWithFooterValidation("formrule Submit", "Submit", FormDefinition.Guid, FormDefinition.Name, formFooterAreaId, validateFormOnSubmit.DefinitionGuid);
            FormDefinition.Events.Add(submitfrm);

            // The action bar's default Submit-click rule is disabled, and its first handler is
            // redirected to run the submit rule instead.
            DisableDefaultActionBarRules("When Submit Button is Clicked", FormDefinition.Events, actionBar.Guid).Handlers[0].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, submitfrm.DefinitionGuid));

            //Cleanup
            submitfrm.Handlers[1].Actions.Add(RuleHelper.EnableDisableControl(actionBar.Guid, actionBar.ControlDefinitionIds["Cancel Button"], false, actionBarContainerGuid));
            submitfrm.Handlers[1].Actions.Add(RuleHelper.EnableDisableControl(actionBar.Guid, actionBar.ControlDefinitionIds["Save Button"], false, actionBarContainerGuid));
            submitfrm.Handlers[1].Actions.Add(RuleHelper.EnableDisableControl(actionBar.Guid, actionBar.ControlDefinitionIds["Submit Button"], false, actionBarContainerGuid));

            // Marks the record as a new, open, submitted survey. IsDeleted is set to "No" only
            // when deletes are not physical.
            var stageValueMap = new Dictionary<string, string> { { "Stage", "New Submission" }, { "State", "Open" }, { "IsSubmitted", "Yes" } };
            if (_iApp.IsDeletePhysical == false)
            {
                stageValueMap.Add("IsDeleted", "No");
            }
            submitfrm.Handlers[1].Actions.Add(MapPrimaryStatusFields(stageValueMap, FormDefinition.Guid, wrapAreaId, submitView.FieldDefinitionIds));

            // Runs the Header view's own save rule on its placed instance. After that, post-save
            // mappings move the new instance ID onto the form.
            submitfrm.Handlers[1].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, submitView.EventDefinitionIds["viewrule Save"], GetAreaItem(FormDefinition.Panels[0].Areas, submitView.Guid).Guid));
            submitfrm.Handlers[1].Actions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, PostSaveInstanceIDMappings(FormDefinition.Panels, wrapAreaId)));

            //Start Workflow
            if (_iApp.Workflow != null)
            {
                // The workflow starts only if the app has one. Its instance ID comes from the
                // query string and its folio from the ApplicationReference field.
                var startWorflrw = RuleHelper.StartWorkflow(RuleType.Form, _iApp.Workflow.ProcessName);
                startWorflrw.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.InstanceID, "InstanceID", MappingSourceType.QueryString, "InstanceID", wrapAreaId));
                startWorflrw.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.FolioFromGeneratedRefenceNumber, "Folio", MappingSourceType.FieldData, submitView.FieldDefinitionIds["ApplicationReference"].ToString(), wrapAreaId));
                submitfrm.Handlers[1].Actions.Add(startWorflrw);
            }

            // Invite Detail
            FunctionExpression msgBuilder = new FunctionExpression("Concatenate");
            // If the Description control is not blank, the message starts with the description
            // followed by "<br><br>"; otherwise the If yields the null string value.
            FunctionExpression detailRule = new FunctionExpression("If");
            msgBuilder.Parameters.Add(detailRule);
            detailRule.Parameters.Add(new IsNotBlank(RuleHelper.FormViewPropertyExpression(new PropertyExpression(PropertyExpressionSourceType.FormData, submitView.ControlDefinitionIds["Description"].ToString(), ExpressionType.String), wrapAreaId)));

            ValueExpression desiredResult = new ValueExpression();
            desiredResult.Items.Add(RuleHelper.FormViewPropertyExpression(new PropertyExpression(PropertyExpressionSourceType.FormData, submitView.ControlDefinitionIds["Description"].ToString(), ExpressionType.String), wrapAreaId));
            desiredResult.Items.Add(RuleHelper.StringValueExpression("<br><br>"));
            detailRule.Parameters.Add(RuleHelper.ReflectValueExpression(desiredResult));
            detailRule.Parameters.Add(RuleHelper.StringValueExpression(null));

            //Invitation Link
            msgBuilder.Parameters.Add(RuleHelper.StringValueExpression(Resources.Messages.Form_Submit_LinkText));
            // Reads the anchor that Create's "Build Invite Link" expression stores on the hidden
            // invite label.
            msgBuilder.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.FormData, RuleHelper.GetControl("hidden InviteLink Data Label", FormDefinition.Controls).Guid.ToString(), ExpressionType.String));
            msgBuilder.Parameters.Add(RuleHelper.StringValueExpression("<br><br>For reference and queries:<br>"));

            ValueExpression refferenced = new ValueExpression();
            refferenced.Items.Add(RuleHelper.StringValueExpression("Survey Name: <i>"));
            refferenced.Items.Add(RuleHelper.FormViewPropertyExpression(new PropertyExpression(PropertyExpressionSourceType.FormData, submitView.ControlDefinitionIds["Title"].ToString(), ExpressionType.String), wrapAreaId));
            refferenced.Items.Add(RuleHelper.StringValueExpression("</i><br>"));
            msgBuilder.Parameters.Add(RuleHelper.ReflectValueExpression(refferenced));

            ValueExpression refferenced1 = new ValueExpression();
            refferenced1.Items.Add(RuleHelper.StringValueExpression("Survey Unique Reference: <i>"));
            refferenced1.Items.Add(RuleHelper.FormViewPropertyExpression(new PropertyExpression(PropertyExpressionSourceType.FormData, submitView.ControlDefinitionIds["hidden Formatted ReferenceID Data Label"].ToString(), ExpressionType.String), wrapAreaId));
            refferenced1.Items.Add(RuleHelper.StringValueExpression("</i><br>"));
            msgBuilder.Parameters.Add(RuleHelper.ReflectValueExpression(refferenced1));

            // This expression is added to the form but bound to no control. The notification body
            // refers to it only by its Guid.
            var controlExpMsg = new ControlExpression("Invite Detail", msgBuilder);
            FormDefinition.Expressions.Add(controlExpMsg);

            // The notification subject comes from the view's Title control, and the body from the
            // Invite Detail expression.
            string notificationSubjectXml = RuleHelper.SourceMappingToXml(MappingSourceType.View, submitView.ControlDefinitionIds["Title"].ToString(), wrapAreaId);
            string notificationBodyXml = RuleHelper.SourceMappingToXml(MappingSourceType.Expression, controlExpMsg.Guid.ToString());

            var notificationMsgPage = RuleHelper.NavigateToForm(RuleType.Form, _iApp.GetFrameworkObject(FrameworkType.NotificationMessageDetail).Guid);
            // The navigation is added to the handler before its parameters are filled in. The
            // parameters still land on the same action object.
            submitfrm.Handlers[1].Actions.Add(notificationMsgPage);
            notificationMsgPage.Parameters.Add(RuleHelper.CreateRawValueMapping(MappingTargetType.NavigateProperty, "NotificationSubject", notificationSubjectXml));
            notificationMsgPage.Parameters.Add(RuleHelper.CreateRawValueMapping(MappingTargetType.NavigateProperty, "NotificationDetail", notificationBodyXml));
            notificationMsgPage.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.NavigateProperty, "FormTitle", "Invite Participants"));
            notificationMsgPage.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.NavigateProperty, "FormDetail", "Invite Survey Participants"));
            // After the message page, the user is returned to the landing form, identified by its
            // system name.
            notificationMsgPage.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.NavigateProperty, "ReturnToForm", _iApp.GetForm(_iApp.LandingFormId).SystemName));
            notificationMsgPage.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.NavigateProperty, "RegisteredAppID", _iApp.RegisteredAppId.ToString()));
        }
    }
}
