/*
 * Adds a "Lookup Settings" tab to the data-approval administration form, but only when the
 * SmartObject has editable lookup list views or editable workflow-step list views. Each lookup
 * view and then each workflow-step view is placed on that tab. The method returns the next free
 * form tab index to the base class.
 */
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.SmartObjects.Services.AppWizard.Debugging;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.AppForm;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval.AppForm
{
    class Administration : Base.AppForm.Administration
    {
        internal Administration(AppCreator appCreator) : base(appCreator) { }

        protected override int AddAppSpecificContent(int tabIndex)
        {
            Panel panelAdmin;
            var lookupViews = SmartObject.GetViewsByType(ViewType.ListEditable, ViewSubType.Lookup);
            var workflows = SmartObject.GetViewsByType(ViewType.ListEditable, ViewSubType.WorkflowStep);
            // When there are no such views, no tab is created and tabIndex is returned unchanged.
            if (lookupViews.Count + workflows.Count > 0)
            {
                panelAdmin = CreateNewTab("Lookup Settings", tabIndex++, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
                FormDefinition.Panels.Add(panelAdmin);

                // Ordering inside the new tab restarts at 1, separately from the form-level
                // tabIndex, with lookup views first and workflow-step views after them.
                int iTabIndex = 1;
                foreach (IntermediateView lookupView in lookupViews)
                {
                    AddViewToFormTab(lookupView.ISmartObject.FriendlyName, true, true, iTabIndex++, lookupView.Guid, panelAdmin, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
                }

                foreach (IntermediateView designTimeStepView in workflows)
                {
                    // The area title is the friendly name of the workflow step whose SystemName
                    // equals the view's ObjectName.
                    AddViewToFormTab(SmartObject.Workflow.Steps.Cast<IntermediateWorkflowStep>().FirstOrDefault(step => step.SystemName == designTimeStepView.ObjectName).FriendlyName, true, true, iTabIndex++, designTimeStepView.Guid, panelAdmin, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
                }
            }

            return tabIndex;
        }
    }
}
