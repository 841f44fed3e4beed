using System;
using System.ComponentModel;
using System.Drawing;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
	/// <summary>
	/// Item within the ObjectBrowser
	/// </summary>
	public interface IObjectBrowserItem : IObjectBrowserItemsContainer, INotifyPropertyChanged
	{
        /// <summary>
        /// Raised when the filtering applied to this item changes. FilterResultTypes distinguishes
        /// a direct match from a match found only in a descendant; in the second case the item
        /// stays in the tree so the matching child can be reached.
        /// </summary>
        event EventHandler<FilteringChangedEventArgs> FilterChanged;

		/// <summary>
		/// Fires when item visibility changes
		/// </summary>
		event EventHandler<VisibilityEventArgs> VisibilityChanged;
		/// <summary>
		/// Gets the number of menu items required by the item.
		/// </summary>
        /// <value>The menu items count.</value>
		int MenuItemsCount { get; }
		/// <summary>
		/// Gets or sets the image.
		/// </summary>
		/// <value>The image.</value>
		ObjectBrowserImage Image { get; set; }
		/// <summary>
		/// Gets or sets the collapsed image.
		/// </summary>
		/// <value>The collapsed image.</value>
		ObjectBrowserImage CollapsedImage { get; set; }
		/// <summary>
		/// Gets or sets the text.
		/// </summary>
		/// <value>The text.</value>
		string Text { get; set; }
		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>The description.</value>
		string Description { get; set; }
		/// <summary>
		/// Must be provided (even though DragDrop service may allow other native drag-drop events) or drag-drop will not be allowed.
		/// </summary>
		/// <value>The drag data.</value>
		object DragData { get; }
		/// <summary>
		/// Gets the data format of the <see cref="DragDataObject"/>.
		/// </summary>
		/// <value>The drag data format.</value>
		string DragDataFormat { get; }
		/// <summary>
		/// Gets the drag data object that is passed to the designer.
		/// </summary>
		/// <value>The drag data object.</value>
		object DragDataObject { get; }
		/// <summary>
		/// Queries the menu.
		/// </summary>
		/// <param name="e">The <see cref="SourceCode.Workflow.Plugins.ObjectBrowser.QueryMenuEventArgs"/> instance containing the event data.</param>
		void QueryMenu(QueryMenuEventArgs e);

		/// <summary>
		/// Gets the tag: any object can be assigned to a tag.
		/// </summary>
		/// <value>The tag.</value>
		object Tag { get; }
		/// <summary>
		/// Gets or sets a value indicating whether [allow query].
		/// </summary>
		/// <value><c>true</c> if [allow query]; otherwise, <c>false</c>.</value>
		bool AllowQuery { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [allow drag].
		/// </summary>
		/// <value><c>true</c> if [allow drag]; otherwise, <c>false</c>.</value>
		bool AllowDrag { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [allow drop].
		/// </summary>
		/// <value><c>true</c> if [allow drop]; otherwise, <c>false</c>.</value>
		bool AllowDrop { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [allow name edit].
		/// </summary>
		/// <value><c>true</c> if [allow name edit]; otherwise, <c>false</c>.</value>
		bool AllowNameEdit { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is visible.
		/// </summary>
		/// <value><c>true</c> if this instance is visible; otherwise, <c>false</c>.</value>
		bool IsVisible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [allow non K2 formats].
        /// </summary>
        /// <value><c>true</c> if [allow non K2 formats]; otherwise, <c>false</c>.</value>
        bool AllowNonK2Formats { get; set; }
		/// <summary>
		/// Gets or sets the object browser plugin.
		/// </summary>
		/// <value>The object browser plugin.</value>
        ObjectBrowserPlugin ObjectBrowserPlugin { get; set; }

		/// <summary>
		/// Refreshes this instance.
		/// </summary>
		void Refresh();
		/// <summary>
		/// Gets or sets the parent.
		/// </summary>
		/// <value>The parent.</value>
		ObjectBrowserItem Parent { get; set; }
		/// <summary>
		/// Searches this instance.
		/// </summary>
		/// <param name="searchString">The Search string.</param>
		/// <param name="searchResults">The Search results.</param>
        void Search(string searchString, ObjectBrowserItemCollection searchResults, bool quickSearch);

		/// <summary>
		/// Registers the type/name of this instance.
		/// </summary>
		void RegisterMetaData(string registerType);
        /// <summary>
		/// Called when the context has changed
		/// </summary>
		/// <param name="oldContext">The old contex.</param>
		/// <param name="newContext">The new context.</param>
		void ContextChanged(object oldContext, object newContext);
		/// <summary>
		/// Occurs when [on items refreshing].
		/// </summary>
		event ItemsRefreshedHandler OnItemsRefreshing;
		/// <summary>
		/// Occurs when [on items refreshed].
		/// </summary>
		event ItemsRefreshedHandler OnItemsRefreshed;

        /// <summary>
        /// Gets or sets the contained types.
        /// </summary>
        /// <value>The contained types.</value>
        Type[] ContainedTypes { get; set; }

        /// <summary>
        /// Sets the filter.
        /// </summary>
        /// <param name="filter">The filter.</param>
        void SetFilter(Type[] filter);
	}
}
