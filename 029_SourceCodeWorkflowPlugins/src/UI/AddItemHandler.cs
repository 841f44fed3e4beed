using SourceCode.Workflow.Plugins.ObjectBrowser;

namespace SourceCode.Workflow.Plugins.UI
{
    /// <summary>
    /// Handler to add items
    /// </summary>
    /// <param name="item">The item.</param>
    public delegate void AddItemHandler(IObjectBrowserItem item);
}
