/*
 * Holds one row in which a user or group name is picked from the combo box cboGroupName, or a
 * value is entered through an ExpressionBuilderComboBoxHelper that wraps cboGroupName and
 * LayoutRoot. GroupsList, which owns these rows, fills the combo box with names not chosen in
 * other rows and listens to SelectionChanged. It also reads IsSelected to find rows to remove and
 * reads Value when it writes its XML. Drag-over calls go to the helper, and the other drag-drop
 * members do nothing.
 */
namespace SourceCode.WebDesigner.Designer.Events.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Sourcecode.WebDesigner.Designer.DragDrop;
    using System.Collections.Generic;
    using System;

    public partial class Group : UserControl, IDragDrop
    {
        /// <summary>
        /// Public so GroupsList can call IsEmpty on it during validation; all reads and writes of
        /// Value go through it.
        /// </summary>
        public ExpressionBuilderComboBoxHelper _txtGroupName;

        public Group(bool isUserList)
        {
            // InitializeComponent must run first because it creates cboGroupName and LayoutRoot,
            // which the helper needs.
            this.InitializeComponent();
            _txtGroupName = new ExpressionBuilderComboBoxHelper(this.cboGroupName, this.LayoutRoot);
            IsUserlist = isUserList;
        }

        public Group(string value, bool isUserList)
        {
            this.InitializeComponent();
            _txtGroupName = new ExpressionBuilderComboBoxHelper(this.cboGroupName, this.LayoutRoot);
            _txtGroupName.SetValue(value, true);
            IsUserlist = isUserList;
        }

        public bool IsUserlist { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// Adds each name in CreatedGroups whose key is not in AlreadySelected, pairing it with a
        /// path string built from its type and name. Types other than the two matched below leave
        /// the item's data empty. Example: with CreatedGroups {A: ADUser, B: ADGroup},
        /// AlreadySelected [A] and an empty value, only B is added and B is then selected as the
        /// first item.
        /// </summary>
        public Group(string value, Dictionary<string, string> CreatedGroups, List<string> AlreadySelected, bool isUserList)
        {
            this.InitializeComponent();
            // Set when value equals one of the generated item strings, meaning that item is
            // already selected and neither later branch should run.
            bool up = false;
            this.cboGroupName.ClearItems();
            foreach (var item in CreatedGroups)
            {
                if (!AlreadySelected.Contains(item.Key))
                {
                    string tempValue = string.Empty;
                    if (item.Value == "ADUser")
                    {
                        // This string and the group string differ only in the last element read:
                        // userName here, groupName below.
                        tempValue = "System.String~XmlFieldContext~itemReferences~itemReferences~itemReferences/itemReference[@type='" + item.Value + "'][@name='" + item.Key + "']/items/item/userName|/*[local-name()='itemReferences']/*[local-name()='itemReference'][(@type='" + item.Value + "')][(@name='" + item.Key + "')]/*[local-name()='items']/*[local-name()='item']/*[local-name()='userName']";
                    }
                    else if (item.Value == "ADGroup")
                    {
                        tempValue = "System.String~XmlFieldContext~itemReferences~itemReferences~itemReferences/itemReference[@type='" + item.Value + "'][@name='" + item.Key + "']/items/item/groupName|/*[local-name()='itemReferences']/*[local-name()='itemReference'][(@type='" + item.Value + "')][(@name='" + item.Key + "')]/*[local-name()='items']/*[local-name()='item']/*[local-name()='groupName']";
                    }
                    this.cboGroupName.AddItem(item.Key, tempValue);
                    if (tempValue == value)
                    {
                        this.cboGroupName.SelectedItemData = tempValue;
                        this.cboGroupName.Select();
                        up = true;
                    }
                }
            }

            _txtGroupName = new ExpressionBuilderComboBoxHelper(this.cboGroupName, this.LayoutRoot);
            
            // A value that matched no generated item is handed to the helper as it is. With no
            // value, the first item is selected instead.
            if (!string.IsNullOrEmpty(value) && !up)
            {
                _txtGroupName.SetValue(value, true);
            }
            else if (this.cboGroupName.ItemCount != 0 && !up)
            {
                this.cboGroupName.SelectFirst();

                if (this.SelectionChanged != null)
                {
                    SelectionChanged.Invoke(this.cboGroupName, null);
                }
            }
        }

        public bool IsSelected
        {
            get
            {
                // Reads the row's Selected check box; GroupsList removes the rows for which this
                // is true.
                return this.Selected.IsChecked.Value;
            }
        }

        public string Value
        {
            get
            {
                return _txtGroupName.GetValue();
            }
            set
            {
                _txtGroupName.SetValue(value, true);
            }
        }
        
        public event EventHandler SelectionChanged;

        private void cboGroupName_Selected(object sender, EventArgs e)
        {
            if (this.SelectionChanged != null)
            {
                SelectionChanged.Invoke(sender, e);
            }
        }


        #region IDragDrop Members

        public bool IsDisposed
        {
            // Always false; OnDragLeave, OnDrop and Dispose do nothing.
            get { return false; }
        }

        public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
        {
        }

        public Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            // Delegates to the helper; GroupsList uses the result to find a target for the drag.
            return _txtGroupName.ControlDragOver(dragData, e);
        }

        public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
        {
        }

        public void Dispose()
        {
        }

        #endregion
    }
}
