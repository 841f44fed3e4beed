/*
 * Generates the survey review/approval form used by the app's workflow. The constructor fills the
 * form's metadata and registers it with the workflow component. Create lays out the review action
 * bar with a survey detail tab and a delete tab. It then chains rules: validate-for-save runs the
 * Types validation, and validate-for-submit runs the decision validation. Save and Submit rules
 * are gated by these and wired to the action bar buttons. Submit disables the buttons, saves the
 * responses, optionally runs the decision view rule, and closes the browser window. Rules are
 * created before anything refers to their DefinitionGuid.
 */
#region Dependencies
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.EventOutcomes;
using SourceCode.Forms.Authoring.Properties;
using SourceCode.Framework;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using FormBase = SourceCode.SmartObjects.Services.AppWizard.Generation.Base.FormBase;
#endregion

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.AppForm
{
    internal class Review : FormBase
    {
        internal Review(AppCreator appCreator) : base(appCreator)
        {
            // The metadata is set at construction, so it is ready before Create reads SystemName,
            // FriendlyName, FormType and ObjectName.
            _iForm.Category = _iApp.FormatCategory(CategoryType.Forms, CategoryType.Owner);
            _iForm.FormType = FormType.ReviewApproval;
            _iForm.ObjectName = "Review";
            // SystemName is derived from ObjectName, so ObjectName must be assigned first.
            _iForm.SystemName = IntermediateForm.FormatSystemName(_iApp, _iForm.ObjectName);
            // For a display name "Survey" this gives "Survey Review Form".
            _iForm.FriendlyName = _iApp.DisplayName + " " + _iForm.ObjectName + " Form";
            _iForm.ClassType = GetType();

            // The form is registered with the workflow component as soon as it is constructed, not
            // when Create runs.
            _iApp.GetAppComponent(AppComponentType.AppWorkflow).IntermediateForms.Add(_iForm);
        }

        public override void Create()
        {
            var actionbarreview = (IntermediateView)_iApp.GetFrameworkObject(FrameworkType.ActionBarReview);
            // Only the action bar is placed at generation time; the two views are added as tabs
            // below.
            FormDefinition = Generate(_iForm.SystemName, _iForm.FriendlyName, new[] { actionbarreview.Guid }, false);

            var responsesView = _iApp.GetView(ViewSubType.ItemStandardReadOnly, "HeaderReviewSpecific");
            var deleteView = _iApp.GetView(ViewSubType.ItemDelete, "ParticipantSurveyInstanceDelete");

            const string displayName = "Survey Detail";
            // The returned area guid identifies the responses view's area for validation groups
            // and the Save rule's view save.
            var standardareaguid = AddViewToFormTab(displayName, true, true, 1, responsesView.Guid, FormDefinition.Panels[0], FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);

            AddViewToFormTab("Delete", false, false, 1, deleteView.Guid, FormDefinition.Panels[0], FormDefinition.Guid,
                FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);

            var footerarea = GetAreaItem(FormDefinition.Panels[0].Areas, _iApp.GetFrameworkObject(FrameworkType.FormFooter).Guid).Guid;

            // Submit ends by running this rule, so closing the window is the last step of a
            // submit.
            var formruleClose = AddFormruleClose(RuleHelper.CloseTheBrowserWindow(RuleType.Form), FormDefinition);
            var formruleLoad = FormruleLoadWithFramework(FormType.ReviewApproval, false, FormDefinition);

            var decisionAreaguid = GetAreaItem(FormDefinition.Panels[0].Areas, actionbarreview.Guid).Guid;

            // The rule name embeds the view's friendly name; "Header" gives "formrule Validate
            // Header Required".
            var viewruleValidateRequired = RuleHelper.NewUnboundRule(RuleType.Form, "formrule Validate " + responsesView.FriendlyName + " Required", FormDefinition.Name, FormDefinition.Guid);
            FormDefinition.Events.Add(viewruleValidateRequired);
            CreateValidationGroupActionHandlers(viewruleValidateRequired.Handlers, FormDefinition.Guid, displayName, responsesView.GetValidationGroup(standardareaguid, true), FormDefinition.ValidationGroups, footerarea);
            // The survey dates check is appended after the validation-group handlers.
            viewruleValidateRequired.Handlers.Add(ValidateSurveyDatesHandler(displayName, responsesView, standardareaguid, footerarea));

            // This rule receives the same handler set as the Required rule; only its name differs.
            var viewruleValidateTypes = RuleHelper.NewUnboundRule(RuleType.Form, "formrule Validate " + responsesView.FriendlyName + " Types", FormDefinition.Name, FormDefinition.Guid);
            FormDefinition.Events.Add(viewruleValidateTypes);
            CreateValidationGroupActionHandlers(viewruleValidateTypes.Handlers, FormDefinition.Guid, displayName, responsesView.GetValidationGroup(standardareaguid, true), FormDefinition.ValidationGroups, footerarea);
            viewruleValidateTypes.Handlers.Add(ValidateSurveyDatesHandler(displayName, responsesView, standardareaguid, footerarea));

            // This checks the Decision drop-down in the action bar area. The submit validation
            // below runs it.
            var formruleValidateDecision = AddFormruleValidateDecision(FormDefinition.Guid, FormDefinition.Name, footerarea, decisionAreaguid, actionbarreview.ControlDefinitionIds["Decision Drop-Down List"]);
            FormDefinition.Events.Add(formruleValidateDecision);

            var formruleValidateForSave = AddFormruleValidateForSave(FormDefinition.Guid, FormDefinition.Name, footerarea);
            FormDefinition.Events.Add(formruleValidateForSave);

            // An If handler is appended to validate-for-save that runs the Types validation.
            var ifHandlerResultForValidateSave = formruleValidateForSave.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            formruleValidateForSave.Handlers[ifHandlerResultForValidateSave].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, viewruleValidateTypes.DefinitionGuid)); // Execute Types Validation

            // A second validate-for-save rule is created and then renamed, giving it the name
            // "formrule Validate For Submit".
            var formruleValidateForSubmit = AddFormruleValidateForSave(FormDefinition.Guid, FormDefinition.Name, footerarea);
            RuleHelper.OverwriteProperty("RuleName", "formrule Validate For Submit", formruleValidateForSubmit.Properties);
            RuleHelper.OverwriteProperty("RuleFriendlyName", "formrule Validate For Submit", formruleValidateForSubmit.Properties);
            FormDefinition.Events.Add(formruleValidateForSubmit);
            // Decision validation goes on the last handler (Count - 1), which needs at least one
            // handler to exist.
            formruleValidateForSubmit.Handlers[formruleValidateForSubmit.Handlers.Count - 1].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, formruleValidateDecision.DefinitionGuid)); // Execute Decision Validation

            // The Save rule is gated by validate-for-save. Its Handlers[1] runs the responses
            // view's "viewrule Save" in the survey detail area.
            var formruleActionTaskSave = AddFormruleWithFooterValidation("formrule Save", "Save", FormDefinition.Guid, FormDefinition.Name, footerarea, formruleValidateForSave.DefinitionGuid);
            FormDefinition.Events.Add(formruleActionTaskSave);
            formruleActionTaskSave.Handlers[1].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, responsesView.EventDefinitionIds["viewrule Save"], standardareaguid));
            DisableDefaultActionBarRules("When Save Button is Clicked", FormDefinition.Events, actionbarreview.Guid).Handlers[0].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, formruleActionTaskSave.DefinitionGuid)); // Save

            // The Submit rule is gated by validate-for-submit, so the decision check applies to
            // Submit but not to Save.
            var formruleActionTaskSubmit = AddFormruleWithFooterValidation("formrule Submit", "Submit", FormDefinition.Guid, FormDefinition.Name, footerarea, formruleValidateForSubmit.DefinitionGuid);
            FormDefinition.Events.Add(formruleActionTaskSubmit);
            DisableDefaultActionBarRules("When Submit Button is Clicked", FormDefinition.Events, actionbarreview.Guid).Handlers[0].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, formruleActionTaskSubmit.DefinitionGuid));
            // The Cancel, Save and Submit buttons are disabled ahead of the save, decision and
            // close actions in the same handler.
            formruleActionTaskSubmit.Handlers[1].Actions.Add(RuleHelper.EnableDisableControl(actionbarreview.Guid, actionbarreview.ControlDefinitionIds["Cancel Button"], false, decisionAreaguid));
            formruleActionTaskSubmit.Handlers[1].Actions.Add(RuleHelper.EnableDisableControl(actionbarreview.Guid, actionbarreview.ControlDefinitionIds["Save Button"], false, decisionAreaguid));
            formruleActionTaskSubmit.Handlers[1].Actions.Add(RuleHelper.EnableDisableControl(actionbarreview.Guid, actionbarreview.ControlDefinitionIds["Submit Button"], false, decisionAreaguid));
            formruleActionTaskSubmit.Handlers[1].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, responsesView.EventDefinitionIds["viewrule Save"], GetAreaItem(FormDefinition.Panels[0].Areas, responsesView.Guid).Guid));

            // The decision view rule is optional. When it is not found in the decision area,
            // Submit goes straight from saving to closing.
            var actionTaskDecisionViewrule = RuleHelper.GetEventByRuleName("viewrule Action Task Decision", FormDefinition.Events, decisionAreaguid);
            if (actionTaskDecisionViewrule != null)
                formruleActionTaskSubmit.Handlers[1].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, actionTaskDecisionViewrule.DefinitionGuid, decisionAreaguid));

            // Added last, so the browser window closes only after the actions queued before it.
            formruleActionTaskSubmit.Handlers[1].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, formruleClose.DefinitionGuid));

            // Title text is derived from ReviewApproval, the app display name and "Review", and is
            // stored with the load rule.
            var frameworkText = Constants.GetAppSettingText(_iForm.FormType, _iApp.DisplayName, _iForm.ObjectName);
            StoreFormTitleDetail(frameworkText.Item1, frameworkText.Item2, _iForm.ObjectName, FormDefinition.Name, formruleLoad);
        }
    }
}
