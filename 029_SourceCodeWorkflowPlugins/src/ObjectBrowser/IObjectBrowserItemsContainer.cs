using System;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    /// <summary>
	/// Interface used to define an item which can contain items
	/// </summary>
	public interface IObjectBrowserItemsContainer : IDisposable
	{
		/// <summary>
		/// This event is raised when an item will be added
		/// </summary>
		event EventHandler<ItemAddEventArgs> OnItemAdding;

        /// <summary>
        /// This event is raised after an item is added
        /// </summary>
        event EventHandler<ItemAddEventArgs> OnItemAdded;

		/// <summary>
		/// This event is raised when an item is about to be removed
		/// </summary>
		event EventHandler<ItemRemoveEventArgs> OnItemRemoving;

		/// <summary>
		/// This event is raised after an item has been removed
		/// </summary>
		event EventHandler<ItemRemoveEventArgs> OnItemRemoved;

		/// <summary>
		/// This event is raised when ALL items are cleared
		/// </summary>
		event EventHandler<EventArgs> OnClear;

        /// <summary>
        /// This event is raised when the items are loaded.
        /// </summary>
        event ItemsLoadedEventHandler LoadItemsCompleted;
        /// <summary>
        /// Gets a value indicating whether this instance is supporting asynchronous loading.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is supporting asynchronous loading; otherwise, <c>false</c>.
        /// </value>
        bool SupportsAsyncLoading { get; }
        /// <summary>
        /// Gets a value indicating whether this instance is loaded.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is loaded; otherwise, <c>false</c>.
        /// </value>
        bool ItemsLoaded { get; }
        /// <summary>
        /// Method used to load the items
        /// </summary>
        void LoadItems();
        /// <summary>
        /// If ObjectBrowserPlugin.AsynchronousItemLoading is set to true, then this method can be called to stop the operation.
        /// </summary>
        void CancelAsyncLoading();
        /// <summary>
        /// Gets a value indicating whether this instance is loading items in progress
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is loading; otherwise, <c>false</c>.
        /// </value>
        bool ItemsLoading { get; }
        /// <summary>
		/// Returns the collection of items
		/// </summary>
		ObjectBrowserItemCollection Items{get;}		
	}
}
