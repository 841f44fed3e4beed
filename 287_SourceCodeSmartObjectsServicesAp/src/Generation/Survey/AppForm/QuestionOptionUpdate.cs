/*
 * Builds the update form for question options from the standard item view and the submit action
 * bar, with Question and QuestionOption ID parameters. Saving validates the view's group, runs the
 * view's own save rule and then the close rule. On load the Save button is shown and its default
 * click rule is pointed at the form save rule. The form is filed under the administration forms
 * category.
 */
using System;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.AppForm
{
    class QuestionOptionUpdate : FormBase
    {
        const string ObjectName = "QuestionOption";

        internal QuestionOptionUpdate(AppCreator appCreator)
            : base (appCreator)
        {
        }

        #region Internal Methods

        public override void Create()
        {
            // May be null when the app has no administrator component; it is used only, unchanged,
            // by the final StoreDetails call.
            var appAdministratorComponent = _iApp.AppComponents.FirstOrDefault(ac => ac.AppComponentType == AppComponentType.AppAdministrator);

            // FriendlyName
            string phaseName = RuleHelper.ConvertToFriendlyName(ObjectName);

            // FORM
            var formDescription = _iApp.DisplayName + " " + phaseName + " Update Form";
            var formType = FormType.Update;
            var view = this._iApp.GetView(ViewSubType.ItemStandard, ObjectName);
            var actionBarSubmit = (IntermediateView)this._iApp.GetFrameworkObject(FrameworkType.ActionBarSubmit);
            // The view and action bar GUIDs given here are later used to find each one's area on
            // the first panel.
            this.FormDefinition = Generate(
                ".Form." + ObjectName,
                formDescription,
                new Guid[] { view.Guid, actionBarSubmit.Guid },
                false
                );
            StyleFormStandards(FormDefinition, true);

            //Set up parameters and local parameters
            var question = _iApp.GetSmartObjectByObjectName("Question");
            var questionOption = _iApp.GetSmartObjectByObjectName("QuestionOption");

            // Both parameters are object-typed with an empty default and are named after the ID
            // columns of the two SmartObjects fetched above.
            AddParameter(FormDefinition, question.IDColumn, ParameterDataType.Object, String.Empty);
            AddParameter(FormDefinition, questionOption.IDColumn, ParameterDataType.Object, String.Empty);
            
            //Load
            AddFormruleClose(RuleHelper.NavigateToForm(RuleType.Form, _iApp.LandingFormId), FormDefinition);
            SourceCode.Forms.Authoring.Eventing.Event loadRule = FormruleLoadWithFramework(formType, false, FormDefinition);

            // mainAreaGuid is the area holding the form footer framework object, and the
            // validation and save rules are tied to it; viewAreaGuid addresses the view itself.
            var mainAreaGuid = GetAreaItem(FormDefinition.Panels[0].Areas, _iApp.GetFrameworkObject(FrameworkType.FormFooter).Guid).Guid;
            var viewAreaGuid = GetAreaItem(FormDefinition.Panels[0].Areas, view.Guid).Guid;

            //Start: Save Event
            var saveEvent = AddFormruleValidateForSave(FormDefinition.Guid, FormDefinition.Name, mainAreaGuid);
            FormDefinition.Events.Add(saveEvent);

            CreateValidationGroupActionHandlers(saveEvent.Handlers, FormDefinition.Guid, string.Empty, view.GetValidationGroup(viewAreaGuid, true), FormDefinition.ValidationGroups, mainAreaGuid); 

            //Save
            SourceCode.Forms.Authoring.Eventing.Event saveFormrule = AddFormruleWithFooterValidation("formrule Save", "Save", FormDefinition.Guid, FormDefinition.Name, mainAreaGuid, saveEvent.DefinitionGuid);
            FormDefinition.Events.Add(saveFormrule);
            // Index 1 requires the rule from AddFormruleWithFooterValidation to have at least two
            // handlers; the view save action is added before the close action.
            saveFormrule.Handlers[1].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, view.EventDefinitionIds["viewrule Save"], viewAreaGuid));

            // The lookup by name expects a rule called "formrule Close" among the form events,
            // such as the close rule added before the load rule, which navigates to the landing
            // form.
            saveFormrule.Handlers[1].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, RuleHelper.GetEventByRuleName("formrule Close", FormDefinition.Events).DefinitionGuid));

            // Save Button
            var actionBarArea = GetAreaItem(FormDefinition.Panels[0].Areas, actionBarSubmit.Guid);
            var handlerIndex = loadRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            loadRule.Handlers[handlerIndex].Actions.Add(RuleHelper.ShowOrHideControl(actionBarSubmit.Guid, true, actionBarSubmit.ControlDefinitionIds["Save Button"], actionBarArea.Guid));
            // The Save button's default click rule is returned by DisableDefaultActionBarRules,
            // and its first handler is made to run the form save rule.
            DisableDefaultActionBarRules("When Save Button is Clicked", FormDefinition.Events, actionBarSubmit.Guid).Handlers[0].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, saveFormrule.DefinitionGuid));
                       
            //AppSetting
            var appSetting = Constants.GetAppSettingText(formType, _iApp.DisplayName, phaseName);
            StoreFormTitleDetail(appSetting.Item1, appSetting.Item2, ObjectName, FormDefinition.Name, loadRule);

            StoreDetails(formType, ObjectName, _iApp.FormatCategory(CategoryType.Administration, CategoryType.Forms), appAdministratorComponent);
            //End: Save Event
        }

        #endregion
    }
}
