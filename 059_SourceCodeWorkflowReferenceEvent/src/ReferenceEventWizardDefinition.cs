using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.ReferenceEvent
{
    /// <summary>
    /// Definition of the reference event wizard; it adds nothing to the default.
    /// </summary>
    public class ReferenceEventWizardDefinition : DefaultWizardDefinition
    {
    }
}
