/*
 * Shows a wizard page that keeps a list of data fields, one row control per DataField, with
 * buttons to add, edit, remove and remove all. Selection starts at a row's mouse-down, which calls
 * the parent's SelectDataField; that updates every row's selected state and then CheckButtons.
 * Rows are matched by name, ignoring case, so a name is never listed twice. Rows can come from
 * Load, from the process's DataFields on activation, and from the context browser's
 * AddedDataFields on close. FirstSync copies the rows back into AddedDataFields. GetResult returns
 * the fields and passes each renamed field's old and new name to the process.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.CommonButtonIcons;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Collections.Generic;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.DesignerPlugin;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// Data Field List Item Control
    /// </summary>
    public partial class DataFieldListItemControl : UserControl, IDisposable
    {
        /// <summary>
        /// DataField is a reference type, so UpdateItem changes this same object for every other
        /// holder of it.
        /// </summary>
        private DataField _dataField;
        private bool _isSelected;

        /// <summary>
        /// Setting the current value does nothing. Selecting shows SelectionRectangle. Deselecting
        /// hides it and plays MouseLeaveAnimation, because the mouse handlers skip their animations
        /// while the row is selected.
        /// </summary>
        internal bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    SelectionRectangle.Visibility = (_isSelected) ? Visibility.Visible : Visibility.Collapsed;

                    if (!_isSelected)
                    {
                        MouseLeaveAnimation.Begin();
                    }
                }
            }
        }

        public DataField DataField
        {
            get { return _dataField; }
        }
        /// <summary>
        /// Captured once in the constructor and never updated by UpdateItem, so GetResult can
        /// compare it with the current name to find renames.
        /// </summary>
        private string _originalName = string.Empty;
        /// <summary>
        /// Must be set before the user clicks the row, because the mouse-down handler calls
        /// SelectDataField on it with no null check.
        /// </summary>
        internal DataFieldsControl ParentControl
        {
            get { return _parentControl; }
            set { _parentControl = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DataFieldListItemControl(DataField dataField)
        {
            // The original name is read before any edit. PopulateControls needs the named elements
            // created by InitializeComponent, and AddElipses measures NameText only after its text
            // is set.
            _dataField = dataField;
            _originalName = _dataField.Name;
            InitializeComponent();
            PopulateControls();
            AddElipses();
        }

        /// <summary>
        /// PopulateControls
        /// </summary>
        public void PopulateControls()
        {
            NameText.Text = _dataField.Name;
            TypeDisplayText.Text = _dataField.DisplayType;
        }

        /// <summary>
        /// If the name measures at least 180 wide, the full text goes into a tooltip. Characters
        /// are then dropped from the end one at a time until the width is at most 168 or the text
        /// is empty, and "..." is appended. UpdateLayout after each cut refreshes ActualWidth for
        /// the next test. For example, a name 200 wide loses characters until it is 168 or less,
        /// which leaves room for the ellipsis. Only the constructor calls this, so text set later
        /// by UpdateItem is not shortened.
        /// </summary>
        private void AddElipses()
        {
            bool appended = false;
            if (NameText.ActualWidth >= 180)
            {
                ToolTipService.SetToolTip(NameText, NameText.Text);
                while (NameText.Text.Length > 0 && NameText.ActualWidth > 168)
                {
                    NameText.Text = NameText.Text.Substring(0, NameText.Text.Length - 1);
                    appended = true;
                    UpdateLayout();
                }
            }
            if (appended)
            {
                NameText.Text = NameText.Text + "...";
            }
        }

        /// <summary>
        /// Hover animations run only on unselected rows, so they never override the selection look.
        /// </summary>
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!_isSelected)
            {
                MouseEnterAnimation.Begin();
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!_isSelected)
            {
                MouseLeaveAnimation.Begin();
            }
        }

        /// <summary>
        /// The parent marks this row selected and every other row unselected, then updates the
        /// buttons.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _parentControl.SelectDataField(this);
        }

        #region IDisposable Members

        /// <summary>
        /// Only drops references. The caller must also remove the row from DataFieldsList.
        /// </summary>
        public void Dispose()
        {
            _parentControl = null;
            _dataField = null;
        }

        #endregion

        /// <summary>
        /// Writes all six values into the shared DataField, then refreshes the visible name and
        /// type. OriginalName stays as it was, so GetResult still sees a rename.
        /// </summary>
        internal void UpdateItem(string name, string description, string type, string displayType, string UIType, string defaultValue)
        {
            _dataField.Name = name;
            _dataField.Description = description;
            _dataField.Type = type;
            _dataField.DisplayType = displayType;
            _dataField.DefaultValue = defaultValue;
            _dataField.UIType = UIType;

            PopulateControls();
        }

        /// <summary>
        /// Passes null as the default value, so an edit through this overload clears any existing
        /// DefaultValue.
        /// </summary>
        internal void UpdateItem(string name, string description, string type, string displayType, string UIType)
        {
            UpdateItem(name, description, type, displayType, UIType, null);
        }


        private DataFieldsControl _parentControl;

        internal string OriginalName
        {
            get { return _originalName; }
        }
    }



    /// <summary>
    /// Data Fields Control
    /// </summary>
    public partial class DataFieldsControl : UserControl, IDisposable, IDragDrop, IWizardControl
    {
        /// <summary>
        /// The selected row, or null. CheckButtons enables Edit and Remove only while it is set.
        /// </summary>
        private DataFieldListItemControl _selectedDataField;
        private bool _isDisposed;
        private WizardContainer _wizardContainer;
        private bool _requiresCB = false;
        private Panel _dragDropPanel;

        /// <summary>
        /// Constructor
        /// </summary>
        public DataFieldsControl()
        {
            // CheckButtons at the end starts the page with Edit, Remove and Remove All disabled,
            // since the list is empty and nothing is selected.
            InitializeComponent();

            AddButton.Content = new IconTextContentControlSmall(new AddIcon14(), Sourcecode.WebDesigner.Designer.Resources.Button_Add);
            EditButton.Content = new IconTextContentControlSmall(new EditIcon14(), Sourcecode.WebDesigner.Designer.Resources.Button_Edit);
            RemoveButton.Content = new IconTextContentControlSmall(new DeleteIcon14(), Sourcecode.WebDesigner.Designer.Resources.Button_Remove);
            RemoveAllButton.Content = new IconTextContentControlSmall(new DeleteAllIcon14(), Sourcecode.WebDesigner.Designer.Resources.Button_RemoveAll);

            MainFrame.Text = Sourcecode.WebDesigner.Designer.Resources.DataFieldsControl_Text1;
            Text2.Text = Sourcecode.WebDesigner.Designer.Resources.DataFieldsControl_Text2;
            Text3.Text = Sourcecode.WebDesigner.Designer.Resources.DataFieldsControl_Text3;
            CheckButtons();
        }

        /// <summary>
        /// Is the control disposed
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Each row is disposed before the children are cleared, so no row keeps a reference
            // back to this control.
            _isDisposed = true;
            _wizardContainer = null;
            _dragDropPanel = null;
            _selectedDataField = null;
            foreach (DataFieldListItemControl i in DataFieldsList.Children)
            {
                i.Dispose();
            }
            DataFieldsList.Children.Clear();
        }

        #region MouseEvents

        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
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

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// Always true, so this page never blocks the wizard from moving on.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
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
        /// With close true, adds a row for each context browser field whose trimmed name matches no
        /// row, ignoring case. Existing rows are never removed or changed. With close false,
        /// reloads from the process's DataFields through Load, which also pushes to the browser.
        /// Both paths need SetWizardContainer to have been called first.
        /// </summary>
        private void Sync(bool close)
        {

            if (close)
            {
                if (_wizardContainer.ContextBrowser != null)
                {
                    foreach (DataField i in _wizardContainer.ContextBrowser.AddedDataFields)
                    {
                        bool found = false;

                        foreach (DataFieldListItemControl j in DataFieldsList.Children)
                        {
                            if (string.Compare(j.DataField.Name.Trim(), i.Name.Trim(), StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            // ParentControl is set right after the row is added, before the user
                            // can click it.
                            DataFieldListItemControl dataFieldListItemControl = new DataFieldListItemControl(i);
                            DataFieldsList.Children.Add(dataFieldListItemControl);
                            dataFieldListItemControl.ParentControl = this;
                        }
                    }
                }
            }
            else
            {
                this.Load(MainApplication.MainApplicationControl.Process.DataFields, false);
            }
        }

        /// <summary>
        /// Used by OnClose to pull in fields added in the context browser.
        /// </summary>
        private void Sync() { Sync(true); }

        /// <summary>
        /// Needs a wizard container. The reload adds rows for process fields that are not listed
        /// yet.
        /// </summary>
        public void OnActivated()
        {
            this._wizardContainer.Focus();
            Sync(false);
        }

        public void OnDeactivated()
        {
        }

        public string PageTitle
        {
            get { return Sourcecode.WebDesigner.Designer.Resources.DataFieldsWizard_PageTitle; }
        }

        public string PageHeading
        {
            // Reads from the container, so SetWizardContainer must run before this is queried.
            get { return _wizardContainer.GetStepName(); }
        }

        public double RequiredHeight
        {
            get { return 300; }
        }

        public double RequiredWidth
        {
            get { return 400; }
        }

        public bool RequiresContextBrowser
        {
            get { return _requiresCB; }
        }

        public bool RequiresIcon
        {
            get { return true; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        /// <summary>
        /// Replaces AddedDataFields with the rows' fields, in list order. Does nothing when there
        /// is no container or context browser. Called after removals so the browser drops the
        /// removed fields.
        /// </summary>
        private void FirstSync()
        {
            if (_wizardContainer != null && _wizardContainer.ContextBrowser != null)
            {
                _wizardContainer.ContextBrowser.AddedDataFields.Clear();
                foreach (DataFieldListItemControl i in DataFieldsList.Children)
                {
                    _wizardContainer.ContextBrowser.AddedDataFields.Add(i.DataField);
                }
            }
        }

        /// <summary>
        /// Pushes the current list to the context browser before leaving the page.
        /// </summary>
        public bool BeforeNext()
        {
            FirstSync();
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

        public bool TryFinish()
        {
            return true;
        }

        public Point Location
        {
            get
            {
                return new Point(0, 0);
            }
            set
            {

            }
        }

        /// <summary>
        /// Pulls back fields added in the context browser; rows already present by name are kept.
        /// </summary>
        public void OnClose()
        {
            Sync();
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

        public void SetDragPanel(Panel panel)
        {
            this._dragDropPanel = panel;
        }

        /// <summary>
        /// Load
        /// </summary>
        public void Load(EventedList<DataField> dataFields, bool close)
        {
            foreach (DataField i in dataFields)
            {
                bool found = false;

                foreach (DataFieldListItemControl j in DataFieldsList.Children)
                {
                    if (string.Compare(j.DataField.Name.Trim(), i.Name.Trim(), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    DataFieldListItemControl dataFieldListItemControl = new DataFieldListItemControl(i);
                    DataFieldsList.Children.Add(dataFieldListItemControl);
                    dataFieldListItemControl.ParentControl = this;
                }
            }

            // With close false, the rows are first pushed into AddedDataFields and then merged
            // back by Sync(true).
            if (!close)
            {
                FirstSync();
                Sync(true);
            }

            CheckButtons();
        }

        /// <summary>
        /// Uses close true, so the context browser is left untouched.
        /// </summary>
        public void Load(EventedList<DataField> dataFields)
        {
            Load(dataFields, true);
        }

        /// <summary>
        /// For each row whose name differs from its original name, ignoring case, passes old and
        /// new names to ChangeDataFieldNameReference. A change only of case, such as "total" to
        /// "Total", is not passed on. OriginalName is never reset, so a second call reports the
        /// same renames again. Fields are returned in list order.
        /// </summary>
        public List<DataField> GetResult()
        {
            List<DataField> retVal = new List<DataField>();

            foreach (DataFieldListItemControl i in DataFieldsList.Children)
            {
                if (!i.OriginalName.Equals(i.DataField.Name, StringComparison.OrdinalIgnoreCase))
                {
                    MainApplication.MainApplicationControl.Process.ChangeDataFieldNameReference(i.OriginalName, i.DataField.Name);
                }
                retVal.Add(i.DataField);
            }
            return retVal;
        }

        #region Events

        /// <summary>
        /// Opens a popup wizard holding a DataFieldControl. The Closed handler captures the popup
        /// locals and unsubscribes itself once it tears the popup down.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            DataFieldControl dataFieldPopup = new DataFieldControl();
            WizardContainer popContainer = new WizardContainer();

            popContainer.AddPage(dataFieldPopup);
            Popup popup = Page.MainPage.ShowPopup(popContainer, null, true);
            Panel panel = Page.MainPage.GetPopupDragPanel(popup);
            popContainer.SetDragPanel(panel);
            EventHandler closedDel = null;
            closedDel = new EventHandler((a, b) =>
            {

                // Finished is true only when the popup completed. Otherwise it was cancelled, and
                // the else branch tears it down.
                if (popContainer.Finished)
                {
                    // If IsComplete(true) fails, there is no teardown and the handler stays
                    // subscribed.
                    if (dataFieldPopup.IsComplete(true))
                    {
                        string s = dataFieldPopup.NameText.Text;

                        bool found = false;

                        // Compares lowercased names without trimming, so "Total " and "total"
                        // count as different here, although Load treats them as one name.
                        foreach (DataFieldListItemControl i in DataFieldsList.Children)
                        {
                            if (s.ToLower() == i.DataField.Name.ToLower())
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            // Every row is deselected before the new row is added as selected, so
                            // at most one row is selected. _selectedDataField is set directly
                            // instead of through SelectDataField.
                            foreach (DataFieldListItemControl i in DataFieldsList.Children)
                            {
                                i.IsSelected = false;
                            }

                            DataFieldListItemControl i2 = dataFieldPopup.GetDataFieldListItem();
                            i2.ParentControl = this;
                            DataFieldsList.Children.Add(i2);
                            i2.IsSelected = true;
                            this._selectedDataField = i2;
                            CheckButtons();

                            // Disposes the page and container, closes the popup and detaches its
                            // child. Unsubscribing and nulling the locals stops the handler from
                            // running again and lets the closure's objects be released.
                            dataFieldPopup.Dispose();
                            dataFieldPopup = null;


                            popContainer.Dispose();
                            popup.IsOpen = false;
                            popup.Child = null;
                            popContainer.Closed -= closedDel;
                            closedDel = null;
                            popContainer = null;
                            popup = null;
                        }
                        else
                        {
                            // A duplicate name shows a message and skips teardown, so the handler
                            // stays subscribed.
                            Page.MainPage.ShowMessage(string.Format(Designer.Resources.DataField_ExistingDataFieldName, s), false);
                        }
                    }
                }
                else
                {
                    dataFieldPopup.Dispose();
                    dataFieldPopup = null;

                    popContainer.Dispose();
                    popup.IsOpen = false;
                    popup.Child = null;
                    popContainer.Closed -= closedDel;
                    closedDel = null;
                    popContainer = null;
                    popup = null;
                }
            });
            popContainer.Closed += closedDel;
        }

        /// <summary>
        /// Same pattern as adding. The duplicate check skips the edited row, so keeping the same
        /// name is allowed. UpdateDataFieldListItem applies the accepted values to the selected
        /// row.
        /// </summary>
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            if (this._selectedDataField != null)
            {
                DataFieldControl dataFieldPopup = new DataFieldControl(_selectedDataField);
                WizardContainer popContainer = new WizardContainer();
                popContainer.AddPage(dataFieldPopup);
                Popup popup = Page.MainPage.ShowPopup(popContainer, null, true);
                Panel panel = Page.MainPage.GetPopupDragPanel(popup);
                popContainer.SetDragPanel(panel);
                EventHandler closedDel = null;
                closedDel = new EventHandler((a, b) =>
                {
                    if (popContainer.Finished)
                    {
                        if (dataFieldPopup.IsComplete(true))
                        {
                            string s = dataFieldPopup.NameText.Text;

                            bool found = false;

                            foreach (DataFieldListItemControl i in DataFieldsList.Children)
                            {
                                // Excludes the row being edited from the name check.
                                if (!i.Equals(_selectedDataField))
                                {
                                    if (s.ToLower() == i.DataField.Name.ToLower())
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                            }

                            if (!found)
                            {
                                dataFieldPopup.UpdateDataFieldListItem(_selectedDataField);

                                dataFieldPopup.Dispose();
                                dataFieldPopup = null;

                                popContainer.Dispose();
                                popup.IsOpen = false;
                                popup.Child = null;
                                popContainer.Closed -= closedDel;
                                closedDel = null;
                                popContainer = null;
                                popup = null;
                            }
                            else
                            {
                                // On a duplicate, the row is left unchanged and the handler stays
                                // subscribed.
                                Page.MainPage.ShowMessage(string.Format(Designer.Resources.DataField_ExistingDataFieldName, s), false);

                            }
                        }
                    }
                    else
                    {
                        // On cancel, the container and popup are torn down and the handler
                        // unsubscribes itself.
                        popContainer.Dispose();
                        popup.IsOpen = false;
                        popup.Child = null;
                        popContainer.Closed -= closedDel;
                        closedDel = null;
                        popContainer = null;
                        popup = null;
                    }
                });
                popContainer.Closed += closedDel;
            }
        }

        /// <summary>
        /// Removes the selected row from the list and its field from the process's DataFields, then
        /// clears the selection. FirstSync then removes the field from the context browser too.
        /// </summary>
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            if (this._selectedDataField != null)
            {
                DataFieldsList.Children.Remove(_selectedDataField);
                MainApplication.MainApplicationControl.Process.DataFields.Remove(_selectedDataField.DataField);
                _selectedDataField.Dispose();
                _selectedDataField = null;
                CheckButtons();

                // Force a sync
                FirstSync();
            }
        }

        /// <summary>
        /// Children is only read inside the loop and cleared after it. Each field is removed from
        /// the process before its row is disposed.
        /// </summary>
        private void RemoveAllButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (DataFieldListItemControl i in DataFieldsList.Children)
            {
                MainApplication.MainApplicationControl.Process.DataFields.Remove(i.DataField);
                i.Dispose();
            }
            DataFieldsList.Children.Clear();
            _selectedDataField = null;
            CheckButtons();

            // Force a sync
            FirstSync();
        }

        /// <summary>
        /// Marks only the given row as selected. A row that is not in the list still becomes
        /// _selectedDataField while every listed row is deselected.
        /// </summary>
        internal void SelectDataField(DataFieldListItemControl dataFieldListItemControl)
        {
            this._selectedDataField = dataFieldListItemControl;
            foreach (DataFieldListItemControl i in this.DataFieldsList.Children)
            {
                if (i == this._selectedDataField)
                {
                    i.IsSelected = true;
                }
                else
                {
                    i.IsSelected = false;
                }
            }
            CheckButtons();
        }

        #endregion

        /// <summary>
        /// Add is always enabled. Remove All needs at least one row, and Edit and Remove need a
        /// selected row.
        /// </summary>
        private void CheckButtons()
        {
            AddButton.IsEnabled = true;
            RemoveButton.IsEnabled = false;
            RemoveAllButton.IsEnabled = true;
            EditButton.IsEnabled = false;

            if (DataFieldsList.Children.Count == 0)
            {
                RemoveAllButton.IsEnabled = false;
            }

            if (_selectedDataField != null)
            {
                EditButton.IsEnabled = true;
                RemoveButton.IsEnabled = true;
            }
        }
        private bool _isMinMaxButtonEnabled;
        /// <summary>
        /// Gets a value specifying 
        /// whether the minimize/restore botton must be enabled.
        /// </summary>
        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return _isMinMaxButtonEnabled;
            }
            set
            {
                _isMinMaxButtonEnabled = value;
            }
        }
        /// <summary>
        /// Give control a chance to handle size maximize.
        /// </summary>
        public void OnPageSizeMaximized(Size newSize)
        {
        }

        /// <summary>
        /// Give control a chance to handle size restore.
        /// </summary>
        public void OnPageSizeRestored()
        {

        }/// <summary>
        /// Gets the help ID for this wizard control.
        /// </summary>
        /// <value>
        /// The help ID for this wizard control.
        /// </value>
        public int HelpId
        {
            get { return 10150; }
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        /// <summary>
        /// Calls back right away with this page, since it has nothing to set up asynchronously.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }
    }
}
