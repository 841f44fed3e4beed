namespace SourceCode.Framework
{
using System;
	using System.ComponentModel;

	/// <summary>
	/// Contains the details of an item being added to or removed from a PersistableContainerObject.
	/// </summary>
	public class ItemChangeEventArgs : EventArgs, IDisposable
	{
		private PersistableObject _item;
		private PersistableContainerObject _container;
		private bool _isDisposed;

		/// <summary>
		/// Initializes a new instance of the <see cref="ItemChangeEventArgs"/> class.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <param name="container">The container.</param>
		public ItemChangeEventArgs(PersistableObject item, PersistableContainerObject container)
		{
			// Both values may be null; the handlers in the container check Item for null before
			// they use it.
			_item = item;
			_container = container;
		}

		/// <summary>
		/// Gets the Item in question.
		/// </summary>
		/// <value><see cref="PersistableObject"/></value>
		public PersistableObject Item
		{
			get { return _item; }
		}

		/// <summary>
		/// Gets the Container that holds the Item in question.
		/// </summary>
		/// <value><see cref="PersistableContainerObject"/>.</value>
		public PersistableContainerObject Container
		{
			get { return _container; }
		}

        /// <summary>
        /// Disposes of resources associated with this object.
        /// </summary>
        public void Dispose()
        {
            // A second call does nothing, so disposing the arguments again after a handler already
            // did is harmless.
            if (this._isDisposed) {
                return;
            }
            
            Dispose(true);
            GC.SuppressFinalize(this);
            
            // The flag is set only after Dispose(bool) finishes, so an exception there leaves the
            // object not marked as disposed.
            this._isDisposed = true;
        }

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing">
		/// <c>True</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			// Only the references are cleared; the item and the container are not disposed.
			_item = null;
			_container = null;
		}

		/// <summary>
		/// Gets a value indicating whether this instance is disposed.
		/// </summary>
		public bool IsDisposed
		{
			get { return _isDisposed; }
		}
	} 
}
