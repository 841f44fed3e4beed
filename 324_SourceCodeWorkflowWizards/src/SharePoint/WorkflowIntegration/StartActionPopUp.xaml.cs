/*
 * Lists candidate fields in a filterable grid so the user can tick which ones to use. The fields
 * come either from the process's data fields or from a SharePoint list or content type, chosen by
 * the runtime field type. The constructor only stores the settings. OnInitialized builds the grid
 * and its seven columns, and OnSetPluginContext later calls LoadData, which rebuilds
 * _fieldsMappingCollection from the chosen source. CreateItemCollection then sorts that collection
 * by title, skips any field whose name already appears in the parent collection, adds one row per
 * remaining field and binds the grid. Rows are written by column index, so the grid must exist and
 * keep its column order before any data is loaded.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.Controls;

namespace SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration
{
    /// <summary>
    /// Interaction logic for StartActionPopUp.xaml
    /// </summary>
    public partial class StartActionPopUp : WizardPage
    {

        #region Member Variables

        DataSet _mappingContext;
        /// <summary>
        /// Filter grid created in OnInitialized; AddMappingRow and the select all/none handlers
        /// address its columns by position, with index 0 being the check box.
        /// </summary>
        K2FilterGridView view;
        ResManager _resMngr;
        SourceCode.Workflow.Authoring.Process _process;
        DataTable _mappingTable;
        System.Net.CredentialCache _credentialCache;
        /// <summary>
        /// Fields the caller has already mapped; any field whose Name design-time value matches one
        /// here is left out of the grid, so this must be non-null by the time CreateItemCollection
        /// runs.
        /// </summary>
        System.Collections.Generic.List<SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeField> _parentFieldsMappingCollection;
        /// <summary>
        /// Replaced with a new list by PopulateDataFields or PopulateSharePoint each time data is
        /// loaded, then sorted in place by CreateItemCollection.
        /// </summary>
        System.Collections.Generic.List<SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeField> _fieldsMappingCollection;
        string _webUrl;
        string _documentLibrary;
        string _contentType;
        /// <summary>
        /// Selects the source of the fields: process data fields (Data) or SharePoint fields
        /// (SharePoint).
        /// </summary>
        SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeFieldType _runtimeFieldType;
        #endregion

        #region Constructor, Properties, etc.

        /// <summary>
        /// Stores the inputs only; nothing is fetched here, because LoadData runs later when the
        /// plugin context is set.
        /// </summary>
        public StartActionPopUp(PersistableContainerObject obj, SourceCode.Workflow.Authoring.Process process, SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeFieldType TypeOfPopUpField, string WebUrl, string DocumentLibrary, string ContentType, System.Collections.Generic.List<SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeField> ParentFieldsMappingCollection, System.Net.CredentialCache CredentialCache)
            : base(obj)
        {
            InitializeComponent();
            _credentialCache = CredentialCache;
            _runtimeFieldType = TypeOfPopUpField;       
            _webUrl = WebUrl;
            _documentLibrary = DocumentLibrary;
            _contentType = ContentType;
            _parentFieldsMappingCollection =ParentFieldsMappingCollection;
            _process = process;
        }

        /// <summary>
        /// Resource Manager.
        /// </summary>
        public ResManager ResMngr
        {
            get
            {
                // The resource manager is created lazily on first use, which happens in
                // OnInitialized when the column headers are localized.
                if(_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process.Resource");
                }
                return _resMngr;
            }
        }

        public ItemCollection Items
        {
            get
            {
                // Reads through to the grid, so it is only usable after OnInitialized has created
                // view; before that, view is null.
                return view.Items;
            }
        }


        #endregion

        #region Internal Properties
        internal SourceCode.Workflow.Authoring.Process Process
        {
            get
            {
                return _process;
            }
            set
            {
                _process = value;
            }
        }

        /// <summary>
        /// Gets the mapping table
        /// </summary>
        internal DataTable MappingTable
        {
            get
            {
                return _mappingTable;
            }
        }

        internal System.Net.CredentialCache CredentialCache
        {
            get
            {
                return _credentialCache;
            }
            set
            {
                _credentialCache = value;
            }
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Gets, and Sets the Parent Mapping Collection
        /// </summary>
		public System.Collections.Generic.List<SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeField> ParentFieldsMappingCollection
        {
            set
            {
                _parentFieldsMappingCollection = value;
            }
            get
            {
                return _parentFieldsMappingCollection;
            }
        }
        /// <summary>
        /// Gets, and Sets the Local Mapping Collection
        /// </summary>
		public System.Collections.Generic.List<SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeField> FieldsMappingCollection
        {
            set
            {
                _fieldsMappingCollection = value;
            }
            get
            {
                return _fieldsMappingCollection;
            }
        }
        /// <summary>
        /// Gets, and Sets the Web URL.
        /// </summary>
        public string WebUrl
        {
            set
            {
                _webUrl = value;
            }
            get
            {
                return _webUrl;
            }
        }
        /// <summary>
        /// Gets, and Sets the Document Library.
        /// </summary>
        public string DocumentLibrary
        {
            set
            {
                _documentLibrary = value;
            }
            get
            {
                return _documentLibrary;
            }
        }
        /// <summary>
        /// Gets, and Sets the Content Type.
        /// </summary>
        public string ContentType
        {
            set
            {
                _contentType = value;
            }
            get
            {
                return _contentType;
            }
        }
        /// <summary>
        /// Gets and Sets the type of popup field.
        /// </summary>
		public SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeFieldType RuntimeFieldType
        {
            set
            {
                _runtimeFieldType = value;
            }
            get
            {
                return _runtimeFieldType;
            }
        }

        #endregion

        #region WizardPage Overrides
        protected override bool OnActivate()
        {

            return base.OnActivate();
        }
        #endregion
               
        #region Event Handlers

        /// <summary>
        /// Builds the mappings list view when the page is initialized.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The grid is built in code and placed in row 2, column 0 of ParentGrid, spanning four
            // columns.
            view = new K2FilterGridView();
            view.Name = "StartActionPopUpMappingsListView";
            Grid.SetColumn(view, 0);
            Grid.SetRow(view, 2);
            Grid.SetColumnSpan(view, 4);
            view.FontFamily = new FontFamily("Arial");
            view.TabIndex = 0;

            view.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(StartActionPopUpMappingsListView_MouseDoubleClick);
            view.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(StartActionPopUpMappingsListView_SelectionChanged);
       
            // Column order is a contract: AddMappingRow writes indices 0 to 6 in exactly this
            // order (checked, title, type, system type, required, read-only, name), so reordering
            // here requires the same change there.
            view.AddColumn("", "COLUMNChecked", 30.0, ControlType.CheckedBox);
            view.AddColumn(ResMngr.GetString("StartAction_titleColumn"), "COLUMNTitle", 140.0, ControlType.String, false);
            view.AddColumn(ResMngr.GetString("StartAction_typeColumn"), "COLUMNType", 90.0, ControlType.String, false);
            // Given zero width, so the .NET type is carried in each row without taking visible
            // space.
            view.AddColumn(ResMngr.GetString("StartAction_systemTypeColumn"), "COLUMNSystemType", 0.0, ControlType.String, false);
            view.AddColumn(ResMngr.GetString("StartActionPopup_chkRequired"), "COLUMNRequired", 60.0, ControlType.CheckedBox);
            // The read-only flag is shown with a disabled check box, unlike the editable Required
            // column.
            view.AddColumn(ResMngr.GetString("StartActionPopup_chkReadOnly"), "COLUMNReadOnly", 60.0, ControlType.DisabledCheckedBox);
            // Zero-width column that keeps the field's internal name in the row.
            view.AddColumn("ColumnName", "COLUMNName", 0.0, ControlType.String, false);
            ParentGrid.Children.Add(view);
            view.Focus();           
        }

        /// <summary>
        /// Resets the column header's search and sort to their defaults.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void view_SettingDefaults(object sender,RoutedEventArgs e)
        {
            // Assumes the sender is a K2ColumnHeader; it clears the header's search, sorts in its
            // default direction and unchecks the first custom action menu item when any custom
            // actions exist.
            K2ColumnHeader _header = (K2ColumnHeader)sender;
            _header.ClearSearch();
            _header.Sort(_header.DefaultSortDirection);
            if (_header.CustomActions != null)
            {
                ((MenuItem)_header.CustomActions[0]).IsChecked = false;
            }
        }

       /// <summary>
        /// Builds the menu item that shows required fields only.
        /// </summary>
        /// <returns></returns>
        private System.Collections.Generic.List<K2MenuItem> GetRequiredAction()
        {
            // Returns a one-item list holding a checkable menu item whose header text is a literal
            // rather than a resource string.
            System.Collections.Generic.List<K2MenuItem> _menus = new System.Collections.Generic.List<K2MenuItem>();

            K2MenuItem _requiredItem = new K2MenuItem();
            _requiredItem.Header = "Show required fields only";
            _requiredItem.SetAsCheckable();
            _requiredItem.CheckedChanged += new RoutedEventHandler(required_CheckedChanged);

            _menus.Add(_requiredItem);

            return _menus;
        }

        /// <summary>
        /// Mirrors the check state of the required-only menu item; it is flipped on every
        /// CheckedChanged event rather than read from the item.
        /// </summary>
        bool _requiredText = false;

        void required_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (!_requiredText)
            {
                _requiredText = true;
            }
            else
            {
                _requiredText = false;
            }
            // Passes the new state to the grid's search on the Required column, so each toggle
            // re-filters the rows by that flag.
            view.Search("COLUMNRequired", _requiredText);
        }


     

        #endregion

        #region WizardPane Overrides



        /// <summary>
        /// Calls SaveData and then returns true, so leaving the page is never refused.
        /// </summary>
        protected override bool OnDeactivate()
        {
            SaveData();
            return true;
        }

        /// <summary>
        /// Validation always passes; this page imposes no condition on moving on.
        /// </summary>
        protected override bool OnValidate()
        {
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            // Loading is tied to the plugin context being set, after the base class has handled
            // it.
            LoadData();
        }

        #endregion

        private void LoadData()
        {
            // Localizes the select all / select none ribbon items before the rows are filled.
            StartActionPopUp_selectallRibbonItem.Header = ResMngr.GetString("StartActionPopup_selectallButton");
            StartActionPopUp_selectnoneRibbonItem.Header = ResMngr.GetString("StartActionPopup_selectnoneButton");
            PopulateListView();
        }

		/// <summary>
		/// Exactly one of the two sources runs for Data or SharePoint; for any other field type
		/// _fieldsMappingCollection is not rebuilt here, and CreateItemCollection adds no rows but
		/// still binds the grid.
		/// </summary>
		private void PopulateListView() 
		{
			if (_runtimeFieldType == SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeFieldType.Data) 
			{
				PopulateDataFields();
			}
			if (_runtimeFieldType == SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeFieldType.SharePoint) 
			{
				PopulateSharePoint();
			}
			
			CreateItemCollection();
		}

		private void PopulateDataFields()
		{
		
			// Starts from an empty list, so with no process or no data fields the grid ends up
			// empty.
			_fieldsMappingCollection = new System.Collections.Generic.List<SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeField>();
			if (RuntimeFieldType == SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeFieldType.Data && Process != null && Process.DataFields != null && Process.DataFields.Count > 0) 
			{
				foreach (DataField _dataField in Process.DataFields) 
				{
					// Each data field becomes a mapping that is not required; its title references
					// the data field itself through a DataFieldPart, while type and name are plain
					// values.
					SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeField _mapping = new SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeField();
                    _mapping.Required = false;
					_mapping.Title = new K2Field(new K2FieldPart[] { new DataFieldPart(_dataField) });
					_mapping.Type = GenK2Field(_dataField.TypeName);
					_mapping.Name = GenK2Field(_dataField.Name);
					_fieldsMappingCollection.Add(_mapping);
				}
			}

		}

		private void PopulateSharePoint()
		{
            _fieldsMappingCollection = new System.Collections.Generic.List<SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeField>();
			if (RuntimeFieldType == SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeFieldType.SharePoint) 
			{
				SourceCode.SharePoint.WebServices.K2SPField[] spFields = null;
				// Fields are fetched only with a web URL; with neither content type nor library
				// set, spFields stays null and no mappings are added.
				if (WebUrl != String.Empty) 
				{
					if (ContentType != String.Empty) 
					{
						using (SourceCode.Workflow.SharePoint.Common.ContentTypes contentTypes = new SourceCode.Workflow.SharePoint.Common.ContentTypes(WebUrl)) 
						{
							spFields = contentTypes.GetContentTypeFields(ContentType, true, false, CredentialCache);
						}
					}
					// Runs after the content-type lookup, so when both a content type and a
					// document library are given, the library's fields replace the content type's.
					if (DocumentLibrary != String.Empty) 
					{
						using (SourceCode.Workflow.SharePoint.Common.Lists lists = new SourceCode.Workflow.SharePoint.Common.Lists(WebUrl)) 
						{
							spFields = lists.GetListFields(DocumentLibrary, true, false, CredentialCache);
						}
					}
				}
				if (spFields != null && spFields.Length > 0) 
				{
					foreach (SourceCode.SharePoint.WebServices.K2SPField spField in spFields) 
					{
                        SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeField _mapping = new SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeField();
                        // Required and read-only flags come straight from SharePoint; SPType keeps
                        // the SharePoint type for display, while Type holds the .NET type name
                        // from GetSharePointTypedField.
                        _mapping.Required = spField.Required;
                        _mapping.ReadOnly = spField.ReadOnlyField;
                        _mapping.Title = GenK2Field(spField.Title);                        
                        _mapping.SPType = GenK2Field(spField.Type);
                        _mapping.Type = GetSharePointTypedField(spField);
                        _mapping.Name = GenK2Field(spField.InternalName);
						_fieldsMappingCollection.Add(_mapping);

					}

				}
			}
		}


		/// <summary>
		/// Derives a .NET type name for a SharePoint field. For a non-calculated field, the
		/// internal name "ID" gives System.Int32 and anything else uses FieldValueType. For a
		/// calculated field the ResultType in its schema is used, with "Text" becoming
		/// System.String, "Number" becoming System.Double and any other value prefixed, so
		/// "DateTime" gives System.DateTime.
		/// </summary>
		private K2Field GetSharePointTypedField(SourceCode.SharePoint.WebServices.K2SPField field)
		{
			string _type = string.Empty;

			if(field.Type.ToString() != "Microsoft.SharePoint.SPFieldType.Calculated") 
            {
               if(field.InternalName == "ID")
                {
                    _type = "System.Int32";

                }
               else
               if(field.FieldValueType != null)
               {
                    _type = field.FieldValueType.ToString();
               }
            }
			else
			{
				XmlDocument xmldoc = new XmlDocument();
				// With no resolver, loading the schema does not fetch external DTDs or entities.
				xmldoc.XmlResolver = null;
				xmldoc.LoadXml(field.SchemaXml);

			
				// Requires SchemaXml to have a root Field element carrying a ResultType attribute.
				string res = xmldoc.SelectSingleNode("/Field").Attributes["ResultType"].Value;
				xmldoc = null;

				if(res == "Text") 
				{
					res = "System.String";
				}
				else if(res == "Number")
				{
					res = "System.Double";
				} 
				else
				{
					res = "System." + res;
				}
				_type = res;
			}

            // Fallbacks: an empty result takes FieldValueType, and if that is also null or empty,
            // System.String is used, so a type is always returned.
            if (_type == String.Empty)
            {
                _type = field.FieldValueType;
            }
            if (String.IsNullOrEmpty(_type))
            {
                _type = "System.String";
            }

			return GenK2Field(_type);
		}

        private void SaveData()
        {       
        }

       
        private void StartActionPopUpMappingsListView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void StartActionPopUpMappingsListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        private void StartActionPopUp_selectallRibbonItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            // Sets the check-box column (index 0) of every row in the grid's items; each item is
            // expected to be a DataRowView.
            foreach (DataRowView item in view.Items)
            {
                item[0] = true;
            }
        }


        private void StartActionPopUp_selectnoneRibbonItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clears the check-box column of every row, the inverse of select all.
            foreach (DataRowView item in view.Items)
            {
                item[0] = false;
            }
        }


        #region Helper Functions
        private void CreateItemCollection()
        {
          
            // The SharePoint and Data branches do the same work: sort, filter out parent mappings,
            // add rows.
            if (this.RuntimeFieldType == SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeFieldType.SharePoint)
            {
				// Sorts in place by each title's design-time value, so titles "Status", "Amount"
				// and "Created" are listed as Amount, Created, Status.
				_fieldsMappingCollection.Sort((p1, p2) => ((K2FieldPart)p1.Title).DesignTimeValue.CompareTo(((K2FieldPart)p2.Title).DesignTimeValue));

				foreach (SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeField field in _fieldsMappingCollection)
				{
					// A field already in the parent collection is skipped, so the popup offers
					// only fields not yet mapped.
					if (!this.DoesExistInParentMapping(field, _parentFieldsMappingCollection))
					{
						this.AddMappingRow(field);
					}
				}
            }

            if (this.RuntimeFieldType == SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeFieldType.Data)
            {
				_fieldsMappingCollection.Sort((p1, p2) => ((K2FieldPart)p1.Title).DesignTimeValue.CompareTo(((K2FieldPart)p2.Title).DesignTimeValue));

				foreach (SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeField field in _fieldsMappingCollection)
				{
					if (!this.DoesExistInParentMapping(field, _parentFieldsMappingCollection))
					{
						this.AddMappingRow(field);
					}
				}
            }
            // Binds after all rows are added; this also runs when no rows were added.
            view.DataBind();
        }

		/// <summary>
		/// Linear scan over the parent collection, comparing Name design-time values with Equals
		/// and returning on the first match. For example, a parent entry named "Title" hides any
		/// field named "Title".
		/// </summary>
		private bool DoesExistInParentMapping(SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeField mapping, System.Collections.Generic.List<SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeField> ParentCollection)
		{
			foreach (SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeField item in ParentCollection)
			{
				if (((K2FieldPart)item.Name).DesignTimeValue.Equals(((K2FieldPart)mapping.Name).DesignTimeValue))
				{
					return true;
				}
			}
			return false;
		}

        /// <summary>
        /// Adds a row for the given mapping
        /// </summary>
        /// <param name="mapping"></param>
        private void AddMappingRow(SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.RuntimeField mapping)
        {
            // Writes cells by index to match the AddColumn order in OnInitialized; new rows start
            // unchecked.
            DataRow _row = view.NewRow();
            _row[0] = false;
            _row[1] = mapping.Title;
            // SharePoint mappings show their SharePoint type in the Type column, while data-field
            // mappings have no SPType and show their .NET type instead.
            if (mapping.SPType != null)
            {
                _row[2] = mapping.SPType;
            }
            else
            {
                _row[2] = mapping.Type;
            }
            _row[3] = mapping.Type;            
            _row[4] = mapping.Required;
            _row[5] = mapping.ReadOnly;
            _row[6] = mapping.Name;
            view.AddRow(_row);
        }

		/// <summary>
		/// Wraps a literal string in a K2Field holding a single ValueTypePart; it is used for
		/// names, titles and type names alike.
		/// </summary>
		private static K2Field GenK2Field(string value)
		{
			K2Field field = new K2Field();
			field.Parts.Add(new ValueTypePart(value));
			return field;
		}
        
        #endregion
    }
}
