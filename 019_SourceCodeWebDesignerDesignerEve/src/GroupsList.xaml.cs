/*
 * Keeps a vertical stack of Group rows in stackFields, each picking one entry from
 * CreatedUsersOrGroups, and keeps the rows' choices distinct. Adding rows, loading them, removing
 * them and changing ExcludeGroup all end in ItemSelectionChanged. That method rebuilds every row's
 * combo box from CreatedUsersOrGroups minus the names taken by other rows and minus ExcludeGroup.
 * CreatedUsersOrGroups must be set before rows are added, because each new row and each refresh
 * enumerates it. ApplyUserList and ApplyMemberList switch the labels, the Name that
 * getK2FieldResultXML writes and the message chosen by Validate(bool).
 */
namespace SourceCode.WebDesigner.Designer.Events.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using Sourcecode.WebDesigner.Designer;
    using Sourcecode.WebDesigner.Designer.DragDrop;
    using System.Xml.Linq;
    using System.Text;
    using Sourcecode.WebDesigner.Designer.CommonButtonIcons;

    public partial class GroupsList : UserControl, IDragDrop
    {
        /// <summary>
        /// Set only by ApplyUserList; it is passed to each new Group and makes getK2FieldResultXML
        /// write Members as the Name.
        /// </summary>
        private bool IsUserlist = false;
        /// <summary>
        /// Set only by ApplyMemberList; it also makes the XML Name Members and selects the member
        /// message in Validate(bool).
        /// </summary>
        private bool IsMemberList = false;

        public GroupsList()
        {
            this.InitializeComponent();

            btnRemoveButton.Content = new IconTextContentControlSmall(new DeleteIcon14(), SourceCode.WebDesigner.Designer.Events.Controls.Resources.Remove);
            btnRemoveAllButton.Content = new IconTextContentControlSmall(new DeleteAllIcon14(), SourceCode.WebDesigner.Designer.Events.Controls.Resources.RemoveAll);
            btnAddButton.Content = new IconTextContentControlSmall(new AddIcon14(), SourceCode.WebDesigner.Designer.Events.Controls.Resources.Add);

            this.lblHeader.Text = SourceCode.WebDesigner.Designer.Events.Controls.Resources.AddUserToGroupGroupName;
            this.lblName.Text = SourceCode.WebDesigner.Designer.Events.Controls.Resources.AddUserToGroupName;
        }

        /// <summary>
        /// Only rows added after this call get IsUserlist as true; rows that already exist keep the
        /// value they were built with.
        /// </summary>
        public void ApplyUserList()
        {
            this.IsUserlist = true;
            this.lblHeader.Text = SourceCode.WebDesigner.Designer.Events.Controls.Resources.UserListHelperText;
            this.lblName.Text = SourceCode.WebDesigner.Designer.Events.Controls.Resources.UserListHeader;
        }

        public void ApplyMemberList()
        {
            this.IsMemberList = true;
            this.lblHeader.Text = SourceCode.WebDesigner.Designer.Events.Controls.Resources.MemebersListHelperText;
            this.lblName.Text = SourceCode.WebDesigner.Designer.Events.Controls.Resources.MemebersListHeader;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public StackPanel StackFields
        {
            get
            {
                return this.stackFields;
            }
        }

        /// <summary>
        /// Maps each display name to its type. Only the two types matched when items are built
        /// produce non-empty item data.
        /// </summary>
        public Dictionary<string, string> CreatedUsersOrGroups { get; set; }

        /// <summary>
        /// Collects ExcludeGroup and every row's chosen name so the new row offers only free names.
        /// All rows are then refreshed, because the new row may have selected its first item
        /// automatically and the other rows must drop that name.
        /// </summary>
        private void btnAddButton_Click(object sender, RoutedEventArgs e)
        {
            List<string> AlreadySelected = new List<string>();

            if (!string.IsNullOrEmpty(ExcludeGroup))
            {
                AlreadySelected.Add(ExcludeGroup);
            }

            foreach (Group child in this.stackFields.Children)
            {
                AlreadySelected.Add(child.cboGroupName.SelectedItemText);
            }
            // Now lets add a new field to the control
            Group fieldPopulation = new Group(string.Empty, CreatedUsersOrGroups, AlreadySelected, this.IsUserlist);

            // Hook up the selection changed event
            fieldPopulation.SelectionChanged += new EventHandler(ItemSelectionChanged);

            this.stackFields.Children.Add(fieldPopulation);
            this.ItemSelectionChanged(fieldPopulation.cboGroupName, null);
            this.UpdateUILayout();
        }

        /// <summary>
        /// Runs the same steps as the Add button, so code outside the control can add a row.
        /// </summary>
        public void AddNew()
        {
            List<string> AlreadySelected = new List<string>();

            if (!string.IsNullOrEmpty(ExcludeGroup))
            {
                AlreadySelected.Add(ExcludeGroup);
            }

            foreach (Group child in this.stackFields.Children)
            {
                AlreadySelected.Add(child.cboGroupName.SelectedItemText);
            }
            // Now lets add a new field to the control
            Group fieldPopulation = new Group(string.Empty, CreatedUsersOrGroups, AlreadySelected, this.IsUserlist);

            // Hook up the selection changed event
            fieldPopulation.SelectionChanged += new EventHandler(ItemSelectionChanged);

            this.stackFields.Children.Add(fieldPopulation);
            this.ItemSelectionChanged(fieldPopulation.cboGroupName, null);
            this.UpdateUILayout();
        }

        /// <summary>
        /// Rebuilds every row's list. sender and e are not read, so callers pass a combo box, a
        /// string or null. Example: with CreatedUsersOrGroups {A, B, C} and rows choosing A and B,
        /// the first row offers A and C and the second row offers B and C.
        /// </summary>
        public void ItemSelectionChanged(object sender, EventArgs e)
        {
            List<string> AlreadySelected = new List<string>();
            if (!string.IsNullOrEmpty(ExcludeGroup))
            {
                AlreadySelected.Add(ExcludeGroup);
            }
            // A row's own choice is in AlreadySelected too, but it is kept in its own list below;
            // a name chosen in one row disappears from all the others.
            foreach (Group child in this.stackFields.Children)
            {
                AlreadySelected.Add(child.cboGroupName.SelectedItemText);
            }

            foreach (Group child in this.stackFields.Children)
            {
                // The chosen data and text are saved before ClearItems removes them, so the
                // selection can be restored once the list is rebuilt.
                string SelectedItemData = string.Empty;
                if (child.cboGroupName != null && child.cboGroupName.SelectedItemData != null)
                {
                    SelectedItemData = child.cboGroupName.SelectedItemData.ToString();
                }
                string OwnSelectedText = child.cboGroupName.SelectedItemText;
                child.cboGroupName.ClearItems();
                foreach (var item in CreatedUsersOrGroups)
                {
                    // A row keeps its own name in its list unless that name is now ExcludeGroup;
                    // in that case the name is dropped from this row too.
                    if (!AlreadySelected.Contains(item.Key) || (item.Key == OwnSelectedText && item.Key != ExcludeGroup))
                    {
                        string tempValue = string.Empty;
                        if (item.Value == "ADUser")
                        {
                            tempValue = "System.String~XmlFieldContext~itemReferences~itemReferences~itemReferences/itemReference[@type='" + item.Value + "'][@name='" + item.Key + "']/items/item/userName|/*[local-name()='itemReferences']/*[local-name()='itemReference'][(@type='" + item.Value + "')][(@name='" + item.Key + "')]/*[local-name()='items']/*[local-name()='item']/*[local-name()='userName']";
                        }
                        else if (item.Value == "ADGroup")
                        {
                            tempValue = "System.String~XmlFieldContext~itemReferences~itemReferences~itemReferences/itemReference[@type='" + item.Value + "'][@name='" + item.Key + "']/items/item/groupName|/*[local-name()='itemReferences']/*[local-name()='itemReference'][(@type='" + item.Value + "')][(@name='" + item.Key + "')]/*[local-name()='items']/*[local-name()='item']/*[local-name()='groupName']";
                        }
                        child.cboGroupName.AddItem(item.Key, tempValue);
                        // Only a non-empty saved value is restored, so a row that had no choice,
                        // or whose item data was empty, gets no item re-selected.
                        if (tempValue.ToString() == SelectedItemData && SelectedItemData.Length > 0)
                        {
                            child.cboGroupName.SelectedItemData = tempValue.ToString();
                            child.cboGroupName.Select();
                        }
                    }
                }
            }
        }

        private void btnRemoveButton_Click(object sender, RoutedEventArgs e)
        {
            // Rows are collected first and removed afterwards, because removing them inside the
            // index loop would shift the later rows and skip one.
            List<Group> toRemove = new List<Group>();
            for (int i = 0; i < this.stackFields.Children.Count; i++)
            {
                if (((Group)this.stackFields.Children[i]).IsSelected)
                {
                    toRemove.Add((Group)this.stackFields.Children[i]);
                }
            }

            foreach (Group ph in toRemove)
            {
                this.stackFields.Children.Remove(ph);
            }
            // Refreshes the remaining rows so that names freed by the removed rows are offered
            // again.
            this.ItemSelectionChanged(null, null);
            toRemove = null;
            this.UpdateUILayout();
        }

        private void btnRemoveAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Removes every row at once; with no rows left there are no lists to refresh.
            this.stackFields.Children.Clear();

            this.UpdateLayout();
        }

        /// <summary>
        /// Sets column 2 of every row to 502 when there are more than four rows, and to 519 when
        /// there are one to four. Only the last row's width is checked before all rows are
        /// rewritten. With no rows, nothing changes.
        /// </summary>
        private void UpdateUILayout()
        {
            if (this.stackFields.Children.Count > 4)
            {
                if (((Group)this.stackFields.Children[this.stackFields.Children.Count - 1]).LayoutRoot.ColumnDefinitions[2].Width != new GridLength(257))
                {
                    for (int i = 0; i < this.stackFields.Children.Count; i++)
                    {
                        (((Group)this.stackFields.Children[i])).LayoutRoot.ColumnDefinitions[2].Width = new GridLength(502);
                    }
                }
            }
            else if (this.stackFields.Children.Count < 5 && this.stackFields.Children.Count > 0)
            {
                if (((Group)this.stackFields.Children[this.stackFields.Children.Count - 1]).LayoutRoot.ColumnDefinitions[2].Width != new GridLength(274))
                {
                    for (int i = 0; i < this.stackFields.Children.Count; i++)
                    {
                        (((Group)this.stackFields.Children[i])).LayoutRoot.ColumnDefinitions[2].Width = new GridLength(519);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one row per element, using each element's Value child as the row's starting
        /// value. An element without a Value child makes Element return null, and reading .Value
        /// then throws. A null groupList only updates the layout.
        /// </summary>
        public void populateFields(IEnumerable<XElement> groupList)
        {
            if (groupList != null)
            {
                List<string> AlreadySelected = new List<string>();
                if (!string.IsNullOrEmpty(ExcludeGroup))
                {
                    AlreadySelected.Add(ExcludeGroup);

                }
                // Lets add the fields from the existing control
                foreach (XElement field in groupList)
                {
                    // Lets first add in the control to the field
                    // The value is not anything we would want to change so we can change directly in the control as it adds it
                    Group fieldPopulation = new Group(field.Element("Value").Value, CreatedUsersOrGroups, AlreadySelected, this.IsUserlist);
                    fieldPopulation.SelectionChanged += new EventHandler(ItemSelectionChanged);
                    this.stackFields.Children.Add(fieldPopulation);
                    this.ItemSelectionChanged(fieldPopulation.cboGroupName, null);
                    // The growing list makes each later row skip the names that earlier rows took.
                    // For example, loading A and then B gives the second row a list without A.
                    AlreadySelected.Add(fieldPopulation.cboGroupName.SelectedItemText);
                }
            }

            this.UpdateUILayout();
        }

        /// <summary>
        /// Name withheld from every row's list; null or empty withholds nothing.
        /// </summary>
        public string ExcludeGroup { get; set; }
        
        /// <summary>
        /// Stores the excluded name, removes visible rows whose chosen text equals it, and
        /// refreshes the remaining rows so none of them can pick it.
        /// </summary>
        public void GroupChanged(string newValue)
        {

            ExcludeGroup = newValue;
            // Get all the UI Elements
            for (int i = 0; i < this.stackFields.Children.Count; i++)
            {
                if (((Group)this.stackFields.Children[i]).cboGroupName.Visibility == System.Windows.Visibility.Visible)
                {
                    if (((Group)this.stackFields.Children[i]).cboGroupName.SelectedItemText.ToString() == newValue)
                    {
                        // Lets remove this deleted member from the collection
                        this.stackFields.Children.RemoveAt(i);
                    }
                }
            }
            this.ItemSelectionChanged(newValue, null);
        }

        /// <summary>
        /// Returns a Property element whose Name is Members or Groups, followed by eight header
        /// children and then one child Property per row. Each child carries that row's Value, with
        /// Required and Exposed set to true. Example: two rows give the header children plus two
        /// child Property elements; with no rows the method returns null.
        /// </summary>
        public XElement getK2FieldResultXML()
        {
            XElement propertyXML = new XElement("Property");

            XElement nameXML = new XElement("Name");
            XElement assemblyXML = new XElement("Assembly");
            XElement objectXML = new XElement("Object");
            XElement typeXML = new XElement("Type");
            XElement methodXML = new XElement("Method");
            XElement newXML = new XElement("New");
            XElement partsXML = new XElement("Parts");
            XElement valueXML = new XElement("Value");
            if (IsUserlist || IsMemberList)
                nameXML.Value = "Members";
            else
                nameXML.Value = "Groups";
            typeXML.Value = "List";
            objectXML.Value = "SourceCode.Framework.PersistableObjectList`1[[SourceCode.Workflow.Authoring.K2Field, SourceCode.Workflow.Authoring, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d]]";
            assemblyXML.Value = "SourceCode.Framework, Version=4.0.0.0 , Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";
            methodXML.Value = "Add";
            newXML.Value = "Parent";
            propertyXML.Add(nameXML);
            propertyXML.Add(assemblyXML);
            propertyXML.Add(typeXML);
            propertyXML.Add(objectXML);
            propertyXML.Add(methodXML);
            propertyXML.Add(newXML);
            propertyXML.Add(partsXML);
            propertyXML.Add(valueXML);

            // Counts the rows written, so it ends equal to the number of children in stackFields.
            int index = 0;

            for (int i = 0; i < this.stackFields.Children.Count; i++)
            {
                XElement propertyChildXML = new XElement("Property");
                XElement nameChildXML = new XElement("Name");
                XElement descriptionChildXML = new XElement("Description");
                XElement typeChildXML = new XElement("Type");
                XElement partsChildXML = new XElement("Parts");
                XElement valueChildXML = new XElement("Value");
                XElement requiredChildXML = new XElement("Required");
                XElement exposedChildXML = new XElement("Exposed");

                propertyChildXML.Add(nameChildXML);
                propertyChildXML.Add(descriptionChildXML);
                propertyChildXML.Add(typeChildXML);
                propertyChildXML.Add(partsChildXML);
                propertyChildXML.Add(valueChildXML);
                propertyChildXML.Add(requiredChildXML);
                propertyChildXML.Add(exposedChildXML);

                valueChildXML.Value = (this.stackFields.Children[i] as Group).Value;
                requiredChildXML.Value = "true";
                exposedChildXML.Value = "true";

                propertyXML.Add(propertyChildXML);
                index++;
            }

            if (index == 0)
            {
                return null;
            }
            else
            {
                return propertyXML;
            }
        }

        /// <summary>
        /// Stops at the first empty row, so the result holds at most one message. An empty string
        /// means every row has a value.
        /// </summary>
        public string Validate()
        {
            StringBuilder errorMessage = new StringBuilder();
            foreach (Group child in this.stackFields.Children)
            {
                if (child._txtGroupName.IsEmpty())
                {
                    errorMessage.Append(SourceCode.WebDesigner.Designer.Events.Controls.Resources.GroupNameCantBeEmpty + Environment.NewLine);
                    break;
                }
            }
            return errorMessage.ToString();
        }

        /// <summary>
        /// Runs the same check as Validate, but the message is chosen by the IsMemberList field:
        /// the member text for member lists and the user text otherwise.
        /// </summary>
        public string Validate(bool IsUserList)
        {
            StringBuilder errorMessage = new StringBuilder();
            foreach (Group child in this.stackFields.Children)
            {
                if (child._txtGroupName.IsEmpty())
                {
                    if (IsMemberList)
                        errorMessage.Append(SourceCode.WebDesigner.Designer.Events.Controls.Resources.MembersNameCantBeEmpty + Environment.NewLine);
                    else
                        errorMessage.Append(SourceCode.WebDesigner.Designer.Events.Controls.Resources.UserNameCantBeEmpty + Environment.NewLine);
                    break;
                }
            }
            return errorMessage.ToString();
        }

        #region IDragDrop Members

        /// <summary>
        /// Always false; OnDragLeave, OnDrop and Dispose do nothing.
        /// </summary>
        public bool IsDisposed
        {
            get { return false; }
        }

        public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
        {
        }

        /// <summary>
        /// Asks each row in stack order and returns the first non-null target, or null when no row
        /// accepts the drag.
        /// </summary>
        public Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop returnVal = null;
            foreach (Group child in this.stackFields.Children)
            {
                returnVal = child.OnDragOver(dragData, e);
                if (returnVal != null)
                {
                    return returnVal;
                }
            }
            return null;
        }

        public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            // No Implementation Required
        }

        public void Dispose()
        {
            // No Implementation Required
        }

        #endregion
    }
}
