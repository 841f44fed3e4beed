namespace SourceCode.Workflow.Wizards.SmartObjects
{
    /// <summary>
    /// What the SmartObject wizard configures: an event in a process, a field part of a field, or
    /// itself as a plain wizard.
    /// </summary>
    public enum SmartObjectWizardMode
    {
        Wizard,
        Event,
        FieldPart
    }
}
