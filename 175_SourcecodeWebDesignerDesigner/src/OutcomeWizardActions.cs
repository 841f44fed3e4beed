/*
 * The action choices for the outcome wizard: Default, None or Workflow.
 */
namespace Sourcecode.WebDesigner.Designer
{
    public enum OutcomeWizardActions
    {
        Default,
        None,
        Workflow
    }
}
