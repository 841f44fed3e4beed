using SourceCode.Workflow.Plugins.ObjectBrowser;

namespace SourceCode.Workflow.Plugins.ErrorRecovery
{
    /// <summary>
    /// The node of a plugin that failed to load: its text is the plugin's name and its description
    /// the error.
    /// </summary>
    public class RecoveryItem : ObjectBrowserItem
    {
        public RecoveryItem(ObjectBrowserPlugin plugin, string text, string error)
            : base(plugin)
        {
            Text = text;
            Description = error;
            AllowQuery = false;
        }
    }
}
