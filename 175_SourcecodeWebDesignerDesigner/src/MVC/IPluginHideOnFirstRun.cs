namespace Sourcecode.WebDesigner.Designer.MVC
{
    /// <summary>
    /// This interface allows that designer plugins can be hidden on first run. The designer uses the bool value in order
    /// to hide or show the page on the first run of the plugin.
    /// </summary>
    public interface IPluginHideOnFirstRun
    {
        /// <summary>
        /// When true, the designer hides this page on the plugin's first run.
        /// </summary>
        bool HidePageOnFirstLoad { get; }

    }
}
