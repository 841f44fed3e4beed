namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    #region Using Directives

    using System;

    using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;

    #endregion Using Directives

    /// <summary>
    /// Represents a collection event.
    /// </summary>
    public class CollectionEventArgs : EventArgs,
        IDisposable
    {
        /// <summary>
        /// Which members are set depends on the constructor. Index is -1 unless an index is given,
        /// and Parent is null unless a parent is given.
        /// </summary>
        object _item;
        IDesignerObject _parent;
        /// <summary>
        /// -1 means no index was supplied, as in remove events.
        /// </summary>
        int _index = -1;

        bool _isDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionEventArgs"/> class with a specified object.
        /// </summary>
        public CollectionEventArgs(object item)
        {
            _item   = item;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionEventArgs"/> class with a specified object and index.
        /// </summary>
        public CollectionEventArgs(object item, int index)
        {
            _item   = item;
            _index  = index;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionEventArgs"/> class with a specified object and parent object.
        /// </summary>
        public CollectionEventArgs(object item, IDesignerObject parent)
        {
            _item   = item;
            _parent = parent;
        }

        /// <summary>
        /// Gets the object in the event.
        /// </summary>
        public object Item
        {
            get { return _item; }
        }

        /// <summary>
        /// Gets the index of the object in the event.
        /// </summary>
        public int Index
        {
            get { return _index; }
        }

        /// <summary>
        /// Gets the parent of the object in the event.
        /// </summary>
        public IDesignerObject Parent
        {
            get { return _parent; }
        }

        #region Destructor

        /// <summary>
        /// Destructor.
        /// </summary>
        ~CollectionEventArgs()
        {
            Dispose(false);
            _isDisposed = true;
        }

        #endregion Destructor

        #region IDisposable

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="disposing">True if the object was explicitly disposed.</param>
        protected virtual void Dispose(bool disposing)
        {
            // This only drops references; the item itself is not disposed.
            _item   = null;
            _parent = null;
        }

        /// <summary>
        /// Gets whether the object has been disposed of.
        /// </summary>
        /// <value>True if the object has been disposed of.</value>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion IDisposable
    }
}
