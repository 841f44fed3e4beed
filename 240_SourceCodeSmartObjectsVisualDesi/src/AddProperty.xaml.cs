/*
 * Collects new properties for a SmartObjectDefinition on a wizard page and keeps them as rows of
 * an in-memory DataTable, which the owner reads through PropTable. The constructor builds that
 * table and a fixed list of property types, binds both to the list view and the type combo boxes,
 * and hides the smartbox column unless the page is advanced and the definition is extendible.
 * CreateProperty turns the entry fields into a row with a unique system name and display name. It
 * is reached from the add button, from Return in a text box, from Tab off the last check box or
 * from a click on the border. Rows already in the list are edited in place by swapping a TextBlock
 * for the TextBox or ComboBox beside it in the same StackPanel, and a renamed display name is made
 * unique again when editing ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.VisualDesigners.Properties;
using System.ComponentModel;
using SourceCode.Workflow.WizardFramework.Controls;
using System.Windows.Threading;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Common;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.SmartObjects.VisualDesigners
{
    public partial class AddProperty : WizardPage
    {
        /// <summary>
        /// Pending properties, one row each, keyed on systemname; the code here only reads _soDef
        /// and never writes these rows into it.
        /// </summary>
        private DataTable _propTable = null;
        private SmartObjectDefinition _soDef = null;
        private bool _lostKeyBoardFocus = false;
        /// <summary>
        /// Type choices shared by the entry combo TypeProp and by every per-row combo, built once
        /// in the constructor.
        /// </summary>
        private DataTable _propsTypes = null;
        private ModalWindow _window;
        /// <summary>
        /// Display name a row had when its in-place TextBox got focus; it is compared on leaving
        /// the box to tell whether the name changed.
        /// </summary>
        private string _origPropName;


        public AddProperty(SmartObjectDefinition soDef, bool isAdvanced)
        {
            // _soDef must be set before InitializeResources, which reads its display name for the
            // title bar.
            _soDef = soDef;
            InitializeComponent();
            InitializeResources();

            // Columns are added without a type, so each one takes DataColumn's default string
            // type.
            _propTable = new DataTable("properties");
            _propTable.Columns.Add("systemname");
            _propTable.Columns.Add("name");
            _propTable.Columns.Add("description");
            _propTable.Columns.Add("type");
            _propTable.Columns.Add("key");
            _propTable.Columns.Add("smartbox");
            // Makes systemname the primary key. Rows.Contains in CreateUniquePropName depends on
            // it, and adding a second row with the same system name would throw, which the
            // unique-name step prevents.
            _propTable.Constraints.Add("", _propTable.Columns[0], true);

            this.listView1.DataContext = _propTable;
            // Column 4 and SmartBoxProp carry the smartbox flag and stay shown only for an
            // advanced page on an extendible definition. Radio_KeyDown checks
            // SmartBoxProp.IsVisible to know which check box comes last.
            if (!isAdvanced || !this._soDef.IsExtendible)
            {
                ((GridView)this.listView1.View).Columns[4].Width = 0;
                this.SmartBoxProp.Visibility = Visibility.Hidden;
            }

            // Built before binding so that TypeProp and the per-row combos (see TypeCombo_Loaded)
            // share the same table.
            _propsTypes = CreatePropertyTypes();
            TypeProp.DataContext = _propsTypes;

            this.Loaded += new RoutedEventHandler(AddProperty_Loaded);

        }

        /// <summary>
        /// Read by the owner to collect the rows entered on this page.
        /// </summary>
        internal DataTable PropTable
        {
            get { return _propTable; }
        }

        internal ModalWindow Window
        {
            set { _window = value; }
        }

        /// <summary>
        /// Header indices must match the columns the rest of the page expects, with index 4 being
        /// the smartbox column that the constructor may collapse.
        /// </summary>
        private void InitializeResources()
        {
            this.TitleBarContent = string.Format(SmartObjectResources.PropertyAddHeading, _soDef.Metadata.DisplayName);
            GridView view = (GridView)this.listView1.View;
            view.Columns[0].Header = SmartObjectResources.PropNameHead;
            view.Columns[1].Header = SmartObjectResources.PropDescHead;
            view.Columns[2].Header = SmartObjectResources.PropTypeHead;
            view.Columns[3].Header = SmartObjectResources.PropUniqueHead;
            view.Columns[4].Header = SmartObjectResources.PropSBHead;
            this.AddPropertyButton.Content = SmartObjectResources.AddPropertyButton;
            this.InfoBarContent = SmartObjectResources.AddPropInfo;
        }

        /// <summary>
        /// Each row pairs a PropertyDefinitionType member name in column "name" with a resource
        /// display string in "displayname". Type_Changed and TypeCombo_SelectionChanged pass the
        /// "name" value to Enum.Parse, so it must stay an exact enum member name. Fifteen types are
        /// listed.
        /// </summary>
        private DataTable CreatePropertyTypes()
        {
            //Create a DataTable to hold the Property Types
            DataTable types = new DataTable("typeList");
            types.Columns.Add("name");
            types.Columns.Add("displayname");

            DataRow newRow = types.NewRow();
            newRow[0] = PropertyDefinitionType.Autonumber.ToString();
            newRow[1] = SmartObjectResources.PropTypeAutonumber;
            types.Rows.Add(newRow);

            newRow = types.NewRow();
            newRow[0] = PropertyDefinitionType.AutoGuid.ToString();
            newRow[1] = SmartObjectResources.PropTypeAutoGuid;
            types.Rows.Add(newRow);

            newRow = types.NewRow();
            newRow[0] = PropertyDefinitionType.Date.ToString();
            newRow[1] = SmartObjectResources.PropTypeDate;
            types.Rows.Add(newRow);

            newRow = types.NewRow();
            newRow[0] = PropertyDefinitionType.DateTime.ToString();
            newRow[1] = SmartObjectResources.PropTypeDateTime;
            types.Rows.Add(newRow);

            newRow = types.NewRow();
            newRow[0] = PropertyDefinitionType.Decimal.ToString();
            newRow[1] = SmartObjectResources.PropTypeDecimal;
            types.Rows.Add(newRow);

            newRow = types.NewRow();
            newRow[0] = PropertyDefinitionType.File.ToString();
            newRow[1] = SmartObjectResources.PropTypeFile;
            types.Rows.Add(newRow);

            newRow = types.NewRow();
            newRow[0] = PropertyDefinitionType.Guid.ToString();
            newRow[1] = SmartObjectResources.PropTypeGuid;
            types.Rows.Add(newRow);

            newRow = types.NewRow();
            newRow[0] = PropertyDefinitionType.HyperLink.ToString();
            newRow[1] = SmartObjectResources.PropTypeLink;
            types.Rows.Add(newRow);

            newRow = types.NewRow();
            newRow[0] = PropertyDefinitionType.Image.ToString();
            newRow[1] = SmartObjectResources.PropTypeImage;
            types.Rows.Add(newRow);

            newRow = types.NewRow();
            newRow[0] = PropertyDefinitionType.Memo.ToString();
            newRow[1] = SmartObjectResources.PropTypeMemo;
            types.Rows.Add(newRow);

            newRow = types.NewRow();
            newRow[0] = PropertyDefinitionType.MultiValue.ToString();
            newRow[1] = SmartObjectResources.PropTypeMultivalue;
            types.Rows.Add(newRow);

            newRow = types.NewRow();
            newRow[0] = PropertyDefinitionType.Number.ToString();
            newRow[1] = SmartObjectResources.PropTypeNumber;
            types.Rows.Add(newRow);

            newRow = types.NewRow();
            newRow[0] = PropertyDefinitionType.Text.ToString();
            newRow[1] = SmartObjectResources.PropTypeText;
            types.Rows.Add(newRow);

            newRow = types.NewRow();
            newRow[0] = PropertyDefinitionType.Time.ToString();
            newRow[1] = SmartObjectResources.PropTypeTime;
            types.Rows.Add(newRow);

            newRow = types.NewRow();
            newRow[0] = PropertyDefinitionType.YesNo.ToString();
            newRow[1] = SmartObjectResources.PropTypeYesNo;
            types.Rows.Add(newRow);

            return types;
        }

        /// <summary>
        /// The system name comes from FormatSmartObject.FormatSystemName applied to the typed text,
        /// and the display name comes from the raw text. Each is made unique against the definition
        /// and the rows already added.
        /// </summary>
        private void CreateProperty()
        {
            DataRow registerRow = _propTable.NewRow();
            string fixedName = FormatSmartObject.FormatSystemName(NameProp.Text);
            registerRow["systemname"] = CreateUniquePropName(fixedName);
            registerRow["name"] = CreateUniquePropDispName(NameProp.Text);
            registerRow["description"] = DescriptionProp.Text.ToString();
            // Stores the combo's visible text, not its SelectedValue.
            registerRow["type"] = TypeProp.Text;
            registerRow["key"] = UniqueProp.IsChecked;
            registerRow["smartbox"] = SmartBoxProp.IsChecked;
            _propTable.Rows.Add(registerRow);

            // Resets the entry row to its defaults: Text type, unique unchecked and enabled,
            // smartbox checked, row hidden. Callers that keep entering properties show NewProp
            // again afterwards.
            NameProp.Text = "";
            DescriptionProp.Text = "";
            UniqueProp.IsChecked = false;
            UniqueProp.IsEnabled = true;
            TypeProp.SelectedValue = "Text";
            NewProp.Visibility = Visibility.Hidden;
            SmartBoxProp.IsChecked = true;
        }

        /// <summary>
        /// First checks the definition's property and parameter display names, then the pending
        /// rows, case-insensitively. On any clash it raises a trailing (n) or appends (1) and calls
        /// itself again until the name is free everywhere. Example: 'Total' taken in the definition
        /// becomes 'Total(1)', and if a pending row already holds 'Total(1)' the result is
        /// 'Total(2)'.
        /// </summary>
        private string CreateUniquePropDispName(string name)
        {
            if (_soDef.Properties.ContainsDisplayName(name) || _soDef.CheckForParameterDisplayName(name))
            {
                #region Name for Existing Bound Property
                int number;
                int indexOfLeftParenthesis = name.LastIndexOf('(');
                int indexOfRightParenthesis = name.LastIndexOf(')');
                // A trailing group counts only if the text between the last '(' and the last ')'
                // parses as an int, so 'Cost(x)' becomes 'Cost(x)(1)'. Text after the ')' is
                // dropped: 'A(2)b' becomes 'A(3)'.
                if (indexOfLeftParenthesis > -1 && indexOfRightParenthesis > indexOfLeftParenthesis && name.Length >= 2 && int.TryParse(name.Substring(indexOfLeftParenthesis + 1, (indexOfRightParenthesis - indexOfLeftParenthesis - 1)), out number))
                {
                    number++;
                    name = name.Substring(0, indexOfLeftParenthesis) + "(" + number + ")";
                    //now call function again to check in current object 
                    name = CreateUniquePropDispName(name);
                }
                else
                {
                    name = name + "(1)";
                    //now call function again to check in current object 
                    name = CreateUniquePropDispName(name);
                }
                #endregion
            }
            #region  for new Unbound Property
            // After one clash the recursive call has already rechecked both the definition and the
            // table, so the loop breaks.
            for (int iCount = 0; iCount < _propTable.Rows.Count; iCount++)
            {
                if (string.Compare(_propTable.Rows[iCount]["name"].ToString(), name, true) == 0)
                {
                    #region Name for new Unbound Property
                    int number;
                    int indexOfLeftParenthesis = name.LastIndexOf('(');
                    int indexOfRightParenthesis = name.LastIndexOf(')');
                    if (indexOfLeftParenthesis > -1 && indexOfRightParenthesis > indexOfLeftParenthesis && name.Length >= 2 && int.TryParse(name.Substring(indexOfLeftParenthesis + 1, (indexOfRightParenthesis - indexOfLeftParenthesis - 1)), out number))
                    {
                        number++;
                        name = name.Substring(0, indexOfLeftParenthesis) + "(" + number + ")";
                        //now call function again to check in current object 
                        name = CreateUniquePropDispName(name);

                    }
                    else
                    {
                        name = name + "(1)";
                        //now call function again to check in current object 
                        name = CreateUniquePropDispName(name);

                    }
                    break;
                    #endregion
                }

            }
            #endregion
            return name;
        }

        /// <summary>
        /// Uses the same scheme as the display name but with an underscore suffix: a taken 'code'
        /// becomes 'code_1', and a taken 'code_1' becomes 'code_2'. Any text after the last '_'
        /// that parses as an int counts as a number, so a clashing 'order_2' becomes 'order_3', not
        /// 'order_2_1'.
        /// </summary>
        private string CreateUniquePropName(string name)
        {
            if (_soDef.Properties.Contains(name) || _soDef.CheckForParameterName(name))
            {
                #region Name for Existing Bound Property
                int number;
                int indexOfUnderscore = name.LastIndexOf('_');
                if (indexOfUnderscore > -1 && int.TryParse(name.Substring(indexOfUnderscore + 1), out number))
                {
                    number++;
                    name = name.Substring(0, indexOfUnderscore) + "_" + number;
                    //now call function again to check in current object 
                    name = CreateUniquePropName(name);
                }
                else
                {
                    name = name + "_1";
                    //now call function again to check in current object 
                    name = CreateUniquePropName(name);
                }
                #endregion
            }

            #region  for new Unbound Property
            // Looks the name up through the systemname primary key set in the constructor.
            if (_propTable.Rows.Contains(name))
            {
                #region Name for new Unbound Property
                int number;
                int indexOfUnderscore = name.LastIndexOf('_');
                if (indexOfUnderscore > -1 && int.TryParse(name.Substring(indexOfUnderscore + 1), out number))
                {
                    number++;
                    name = name.Substring(0, indexOfUnderscore) + "_" + number;
                    //now call function again to check in current object 
                    name = CreateUniquePropName(name);
                }
                else
                {
                    name = name + "_1";
                    //now call function again to check in current object 
                    name = CreateUniquePropName(name);
                }
                #endregion
            }
            #endregion

            return name;
        }

        void AddProperty_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus starts on the add button once the page has loaded.
            this.AddPropertyButton.Focus();
        }

        #region On focus change button ... create new property
        /// <summary>
        /// The first click only reveals the entry row. Later clicks add the typed property and keep
        /// the row open for the next one, and an empty name does nothing.
        /// </summary>
        private void AddProperty_Click(object sender, EventArgs e)
        {
            if (NewProp.Visibility != Visibility.Visible)
            {
                NewProp.Visibility = Visibility.Visible;
                NameProp.Focus();
                NameProp.ScrollToLine(0);
            }
            else
            {
                if (!string.IsNullOrEmpty(NameProp.Text))
                {
                    CreateProperty();
                    NewProp.Visibility = Visibility.Visible;
                    NameProp.Focus();
                    NameProp.ScrollToLine(0);
                }
            }
        }
        #endregion

        private void Text_KeyDown(object sender, KeyEventArgs e)
        {
            // Return commits the property when a name is present and leaves the entry row open
            // with focus back on the name box.
            if (e.Key == Key.Return)
            {
                if (!string.IsNullOrEmpty(NameProp.Text))
                {
                    NewProp.Visibility = Visibility.Hidden;
                    CreateProperty();
                    NewProp.Visibility = Visibility.Visible;
                    NameProp.Focus();
                    NameProp.ScrollToLine(0);
                }
            }
        }

        private void Radio_KeyDown(object sender, KeyEventArgs e)
        {
            // Tab without Shift on the last visible check box commits the property. UniqueProp is
            // last only when SmartBoxProp is hidden; otherwise SmartBoxProp is last. Setting
            // Handled stops focus from moving on, so it lands back on NameProp. Shift+Tab and an
            // empty name fall through to normal tab order.
            if (e.Key == Key.Tab && Keyboard.Modifiers != ModifierKeys.Shift)
            {
                // sender is cast to CheckBox without a check, so this handler may only be attached
                // to check boxes.
                if (!string.IsNullOrEmpty(NameProp.Text) && ((CheckBox)sender).Name == "UniqueProp" && !SmartBoxProp.IsVisible)
                {
                    CreateProperty();
                    NewProp.Visibility = Visibility.Visible;
                    NameProp.Focus();
                    NameProp.ScrollToLine(0);
                    e.Handled = true;
                    return;
                }
                else if (!string.IsNullOrEmpty(NameProp.Text) && ((CheckBox)sender).Name == "SmartBoxProp")
                {
                    CreateProperty();
                    NewProp.Visibility = Visibility.Visible;
                    NameProp.Focus();
                    NameProp.ScrollToLine(0);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// A click on the border commits a typed name, and CreateProperty also hides the entry row;
        /// with no name the row is simply hidden. Name_MouseDown calls this with null event args.
        /// </summary>
        private void Border_MouseDown(Object sender, MouseEventArgs e)
        {
            _lostKeyBoardFocus = true;
            if (_lostKeyBoardFocus && !string.IsNullOrEmpty(NameProp.Text))
            {
                CreateProperty();
                return;
            }
            NewProp.Visibility = Visibility.Hidden;
        }

        private void Type_Changed(object sender, EventArgs e)
        {
            // The enum name is read from the selected row's "name" column, so SelectedItem must be
            // a DataRowView of _propsTypes.
            PropertyDefinitionType type = (PropertyDefinitionType)Enum.Parse(typeof(PropertyDefinitionType), ((DataRowView)TypeProp.SelectedItem)["name"].ToString());
            // Autonumber, Image, File, MultiValue and Memo lock the unique box. AutoGuid stays
            // enabled but is forced checked below.
            if (type == PropertyDefinitionType.Autonumber || type == PropertyDefinitionType.Image || type == PropertyDefinitionType.File || type == PropertyDefinitionType.MultiValue || type == PropertyDefinitionType.Memo)
            {
                UniqueProp.IsEnabled = false;
            }
            else
            {
                UniqueProp.IsEnabled = true;
            }

            // Autonumber and AutoGuid force the flag on, and Image, File, MultiValue and Memo
            // force it off. Every other type keeps whatever the user had set.
            if (type == PropertyDefinitionType.Autonumber || type == PropertyDefinitionType.AutoGuid)
            {
                UniqueProp.IsChecked = true;
            }
            else if (type == PropertyDefinitionType.Image || type == PropertyDefinitionType.File || type == PropertyDefinitionType.MultiValue || type == PropertyDefinitionType.Memo)
			{
				UniqueProp.IsChecked = false;
			}
        }

        /// <summary>
        /// Starts in-place editing of a list cell. Child 0 of the StackPanel is the display
        /// TextBlock and child 1 is the TextBox that replaces it.
        /// </summary>
        private void Name_MouseDown(object sender, EventArgs e)
        {
            StackPanel panel = (StackPanel)((TextBlock)sender).Parent;
            ((TextBox)panel.Children[1]).Visibility = Visibility.Visible;
            ((TextBlock)sender).Visibility = Visibility.Hidden;
            // Commits or hides the entry row first, the same as a click on the border.
            Border_MouseDown(sender,null);
            // Focus is deferred to Background priority so that it runs after the newly visible
            // TextBox has been laid out.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new FocusHandler(SetFocus), panel.Children[1]);
        }

        private void SetFocus(object sender)
        {
            ((TextBox)sender).Focus();
            // Only a TextBox tagged "name" records its original text, so only display names are
            // made unique again on exit.
            if (((TextBox)sender).Tag != null && ((TextBox)sender).Tag.ToString() == "name")
            {
                _origPropName = ((TextBox)sender).Text;
            }
        }

        private void Name_LostFocus(object sender, EventArgs e)
        {
            StackPanel panel = (StackPanel)((TextBox)sender).Parent;
            ((TextBlock)panel.Children[0]).Visibility = Visibility.Visible;
            if (((TextBox)sender).Tag != null && ((TextBox)sender).Tag.ToString() == "name")
            {
                // Only a changed name is made unique again, because an unchanged name would match
                // its own row in _propTable and gain a (1) suffix. The case-insensitive compare
                // treats a change of case alone as no change.
                if (string.Compare(((TextBox)sender).Text, _origPropName, true) != 0)
                {
                    ((TextBox)sender).Text = CreateUniquePropDispName(((TextBox)sender).Text);
                }
                _origPropName = "";
            }
            ((TextBox)sender).Visibility = Visibility.Hidden;
        }

        private void Name_KeyDown(object sender, KeyEventArgs e)
        {
            // Return or Tab ends the in-place edit the same way that losing focus does.
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                StackPanel panel = (StackPanel)((TextBox)sender).Parent;
                ((TextBlock)panel.Children[0]).Visibility = Visibility.Visible;
                if (((TextBox)sender).Tag != null && ((TextBox)sender).Tag.ToString() == "name")
                {
                    if (string.Compare(((TextBox)sender).Text, _origPropName, true) != 0)
                    {
                        ((TextBox)sender).Text = CreateUniquePropDispName(((TextBox)sender).Text);
                    }
                    _origPropName = "";
                }
                ((TextBox)sender).Visibility = Visibility.Hidden;
            }
        }

        private void TypeCombo_SelectionChanged(object sender, EventArgs e)
        {
            // Closing a per-row combo copies its value into the TextBlock and into the row whose
            // system name is held in the TextBlock's Tag.
            StackPanel panel = (StackPanel)((ComboBox)sender).Parent;
            ((TextBlock)panel.Children[0]).Visibility = Visibility.Visible;
            ((ComboBox)sender).Visibility = Visibility.Hidden;
            if (((ComboBox)sender).SelectedValue != null)
            {
                ((TextBlock)panel.Children[0]).Text = ((ComboBox)sender).SelectedValue.ToString();
                // Single quotes are doubled for the Select filter syntax, so the system name it's
                // becomes 'it''s'. rows[0] requires the Tag to match an existing row.
                DataRow[] rows = _propTable.Select("systemname='" + ((TextBlock)panel.Children[0]).Tag.ToString().Replace("'", "''") + "'");
                rows[0]["type"] = ((ComboBox)sender).SelectedValue.ToString();

                PropertyDefinitionType type = (PropertyDefinitionType)Enum.Parse(typeof(PropertyDefinitionType), ((DataRowView)((ComboBox)sender).SelectedItem)["name"].ToString());
                // The key flag follows the same rules as Type_Changed, but it is written to the
                // row instead of to the entry check box.
                if (type == PropertyDefinitionType.Autonumber || type == PropertyDefinitionType.AutoGuid)
                {
                    rows[0]["key"] = true;
                }
                else if (type == PropertyDefinitionType.Image || type == PropertyDefinitionType.File || type == PropertyDefinitionType.MultiValue || type == PropertyDefinitionType.Memo)
                {
                    rows[0]["key"] = false;
                }
            }
        }

        /// <summary>
        /// Each row's combo is given the shared type list when it loads.
        /// </summary>
        private void TypeCombo_Loaded(object sender, EventArgs e)
        {
            ((ComboBox)sender).DataContext = _propsTypes;
        }

        /// <summary>
        /// Swaps the type TextBlock for its combo and preselects the current type text.
        /// </summary>
        private void TypeCombo_MouseDown(object sender, EventArgs e)
        {
            StackPanel panel = (StackPanel)((TextBlock)sender).Parent;
            ((ComboBox)panel.Children[1]).Visibility = Visibility.Visible;
            ((TextBlock)sender).Visibility = Visibility.Hidden;
            ((ComboBox)panel.Children[1]).SelectedValue = ((TextBlock)sender).Text;
        }

        /// <summary>
        /// Unhooks Loaded, then empties and disposes both DataTables and drops the references, so
        /// PropTable returns null afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.Loaded -= new RoutedEventHandler(AddProperty_Loaded);
            if (_propTable != null)
            {
                _propTable.Rows.Clear();
                _propTable.Dispose();
            }
            if (_propsTypes != null)
            {
                _propsTypes.Rows.Clear();
                _propsTypes.Dispose();
            }
            _soDef = null;
            _propTable = null;
            _propsTypes = null;
            _window = null;
            base.Dispose(disposing);
        }

    }
}
