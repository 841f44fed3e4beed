using System;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    /// <summary>
    /// Data of a click on an ObjectBrowser menu item.
    /// </summary>
    public class MenuItemClickEventArgs : EventArgs
    {
    }
}
