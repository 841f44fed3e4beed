using System;
using System.ComponentModel;
using System.Diagnostics;

namespace SourceCode.Workflow.Wizards.Forms.ViewModels
{
    /// <summary>
    /// Base class for all ViewModel classes in the application.
    /// It provides support for property change notifications 
    /// and has a DisplayName property.  This class is abstract.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected ViewModelBase()
        {
            // This self-subscription lets subclasses react to their own changes by overriding
            // PropertyChangedHandler. Because of it, PropertyChanged is not null after
            // construction unless the handler is removed.
            this.PropertyChanged += new PropertyChangedEventHandler(PropertyChangedHandler);
        }

        protected virtual void PropertyChangedHandler(object obj, PropertyChangedEventArgs e)
        {
            // Override for internal property handling.
        }

        /// <summary>
        /// Calls to this method are removed in non-DEBUG builds. It throws only when
        /// ThrowOnInvalidPropertyName returns true, and that defaults to false.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;
                if (this.ThrowOnInvalidPropertyName)
                {
                    throw new Exception(msg);
                }
            }
        }

        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

        /// <summary>
        /// Raises the PropertyChanged event if needed.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.VerifyPropertyName(propertyName);

            if (this.PropertyChanged != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                this.PropertyChanged(this, e);
            }
        }

        #region IDisposable Members
        /// <summary>
        /// Invoked when this object is being removed from the application
        /// and will be subject to garbage collection.
        /// </summary>
        public void Dispose()
        {
            // Overrides of OnDispose should call the base method, or the handler added in the
            // constructor stays attached.
            OnDispose();
        }
        /// <summary>
        /// Child classes can override this method to perform 
        /// clean-up logic, such as removing event handlers.
        /// </summary>
        protected virtual void OnDispose()
        {
            // A new delegate for the same target and method compares equal, so this removes the
            // one added in the constructor.
            PropertyChanged -= new PropertyChangedEventHandler(PropertyChangedHandler);
        }
        #endregion // IDisposable Members
    }
}
