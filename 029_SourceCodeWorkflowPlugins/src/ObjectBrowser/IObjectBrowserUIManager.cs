using System;
using System.Collections;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
	/// <summary>
	/// ObjectBrowser Context Manager is resposible for the Context Menu of items in the ObjectBrowser.
	/// </summary>
	public interface IObjectBrowserUIManager : IDisposable
	{
		/// <summary>
		/// Gets/sets the ObjectBrowserPlugin whose items are shown on the treeview
		/// <see cref="ObjectBrowserPlugin"/>
		/// </summary>
		/// <value>The selected plugin.</value>
		IObjectBrowserPlugin SelectedPlugin { get; set; }
		/// <summary>
		/// Gets/sets the context.
		/// <see cref="Context"/>
		/// </summary>
		/// <value>The context.</value>
		object Context { get; set; }
		/// <summary>
		/// Gets the state.
		/// </summary>
		/// <value>The state.</value>
		UIState State { get; }

        /// <summary>
        /// Gets the object browser trees.
        /// </summary>
        /// <value>The object browser trees.</value>
		Hashtable ObjectBrowserTrees { get; }
	}
}
