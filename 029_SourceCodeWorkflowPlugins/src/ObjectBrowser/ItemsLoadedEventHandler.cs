namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    /// <summary>
    /// Items loaded event handler
    /// </summary>
	public delegate void ItemsLoadedEventHandler(object sender);
}
