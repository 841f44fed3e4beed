/*
 * Hosts a form inside a modal window where the user picks an environment field type and fills in
 * that type's properties, either adding a new field or editing an existing one. The constructors
 * record the settings manager and context, plus either a preselected type or the field to edit,
 * which is cloned so Cancel can restore it. During initialization the type combo box is filled.
 * Each selection change creates a new field instance of the chosen type, carries over the earlier
 * data, and builds one bound text row per property marked with FieldDisplayableAttribute, found
 * through reflection. When loaded, the form hooks the parent window's OK and Cancel. OK validates
 * the field and raises FieldChanged. Cancel restores the original data and raises
 * FieldChangeCanceled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Framework;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Plugins.EnvironmentSettings.Resources;
using SourceCode.Workflow.Design.EnvironmentSettings;
using System.ComponentModel;
using SourceCode.Workflow.VisualDesigners;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace SourceCode.Workflow.Plugins.EnvironmentSettings
{
    /// <summary>
    /// Interaction logic for FieldCanvas.xaml
    /// </summary>
    public partial class FieldCanvas : Grid
    {
        #region Private Fields

        /// <summary>
        /// Passed to every ObjectBrowserPlugin created while listing field types; the plugin uses
        /// it to decide whether its field type is offered.
        /// </summary>
        private object _currentContext = null;
        /// <summary>
        /// Guards RegisterEvents and UnregisterEvents so the OK/Cancel handlers are attached at
        /// most once and detached only when attached.
        /// </summary>
        private bool _eventsRegistered;
        /// <summary>
        /// Set only by the type-preselecting constructor; GetDefaultFieldTypeName falls back to it
        /// when no field is being edited.
        /// </summary>
        private EnvironmentFieldType _fieldTypeToAdd;
        /// <summary>
        /// The field the form is bound to; it is replaced by a new instance on every type
        /// selection, so all bindings must be rebuilt after each change.
        /// </summary>
        private EnvironmentField _currentField;
        /// <summary>
        /// Non-null only when editing. It is the snapshot used by Cancel to restore data, by the
        /// default-field check to pick its threshold, and by OK to decide whether a new FieldId is
        /// needed.
        /// </summary>
        private EnvironmentField _originalField;
        private EnvironmentSettingsManager _manager;
        /// <summary>
        /// Taken from Parent on Loaded and null before that, so error display and connection tests
        /// depend on the form being hosted.
        /// </summary>
        private IModalWindow _modalWindow;

        #endregion

        #region Public Constructor

        /// <summary>
        /// A constructor that allows the FieldCanvas to allow users to select the field type required before configuring the new EnvironmentField.
        /// </summary>
        /// <param name="manager"></param>
        public FieldCanvas(EnvironmentSettingsManager manager, object currentContext)
        {
            // The manager is required because initialization and type selection read its field
            // types, plugin types and current environment.
            if (manager == null)
            {
                throw new ArgumentNullException("parameter 'manager' is null");
            }
            _manager = manager;
            _currentContext = currentContext;
            // InitializeComponent runs last so that OnInitialized already sees the manager,
            // context and any preselected or edited field.
            InitializeComponent();
        }

        /// <summary>
        /// Constructor to be used when adding a new field and pre-selecting the field type in the FieldType combobox.
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="fieldTypeToAdd"></param>
        public FieldCanvas(EnvironmentSettingsManager manager, object currentContext, EnvironmentFieldType fieldTypeToAdd)
        {
            if (manager == null)
            {
                throw new ArgumentNullException("parameter 'manager' is null");
            }
            // The preselected type only decides which combo item is chosen first; _currentField
            // stays null until a selection creates an instance.
            _fieldTypeToAdd = fieldTypeToAdd;
            _manager = manager;
            _currentContext = currentContext;
            InitializeComponent();
        }

        /// <summary>
        /// Constructor to use when editing a field value.  This will pre-select the fieldtype in the FieldType combobox and will allow modalwindow to 'Cancel' and revert to original settings.
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="editField"></param>
        public FieldCanvas(EnvironmentSettingsManager manager, object currentContext, EnvironmentField editField)
        {
            if (manager == null)
            {
                throw new ArgumentNullException("parameter 'manager' is null");
            }
            // The edited object itself becomes the binding source and is changed keystroke by
            // keystroke, so this clone is the only copy of the values as they were when the dialog
            // opened.
            _originalField = editField.Clone<EnvironmentField>();
            _currentField = editField;
            _manager = manager;
            _currentContext = currentContext;
            InitializeComponent();
        }

        #endregion

        #region Events

        public delegate void FieldChangedEventHandler(object sender, FieldChangeEventArgs e);
        /// <summary>
        /// Event fired when the user changes or saves a new field.
        /// </summary>
        public event FieldChangedEventHandler FieldChanged;

        /// <summary>
        /// Event fired when the user cancels the EnvironmentField changes or adding a new EnvironmentField.
        /// </summary>
        public event EventHandler FieldChangeCanceled;

        #endregion

        #region Protected Functions

        /// <summary>
        /// Sets the static label texts from resources, binds the static controls to the current
        /// field, fills the type list, then sets the default checkbox from the edited field's flag.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            labelFieldName.Content = Plugins.EnvironmentSettings.Resources.Resources.labelFieldName;
            labelFieldDescription.Content = Plugins.EnvironmentSettings.Resources.Resources.labelFieldDescription;
            labelItemType.Content = Plugins.EnvironmentSettings.Resources.Resources.labelItemType;
            cbFieldDefault.Content = Plugins.EnvironmentSettings.Resources.Resources.labelFieldDefault;
            AllContentContainer.DataContext = _currentField;
            CreateFieldTypeContent();
            // When adding a field, _currentField is null at this point, so the checkbox starts
            // unchecked.
            if (_currentField != null && _currentField.IsDefaultField)
            {
                cbFieldDefault.IsChecked = true;
            }
            else
            {
                cbFieldDefault.IsChecked = false;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Reads the EnvironmentFieldType stored in the selected item's Tag and makes a fresh field
        /// of that type. It carries over the previous field's data, rebinds the form, rebuilds the
        /// property rows, and then decides whether the default checkbox may be changed.
        /// </summary>
        private void FieldTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Get a new instance of the selected field
            ComboBoxItem cboItem = cboFieldTypes.SelectedValue as ComboBoxItem;
            EnvironmentFieldType fieldType = cboItem.Tag as EnvironmentFieldType;
            if (_currentField != null)
            {
                //Copy the field data from the previous instance
                EnvironmentField oldField = _currentField.Clone<EnvironmentField>();
                _currentField = (fieldType.CreateFieldInstance() as EnvironmentField);
                _currentField.CopyFieldData(oldField, true);
            }
            else
            {
                _currentField = (fieldType.CreateFieldInstance() as EnvironmentField);
            }

            // Rebinding is needed because the instance was just replaced; otherwise the static
            // controls would keep editing the discarded object.
            AllContentContainer.DataContext = _currentField;
            CreateFieldContent(fieldType.FieldInstance.GetType());
            // Threshold for forcing the default flag. It is 2 when the edited original already has
            // the selected type, otherwise 1. For example, editing one of one existing fields of
            // that type gives 1 < 2, so it is forced; adding a type the environment already has
            // once gives 1 < 1, false, so the user may choose.
            int defaultCount = 2;
            if (_originalField == null || _originalField.GetType() != fieldType.FieldInstance.GetType())
            {
                defaultCount = 1;
            }
            //If no other field of the selected type exists, this field must be the default field of the environment, so it is set and cannot be changed.
            if (_manager.CurrentEnvironment != null && _manager.CurrentEnvironment.GetCountFieldType(fieldType.FieldInstance.GetType()) < defaultCount)
            {
                _currentField.IsDefaultField = true;
                cbFieldDefault.IsChecked = true;
                cbFieldDefault.IsEnabled = false;
            }
            else
            {
                // Only enabling happens here; the checkbox keeps whatever checked state it already
                // had.
                cbFieldDefault.IsEnabled = true;
            }
        }

        /// <summary>
        /// The form must sit directly inside an IModalWindow. The parent is only known once the
        /// control is in the tree, which is why the OK/Cancel handlers are attached here and not in
        /// a constructor.
        /// </summary>
        private void FieldCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            bool parentIsModal = false;
            if (this.Parent is IModalWindow)
            {
                _modalWindow = (IModalWindow)this.Parent;
                RegisterEvents();
                parentIsModal = true;
            }

            if (!parentIsModal)
            {
                //Throw an exception...
                throw new Exception("Parent is not IModalWindow");
            }
        }

        /// <summary>
        /// Copies the snapshot back into whatever instance _currentField holds now, then notifies
        /// listeners. A listener can set e.Cancelled to keep the window open, in which case the
        /// handlers stay attached for the next click.
        /// </summary>
        private void ModalWindow_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            if (_originalField != null)
            {
                _currentField.CopyFieldData(_originalField, true);
            }
            if (FieldChangeCanceled != null)
            {
                FieldChangeCanceled(this, e);
            }

            if (!e.Cancelled)
            {
                UnregisterEvents();
            }
        }

        /// <summary>
        /// Validates in order: a non-blank name, then the field's own OnValidate. A validation
        /// failure is shown against the text box whose name matches the reported attribute. Any
        /// exception is shown against the name box. Each failure sets e.Cancelled so the window
        /// stays open.
        /// </summary>
        private void ModalWindow_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(txtFieldName.Text.Trim()))
                {
                    _modalWindow.ShowK2Error(txtFieldName, Plugins.EnvironmentSettings.Resources.Resources.errorEmptyFieldName);
                    //prevent OK button being clicked whilst in error situation
                    e.Cancelled = true;
                    return;
                }
                // Clears an earlier empty-name error once the name is filled in.
                _modalWindow.HideK2Error(txtFieldName);
                FieldValidationResult validationResult = _currentField.OnValidate();
                if (validationResult != null)
                {
                    UIElement uiElement = GetUIElement(validationResult.FieldAttributeName);
                    _modalWindow.ShowK2Error(uiElement, validationResult.ValidationMessage);
                    e.Cancelled = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                _modalWindow.ShowK2Error(txtFieldName, ex.Message.ToString());
                //prevent OK button being clicked whilst in error situation
                e.Cancelled = true;
            }

            // Covers the exception path, which falls out of the catch block without returning.
            if (e.Cancelled)
            {
                return;
            }

            // Only newly added fields get a fresh GUID string as their id; edited fields keep
            // their existing FieldId.
            if (_originalField == null)
            {
                _currentField.FieldId = System.Guid.NewGuid().ToString();
            }
            // An indeterminate (null) checkbox state counts as false.
            _currentField.IsDefaultField = cbFieldDefault.IsChecked.GetValueOrDefault();

            //Fire the event that the field has changed.
            if (FieldChanged != null)
            {
                // The field's Value is rebuilt from its custom properties only when someone is
                // listening. The event carries both the snapshot (null when adding) and the new
                // field.
                _currentField.Value = _currentField.CreateValueFromCustomProperties();
                FieldChanged(this, new FieldChangeEventArgs(_originalField, _currentField, e));
            }
            // A listener may cancel the close; in that case the handlers stay registered so OK can
            // be pressed again.
            if (!e.Cancelled)
            {
                UnregisterEvents();
            }
        }


        #endregion

        #region Private Functions

        /// <summary>
        /// WPF can raise Loaded more than once, for example when the control is re-added to the
        /// tree, so the flag prevents duplicate subscriptions that would run each handler twice.
        /// </summary>
        private void RegisterEvents()
        {
            if (!_eventsRegistered && _modalWindow != null)
            {
                _modalWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(ModalWindow_OKClicked);
                _modalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(ModalWindow_CancelClicked);
                _eventsRegistered = true;
            }
        }

        /// <summary>
        /// Removing freshly created delegates works because delegate equality compares target and
        /// method, not instance.
        /// </summary>
        private void UnregisterEvents()
        {
            if (_eventsRegistered && _modalWindow != null)
            {
                _modalWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(ModalWindow_OKClicked);
                _modalWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(ModalWindow_CancelClicked);
                _eventsRegistered = false;
            }
        }

        /// <summary>
        /// Builds one 28-pixel row. Its name is "grd" plus the bound property name, which
        /// GetUIElement relies on to find the row. The star weights .013, .249, .6 and .156 total
        /// 1.018, so across the 560-pixel width the columns are about 7, 137, 330 and 86 pixels.
        /// </summary>
        private Grid GetRowGrid(FieldDisplayableAttribute fieldDisplayableAttribute)
        {
            Grid grd = new Grid();
            grd.Name = "grd" + fieldDisplayableAttribute.PropertyBindingName;
            grd.Margin = new System.Windows.Thickness(0, 0, 20, 0);
            grd.Height = 28;
            grd.Width = 560;
            ColumnDefinition firstColDefinition = new ColumnDefinition();
            firstColDefinition.Width = new System.Windows.GridLength(.013, GridUnitType.Star);
            ColumnDefinition secondColDefinition = new ColumnDefinition();
            secondColDefinition.Width = new System.Windows.GridLength(.249, GridUnitType.Star);
            ColumnDefinition thirdColDefinition = new ColumnDefinition();
            thirdColDefinition.Width = new System.Windows.GridLength(.6, GridUnitType.Star);
            ColumnDefinition fourthColDefinition = new ColumnDefinition();
            fourthColDefinition.Width = new System.Windows.GridLength(.156, GridUnitType.Star);
            grd.ColumnDefinitions.Add(firstColDefinition);
            grd.ColumnDefinitions.Add(secondColDefinition);
            grd.ColumnDefinitions.Add(thirdColDefinition);
            grd.ColumnDefinitions.Add(fourthColDefinition);
            return grd;
        }

        /// <summary>
        /// The text box is named after the bound property so validation messages can be mapped back
        /// to it. The two-way binding with a PropertyChanged trigger writes every keystroke
        /// straight into _currentField.
        /// </summary>
        private TextBox GetTextBox(FieldDisplayableAttribute fieldDisplayableAttribute)
        {
           
            TextBox txtBox = new TextBox();
            txtBox.Name = fieldDisplayableAttribute.PropertyBindingName;
            txtBox.TextAlignment = System.Windows.TextAlignment.Justify;
            txtBox.VerticalAlignment = VerticalAlignment.Center;
            System.Windows.Data.Binding nameBinding = new System.Windows.Data.Binding(fieldDisplayableAttribute.PropertyBindingName);
            nameBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            nameBinding.Mode = BindingMode.TwoWay;
            // The source is fixed to the instance current at creation time, so rows must be
            // rebuilt whenever _currentField is replaced.
            nameBinding.Source = _currentField;
            txtBox.SetBinding(TextBox.TextProperty, nameBinding);
            return txtBox;
        }

        /// <summary>
        /// Reflects over the public properties of the given field type and makes one row per
        /// FieldDisplayableAttribute found on each property. Each row has a label in column 1 and a
        /// text box in column 2, or for host connection strings a text box plus connection builder
        /// spanning columns 2 and 3. It then swaps the new panel into CustomContentContainer and
        /// resizes the outer container.
        /// </summary>
        public void CreateFieldContent(Type type)
        {
            StackPanel stackPanel = new StackPanel();
            stackPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            stackPanel.Name = "ContentPanel";
            // Height starts at 0 and grows by 28 per row, so three properties give 84; the outer
            // container is resized by this exact amount.
            stackPanel.Height = 0;
            foreach (System.Reflection.PropertyInfo prop in type.GetProperties())
            {
                object[] attributes = prop.GetCustomAttributes(typeof(FieldDisplayableAttribute), false);
                if (attributes != null)
                {
                    foreach (object attr in attributes)
                    {
                        FieldDisplayableAttribute fieldDisplayableAttribute = attr as FieldDisplayableAttribute;
                        Grid grd = GetRowGrid(fieldDisplayableAttribute);
                        //Get the second column for the label
                        Label lblDescription = new Label();
                        lblDescription.VerticalAlignment = VerticalAlignment.Center;
                        // The label text is the attribute's DisplayName, read through the
                        // DisplayNameAttribute base.
                        lblDescription.Content = ((System.ComponentModel.DisplayNameAttribute)fieldDisplayableAttribute).DisplayName;
                        Grid.SetColumn(lblDescription, 1);
                        grd.Children.Add(lblDescription);
                        //Get The Textbox control
                        TextBox txtBox = GetTextBox(fieldDisplayableAttribute);
                        if (fieldDisplayableAttribute.IsHostServerConnectionString)
                        {
                            StackPanel stkPanelSecond = new StackPanel();
                            stkPanelSecond.Orientation = System.Windows.Controls.Orientation.Horizontal;
                            stkPanelSecond.Children.Add(txtBox);
                            K2ConnectionBuilder builder = new K2ConnectionBuilder(txtBox);
                            // The builder is switched to workflow mode only for
                            // WorkflowServerField rows.
                            if (type == typeof(WorkflowServerField))
                            {
                                builder.IsWorkflow = true;
                            }
                            // Test results from the builder are reported to the user by
                            // CtrlConnectionBuild_OnConnectionTest.
                            builder.OnConnectionTest += new EventHandler<ConnectionTestEventArgs>(CtrlConnectionBuild_OnConnectionTest);
                            builder.Margin = new System.Windows.Thickness(-4, 0, 0, 0);
                            stkPanelSecond.Children.Add(builder);
                            // 329 pixels roughly matches the 330-pixel third column from
                            // GetRowGrid, leaving the builder, pulled 4 pixels left, to sit in the
                            // fourth column.
                            txtBox.Width = 329;
                            txtBox.Margin = new System.Windows.Thickness(0, 0, 4, 0);
                            Grid.SetColumnSpan(stkPanelSecond, 2);
                            Grid.SetColumn(stkPanelSecond, 2);
                            grd.Children.Add(stkPanelSecond);
                        }
                        else
                        {
                            Grid.SetColumn(txtBox, 2);
                            grd.Children.Add(txtBox);
                        }
                        stackPanel.Children.Add(grd);
                        stackPanel.Height += grd.Height;
                    }
                }
            }
            StackPanel oldPanel = CustomContentContainer.Child as StackPanel;
            // Only a panel built by this method (named ContentPanel) has its height subtracted.
            // Switching from a three-row type (84) to a two-row type (56) therefore shrinks the
            // outer container by 28.
            if (oldPanel != null && oldPanel.Name == "ContentPanel")
            {
                AllContentContainer.Height -= oldPanel.Height;
            }
            CustomContentContainer.Child = stackPanel;
            CustomContentContainer.Height = stackPanel.Height;
            //set the required height of the popup window
            AllContentContainer.Height += stackPanel.Height;

        }

        /// <summary>
        /// Shows the message against the name box; before Loaded there is no modal window and the
        /// call does nothing.
        /// </summary>
        public void ShowErrorMessage(string errorString)
        {
            if (_modalWindow != null)
            {
                _modalWindow.ShowK2Error(txtFieldName, errorString);
            }
        }

        /// <summary>
        /// Picks the type to preselect in this order: the edited field's type (looked up by
        /// FieldTypeId), the preselected type, the first known type, or empty. If an edited field's
        /// type id is not found, the result is empty with no further fallback.
        /// </summary>
        private string GetDefaultFieldTypeName()
        {
            string defaultFieldTypeName = string.Empty;
            if (_currentField != null && _manager.EnvironmentFieldTypes != null)
            {
                EnvironmentFieldType fieldType = _manager.EnvironmentFieldTypes.GetItemById(_currentField.FieldTypeId) as EnvironmentFieldType;
                if (fieldType != null)
                {
                    defaultFieldTypeName = fieldType.FieldName;
                }
            }
            else if (_fieldTypeToAdd != null)
            {
                defaultFieldTypeName = _fieldTypeToAdd.FieldName;
            }
            else if (_manager.EnvironmentFieldTypes != null && _manager.EnvironmentFieldTypes.Count > 0)
            {
                defaultFieldTypeName = _manager.EnvironmentFieldTypes[0].FieldName;
            }
            return defaultFieldTypeName;
        }

        /// <summary>
        /// Lists every field type that has a FieldInstance and whose plugin, if it is an
        /// ObjectBrowserPlugin, reports IsVisible for the current context. The matching default is
        /// chosen by setting the combo Text, compared case-insensitively.
        /// </summary>
        private void CreateFieldTypeContent()
        {
            this.cboFieldTypes.Items.Clear();
            if (_manager.EnvironmentFieldTypes != null)
            {
                string defaultFieldType = GetDefaultFieldTypeName();
                foreach (EnvironmentFieldType fieldType in _manager.EnvironmentFieldTypes)
                {
                    bool displayPlugin = true;
                    if (_manager.EnvironmentPluginTypes != null)
                    {
                        EnvironmentPluginType pluginType = _manager.EnvironmentPluginTypes.GetItemById(fieldType.PluginTypeId) as EnvironmentPluginType;
                        // A plugin instance is created per field type here only to ask it about
                        // visibility.
                        object plugin = pluginType.CreatePluginInstance();
                        if (plugin is ObjectBrowserPlugin)
                        {
                            (plugin as ObjectBrowserPlugin).Context = _currentContext;
                            if (!(plugin as ObjectBrowserPlugin).IsVisible)
                            {
                                displayPlugin = false;
                            }
                        }
                    }
                    if (displayPlugin && fieldType.FieldInstance != null)
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        item.Tag = fieldType;
                        item.Content = fieldType.FieldName;
                        this.cboFieldTypes.Items.Add(item);
                        if (fieldType.FieldName.Equals(defaultFieldType, StringComparison.InvariantCultureIgnoreCase))
                        {
                            cboFieldTypes.Text = fieldType.FieldName;
                        }
                    }
                }
            }

            // If no item matched the default name, the first listed type is selected, so the form
            // never opens without a type when any type is available.
            if (string.IsNullOrEmpty(this.cboFieldTypes.Text) && this.cboFieldTypes.Items.Count > 0)
            {
                ComboBoxItem comboItem = (cboFieldTypes.Items[0] as ComboBoxItem);
                cboFieldTypes.Text = comboItem.Content.ToString();
            }
        }

        /// <summary>
        /// Walks the named elements AllContentContainer, ContentStackPanel and the current content
        /// panel to find the row named "grd" plus the attribute name. It returns that row's text
        /// box, either as a direct child or as the first child of a connection-string panel.
        /// Matching ignores case. It returns null when nothing matches.
        /// </summary>
        private UIElement GetUIElement(string attributeName)
        {
            Border cont = this.FindName("AllContentContainer") as Border;
            StackPanel panel = cont.FindName("ContentStackPanel") as StackPanel;
            StackPanel contentPanel = (panel.FindName("CustomContentContainer") as Border).Child as StackPanel;
            Grid grd = null;
            foreach (UIElement el in contentPanel.Children)
            {
                if (el is Grid)
                {
                    Grid tempGrd = el as Grid;
                    if (tempGrd.Name.Equals("grd" + attributeName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        grd = tempGrd;
                        break;
                    }
                }
            }
            UIElement returnElement = null;
            if (grd != null)
            {
                foreach (UIElement chElement in grd.Children)
                {
                    if (chElement is TextBox)
                    {
                        TextBox box = chElement as TextBox; ;
                        if (box.Name.Equals(attributeName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            returnElement = box;
                            break;
                        }
                    }
                    else if (chElement is StackPanel)
                    {
                        StackPanel chPanel = (chElement as StackPanel);
                        if (chPanel.Children.Count > 0 && chPanel.Children[0] is TextBox)
                        {
                            TextBox box = (chPanel.Children[0] as TextBox);
                            if (box.Name.Equals(attributeName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                returnElement = box;
                                break;
                            }
                        }
                    }
                }
            }
            return returnElement;
        }

        /// <summary>
        /// Turns a connection test result into a dialog shown over the modal window. Both
        /// invalid-connection results show the same error, a test failure shows a warning, and
        /// success shows an information box. Any other result shows nothing.
        /// </summary>
        internal void CtrlConnectionBuild_OnConnectionTest(object sender, SourceCode.Workflow.WizardFramework.Controls.ConnectionTestEventArgs e)
        {
            if (_modalWindow == null)
            {
                throw new Exception("Parent must be modal window to invoke this function");
            }
            string strErrorGeneric = Plugins.EnvironmentSettings.Resources.Resources.lblErrorGeneric;
            string strWarning = SourceCode.Workflow.Plugins.EnvironmentSettings.Resources.Resources.lblWarning;
            string strInformation = SourceCode.Workflow.Plugins.EnvironmentSettings.Resources.Resources.lblInformation;
            string strInvalidConnDetails = SourceCode.Workflow.Plugins.EnvironmentSettings.Resources.Resources.txtTestFailedInvalid;
            string strCompleteSuccessMessage = SourceCode.Workflow.Plugins.EnvironmentSettings.Resources.Resources.txtTestSucceeded;
            string strCompleteFailedWarning = SourceCode.Workflow.Plugins.EnvironmentSettings.Resources.Resources.txtTestFailed;
            // Stays empty when the test raised no exception, so the dialogs then show no reason
            // text.
            string errorString = string.Empty;
            if (e.ConnectionException != null)
            {
                // The exception message is appended to the localized reason text after two line
                // breaks.
                errorString = string.Format(SourceCode.Workflow.Plugins.EnvironmentSettings.Resources.Resources.txtTestFailedReason + "\r\n\r\n{0}", e.ConnectionException.Message);
            }
            switch (e.ConnectionTestResult)
            {
                case SourceCode.Workflow.WizardFramework.Controls.ConnectionTestResult.InvalidConnection:
                    EnvironmentPluginHelper.ShowEnvironmentError(_modalWindow.WindowHandle, strErrorGeneric, strInvalidConnDetails, errorString);
                    break;
                case SourceCode.Workflow.WizardFramework.Controls.ConnectionTestResult.InvalidConnectionDetails:
                    EnvironmentPluginHelper.ShowEnvironmentError(_modalWindow.WindowHandle, strErrorGeneric, strInvalidConnDetails, errorString);
                    break;
                case SourceCode.Workflow.WizardFramework.Controls.ConnectionTestResult.ConnctionTestFailure:
                    EnvironmentPluginHelper.ShowEnvironmentWarningOK(_modalWindow.WindowHandle, strWarning, strCompleteFailedWarning, errorString);
                    break;
                case SourceCode.Workflow.WizardFramework.Controls.ConnectionTestResult.CompleteSuccess:
                    EnvironmentPluginHelper.ShowEnvironmentInformation(_modalWindow.WindowHandle, strInformation, strCompleteSuccessMessage);
                    break;
            }

        }

        #endregion


    }
}
