using SourceCode.Workflow.Plugins.ObjectBrowser;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
    /// <summary>
    /// Event arguments for the DataBrowserPlugin that include the category 
    /// and the visibility.
    /// </summary>
    internal class FieldCategoryVisibilityEventArgs : VisibilityEventArgs
    {
        /// <summary>
        /// The category is fixed at construction; the visible flag is kept by the base class.
        /// </summary>
        public FieldCategoryVisibilityEventArgs(string category, bool visible) : base(visible)
        {
            this.Category = category;
        }

        /// <summary>
        /// The category that has a new visibility setting.
        /// </summary>
        public string Category
        { get; private set; }
    }
}
