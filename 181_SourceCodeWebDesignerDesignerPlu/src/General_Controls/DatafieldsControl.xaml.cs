/*
 * Lists the process's data fields as rows in an ObjectListBox where the user can give each a bound
 * value, and adds, edits and removes fields through a popup. PopulateDataFields rebuilds the rows
 * from MainApplicationControl.Process.DataFields and then applies saved values from an element
 * whose children carry Name and Value; GetDataFields reads the checked rows back into that same
 * shape. Add and Edit open a DataFieldControl in a WizardContainer popup whose Closed handler
 * checks the name against addedDatafields, changes the process list, then repopulates with the
 * current values. The _isEditing flag ties the Edit click, that handler and PopulateDataFields
 * together so a renamed field keeps its value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Diagnostics;
using static Sourcecode.WebDesigner.Designer.Page;
using System.Windows.Controls.Primitives;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.General_Controls
{
    using CommonButtonIcons = Sourcecode.WebDesigner.Designer.CommonButtonIcons;
    public partial class DatafieldsControl : UserControl, IDragDrop
    {
        protected XElement _datafieldsElement;
        /// <summary>
        /// Names of the rows added by PopulateDataFields, in process-list order; the popup handler
        /// checks new names against it.
        /// </summary>
        protected List<string> addedDatafields = new List<string>();
        /// <summary>
        /// Kept from the last PopulateDataFields call so the popup handler can pass it back when it
        /// repopulates.
        /// </summary>
        protected WizardContainer _wizardContainer;

        /// <summary>
        /// OnDragOver compares these case-insensitively with the text before the first '|' of a
        /// template's ExtraData.
        /// </summary>
        private readonly string[] NON_MAPPABLE_FIELDS = { "ReferenceField" };

        /// <summary>
        /// Raised whenever the text of any row changes.
        /// </summary>
        public event EventHandler ItemValueChanged;

        /// <summary>
        /// True from an Edit click until that popup closes, either accepted without a name clash or
        /// cancelled. While set, the duplicate check skips the edited field's own name and
        /// PopulateDataFields moves the selected row's saved value to the new name.
        /// </summary>
        private bool _isEditing;
        private bool _isDisposed;

        public DatafieldsControl()
        {
            InitializeComponent();
            frameHeader.Text = Resources.DataFieldsHeader;

            AddButton.Content = new IconTextContentControlSmall(new CommonButtonIcons.AddIcon14(), Resources.Button_Add);
            EditButton.Content = new IconTextContentControlSmall(new CommonButtonIcons.EditIcon14(), Resources.Button_Edit);
            RemoveButton.Content = new IconTextContentControlSmall(new CommonButtonIcons.DeleteIcon14(), Resources.Button_Remove);
            RemoveAllButton.Content = new IconTextContentControlSmall(new CommonButtonIcons.DeleteAllIcon14(), Resources.Button_RemoveAll);

            ObjectListBoxMetaData.ActionHeader = Resources.DataBindingsHeader;
            ObjectListBoxMetaData.IsSelectable = true;
            ObjectListBoxMetaData.ItemSelected += ObjectListBoxMetaData_ItemSelected;
            ObjectListBoxMetaData.ItemTextChanged += ObjectListBoxMetaData_ItemTextChanged;


            // No row is selected yet, so Edit and Remove start disabled.
            SetButtonStates(false);
            // The subscription is to a process-wide list, so it is dropped in Dispose.
            MainApplicationControl.Process.DataFields.ItemAdded += AddDataFieldFromContextBrowser;
        }

        /// <summary>
        /// Only Edit and Remove depend on a selection; Add and Remove All are left as they are.
        /// </summary>
        private void SetButtonStates(bool itemSelected)
        {
            if (itemSelected)
            {
                EditButton.IsEnabled = true;
                RemoveButton.IsEnabled = true;
            }
            else
            {
                EditButton.IsEnabled = false;
                RemoveButton.IsEnabled = false;
            }
        }

        private void ObjectListBoxMetaData_ItemTextChanged(object sender, C1.Silverlight.RichTextBox.C1TextChangedEventArgs e)
        {
            // Copying the delegate to a local before the null check keeps a handler removed in
            // between from turning the call into a null invocation.
            EventHandler handler = ItemValueChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void ObjectListBoxMetaData_ItemSelected(object sender, EventArgs e)
        {
            ObjectListBoxControl item = ((ObjectListBox) sender).SelectedItem;

            if (item != null)
            {
                SetButtonStates(true);
            }
            else
            {
                SetButtonStates(false);
            }
        }

        /// <summary>
        /// Gives the outer header and button rows fixed sizes, shows frameHeader and hides the
        /// list's own header so the title is not shown twice.
        /// </summary>
        public void EnableDataFieldsCrud()
        {
            ObjectListBoxMetaData.ActionHeader = Resources.DataBindingsHeader;
            LayoutRoot.RowDefinitions[0].Height = new GridLength(20);
            LayoutRoot.RowDefinitions[1].Height = new GridLength(27);
            LayoutRoot.RowDefinitions[3].Height = new GridLength(4);
            LayoutRoot.ColumnDefinitions[0].Width = new GridLength(6);
            LayoutRoot.ColumnDefinitions[2].Width = new GridLength(6);
            frameHeader.Visibility = Visibility.Visible;
            ObjectListBoxMetaData.ShowHeader = false;
        }

        public string Header
        {
            get
            {
                return ObjectListBoxMetaData.ActionHeader;
            }
            set
            {
                ObjectListBoxMetaData.ActionHeader = value;
            }
        }

        public void PopulateDataFields(WizardContainer wizardContainer, XElement datafieldsElement, string newName = null)
        {
           
            // _datafieldsElement is replaced only when it is still null or the incoming element is
            // null. So the first non-null element is kept until a call with null resets it.
            if (_datafieldsElement == null || datafieldsElement == null)
            {
                _datafieldsElement = datafieldsElement;
            }

            _wizardContainer = wizardContainer;

            // Rows and names are cleared together so addedDatafields always matches the rebuilt
            // list.
            ObjectListBoxMetaData.ClearItems();
            addedDatafields.Clear();

            for (int index = 0; index < MainApplicationControl.Process.DataFields.Count; index++)
            {
                DataField dataField = MainApplicationControl.Process.DataFields[index];
                ObjectListBoxMetaData.AddItem(CreateDataField(dataField), false, false);
                addedDatafields.Add(dataField.Name);
            }
            // Read after the rows are rebuilt; its ID is compared with the saved names only while
            // _isEditing is set.
            ObjectListBoxControl item = ObjectListBoxMetaData.SelectedItem;
            if (datafieldsElement != null)
            {
                // Each saved child is a DataField with Name and Value, as GetDataFields writes it.
                // Example: "Amount" renamed to "Total" with saved value "x"; the selected ID
                // "Amount" matches, so SetValueById("Total", "x") puts the value on the renamed
                // row.
                foreach (XElement fieldElement in datafieldsElement.Elements())
                {
                    string id = fieldElement.Element("Name").Value;
                    if (_isEditing && item.ID.Equals(id, StringComparison.InvariantCultureIgnoreCase))
                    {
                        ObjectListBoxMetaData.SetValueById(newName, fieldElement.Element("Value").Value);
                    }
                    else
                    {
                        ObjectListBoxMetaData.SetValueById(id, fieldElement.Element("Value").Value);
                    }
                }
            }
            // Layout is refreshed once after all values are set, and then the loader is hidden.
            ObjectListBoxMetaData.UpdateTextboxesLayout();
            ObjectListBoxMetaData.ShowLoader = false;
        }

        /// <summary>
        /// Builds the Field element a row is made from: id, Title and Name all take the field name,
        /// datatype, type and Type all take its Type, required is "False" and Value starts empty.
        /// Example: name "Amount", type "Number" gives a Field with id="Amount", datatype and type
        /// "Number", Title and Name "Amount".
        /// </summary>
        private XElement CreateDataField(DataField dataField)
        {
            XElement field = new XElement("Field");
            field.Add(new XAttribute("id", dataField.Name));
            field.Add(new XAttribute("required", "False"));
            field.Add(new XAttribute("datatype", dataField.Type));
            field.Add(new XAttribute("type", dataField.Type));
            field.Add(new XElement("Title", dataField.Name));
            field.Add(new XElement("Name", dataField.Name));
            field.Add(new XElement("Type", dataField.Type));
            field.Add(new XElement("Value", string.Empty));
            return field;
        }

        /// <summary>
        /// Runs for every DataField added to the process list, including the one the popup's Add
        /// path adds. It appends one row of the same shape as CreateDataField, built as text and
        /// then parsed.
        /// </summary>
        protected void AddDataFieldFromContextBrowser(object sender, EventedListItemAddedEventArgs<DataField> e)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("<" + "Field" + " id=\"" + e.Value.Name + "\" " + "required=\"False\" " + "datatype=\"" + e.Value.Type + "\" " + "type=\"" + e.Value.Type + "\" " + ">");
            sb.Append("<Title>" + e.Value.Name + "</Title>");
            sb.Append("<Name>" + e.Value.Name + "</Name>");
            sb.Append("<Type>" + e.Value.Type + "</Type>");
            sb.Append("<Value></Value>");
            sb.AppendLine("</Field>");

            ObjectListBoxMetaData.AddItem(XElement.Parse(sb.ToString()), false, false);
            ObjectListBoxMetaData.UpdateTextboxesLayout();
        }

        /// <summary>
        /// UpdateLayout runs first so the row controls are current before they are read. Rows are
        /// walked in display order, and only checked rows are written. An unchecked row's value is
        /// therefore dropped, and after a repopulate that row's value is empty.
        /// </summary>
        public XElement GetDataFields()
        {
            UpdateLayout();
            XElement datafields = new XElement("DataFields");
            for (int index = 0; index < ObjectListBoxMetaData.StackObjectControls().Children.Count; index++)
            {
                ObjectListBoxControl listItem = ObjectListBoxMetaData.StackObjectControls().Children[index] as ObjectListBoxControl;
                if (listItem.Value.Checked)
                {
                    XElement myDataField = new XElement("DataField");
                    myDataField.Add(new XElement("Name", listItem.ID));
                    myDataField.Add(new XElement("Value", listItem.Value.Value));
                    datafields.Add(myDataField);
                }
            }

            return datafields;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// After this, IsDisposed reports true and rows are no longer appended when fields are
        /// added to the process.
        /// </summary>
        public void Dispose()
        {
            MainApplicationControl.Process.DataFields.ItemAdded -= AddDataFieldFromContextBrowser;
            _isDisposed = true;
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        /// <summary>
        /// For a ContextRuleTemplate, the part of ExtraData before the first '|' is the field name.
        /// Example: "ReferenceField|..." matches a non-mappable name, so null is returned and the
        /// drop is refused. Every other drag, and any other name, goes to the list's own
        /// OnDragOver.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            if (dragData is ContextRuleTemplate)
            {
                string ExtraData = ((ContextRuleTemplate)dragData).ExtraData;
                string name = ExtraData.Split('|')[0];
                foreach (var nonMappableField in NON_MAPPABLE_FIELDS)
                {
                    if (name.Equals(nonMappableField, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return null;
                    }
                }
            }

            return ObjectListBoxMetaData.OnDragOver(dragData, e);
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!ObjectListBoxMetaData.ShowLoader)
            {
                ObjectListBoxMetaData.ShowLoader = false;
            }
        }

        /// <summary>
        /// Removes every process field whose name matches the selected row's ID ignoring case. It
        /// then removes the row and its name and clears the selection.
        /// </summary>
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (ObjectListBoxMetaData.SelectedItem != null)
            {

                ObjectListBoxControl selectedItem = ObjectListBoxMetaData.SelectedItem;
                for (int i = 0; i < MainApplicationControl.Process.DataFields.Count; i++)
                {
                    if (String.Equals(MainApplicationControl.Process.DataFields[i].Name, selectedItem.ID, StringComparison.OrdinalIgnoreCase))
                    {
                        MainApplicationControl.Process.DataFields.Remove(MainApplicationControl.Process.DataFields[i]);
                    }
                }
                ObjectListBoxMetaData.StackObjectControls().Children.Remove(selectedItem);
                addedDatafields.Remove(selectedItem.ID);
                ObjectListBoxMetaData.Select(null); 
            }
        }

        /// <summary>
        /// The process list is emptied from the last index down so each removal leaves the indexes
        /// still to be visited unchanged.
        /// </summary>
        private void btnRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            ObjectListBoxMetaData.StackObjectControls().Children.Clear();

            for (int i = MainApplicationControl.Process.DataFields.Count - 1; i > -1; i--)
            {
                MainApplicationControl.Process.DataFields.Remove(MainApplicationControl.Process.DataFields[i]);
            }

            addedDatafields.Clear();
        }

        /// <summary>
        /// Finds the first process field whose name matches the selected row's ID ignoring case,
        /// wraps it and opens the popup in edit mode.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {

            if (ObjectListBoxMetaData.SelectedItem != null)
            {
                ObjectListBoxControl selectedItem = ObjectListBoxMetaData.SelectedItem;
                _isEditing = true;

                DataField myDataField = null;

                for (int i = 0; i < MainApplicationControl.Process.DataFields.Count(); i++)
                {
                    if (String.Equals(MainApplicationControl.Process.DataFields[i].Name, selectedItem.ID, StringComparison.OrdinalIgnoreCase))
                    {
                        myDataField = MainApplicationControl.Process.DataFields[i];
                        break;
                    }
                }

                DataFieldListItemControl dataFieldListItem = new DataFieldListItemControl(myDataField);
               
                PopupDatafieldDetails(dataFieldListItem);
            }
        }

        /// <summary>
        /// Raised at the start of PopupDatafieldDetails, before the popup is built.
        /// </summary>
        public event EventHandler Closed;

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            PopupDatafieldDetails();
        }

        /// <summary>
        /// A null argument opens the popup for adding a field; otherwise it opens for editing the
        /// given field. The DataFieldControl is the only page of a new WizardContainer shown
        /// through MainPage.ShowPopup, and all further work happens in the Closed handler below.
        /// </summary>
        private void PopupDatafieldDetails(DataFieldListItemControl dataFieldListItem = null)
        {
            if (Closed !=null)
            {
                Closed(this, EventArgs.Empty);
            }

            DataFieldControl dataFieldPopup=null;

            if (dataFieldListItem == null)
            {
                dataFieldPopup = new DataFieldControl();
            }
            else
            {
                dataFieldPopup = new DataFieldControl(dataFieldListItem);
            }

            WizardContainer popContainer = new WizardContainer();
            popContainer.AddPage(dataFieldPopup);
            Popup popup = MainPage.ShowPopup(popContainer, null, true);
            Panel dragPanel = MainPage.GetPopupDragPanel(popup);
            popContainer.SetDragPanel(dragPanel);

            // The handler is declared as null first so the lambda can refer to itself and remove
            // itself from popContainer.Closed.
            EventHandler closedDel = null;
            closedDel = (s, e) =>
            {
                // Finished marks an accepted popup. If IsComplete(true) then fails, nothing is
                // torn down and the handler stays attached.
                if (popContainer.Finished)
                {
                    if (dataFieldPopup.IsComplete(true))
                    {
                        string theName = dataFieldPopup.DataFieldName;
                        bool bExists = false;

                        // When adding, the name clashes with any listed name, ignoring case.
                        // Example: "Amount" is listed and the new name is "AMOUNT", so bExists
                        // becomes true. When editing, the entry exactly equal to the edited
                        // field's name is skipped, so keeping the same name is not a clash.
                        if (!_isEditing)
                        {
                            foreach (string name in addedDatafields)
                            {
                                if (String.Equals(theName, name, StringComparison.OrdinalIgnoreCase))
                                {
                                    bExists = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            foreach (string name in addedDatafields)
                            {
                                if (!String.Equals(name, dataFieldListItem.DataField.Name) && String.Equals(dataFieldPopup.DataFieldName, name, StringComparison.OrdinalIgnoreCase))
                                {
                                    bExists = true;
                                    break;
                                }
                            }
                        }

                        if (bExists == false)
                        {
                            // Adding appends to the process list, which also raises ItemAdded and
                            // appends a row. Editing replaces the first process entry matching the
                            // selected row's ID, so the field keeps its position.
                            if (dataFieldListItem == null)
                            {
                                DataField myDataField = dataFieldPopup.GetDataFieldListItem().DataField;
                                MainApplicationControl.Process.DataFields.Add(dataFieldPopup.GetDataFieldListItem().DataField);
                            }
                            else
                            {
                                if (ObjectListBoxMetaData.SelectedItem != null)
                                {
                                    

                                    for (int i = 0; i < MainApplicationControl.Process.DataFields.Count(); i++)
                                    {
                                        if (String.Equals(MainApplicationControl.Process.DataFields[i].Name, ObjectListBoxMetaData.SelectedItem.ID, StringComparison.OrdinalIgnoreCase))
                                        {
                                            MainApplicationControl.Process.DataFields[i] = dataFieldPopup.GetDataFieldListItem().DataField;
                                            break;
                                        }
                                    }
                                }
                            }

                            // Only an edit passes a new name, so that PopulateDataFields can carry
                            // the old row's value over to the renamed row.
                            string newName = null;
                            if (_isEditing)
                            {
                                newName = dataFieldPopup.DataFieldName;
                            }

                            // GetDataFields is evaluated before PopulateDataFields clears the
                            // rows, so the checked values still on screen are captured and put
                            // back on the rebuilt list. After that the popup is disposed, closed
                            // and detached, the handler is removed and _isEditing is reset.
                            PopulateDataFields(_wizardContainer, GetDataFields(), newName);
                            dataFieldPopup.Dispose();
                            dataFieldPopup = null;
                            popContainer.Dispose();
                            popup.IsOpen = false;
                            popup.Child = null;
                            popContainer.Closed -= closedDel;
                            closedDel = null;
                            popContainer = null; 
                            popup = null;
                            _isEditing = false;
                        }
                        else
                        {

                            // On a clash nothing is torn down and the handler stays attached, so a
                            // later Closed from the same container is handled again.
                            MainPage.ShowMessage(string.Format(Resources.DataField_ExistingDataFieldName, theName), false);
                        }
                    }
                }
                else
                {
                    // Cancelled: the process list is left unchanged and the same teardown runs,
                    // which also clears _isEditing.
                    dataFieldPopup.Dispose();
                    dataFieldPopup = null;
                    popContainer.Dispose();
                    popup.IsOpen = false;
                    popup.Child = null;
                    popContainer.Closed -= closedDel;
                    closedDel = null;
                    popContainer = null;
                    popup = null;
                    _isEditing = false;
                }
            };
            // Subscribed last, once the popup, its container and the handler all exist.
            popContainer.Closed += closedDel;
        }
    }
}
