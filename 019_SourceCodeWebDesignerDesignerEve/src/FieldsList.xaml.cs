/*
 * Builds a list of Field rows from an XML field definition document, lets the user filter, sort
 * and fill them in, then validates the checked rows and writes them back out as XML.
 * GenerateControls must run first: it fills stackFields from Fields, pre-filling values from
 * SavedFields, and every other method works on the Field controls held there. Filtering hides rows
 * by display name and by checked state, after which UpdateTextboxesLayout recomputes the highlight
 * rectangles and editor widths. Sorting removes and re-adds the same Field instances, so checked
 * state and entered values are kept. Validate and getK2FieldResultXML look only at rows whose
 * Selected box is checked.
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
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using ControlsResources = SourceCode.WebDesigner.Designer.Events.Controls.Resources;

namespace SourceCode.WebDesigner.Designer.Events.Controls
{
    public partial class FieldsList : UserControl , IDragDrop, IDisposable
    {
        private int _listSize;

        /// <summary>
        /// Definition document: each child of its root becomes one Field and must contain Name,
        /// DotNetType, Description, RegularExpression and InvalidChars elements, or reading .Value
        /// on the missing element throws.
        /// </summary>
        public XDocument Fields { get; set; }
        /// <summary>
        /// Previously saved values, optional. Its root must be named Property and hold Property
        /// children with Name and Value, which is the same shape getK2FieldResultXML produces, so
        /// saved output can be passed back in here.
        /// </summary>
        public XDocument SavedFields { get; set; }

        /// <summary>
        /// Snapshot of the Field controls, taken the first time Filter runs. Later sorts reorder
        /// this snapshot instead of reading stackFields again.
        /// </summary>
        private List<Field> _collection = null;
        /// <summary>
        /// Lazy query over _collection; it is only evaluated when Filter enumerates it to re-add
        /// the children.
        /// </summary>
        private IOrderedEnumerable<Field> _sortedCollection = null;

        public FieldsList()
        {
            InitializeComponent();

            this.btnName.Content = ControlsResources.Name;
            this.lblValue.Text = ControlsResources.Value;
            this.txtFilter.Watermark = ControlsResources.Search;
            this.lblFilterHeader.Text = ControlsResources.DefaultFilterFieldSearchHeader;
            this.lblSearch.Text = ControlsResources.FilterSearch;
            this.lblShow.Text = ControlsResources.FilterShow;
            this.chkAllFields.Content = ControlsResources.FilterAllFields;
            this.chkRequiredFields.Content = ControlsResources.FilterRequiredFields;
            this.btnName.Content = ControlsResources.FilterName;
            this.btnUpdate.Content = ControlsResources.FilterUpdateOrFilterHeader;

        }

        /// <summary>
        /// Creates one Field per definition element, in document order, and then sizes the editors.
        /// Fields must be set before this is called; SavedFields may be null.
        /// </summary>
        public void GenerateControls(int ListSize)
        {
            this._listSize = ListSize;
            IEnumerable<KeyValuePair<string, string>> savedProperties = null;
            if (SavedFields != null)
            {
                // Deferred query, so it is evaluated again on each Count and Single call inside
                // the loop below.
                savedProperties = from _prop in SavedFields.Element("Property").Elements("Property")
                                  select new KeyValuePair<string, string>(_prop.Element("Name").Value, _prop.Element("Value").Value);
            }
            foreach (XElement ele in Fields.Root.Elements())
            {

                string name = ele.Element("Name").Value;
                string value = string.Empty;
                // Count guards Single, which would throw if the name were absent. If SavedFields
                // holds the same name twice, Count passes but Single throws.
                if (SavedFields != null && savedProperties.Count(tmp => tmp.Key == name) > 0)
                {
                    value = savedProperties.Single(tmp => tmp.Key == name).Value;
                }

                Field field = new Field(name, value, ele.Element("DotNetType").Value, ele.Element("Description").Value);
                field.RegularExpression = ele.Element("RegularExpression").Value;
                field.InvalidChars = ele.Element("InvalidChars").Value;
                this.stackFields.Children.Add(field);
            }
            UpdateTextboxesLayout();
        }

        /// <summary>
        /// Returns a Property element with fixed Name, Assembly, Object, Method and Type values,
        /// empty Parts and Value, then one Property child per checked field. Returns null when
        /// nothing is checked, so callers must handle null. Children follow the current order of
        /// stackFields, which Filter may have changed.
        /// </summary>
        public XElement getK2FieldResultXML()
        {
            XElement ret = new XElement("Property");
            XElement name = new XElement("Name");
            XElement assembly = new XElement("Assembly");
            XElement type2 = new XElement("Object");
            XElement method = new XElement("Method");
            XElement type = new XElement("Type");
            XElement parts = new XElement("Parts");
            XElement value = new XElement("Value");


            name.Value = "AdditionalProperties";
            assembly.Value = "SourceCode.Workflow.Design.ActiveDirectory, Version=4.0.0.0 , Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";
            type2.Value = "SourceCode.Workflow.Design.ActiveDirectory.AdditionalProperties";
            method.Value = "Add";
            type.Value = "Dictionary";

            ret.Add(name);
            ret.Add(assembly);
            ret.Add(type2);
            ret.Add(method);
            ret.Add(type);
            ret.Add(parts);
            ret.Add(value);

            // Check to see if no selected fields are added
            int added = 0;

            // Values are set after the elements are added; this works because ret holds references
            // to the same XElement objects.
            for (int i = 0; i < this.stackFields.Children.Count(); i++)
            {
                Field field = (Field)(this.stackFields.Children[i]);

                if (field.Selected.IsChecked.Value)
                {
                    XElement property = new XElement("Property");
                    XElement propName = new XElement("Name");
                    XElement description = new XElement("Description");
                    XElement propType = new XElement("Type");
                    XElement propParts = new XElement("Parts");
                    XElement prop = new XElement("Value");
                    XElement req = new XElement("Required");
                    XElement sw_exp = new XElement("Exposed");

                    property.Add(propName);
                    property.Add(description);
                    property.Add(propType);
                    property.Add(propParts);
                    property.Add(prop);
                    property.Add(req);
                    property.Add(sw_exp);

                    propName.Value = field.FieldName;
                    prop.Value = field.FieldValue;
                    // Every emitted field is marked Required and Exposed. Description, Type and
                    // Parts are left empty.
                    req.Value = "true";
                    sw_exp.Value = "true";

                    ret.Add(property);
                    added++;
                }
            }

            if (added == 0)
            {
                return null;
            }
            return ret;

        }

        /// <summary>
        /// Collects one line per problem, using the field's display name in each resource message.
        /// An empty string means every checked field passed. Only the first child of a field's
        /// controlPlaceHolder is inspected, and only if it is visible.
        /// </summary>
        public string Validate()
        {
            StringBuilder errors = new StringBuilder();
            foreach (Field field in this.stackFields.Children)
            {
                //Validation
                //Only validate checked fields
                if (field.Selected.IsChecked.Value)
                {
                    if (field.controlPlaceHolder.Children[0].Visibility == Visibility.Visible &&
                                field.controlPlaceHolder.Children[0] is WatermarkExpressionBuilder)
                    {
                        WatermarkExpressionBuilder txtControl = field.controlPlaceHolder.Children[0] as WatermarkExpressionBuilder;
                        if (txtControl.IsEmpty())
                        {
                            errors.Append(ControlsResources.EmptyValue.Replace("{0}", field.FieldDisplayName) + Environment.NewLine);
                        }
                    }
                    //Validate DateTime
                    else if (field.controlPlaceHolder.Children[0] is DateTimePickerControl &&
                               field.controlPlaceHolder.Children[0].Visibility == Visibility.Visible)
                    {
                        DateTimePickerControl dtControl = field.controlPlaceHolder.Children[0] as DateTimePickerControl;
                        // A picker with no date selected reports DateTime.MinValue, which is
                        // treated as an invalid entry.
                        if (dtControl.SelectedDate == DateTime.MinValue)
                        {
                            errors.Append(ControlsResources.InvalidDate.Replace("{0}", field.FieldDisplayName) + Environment.NewLine);
                        }
                    }

                    //Check for Expression items and validate against the Regular Expression only if there are no Expression items in there.
                    if (field.controlPlaceHolder.Children[0].Visibility == Visibility.Visible &&
                               field.controlPlaceHolder.Children[0] is WatermarkExpressionBuilder)
                    {
                        var txtControl = field.controlPlaceHolder.Children[0] as WatermarkExpressionBuilder;
                        var xDoc = XDocument.Parse(txtControl.GetXml());
                        var xeRoot = xDoc.Root;
                        //If there are no expression fields, carry on with the Regex validation or invalid char validation
                        if (xeRoot.Elements().Where(a => a.Name == "ExpressionField").Count() == 0)
                        {
                            if (field.ValidateRegularExpression)
                            {
                                // Match is unanchored. With pattern \d and text "ab1", the match
                                // succeeds, so a field only requires a whole-value match if its
                                // pattern uses ^ and $.
                                var result = new Regex(field.RegularExpression).Match(txtControl.GetText());
                                if (!result.Success)
                                {
                                    errors.Append(ControlsResources.GeneralRegularExpressionErrorMessage.Replace("{0}", field.FieldDisplayName) + Environment.NewLine);
                                }
                            }
                            else if (field.ValidateInvalidChars)
                            {
                                string TheText = txtControl.GetText();
                                for (int i = 0; i < TheText.Length; i++)
                                {
                                    if (field.InvalidChars.Contains(TheText[i].ToString()))
                                    {
                                        errors.Append(ControlsResources.InvalidUsername.Replace("{0}", field.FieldDisplayName) + Environment.NewLine);
                                        // One invalid character is enough to report the field, so
                                        // it is reported once however many bad characters it
                                        // holds.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return errors.ToString();
        }


        /// <summary>
        /// Forces a layout pass so the ActualHeight values are current. If the visible rows are
        /// taller than the panel (with one unit of slack), it switches every shown row to the
        /// narrower widths. It also redraws the filter highlight and toggles the "no fields" label.
        /// </summary>
        public void UpdateTextboxesLayout()
        {
            if (this.stackFields != null)
            {
                this.stackFields.UpdateLayout();
                double Height = this.stackFields.ActualHeight;
                double FieldHeight = 0;
                bool SmallViewer = false;
                int visibleFieldCount = 0;
                for (int i = 0; i < this.stackFields.Children.Count; i++)
                {
                    if (this.stackFields.Children[i].Visibility == System.Windows.Visibility.Visible)
                    {
                        FieldHeight += (this.stackFields.Children[i] as Field).ActualHeight;
                        visibleFieldCount++;
                    }
                }

                // Example: rows summing to 400 in a panel 380 high give 400 > 379, so SmallViewer
                // is set.
                if ((FieldHeight) > (Height - 1))
                {
                    SmallViewer = true;
                }

                Field field = null;
                // Rows marked Hidden, as opposed to Collapsed, are still processed here, although
                // the height loop above only counted Visible rows.
                for (int j = 0; j < this.stackFields.Children.Count; j++)
                {
                    field = (Field)this.stackFields.Children[j];
                    if (field.Visibility != System.Windows.Visibility.Collapsed)
                    {
                        if (this.txtFilter.GetText().Length > 0)
                        {
                            // A name starting with the filter text is highlighted
                            // from offset zero over the filter's length; other names use a
                            // case-insensitive search, and the rectangle is shifted right by the
                            // measured width of the text before the match.
                            if (field.FieldDisplayName.StartsWith(this.txtFilter.GetText()))
                            {
                                // lblTitleWidth is an off-screen measuring label: its text is set
                                // to the matched part and the layout is updated, so that
                                // ActualWidth holds that text's rendered width.
                                this.lblTitleWidth.Text = field.FieldDisplayName.Substring(0, this.txtFilter.GetText().Length);
                                this.lblTitleWidth.UpdateLayout();
                                field.SelectionRectangle.Visibility = System.Windows.Visibility.Visible;
                                field.SelectionRectangle.Width = this.lblTitleWidth.ActualWidth;
                            }
                            else if (field.FieldDisplayName.ToLower().IndexOf(this.txtFilter.GetText().ToLower()) > -1)
                            {
                                int index = 0;
                                index = field.FieldDisplayName.ToLower().IndexOf(this.txtFilter.GetText().ToLower());
                                this.lblTitleWidth.Text = field.FieldDisplayName.Substring(index, this.txtFilter.GetText().Length);
                                this.lblTitleWidth.UpdateLayout();
                                field.lblStartWidth.Text = field.FieldDisplayName.Substring(0, index);
                                field.lblStartWidth.UpdateLayout();
                                field.SelectionRectangle.Margin = new Thickness(field.lblStartWidth.ActualWidth, 0, 0, 0);
                                field.SelectionRectangle.Width = this.lblTitleWidth.ActualWidth;
                                field.SelectionRectangle.Visibility = System.Windows.Visibility.Visible;

                            }
                            else
                            {
                                field.SelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            field.SelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;
                        }

                        // Each combination gets a fixed width: with the toggle button shown, 271
                        // when the list overflows and 288 otherwise; without it, 297 and 314. Min,
                        // Max and Width are all set so the editor cannot stretch or shrink.
                        if (SmallViewer)
                        {
                            if (field.btnToggle.Visibility == System.Windows.Visibility.Visible)
                            {
                                field.controlPlaceHolder.MaxWidth = 271;
                                field.controlPlaceHolder.Width = 271;
                                field.controlPlaceHolder.MinWidth = 271;
                                if(field.controlPlaceHolder.Children[0] is DateTimePickerControl)
                                {
                                    (field.controlPlaceHolder.Children[0] as DateTimePickerControl).layoutRoot.ColumnDefinitions[0].Width = new GridLength(118);
                                }

                            }
                            else
                            {
                                field.controlPlaceHolder.MaxWidth = 297;
                                field.controlPlaceHolder.Width = 297;
                                field.controlPlaceHolder.MinWidth = 297;
                            }

                        }
                        else
                        {

                            if (field.btnToggle.Visibility == System.Windows.Visibility.Visible)
                            {
                                field.controlPlaceHolder.MaxWidth = 288;
                                field.controlPlaceHolder.Width = 288;
                                field.controlPlaceHolder.MinWidth = 288;
                                if (field.controlPlaceHolder.Children[0] is DateTimePickerControl)
                                {
                                    (field.controlPlaceHolder.Children[0] as DateTimePickerControl).layoutRoot.ColumnDefinitions[0].Width = new GridLength(135);
                                }
                            }
                            else
                            {
                                field.controlPlaceHolder.MaxWidth = 314;
                                field.controlPlaceHolder.Width = 314;
                                field.controlPlaceHolder.MinWidth = 314;
                            }
                        }
                    }
                }
                // Counts rows that are Visible, so a filter that hides every row shows
                // lblNoFields.
                if (visibleFieldCount == 0)
                {
                    this.lblNoFields.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.lblNoFields.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// With resetAll true, every row is re-evaluated; with false, rows already collapsed stay
        /// collapsed and the filter only narrows the list further. A null check box skips the
        /// filtering, but the layout is still refreshed.
        /// </summary>
        public void FilterFields(bool resetAll)
        {
            bool showRequired = false;
            if (this.chkRequiredFields != null)
            {
                showRequired = (bool)this.chkRequiredFields.IsChecked;

                Field field = null;
                for (int i = 0; i < this.stackFields.Children.Count; i++)
                {
                    field = (Field)this.stackFields.Children[i];
                    if (field.Visibility != System.Windows.Visibility.Collapsed || resetAll)
                    {
                        // A single character matches only as a case-insensitive prefix; two or
                        // more characters match anywhere. Example: "a" hides "Name" but keeps
                        // "Address", while "am" shows "Name". An empty filter fails both tests and
                        // falls through to the required check.
                        if (!field.FieldDisplayName.ToLower().StartsWith(this.txtFilter.GetText().ToLower()) && this.txtFilter.GetText().Length == 1)
                        {
                            field.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        else if (!field.FieldDisplayName.ToLower().Contains(this.txtFilter.GetText().ToLower()) && this.txtFilter.GetText().Length > 1)
                        {
                            field.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        else if (showRequired == false || field.Selected.IsChecked.Value)
                        {
                            field.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            field.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }
            }

            UpdateTextboxesLayout();
        }

        /// <summary>
        /// Both paths re-run the full filter, so deleting characters brings back rows an earlier,
        /// longer filter had hidden.
        /// </summary>
        private void txtFilter_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back)
            {
                FilterFields(true);
                return;
            }
            FilterFields(true);
        }

        private void chkAllFields_Checked(object sender, RoutedEventArgs e)
        {
            FilterFields(true);
        }

        private void chkRequiredFields_Checked(object sender, RoutedEventArgs e)
        {
            FilterFields(true);
        }

        enum FilterMode
        {
            ASC,
            DESC,
            UnSelected,
            Selected
        }

        /// <summary>
        /// The snapshot must be taken before Children.Clear; afterwards the panel is empty and the
        /// Field controls exist only in _collection.
        /// </summary>
        void Filter(FilterMode filterMode)
        {
            if (_collection == null)
            {
                _collection = new List<Field>();
                foreach (Field control in this.stackFields.Children)
                {
                    _collection.Add(control);
                }
            }

            this.stackFields.Children.Clear();

            if (filterMode == FilterMode.ASC)
            {
                _sortedCollection = _collection.OrderBy(x => x.FieldDisplayName);
            }
            else if (filterMode == FilterMode.DESC)
            {
                _sortedCollection = _collection.OrderByDescending(x => x.FieldDisplayName);
            }
            else if (filterMode == FilterMode.UnSelected)
            {
                // Sorts by the text of IsSelected: "False" comes before "True", so UnSelected puts
                // unchecked rows first and Selected puts checked rows first.
                _sortedCollection = _collection.OrderBy(x => x.IsSelected.ToString());
            }
            else if (filterMode == FilterMode.Selected)
            {
                _sortedCollection = _collection.OrderByDescending(x => x.IsSelected.ToString());
            }

            // The deferred sort is evaluated here; because the source is the separate _collection
            // list, the cleared panel has no effect on it.
            foreach (Field control in _sortedCollection)
            {
                this.stackFields.Children.Add(control);
            }
        }

        private void btnNameFilter_Click(object sender, RoutedEventArgs e)
        {
            if (this.btnName.IsChecked == true)
            {
                Filter(FilterMode.ASC);
            }
            else
            {
                Filter(FilterMode.DESC);
            }
        }

        private void btnUpdateFilter_Click(object sender, RoutedEventArgs e)
        {
            if (this.btnUpdate.IsChecked == true)
            {
                Filter(FilterMode.Selected);
            }
            else
            {
                Filter(FilterMode.UnSelected);
            }
        }

        #region IDragDrop Members
        public bool IsDisposed
        {
            get { return false; }
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Passes the drag to each visible Field in panel order and returns the first non-null
        /// target, or null if no row accepts it.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            foreach (Field field in this.stackFields.Children)
            {
                if (field.Visibility == System.Windows.Visibility.Visible)
                {
                    IDragDrop DragItem = field.OnDragOver(dragData, e);
                    if (DragItem != null) return DragItem;
                }
            }
            return null;
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes each row before removing it, so the panel is empty afterwards. Any _collection
        /// snapshot still refers to the disposed controls.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < this.stackFields.Children.Count; i++)
            {
                ((Field)this.stackFields.Children[i]).Dispose();
            }
            this.stackFields.Children.Clear();
        }

        #endregion
    }
}
