namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    #region Using Directives

    using System;

    using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;
    using SourceCode.Workflow.Design.InfoPath.FormTemplate.Validation;

    #endregion Using Directives

    /// <summary>
    /// Defines a designer template object.
    /// </summary>
    public abstract class DesignerObject :
        IDesignerObject,
        IDisposable
    {
        #region Events

        /// <summary>
        /// Notifies when a property about to change.
        /// </summary>
        public event EventHandler<PropertyEventArgs>
            PropertyChanging;

        /// <summary>
        /// Occurs when the parent is set.
        /// </summary>
        public event EventHandler<EventArgs>
            ParentSet;

        #endregion Events

        /// <summary>
        /// Raises the <see cref="PropertyChanging"/> event.
        /// </summary>
        /// <param name="e">A <see cref="PropertyEventArgs"/> object that contains the event data.</param>
        protected void OnPropertyChanging(PropertyEventArgs e)
        {
            // Raised before the value changes, so handlers see the old state and can throw to
            // cancel.
            if (PropertyChanging != null)
                PropertyChanging(this, e);
        }

        /// <summary>
        /// Raises the <see cref="ParentSet"/> event.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs"/> object that contains the event data.</param>
        protected void OnParentSet(EventArgs e)
        {
            if (ParentSet != null)
                ParentSet(this, e);
        }

        IDesignerObject _parent;
        bool _isDisposed;

        #region Properties

        /// <summary>
        /// Gets the Parent of the <see cref="SourceCode.Workflow.Design.InfoPath.FormTemplate.DesignerObject"/> object.
        /// </summary>
        public IDesignerObject Parent
        {
            get { return _parent; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Sets the Parent of the <see cref="SourceCode.Workflow.Design.InfoPath.FormTemplate.DesignerObject"/> object.
        /// </summary>
        public void SetParent(IDesignerObject parent)
        {
            // A null parent is rejected; use ResetParent to detach.
            if (parent == null)
                throw new ArgumentNullException("parent");

            _parent = parent;

            EventArgs e = new EventArgs();
            // Raised after the field is set, so handlers read the new Parent.
            OnParentSet(e);
        }

        /// <summary>
        /// Resets the Parent of the <see cref="SourceCode.Workflow.Design.InfoPath.FormTemplate.DesignerObject"/> object.
        /// </summary>
        public void ResetParent()
        {
            // No event is raised here, unlike SetParent.
            _parent = null;
        }

        /// <summary>
        /// Checks whether the object has dependencies.
        /// </summary>
        public virtual bool HasDependencies()
        {
            return false;
        }

        /// <summary>
        /// Checks whether the object can be removed.
        /// </summary>
        public virtual bool SupportEditing()
        {
            return true;
        }

        #endregion Methods

        #region Helpers

        /// <summary>
        /// Validates the specified input.
        /// </summary>
        /// <param name="key">The validation key.</param>
        /// <param name="name">The name of the validated argument.</param>
        /// <param name="value">The value of the validated argument.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.ArgumentException"></exception>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>
        protected virtual void ValidateArgument(string key, string name, object value)
        {
            // Every key is null-checked first, so a null value fails with ArgumentNullException
            // even for unknown keys.
            if (!ArgumentValidator.IsNotNull(value))
                throw new ArgumentNullException(name);

            if (key.CompareTo("IsUri") == 0)
            {
                // An argument named wsdlurl, in any case, is exempt from the URL format check but
                // still must not be null.
                if (!name.Equals("wsdlurl", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!ArgumentValidator.IsNotNull(value) || !ArgumentValidator.IsUri(value.ToString()))
                        throw new ArgumentException(string.Format("{0} is not a valid URL.", name));
                }
            }
            else if (key.CompareTo("IsRelativeUri") == 0)
            {
                if (!ArgumentValidator.IsNotNull(value) || !ArgumentValidator.IsRelativeUri(value.ToString()))
                    throw new ArgumentException(name);
            }
        }

        /// <summary>
        /// Validates the specified input.
        /// </summary>
        protected virtual void ValidateArgument(ValidateThat key, string name, object value)
        {
            // Maps the enum to its string name, so enum members must match the string keys
            // exactly.
            ValidateArgument(key.ToString(), name, value);
        }

        #endregion Helpers

        #region Destructor

        /// <summary>
        /// Destructor.
        /// </summary>
        ~DesignerObject()
        {
            // Both the finalizer and Dispose(bool) only drop references.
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
            // Dropping handlers and the parent breaks reference chains between designer objects.
            ParentSet       = null;
            PropertyChanging = null;
            _parent         = null;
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
