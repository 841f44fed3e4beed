/*
 * Builds and runs a modal form that either creates a workflow data field for an activity or
 * process, or edits an existing one. A constructor picks the mode, OnInitialized fills the type
 * list and localizes labels, and Loaded sets defaults, hooks the host window's OK and Cancel,
 * copies the field into the controls and selects its type. Changing the type swaps the
 * initial-value editor. On OK the form validates, writes every control back into a DataField, sets
 * its scope and adds new fields to their owner. thisWindows must be set before Loaded runs,
 * because errors and closing go through it.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

using SourceCode.Framework;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;

using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.WizardFramework.Constants;

using SourceCode.Workflow.Plugins.Properties;
using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
    /// <summary>
    /// Interaction logic for DataFieldAddEditForm3.xaml
    /// </summary>
    public partial class DataFieldAddEditForm3 : Canvas
    {
        /// <summary>
        /// Owner of a new field created for an activity; together with the field's parent, it also
        /// decides on OK whether the scope is Activity or Destination rather than Process.
        /// </summary>
        Activity _activity;
        Process _process;

        /// <summary>
        /// The field being edited, or a String placeholder for a new one; on OK a fresh field
        /// replaces the placeholder, so the placeholder itself is never added to an owner.
        /// </summary>
        DataField _dataField;
        /// <summary>
        /// True only through the DataField constructor; it makes Loaded copy the field's flags into
        /// the check boxes and makes OK update in place instead of adding to an owner.
        /// </summary>
        bool _isUpdate = false;
        /// <summary>
        /// Host window used to close the form and show errors; the handlers dereference it without
        /// checking, so the caller assigns it before the form loads.
        /// </summary>
        IModalWindow _thisWindow;

        LinearGradientBrush _normalColor;
        LinearGradientBrush _hoverColor;

        /// <summary>
        /// The one initial-value editor currently visible; SetInitialValueControl hides the old one
        /// before choosing the next.
        /// </summary>
        Control _ctlInitValue;
        /// <summary>
        /// Set true only when OK commits the field, and false after any failed OK.
        /// </summary>
        bool _renameSuccessfull;

        #region Constructor(s)
        public DataFieldAddEditForm3()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Field-dependent setup waits for Loaded, since it needs the parent modal window and
            // the field chosen by the constructor.
            this.Loaded += new RoutedEventHandler(DataFieldAddEditForm3_Loaded);
            // One item per DataTypes value: the localized description is shown and the enum value
            // is kept in Tag, so later code reads the type from Tag, never from the text.
            foreach (DataTypes _type in Enum.GetValues(typeof(DataTypes)))
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = ResourceHelper.GetEnumDescriptionAttributeValue(_type);
                item.Tag = _type;
                cboDataType.Items.Add(item);
            }
            // Sorting by shown text means item positions no longer follow enum order, which is why
            // Loaded finds the field's type by comparing Tags.
            cboDataType.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Content", System.ComponentModel.ListSortDirection.Ascending));
            InitializeResources();
        }

        private void InitializeResources()
        {
            ResManager resManager = new ResManager("SourceCode.Workflow.Plugins.Resources.Resource");
            resManager.InitializeResources(this);

            lblDFText.Content = Properties.Resources.lblDFText;
            lblDFDataType.Content = Properties.Resources.lblDFDataType;
            lblDFCategory.Content = Properties.Resources.lblDFCategory;
            chkDFHidden.Content = Properties.Resources.chkDFHidden;
            chkDFKeepAudit.Content = Properties.Resources.chkDFKeepAudit;
            chkDFKeepLog.Content = Properties.Resources.chkDFKeepLog;
            chkDFOnDemand.Content = Properties.Resources.chkDFOnDemand;
            chkDFScope.Content = Properties.Resources.chkDFScope;
            lblDFDescription.Content = Properties.Resources.grpDFDescription;
            lblDFInitialValue.Content = Properties.Resources.grpDFInitialValue;
            lblDFMetaData.Content = Properties.Resources.grpDFMetaData;
        }

        public DataFieldAddEditForm3(Activity activity)
            : this()
        {
            // A new field starts as String so that Loaded selects String and shows the string
            // editor.
            _dataField = new DataField();
            _dataField.Type = DataTypes.String;
            _activity = activity;
        }

        public DataFieldAddEditForm3(Process process)
            : this()
        {
            _dataField = new DataField();
            _dataField.Type = DataTypes.String;
            _process = process;
            // Process fields always get Process scope on OK, so the scope box has no meaning here.
            chkDFScope.Visibility = Visibility.Hidden;
        }

        public DataFieldAddEditForm3(DataField dataField)
            : this()
        {
            _dataField = dataField;
            _isUpdate = true;
        }

        public bool IsUpdate
        {
            get { return _isUpdate; }
        }

        public IModalWindow thisWindows
        {
            get { return _thisWindow; }
            set { _thisWindow = value; }
        }

        public string DataFieldName
        {
            get { return _dataField.Name; }
        }

        public bool RenameSuccessfull
        {
            get { return _renameSuccessfull; }
        }

        /// <summary>
        /// Hides the current editor, picks the one for the given type, binds it to _dataField and
        /// shows it; the Binary editor is shown but disabled.
        /// </summary>
        private void SetInitialValueControl(DataTypes type)
        {
            #region Reset resources
            if (_ctlInitValue != null)
                _ctlInitValue.Visibility = Visibility.Collapsed;

            switch (type)
            {
                case DataTypes.Binary:
                    _ctlInitValue = ctlBinary;
                    break;
                case DataTypes.Boolean:
                    _ctlInitValue = ctlBoolean;
                    break;
                case DataTypes.Date:
                    _ctlInitValue = ctlDate;
                    break;
                case DataTypes.Decimal:
                    _ctlInitValue = ctlDecimal;
                    break;
                case DataTypes.Double:
                    _ctlInitValue = ctlDouble;
                    break;
                case DataTypes.Integer:
                    _ctlInitValue = ctlInteger;
                    break;
                case DataTypes.Long:
                    _ctlInitValue = ctlLong;
                    break;
                case DataTypes.String:
                    _ctlInitValue = ctlString;
                    break;
            }

            if (type == DataTypes.Binary)
            {
                _ctlInitValue.IsEnabled = false;
            }
            else
            {
                _ctlInitValue.IsEnabled = true;
            }

            // Each editor type has its own DataField property, so each is bound through its own
            // cast.
            if (_ctlInitValue is InitialValueString2)
            {
                (_ctlInitValue as InitialValueString2).DataField = _dataField;

                if (_dataField.Type == DataTypes.Binary)
                    (_ctlInitValue as InitialValueString2).SetInitValueAvailability = false;
                else
                    (_ctlInitValue as InitialValueString2).SetInitValueAvailability = true;
            }
            else if (_ctlInitValue is InitialValueBoolean2)
            {
                (_ctlInitValue as InitialValueBoolean2).DataField = _dataField;
            }
            else if (_ctlInitValue is InitialValueDate2)
            {
                (_ctlInitValue as InitialValueDate2).DataField = _dataField;
            }
            else if (_ctlInitValue is InitialValueNumeric2)
            {
                (_ctlInitValue as InitialValueNumeric2).DataField = _dataField;
            }

            // Set the UI of the selected visible control
            _ctlInitValue.Visibility = Visibility.Visible;
            // Makes the newly shown editor reachable with Tab.
            _ctlInitValue.IsTabStop = true;
            #endregion
        }

        private void SetMouseStyle()
        {
            GradientStopCollection gsc = new GradientStopCollection();
            gsc.Add(new GradientStop(Colors.White, 0));
            gsc.Add(new GradientStop(Colors.White, 0.2));
            gsc.Add(new GradientStop(Color.FromRgb(218, 218, 218), 1));
            _normalColor = new LinearGradientBrush(gsc, new Point(0, 0), new Point(0, 1));

            gsc = new GradientStopCollection();
            gsc.Add(new GradientStop(Colors.White, 0));
            gsc.Add(new GradientStop(Color.FromRgb(252, 218, 132), 1));
            _hoverColor = new LinearGradientBrush(gsc, new Point(0.5, 0), new Point(0.5, 1));
        }

        /// <summary>
        /// Rejects an empty name, a name longer than 128 characters (129 fails, 128 passes) and any
        /// name holding a character that is invalid in a file name, such as '?'; each failure is
        /// shown against the name box.
        /// </summary>
        private bool ValidatForm()
        {
            // Emptiness is checked on the K2Field itself, while the later rules check its
            // design-time text.
            if (K2Field.IsNullOrEmpty(k2txtName.K2Field))
            {
                thisWindows.ShowK2Error(k2txtName, Properties.Resources.ExceptionMessage_DataFieldEmptyName);
                return false;
            }

            if (k2txtName.DesignTimeValue.Length > 128)
            {
                thisWindows.ShowK2Error(k2txtName, string.Format(Properties.Resources.ExceptionMessage_MaximumCharactersReached, 128));
                return false;
            }

            if (k2txtName.DesignTimeValue.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) != -1)
            {
                thisWindows.ShowK2Error(k2txtName, Properties.Resources.ExceptionMessage_InvalidChars);
                return false;
            }

            return true;
        }

        #endregion

        #region Control event handlers

        private void SetDefaultControlValues()
        {
            // Each text box accepts only plain value parts and shows no info message.
            k2txtName.FieldPartFilter = new Type[] { typeof(ValueTypePart) };
            k2txtName.OverrideInfoMessage = true;
            k2txtName.InfoMessage = "";

            k2txtMetaData.FieldPartFilter = new Type[] { typeof(ValueTypePart) };
            k2txtMetaData.OverrideInfoMessage = true;
            k2txtMetaData.InfoMessage = "";

            k2txtDesc.FieldPartFilter = new Type[] { typeof(ValueTypePart) };
            k2txtDesc.OverrideInfoMessage = true;
            k2txtDesc.InfoMessage = "";

            // New-field defaults: audit, log and on-demand on; hidden and activity scope off.
            chkDFKeepAudit.IsChecked = true;
            chkDFHidden.IsChecked = false;
            chkDFKeepLog.IsChecked = true;
            chkDFOnDemand.IsChecked = true;
            chkDFScope.IsChecked = false;


            // Categories come from configuration in their configured order, and the first becomes
            // the default selection.
            foreach (SourceCode.Configuration.FieldCategoryElement _categories in SourceCode.Configuration.ConfigurationManager.FieldCategories)
            {
                this.cboCategory.Items.Add(_categories.Name);
            }
            cboCategory.SelectedIndex = 0;
        }

        /// <summary>
        /// Assumes the form sits in a Canvas whose parent implements IModalWindowCanvas; any other
        /// parent makes a cast yield null and the call throws. The type handler is attached before
        /// Loaded selects the field's type, so that selection runs it.
        /// </summary>
        private void SubscribeControlEvents()
        {
            ((this.Parent as Canvas).Parent as IModalWindowCanvas).ModalWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(ModalWindow_OKClicked);
            ((this.Parent as Canvas).Parent as IModalWindowCanvas).ModalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(ModalWindow_CancelClicked);

            cboDataType.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(cboDataType_SelectionChanged);
        }

        /// <summary>
        /// Removing a freshly created delegate works because delegates compare equal by target and
        /// method.
        /// </summary>
        private void UnsubscribeControlEvents()
        {
            ((this.Parent as Canvas).Parent as IModalWindowCanvas).ModalWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(ModalWindow_OKClicked);
            ((this.Parent as Canvas).Parent as IModalWindowCanvas).ModalWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(ModalWindow_CancelClicked);
            cboDataType.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(cboDataType_SelectionChanged);
        }

        void ModalWindow_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            // Cancel saves nothing and drops the handlers so this form no longer reacts to the
            // window's buttons.
            thisWindows.Close();
            UnsubscribeControlEvents();
        }

        /// <summary>
        /// Commits the form: validate, build or reuse the field, write the initial value, copy
        /// flags and category, set scope, then add new fields to their owner and close.
        /// </summary>
        void ModalWindow_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            #region Update the DataField

            try
            {
                if (ValidatForm())
                {
                    ComboBoxItem _choosenType = cboDataType.SelectedItem as ComboBoxItem;

                    if (!IsUpdate)
                    {
                        // The editor is still bound to the placeholder, so it has to be rebound to
                        // this new field before Update.
                        _dataField = new DataField((DataTypes)_choosenType.Tag);
                    }

                    _dataField.Name = k2txtName.DesignTimeValue;
                    // For an edit this is where a changed type reaches the existing field.
                    _dataField.Type = (DataTypes)_choosenType.Tag;

                    #region Try Initial value
                    IInitialValue ctlInitVal = _ctlInitValue as IInitialValue;
                    if (ctlInitVal != null)
                    {
                        // A failed parse cancels the click, leaving the dialog open with what the
                        // user typed.
                        if (!ctlInitVal.Validate())
                        {
                            thisWindows.ShowK2Error(ctlInitVal, "Initial value could not be parsed. \nPlease make sure you entered the correct information.");
                            e.Cancelled = true;
                            return;
                        }

                        // Reflection finds the public DataField property every editor has, so
                        // Update writes into the field being saved and not into the placeholder.
                        _ctlInitValue.GetType().GetProperty("DataField").SetValue(_ctlInitValue, _dataField, null);
                        ctlInitVal.Update();
                    } 
                    #endregion

                    _dataField.MetaData = k2txtMetaData.DesignTimeValue;
                    _dataField.Description = k2txtDesc.DesignTimeValue;
                    _dataField.Hidden = (bool)chkDFHidden.IsChecked;
                    _dataField.Log = (bool)chkDFKeepLog.IsChecked;
                    // Audit is saved as checked; logging depends on Audit, not the other way round.
                    _dataField.Audit = (bool)chkDFKeepAudit.IsChecked;
                    _dataField.OnDemand = (bool)chkDFOnDemand.IsChecked;
                    _dataField.Category = cboCategory.SelectedItem.ToString();

                    // A field for an activity gets Activity scope when the box is checked and
                    // Destination scope otherwise; every other field gets Process scope.
                    if (_activity != null || _dataField.Parent is Activity)
                    {
                        if (chkDFScope.IsChecked == true)
                            _dataField.Scope = FieldScope.Activity;
                        else
                            _dataField.Scope = FieldScope.Destination;
                    }
                    else
                        _dataField.Scope = FieldScope.Process;


                    // An edited field already sits in its owner's collection, so only new fields
                    // are added.
                    if (!IsUpdate)
                    {
                        if (_activity != null)
                            _activity.DataFields.Add(_dataField);
                        else if (_process != null)
                            _process.DataFields.Add(_dataField);
                    }

                    _renameSuccessfull = true;
                    thisWindows.Close();
                }
                else
                {
                    _renameSuccessfull = false;
                    // Cancelling the click keeps the window open so the name can be corrected.
                    e.Cancelled = true;

                    k2txtName.Focus();   
                    return;
                }
            }
            catch (DuplicateNameException)
            {
                // A duplicate name raised anywhere in the block is reported against the name box.
                thisWindows.ShowK2Error(k2txtName, Properties.Resources.ExceptionMessage_DataFieldDuplicateName);
                _renameSuccessfull = false;
                e.Cancelled = true;
                return;
            }
            catch (Exception ex)
            {
                // Any other failure is shown as a message box, and the window stays open.
                ModalWindow.ShowMessage(thisWindows.WindowHandle, ModalWindowIconTypes.Error, Properties.Resources.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
                _renameSuccessfull = false;
                e.Cancelled = true;
                return;
            }

            #endregion
           
            // Only reached after success; validation failures, duplicate names and other errors
            // return early and keep the handlers attached so OK can be tried again.
            UnsubscribeControlEvents();
        }

        /// <summary>
        /// Runs once when the form is first shown: defaults, event wiring, then copying the field
        /// into the controls.
        /// </summary>
        void DataFieldAddEditForm3_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                SetDefaultControlValues();
                SubscribeControlEvents();
                k2txtName.Focus();

                #region Setting DataField
                if (_dataField != null)
                {
                    // The editor is shown here only when the field already holds a value;
                    // otherwise it appears through the type selection further down.
                    if (_dataField.Value != null)
                    {
                        SetInitialValueControl(_dataField.Type);

                        // Each editor's Value has its own type, so it is set by reflection; Binary
                        // values are not copied into the disabled Binary editor.
                        if (_dataField.Type != DataTypes.Binary)
                            _ctlInitValue.GetType().GetProperty("Value").SetValue(_ctlInitValue, _dataField.Value, null);
                    }

                    k2txtMetaData.K2Field = new K2Field(new K2FieldPart[] { new ValueTypePart(_dataField.MetaData) });
                    k2txtDesc.K2Field = new K2Field(new K2FieldPart[] { new ValueTypePart(_dataField.Description) });

                    // A new field has no name yet, so the name box keeps its empty default.
                    if (!string.IsNullOrEmpty(_dataField.Name))
                        k2txtName.K2Field = new K2Field(new K2FieldPart[] { new ValueTypePart(_dataField.Name) });

                    if (IsUpdate)
                    {
                        chkDFKeepAudit.IsChecked = _dataField.Audit;
                        chkDFHidden.IsChecked = _dataField.Hidden;
                        chkDFKeepLog.IsChecked = _dataField.Log;
                        chkDFOnDemand.IsChecked = _dataField.OnDemand;

                        // Process-level fields hide the scope box, matching the Process scope that
                        // OK assigns them.
                        if (_activity != null || _dataField.Parent is Activity)
                        {
                            chkDFScope.IsChecked = (_dataField.Scope == FieldScope.Activity);
                        }
                        else
                            chkDFScope.Visibility = Visibility.Hidden;



                        // An empty category keeps the first configured category selected.
                        if (_dataField.Category.ToString() != string.Empty)
                            cboCategory.SelectedItem = _dataField.Category.ToString();
                        else
                            cboCategory.SelectedIndex = 0;



                    }
                    else
                    {
                        chkDFKeepAudit.IsChecked = true;
                        chkDFHidden.IsChecked = false;
                        chkDFKeepLog.IsChecked = true;
                        chkDFOnDemand.IsChecked = true;
                        chkDFScope.IsChecked = false;

                    }
                    // The sorted list is searched by Tag; setting SelectedIndex raises
                    // cboDataType_SelectionChanged, which shows the matching editor.
                    for (int i = 0; i < cboDataType.Items.Count; i++)
                    {
                        DataTypes itemType = (DataTypes)((ComboBoxItem)cboDataType.Items[i]).Tag;
                        if (itemType == _dataField.Type)
                        {
                            cboDataType.SelectedIndex = i;
                            break;
                        }
                    }

                }
                else
                {
                    chkDFKeepAudit.IsChecked = true;
                    chkDFHidden.IsChecked = false;
                    chkDFKeepLog.IsChecked = true;
                    chkDFOnDemand.IsChecked = true;
                    chkDFScope.IsChecked = false;
                }
                #endregion
            }
            catch (Exception ex)
            {
                ModalWindow.ShowMessage(thisWindows.WindowHandle, ModalWindowIconTypes.Error, Properties.Resources.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
            }

            // WPF can raise Loaded again when the element re-enters the tree; detaching stops a
            // second pass from resetting the controls and subscribing twice.
            this.Loaded -= new RoutedEventHandler(DataFieldAddEditForm3_Loaded);
        }

        /// <summary>
        /// Turning audit off clears logging and locks its box.
        /// </summary>
        private void chkAudit_Unchecked(object sender, RoutedEventArgs e)
        {
            chkDFKeepLog.IsChecked = false;
            chkDFKeepLog.IsEnabled = false;
        }

        /// <summary>
        /// Turning audit back on only unlocks logging; it stays unchecked until the user ticks it.
        /// </summary>
        private void chkAudit_Checked(object sender, RoutedEventArgs e)
        {
            chkDFKeepLog.IsEnabled = true;
        }

        private void cboDataType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // The new item is replaced at once; only the selected item's Tag is used.
                ComboBoxItem _choosenType = new ComboBoxItem();
                _choosenType = cboDataType.SelectedItem as ComboBoxItem;

                SetInitialValueControl((DataTypes)_choosenType.Tag);
            }
            catch (Exception ex)
            {
                ModalWindow.ShowMessage(thisWindows.WindowHandle, ModalWindowIconTypes.Error, Properties.Resources.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
            }
        }
        #endregion


    }
}
