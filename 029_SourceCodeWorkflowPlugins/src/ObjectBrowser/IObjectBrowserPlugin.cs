using System;
using System.Collections.Generic;
using SourceCode.Workflow.WizardFramework.Interfaces;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
	/// <summary>
	/// Summary description for IObjectBrowserPlugin.
	/// </summary>
	public interface IObjectBrowserPlugin : IDisposable
    {
        /// <summary>
        /// Gets the root item.
        /// </summary>
        /// <value>The root.</value>
        ObjectBrowserItem RootItem { get; }
        /// <summary>
        /// Gets the images.
        /// </summary>
        /// <value>The images.</value>
        Dictionary<string, ObjectBrowserImage> Images { get; }

        /// <summary>
        /// Fires when the plugin is to be reset.
        /// </summary>
        event EventHandler ResetPlugin;
        /// <summary>
        /// Resets this instance.
        /// </summary>
        void Reset();
		/// <summary>
		/// Gets/sets the main window handle of the client application, this is usefull for displaying dialogs.
		/// </summary>
		/// <value>The window handle.</value>
		IntPtr WindowHandle { get; set; }

        /// <summary>
        /// Activates this instance.
        /// </summary>
        void Activate();
		/// <summary>
		/// If the context accepts no contexts then this plugin will be visible if this value is true.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is visible with no context; otherwise, <c>false</c>.
		/// </value>
		bool IsVisibleWithNoContext { get; set; }

		/// <summary>
		/// If this is true then the <see cref="IsVisibleWithNoContext"/> will not respond as a property.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [requires context]; otherwise, <c>false</c>.
		/// </value>
		bool RequiresContext { get; set; }

        /// <summary>
        /// Fires when <see cref="Context"/> has changed.
        /// </summary>
        event EventHandler<ContextChangedEventArgs> ContextChanged;
        /// <summary>
        /// Fires when the SearchString has changed.
        /// </summary>
        event EventHandler<FilteringChangedEventArgs> FilterChanged;
        /// <summary>
        /// Fires when the Item has become visible.
        /// </summary>
        event EventHandler<VisibilityEventArgs> VisibilityChanged;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is visible.
        /// </summary>
        /// <value><c>true</c> if this instance is visible; otherwise, <c>false</c>.</value>
        bool IsVisible { get; set; }
        /// <summary>
        /// This is used when switching plugins.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [reset pending]; otherwise, <c>false</c>.
        /// </value>
        bool ResetPending { get; set; }
        /// <summary>
        /// Gets/sets the context of the plugin.
        /// How the service determines the Context is up to the ObjectBrowser.
        /// </summary>
        /// <value>The context.</value>
        object Context { get; set; }
		/// <summary>
		/// Gets or sets the site.
		/// </summary>
		/// <value>The site.</value>
		IServiceProvider Site { get; set; }
		/// <summary>
		/// Gets the service.
		/// </summary>
		/// <param name="serviceType">Type of the service.</param>
		object GetService( Type serviceType );
        /// <summary>
		/// Typically user has applied the filter and we should perform a Search
        /// Results can be returned even if the item is not explicitly a match
        /// as long as when the tree is filtered all anscestors are expanded to the matching child.
		/// </summary>
		/// <param name="searchString">The Search string.</param>
		/// <param name="searchResults">The Search results.</param>
        void Search(string searchString, ObjectBrowserItemCollection searchResults, bool quickSearch);
        /// <summary>
        /// Gets or sets the types the items in this source will be.
        /// </summary>
        /// <value>The type of the container.</value>
        Type[] ContainedTypes { get; set; }

        /// <summary>
        /// Gets/sets the filter to add to the plugin to only display the required entities.
        /// </summary>
        /// <value>The filter.</value>
        Type[] Filter { get; set; }
	}
}
