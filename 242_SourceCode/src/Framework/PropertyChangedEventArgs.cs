namespace SourceCode.Framework
{
    using System;

    /// <summary>
    /// Provides data for the Managed Project property Changed event.
    /// </summary>
    public class PropertyChangedEventArgs : EventArgs, IDisposable
    {
        #region Fields
        private string _propertyName;
        private object _oldValue;
        private object _newValue;
        private bool _reference;
        private PersistableObject _item;
        private bool _warnUser;

        private bool _isDisposed = false;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyChangedEventArgs"/> class.
        /// </summary>
        /// <param name="item">The item which property has been changed..</param>
        /// <param name="propertyName">Name of a property which has been changed.</param>
        /// <param name="oldValue">Old value of a property.</param>
        /// <param name="newValue">New value of a property.</param>
        public PropertyChangedEventArgs( PersistableObject item, string propertyName, object newValue, object oldValue )
            : this( item, propertyName, newValue, oldValue, false, true )
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyChangedEventArgs"/> class.
        /// </summary>
        /// <param name="item">The item which property has been changed..</param>
        /// <param name="propertyName">Name of a property which has been changed.</param>
        /// <param name="oldValue">Old value of a property.</param>
        /// <param name="newValue">New value of a property.</param>
        /// <param name="reference">if set to <c>true</c> [reference].</param>
        /// <param name="warnUser">if set to <c>true</c> [warn user].</param>
        public PropertyChangedEventArgs( PersistableObject item, string propertyName, object newValue, object oldValue, bool reference, bool warnUser = true )
        {
            this._item = item;
            this._propertyName = propertyName;
            this._newValue = newValue;
            this._oldValue = oldValue;
            // True when the change comes from loading the original project rather than from an
            // edit.
            this._reference = reference;
            this._warnUser = warnUser;
        }
        #endregion

        /// <summary>
        /// Gets the object which is causing the event to be fired.
        /// </summary>
        public PersistableObject Item
        {
            get { return _item; }
        }

        /// <summary>
        /// Gets a value indicating whether the user should be warned of this change.
        /// </summary>
        public bool warnUser
        {
            get { return _warnUser; }
        }

        /// <summary>
        /// Gets the name of a property which has been changed.
        /// </summary>
        /// <value>The name of the property.</value>
        public string PropertyName
        {
            get { return _propertyName; }
        }

        /// <summary>
        /// Gets the old value of a property.
        /// </summary>
        /// <value>The value of the property old.</value>
        public object OldValue
        {
            get { return _oldValue; }
        }

        /// <summary>
        /// Returns <c>true</c> if the change is a result of loading the original project.
        /// </summary>
        public bool IsReference
        {
            get { return _reference; }
        }

        /// <summary>
        /// Gets the new value of a property.
        /// </summary>
        /// <value>The new value of the property.</value>
        public object NewValue
        {
            get { return _newValue; }
        }

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by this <see cref="PropertyChangedEventArgs"/> instance.
        /// </summary>
        public void Dispose()
        {
            if( this._isDisposed )
                return;

            this.Dispose( true );
            GC.SuppressFinalize( this );

            this._isDisposed = true;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose( bool disposing )
        {
            // Only references are released; PropertyName and the flags keep their values after
            // disposal.
            _newValue = null;
            _item = null;
            _oldValue = null;
        }

        /// <summary>
        /// <c>true</c> if in a disposed state; otherwise <c>false</c>.
        /// </summary>
        public bool IsDisposed
        {
            get { return this._isDisposed; }
        }

        #endregion
    }
}
