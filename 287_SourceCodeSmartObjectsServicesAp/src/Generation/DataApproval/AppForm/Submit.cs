/*
 * Generates the data-approval submit form in two passes. Create builds a fresh definition with the
 * submit action bar and, when the first workflow step is human, that step's approval view. It adds
 * the comment item view, a hidden SaveState data label, the primary and secondary views, relative
 * parameters, and a hidden comments tab when both comments and drafts are enabled. Update reloads
 * the saved definition from the forms manager and adds close, cancel and delete-on-cancel rules.
 * Update reads the comment area-item Guids that only Create sets, so both calls must run on the
 * same instance for the draft refresh rules to get real ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.SmartObjects.Services.AppWizard.Debugging;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.AppForm;

#pragma warning disable S907 // overkill in this complex use case
namespace SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval.AppForm
{
    class Submit : FormBase
    {
        /// <summary>
        /// Set by Create only when comments and drafts are both enabled, and read by Update;
        /// otherwise both stay Guid.Empty.
        /// </summary>
        private Guid _areaItemIdCommentSpecific = Guid.Empty;
        private Guid _areaItemIdCommentList = Guid.Empty;

        public Submit(AppCreator appCreator) : base(appCreator)
        {
            _iForm.ObjectName = "Submit";
            _iForm.FormType = FormType.Submit;
            _iForm.Category = SmartObject.FormatCategory(CategoryType.Forms);
            _iForm.SystemName = IntermediateForm.FormatSystemName(SmartObject, _iForm.ObjectName);
            _iForm.FriendlyName = IntermediateForm.FormatDisplayName(SmartObject, _iForm.FriendlyObjectName);
            _iForm.ClassType = this.GetType();
            _iForm.RegisteredFormTypeId = Constants.FormTypeIdSubmit;
            SmartObject.GetAppComponent(AppComponentType.AppPrimary).IntermediateForms.Add(_iForm);
        }

        public override void Create()
        {
            // Primary app component of the app, passed later to AddRelativeParameters.
            var iComponent = _appCreator.IApp.AppComponents.FirstOrDefault(ac => ac.AppComponentType == AppComponentType.AppPrimary);
            IntermediateObject actionBar = SmartObject.GetFrameworkObject(FrameworkType.ActionBarSubmit);
            FormDefinition = Generate(_iForm.SystemName, _iForm.FriendlyName, new Guid[] { actionBar.Guid });

            RuleHelper.OverwriteProperty("Title", "Main Detail", FormDefinition.Panels[0].Properties);
            // Form parameter ApplicationTypeID, a string with an empty default.
            AddParameter(FormDefinition, "ApplicationTypeID", ParameterDataType.String, "");
            IntermediateView mainItemView = SmartObject.GetView(ViewSubType.ItemPrimary, SmartObject.FamilyTree.Name);

            int tabIndex = 1;
            int tabPanelIndex = 0;

            // The Count check guards Steps[0]; the approval view is added only when the first step
            // is a human step.
            if (SmartObject.Workflow != null && SmartObject.Workflow.Steps.Count > 0 && SmartObject.Workflow.Steps[0].Type == WorkflowStepType.Human)
            {
                IntermediateView approvalView = SmartObject.GetView(ViewType.Item, ViewSubType.WorkflowStep, SmartObject.Workflow.Steps[0].SystemName);
                // The approval view takes the first tab position and the comment view the next,
                // each incrementing tabIndex.
                AddViewToFormTab(approvalView.AreaItemControlTitle, true, true, tabIndex++, approvalView.Guid, FormDefinition.Panels[tabPanelIndex], FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
            }

            if (SmartObject.IsCommentEnabled)
            {
                IntermediateView iView = SmartObject.GetView(typeof(Base.ItemView.Comment));
                AddViewToFormTab(iView.AreaItemControlTitle, true, true, tabIndex++, iView.Guid, FormDefinition.Panels[tabPanelIndex], FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
            }

            // Update finds this label by its ControlName to test for the "temporary" value, so the
            // two names must stay identical.
            SourceCode.Forms.Authoring.Control CommentDataLabel = ControlCreator.CreateDataLabel("hidden SaveState Data Label", false);
            FormDefinition.Controls.Add(CommentDataLabel);

            // A single-row grid of four positions in the first panel's areas, with the label
            // placed at position (3, 0).
            GridControl formAreaGrid = ControlCreator.CreateGridControl("hidden Grid", 4, 1, FormDefinition.Controls, FormDefinition.Panels[tabPanelIndex].Areas);
            ControlCreator.AddControlToGrid(3, 0, CommentDataLabel, formAreaGrid);

            AddPrimaryAndSecondaryViews(ViewSubType.ItemPrimary, ViewSubType.ListStandard, 1, FormDefinition);

            AddRelativeParameters(FormDefinition, iComponent, mainItemView, true);

            if (SmartObject.IsCommentEnabled && SmartObject.IsDraftEnabled)
            {
                Panel tabComments = CreateCommentsTab(false, ++tabPanelIndex, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
                // Finds the control whose Guid equals the comments tab panel Guid and sets its
                // IsVisible to false.
                Control dataLabelControl = FormDefinition.Controls.Cast<Control>().FirstOrDefault(c => c.Guid == tabComments.Guid);
                RuleHelper.OverwriteProperty("IsVisible", bool.FalseString.ToLower(), dataLabelControl.Properties);
                FormDefinition.Panels.Add(tabComments);

                IntermediateView specificView = SmartObject.GetView(typeof(Base.ListView.Comment));
                // The comment list view's area item is stored in the list field, and the specific
                // comment item view's area item in the specific field.
                _areaItemIdCommentList = GetAreaItem(tabComments.Areas, specificView.Guid).Guid;

                IntermediateView listView = SmartObject.GetView(typeof(Base.ItemView.CommentSpecific));
                _areaItemIdCommentSpecific = GetAreaItem(tabComments.Areas, listView.Guid).Guid;
            }

            // Tab layout is used only when the comments tab was added as a second panel.
            if (tabPanelIndex > 0)
            {
                FormDefinition.Layout = FormLayout.Tab;
            }
        }

        public override void Update()
        {
            // Works on the definition saved for the registered submit form, fetched by Guid, not
            // on the in-memory one from Create.
            FormDefinition = new Form(ConnectionSettings.FormsManager.GetFormDefinition(SmartObject.GetAppFormByType(FormType.Submit).Guid));
            _appCreator.DebugOutput.WriteStringToDebugLog(ArtifactType.Artefact_Form, FormDefinition.ToXml(), DebugOutput.GetCurrentMethod(), FormDefinition.Name, DebugOutput.GetLineNumber());

            IntermediateView mainItemView = SmartObject.GetView(ViewSubType.ItemPrimary, SmartObject.FamilyTree.Name);
            Guid areaItemId = GetAreaItem(FormDefinition.Panels[0].Areas, mainItemView.Guid).Guid;

            // Closing this form navigates to the SmartObject's landing form.
            AddFormruleClose(RuleHelper.NavigateToForm(RuleType.Form, SmartObject.LandingFormId), FormDefinition);
            AddFormRules(_iForm.FormType, FormDefinition);
            StoreFormTitleDetail(SmartObject.DisplayName, mainItemView.FriendlyObjectName, _iForm.ObjectName, FormDefinition.Name, RuleHelper.GetEventByRuleName("formrule Load", FormDefinition.Events));

            // Builds an unbound rule that removes unsaved data. For each editable list view in
            // every panel, a for-each handler over all rows calls Delete, mapping the row's
            // ID-column form field to the SmartObject ID input.
            Event cancelDelete = RuleHelper.NewUnboundRule(RuleType.Form, "formrule Delete From Cancel", FormDefinition.Name, FormDefinition.Guid);
            FormDefinition.Events.Add(cancelDelete);
            foreach (Panel panel in FormDefinition.Panels)
            {//delete everything after user 'hits' cancel, unless they have saved
                var listEditableViews = GetAreaViews(ViewType.ListEditable, panel.Areas);
                foreach (var areaView in listEditableViews)
                {
                    Handler ifhndlr = RuleHelper.NewForEachHandler(areaView.Key.Guid, areaView.Value.Guid, "All");
                    cancelDelete.Handlers.Add(ifhndlr);

                    ActionCollection actions = ifhndlr.Actions;
                    RuleType ruleType = RuleType.Form;
                    string method = "Delete";
                    Guid sobject = areaView.Value.ISmartObject.Guid;
                    List<Mapping> inputs = new List<Mapping>()
                    {
                        RuleHelper.CreateBasicMapping(MappingTargetType.SO,areaView.Value.ISmartObject.IDColumn , MappingSourceType.FormField, areaView.Value.FieldDefinitionIds[areaView.Value.ISmartObject.IDColumn].ToString() , areaView.Key.Guid)
                    };
                    List<Mapping> outputs = new List<Mapping>();

                    actions.Add(RuleHelper.ExecuteSmartObjectMethod(ruleType, method, sobject, inputs, outputs));
                }
            }

            // Added after the list handlers, so the main item is deleted after its list rows, with
            // its ID column mapped from the "InstanceID" source.
            Handler handler = RuleHelper.NewIfHandler(RuleType.Form);
            cancelDelete.Handlers.Add(handler);

            ActionCollection mainItemViewActions = handler.Actions;
            RuleType mainruleType = RuleType.Form;
            string mainmethod = "Delete";
            Guid mainsobject = mainItemView.ISmartObject.Guid;
            List<Mapping> maininputs = new List<Mapping>()
            {
                RuleHelper.CreateBasicMapping(MappingTargetType.SO,mainItemView.IDColumnName , MappingSourceType.Constant , "InstanceID" , Guid.Empty)
            };
            List<Mapping> mainoutputs = new List<Mapping>();

            mainItemViewActions.Add(RuleHelper.ExecuteSmartObjectMethod(mainruleType, mainmethod, mainsobject, maininputs, mainoutputs));

            // The first handler runs the delete rule only when the SaveState label equals
            // "temporary" and the InstanceID parameter is specified. The second, unconditioned
            // handler then runs the existing Close rule.
            Event cancelForm = RuleHelper.NewUnboundRule(RuleType.Form, "formrule Cancel", FormDefinition.Name, FormDefinition.Guid);
            FormDefinition.Events.Add(cancelForm);

            Handler cancelHandler = RuleHelper.NewIfHandler(RuleType.Form);
            cancelForm.Handlers.Add(cancelHandler);
            var tempSaveStateMin = FormDefinition.Controls.Cast<Control>().FirstOrDefault(ctrl => ctrl.Properties.Cast<Property>().Any(prop => prop.Name == "ControlName" && prop.Value == "hidden SaveState Data Label"));
            cancelHandler.Conditions.Add(RuleHelper.IfControlHasSpecificValue(RuleType.Form, tempSaveStateMin.Guid, "temporary"));
            cancelHandler.Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.Form, "InstanceID"));

            cancelHandler.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, cancelDelete.DefinitionGuid));

            Handler secondHandler = RuleHelper.NewIfHandler(RuleType.Form);
            cancelForm.Handlers.Add(secondHandler);
            secondHandler.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, RuleHelper.GetEventByRuleName("formrule Close", FormDefinition.Events).DefinitionGuid));

            // Looks for the form-level (SubFormGuid empty) "When Cancel Button is Clicked" event
            // and replaces the last action of its last condition-free handler, so the cancel
            // button runs "formrule Cancel".
            Event whenCancelClicked = FormDefinition.Events.Cast<Event>().FirstOrDefault(e => e.SubFormGuid == Guid.Empty && e.Properties.Cast<Property>().Any(prop => prop.Value == "When Cancel Button is Clicked"));
            Handler whenCancelClickedLastHandler = RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, whenCancelClicked);
            whenCancelClickedLastHandler.Actions[whenCancelClickedLastHandler.Actions.Count - 1] = RuleHelper.ExecuteAnotherRule(RuleType.Form, cancelForm.DefinitionGuid);

            if (SmartObject.IsCommentEnabled && SmartObject.IsDraftEnabled)
            {
                // Uses the area-item Guids stored during Create.
                AddCommentDraftRefreshRules(FormDefinition, _areaItemIdCommentSpecific, _areaItemIdCommentList);
            }
        }
    }
}
#pragma warning restore S907
