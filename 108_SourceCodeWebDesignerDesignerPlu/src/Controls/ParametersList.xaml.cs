/*
 * Manages an editable list of name/value rows, each a Parameter control held in the stackFields
 * panel, and converts that list to and from XML. Rows come from the Add button, from AddParameter,
 * from saved XML via PopulateSavedData, or as a locked "SN" row whose value is a serial-number
 * expression field. The removal paths treat serial rows specially. Each row's ValueChanged is
 * wired to _param_ValueChanged, which re-raises the list-level _changed event, and bulk removals
 * raise it directly. After each add or remove, UpdateUILayout resizes a column of every row
 * according to the row count. getK2FieldResultXML serializes the rows, and
 * GetChildrenValueForPreview builds a query-string style summary.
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
using System.Text;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls {
    public partial class ParametersList : UserControl, IDragDrop {
        /// <summary>
        /// Fills the three buttons with icon-plus-text content and sets the header and column
        /// labels from the plugin's resource strings.
        /// </summary>
        public ParametersList() {
            InitializeComponent();
            btnRemoveButton.Content = new IconTextContentControlSmall(new Sourcecode.WebDesigner.Designer.CommonButtonIcons.DeleteIcon14(), global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Remove);
            btnRemoveAllButton.Content = new IconTextContentControlSmall(new Sourcecode.WebDesigner.Designer.CommonButtonIcons.DeleteAllIcon14(), global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.RemoveAll);
            btnAddButton.Content = new IconTextContentControlSmall(new Sourcecode.WebDesigner.Designer.CommonButtonIcons.AddIcon14(), global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Add);
            lblHeader.Text = global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.AddUserToGroupGroupName;
            lblParamName.Text = global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.ParametersListNameHeading;
            lblParamValue.Text = global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.ParametersListValueHeading;
        }

        /// <summary>
        /// Raised with this control as sender and null event arguments whenever a row's value
        /// changes or rows are removed in bulk, so handlers must not read the arguments.
        /// </summary>
        public event RoutedEventHandler _changed;
        bool IsUserlist = false;
        bool IsMemberList = false;
        /// <summary>
        /// Sets the user-list flag and resets the header and column labels to the same resource
        /// strings the constructor uses.
        /// </summary>
        public void ApplyUserList() {
            IsUserlist = true;
            lblHeader.Text = global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.AddUserToGroupGroupName;
            lblParamName.Text = global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.ParametersListNameHeading;
            lblParamValue.Text = global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.ParametersListValueHeading;
        }
        /// <summary>
        /// Same as ApplyUserList, except that it sets the member-list flag instead.
        /// </summary>
        public void ApplyMemberList() {
            IsMemberList = true;
            lblHeader.Text = global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.AddUserToGroupGroupName;
            lblParamName.Text = global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.ParametersListNameHeading;
            lblParamValue.Text = global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.ParametersListValueHeading;
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// Exposes the panel that holds the rows. Every method here casts its children to
        /// Parameter, so any other element added to it makes those casts throw.
        /// </summary>
        public StackPanel StackFields {
            get {
                return this.stackFields;
            }
        }

        public Dictionary<string, string> CreatedUsersOrGroups { get; set; }

        /// <summary>
        /// Ensures a locked "SN" row holds the given serial-number value. With no rows it adds one
        /// straight away. Otherwise it parses each row's value XML and adds the row only when
        /// ContainsSerialNumber finds none, so repeated calls do not create duplicates.
        /// </summary>
        public void AddSerialOnInitialize(XElement serialNumber) {
            XDocument doc = new XDocument();
            doc = XDocument.Parse(serialNumber.ToString(), LoadOptions.PreserveWhitespace);
            bool hasSerialNumber = false;

            if (stackFields.Children.Count() <= 0) {
                Parameter param = new Parameter();

                param.ValueChanged += new RoutedEventHandler(_param_ValueChanged);
                stackFields.Children.Add(param);
                UpdateUILayout();
                param.txtParamName.SetValue("SN");
                param.txtParamValue.SetValue(serialNumber);
                // Disabling the value editor and the Selected control keeps the user from editing
                // the serial value or changing the row's selection state.
                param.txtParamValue.IsEnabled = false;
                param.Selected.IsEnabled = false;
            }
            else {
                for (int i = 0; i < stackFields.Children.Count(); i++) {
                    // Each row's value must be well-formed XML with a root element, or
                    // XDocument.Parse throws.
                    doc = XDocument.Parse(((Parameter)stackFields.Children[i]).txtParamValue.GetXml());

                    if (ContainsSerialNumber(doc))
                        hasSerialNumber = true;
                }

                if (!hasSerialNumber) {
                    Parameter param = new Parameter();

                    param.ValueChanged += new RoutedEventHandler(_param_ValueChanged);
                    param.txtParamName.SetValue("SN");
                    param.txtParamValue.SetValue(serialNumber);
                    param.txtParamValue.IsEnabled = false;
                    param.Selected.IsEnabled = false;
                    stackFields.Children.Add(param);
                    UpdateUILayout();

                }
            }
        }

        /// <summary>
        /// Uses ordinal, case-sensitive string equality and returns on the first match; an empty
        /// list gives false.
        /// </summary>
        public bool ParameterExists(string paremeterName) {
            foreach (Parameter item in stackFields.Children) {
                if (item.txtParamName.GetText() == paremeterName) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Appends a row with the given name and value. Passing false for isEnabled locks the value
        /// editor and the Selected control, the same way as the serial row.
        /// </summary>
        public void AddParameter(string parameterName, string parameterValue, bool isEnabled) {

            Parameter param = new Parameter();

            param.ValueChanged += new RoutedEventHandler(_param_ValueChanged);
            param.txtParamName.SetValue(parameterName);
            param.txtParamValue.SetValue(parameterValue);
            param.txtParamValue.IsEnabled = isEnabled;
            param.Selected.IsEnabled = isEnabled;
            stackFields.Children.Add(param);
            UpdateUILayout();

        }
        /// <summary>
        /// Rebuilds rows from saved XML in which a Parameters element is a direct child of the
        /// root, so the output of getK2FieldResultXML must be wrapped in an outer element first.
        /// Each child needs ParameterName and ParameterValue elements, the latter holding the
        /// value's XML as escaped text. Rows are appended to any already present.
        /// </summary>
        public void PopulateSavedData(string objectData) {

            XDocument doc = XDocument.Parse(objectData, LoadOptions.PreserveWhitespace);

            foreach (XElement el in doc.Root.Elements()) {
                if (el.Name == "Parameters") {
                    foreach (XElement param in el.Elements()) {
                        Parameter prm = new Parameter();

                        prm.ValueChanged += new RoutedEventHandler(_param_ValueChanged);
                        prm.txtParamName.SetValue(param.Element("ParameterName").Value);
                        // The ParameterValue text is parsed twice: once into an element for the
                        // editor, and once as a document to test for a serial-number field, which
                        // locks the row when found.
                        prm.txtParamValue.SetValue(XElement.Parse(param.Element("ParameterValue").Value));
                        if (ContainsSerialNumber(XDocument.Parse(param.Element("ParameterValue").Value, LoadOptions.PreserveWhitespace))) {
                            prm.txtParamValue.IsEnabled = false;
                            prm.Selected.IsEnabled = false;
                        }
                        stackFields.Children.Add(prm);
                        UpdateUILayout();
                    }
                }
            }
        }

        void _param_ValueChanged(object sender, RoutedEventArgs e) {
            if (_changed != null) _changed(this, null);
        }

        /// <summary>
        /// Removes every row whose value contains a serial-number expression field, then raises
        /// _changed even if nothing was removed.
        /// </summary>
        public void ChkSerialAppendUncheck() {
            XDocument doc = new XDocument();
            List<Parameter> parmslist = new List<Parameter>();

            // Matches are collected first and removed afterwards, because removing inside this
            // index loop would shift later rows down and skip them.
            for (int i = 0; i < stackFields.Children.Count(); i++) {
                doc = XDocument.Parse(((Parameter)stackFields.Children[i]).txtParamValue.GetXml());

                if (ContainsSerialNumber(doc))
                    parmslist.Add((Parameter)stackFields.Children[i]);
            }

            foreach (Parameter item in parmslist) {
                stackFields.Children.Remove(item);
            }

            _param_ValueChanged(null, null);
            parmslist = null;
            UpdateUILayout();
        }
        /// <summary>
        /// Returns true when any top-level element is an ExpressionField whose TemplateName child
        /// equals SerialNumberFieldPart. Nested fields are not examined, and each top-level
        /// ExpressionField is expected to carry a TemplateName child.
        /// </summary>
        bool ContainsSerialNumber(XDocument doc) {
            bool hasSerialNumber = false;

            foreach (XElement el in doc.Root.Elements()) {
                if (el.Name == "ExpressionField" && ((XElement)el).Element("TemplateName").Value == "SerialNumberFieldPart")
                    hasSerialNumber = true;
            }

            return hasSerialNumber;
        }
        /// <summary>
        /// Returns true if any top-level element is an ExpressionField, whatever its template.
        /// </summary>
        bool ContainsExpression(XDocument doc) {
            bool hasExpression = false;

            foreach (XElement el in doc.Root.Elements()) {
                if (el.Name == "ExpressionField")
                    hasExpression = true;
            }

            return hasExpression;
        }
        /// <summary>
        /// Adds an empty, editable row wired to the change relay; adding alone does not raise
        /// _changed.
        /// </summary>
        private void btnAddButton_Click(object sender, RoutedEventArgs e) {
            Parameter param = new Parameter();
            param.ValueChanged += new RoutedEventHandler(_param_ValueChanged);
            stackFields.Children.Add(param);
            UpdateUILayout();
        }

        /// <summary>
        /// Removes the rows marked selected and raises _changed only when at least one row was
        /// removed.
        /// </summary>
        private void btnRemoveButton_Click(object sender, RoutedEventArgs e) {
            List<Parameter> removeList = new List<Parameter>();
            for (int i = 0; i < stackFields.Children.Count; i++) {

                if (((Parameter)stackFields.Children[i]).IsSelected)
                    removeList.Add((Parameter)stackFields.Children[i]);
            }

            foreach (Parameter item in removeList) {
                stackFields.Children.Remove(item);
            }

            if (removeList.Count > 0)
                _param_ValueChanged(null, null);

            removeList = null;
            UpdateUILayout();
        }

        /// <summary>
        /// Clears every row except those holding a serial-number field, so a locked SN row survives
        /// Remove All. _changed is raised even when nothing was removed.
        /// </summary>
        private void btnRemoveAllButton_Click(object sender, RoutedEventArgs e) {
            XDocument doc = new XDocument();
            List<Parameter> removeList = new List<Parameter>();

            for (int i = 0; i < stackFields.Children.Count(); i++) {
                doc = XDocument.Parse(((Parameter)stackFields.Children[i]).txtParamValue.GetXml());

                if (!ContainsSerialNumber(doc))
                    removeList.Add((Parameter)stackFields.Children[i]);
            }

            foreach (Parameter item in removeList) {
                stackFields.Children.Remove(item);
            }

            _param_ValueChanged(null, null);
            removeList = null;
            UpdateUILayout();
        }

        /// <summary>
        /// Sets the width of the third grid column in every row by row count: 502 with five or more
        /// rows, 519 with one to four, and nothing for an empty list. For example, adding a fifth
        /// row switches all rows from 519 to 502.
        /// </summary>
        void UpdateUILayout() {
            if (stackFields.Children.Count > 4) {
                if (((Parameter)stackFields.Children[stackFields.Children.Count - 1]).LayoutRoot.ColumnDefinitions[2].Width != new System.Windows.GridLength(257)) {
                    for (int i = 0; i < stackFields.Children.Count; i++) {
                        ((Parameter)stackFields.Children[i]).LayoutRoot.ColumnDefinitions[2].Width = new System.Windows.GridLength(502);
                    }
                }
            }
            else if (stackFields.Children.Count < 5 && stackFields.Children.Count > 0) {
                if (((Parameter)stackFields.Children[stackFields.Children.Count - 1]).LayoutRoot.ColumnDefinitions[2].Width != new System.Windows.GridLength(274)) {
                    for (int i = 0; i < stackFields.Children.Count; i++) {
                        ((Parameter)stackFields.Children[i]).LayoutRoot.ColumnDefinitions[2].Width = new System.Windows.GridLength(519);
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the rows as a Parameters element with one Parameter per row, holding
        /// ParameterName text and a ParameterValue that contains the row's value XML. Assigning
        /// through XElement.Value escapes that XML as text. Returns null instead of an empty
        /// Parameters element when there are no rows.
        /// </summary>
        public string getK2FieldResultXML() {
            StringBuilder params_xml = new StringBuilder();

            params_xml.Append("<Parameters>");
            int paramCount = 0;
            for (int i = 0; i < stackFields.Children.Count(); i++) {
                XElement param = new XElement("Parameter");
                XElement pName = new XElement("ParameterName");
                XElement pValue = new XElement("ParameterValue");

                pName.Value = ((Parameter)stackFields.Children[i]).txtParamName.GetText();
                pValue.Value = ((Parameter)stackFields.Children[i]).txtParamValue.GetXml();
                param.Add(pName);
                param.Add(pValue);
                params_xml.Append(param.ToString());
                paramCount++;
            }

            params_xml.Append("</Parameters>");
            if (paramCount == 0) { return null; }
            return params_xml.ToString();
        }

        /// <summary>
        /// Builds a preview such as name1=value1&amp;name2=value2. Each value is the concatenated
        /// text of top-level Text elements plus the Text children of top-level ExpressionField
        /// elements.
        /// </summary>
        public string GetChildrenValueForPreview() {
            XDocument result = new XDocument();
            StringBuilder children = new StringBuilder();

            for (int i = 0; i < stackFields.Children.Count(); i++) {

                children.Append(((Parameter)stackFields.Children[i]).txtParamName.GetText());
                children.Append("=");

                try {
                    result = XDocument.Parse(((Parameter)stackFields.Children[i]).txtParamValue.GetXml());

                    foreach (XElement el in result.Root.Elements()) {
                        if (el.Name == "Text") {
                            children.Append(el.Value);
                        }
                        if (el.Name == "ExpressionField") {
                            foreach (XElement exp in el.Elements()) {
                                if (exp.Name == "Text") {
                                    children.Append(exp.Value);
                                }
                            }
                        }
                    }
                }
                catch {
                    // If the value is not parseable XML, the exception is swallowed and the
                    // editor's plain text is used, so every row still yields an entry.
                    children.Append(((Parameter)stackFields.Children[i]).txtParamValue.GetText());
                }
                children.Append("&");
            }

            string txt = children.ToString();

            // If a row after the first has an empty name, the text is cut just after the & before
            // it, dropping that row and all later ones; a trailing & is then removed. Example:
            // a=1&=2&c=3& becomes a=1& and then a=1.
            if (!string.IsNullOrEmpty(txt)) {
                if (txt.IndexOf("&=") > -1)
                    txt = txt.Remove(txt.IndexOf("&=") + 1);
                if (txt.LastIndexOf('&') == (txt.Length - 1))
                    txt = txt.Remove(txt.Length - 1);
            }

            return txt;
        }

        /// <summary>
        /// Performs no checks and always returns an empty string.
        /// </summary>
        public string Validate() {
            StringBuilder validate = new StringBuilder();
            return validate.ToString();
        }

        #region IDragDrop Members

        public bool IsDisposed {
            get { return false; }
        }

        public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e) {
        }

        /// <summary>
        /// Offers the drag to each row in panel order and returns the first non-null target, or
        /// null when no row accepts it.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e) {
            IDragDrop result = null;

            foreach (Parameter item in stackFields.Children) {
                result = item.OnDragOver(dragData, e);
                if (result != null)
                    return result;
            }

            return null;
        }

        public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e) {
        }

        #endregion

        #region IDisposable Members

        public void Dispose() {
        }

        #endregion
    }

}
