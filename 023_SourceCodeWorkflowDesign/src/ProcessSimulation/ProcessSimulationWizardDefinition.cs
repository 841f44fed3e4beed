/*
 * Wizard definition for process simulation; its Dispose override only forwards to the base class.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.ProcessSimulation
{
    public class ProcessSimulationWizardDefinition : WizardDefinition
    {
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
