/*
 * Builds the report dashboard form, registered with the app's primary component under the report
 * form type ID. Create generates the form with a hidden submit action bar and adds the report
 * dashboard read-only view. It adds a WorkflowName parameter and a landing-form close rule, stores
 * the form title, and swaps the cancel button for close on load.
 */
using System;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base.AppForm
{
    internal class ReportDashboard : FormBase
    {
        /// <summary>
        /// Make a custom report for this app type, features, for surveys the number of reponses,
        /// number of surveys, response rate. -- Only for 4.4
        /// </summary>
        /// <param name="appCreator"></param>
        public ReportDashboard(AppCreator appCreator)
            : base(appCreator)
        {
            _iForm.ObjectName = "ReportDashboard";
            _iForm.FormType = FormType.Report;
            _iForm.Category = hm.FormatCategory(CategoryType.Forms);
            _iForm.SystemName = IntermediateForm.FormatSystemName(hm, _iForm.ObjectName);
            _iForm.FriendlyName = IntermediateForm.FormatDisplayName(hm, _iForm.FriendlyObjectName);
            _iForm.ClassType = GetType();
            // Unlike the other report form, this one also records the registered report form type
            // ID from Constants.
            _iForm.RegisteredFormTypeId = Constants.FormTypeIdReport;

            var appPrimary = hm.GetAppComponent(AppComponentType.AppPrimary);
            appPrimary.IntermediateForms.Add(_iForm); // correct item not be passed to store this form
        }

        public override void Create()
        {
            //Dynamic is too small so make it a report under the app its self.

            var submitButton = (IntermediateView)hm.GetFrameworkObject(FrameworkType.ActionBarSubmit);

            // The submit view is included only to get a cancel button; the action bar is hidden
            // right after.
            FormDefinition = Generate(_iForm.SystemName, _iForm.FriendlyName, new[] { submitButton.Guid });
            HideActionBar(FormDefinition.Panels[0].Areas);


            // yPos is used only as the tab index. It starts at 1 for the single dashboard view,
            // and the post-increment leaves it at 2.
            int yPos = 1;

            // Looks up the item standard read-only view named "ReportDashboard".
            var reportDash = hm.GetView(ViewSubType.ItemStandardReadOnly, "ReportDashboard");
            AddViewToFormTab(_iForm.FriendlyObjectName, true, true, yPos++, reportDash.Guid, FormDefinition.Panels[0], FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);

            Guid buttonSubmitGuid = FormBase.GetAreaItem(FormDefinition.Panels[0].Areas, submitButton.Guid).Guid;
            AddParameter(FormDefinition, "WorkflowName", ParameterDataType.String, "");

            AddFormruleClose(RuleHelper.NavigateToForm(RuleType.Form, hm.LandingFormId), FormDefinition);
            #region INIT - Step 5
            Event loadEvent = FormruleLoadWithFramework(_iForm.FormType, true, FormDefinition);
            // Stores the app display name as the title and "View and Export Reports" as the
            // detail, on the event found by the name "formrule Load".
            StoreFormTitleDetail(hm.DisplayName, string.Format("View and Export Reports", hm.DisplayName), _iForm.ObjectName, FormDefinition.Name, RuleHelper.GetEventByRuleName("formrule Load", FormDefinition.Events));
            #region Close this form if its a popup or replace Cancel with Close
            RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, loadEvent).Actions.Add(RuleHelper.ChangeCancelToClose(submitButton, buttonSubmitGuid));
            #endregion

            #endregion
        }
    }
}
