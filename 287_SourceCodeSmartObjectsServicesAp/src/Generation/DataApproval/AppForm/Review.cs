/*
 * Generates the review form for the workflow step at a given index and registers it with the
 * primary app component. Create places the status bar and review action bar, then adds the primary
 * and secondary read-only views. It adds a "Workflow Approver" tab with decision rules when the
 * next step is a human approval. When comments are enabled it also adds the comment views and a
 * comments tab. The area item ids found in Create are kept in fields, so Update can add the
 * comment and status refresh rules to the reloaded saved definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Framework;
using SourceCode.SmartObjects.Services.AppWizard.Debugging;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ViewSchema;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ItemView;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListView;
using SourceCode.Forms.Authoring.Eventing;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval.AppForm
{
    internal class Review : FormBase
    {
        /// <summary>
        /// Position of this form's step in the workflow's step list; it must be a valid index when
        /// the constructor reads the step.
        /// </summary>
        protected int _stepIndex;
        private Guid _areaItemIdStatusBar = Guid.Empty;
        /// <summary>
        /// The comment area item ids stay Guid.Empty when comments are disabled, and Update reads
        /// them only when comments are enabled.
        /// </summary>
        private Guid _areaItemIdCommentSpecific = Guid.Empty;
        private Guid _areaItemIdCommentList = Guid.Empty;

        internal Review(AppCreator appCreator, int stepIndex) : base(appCreator)
        {
            _stepIndex = stepIndex;
            IntermediateWorkflowStep iStep = hm.Workflow.Steps[_stepIndex];

            _iForm.ObjectName = iStep.SystemName;
            _iForm.FriendlyObjectName = iStep.FriendlyName;
            _iForm.FormType = FormType.ReviewApproval;
            _iForm.Category = hm.FormatCategory(CategoryType.Forms);
            _iForm.SystemName = IntermediateForm.FormatSystemName(hm, "Review" + _iForm.ObjectName);
            _iForm.FriendlyName = IntermediateForm.FormatDisplayName(hm, "Review", iStep.FriendlyName);
            _iForm.ClassType = GetType();

            hm.GetAppComponent(AppComponentType.AppPrimary).IntermediateForms.Add(_iForm);
        }

        public override void Create()
        {
            IntermediateObject viewStatusBar = hm.GetFrameworkObject(FrameworkType.StatusBar);
            IntermediateView viewActionBar = (IntermediateView)hm.GetFrameworkObject(FrameworkType.ActionBarReview);

            FormDefinition = Generate(_iForm.SystemName, _iForm.FriendlyName, new[] {
                viewStatusBar.Guid, viewActionBar.Guid }, false);
            RuleHelper.OverwriteProperty("Title", "Main Detail", FormDefinition.Panels[0].Properties);
            // The status bar's area item id is kept for Update's refresh rules.
            _areaItemIdStatusBar = GetAreaItem(FormDefinition.Panels[0].Areas, viewStatusBar.Guid).Guid;

            int areaItemIndex = 2;
            int indexTab = 0;
            // Area positions continue from 2 and advance by the number of views returned; for
            // example, one primary and two secondary views move the next position to 5.
            List<IntermediateView> viewsPrimarySecondary = AddPrimaryAndSecondaryViews(ViewSubType.ItemStandardReadOnly, ViewSubType.ListStandardReadOnly,
                areaItemIndex, FormDefinition);
            areaItemIndex += viewsPrimarySecondary.Count;

            Guid areaTabId;

            IntermediateView viewWorkflowStep;

            // ***** Review ********
            if (hm.Workflow.Steps.Count > _stepIndex + 1)
            {
                // Runs only when a next step exists and is a human approval; for example, index 1
                // in a three-step workflow checks step 2, while the last step never gets an
                // approver tab.
                if (hm.Workflow.Steps[_stepIndex + 1].Type == IntermediateWorkflowStepType.HumanApproval)
                {
                    viewWorkflowStep = hm.GetView(ViewType.Item, ViewSubType.WorkflowStep,
                       hm.Workflow.Steps[_stepIndex + 1].SystemName);

                    // The approver tab's area item id is the target of both mappings below.
                    areaTabId = AddViewToFormTab("Workflow Approver", true, true, areaItemIndex++,
                        viewWorkflowStep.Guid, FormDefinition.Panels[indexTab], FormDefinition.Guid, FormDefinition.Name,
                        FormDefinition.Controls, FormDefinition.Events);

                    Guid areaItemIdAction = GetAreaItem(FormDefinition.Panels[0].Areas, viewActionBar.Guid).Guid;

                    // The decision rules attach to the OnChange event of the action bar's
                    // "Decision Drop-Down List".
                    SourceCode.Forms.Authoring.Eventing.Event eventDecisionDropDownListOnChange = FormDefinition.Events.Cast<SourceCode.Forms.Authoring.Eventing.Event>().FirstOrDefault(ev => ev.Name == "OnChange" && ev.SourceGuid == viewActionBar.ControlDefinitionIds["Decision Drop-Down List"]);

                    // First, a conditionless handler clears the approver view's hidden
                    // StyleRequired label on every change.
                    RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, eventDecisionDropDownListOnChange).Actions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, RuleHelper.CreateValueMapping(MappingTargetType.Property, viewWorkflowStep.ControlDefinitionIds["hidden StyleRequired Data Label"].ToString(), areaTabId, "")));

                    // Then a new if-handler sets that label to "false" whenever the decision is
                    // not "Approve". Because it runs after the clearing handler, Approve leaves
                    // the label empty and any other choice leaves it "false".
                    int indexHandler = eventDecisionDropDownListOnChange.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
                    eventDecisionDropDownListOnChange.Handlers[indexHandler].Conditions.Add(RuleHelper.IfControlNotSpecificValue(RuleType.Form, RuleType.View, viewActionBar.ControlDefinitionIds["Decision Drop-Down List"], "Approve", areaItemIdAction));
                    eventDecisionDropDownListOnChange.Handlers[indexHandler].Actions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, RuleHelper.CreateValueMapping(MappingTargetType.Property, viewWorkflowStep.ControlDefinitionIds["hidden StyleRequired Data Label"].ToString(), areaTabId, "false")));
                }
            }

            // ***** Comments ******
            if (hm.IsCommentEnabled)
            {
                IntermediateView viewCommentSpecificUpdate = hm.GetView(typeof(SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ItemView.Comment));
                AddViewToFormTab(viewCommentSpecificUpdate.AreaItemControlTitle, true, true, areaItemIndex++,
                    viewCommentSpecificUpdate.Guid, FormDefinition.Panels[indexTab], FormDefinition.Guid, FormDefinition.Name,
                    FormDefinition.Controls, FormDefinition.Events);

                // Pre-incrementing indexTab makes the comments tab panel 1, and a non-zero
                // indexTab later switches the form to a tabbed layout.
                SourceCode.Forms.Authoring.Panel panelComments = CreateCommentsTab(false, ++indexTab, FormDefinition.Guid, FormDefinition.Name,
                    FormDefinition.Controls, FormDefinition.Events);
                FormDefinition.Panels.Add(panelComments);

                IntermediateView viewCommentList = hm.GetView(typeof(SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListView.Comment));
                // The comment list and comment-specific area items are looked up within the new
                // panel and kept for Update.
                _areaItemIdCommentList = GetAreaItem(panelComments.Areas, viewCommentList.Guid).Guid;

                IntermediateView viewCommentSpecific = hm.GetView(typeof(SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ItemView.CommentSpecific));
                _areaItemIdCommentSpecific = GetAreaItem(panelComments.Areas, viewCommentSpecific.Guid).Guid;
            }

            // ***** Boilerplate ******
            AddFormruleClose(RuleHelper.CloseTheBrowserWindow(RuleType.Form), FormDefinition);
            AddFormRules(_iForm.FormType, FormDefinition);
            StoreFormTitleDetail(hm.DisplayName, _iForm.FriendlyObjectName, _iForm.ObjectName, FormDefinition.Name, RuleHelper.GetEventByRuleName("formrule Load", FormDefinition.Events));

            if (indexTab > 0)
            {
                FormDefinition.Layout = FormLayout.Tabbed;
            }
        }

        public override void Update()
        {
            // Update reloads the saved definition by the Guid set in Create, writes its XML to the
            // debug log, and then adds the comment refresh rules.
            FormDefinition = new Form(ConnectionSettings.FormsManager.GetFormDefinition(FormDefinition.Guid));

            _appCreator.DebugOutput.WriteStringToDebugLog(ArtifactType.Artefact_Form, FormDefinition.ToXml(), DebugOutput.GetCurrentMethod(), FormDefinition.Name, DebugOutput.GetLineNumber(), false);

            if (hm.IsCommentEnabled)
            {
                AddCommentTabStatusRefreshRules(FormDefinition, _areaItemIdStatusBar, _areaItemIdCommentSpecific, _areaItemIdCommentList);
            }
        }
    }
}
