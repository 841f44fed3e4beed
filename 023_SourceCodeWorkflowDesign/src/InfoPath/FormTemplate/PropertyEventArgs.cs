namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    #region Using Directives

    using System;

    #endregion Using Directives

    /// <summary>
    /// Represents a property event.
    /// </summary>
    public class PropertyEventArgs : EventArgs,
        IDisposable
    {
        string _propertyName;
        object _oldValue;
        object _newValue;

        bool _isDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyEventArgs"/> class with a specifed property name and values.
        /// </summary>
        internal PropertyEventArgs(string propertyName, object oldValue, object newValue)
        {
            // Empty names are rejected as well as null.
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentNullException("propertyName");

            _propertyName   = propertyName;
            _oldValue       = oldValue;
            _newValue       = newValue;
        }

        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        public string PropertyName
        {
            get { return _propertyName; }
        }

        /// <summary>
        /// Gets the old value of the property.
        /// </summary>
        public object OldValue
        {
            get { return _oldValue; }
        }

        /// <summary>
        /// Gets the new value of the property.
        /// </summary>
        public object NewValue
        {
            get { return _newValue; }
        }

        #region Destructor

        /// <summary>
        /// Destructor.
        /// </summary>
        ~PropertyEventArgs()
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
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Old and new values are dropped without being disposed.
            _propertyName   = null;
            _oldValue       = null;
            _newValue       = null;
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
