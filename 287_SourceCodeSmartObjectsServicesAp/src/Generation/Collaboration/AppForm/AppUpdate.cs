/*
 * Builds the update-type form for the primary app component and later adds its rules. The
 * constructor names and classifies the intermediate form and registers it with the primary
 * component so other generators can find it. Create builds the form definition with a submit
 * action bar and adds an ApplicationTypeID parameter, an approver tab when the workflow begins
 * with a user step, a hidden SaveState label, the primary item and list views, and relative
 * parameters. Update expects a definition stored under the intermediate form's Guid; it reloads
 * that definition and adds the close, form-type and title rules.
 */
using System;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.SmartObjects.Services.AppWizard.Debugging;
using Event = SourceCode.Forms.Authoring.Eventing.Event;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Collaboration.AppForm
{
    class AppUpdate : DataApproval.FormBase
    {
        internal AppUpdate(AppCreator appCreator)
            : base(appCreator)
        {
            //Define new form
            _iForm.ObjectName = "AppUpdate";
            _iForm.FormType = FormType.Update;
            _iForm.Category = hm.FormatCategory(CategoryType.Forms);
            // SystemName is derived from ObjectName, so ObjectName must be assigned before this
            // line.
            _iForm.SystemName = IntermediateForm.FormatSystemName(hm, _iForm.ObjectName);
            _iForm.FriendlyName = IntermediateForm.FormatDisplayName(hm, _iForm.FriendlyObjectName);
            // Records the concrete generator type on the intermediate form.
            _iForm.ClassType = this.GetType();

            //Save the form's name in the cache, so other objects can refer to it.
            hm.GetAppComponent(AppComponentType.AppPrimary).IntermediateForms.Add(_iForm);
        }


        public override void Create()
        {
            // FirstOrDefault gives null when no primary component exists, and that null is passed
            // on to AddRelativeParameters.
            IntermediateAppComponent app = _appCreator.IApp.AppComponents.FirstOrDefault(ac => ac.AppComponentType == AppComponentType.AppPrimary);
            IntermediateView actionBar = (IntermediateView)hm.GetFrameworkObject(FrameworkType.ActionBarSubmit);
            FormDefinition = Generate(_iForm.SystemName, _iForm.FriendlyName, new Guid[] { actionBar.Guid }, false);

            StyleFormStandards(FormDefinition, true);

            //Key for updates
            Base.FormBase.AddParameter(FormDefinition, "ApplicationTypeID", ParameterDataType.Text, "");

            IntermediateView itemPrimary = hm.GetView(ViewSubType.ItemPrimary, hm.FamilyTree.Name);

            // The three nested checks mean Steps[0] is read only when a workflow exists and has at
            // least one step; the approver tab is added only when that first step is a user step.
            if (hm.Workflow != null)
            {
                if (hm.Workflow.Steps.Count > 0)
                {
                    if (hm.Workflow.Steps[0].Type == WorkflowStepType.User)
                    {
                        Base.FormBase.AddViewToFormTab("Workflow Approver",
                                                  true,
                                                  true,
                                                  1,
                                                  hm.GetView(ViewType.Item, ViewSubType.WorkflowStep, hm.Workflow.Steps[0].SystemName).Guid,
                                                  FormDefinition.Panels[0],
                                                  FormDefinition.Guid,
                                                  FormDefinition.Name,
                                                  FormDefinition.Controls,
                                                  FormDefinition.Events);
                    }
                }
            }

            // The label is added to the form's Controls before it is placed in the grid.
            Control destinationControl = ControlCreator.CreateDataLabel("hidden SaveState Data Label", false);
            FormDefinition.Controls.Add(destinationControl);

            // Puts the label at position (3, 0) of a new hidden grid created with the arguments 4
            // and 1 in the first panel's areas.
            ControlCreator.AddControlToGrid
            (
                3,
                0,
                destinationControl,
                ControlCreator.CreateGridControl("hidden Grid", 4, 1, FormDefinition.Controls, FormDefinition.Panels[0].Areas)
            );

            AddPrimaryAndSecondaryViews(ViewSubType.ItemPrimary, ViewSubType.ListStandard, 1, FormDefinition);

            Base.FormBase.AddRelativeParameters(FormDefinition, app, itemPrimary, true);

        }


        public override void Update()
        {
            IntermediateView itemPrimary = hm.GetView(ViewSubType.ItemPrimary, hm.FamilyTree.Name);
            // Replaces whatever FormDefinition held with the stored definition, so rules are added
            // to the saved form and not to an in-memory copy.
            FormDefinition = new Form(ConnectionSettings.FormsManager.GetFormDefinition(_iForm.Guid));
            _appCreator.DebugOutput.WriteStringToDebugLog(ArtifactType.Artefact_Form, FormDefinition.ToXml(), DebugOutput.GetCurrentMethod(), FormDefinition.Name, DebugOutput.GetLineNumber(), false);
            
            // When the form closes, it navigates to the app's landing form.
            Base.FormBase.AddFormruleClose(RuleHelper.NavigateToForm(RuleType.Form, hm.LandingFormId), FormDefinition);
            
            AddFormRules(_iForm.FormType, FormDefinition);
            
            // The title detail is attached to the form's "formrule Load" event.
            StoreFormTitleDetail(hm.DisplayName, _iForm.FriendlyObjectName, itemPrimary.ObjectName, FormDefinition.Name, RuleHelper.GetEventByRuleName("formrule Load", FormDefinition.Events));
        }
    }
}
