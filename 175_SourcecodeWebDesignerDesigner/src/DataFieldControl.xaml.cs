/*
 * Provides a wizard page for adding or editing a data field: a name, a description, a type chosen
 * from a fixed combo list, and an optional default value. The default is entered in a text box,
 * true/false radio buttons or a date-time picker, depending on the type. The edit constructor
 * fills the controls from an existing list item's DataField, while the parameterless constructor
 * starts with the String type. IsComplete validates the inputs in a fixed order.
 * GetDataFieldListItem then builds a new list item, or UpdateDataFieldListItem writes the inputs
 * back to an existing one; both read the default from whichever editor is visible, so the
 * visibility set by the constructor and TypeCombo_TextChanged decides what is stored. Most of the
 * remaining interface members return fixed values or do nothing.
 */
using System;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.ComponentModel;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class DataFieldControl: UserControl, IDisposable, DragDrop.IDragDrop, MVC.IWizardControl
    {
        /// <summary>
        /// Chooses between the edit and add resource strings in PageTitle; nothing else reads it.
        /// </summary>
        bool _isEdit = false;
        private bool _isDisposed = false;
        /// <summary>
        /// Set by SetWizardContainer and cleared by Dispose; PageHeading dereferences it, so
        /// SetWizardContainer must run before the heading is read.
        /// </summary>
        private WizardContainer _wizardContainer;
        private Panel _dragDropPanel;
        bool _isMinMaxButtonEnabled = false;

        /// <summary>
        /// Edit mode: fills the page from the given item's DataField so the user can change it and
        /// UpdateDataFieldListItem can write it back.
        /// </summary>
        public DataFieldControl(DataFieldListItemControl listItem)
        {
            _isEdit = true;
            Initialize();
            this.NameText.Text = listItem.DataField.Name;
            this.DescriptionText.Text = listItem.DataField.Description;
            // Both combo data and text are assigned directly from the stored field; UIType keeps
            // the combo's own value (for example "Person/Group"), unlike DataField.Type, which
            // maps that entry to System.String.
            TypeCombo.SelectedItemData = listItem.DataField.UIType;
            TypeCombo.SelectedItemText = listItem.DataField.DisplayType;
            
            chkTrue.Content = Sourcecode.WebDesigner.Designer.Resources.RadioButtonTrueValue;
            chkFalse.Content = Sourcecode.WebDesigner.Designer.Resources.RadioButtonFalseValue;

            // Only the date-time and boolean types switch editors here; for every other type the
            // visibility is left as it stands after the combo assignments above.
            if (String.Equals(listItem.DataField.UIType, "system.datetime", StringComparison.InvariantCultureIgnoreCase))
            {
                DefaultDateTimePicker.Visibility = Visibility.Visible;
                DefaultValueText.Visibility = Visibility.Collapsed;
                DefaultBooleanValue.Visibility = Visibility.Collapsed;
            }
            else if (String.Equals(listItem.DataField.UIType, "system.boolean", StringComparison.InvariantCultureIgnoreCase))
            {
                DefaultDateTimePicker.Visibility = Visibility.Collapsed;
                DefaultValueText.Visibility = Visibility.Collapsed;
                DefaultBooleanValue.Visibility = Visibility.Visible;
            }

            // The check box is set before any editor is filled because chooseDefaultValue_Checked,
            // if wired to this box, calls ResetControls, which empties DefaultValueText.
            if (!string.IsNullOrEmpty(listItem.DataField.DefaultValue))
            {
                chooseDefaultValue.IsChecked = true;

                if (listItem.DataField.UIType.ToLower() == "system.datetime")
                {
                    // Stored date defaults come from the picker's SelectedDate.ToString(), so this
                    // parse reads them back in the current culture; a string it cannot read throws
                    // here.
                    DefaultDateTimePicker.SelectedDate = DateTime.Parse(listItem.DataField.DefaultValue);
                }
                else if (listItem.DataField.UIType.ToLower() == "system.boolean")
                {
                    bool value = false;
                    // bool.TryParse accepts "True" or "False" in any case, which is what
                    // GetDataFieldListItem stores; any other text leaves value false and selects
                    // the False button.
                    bool.TryParse(listItem.DataField.DefaultValue, out value);

                    if (value)
                    {
                        chkTrue.IsChecked = true;
                    }
                    else
                    {
                        chkFalse.IsChecked = true;
                    }
                }
                else
                {
                    DefaultValueText.Text = listItem.DataField.DefaultValue;
                }
            }

            // The browser plugin is focused first so that focusing NameText puts the keyboard
            // caret in the name box.
            HtmlPage.Plugin.Focus();
            NameText.Focus();
        }

        /// <summary>
        /// Add mode: starts with the String type selected and no default value.
        /// </summary>
        public DataFieldControl()
        {
            _isEdit = false;
            Initialize();
            TypeCombo.SelectedItemData = "System.String";
            TypeCombo.SelectedItemText = Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboString;
        }

        /// <summary>
        /// Shared setup for both constructors: loads the XAML, sets the localized labels and fills
        /// the type list, where each display string is paired with the type name used as its item
        /// data.
        /// </summary>
        private void Initialize()
        {
            InitializeComponent();
            MainFrame.Text = Sourcecode.WebDesigner.Designer.Resources.DataFieldsControl_Text1;
            TypeCombo.SetDefaultText(Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboDefaultValue);
            TypeCombo.AddItem(Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboBoolean, "System.Boolean");
            TypeCombo.AddItem(Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboDateTime, "System.DateTime");
            TypeCombo.AddItem(Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboDecimal, "System.Decimal");
            TypeCombo.AddItem(Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboDouble, "System.Double");
            TypeCombo.AddItem(Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboInteger, "System.Int32");
            TypeCombo.AddItem(Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboLong, "System.Int64");
            TypeCombo.AddItem(Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboPersonGroup, "Person/Group");
            TypeCombo.AddItem(Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboString, "System.String");
            // A read-only selection text means a type can only be picked from the listed items,
            // not typed in.
            TypeCombo.SelectionText.IsReadOnly = true;
            Text2.Text = Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_Text2;
            Text3.Text = Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_Text3;
            Text4.Text = Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_Text4;
            Text5.Text = Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_Text5;
            Text6.Text = Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_Text6;
            // Caps the width of the first column of the picker's layout grid at 140.
            DefaultDateTimePicker.layoutRoot.ColumnDefinitions[0].MaxWidth = 140;
        }

        #region IDisposable Members

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Only sets the flag and drops the stored references; the child controls are not disposed
        /// here.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            _wizardContainer = null;
            _dragDropPanel = null;
        }

        #endregion
        #region IDragDrop Members

        /// <summary>
        /// Returning null tells the drag-drop host that this page is not a drop target; the drop
        /// and leave handlers below do nothing.
        /// </summary>
        public DragDrop.IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            return null;
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        #endregion

        #region IWizardControl Members

        /// <summary>The name typed for the data field.</summary>
        public string DataFieldName
        {
            get { return NameText.Text; }
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// Checks the name, the name's characters, the description's characters, the type, and then
        /// the default value, returning false at the first failure. When showMessages is true, only
        /// that one message is shown. Returns true when every check passes.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            if (String.IsNullOrEmpty(NameText.Text))
            {
                if (showMessages)
                {
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.DataField_SpecifyDataFieldName, false);
                }
                return false;
            }

            // A non-empty result holds the offending characters and is shown in the message beside
            // the full set that is not allowed.
            string invalidChars = MVCBaseObject.GetInvalidChars(ValidationTypes.ExtensiveInvalidCharacters, NameText.Text);

            if (!string.IsNullOrEmpty(invalidChars))
            {
                if (showMessages)
                {
                    Page.MainPage.ShowMessage(String.Format(Sourcecode.WebDesigner.Designer.Resources.DataFieldName_InvalidChars, invalidChars, MVCBaseObject.ExtensiveInvalidCharacters), false);
                    
                }
                return false;
            }

            // The description is checked against the simpler character set; it is not required to
            // have text.
            invalidChars = MVCBaseObject.GetInvalidChars(ValidationTypes.SimpleInvalidCharacters, DescriptionText.Text);

            if (!string.IsNullOrEmpty(invalidChars))
            {
                if (showMessages)
                {
                    Page.MainPage.ShowMessage(String.Format(Sourcecode.WebDesigner.Designer.Resources.DataFieldDescription_InvalidChars, invalidChars, MVCBaseObject.SimpleInvalidCharacters), false);
                    
                }
                return false;

            }

            if (TypeCombo.SelectedItemData == null || String.IsNullOrEmpty(TypeCombo.SelectedItemData.ToString()))
            {
                if (showMessages)
                {
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.DataField_SpecifyDataFieldType, false);
                }
                return false;
            }

            // The default value is validated only when its box is ticked. Boolean values and
            // String or Person/Group text are accepted as they are, including empty text.
            if (chooseDefaultValue.IsChecked == true)
            {
                // The type is compared in lower case, so "System.Int32" and "system.int32" are
                // treated alike.
                string itemDataLower = TypeCombo.SelectedItemData.ToString().ToLower();

                // default validation
                if (itemDataLower == "system.datetime")
                {
                    if (!DefaultDateTimePicker.IsValid)
                    {
                        if (showMessages)
                        {
                            Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.DataField_InvalidDateTime, false);
                        }
                        return false;                       
                    }
                }
                else if (DefaultValueText.Visibility == Visibility.Visible) // if there is a default text box, validate numbers
                {
                    if (itemDataLower == "system.decimal")
                    {
                        decimal d;
                        if (!decimal.TryParse(DefaultValueText.Text, out d))
                        {
                            if (showMessages)
                            {
                                Page.MainPage.ShowMessage(String.Format(Sourcecode.WebDesigner.Designer.Resources.DataField_InvalidDefaultValue, DefaultValueText.Text, Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboDecimal), false);
                            }
                            return false;
                        }
                    }
                    else if (itemDataLower == "system.double")
                    {
                        double d;
                        if (!double.TryParse(DefaultValueText.Text, out d))
                        {
                            if (showMessages)
                            {
                                Page.MainPage.ShowMessage(String.Format(Sourcecode.WebDesigner.Designer.Resources.DataField_InvalidDefaultValue, DefaultValueText.Text, Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboDouble), false);
                            }
                            return false;
                        }
                    }
                    else if (itemDataLower == "system.int64")
                    {
                        long l;
                        if (!long.TryParse(DefaultValueText.Text, out l))
                        {
                            if (showMessages)
                            {
                                Page.MainPage.ShowMessage(String.Format(Sourcecode.WebDesigner.Designer.Resources.DataField_InvalidDefaultValue, DefaultValueText.Text, Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboLong), false);
                            }
                            return false;
                        }
                    }
                    else if (itemDataLower == "system.int32")
                    {
                        int i;
                        if (!int.TryParse(DefaultValueText.Text, out i))
                        {
                            if (showMessages)
                            {
                                Page.MainPage.ShowMessage(String.Format(Sourcecode.WebDesigner.Designer.Resources.DataField_InvalidDefaultValue, DefaultValueText.Text, Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboInteger), false);
                            }
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        public void ApplyToActivity(Activity activity)
        {
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
        }

        /// <summary>
        /// Repeats the constructor's focus steps each time the wizard shows this page.
        /// </summary>
        public void OnActivated()
        {
            HtmlPage.Plugin.Focus();
            NameText.Focus();
        }

        public void OnDeactivated()
        {
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        public string ContextBrowserType
        {
            get { return ""; }
        }

        public string ContextBrowserHeading
        {
            get { return "Context Browser Heading"; }
        }

        public string PageTitle
        {
            get { return _isEdit ? Sourcecode.WebDesigner.Designer.Resources.DataFieldsWizardEdit_PageTitle : Sourcecode.WebDesigner.Designer.Resources.DataFieldsWizardAdd_PageTitle; }
        }

        public string PageHeading
        {
            // Throws a NullReferenceException if SetWizardContainer has not been called, or if
            // Dispose has cleared the container.
            get { return _wizardContainer.GetStepName(); }
        }

        /// <summary>
        /// The page asks the host for a fixed 400 by 210 area.
        /// </summary>
        public double RequiredHeight
        {
            get { return 210; }
        }

        public double RequiredWidth
        {
            get { return 400; }
        }

        public bool RequiresContextBrowser
        {
            get { return false; }
        }

        public bool RequiresIcon
        {
            get { return false; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        public bool BeforeNext()
        {
            return true;
        }

        public bool BeforeBack()
        {
            return true;
        }

        public bool ForceAllowNextButton()
        {
            return false;
        }

        public bool ForceAllowBackButton()
        {
            return false;
        }

        public void SetDragPanel(Panel panel)
        {
            _dragDropPanel = panel;
        }

        public bool TryFinish()
        {
            return true;
        }

        public System.Windows.Point Location
        {
            get
            {
                return new Point(0, 0);
            }
            set
            {
            }
        }

        public void OnClose()
        {
        }

        #endregion
        
        private void chooseDefaultValue_Checked(object sender, RoutedEventArgs e)
        {
            ResetControls(true);
        }

        private void chooseDefaultValue_Unchecked(object sender, RoutedEventArgs e)
        {
            ResetControls(false);
        }

        /// <summary>
        /// Enables or disables all three default editors, whichever one is visible. It always
        /// empties the text box, so toggling the check box discards typed text, while the radio and
        /// date choices are kept.
        /// </summary>
        private void ResetControls(bool enabled)
        {
            chkTrue.IsEnabled = enabled;
            chkFalse.IsEnabled = enabled;

            DefaultValueText.IsReadOnly = !enabled;
            DefaultValueText.IsEnabled = enabled;
            DefaultValueText.Text = "";

            DefaultDateTimePicker.IsEnabled = enabled;

        }

        /// <summary>
        /// Collapses every default editor so that TypeCombo_TextChanged can then show exactly one.
        /// </summary>
        private void HideDefaultControls()
        {
            DefaultBooleanValue.Visibility = Visibility.Collapsed;
            DefaultDateTimePicker.Visibility = Visibility.Collapsed;
            DefaultValueText.Visibility = Visibility.Collapsed;
            DefaultBooleanValue.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Swaps the default editor when the type changes. "System.DateTime" must match exactly,
        /// while "System.Boolean" is matched ignoring case. Every other value, including a null
        /// selection, shows the text box; for example, "System.Int32" and "Person/Group" both get
        /// the text box.
        /// </summary>
        private void TypeCombo_TextChanged(object sender, EventArgs e)
        {
            HideDefaultControls();

            if (TypeCombo.SelectedItemData != null && TypeCombo.SelectedItemData.ToString() == "System.DateTime")
            {
                DefaultDateTimePicker.Visibility = Visibility.Visible;
            }
            else if (TypeCombo.SelectedItemData != null && String.Equals(TypeCombo.SelectedItemData.ToString(), "System.Boolean", StringComparison.InvariantCultureIgnoreCase))
            {
                DefaultBooleanValue.Visibility = Visibility.Visible;
            }
            else
            {
                DefaultValueText.Visibility = Visibility.Visible;
            }

        }
        /// <summary>
        /// Builds a new list item from the page; it expects a selected type, since
        /// SelectedItemData.ToString() is called without a null check, so IsComplete normally runs
        /// first. Person/Group is stored with Type System.String while UIType keeps "Person/Group",
        /// which lets the edit constructor restore the combo.
        /// </summary>
        public DataFieldListItemControl GetDataFieldListItem()
        {
            string type = string.Empty;

            if (TypeCombo.SelectedItemData.ToString().ToLower() == "person/group")
            {
                type = "System.String";
            }
            else
            {
                type = TypeCombo.SelectedItemData.ToString();
            }

            DataFieldListItemControl df;
            // With the box unticked, DefaultValue is null. With the box ticked, it comes from the
            // visible editor, and it stays null if none of the three is visible.
            if (chooseDefaultValue.IsChecked == true)
            {
                string defaultValue = null;
                if (DefaultValueText.Visibility == Visibility.Visible)
                {
                    defaultValue = DefaultValueText.Text;
                }
                else if (DefaultBooleanValue.Visibility == Visibility.Visible)
                {
                    // Stores "True" or "False" from the True button alone; the False button is not
                    // read.
                    defaultValue = chkTrue.IsChecked.Value.ToString();
                }
                else if (DefaultDateTimePicker.Visibility == Visibility.Visible)
                {
                    // Stores the picker's date as current-culture text, which the edit constructor
                    // later parses with DateTime.Parse.
                    defaultValue = DefaultDateTimePicker.SelectedDate.ToString();
                }

                df = new DataFieldListItemControl(
                    new DataField()
                    {
                        Name = NameText.Text,
                        Description = DescriptionText.Text,
                        Type = type,
                        DefaultValue = defaultValue,
                        UIType = TypeCombo.SelectedItemData.ToString(),
                        DisplayType = TypeCombo.SelectedItemText.ToString()


                    }
                    );
            }
            else
            {
                df = new DataFieldListItemControl(
                    new DataField()
                    {
                        Name = NameText.Text,
                        Description = DescriptionText.Text,
                        Type = type,
                        UIType = TypeCombo.SelectedItemData.ToString(),
                        DisplayType = TypeCombo.SelectedItemText.ToString(),
                        DefaultValue = null
                    }
                    );
            }
            return df;
        }

        /// <summary>
        /// Mirrors GetDataFieldListItem, but writes into an existing item. The same Person/Group
        /// mapping and visible-editor rules apply.
        /// </summary>
        internal void UpdateDataFieldListItem(DataFieldListItemControl dataFieldListItem)
        {
            string type = string.Empty;

            if (TypeCombo.SelectedItemData.ToString().ToLower() == "person/group")
            {
                type = "System.String";
            }
            else
            {
                type = TypeCombo.SelectedItemData.ToString();
            }

            if (chooseDefaultValue.IsChecked == true)
            {
                string defaultValue = null;
                if (DefaultValueText.Visibility == Visibility.Visible)
                {
                    defaultValue = DefaultValueText.Text;
                }
                else if (DefaultBooleanValue.Visibility == Visibility.Visible)
                {
                    defaultValue = chkTrue.IsChecked.Value.ToString();
                }
                else if (DefaultDateTimePicker.Visibility == Visibility.Visible)
                {
                    defaultValue = DefaultDateTimePicker.SelectedDate.ToString();
                }

                dataFieldListItem.UpdateItem(NameText.Text, DescriptionText.Text, type, TypeCombo.SelectedItemText.ToString(), TypeCombo.SelectedItemData.ToString(), defaultValue);
            }
            else
            {
                // With the box unticked, the overload without a default value is called, so any
                // handling of the old default is left to UpdateItem.
                dataFieldListItem.UpdateItem(NameText.Text, DescriptionText.Text, type, TypeCombo.SelectedItemText.ToString(), TypeCombo.SelectedItemData.ToString());
            }
        }

        #region IWizardControl Members

        /// <summary>
        /// Only stored and returned; nothing in this class acts on it.
        /// </summary>
        public bool IsMinMaxButtonEnabled
        {
            get { return _isMinMaxButtonEnabled; }
            set { _isMinMaxButtonEnabled = value; }
        }


        public void OnPageSizeMaximized(Size newSize)
        {

        }

        public void OnPageSizeRestored()
        {
        }

        #endregion
  
        /// <summary>
        /// Focuses the name box once the control is loaded into the visual tree, matching the other
        /// two focus points.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            HtmlPage.Plugin.Focus();
            NameText.Focus();
        }

        #region IWizardControl Members


        public int HelpId
        {
            get
            {
                return 10156;
            }
        }

        #endregion

        #region IWizardControl Members


        /// <summary>
        /// Returning false, together with an empty BeginAsynchronousIsComplete, leaves the
        /// synchronous IsComplete as this page's validation.
        /// </summary>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        #endregion

        #region IWizardControl Members

        /// <summary>
        /// There is nothing to load, so the host is told at once, on the calling thread, that the
        /// page is ready.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        #endregion
}
}
