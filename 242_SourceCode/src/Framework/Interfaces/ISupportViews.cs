using SourceCode.Framework.Collections;

namespace SourceCode.Framework.Interfaces
{
    /// <summary>
    /// Interface for panels that support adding views
    /// </summary>
    public interface ISupportViews<TView>
        where TView : View
    {
        /// <summary>
        /// Collection of views
        /// </summary>
        ViewCollection<TView> Views { get; }
        /// <summary>
        /// Gets or sets the view to be shown.
        /// </summary>
        /// <value>The view.</value>
        TView CurrentView { get; set; }
    }

    /// <summary>
    /// Handler for when views change
    /// </summary>
    public delegate void ViewChangedHandler(ViewChangedArgs e);
}
