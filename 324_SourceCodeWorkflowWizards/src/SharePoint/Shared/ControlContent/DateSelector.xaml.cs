/*
 * Provides a wizard page where the user picks a date for a K2Field in one of three ways: a "today"
 * checkbox, a date picker, or a text box that takes field parts through a context browser button.
 * The constructor reads the incoming field to choose which input starts active. Change handlers
 * keep the picker and the text box mutually exclusive, clearing one when the other receives input.
 * OnValidate rebuilds the same K2Field instance from whichever input wins, and ReturnValue exposes
 * that instance. The Loaded handler hands host services and an owner window to the text box, so
 * ControlParentWindow must be set before the page loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.WizardFramework.Controls.K2DatePicker.DateControls;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;

namespace SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent {
    /// <summary>
    /// Interaction logic for DateSelector.xaml
    /// </summary>
    public partial class DateSelector : WizardPage {
        /// <summary>
        /// Used on load for the service provider and window handle; Dispose sets it to null.
        /// </summary>
        private IWizardHostService _wizardHost;
        /// <summary>
        /// Created in code rather than XAML; OnInitialized places it in the grid.
        /// </summary>
        private K2TextBox _k2txtSingleValue = new K2TextBox();
        private Button _btnSingleValue = new Button();
        /// <summary>
        /// The caller's field; OnValidate replaces its parts in place, so the caller sees the
        /// result in the object it passed.
        /// </summary>
        private K2Field _singleValue;
        private Window _controlParentWindow;
        
        public K2Field ReturnValue {
            get { return _singleValue; }
        }

        /// <summary>
        /// Optional owner for the text box; when null, Loaded falls back to the host's window
        /// handle.
        /// </summary>
        public Window ControlParentWindow {
            get { return _controlParentWindow; }
            set { _controlParentWindow = value; }
        }

        public DateSelector(IWizardHostService wizardHost, K2Field singleValue, string textBoxHeading) {
            _wizardHost = wizardHost;
            _singleValue = singleValue;
            InitializeComponent();

            txbHeading.Text = textBoxHeading;

            chkTodaysDate.Content = SPSharedResources.labelTodaysDate;
           
            // An empty field gets a fresh empty field under the same parent. A field whose first
            // part is a value type restores the checkbox or picker. Anything else, such as field
            // references, goes into the text box as a clone.
            if (_singleValue.Parts.Count.Equals(0)) {
                _k2txtSingleValue.K2Field = new K2Field(_singleValue.Parent);
            } else if (SourceCode.Workflow.Wizards.SharePoint.Common.K2FieldAssist.IsValueTypePart(_singleValue.Parts[0])) {
                // UseToday case
                if (!((K2FieldPart)_singleValue).DesignTimeValue.Equals("")) {
                    // A stored value equal to the today label means the checkbox was chosen. Any
                    // other text is parsed by Convert.ToDateTime, which throws FormatException on
                    // unparsable text.
                    if (((K2FieldPart)_singleValue).DesignTimeValue.Equals(SPSharedResources.labelTodaysDate)) {
                        UseTodaysDate(true);
                    } else {
                        UseTodaysDate(false);
                        datePicker.Value = Convert.ToDateTime(((K2FieldPart)_singleValue).DesignTimeValue);
                    }
                }
            } else {
                UseTodaysDate(false);
                _k2txtSingleValue.K2Field = singleValue.Clone<K2Field>();
            }
            // The text box holds a single field and accepts no typed text, so parts arrive only
            // through the context browser.
            _k2txtSingleValue.SingleField = true;
            _k2txtSingleValue.AllowUserInput = false;
            
            // Handlers are attached after the presets, so setting the picker or checkbox above
            // does not clear the text box.
            datePicker.ValueChanged +=new RoutedPropertyChangedEventHandler<Nullable<DateTime>>(datePicker_ValueChanged);
            _k2txtSingleValue.FieldPartAdded += new FieldPartAddedHandler(_k2txtSingleValue_FieldPartAdded);
            chkTodaysDate.Checked += new RoutedEventHandler(chkTodaysDate_Checked);
            chkTodaysDate.Unchecked += new RoutedEventHandler(chkTodaysDate_Unchecked);
            this.Loaded += new RoutedEventHandler(DateSelector_Loaded);
        }

        /// <summary>
        /// Puts the text box in grid row 4 and its browse button in row 4, column 2. The button is
        /// then made the text box's context browser button.
        /// </summary>
        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            Grid.SetRow(_k2txtSingleValue, 4);
            grdMain.Children.Add(_k2txtSingleValue);

            Grid.SetColumn(_btnSingleValue, 2);
            Grid.SetRow(_btnSingleValue, 4);
            grdMain.Children.Add(_btnSingleValue);

            _btnSingleValue.Style = (Style)FindResource("K2ContextBrowserButtonStyle"); ;
            _k2txtSingleValue.ContextBrowserButton = _btnSingleValue;
        }

        /// <summary>
        /// Checks inputs in order of precedence: checkbox first, then picker, then text box parts.
        /// Parts are cleared first so the field is fully rebuilt each time.
        /// </summary>
        protected override bool OnValidate() {
            _singleValue.Parts.Clear();
            if (chkTodaysDate.IsChecked.Value) {
                _singleValue.Parts.Add(new SourceCode.Workflow.Design.ValueTypePart(SPSharedResources.labelTodaysDate));
                return true;
            } else {
                if (datePicker.Value == null) {
                    if (_k2txtSingleValue.K2Field.Parts.Count.Equals(0)) {
                        ShowK2Error(datePicker, SPSharedResources.errorSupplyValue);
                        return false;
                    }
                }
            }

            // The picker value takes priority over text box parts. The date is stored as a short
            // date string in the current culture's format.
            if (datePicker.Value == null) {
                _singleValue.Parts.AddRange(_k2txtSingleValue.K2Field.Parts.ToArray());
            } else {
                _singleValue.Parts.Add(new SourceCode.Workflow.Design.ValueTypePart(DateTime.Parse(datePicker.Value.ToString()).ToShortDateString()));
            }
            HideK2Error(_k2txtSingleValue);
            return true;
        }

        /// <summary>
        /// Removing a freshly created delegate works because delegates with the same target and
        /// method compare equal.
        /// </summary>
        protected override void Dispose(bool disposing) {
            _wizardHost = null;
            if (disposing) {
                if (datePicker != null) {
                    datePicker.ValueChanged -= new RoutedPropertyChangedEventHandler<Nullable<DateTime>>(datePicker_ValueChanged);
                }

                if (_k2txtSingleValue != null) {
                    _k2txtSingleValue.FieldPartAdded -= new FieldPartAddedHandler(_k2txtSingleValue_FieldPartAdded);
                }

                if (chkTodaysDate != null) {
                    chkTodaysDate.Checked -= new RoutedEventHandler(chkTodaysDate_Checked);
                    chkTodaysDate.Unchecked -= new RoutedEventHandler(chkTodaysDate_Unchecked);
                }

                this.Loaded -= new RoutedEventHandler(DateSelector_Loaded);
                if (_k2txtSingleValue != null) {
                    _k2txtSingleValue.Dispose();
                    _k2txtSingleValue = null;
                }
            }
            base.Dispose(disposing);
        }

        private void DateSelector_Loaded(object sender, RoutedEventArgs e) {
            if (_wizardHost != null && _wizardHost.ServiceProvider != null) {
                _k2txtSingleValue.PluginContext = _wizardHost.ServiceProvider;
                _k2txtSingleValue.IsRequired = false;
                _k2txtSingleValue.CollapseRequiredVisualSpace = true;
            }
            // An explicit parent window takes priority over the host's window handle.
            if (ControlParentWindow == null) {
                if (_wizardHost.WindowHandle != null) {
                    _k2txtSingleValue.ParentWindowHandle = _wizardHost.WindowHandle;
                }
            } else {
                _k2txtSingleValue.ParentWindow = ControlParentWindow;
            }

            datePicker.Focus();
        }

        /// <summary>
        /// Picking a date discards any field parts. The text box handler is detached during the
        /// clear so clearing cannot reach the handler that empties the picker.
        /// </summary>
        private void datePicker_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Nullable<DateTime>> e) {
            _k2txtSingleValue.FieldPartAdded -= new FieldPartAddedHandler(_k2txtSingleValue_FieldPartAdded);
            _k2txtSingleValue.K2Field.Parts.Clear();
            _k2txtSingleValue.Clear();
            _k2txtSingleValue.FieldPartAdded += new FieldPartAddedHandler(_k2txtSingleValue_FieldPartAdded);
        }

        /// <summary>
        /// The mirror of datePicker_ValueChanged: adding a field part empties the picker with its
        /// handler detached.
        /// </summary>
        private void _k2txtSingleValue_FieldPartAdded(object sender, K2FieldPart part) {
            datePicker.ValueChanged -= new RoutedPropertyChangedEventHandler<Nullable<DateTime>>(datePicker_ValueChanged);
            datePicker.Value = null;
            datePicker.ValueChanged += new RoutedPropertyChangedEventHandler<Nullable<DateTime>>(datePicker_ValueChanged);
        }

        private void chkTodaysDate_Checked(object sender, RoutedEventArgs e) {
            UseTodaysDate(true);
        }

        private void chkTodaysDate_Unchecked(object sender, RoutedEventArgs e) {
            UseTodaysDate(false);
        }

        /// <summary>
        /// Checking "today" disables the other inputs and clears the text box. The picker keeps its
        /// value, but OnValidate ignores it while the box is checked. Setting IsChecked keeps the
        /// checkbox in step when this is called from the constructor.
        /// </summary>
        private void UseTodaysDate(bool useToday) {
            datePicker.IsEnabled = !useToday;
            if (useToday) {
                _k2txtSingleValue.Clear();
            }
            _k2txtSingleValue.IsEnabled = !useToday;
            _btnSingleValue.IsEnabled = !useToday;
            chkTodaysDate.IsChecked = useToday;
            this.PageHelpIndex = "0";
        }
    }
}
