/*
 * Creates a read-only comment form, registered with the survey owner component, that shows a
 * single comment. Create generates the form with a hidden submit action bar and takes a CommentID
 * parameter. It adds the read-only comment item view and stores the form title. The load rule then
 * turns the cancel button into a close button.
 */
using System;
using System.Linq;
using SourceCode.Forms.Authoring;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base.AppForm
{
    internal class ReadOnlyComment : FormBase
    {
        /// <summary>
        /// Create a Read Only comment form. This form is support for a lazy loading SO to facilitate
        /// the reduction of SmartObject execution from the list view and the multiple from it to check
        /// notification administrator permissions
        /// </summary>
        /// <param name="appCreator"></param>
        internal ReadOnlyComment(AppCreator appCreator)
            : base(appCreator)
        {
            // The metadata set here feeds the system and friendly names built on the next lines.
            _iForm.ObjectName = "Comment";
            _iForm.FormType = FormType.ReadOnly;
            _iForm.Category = hm.FormatCategory(CategoryType.Forms);
            _iForm.SystemName = IntermediateForm.FormatSystemName(hm, _iForm.ObjectName);
            // Produces a friendly name that adds "Read Only" to the app display name and the
            // object's friendly name.
            _iForm.FriendlyName = IntermediateForm.FormatDisplayName(hm, "Read Only", _iForm.FriendlyObjectName);
            _iForm.ClassType = GetType();
            // The form belongs to the survey owner component rather than the primary one.
            hm.GetAppComponent(AppComponentType.AppSurveyOwner).IntermediateForms.Add(_iForm);
        }

        public override void Create()
        {

            #region Create Form
            var primaryComponent =
                hm.AppComponents.FirstOrDefault(ac => ac.AppComponentType == AppComponentType.AppSurveyOwner);
            var submitButton = (IntermediateView)hm.GetFrameworkObject(FrameworkType.ActionBarSubmit);

            // The submit framework view is generated only to provide the cancel button;
            // HideActionBar hides the bar afterwards.
            FormDefinition = Generate(_iForm.SystemName, _iForm.FriendlyName, new[] { submitButton.Guid });
            // CommentID is the only parameter added here, and the comment to display is identified
            // by it.
            AddParameter(FormDefinition, "CommentID", ParameterDataType.String, "");
            StyleFormStandards(FormDefinition, true);
            HideActionBar(FormDefinition.Panels[0].Areas);

            IntermediateView itemReadOnly = hm.GetView(ViewType.ItemReadonly, ViewSubType.Comment);
            // The read-only comment view is placed on tab index 1 of the first panel.
            AddViewToFormTab("Comment Detail", false, true, 1, itemReadOnly.Guid, FormDefinition.Panels[0], FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);

            #endregion
            AddFormruleClose(RuleHelper.NavigateToForm(RuleType.Form, hm.LandingFormId), FormDefinition);
            #region INIT - Step 5
            // The load rule is built with FormType.AppOverview.
            Event loadEvent = FormruleLoadWithFramework(FormType.AppOverview, true, FormDefinition);

            var toStore = Constants.GetAppSettingText(_iForm.FormType, hm.DisplayName, _iForm.FriendlyObjectName);
            StoreFormTitleDetail(toStore.Item1, toStore.Item2, _iForm.ObjectName, FormDefinition.Name, loadEvent);

            Guid buttonSubmitGuid = FormBase.GetAreaItem(FormDefinition.Panels[0].Areas, submitButton.Guid).Guid;

            // Adds the cancel-to-close swap to the last conditionless load handler, using the
            // submit area item found just above.
            RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, loadEvent).Actions.Add(RuleHelper.ChangeCancelToClose(submitButton, buttonSubmitGuid));
            #endregion

        }
    }
}
