namespace SourceCode.Workflow.Wizards.InfoPath
{
    /// <summary>
    /// The page of an InfoPath wizard that shows the wizard's actions.
    /// </summary>
    public enum WizardPageType
    {
        Welcome,
        Summary
    }
}
