namespace SourceCode.Workflow.Wizards.SimpleRules
{
    /// <summary>
    /// Asks the owner whether the sender's content may be accepted.
    /// </summary>
    public delegate bool ValidateEventHandler(object sender);
}
