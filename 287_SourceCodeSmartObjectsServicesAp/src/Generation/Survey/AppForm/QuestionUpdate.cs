/*
 * Builds the administrator's update form for the app's Question items. Create generates a form
 * holding the standard Question view and the submit action bar, then adds an ID parameter, a close
 * rule that navigates to the landing form, and a load rule. A validate-for-save rule gates a Save
 * rule, and the action bar's Save button is redirected to that Save rule. FormDefinition must
 * exist before any panel or area lookup, and each rule must be created before a later rule refers
 * to its DefinitionGuid or name.
 */
#region Dependencies
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Framework;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using System;
using System.Linq;
using FormBase = SourceCode.SmartObjects.Services.AppWizard.Generation.Base.FormBase;
#endregion

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.AppForm
{
    internal class QuestionUpdate : FormBase
    {
        internal QuestionUpdate(AppCreator appCreator) : base(appCreator) {}

        public override void Create()
        {
            // FirstOrDefault yields null when the app has no AppAdministrator component, and that
            // null then reaches StoreDetails at the end.
            var administratorAppComponent = _iApp.AppComponents.FirstOrDefault(ac => ac.AppComponentType == AppComponentType.AppAdministrator);
            const string viewDescription = "Question";
            var formFriendlyName = _iApp.DisplayName + " Question Update Form";
            const FormType formType = FormType.Update;

            var standardview = _iApp.GetView(ViewSubType.ItemStandard, viewDescription);
            var actionbarsubmit = (IntermediateView)_iApp.GetFrameworkObject(FrameworkType.ActionBarSubmit);

            // The area lookups below search Panels[0] for these two view guids, so both views must
            // be placed by this call.
            FormDefinition = Generate(".Form." + viewDescription, formFriendlyName, new[] { standardview.Guid, actionbarsubmit.Guid }, false);
            StyleFormStandards(FormDefinition, true);

            var smartObjectDefinition = _iApp.GetSmartObjectByObjectName(viewDescription);
            // Add a form parameter to the form
            AddParameter(FormDefinition, smartObjectDefinition.IDColumn);
            // The Save rule later looks up "formrule Close" by name in FormDefinition.Events, so
            // the close rule has to be added before that lookup.
            AddFormruleClose(RuleHelper.NavigateToForm(RuleType.Form, _iApp.LandingFormId), FormDefinition);
            var formruleLoad = FormruleLoadWithFramework(formType, false, FormDefinition);

            var footerarea = GetAreaItem(FormDefinition.Panels[0].Areas, _iApp.GetFrameworkObject(FrameworkType.FormFooter).Guid).Guid;
            var standardareaguid = GetAreaItem(FormDefinition.Panels[0].Areas, standardview.Guid).Guid;

            // Validation-group handlers for the standard view's area are appended to this rule's
            // Handlers once it is in Events.
            var formruleValidateForSave = AddFormruleValidateForSave(FormDefinition.Guid, FormDefinition.Name, footerarea);
            FormDefinition.Events.Add(formruleValidateForSave);
            CreateValidationGroupActionHandlers(formruleValidateForSave.Handlers, FormDefinition.Guid, string.Empty, standardview.GetValidationGroup(standardareaguid, true), FormDefinition.ValidationGroups, footerarea);

            // This rule takes formruleValidateForSave.DefinitionGuid, so the validation rule must
            // already exist. Indexing Handlers[1] needs at least two handlers. Its actions run the
            // view's save first and the close rule second.
            var formruleActionTaskSave = AddFormruleWithFooterValidation("formrule Save", "Save", FormDefinition.Guid, FormDefinition.Name, footerarea, formruleValidateForSave.DefinitionGuid);
            FormDefinition.Events.Add(formruleActionTaskSave);
            formruleActionTaskSave.Handlers[1].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, standardview.EventDefinitionIds["viewrule Save"], standardareaguid));
            formruleActionTaskSave.Handlers[1].Actions.Add(RuleHelper.ExecuteAnotherRule(
                RuleType.Form, RuleHelper.GetEventByRuleName("formrule Close", FormDefinition.Events).DefinitionGuid));

            var actionbarguid = GetAreaItem(FormDefinition.Panels[0].Areas, actionbarsubmit.Guid).Guid;
            // Handlers.Add returns the new handler's index, which is used to reach it and attach a
            // show action for the Save button.
            var ifHandlerResult = formruleLoad.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            formruleLoad.Handlers[ifHandlerResult].Actions.Add(RuleHelper.ShowOrHideControl(actionbarsubmit.Guid, true, actionbarsubmit.ControlDefinitionIds["Save Button"], actionbarguid));
            // The default Save-button rule's first handler is made to run the form's Save rule,
            // which puts validation in front of every click.
            DisableDefaultActionBarRules("When Save Button is Clicked", FormDefinition.Events, actionbarsubmit.Guid)
                .Handlers[0].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, formruleActionTaskSave.DefinitionGuid));

            // The tuple comes from the form type, the app display name and "Question". Item1 and
            // Item2 are stored with the load rule.
            var frameworkText = Constants.GetAppSettingText(formType, _iApp.DisplayName, viewDescription);
            StoreFormTitleDetail(frameworkText.Item1, frameworkText.Item2, viewDescription, FormDefinition.Name, formruleLoad);

            StoreDetails(formType, viewDescription, _iApp.FormatCategory(CategoryType.Administration, CategoryType.Forms), administratorAppComponent);
        }
    }
}
