/*
 * Contract for a component exposing a settable object browser tree view.
 */
using SourceCode.Workflow.Plugins.UI;

namespace SourceCode.MelneLin
{
    public interface IObjectBrowser
    {
        #region Properties

        ObjectBrowserTreeView ObjectBrowserTreeView { get; set; }

        #endregion
    }
}
