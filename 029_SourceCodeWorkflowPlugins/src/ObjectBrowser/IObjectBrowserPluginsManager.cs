using System;
using System.Collections.Generic;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
	/// <summary>
	/// ObjectBrowserPluginManager
	/// </summary>
	public interface IObjectBrowserPluginsManager : IDisposable
	{
		/// <summary>
		/// Gets the object browser plugins.
		/// </summary>
		/// <value>The object browser plugins.</value>
		List<IObjectBrowserPlugin> ObjectBrowserPlugins { get; }
        /// <summary>
        /// Searches found results in all the plugins
        /// </summary>
        /// <param name="searchString">The Search string.</param>
        /// <param name="searchResults">The Search results.</param>
        void Search(string searchString, ObjectBrowserItemCollection searchResults, bool quickSearch);
		/// <summary>
		/// Gets or sets the site.
		/// </summary>
		/// <value>The site.</value>
		IServiceProvider Site { get; set; }

		/// <summary>
		/// Gets the service.
		/// </summary>
		/// <param name="serviceType">Type of the service.</param>
		object GetService(Type serviceType);

		/// <summary>
		/// Gets a value indicating whether this instance is disposed.
		/// </summary>
		/// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
		bool IsDisposed { get; }

		/// <summary>
		/// Refreshes the plugins using the specified site.
		/// </summary>
		/// <param name="site">The site.</param>
		void Refresh(IServiceProvider site);
	}
}
