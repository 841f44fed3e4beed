/*
 * Drives a wizard page that edits a SmartObject definition's default Read and List methods and its
 * lookup settings: key property, display properties and lookup method. SetInitialValues fills the
 * combo boxes and the property list from the definition, then preselects the values the definition
 * already holds. Display-property choices are tracked in a DataTable whose "checked" column is
 * read back by SelectedDisplayLookupProperties and IsValidValues. The internal getters map the
 * selected display names back to method and property objects by display name. The Window setter
 * must be assigned before IsValidValues runs, because the error message needs its handle.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.VisualDesigners.Properties;
using MO = SourceCode.SmartObjects.Authoring;
using WH = SourceCode.Workflow.VisualDesigners.WizardHost;
using WM = SourceCode.Framework;
using WW = SourceCode.Workflow.WizardFramework;

namespace SourceCode.SmartObjects.VisualDesigners
{
    /// <summary>
    /// Interaction logic for AdditionalSettings.xaml
    /// </summary>
    /// 
    public partial class AdditionalSettings : WW.WizardPage
    {
        #region Vars
        /// <summary>
        /// Definition being edited; every list is built from its Methods and Properties, and every
        /// selection is resolved back against them.
        /// </summary>
        private SmartObjectDefinition _soDef;
        /// <summary>
        /// Rows of name/checked pairs for the non-blob properties, rebuilt by each call of the
        /// ListView overload of SetListProperties.
        /// </summary>
        private DataTable _table;
        
        private WH.ModalWindow _window;
        #endregion

        public AdditionalSettings(SmartObjectDefinition soDef)
        {
            _soDef = soDef;

            InitializeComponent();
            InitializeResources();
        }

        #region Properties
        /// <summary>
        /// Resolves the chosen List method by matching its display name against the definition's
        /// methods; returns null when nothing is selected or no name matches.
        /// </summary>
        internal SmartMethodDefinition SelectedList
        {
            get
            {
                if (this._listList.SelectedValue != null && this._listList.SelectedIndex > -1)
                    return GetMethod(this._listList.SelectedValue);
                else
                    return null;
            }
        }

        /// <summary>
        /// Same lookup as SelectedList, applied to the Read method combo box.
        /// </summary>
        internal SmartMethodDefinition SelectedLoad
        {
            get
            {
                if (this._loadList.SelectedValue != null && this._loadList.SelectedIndex > -1)
                    return GetMethod(this._loadList.SelectedValue);
                else
                    return null;
            }
        }

        internal WH.ModalWindow Window
        {
            set { _window = value; }
        }

        /// <summary>
        /// IsChecked is a nullable bool, so an indeterminate (null) state counts as false, the same
        /// as unchecked.
        /// </summary>
        internal bool LookupType
        {
            get
            {
                if (this._check.IsChecked == true)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Returns the first property whose display name equals the selected value, or null if none
        /// matches.
        /// </summary>
        internal SmartPropertyDefinition SelectedIdLookupProperty
        {
            get
            {
                return GetProperty(this._idLookupList.SelectedValue);
            }
        }

        internal List<SmartPropertyDefinition> SelectedDisplayLookupProperties
        {
            get
            {
                List<SmartPropertyDefinition> returnList = new List<SmartPropertyDefinition>();
                // The columns were added without a type, so they hold strings and the bool true is
                // stored as its text. The filter still matches because DataTable string
                // comparisons ignore case by default.
                foreach (DataRow row in _table.Select("checked = 'true'"))
                {
                    returnList.Add(GetPropertyFromTable(row));
                }
                return returnList;
            }
        }

        internal SmartMethodDefinition SelectedMethodLookup
        {
            get
            {
                if (this._methodLookupList.SelectedValue != null)
                    return GetMethod(this._methodLookupList.SelectedValue);
                else
                    return null;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Empties and disposes the table only when called from Dispose(), but always drops the
        /// references so the definition and window are not kept alive by this page.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _table != null)
            {
                _table.Rows.Clear();
                _table.Dispose();
            }

            _window = null;
            _soDef = null;
            _table = null;

            base.Dispose(disposing);
        }

        // Sets initial lists data
        internal void SetInitialValues()
        {
            // Clearing first lets the page be refreshed repeatedly without duplicating entries,
            // since the fill helpers only ever add.
            this._loadList.Items.Clear();
            this._listList.Items.Clear();
            this._displayLookupList.Items.Clear();
            this._idLookupList.Items.Clear();
            this._methodLookupList.Items.Clear();
            // Set lists
            this.SetReadMethods(_loadList);
            this.SetListMethods(_listList);
            this.SetListMethods(_methodLookupList);
            // The display list is filled with ChooseKey false, so it preselects the first
            // non-unique property, while the ID list is filled with true and prefers the first
            // unique property.
            this.SetListProperties(_displayLookupList, false);
            this.SetListProperties(_idLookupList, true); // true == uniqueproperty

            
            #region If values
            // Run after setting methods to be able to find them
            string load = "", list="";
            // When the definition has no default Read method, the lookup throws and is ignored.
            // The combo box then keeps the first read method chosen by SetReadMethods.
            try { load = _soDef.Default.DefaultMethods[DefaultMethodType.Read.ToString()].Method.Metadata.DisplayName; this._loadList.SelectedValue = load; } catch { }
            try { list = _soDef.Default.DefaultMethods[DefaultMethodType.List.ToString()].Method.Metadata.DisplayName; this._listList.SelectedValue = list ; } catch { }

            // The lookup controls are shown exactly when the definition already carries the LookUp
            // type, matching the checkbox state that _check_Click would produce.
            if (_soDef.Types.Contains(SmartObjectDefinitionType.LookUp))
            {
                this._check.IsChecked = true;
                this.idName.Visibility = Visibility.Visible;
                this.displayName.Visibility = Visibility.Visible;
                this.lookupName.Visibility = Visibility.Visible;
                this._idLookupList.Visibility = Visibility.Visible;
                this._displayLookupList.Visibility = Visibility.Visible;
                this._methodLookupList.Visibility = Visibility.Visible;
            }
            else
            {
                this._check.IsChecked = false;
                this.idName.Visibility = Visibility.Collapsed;
                this.displayName.Visibility = Visibility.Collapsed;
                this.lookupName.Visibility = Visibility.Collapsed;
                this._idLookupList.Visibility = Visibility.Collapsed;
                this._displayLookupList.Visibility = Visibility.Collapsed;
                this._methodLookupList.Visibility = Visibility.Collapsed;
            }


            // Only the first key property is shown, because the ID combo holds a single selection.
            if (_soDef.Lookup.LookupKeyProperties.Count > 0)
                this._idLookupList.SelectedValue = _soDef.Lookup.LookupKeyProperties[0].Metadata.DisplayName;

            // The defaults picked by SetListProperties are wiped so that only the definition's
            // stored display properties end up checked, both in the control and in the table.
            if (_soDef.Lookup.LookupDisplayProperties.Count > 0)
            {
                this._displayLookupList.SelectedItems.Clear();
                for (int i = 0; i < _table.Rows.Count; i++)
                {
                    _table.Rows[i]["checked"] = false;
                }

                foreach (SmartPropertyDefinition spd in _soDef.Lookup.LookupDisplayProperties)
                {
                    this._displayLookupList.SelectedItems.Add(spd.Metadata.DisplayName);
                    // Single quotes are doubled to escape them in the filter expression, e.g.
                    // O'Neil becomes name='O''Neil'. A stored name with no matching row is simply
                    // left unchecked.
                    DataRow[] rows = _table.Select("name='" + spd.Metadata.DisplayName.Replace("'", "''") + "'");
                    if (rows.Length > 0)
                        rows[0]["checked"] = true;
                }
            }

            if (_soDef.Lookup.Method != null)
            {
                this._methodLookupList.SelectedValue = _soDef.Lookup.Method.Metadata.DisplayName;
            }
            #endregion
        }

        /// <summary>
        /// Checks the lookup fields only when the lookup section is visible, that is, when the
        /// checkbox is ticked. It needs a key, at least one checked display row and a lookup
        /// method, and otherwise reports the error and returns false.
        /// </summary>
        internal bool IsValidValues()
        {
            // Validate Lookup stuffs i.e. display choosen ...
            if (this._idLookupList.Visibility == Visibility.Visible)
            {
                if (this._idLookupList.SelectedIndex == -1 || this._table.Select("checked = 'true'").Length == 0 || this._methodLookupList.SelectedIndex == -1)
                {
                    WH.ModalWindow.ShowMessage(_window.WindowHandle, WM.ModalWindowIconTypes.Error, SmartObjectResources.ErrorHead, SmartObjectResources.LookupErrorMessage, WM.ModalWindowButtonTypes.OK);
                    return false;
                }
            }

            return true;
        }
        #endregion

        #region Private helper methods
        #region Init help methods
        // Initiate resources
        private void InitializeResources()
        {
            // All visible captions come from resources rather than the XAML, so they can be
            // localized.
            this.TitleBarContent = SmartObjectResources.ExtraSettings;
            this.DefaultSOHead.Text = SmartObjectResources.DefaultMethodHeading;
            this.DefaultLoadMethodHead.Text = SmartObjectResources.DefaultLoadMethod;
            this.DefaultListMethodHead.Text = SmartObjectResources.DefaultListMethod;
            this.LookupTick.Text = SmartObjectResources.DefaultLookupChoice;
            this.idName.Text = SmartObjectResources.DefaultLookupKey;
            this.lookupName.Text = SmartObjectResources.DefaultLookupMethod;
            this.displayName.Text = SmartObjectResources.DefaultLookupDisplay;
        }

        // Sets list data for Properties with table
        private void SetListProperties(System.Windows.Controls.ListView List, Boolean ChooseKey)
        {
            // A fresh table replaces any earlier one on each call, so checked flags from a
            // previous fill are discarded.
            _table = new DataTable("table");
            _table.Columns.Add("name");
            _table.Columns.Add("checked");

            SmartPropertyDefinition selected = null;

            foreach (SmartPropertyDefinition spd in this._soDef.Properties)
            {
                // No blob properties
                if (spd.Type != PropertyDefinitionType.Image && spd.Type != PropertyDefinitionType.File)
                {
                    DataRow row = _table.NewRow();
                    row["name"] = spd.Metadata.DisplayName;
                    row["checked"] = false;

                    // Keeps only the first candidate. With ChooseKey true that is the first unique
                    // property, otherwise the first non-unique one. For properties [Id(unique),
                    // Name, Code(unique)], true picks Id and false picks Name.
                    if (selected == null && ChooseKey && spd.IsUnique)
                    {
                        selected = spd;
                    }
                    else if (selected == null && !ChooseKey && !spd.IsUnique)
                    {
                        selected = spd;
                    }
                    _table.Rows.Add(row);

                }
            }

            // The table is attached on every call, so the ListView always shows the latest _table.
            List.DataContext = _table;

            if (selected != null)
            {
                List.SelectedValue = selected.Metadata.DisplayName;
                // Indexing [0] cannot miss, because the selected property's row was added to the
                // table in the loop above.
                _table.Select("name='" + selected.Metadata.DisplayName.Replace("'", "''") + "'")[0]["checked"] = true;
            }
            else
            {
                // No property fits the ChooseKey rule, so the first item is selected if the list
                // has one.
                if (List.Items.Count > 0)
                    List.SelectedIndex = 0;
            }
        }

        // List for single column
        private void SetListProperties(System.Windows.Controls.ComboBox List, Boolean ChooseKey)
        {
            SmartPropertyDefinition selected = null;
            foreach (SmartPropertyDefinition spd in this._soDef.Properties)
            {
                // No blob properties
                if (spd.Type != PropertyDefinitionType.Image && spd.Type != PropertyDefinitionType.File)
                {
                    // Items are plain display-name strings, which is why selections are later
                    // resolved by name through GetProperty.
                    List.Items.Add(spd.Metadata.DisplayName);

                    if (selected == null && ChooseKey && spd.IsUnique)
                    {
                        selected = spd;
                    }
                    else if (selected == null && !ChooseKey && !spd.IsUnique)
                    {
                        selected = spd;
                    }
                }
            }

            if (selected != null)
            {
                List.SelectedValue = selected.Metadata.DisplayName;
            }
            else
            {
                // Same fallback as the ListView overload: the first item is selected when no
                // property meets the uniqueness rule.
                if (List.Items.Count > 0)
                    List.SelectedIndex = 0;
            }
        }


        private void SetListMethods(System.Windows.Controls.ComboBox List)
        {
            foreach (MO.SmartMethodDefinition smd in this._soDef.Methods)
            {
                // Only methods of type list are offered, and the same filler feeds both the
                // default-List combo and the lookup-method combo.
                if (smd.Type == MethodDefinitionType.list)
                    List.Items.Add(smd.Metadata.DisplayName);
            }
            if (List.Items.Count > 0)
                List.SelectedIndex = 0;
        }

        private void SetReadMethods(System.Windows.Controls.ComboBox List)
        {
            foreach (MO.SmartMethodDefinition smd in this._soDef.Methods)
            {
                // Only read-type methods are offered as the default Load choice, and the first one
                // is preselected.
                if (smd.Type == MethodDefinitionType.read)
                    List.Items.Add(smd.Metadata.DisplayName);
            }
            if (List.Items.Count > 0)
                List.SelectedIndex = 0;
        }
        #endregion Init help methods

        #region Get methods
        /// <summary>
        /// Linear search by display name; if two methods share a display name, the first in
        /// definition order wins.
        /// </summary>
        private SmartMethodDefinition GetMethod(object methodName)
        {
            foreach (SmartMethodDefinition smd in _soDef.Methods)
            {
                if (smd.Metadata.DisplayName == methodName.ToString())
                    return smd;
            }
            return null;
        }

        private SmartPropertyDefinition GetProperty(object propertyName)
        {
            foreach (SmartPropertyDefinition smp in _soDef.Properties)
            {
                if (smp.Metadata.DisplayName == propertyName.ToString())
                    return smp;
            }
            return null;
        }

        /// <summary>
        /// Takes the DataRow as object and casts it, comparing its "name" column against each
        /// property's display name. Returns null if the property is no longer in the definition.
        /// </summary>
        private SmartPropertyDefinition GetPropertyFromTable(object propertyName)
        {
            foreach (SmartPropertyDefinition smp in _soDef.Properties)
            {
                if (smp.Metadata.DisplayName == ((DataRow)propertyName)["name"].ToString())
                    return smp;
            }
            return null;
        }
        #endregion

        #region Events
        /// <summary>
        /// Toggles the same six controls as SetInitialValues; IsValidValues uses _idLookupList's
        /// visibility to decide whether lookup fields are required.
        /// </summary>
        private void _check_Click(object sender, RoutedEventArgs e)
        {
            if (this._check.IsChecked == true)
            {
                this.idName.Visibility = Visibility.Visible;
                this.displayName.Visibility = Visibility.Visible;
                this.lookupName.Visibility = Visibility.Visible;
                               
                this._idLookupList.Visibility = Visibility.Visible;
                this._displayLookupList.Visibility = Visibility.Visible;
                this._methodLookupList.Visibility = Visibility.Visible;                
            }
            else
            {
                this.idName.Visibility = Visibility.Collapsed;
                this.displayName.Visibility = Visibility.Collapsed;
                this.lookupName.Visibility = Visibility.Collapsed;

                this._idLookupList.Visibility = Visibility.Collapsed;
                this._displayLookupList.Visibility = Visibility.Collapsed;
                this._methodLookupList.Visibility = Visibility.Collapsed;                
            }
        }
        #endregion
        #endregion
    }
}
