/*
 * Builds a grid cell editor that pairs a K2TextBox with a "..." context browser button and keeps
 * the text box in step with two dependency properties. Value-changed callbacks registered through
 * property descriptors copy WindowHandle into the text box's parent window handle. When
 * K2TextBoxItem is assigned, they load the item's field into the text box and hand the text box
 * back to the item. The item can then ask for the edited field through its RequestK2FieldUpdate
 * event. Dispose detaches the callbacks and the event and disposes the text box; until then the
 * registrations stay in place.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.Internal;

namespace SourceCode.Workflow.Wizards
{
    /// <summary>
    /// This user control combines a K2TextBox with a context browser button
    /// </summary>
    internal class GridViewK2TextBoxItem : Grid, IDisposable
    {
        #region Fields
        /// <summary>
        /// Defaults to IntPtr.Zero; each change is copied to the text box by
        /// WindowHandle_ValueChanged.
        /// </summary>
        public static readonly DependencyProperty WindowHandleProperty =
            DependencyProperty.Register("WindowHandle", typeof(IntPtr),
                typeof(GridViewK2TextBoxItem),
                new UIPropertyMetadata(IntPtr.Zero));

        /// <summary>
        /// Has no default metadata, so it starts null; assigning an item triggers
        /// K2TextBoxItem_ValueChanged, which expects a non-null item.
        /// </summary>
        public static readonly DependencyProperty K2TextBoxItemProperty =
            DependencyProperty.Register("K2TextBoxItem", typeof(K2TextBoxItem),
                typeof(GridViewK2TextBoxItem));
        #endregion

        #region Instance Variables
        /// <summary>
        /// Created in the constructor and set to null by Dispose, after which the K2TextBox
        /// property returns null.
        /// </summary>
        private K2TextBox _k2TextBox;
        
        //NOTE: This class is responsible for disposal of dependency descriptors

        private DependencyPropertyDescriptor _dpdK2TextBoxItem;
        /// <summary>
        /// Both descriptors are kept in fields so Dispose can remove the same handlers the
        /// constructor added.
        /// </summary>
        private DependencyPropertyDescriptor _dpdWindowHandle;

        /// <summary>
        /// Set by both Dispose and the finalizer; it makes a second Dispose call return at once.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// The item currently subscribed to, kept so its handler can be removed when a different
        /// item is assigned.
        /// </summary>
        private K2TextBoxItem _subscribedK2TextBoxItem;
        #endregion

        #region Constructors
        public GridViewK2TextBoxItem()
        {
            // Three columns: the text box, a gap and the button.
            ColumnDefinitions.Add(new ColumnDefinition());
            ColumnDefinitions.Add(new ColumnDefinition());
            ColumnDefinitions.Add(new ColumnDefinition());

            // Column 0 is star-sized and takes all width left after the fixed 4-pixel gap and
            // 25-pixel button column; the factor of 100 only matters relative to other star
            // columns, and there are none.
            ColumnDefinitions[0].Width = new GridLength(100, GridUnitType.Star);
            ColumnDefinitions[1].Width = new GridLength(4, GridUnitType.Pixel);
            ColumnDefinitions[2].Width = new GridLength(25, GridUnitType.Pixel);

            _k2TextBox = new K2TextBox();
            Grid.SetColumn(_k2TextBox, 0);

            Button contextBrowserButton = new Button();
            contextBrowserButton.Content = "...";
            // The button is handed to the text box as its context browser button, and is also
            // added to this grid, which places it on screen in column 2.
            _k2TextBox.ContextBrowserButton = contextBrowserButton;
            Grid.SetColumn(contextBrowserButton, 2);

            this.Children.Add(_k2TextBox);
            this.Children.Add(contextBrowserButton);

            // A descriptor callback runs on every value change of the property on this instance;
            // the registration stays until RemoveValueChanged is called in Dispose.
            _dpdK2TextBoxItem = DependencyPropertyDescriptor.FromProperty(K2TextBoxItemProperty, typeof(GridViewK2TextBoxItem));
            if (_dpdK2TextBoxItem != null)
                _dpdK2TextBoxItem.AddValueChanged(this, K2TextBoxItem_ValueChanged);

            _dpdWindowHandle = DependencyPropertyDescriptor.FromProperty(WindowHandleProperty, typeof(GridViewK2TextBoxItem));
            if (_dpdWindowHandle != null)
                _dpdWindowHandle.AddValueChanged(this, WindowHandle_ValueChanged);
        }

        /// <summary>
        /// Keeps the text box's parent window handle equal to the WindowHandle property.
        /// </summary>
        private void WindowHandle_ValueChanged(object sender, EventArgs e)
        {
            _k2TextBox.ParentWindowHandle = WindowHandle;
        }

        /// <summary>
        /// Assumes the new item and its K2Field are non-null. Each new assignment moves the
        /// RequestK2FieldUpdate subscription from the previous item to the new one; the current
        /// item's subscription is removed in Dispose.
        /// </summary>
        private void K2TextBoxItem_ValueChanged(object sender, EventArgs e)
        {
            // The field goes to the text box, and the field's Parent becomes the text box's plugin
            // context.
            _k2TextBox.K2Field = K2TextBoxItem.K2Field;
            _k2TextBox.PluginContext = K2TextBoxItem.K2Field.Parent;
            //Flips a pointer to this control onto the property object so that it may be used
            //by the Validate function in the page or wizard.
            K2TextBoxItem.K2TextBox = _k2TextBox;

            if (_subscribedK2TextBoxItem != null)
                _subscribedK2TextBoxItem.RequestK2FieldUpdate -= new EventHandler<RequestK2FieldUpdateEventArgs>(K2TextBoxItem_RequestK2FieldUpdate);

            //Listens to changes to the field in the item field so that these changes may be applied back to the control
            K2TextBoxItem.RequestK2FieldUpdate += new EventHandler<RequestK2FieldUpdateEventArgs>(K2TextBoxItem_RequestK2FieldUpdate);
            _subscribedK2TextBoxItem = K2TextBoxItem;
        }

        /// <summary>
        /// Answers the item's request by placing the text box's current field into the event args,
        /// so edits made in the control flow back to whoever raised the request.
        /// </summary>
        private void K2TextBoxItem_RequestK2FieldUpdate(object sender, RequestK2FieldUpdateEventArgs e)
        {
            e.K2Field = _k2TextBox.K2Field;
        }
        #endregion

        #region Properties
        public K2TextBox K2TextBox
        {
            get { return _k2TextBox; }
        }

        public IntPtr WindowHandle
        {
            get { return (IntPtr)GetValue(WindowHandleProperty); }
            set { SetValue(WindowHandleProperty, value); }
        }

        public K2TextBoxItem K2TextBoxItem
        {
            get { return (K2TextBoxItem)GetValue(K2TextBoxItemProperty); }
            set { SetValue(K2TextBoxItemProperty, value); }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// The finalizer calls Dispose(false), which skips unsubscribing and disposing and only
        /// clears the references.
        /// </summary>
        ~GridViewK2TextBoxItem()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Repeat calls do nothing because of the _isDisposed guard; SuppressFinalize stops the
        /// finalizer from running later.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed == true)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// With disposing true, handlers are removed from both descriptors and from the item, and
        /// the text box is disposed; the fields are cleared in both modes.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_dpdK2TextBoxItem != null)
                    _dpdK2TextBoxItem.RemoveValueChanged(this, K2TextBoxItem_ValueChanged);

                if (_dpdWindowHandle != null)
                    _dpdWindowHandle.RemoveValueChanged(this, WindowHandle_ValueChanged);

                // Uses the current property value, which is the last item assigned and so the one
                // K2TextBoxItem_ValueChanged subscribed to.
                if (K2TextBoxItem != null)
                    K2TextBoxItem.RequestK2FieldUpdate -= new EventHandler<RequestK2FieldUpdateEventArgs>(K2TextBoxItem_RequestK2FieldUpdate);

                if (_k2TextBox != null)
                    _k2TextBox.Dispose();
            }

            _dpdK2TextBoxItem = null;
            _dpdWindowHandle = null;
            _k2TextBox = null;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion
    }
}
