/*
 * Generates the review query form and registers it with the primary app component. Create follows
 * the step review layout but uses the editable primary item and standard list views. It adds a tab
 * for the first workflow step when that step is a human approval. When comments are enabled it
 * adds the comment view and a comments tab, keeping their area item ids and the status bar's.
 * Update later uses these ids on the reloaded saved definition to add the comment and status
 * refresh rules.
 */
using System;
using System.Collections.Generic;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Framework;
using SourceCode.SmartObjects.Services.AppWizard.Debugging;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListView;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ViewSchema;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ItemView;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval.AppForm
{
    internal class ReviewQuery : FormBase
    {
        /// <summary>
        /// Area item ids set in Create; the comment ones stay Guid.Empty when comments are
        /// disabled, and Update reads them only when comments are enabled.
        /// </summary>
        private Guid _areaItemIdStatusBar = Guid.Empty;
        private Guid _areaItemIdCommentSpecific = Guid.Empty;
        private Guid _areaItemIdCommentList = Guid.Empty;

        public ReviewQuery(AppCreator appCreator) : base(appCreator)
        {
            _iForm.ObjectName = "ReviewQuery";
            _iForm.FormType = FormType.ReviewQuery;
            _iForm.Category = hm.FormatCategory(CategoryType.Forms);
            _iForm.SystemName = IntermediateForm.FormatSystemName(hm, _iForm.ObjectName);
            _iForm.FriendlyName = IntermediateForm.FormatDisplayName(hm, _iForm.FriendlyObjectName);
            _iForm.ClassType = GetType();
            hm.GetAppComponent(AppComponentType.AppPrimary).IntermediateForms.Add(_iForm);
        }

        public override void Create()
        {
            // The first step, or null when the workflow has no steps; it is read only after the
            // Count check below.
            IntermediateWorkflowStep step1 = hm.Workflow.Steps.Count > 0 ? hm.Workflow.Steps[0] : null;
            IntermediateView primaryView = hm.GetView(ViewSubType.ItemPrimary, hm.FamilyTree.Name);
            IntermediateObject viewActionBar = hm.GetFrameworkObject(FrameworkType.ActionBarReview);
            IntermediateObject viewStatusBar = hm.GetFrameworkObject(FrameworkType.StatusBar);

            FormDefinition = Generate(_iForm.SystemName, _iForm.FriendlyName,
                new[] {
                    viewStatusBar.Guid,
                    viewActionBar.Guid }, false);

            RuleHelper.OverwriteProperty("Title", "Main Detail", FormDefinition.Panels[0].Properties);

            // Kept so Update can target the status bar in its refresh rules.
            _areaItemIdStatusBar = GetAreaItem(FormDefinition.Panels[0].Areas, viewStatusBar.Guid).Guid;

            int areaItemIndex = 2;
            int indexTab = 0;
            // Uses the ItemPrimary and ListStandard views; positions start at 2 and move past the
            // returned views, so two views make the next position 4.
            List<IntermediateView> viewsPrimarySecondary = AddPrimaryAndSecondaryViews(ViewSubType.ItemPrimary, ViewSubType.ListStandard, areaItemIndex, FormDefinition);
            areaItemIndex += viewsPrimarySecondary.Count;

            if (hm.Workflow.Steps.Count > 0)
            {
                // A step view tab is added only when the workflow has steps and the first one is a
                // human approval; the tab takes its title from the view.
                if (step1.Type == IntermediateWorkflowStepType.HumanApproval)
                {
                    IntermediateView viewWorkflowStep = hm.GetView(ViewType.Item, ViewSubType.WorkflowStep,
                      step1.SystemName);
                    AddViewToFormTab(viewWorkflowStep.AreaItemControlTitle, true, true, areaItemIndex++,
                        viewWorkflowStep.Guid, FormDefinition.Panels[indexTab], FormDefinition.Guid, FormDefinition.Name,
                        FormDefinition.Controls, FormDefinition.Events);
                }
            }

            if (hm.IsCommentEnabled)
            {
                IntermediateView viewComment = hm.GetView(typeof(SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ItemView.Comment));
                // The comment item view goes on the main panel before the separate comments tab is
                // built.
                AddViewToFormTab(viewComment.AreaItemControlTitle, true, true, areaItemIndex++,
                    viewComment.Guid, FormDefinition.Panels[indexTab], FormDefinition.Guid, FormDefinition.Name,
                    FormDefinition.Controls, FormDefinition.Events);

                areaItemIndex = 1;

                // Pre-incrementing indexTab numbers the comments tab 1, and that non-zero value
                // turns on the tabbed layout at the end of Create.
                SourceCode.Forms.Authoring.Panel panelComments = CreateCommentsTab(false, ++indexTab, FormDefinition.Guid, FormDefinition.Name,
                    FormDefinition.Controls, FormDefinition.Events);
                FormDefinition.Panels.Add(panelComments);

                IntermediateView viewCommentList = hm.GetView(typeof(SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListView.Comment));
                // Both comment area item ids are looked up within the new panel's areas.
                _areaItemIdCommentList = GetAreaItem(panelComments.Areas, viewCommentList.Guid).Guid;

                IntermediateView viewCommentSpecific = hm.GetView(typeof(SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ItemView.CommentSpecific));
                _areaItemIdCommentSpecific = GetAreaItem(panelComments.Areas, viewCommentSpecific.Guid).Guid;
            }

            AddFormruleClose(RuleHelper.CloseTheBrowserWindow(RuleType.Form), FormDefinition);
            AddFormRules(_iForm.FormType, FormDefinition);
            // The title detail is bound to the event named "formrule Load", looked up after
            // AddFormRules has run on the form.
            StoreFormTitleDetail(hm.DisplayName, _iForm.FriendlyObjectName, _iForm.ObjectName, FormDefinition.Name, RuleHelper.GetEventByRuleName("formrule Load", FormDefinition.Events));

            if (indexTab > 0)
            {
                FormDefinition.Layout = FormLayout.Tabbed;
            }
        }

        public override void Update()
        {
            // Fetches the saved definition by the Guid from Create and writes its XML to the debug
            // log before any rules are added.
            FormDefinition = new Form(ConnectionSettings.FormsManager.GetFormDefinition(FormDefinition.Guid));

            _appCreator.DebugOutput.WriteStringToDebugLog(ArtifactType.Artefact_Form, FormDefinition.ToXml(), DebugOutput.GetCurrentMethod(), FormDefinition.Name, DebugOutput.GetLineNumber(), false);

            if (hm.IsCommentEnabled)
            {
                AddCommentTabStatusRefreshRules(FormDefinition, _areaItemIdStatusBar, _areaItemIdCommentSpecific, _areaItemIdCommentList);
            }
        }
    }
}
