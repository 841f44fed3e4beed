/*
 * A WPF user control that displays one data field described by an XElement and writes it back out
 * as a DataField XML string. The constructor fills the label, type and the Read-only and Required
 * boxes from the element. Clicks and selection changes are passed to the owning WhatPluginControl
 * or SettingsPluginControl through SelectProcess and CheckButtons. GetXml combines the element's
 * stored values with the current checkbox states, and UpdateDataFieldName renames the field in
 * place.
 */
using System;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Linq;
using System.Text;

namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Documents
{
    public partial class DatafiedPluginItemControl : UserControl, IDisposable
    {
        /// <summary>
        /// The field's source element, shared by GetXml, the comparison methods and
        /// UpdateDataFieldName. After Dispose sets it to null, those methods throw.
        /// </summary>
        private XElement _data;
        private object _parentControl;
        private bool loadingCompleted = false;
        /// <summary>
        /// While true, the hover animations are skipped so the selection look stays.
        /// </summary>
        private bool _isSelected = false;
        
        private void Init(object parent, XElement data)
        {
            _parentControl = parent;
            _data = data;

            // Title is preferred over Text. Single throws if neither element exists or if the
            // chosen name appears twice.
            if (data.Elements().Count(tmp => tmp.Name == "Title") > 0)
                Column.Text = data.Elements().Single(tmp => tmp.Name == "Title").Value;
            else
                Column.Text = data.Elements().Single(tmp => tmp.Name == "Text").Value;
            // DisplayType is optional here, but GetXml calls Single on it and throws if it is
            // missing.
            if (data.Elements().Count(tmp=>tmp.Name == "DisplayType")>0)
                Type.Text = data.Elements().Single(tmp=>tmp.Name == "DisplayType").Value;

            // Boolean.Parse accepts "true" or "false" in any case and throws FormatException for
            // anything else. ReadOnly is applied before Required, so when both are "true" and the
            // Checked handlers below are attached, Required ends up checked and Read-only is
            // cleared.
            if (data.Elements().Count(tmp => tmp.Name == "ReadOnly") > 0)
                Readonly.IsChecked = Boolean.Parse(data.Elements().Single(tmp => tmp.Name == "ReadOnly").Value);
            if (data.Elements().Count(tmp => tmp.Name == "Required") > 0)
                Required.IsChecked = Boolean.Parse(data.Elements().Single(tmp => tmp.Name == "Required").Value);
            loadingCompleted = true;
        }

        /// <summary>
        /// Keeps the parent so clicks and selection changes can be reported back to it.
        /// </summary>
        public DatafiedPluginItemControl(SourceCode.WebDesigner.DesignerPlugin.SharepointDocuments.SettingsPluginControl parentControl, XElement data)
            :this()
        {
            Init(parentControl, data);
        }

        public DatafiedPluginItemControl(WhatPluginControl parentControl, XElement data):this()
        {
            Init(parentControl, data);
        }
        
        /// <summary>
        /// Used alone, this leaves the data and the parent null.
        /// </summary>
        public DatafiedPluginItemControl()
        {
            // Required to initialize variables
            InitializeComponent();
        }
        public void Dispose()
        {
            _data = null;
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if(!_isSelected)
                MouseEnterAnimation.Begin();
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if(!this._isSelected)
                this.MouseLeaveAnimation.Begin();
        }

        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }
            set
            {
                if (value != this._isSelected)
                {
                    this._isSelected = value;
                    // The highlight rectangle is visible only while the item is selected.
                    this.SelectionRectangle.Visibility = this._isSelected == true ? Visibility.Visible : Visibility.Collapsed;
                    // Hover animations are skipped while selected, so deselecting plays the leave
                    // animation to remove any hover look left from before selection.
                    if (!this._isSelected)
                        this.MouseLeaveAnimation.Begin();
                    // CheckButtons runs after the new state is stored, so the parent sees the
                    // updated selection.
                    if (_parentControl is WhatPluginControl)
                        ((WhatPluginControl)_parentControl).CheckButtons();
                    else if (_parentControl is SharepointDocuments.SettingsPluginControl)
                        ((SharepointDocuments.SettingsPluginControl)_parentControl).CheckButtons();
                }
            }
        }

        /// <summary>
        /// The click does not change IsSelected here; the parent's SelectProcess decides.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_parentControl is WhatPluginControl)
                ((WhatPluginControl)_parentControl).SelectProcess(this);
            else if (_parentControl is SharepointDocuments.SettingsPluginControl)
                ((SharepointDocuments.SettingsPluginControl)_parentControl).SelectProcess(this);
        }

        /// <summary>
        /// Name and DisplayType must exist in the element. Type is preferred over ValueType and
        /// Title over Text. ReadOnly and Required come from the checkboxes rather than the element,
        /// written as "True" or "False". IsChecked.Value throws if a box is in the indeterminate
        /// state.
        /// </summary>
        internal string GetXml()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<DataField>");
            sb.Append("<Name><![CDATA[");
            sb.Append(_data.Elements().Single(tmp => tmp.Name == "Name").Value);
            sb.Append("]]></Name>");
            sb.Append("<Value/>");
            sb.Append("<DesignTimeValue/>");
            sb.Append("<Guid/>");
            sb.Append("<ValueType><![CDATA[");
            if (_data.Elements().Count(tmp => tmp.Name == "Type") > 0)
                sb.Append(_data.Elements().Single(tmp => tmp.Name == "Type").Value);
            else
                sb.Append(_data.Elements().Single(tmp => tmp.Name == "ValueType").Value);
            sb.Append("]]></ValueType>");
            sb.Append("<DisplayType><![CDATA[");
            sb.Append(_data.Elements().Single(tmp => tmp.Name == "DisplayType").Value);
            sb.Append("]]></DisplayType>");
            sb.Append("<Text><![CDATA[");
            if (_data.Elements().Count(tmp => tmp.Name == "Title") > 0)
                sb.Append(_data.Elements().Single(tmp => tmp.Name == "Title").Value);
            else
                sb.Append(_data.Elements().Single(tmp => tmp.Name == "Text").Value);
            sb.Append("]]></Text>");
            sb.Append("<Scope>Process</Scope>");
            sb.Append("<XPath/>");
            sb.Append("<Category>DataFieldPart</Category>");
            sb.Append("<ReadOnly>");
            sb.Append(Readonly.IsChecked.Value.ToString());
            sb.Append("</ReadOnly>");
            sb.Append("<Required>");
            sb.Append(Required.IsChecked.Value.ToString());
            sb.Append("</Required>");
            sb.Append("</DataField>");
            return sb.ToString();
        }

        /// <summary>
        /// The incoming element must use the Name/Title/Type form, while this item's element may
        /// use Name/Text/ValueType. For example, Text "Amount" matches the other element's Title
        /// "Amount".
        /// </summary>
        internal bool DataIsTheSameAs(XElement el)
        {
            if (_data.Elements().Count(tmp => tmp.Name == "Title") > 0)
                return (_data.Elements().Single(tmp => tmp.Name == "Name").Value == el.Elements().Single(tmp => tmp.Name == "Name").Value
                    && (_data.Elements().Single(tmp => tmp.Name == "Title").Value == el.Elements().Single(tmp => tmp.Name == "Title").Value)
                    && (_data.Elements().Single(tmp => tmp.Name == "Type").Value == el.Elements().Single(tmp => tmp.Name == "Type").Value));
            else
                return (_data.Elements().Single(tmp => tmp.Name == "Name").Value == el.Elements().Single(tmp => tmp.Name == "Name").Value
                    && (_data.Elements().Single(tmp => tmp.Name == "Text").Value == el.Elements().Single(tmp => tmp.Name == "Title").Value)
                    && (_data.Elements().Single(tmp => tmp.Name == "ValueType").Value == el.Elements().Single(tmp => tmp.Name == "Type").Value));
        }

        /// <summary>
        /// Required and Read-only exclude each other: checking one clears the other.
        /// </summary>
        private void Required_Checked(object sender, RoutedEventArgs e)
        {
            Readonly.IsChecked = false;
        }

        private void Required_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void Readonly_Checked(object sender, RoutedEventArgs e)
        {
            Required.IsChecked = false;
        }

        private void Readonly_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Both Name and the shown label (Title, or Text if there is no Title) take the new name.
        /// Later calls to GetXml and IsSameDataField therefore see the new name.
        /// </summary>
        internal void UpdateDataFieldName(string newName)
        {
            _data.Elements().Single(tmp => tmp.Name == "Name").Value = newName;

            if (_data.Elements().Count(tmp => tmp.Name == "Title") > 0)
                _data.Elements().Single(tmp => tmp.Name == "Title").Value = newName;
            else
                _data.Elements().Single(tmp => tmp.Name == "Text").Value = newName;

            this.Column.Text = newName;
        }

        /// <summary>
        /// Matches on the Name element alone and ignores the title and type.
        /// </summary>
        internal bool IsSameDataField(string originalDataFieldName)
        {
            return _data.Elements().Single(tmp => tmp.Name == "Name").Value == originalDataFieldName;
        }
    }
}
