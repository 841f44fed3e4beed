namespace SourceCode.Workflow.Runtime.Management
{
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">The event args.</param>
    public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);

    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">The event args.</param>
    public delegate void InfoEventHandler(object sender, InfoEventArgs e);
}
