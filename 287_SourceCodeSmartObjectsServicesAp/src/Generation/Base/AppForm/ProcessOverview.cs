/*
 * Creates the process overview report form and registers it with the app's primary component. The
 * constructor fills in the form's intermediate metadata. Create generates the form with a hidden
 * submit action bar and adds the workflow report view. It then adds parameters the generator does
 * not set, and wires load actions that read the report title and primary workflow name from app
 * settings.
 */
using System;
using System.Linq;
using SourceCode.Forms.Authoring;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base.AppForm
{
    internal class ProcessOverview : FormBase
    {
        /// <summary>
        /// Process Overview Report
        /// </summary>
        /// <param name="appCreator"></param>
        internal ProcessOverview(AppCreator appCreator)
            : base(appCreator)
        {
            // FormatSystemName and FormatDisplayName on the following lines read this metadata, so
            // ObjectName and FormType must be set before them.
            _iForm.ObjectName = "ProcessOverview";
            _iForm.FormType = FormType.Report;
            _iForm.Category = hm.FormatCategory(CategoryType.Forms);
            _iForm.SystemName = IntermediateForm.FormatSystemName(hm, _iForm.ObjectName);
            _iForm.FriendlyName = IntermediateForm.FormatDisplayName(hm, _iForm.FriendlyObjectName);
            _iForm.ClassType = GetType();
            var appPrimary = hm.GetAppComponent(AppComponentType.AppPrimary);
            // Registering during construction makes the form known to the primary component before
            // Create runs.
            appPrimary.IntermediateForms.Add(_iForm); // correct item not be passed to store this form
        }

        public override void Create()
        {
            #region Create Form
            var appSettings =
                _appCreator.IApp.AppComponents.FirstOrDefault(ac => ac.AppComponentType == AppComponentType.AppPrimary);
            var submitButton = (IntermediateView)hm.GetFrameworkObject(FrameworkType.ActionBarSubmit);

            // The submit action bar is included only so its area item can be reused as a close
            // button; the bar itself is hidden on the next line.
            FormDefinition = Generate(_iForm.SystemName, _iForm.FriendlyName, new[] { submitButton.Guid });
            HideActionBar(FormDefinition.Panels[0].Areas);

            var reportView = hm.GetFrameworkObject(FrameworkType.WorkflowReport);
            AddViewToFormTab(_iForm.FriendlyObjectName, true, true, 1, reportView.Guid, FormDefinition.Panels[0], FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);

            #endregion

            #region Add Some Properties (Generate Does not set all)
            AddParameter(FormDefinition, "ApplicationTypeID", ParameterDataType.String, "");
            AddParameter(FormDefinition, "ReportTitle", ParameterDataType.String, "");
            AddParameter(FormDefinition, "WorkflowName", ParameterDataType.String, "");
            #endregion

            AddFormruleClose(RuleHelper.NavigateToForm(RuleType.Form, hm.LandingFormId), FormDefinition);
            #region INIT - Step 5
            Event loadEvent = FormruleLoadWithFramework(_iForm.FormType, true, FormDefinition);

            Guid buttonCancelGuid = FormBase.GetAreaItem(FormDefinition.Panels[0].Areas, submitButton.Guid).Guid;

            var toStore = Constants.GetAppSettingText(FormType.Report, hm.DisplayName, _iForm.FriendlyObjectName);
            // The title and detail come as a pair from Constants for report forms. They are stored
            // on the event found by the name "formrule Load".
            StoreFormTitleDetail(toStore.Item1, toStore.Item2, _iForm.ObjectName, FormDefinition.Name, RuleHelper.GetEventByRuleName("formrule Load", FormDefinition.Events));

            #region Get loadEvent and only add to existing handler if there is no condition

            var handler = RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, loadEvent);
            var appSetting = hm.GetSmartObjectByType(AppComponentType.AppSetting);
            // Loads the app setting whose Title is "Workflow Report Title Text" by its Guid into
            // ReportTitle. FirstOrDefault yields null if no such setting exists, so that setting
            // must be present.
            handler.Actions.Add(RuleHelper.ExecuteSmartObjectLoad(RuleType.Form, appSetting.Guid, appSetting.IDColumn, hm.AppSettings.FirstOrDefault(s => s.Title == "Workflow Report Title Text").Guid.ToString(), "ReportTitle", MappingTargetType.LabelText));
            handler.Actions.Add(RuleHelper.ExecuteSmartObjectLoad(RuleType.Form, appSetting.Guid, appSetting.IDColumn, hm.AppSettings.FirstOrDefault(s => s.Title == "Primary Workflow").Guid.ToString(), "WorkflowName", MappingTargetType.LabelText));
            #endregion

            #region Close this form if its a popup or replace Cancel with Close

            // Fetching the last conditionless handler again adds this action to the same handler
            // used above, unless an earlier step appended a conditioned handler after it.
            RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, loadEvent).Actions.Add(RuleHelper.ChangeCancelToClose(submitButton, buttonCancelGuid));
            #endregion
            #endregion
        }
    }
}
