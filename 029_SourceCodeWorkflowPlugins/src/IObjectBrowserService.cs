#region Imports

using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using SourceCode.Framework;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.WizardFramework.Interfaces;
using SourceCode.Workflow.WizardFramework;

#endregion

namespace SourceCode.Workflow.Plugins
{
	/// <summary>
	/// ObjectBrowserService displays the available objects that may be dragged on the designer.
	/// </summary>
	public interface IObjectBrowserService : IContextBrowserService, IServiceProvider, IDisposable, IEnvironmentService
    {
        /// <summary>
        /// If false the right-click contexts provided by the plugins will not be available to the users.
        /// </summary>
        /// <value><c>true</c> if [can change context]; otherwise, <c>false</c>.</value>
        bool CanChangeContext { get; set; }
        /// <summary>
        /// Gets or sets the selected path.
        /// </summary>
        /// <value>The selected path.</value>
        /// <returns>
        /// The selected path within the tree.
        /// </returns>
        List<TreeItemState> SelectedPath { get; set; }
        /// <summary>
        /// Gets/sets the main window handle of the client application, this is usefull for displaying dialogs.
        /// </summary>
        /// <value>The window handle.</value>
        IntPtr WindowHandle { get; set; }        
        /// <summary>
        /// When the plugins are added to this service the context will be set.
        /// This context is specific to the object that is using the ObjectBrowserService.
        /// </summary>
        /// <value>The context.</value>
        /// <remarks>
        /// When the service is disposed then the context is set to null.
        /// </remarks>
        object Context { get; set; }     
        /// <summary>
        /// Often times a SiteService will require a parent object so that the services hng together, if not
        /// specified the Site is set as the parent object when the services are loaded.
        /// </summary>
        /// <value>The parent.</value>
        object Parent { get; set; }
        /// <summary>
        /// Gets the ObjectBrowserPluginsManager associtaed with this service.
        /// The ObjectBrowserPluginManager is resposible for managing all the plugins in this service.
        /// <see cref="IObjectBrowserPluginsManager"/>
        /// </summary>
        /// <value>The object browser plugins manager.</value>
        IObjectBrowserPluginsManager ObjectBrowserPluginsManager { get; }
        /// <summary>
        /// Gets the ObjectBrowserUIManager associtaed with this service.
        /// The ObjectBrowserUIManager is resposible for the diaplying of the contextmenua dn treeview of the service.
        /// <see cref="IObjectBrowserUIManager"/>
        /// </summary>
        /// <value>The user interface manager.</value>
        IObjectBrowserUIManager ObjectBrowserUIManager { get; }

        /// <summary>
		/// This event is raised when the selected path changes in the tree view
		/// </summary>
		event EventHandler<SelectedPathChangedEventArgs> SelectedPathChanged;

        /// <summary>
        /// Sets a filter on the browser
        /// </summary>
        /// <param name="filter">The filter.</param>
        void SetFilter(Type[] filter);

        /// <summary>
        /// Clears the filter
        /// </summary>
        void ResetFilter();
	}
}
