/*
 * Two-column grid that puts a K2TextBox beside a fixed "..." button and forwards two dependency
 * properties to it. The button is handed to the text box as its ContextBrowserButton. ParentHandle
 * and Context are watched through DependencyPropertyDescriptor value-changed callbacks, which copy
 * each new value into the text box's ParentWindowHandle and PluginContext. Dispose removes those
 * callbacks.
 */
namespace SourceCode.Workflow.WizardFramework.Controls
{
    #region Namespaces

    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel;

    #endregion

    public class SmartEditBox : Grid,IDisposable 
    {
        #region Data Members

        private K2TextBox _k2TextBox;
        private Button _btn;

        /// <summary>
        /// The delegates are stored so that the same instances can be passed to RemoveValueChanged
        /// in OnDispose.
        /// </summary>
        private EventHandler ParentHandleEvent;
        private EventHandler ContextEvent;

        #endregion

        #region Dependecy Properties

        /// <summary>
        /// IntPtr.Zero by default. Forwarding happens only on a change, so the text box gets a
        /// handle only once one is set.
        /// </summary>
        public static readonly DependencyProperty ParentHandleProperty =
                            DependencyProperty.Register("ParentHandle", typeof(IntPtr), typeof(SmartEditBox), new UIPropertyMetadata(IntPtr.Zero));

        
        /// <summary>
        /// Context of the current plugin.
        /// </summary>
        public static readonly DependencyProperty ContextProperty =
                            DependencyProperty.Register("Context", typeof(object), typeof(SmartEditBox), new UIPropertyMetadata(null));


        #endregion

        #region Constructor

        /// <summary>
        /// Initializes an instance of SmartEditBox.
        /// </summary>
        public SmartEditBox()
        {
            _btn = new Button();
            _btn.Content = "...";
            _btn.Width = 24;
            _btn.Height = 24;


            _k2TextBox = new K2TextBox();
            _k2TextBox.ContextBrowserButton = _btn;

            ColumnDefinition col = new ColumnDefinition();
            col.Width = new GridLength(1, GridUnitType.Star);
            this.ColumnDefinitions.Add(col);

            col = new ColumnDefinition();
            // A 25-pixel column for the 24-pixel button; the text box stays in column 0 and takes
            // the remaining width.
            col.Width = new GridLength(25);
            this.ColumnDefinitions.Add(col);

            this.Children.Add(_k2TextBox);
            this.Children.Add(_btn);

            Grid.SetColumn(_btn, 1);


            // The descriptor keeps this control and its handler registered until
            // RemoveValueChanged runs in OnDispose.
            DependencyPropertyDescriptor prop1 = DependencyPropertyDescriptor.FromProperty(SmartEditBox.ParentHandleProperty, typeof(SmartEditBox));

            if (prop1 != null)
            {
                ParentHandleEvent = new EventHandler(this.OnWindowHandleChanged);
                prop1.AddValueChanged(this, ParentHandleEvent);
            }

            DependencyPropertyDescriptor prop2 = DependencyPropertyDescriptor.FromProperty(SmartEditBox.ContextProperty, typeof(SmartEditBox));

            if (prop2 != null)
            {
                ContextEvent = new EventHandler(this.OnContextValueChanged);
                prop2.AddValueChanged(this, ContextEvent);
            }
        }

        #endregion

        #region Events

        private void OnContextValueChanged(object sender, EventArgs e)
        {
            if (_k2TextBox != null)
            {
                // Runs only when Context changes, so the text box receives a context only after
                // one is set here.
                _k2TextBox.PluginContext = this.Context;
            }
        }

        private void OnWindowHandleChanged(object sender, EventArgs e)
        {
            if (_k2TextBox != null)
            {
                _k2TextBox.ParentWindowHandle = ParentHandle;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the inner K2TextBox.
        /// </summary>
        public K2TextBox K2TextBox
        {
            get { return _k2TextBox; }
        }

        /// <summary>
        /// Parent handle for the parent window.
        /// </summary>
        public IntPtr ParentHandle
        {
            get { return (IntPtr)this.GetValue(ParentHandleProperty); }
            set { this.SetValue(ParentHandleProperty, value); }
        }

        /// <summary>
        /// Context of the current plugin.
        /// </summary>
        public object Context
        {
            get { return this.GetValue(ContextProperty); }
            set { this.SetValue(ContextProperty, value); }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Indication if object has been disposed.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Dispose destructor
        /// </summary>
        ~SmartEditBox()
        {
            // On the finalizer path only the disposed check runs; the callbacks are unhooked only
            // on the explicit path.
            this.OnDispose(false);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // OnDispose runs before _isDisposed is set, so a second Dispose call returns early
            // inside OnDispose.
            this.OnDispose(true);

            GC.SuppressFinalize(this);

            _isDisposed = true;
        }

        /// <summary>
        /// Dispose method for objects derived from this class, do not call directly.
        /// </summary>
        /// <param name="disposing">Indication that the Dispose call was called externally.</param>
        protected virtual void OnDispose(bool disposing)
        {
            // Cleanup only if object has not been disposed and called directly
            if (this._isDisposed) return;

            // Check if object is disposing
            if (disposing)
            {
                DependencyPropertyDescriptor prop1 = DependencyPropertyDescriptor.FromProperty(SmartEditBox.ParentHandleProperty, typeof(SmartEditBox));

                if (prop1 != null)
                {
                    prop1.RemoveValueChanged(this, this.ParentHandleEvent);
                }


                DependencyPropertyDescriptor prop2 = DependencyPropertyDescriptor.FromProperty(SmartEditBox.ContextProperty, typeof(SmartEditBox));

                if (prop2 != null)
                {
                    prop2.RemoveValueChanged(this, this.ContextEvent);
                }
            }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
            // Settable from outside; setting it to true makes any later Dispose skip unhooking the
            // callbacks.
            set { _isDisposed = value; }
        }
        #endregion
    }
}
