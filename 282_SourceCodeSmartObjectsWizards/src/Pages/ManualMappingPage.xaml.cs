/*
 * Wizard step for mapping each property of the current SmartObject to a property of the associated
 * SmartObject. The rows live in one DataTable shared with the AssociationItem's MappedProperties.
 * OnActivate creates or adopts that table, puts it in the page's DataSet and binds the list view
 * to it, and OnDeactivate hands it back to the item. Assign opens a modal MapAssocProp editor
 * whose OK handler fills the row's four mapped columns. Clear and Clear All blank those columns
 * again. Validation passes only when at least one row has a mapped system name, and the toolbar
 * icons and buttons are switched between dim and active to match the selection and mapping state.
 */
using System;
using System.Data;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Binding = System.Windows.Data.Binding;
using SourceCode.Framework;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Wizards.Properties;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;



namespace SourceCode.SmartObjects.Wizards.Pages
{
    /// <summary>
    /// Interaction logic for ManualMappingPage.xaml
    /// </summary>
    public partial class ManualMappingPage : WizardPage
    {

        #region Class Members

        /// <summary>
        /// Holds the mapping table and serves as the list view's DataContext. Tables[0] and
        /// Tables["tableName"] are both used to reach the same table.
        /// </summary>
        private DataSet set;
        private SmartObjectDefinition _currentDef;
        private SmartObjectDefinition _associatedDef;
        /// <summary>
        /// Editor and dialog for a single Assign; both are non-null only while Assign_Property is
        /// showing the dialog, and are disposed and cleared right after.
        /// </summary>
        MapAssocProp _mappPropEdit;
        AssociationItem _assocItem;
        ModalWindow _propertyWindow;
        #endregion

        #region Constructors

        /// <summary>
        /// currentDef is the object whose properties become the rows; the associated definition is
        /// only fetched from the wizard in OnActivate.
        /// </summary>
        public ManualMappingPage(AssociationItem theEvent, SmartObjectDefinition currentDef)
        {
            InitializeComponent();

            PageHelpIndex = "24006";
            
            // Single selection lets SelectedIndex stand for exactly one row, which every handler
            // uses as the row index.
            listView1.SelectionMode = SelectionMode.Single;

            //Apply Text: here so we can use the resource file, which could change in the future.
            //Title/Top Bar
            TitleBarContent = Associations.Resources.Resource.ManualMappingTitleBarContent;
            //Help
            InfoBarContent = Associations.Resources.Resource.ManualMappingInfoBarContent;

            //ListView Header Columns
            GridView gv = (GridView)listView1.View;
            gv.Columns[0].Header = Associations.Resources.Resource.ManualMapNameHead;
            gv.Columns[1].Header = Associations.Resources.Resource.ManualMapTypeHead;
            gv.Columns[2].Header = Associations.Resources.Resource.ManualMapBoundToHead;

            AssignMapping.Content = Associations.Resources.Resource.AssignMapping;
            ClearMapping.Content = Associations.Resources.Resource.ClearMapping;
            ClearAllMappings.Content = Associations.Resources.Resource.ClearAllMappings;

            _assocItem = theEvent;
            set = new DataSet();
            _currentDef = currentDef;

            //Images
            AddImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.AddDim, ImageFormat.Gif);
            RemoveImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveDim, ImageFormat.Gif);
            RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAllDim, ImageFormat.Gif);
            // All three actions start disabled with dim icons until a row is selected or a mapping
            // exists.
            AssignButton.IsEnabled = false;
            ClearButton.IsEnabled = false;
            RemoveAllButton.IsEnabled = false;

        }

        #endregion

        #region Overrides

        protected override bool OnActivate()
        {

            //Images
            AddImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.AddDim, ImageFormat.Gif);
            RemoveImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveDim, ImageFormat.Gif);
            RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAllDim, ImageFormat.Gif);
            // Button state is reset on every activation and rebuilt from the table further down.
            AssignButton.IsEnabled = false;
            ClearButton.IsEnabled = false;
            RemoveAllButton.IsEnabled = false;

            //Update top Info_bar
            TitleBarContent = String.Format(Associations.Resources.Resource.AssociationDetailsHead, _assocItem.CurrentSmartObjectDisplayName);

            //get the associated def
            _associatedDef = ((AssociationDefaultWizard)Wizard).AssocDef;

            if (_associatedDef == null)
            {
                // Switches the wizard back to Pages[1] when no associated definition is available.
                Wizard.CurrentPage = Wizard.Pages[1];
            }

            //First time we jump into this page this will be empty, but
            // when we go back to this page again it will (this is in the case of zero params)
            if (_assocItem.MappedProperties == null)
            {

                //create a fresh dataset and import the table in case they go back and forth on the pages
                set.Tables.Add(((AssociationDefaultWizard)Wizard).CreateMappedPropertiesTable(_currentDef));
                // The new table becomes Tables[0] and is also stored on the item, so both refer to
                // one object and edits in the grid are seen by the item.
                _assocItem.MappedProperties = set.Tables[0];
            }
            else if (!set.Tables.Contains("tableName"))
            {
                // The table is first removed from any other data set it belongs to; the
                // table is expected to be named "tableName", because the list view binds to that
                // path and the handlers index the table by that name.
                DataTable dt = _assocItem.MappedProperties;
                if (dt.DataSet != null && dt.DataSet != set)
                    dt.DataSet.Tables.Remove(dt);
                set.Tables.Add(dt);
            }

            // Assigned after the table is in place so the binding finds it.
            listView1.DataContext = set;

            //parse the mapped datatable and see if there's anything mapped.
            if (set.Tables[0].Rows.Count > 0)
            {
                // Stops at the first row with a mapped system name, since one mapping is enough to
                // enable Remove All. For example, with rows whose mappings are "", "", "x", the
                // loop breaks at index 2.
                for (int i = 0; i < (set.Tables[0].Rows.Count); i++)
                {
                    if (!String.IsNullOrEmpty(set.Tables[0].Rows[i]["MappedsystemName"].ToString()))
                    {
                        RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAll, ImageFormat.Gif);
                        RemoveAllButton.IsEnabled = true;

                        break;
                    }
                }
            }

            return true;
        }

        protected override bool OnDeactivate()
        {
            // Hands the edited table back to the item; if the set is empty the item's table is
            // left as it was.
            if (set.Tables.Count > 0)
            {
                _assocItem.MappedProperties = set.Tables[0];
            }

            return true;
        }


        protected override bool OnValidate()
        {
            bool isValid = false;

            //if there are properties in the set table, but no mapping properties created in table, then there's an invalid association
            // This can happen if the user clicks 'next' without going back to the page to load the mapping properties
            if (set.Tables.Count == 0 && _assocItem.MappedProperties != null)
                set.Tables.Add(_assocItem.MappedProperties);

            // The loop has no break, but the result is the same: one row with a non-empty
            // mappedSystemName makes the page valid. Zero rows, or no table at all, leave isValid
            // false.
            if (set.Tables.Count > 0)
            {
                for (int i = 0; i < (set.Tables[0].Rows.Count); i++)
                {
                    if (!String.IsNullOrEmpty(set.Tables[0].Rows[i]["mappedSystemName"].ToString()))
                    {
                        isValid = true;
                    }
                }
            }

            if (!isValid)
            {
                // The error is tied to the list view, and returning false keeps the wizard on this
                // page.
                ShowK2Error(listView1, Associations.Resources.Resource.NoMappingError);
            }

            return isValid;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Rows are cleared from each table before the set is disposed; the item's
                // MappedProperties may be one of these tables.
                if (set != null)
                {
                    foreach (DataTable table in set.Tables)
                    {
                        table.Rows.Clear();
                    }
                    set.Dispose();
                }
                if (_mappPropEdit != null)
                    _mappPropEdit.Dispose();
                if (_propertyWindow != null)
                {
                    // The OK handler is detached before disposal so the closed window no longer
                    // refers back to this page.
                    _propertyWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(propertyWindow_OKClicked);
                    _propertyWindow.Dispose();
                }
            }
            // References are cleared whether or not disposing is true.
            _currentDef = null;
            _associatedDef = null;
            _assocItem = null;
            set = null;

            //set values to null
            _mappPropEdit = null;
            _propertyWindow = null;

            base.Dispose(disposing);
        }

        #endregion
        
        #region Events

        private object GetDisplayType(PropertyDefinitionType propertyDefinitionType)
        {
            // Filters PropertyTypes on its name column and returns column 1 of the first match.
            // For example, a type whose ToString() is "Text" selects rows where name = 'Text'.
            // With no match, indexing [0] on the empty result array throws.
            return _assocItem.PropertyTypes.Select("name = '" + propertyDefinitionType.ToString() + "'")[0][1].ToString();
        }


        /// <summary>
        /// Handle the Mouse Double click and the 'Enter' key like they're the same thing....
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Preview_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter assigns and Delete clears the selected row, matching the toolbar buttons.
            if (e.Key == Key.Return)
                Assign_Property(sender, e);
            if (e.Key == Key.Delete)
                Clear_Property(sender, e);

        }

        private void Assign_Property(object sender, EventArgs e)
        {
            if (listView1.SelectedIndex > -1)
            {
                // The editor receives the row index, the associated definition, the row's current
                // mappedSystemName for preselection, and the row's type string converted by the
                // wizard's GetSystemType.
                _mappPropEdit = new MapAssocProp(listView1.SelectedIndex,
                    _associatedDef,
                    set.Tables["tableName"].Rows[listView1.SelectedIndex]["mappedSystemName"].ToString(),
                    ((AssociationDefaultWizard)Wizard).GetSystemType(set.Tables["tableName"].Rows[listView1.SelectedIndex]["type"].ToString()));
                // Passes the associated object's key to the editor as its default.
                _mappPropEdit.SetDefault(_assocItem.AssociatedObjectKey);
                _propertyWindow = (ModalWindow)ModalWindow.ShowModalWindow(Wizard.Host.WindowHandle, _mappPropEdit, new System.Windows.Size(_mappPropEdit.Width, _mappPropEdit.Height), false);

                // The editor keeps a reference to its hosting window.
                _mappPropEdit.Window = _propertyWindow;
                _propertyWindow.CreateButtonArea(true);

                _propertyWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(propertyWindow_OKClicked);

                // The title is formatted with column 0 of the selected row view.
                _propertyWindow.SetTitle(String.Format(Associations.Resources.Resource.mapProperty, ((DataRowView)listView1.SelectedValue)[0]));
                _propertyWindow.ShowButton(ModalWindowButtonTypes.Ok);
                _propertyWindow.ShowButton(ModalWindowButtonTypes.Cancel);
                _propertyWindow.Show();
                // After Show returns the handler is detached and the window and editor are
                // disposed and set to null, so any OK click must be handled inside Show.
                _propertyWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(propertyWindow_OKClicked);
                _propertyWindow.Dispose();
                _propertyWindow = null;
                _mappPropEdit.Dispose();
                _mappPropEdit = null;
            }
        }

        void propertyWindow_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            // Accepts the chosen property only when the editor reports it valid. It writes display
            // name, display type, system name and the associated object's display name followed by
            // " : " into the row the editor was opened for (RowNumber, not the current selection).
            if (_mappPropEdit.CheckIfValid())
            {
                this.set.Tables["tableName"].Rows[_mappPropEdit.RowNumber]["mappedName"] = ((DataRowView)(_mappPropEdit.propertyList.SelectedItem))["displayname"];
                // The editor's type column is parsed as a PropertyDefinitionType name, then turned
                // into display text through GetDisplayType.
                this.set.Tables["tableName"].Rows[_mappPropEdit.RowNumber]["mappedType"] = GetDisplayType((PropertyDefinitionType)(Enum.Parse(typeof(PropertyDefinitionType), (((DataRowView)(_mappPropEdit.propertyList.SelectedItem))["type"]).ToString())));
                this.set.Tables["tableName"].Rows[_mappPropEdit.RowNumber]["mappedSystemName"] = ((DataRowView)(_mappPropEdit.propertyList.SelectedItem))["name"];
                this.set.Tables["tableName"].Rows[_mappPropEdit.RowNumber]["mappedObject"] = _associatedDef.Metadata.DisplayName + " : ";

                // A mapping now exists, so Clear and Clear All become active.
                RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAll, ImageFormat.Gif);
                RemoveAllButton.IsEnabled = true;

                RemoveImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.Remove, ImageFormat.Gif);
                ClearButton.IsEnabled = true;
            }
            else
            {
                // Flags the OK click as cancelled when the editor reports the choice invalid, and
                // leaves the row unchanged.
                e.Cancelled = true;
            }
        }

        private void Clear_Property(object sender, EventArgs e)
        {
            if (listView1.SelectedIndex > -1)
            {

                // Clears only after the user confirms with OK; the message names the row through
                // its name column.
                if (ModalWindow.ShowMessage(
                    Wizard.Host.WindowHandle,
                    ModalWindowIconTypes.Warning,
                    Associations.Resources.Resource.WarningHead,
                    String.Format(Associations.Resources.Resource.ClearMappingMessage, set.Tables["tableName"].Rows[listView1.SelectedIndex]["name"].ToString()),
                    new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Ok, ModalWindowButtonTypes.Cancel }
                    ) == ModalWindowButtonTypes.Ok)
                {
                    // Empty strings, not DBNull, mark an unmapped row, which is what the
                    // IsNullOrEmpty checks elsewhere test.
                    this.set.Tables["tableName"].Rows[listView1.SelectedIndex]["mappedName"] = "";
                    this.set.Tables["tableName"].Rows[listView1.SelectedIndex]["mappedType"] = "";
                    this.set.Tables["tableName"].Rows[listView1.SelectedIndex]["mappedSystemName"] = "";
                    this.set.Tables["tableName"].Rows[listView1.SelectedIndex]["mappedObject"] = "";
                }
            }

            // Remove All is dimmed only when nothing is selected. After a confirmed clear with a
            // row still selected, its state is left as it was.
            if (listView1.SelectedIndex == -1)
            {
                RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAllDim, ImageFormat.Gif);
                RemoveAllButton.IsEnabled = false;

            }
        }

        private void ClearAll_Properties(object sender, EventArgs e)
        {
            if (ModalWindow.ShowMessage(
                Wizard.Host.WindowHandle,
                ModalWindowIconTypes.Warning,
                Associations.Resources.Resource.WarningHead,
                Associations.Resources.Resource.ClearAllMappingsMessage,
                new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Ok, ModalWindowButtonTypes.Cancel }
                ) == ModalWindowButtonTypes.Ok)
            {
                // Each row's four mapped columns are blanked, while the property columns stay as
                // they were.
                for (int i = 0; i < (set.Tables["tableName"].Rows.Count); i++)
                {
                    this.set.Tables["tableName"].Rows[i]["mappedName"] = "";
                    this.set.Tables["tableName"].Rows[i]["mappedType"] = "";
                    this.set.Tables["tableName"].Rows[i]["mappedSystemName"] = "";
                    this.set.Tables["tableName"].Rows[i]["mappedObject"] = "";
                } // End For
                
                // With every mapping gone Remove All is dimmed; Cancel leaves everything
                // unchanged.
                RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAllDim, ImageFormat.Gif);
                RemoveAllButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Change button icons according to available/valid task
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listView1_SelectionChanged(object sender, EventArgs e)
        {
            
            // With no selection (index -1) the buttons keep their previous state.
            if (listView1.SelectedIndex > -1)
            {
                AddImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.Add, ImageFormat.Gif);
                AssignButton.IsEnabled = true;

                // Clear is offered only for a row that already has a mapping.
                if (!(String.IsNullOrEmpty(set.Tables[0].Rows[listView1.SelectedIndex]["MappedsystemName"].ToString())))
                {
                    RemoveImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.Remove, ImageFormat.Gif);
                    ClearButton.IsEnabled = true;

                }
                else
                {
                    RemoveImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveDim, ImageFormat.Gif);
                    ClearButton.IsEnabled = false;
                }

            }
        }

        private void listView_DoubleClick(object sender, MouseEventArgs e)
        {
            //verify that a row was actually selected
            if (listView1.SelectedIndex > -1)
            {
                // if the source is a border OR a TextBlock and it's background is not a linear gradient brush. (This is to avoid double click assigns when a user clicks the header colums)
                if ((e.OriginalSource is Border || e.OriginalSource is TextBlock) && (!(e.OriginalSource is Border) || !(((Border)e.OriginalSource).Background is LinearGradientBrush)))
                {
                    Assign_Property(sender, e);
                }
            }
        }

        #endregion
    }
}
