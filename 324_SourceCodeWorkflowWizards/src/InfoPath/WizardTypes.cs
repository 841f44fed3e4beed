namespace SourceCode.Workflow.Wizards.InfoPath
{
    /// <summary>
    /// The InfoPath wizard a page belongs to: the process integration, the client event or the
    /// SmartObject (server) integration.
    /// </summary>
    public enum WizardTypes
    {
        Process,
        Client,
        Server
    }
}
