/*
 * Builds a read-only question form for the survey owner from the read-only item view and the
 * submit action bar. The header, footer and action bar areas are hidden, and the view's title is
 * set to a fixed text. The load rule carries the title settings and ends with a conditionless
 * action that turns Cancel into Close. The form details are stored under the owner forms category.
 */
using System;
using SourceCode.Forms.Authoring;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.AppForm
{
    class QuestionReadOnly : FormBase
    {
        internal QuestionReadOnly(AppCreator appCreator)
            : base (appCreator)
        {
        }

        #region Internal Methods

        public override void Create()
        {
            // FriendlyName
            string phaseName = "Read Only Question";
            
            // FORM
            var formDescription = _iApp.DisplayName + " " + phaseName + " Form";
            // suffix names the form and keys both its title detail and its stored details; it
            // differs in letter case from the view name "QuestionReadonly".
            var suffix = "ReadonlyQuestion";
            var formType = FormType.ReadOnly;
            var view = _iApp.GetView(ViewSubType.ItemStandardReadOnly, "QuestionReadonly");
            var actionBarSubmit = (IntermediateView)this._iApp.GetFrameworkObject(FrameworkType.ActionBarSubmit);
            FormDefinition = Generate(".Form." + suffix, formDescription, new Guid[] { view.Guid, actionBarSubmit.Guid }, false);
            
            //Setup standard Controls
            HideActionBar(FormDefinition.Panels[0].Areas);
            StyleFormStandards(FormDefinition, true);
            var actionBarArea = GetAreaItem(FormDefinition.Panels[0].Areas, actionBarSubmit.Guid);
            var viewArea = GetAreaItem(FormDefinition.Panels[0].Areas, view.Guid);
            // Overwrites the Title property of the control found for the view's area with a fixed
            // text.
            RuleHelper.OverwriteProperty("Title", "Customer Survey Questions", RuleHelper.GetControl(viewArea.Guid, FormDefinition.Controls).Properties);
            
            //Disable all standard controls
            RuleHelper.OverwriteProperty("IsVisible", "false", GetAreaItem(FormDefinition.Panels[0].Areas, _iApp.GetFrameworkObject(FrameworkType.FormHeaderFull).Guid).Properties);
            RuleHelper.OverwriteProperty("IsVisible", "false", GetAreaItem(FormDefinition.Panels[0].Areas, _iApp.GetFrameworkObject(FrameworkType.FormFooter).Guid).Properties);
            // The action bar area is hidden both by HideActionBar and here through its IsVisible
            // property.
            RuleHelper.OverwriteProperty("IsVisible", "false", GetAreaItem(FormDefinition.Panels[0].Areas, actionBarSubmit.Guid).Properties);  
            
            //Load
            AddFormruleClose(RuleHelper.NavigateToForm(RuleType.Form, _iApp.LandingFormId), FormDefinition);
            // Unlike the option update form, this load rule is built with true and gets no handler
            // that shows the Save button.
            SourceCode.Forms.Authoring.Eventing.Event loadRule = FormruleLoadWithFramework(formType, true, FormDefinition);

            var appSetting = Constants.GetAppSettingText(formType, _iApp.DisplayName, phaseName);
            StoreFormTitleDetail(appSetting.Item1, appSetting.Item2, suffix, FormDefinition.Name, loadRule);
            
            // Details are filed under the forms and owner categories and tied to the survey owner
            // component rather than the administrator.
            StoreDetails(formType, suffix, _iApp.FormatCategory(CategoryType.Forms, CategoryType.Owner), _iApp.GetAppComponent(AppComponentType.AppSurveyOwner));
            
            //Change Cancel to Close
            RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, loadRule).Actions.Add(RuleHelper.ChangeCancelToClose(actionBarSubmit, actionBarArea.Guid));
        }
        #endregion
    }
}
