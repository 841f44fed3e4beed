/*
 * Wraps a K2ComboBox in a Border and keeps the combo box's field in step with the bindable Field
 * property in both directions, while passing Context and ParentWindow through to the inner
 * control. Two skip flags stop each direction from echoing back: code that pushes a value sets
 * them around the write, so the matching handler ignores the change. When the bound FilterItem
 * uses IsNull or NotIsNull, a typed or picked value is cleared and a tooltip shows for two and a
 * half seconds. Dispose detaches the combo box events and the property watchers registered in the
 * constructor.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Filters;
using System.Windows.Threading;

namespace SourceCode.Workflow.Wizards.SmartObjects.Filter
{
    public class K2ComboBoxWrapper : Border, IDisposable
    {
        /// <summary>
        /// Inner control, shown as this border's Child.
        /// </summary>
        private K2ComboBox _comboBox;

        /// <summary>
        /// Handlers are kept in fields so that Dispose can remove the same delegate instances.
        /// </summary>
        private EventHandler ContextChanged;
        private EventHandler FieldChanged;
        private EventHandler WindowChanged;

        private ToolTip _notify;
        private DispatcherTimer _notifyTimer;
        /// <summary>
        /// Set while code writes the combo box's field, so TextBox_TextChanged ignores the text
        /// change that write causes.
        /// </summary>
        private bool _skipTextChanged;
        /// <summary>
        /// Set while code writes one side, so Field_ValueChanged does not push Field back into the
        /// combo box.
        /// </summary>
        private bool _skipValueChanged;
        private bool _isDisposed;

        #region Constructors
        public K2ComboBoxWrapper()
            : base()
        {
            this._comboBox = new K2ComboBox();
            this._comboBox.SelectionChanged += new SelectionChangedEventHandler(_comboBox_SelectionChanged);
            this._comboBox.TextChanged += new TextChangedEventHandler(TextBox_TextChanged);

            this._comboBox.SingleField = true;
            this._comboBox.IsRequired = true;

            this.Child = _comboBox;

            // Watches Field on this instance without a callback in the property metadata; Dispose
            // removes the registration.
            DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(K2ComboBoxWrapper.FieldProperty, typeof(K2ComboBoxWrapper));
            if (dpd != null)
            {
                FieldChanged = new EventHandler(Field_ValueChanged);
                dpd.AddValueChanged(this, FieldChanged);
            }

            dpd = DependencyPropertyDescriptor.FromProperty(K2ComboBoxWrapper.ContextProperty, typeof(K2ComboBoxWrapper));
            if (dpd != null)
            {
                ContextChanged = new EventHandler(Context_ValueChanged);
                dpd.AddValueChanged(this, ContextChanged);
            }

            dpd = DependencyPropertyDescriptor.FromProperty(K2ComboBoxWrapper.ParentWindowProperty, typeof(K2ComboBoxWrapper));
            if (dpd != null)
            {
                WindowChanged = new EventHandler(ParentWindow_ValueChanged);
                dpd.AddValueChanged(this, WindowChanged);
            }

            // The notice text comes from resources and opens to the right of the combo box.
            _notify = new ToolTip();
            _notify.Content = Wizards.SmartObjects.Resources.Resource.NotifyUserRightValue;
            _notify.PlacementTarget = this._comboBox;
            _notify.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;

            _notifyTimer = new DispatcherTimer();
            // 2 seconds 500 milliseconds: how long the notice stays open before the tick closes
            // it.
            _notifyTimer.Interval = new TimeSpan(0, 0, 0, 2, 500);
            _notifyTimer.Tick += new EventHandler(NotifyTimer_Tick);
        }
        #endregion

        #region AddField
        public void AddField(K2FieldPart part)
        {
            this._comboBox.AddField(new K2Field(new K2FieldPart[] { part }));
        }
        #endregion

        #region IsNullOperation
        /// <summary>
        /// Matches the IsNull and NotIsNull operations, for which the wrapper refuses a value.
        /// </summary>
        private Boolean IsNullOperation(FilterOperation operation)
        {
            return (operation == FilterOperation.NotIsNull || operation == FilterOperation.IsNull);
        }
        #endregion

        #region NotifyTimer_Tick
        void NotifyTimer_Tick(object sender, EventArgs e)
        {
            // The timer stops itself, so each Start gives a single close.
            DispatcherTimer timer = (DispatcherTimer)sender;
            timer.Stop();

            if (this._notify.IsOpen)
            {
                this._notify.IsOpen = false;
            }
        }
        #endregion

        #region _comboBox_SelectionChanged
        void _comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Under IsNull or NotIsNull, a selection is undone by giving the combo box an empty
            // field. Both flags silence the text and Field handlers during that write, so Field
            // itself is left unchanged.
            if (FilterItem != null && IsNullOperation(FilterItem.Operation) && this._comboBox.K2Field != null)
            {
                this._skipTextChanged = true;
                this._skipValueChanged = true;

                this._comboBox.K2Field = new K2Field();
                
                this._skipValueChanged = false;
                this._skipTextChanged = false;

                this._notify.IsOpen = true;
                this._notifyTimer.Start();
            }
            else if (e.AddedItems.Count == 1)
            {
                // A single picked renderer sets Field. That runs Field_ValueChanged, which writes
                // the same field back into the combo box under the skip flags.
                FieldPartRenderer renderer = e.AddedItems[0] as FieldPartRenderer;
                if (renderer != null)
                    this.Field = renderer.K2Field;
            }
        }
        #endregion

        #region TextBox_TextChanged
        void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Ignores text changes caused while code is writing the combo box's field.
            if (!this._skipTextChanged)
            {
                if (FilterItem != null && IsNullOperation(FilterItem.Operation))
                {
                    this._notify.IsOpen = true;
                    this._notifyTimer.Start();

                    this._skipTextChanged = true;
                    this._skipValueChanged = true;

                    this._comboBox.K2Field = new K2Field();

                    this._skipTextChanged = false;
                    this._skipValueChanged = false;
                }
                else
                {
                    // Copies the combo box's field to Field with _skipValueChanged set, so
                    // Field_ValueChanged does not write it straight back into the control being
                    // typed in.
                    this._skipValueChanged = true;
                    this.Field = this._comboBox.K2Field;
                    this._skipValueChanged = false;
                }
            }
        }
        #endregion

        #region Context_ValueChanged
        /// <summary>
        /// Forwards each new Context to the inner combo box's PluginContext.
        /// </summary>
        private void Context_ValueChanged(object sender, EventArgs e)
        {
            this._comboBox.PluginContext = this.Context;
        }
        #endregion

        #region Field_ValueChanged
        void Field_ValueChanged(object sender, EventArgs e)
        {
            // Runs when Field changes from a binding or from code, and pushes the value into the
            // combo box unless the change started there.
            if (!this._skipValueChanged)
            {
                this._skipValueChanged = true;
                this._skipTextChanged = true;
                this._comboBox.K2Field = this.Field;
                this._skipValueChanged = false;
                this._skipTextChanged = false;
            }
        }
        #endregion

        #region ParentWindow_ValueChanged
        void ParentWindow_ValueChanged(object sender, EventArgs e)
        {
            this._comboBox.ParentWindow = this.ParentWindow;
        }
        #endregion

        #region FilterItemProperty
        /// <summary>
        /// Identified the FilterItemProperty dependancy property
        /// </summary>
        public static readonly DependencyProperty FilterItemProperty =
            DependencyProperty.Register("FilterItem",
            typeof(FilterItem), typeof(K2ComboBoxWrapper),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the FilterItemProperty dependancy property
        /// </summary>
        public FilterItem FilterItem
        {
            get 
            { 
                return (FilterItem)GetValue(FilterItemProperty); 
            }
            set 
            {
                SetValue(FilterItemProperty, value); 
            }
        }
        #endregion

        #region FieldProperty
        /// <summary>
        /// Identified the FieldProperty dependancy property.
        /// </summary>
        public static readonly DependencyProperty FieldProperty =
            DependencyProperty.Register("Field",
            typeof(K2Field), typeof(K2ComboBoxWrapper),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the bindable K2field for this control.
        /// </summary>
        public K2Field Field
        {
            get { return (K2Field)GetValue(FieldProperty); }
            set { SetValue(FieldProperty, value); }
        }
        #endregion

        #region ContextProperty
        /// <summary>
        /// Identified the ContextProperty dependancy property
        /// </summary>
        public static readonly DependencyProperty ContextProperty =
            DependencyProperty.Register("Context",
            typeof(object), typeof(K2ComboBoxWrapper),
            new UIPropertyMetadata(null));

        /// <summary>
        /// The plugincontext
        /// </summary>
        public object Context
        {
            get { return GetValue(ContextProperty); }
            set { SetValue(ContextProperty, value); }
        }
        #endregion

        #region ParentWindowProperty
        /// <summary>
        /// Identified the ParentWindowProperty dependancy property
        /// </summary>
        public static readonly DependencyProperty ParentWindowProperty =
            DependencyProperty.Register("ParentWindow",
            typeof(Window), typeof(K2ComboBoxWrapper),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the parent window
        /// </summary>
        public Window ParentWindow
        {
            get { return (Window)GetValue(ParentWindowProperty); }
            set { SetValue(ParentWindowProperty, value); }
        }
        #endregion

        internal int FieldCount
        {
            // Number of field items the inner combo box currently holds.
            get { return this._comboBox.FieldItems.Count; }
        }

        #region IDisposable Members

        /// <summary>
        /// Class destructor
        /// </summary>
        ~K2ComboBoxWrapper()
        {
            // On the finalizer path, Dispose(false) does nothing, because every release step sits
            // under disposing.
            this.Dispose(false);
            this._isDisposed = true;
        }

        /// <summary>
        /// Releases the resources used by the control
        /// </summary>
        public void Dispose()
        {
            // A second call returns at once.
            if (this._isDisposed)
                return;

            this.Dispose(true);
            // Cleanup is done, so the finalizer no longer needs to run.
            GC.SuppressFinalize(this);
            this._isDisposed = true;
        }

        /// <summary>
        /// Overrideable disposal pattern called by Dispose and destructor
        /// </summary>
        /// <param name="disposing">When true it is called from Dispose, else from destructor</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the explicit Dispose path unhooks the events and watchers and disposes the
            // combo box.
            if (disposing)
            {
                if (this._comboBox != null)
                {
                    this._comboBox.SelectionChanged -= this._comboBox_SelectionChanged;
                    this._comboBox.TextChanged -= this.TextBox_TextChanged;
                    this._comboBox.Dispose();
                }

                // The descriptor is fetched again so the handler added in the constructor can be
                // removed.
                DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(K2ComboBoxWrapper.FieldProperty, typeof(K2ComboBoxWrapper));
                if (dpd != null && this.FieldChanged != null)
                    dpd.RemoveValueChanged(this, this.FieldChanged);

                dpd = DependencyPropertyDescriptor.FromProperty(K2ComboBoxWrapper.ContextProperty, typeof(K2ComboBoxWrapper));
                if (dpd != null && this.ContextChanged != null)
                    dpd.RemoveValueChanged(this, this.ContextChanged);

                dpd = DependencyPropertyDescriptor.FromProperty(K2ComboBoxWrapper.ParentWindowProperty, typeof(K2ComboBoxWrapper));
                if (dpd != null && this.WindowChanged != null)
                    dpd.RemoveValueChanged(this, this.WindowChanged);
            }
        }

        public Boolean IsDisposed
        {
            get { return this._isDisposed; }
        }

        #endregion
    }
}
