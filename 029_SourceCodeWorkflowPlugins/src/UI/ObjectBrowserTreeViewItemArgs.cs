using System;
namespace SourceCode.Workflow.Plugins.UI
{
	/// <summary>
	/// Provides data for the <see cref="ObjectBrowserTreeView.SelectedItemChanged"/> event
	/// </summary>
	public class ObjectBrowserTreeViewItemArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ObjectBrowserTreeViewItemArgs"/> class.
		/// </summary>
		public ObjectBrowserTreeViewItemArgs() { }

		/// <summary>
		/// Initializes a new instance of the ObjectBrowserTreeViewItemArgs class.
		/// </summary>
		/// <param name="item">The selected item</param>
		public ObjectBrowserTreeViewItemArgs(ObjectBrowserTreeViewItem item)
		{
			// No null check here, so Item may be null; the parameterless constructor also leaves
			// it null until assembly code sets it through the internal setter.
			this.Item = item;
		}

		/// <summary>
		/// Gets the selected item.
		/// </summary>
		/// <returns>The selected item, as an <see cref="ObjectBrowserTreeViewItem"/></returns>
		public ObjectBrowserTreeViewItem Item { get; internal set; }
	}
}
