/*
 * Drives a wizard page where the user names the composite SmartObject that links two SmartObjects
 * in an association and edits the properties it will carry. The property rows live in table 1
 * (named "tableName") of a private DataSet whose table 0 is a copy of the association item's
 * property-type list, used to turn type names into display text. Activate builds or reuses that
 * table, seeding key rows from the two objects' key properties or copying the properties of an
 * existing composite, and Deactivate hands the table back to the AssociationItem so it survives
 * moving between pages. The add and edit dialogs share one OK handler that writes rows and keeps
 * names unique, while dropping a SmartObject onto the name field replaces the rows with that
 * object's properties and saves it into the project. Project lookups search files and nested
 * folders by name, opening files as needed and creating a new file when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SourceCode.SmartObjects.Authoring;
using SourceCode.ProjectSystem;
using SourceCode.SmartObjects.Wizards.Associations;
using SourceCode.SmartObjects.Wizards.Properties;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Framework;
using SourceCode.Common;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Data;
using HostClientAPI = SourceCode.HostClientAPI;
using Framework = SourceCode.Framework;
using System.Windows.Input;

namespace SourceCode.SmartObjects.Wizards.Pages
{
	public partial class AddCompositePropertiesPage : WizardPage
	{
		/// <summary>
		/// Holds two tables once Activate has run: index 0 is the copied property-type lookup and
		/// index 1 is the composite property table named "tableName", whose six columns are, in
		/// order, name, description, type (display text), key, systemname and systemtype; the code
		/// writes rows by these positions.
		/// </summary>
		private DataSet _set;
		/// <summary>
		/// The SmartObject the association is being built on; its key property and display name
		/// feed the seeded key row and the default composite name.
		/// </summary>
		private SmartObjectDefinition _currentDef;
        /// <summary>
        /// The other side of the association; may arrive null and is then filled from the wizard in
        /// Activate.
        /// </summary>
        private SmartObjectDefinition _associatedDef;
        /// <summary>
        /// Set when a SmartObject is dropped onto the name field and later passed as the template
        /// for project lookups.
        /// </summary>
        private SmartObjectDefinition _compositeDefinition;
		/// <summary>
		/// The add/edit editor currently on screen; it is created per dialog and disposed and
		/// nulled as soon as the dialog's Show call returns.
		/// </summary>
		private PropertyEditAdd _propAddEdit;
        /// <summary>
        /// Shared state for the whole association wizard: it carries the edit position, the flags
        /// about manual and many-sided associations, the property-type table and, between
        /// activations, the composite property table itself.
        /// </summary>
        private AssociationItem _assocItem;
        /// <summary>
        /// Window for adding a property; kept in a field so Dispose can detach its handlers if the
        /// page is torn down while it exists.
        /// </summary>
        private ModalWindow _propertyWindow;
        /// <summary>
        /// Window for editing a property, handled the same way as the add window.
        /// </summary>
        private ModalWindow _propertyEditWindow;

		/// <summary>
		/// Only stores references and fills in captions and images; the property table is not built
		/// until the page is activated.
		/// </summary>
		public AddCompositePropertiesPage(AssociationItem assocItem, SmartObjectDefinition currentDef, SmartObjectDefinition associatedDef)
		{
			InitializeComponent();
            _assocItem = assocItem;

			this.PageHelpIndex = "24008";
            LinkedSOName.Text = SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.LinkedSOName;
            this.TitleBarContent = SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.LinkedTitleBarContent;
            this.InfoBarContent = SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.AddCompositeInfoBarContent;

            GridView gridView1 = (GridView)this.listView1.View;
            gridView1.Columns[0].Header = SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.LinkNameHead;
            gridView1.Columns[1].Header = SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.LinkSysNameHead;
            gridView1.Columns[2].Header = SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.LinkDescHead;
            gridView1.Columns[3].Header = SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.LinkTypeHead;
            gridView1.Columns[4].Header = SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.LinkKeyHead;

            this.LinkPropAdd.Content = SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.LinkPropAdd;
            this.LinkPropEdit.Content = SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.LinkPropEdit;
            this.LinkPropDelete.Content = SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.LinkPropDelete;
            this.LinkPropDeleteAll.Content = SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.LinkPropDeleteAll;

			_currentDef = currentDef;
			_associatedDef = associatedDef;
			

			// The name field must hold a value; OnValidate rejects the page while it is empty.
			CompositeName.IsRequired = true;
			CompositeName.OverrideInfoMessage = true;
            CompositeName.InfoMessage = "";
            // Every part added to the name field goes through CompositeName_AddingFieldPart, which
            // can reject it and which rebuilds the property table from a dropped SmartObject.
            this.CompositeName.AddingFieldPart += new AddingPartHandler(CompositeName_AddingFieldPart);
			this.CompositeName.ContextBrowserButton = this.ASSOCCTX;

            AddImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.Add, System.Drawing.Imaging.ImageFormat.Gif);
            EditImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.Edit, System.Drawing.Imaging.ImageFormat.Gif);
            RemoveImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.Remove, System.Drawing.Imaging.ImageFormat.Gif);
            RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAll, System.Drawing.Imaging.ImageFormat.Gif);
        }

        private SmartObjectDefinition SmartObjectDefinition
        {
            get { return _currentDef; }
            set { _currentDef = value; }
        }

        private SmartObjectDefinition AssociatedDefinition
        {
            get { return _associatedDef; }
            set { _associatedDef = value; }
        }

        private SmartObjectDefinition CompositeDefinition
        {
            get { return _compositeDefinition; }
            set { _compositeDefinition = value; }
        }

		private AssociationItem AssociationItem
		{
			get { return _assocItem; }
			set { _assocItem = value; }
		}

        /// <summary>
        /// Field settings that need the host are applied here, not in the constructor, because the
        /// host's window handle and service provider are only read when present; the field accepts
        /// drops but not typed input.
        /// </summary>
        protected override bool OnActivate()
        {
            if (this.Wizard.Host != null)
            {
                this.CompositeName.AllowUserInput = false;
                this.CompositeName.AllowDrop = true;
                this.CompositeName.ParentWindowHandle = this.Wizard.Host.WindowHandle;
                this.CompositeName.PluginContext = Wizard.Host.ServiceProvider;
            }
            return this.Activate();
        }

		/// <summary>
		/// Always allows leaving the page, after saving the table and, in some cases, the composite
		/// name back to the association item.
		/// </summary>
		protected override bool OnDeactivate()
		{
			this.Deactivate();
            return true;
		}

        /// <summary>
        /// Returns false and shows an error on the name field for three cases: an empty name, a
        /// name that clashes with an existing definition, or, for a manual association, a name that
        /// resolves to a SmartObject that is not of composite type.
        /// </summary>
        protected override bool OnValidate()
        {
			if (this.CompositeName.IsEmpty)
			{
				ShowK2Error(this.CompositeName, SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.ReqError);
				return false;
			}

            string currDefName = _associatedDef.Metadata.DisplayName;
            string compName = this.CompositeName.K2Field.Text;

            bool isopen = false;
            // The clash error is raised only when both the associated object's display name and
            // the composite name are found in the current object's project.
            if ((Wizard as AssociationDefaultWizard).GetDefinitioninProject(_currentDef.Project, currDefName, out isopen) != null && (Wizard as AssociationDefaultWizard).GetDefinitioninProject(_currentDef.Project, compName, out isopen) != null)
            {
                ShowK2Error(this.CompositeName, "SmartObject with name " + compName + " already exists");
                return false;
            }
			if (this.AssociationItem.IsManualAssociation)
			{
				bool isCompositeSmartObjectOpen = false;
				// The project is taken from the host's service provider, which is expected to be
				// the SmartObjectDefinition being edited.
				IBuildProject proj = ((object)base.Wizard.Host.ServiceProvider as SmartObjectDefinition).Project;
                // The lookup opens the matching file if needed and, when no file matches, creates
                // one from CompositeDefinition; isCompositeSmartObjectOpen tells whether the file
                // was already open before the lookup.
                SmartObjectDefinition composite = (GetSMODefinitionFromProject(proj, CompositeName.FieldParts[0].Text, this.CompositeDefinition, out isCompositeSmartObjectOpen));
				if (composite != null && composite.Types != null && !composite.Types.Contains(SmartObjectDefinitionType.Composite))
				{
					// A file opened only for this check is closed again before returning, so
					// validation leaves open files as it found them.
					if(!isCompositeSmartObjectOpen)
						composite.ProjectFile.Close();
					this.ShowK2Error(CompositeName, SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.ErrorCompositeObject);
					return false;
				}
				if(!isCompositeSmartObjectOpen && composite != null)
					composite.ProjectFile.Close();
			}					
			return true;
        }

        /// <summary>
        /// Managed cleanup only runs when disposing is true, but the field references are dropped
        /// and base.Dispose is called in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {

				if (_set != null)
				{
                    // Rows are cleared table by table before the DataSet itself is disposed.
                    for (int i = 0; i < _set.Tables.Count; i++)
                    {
                        _set.Tables[i].Rows.Clear();
                    }
					this._set.Dispose();			
				}

                if (_propAddEdit != null)
                    this._propAddEdit.Dispose();
				
				if (_propertyEditWindow != null)
				{
					// Handlers are detached before each window is disposed, matching the
					// subscriptions made in Add_Property and Edit_Property.
					this._propertyEditWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(propertyWindow_OKClicked);
					this._propertyEditWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(propertyWindow_CancelClicked);
					this._propertyEditWindow.Dispose();
				}

				if (_propertyWindow != null)
				{
					this._propertyWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(propertyWindow_OKClicked);
					this._propertyWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(propertyWindow_CancelClicked);
					this._propertyWindow.Dispose();
				}

				if (CompositeName != null)
				{
					// The name field control is disposed and also removed from the grid that hosts
					// it.
					CompositeName.Dispose();
					if (mainGrid != null)
						mainGrid.Children.Remove(CompositeName);
				}
            }

            _currentDef = null;
            _associatedDef = null;
            _assocItem = null;
            _propAddEdit = null;
            _propertyEditWindow = null;
            _propertyWindow = null;
            _set = null;
            CompositeName = null;
				
            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns true in every path; when no associated definition can be found it sends the
        /// wizard back to page 1 instead of building the table.
        /// </summary>
        internal Boolean Activate()
        {
            if (_associatedDef == null)
            {
                _associatedDef = ((AssociationDefaultWizard)Wizard).AssocDef;
            }

            if (_associatedDef == null)
            {
                Wizard.CurrentPage = Wizard.Pages[1];
                return true;
            }

            // An EditPosition of -1 means a new association rather than an existing one being
            // edited, and only then may the composite name be reset and edited.
            if (_assocItem.EditPosition == -1)
            {
                // When the association has changed since the last visit, the name is reset and the
                // stored property table is dropped so the block below rebuilds it.
                if (this.AssociationItem.AssociationHasChanged)
                {
                    if (!this.AssociationItem.IsManualAssociation)
                    {
                        // For a non-manual association the name is a previously stored composite
                        // name if there is one; otherwise it is the two display names joined by a
                        // space, for example "Customer" and "Order" give "Customer Order".
                        if (!string.IsNullOrEmpty(_assocItem.CompositeObjectDisplayName))
                        {
                            K2Field kfield1 = CompositeName.K2Field;
                            kfield1.Parts.Clear();
                            kfield1.Parts.Add(_assocItem.CompositeObjectDisplayName);
                            CompositeName.K2Field = kfield1;
                        }
                        else
                        {
                            K2Field kfield1 = CompositeName.K2Field;
                            kfield1.Parts.Clear();
                            kfield1.Parts.Add(_assocItem.CurrentSmartObjectDisplayName + " " + _assocItem.AssociatedSmartObjectDisplayName);
                            CompositeName.K2Field = kfield1;
                        }
                    }
                    else
                    {
                        // A manual association starts with an empty name, so the user must drop or
                        // pick an object.
                        K2Field kfield1 = CompositeName.K2Field;
                        kfield1.Parts.Clear();
                        CompositeName.K2Field = kfield1;
                    }
                    //Reset the composite prop table if the association has changed
                    _assocItem.CompositeProperties = null;
                    _assocItem.AssociationHasChanged = false;
                }

                CompositeName.IsEnabled = true;
            }

			// The table is built from scratch only when the association item holds none; otherwise
			// the stored table is reused so earlier edits survive.
			if (_assocItem.CompositeProperties == null)
			{
                
                InitialzeDataSet();
                

                // Edit and delete start dimmed and disabled because the new list has no selection
                // yet; listView1_SelectionChanged re-enables them.
                EditImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.EditDim, System.Drawing.Imaging.ImageFormat.Gif);
                RemoveImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveDim, System.Drawing.Imaging.ImageFormat.Gif);
                EditProp.IsEnabled = false;
                DeleteProp.IsEnabled = false;

                // Creating "tableName" here makes it index 1, after the type lookup table added by
                // InitialzeDataSet.
                _set.Tables.Add("tableName");
				_set.Tables[1].Columns.Add("name");
				_set.Tables[1].Columns.Add("description");
                _set.Tables[1].Columns.Add("type");
                _set.Tables[1].Columns.Add("key");
				_set.Tables[1].Columns.Add("systemname");
                _set.Tables[1].Columns.Add("systemtype");

                // doAssoc adds a key row built from the current object's key property and
                // doCurrent adds one built from the associated object's key property; both start
                // false and are set by the branches below.
                bool doCurrent = false;
                bool doAssoc = false;
                // Editing an existing association: the composite SmartObject named in that
                // association is loaded from the project and its properties become the rows.
                if (_assocItem.EditPosition > -1)
                {
                    bool open = false;
                    SmartObjectDefinition tmpSo = ((AssociationDefaultWizard)Wizard).GetDefinitioninProjectByName(_currentDef.Project, _currentDef.Associations[_assocItem.EditPosition].CompositeObject, out open);
                    if (tmpSo != null)
                    {
                        List<SmartPropertyDefinition> keys = new List<SmartPropertyDefinition>();
                        for (int i = 0; i < tmpSo.Properties.Count; i++)
                        {
                            DataRow newRow = _set.Tables[1].NewRow();
                            newRow[0] = tmpSo.Properties[i].Metadata.DisplayName;
                            newRow[1] = tmpSo.Properties[i].Metadata.Description;
                            newRow[3] = tmpSo.Properties[i].IsUnique;
                            newRow[4] = tmpSo.Properties[i].Name;
                            if (tmpSo.Properties[i].Type == PropertyDefinitionType.AutoGuid)
                            {
                                newRow[5] = PropertyDefinitionType.Guid;
                                newRow[2] = GetDisplayType(PropertyDefinitionType.Guid);
                            }
                            else if (tmpSo.Properties[i].Type == PropertyDefinitionType.Autonumber)
                            {
                                newRow[5] = PropertyDefinitionType.Number;
                                newRow[2] = GetDisplayType(PropertyDefinitionType.Number);
                            }
                            else
                            {
                                newRow[5] = tmpSo.Properties[i].Type;
                                newRow[2] = GetDisplayType(tmpSo.Properties[i].Type);
                            }

                            _set.Tables[1].Rows.Add(newRow);
                            // Unique properties are collected so the checks below can tell whether
                            // each side's link property already exists in the composite.
                            if (tmpSo.Properties[i].IsUnique)
                                keys.Add(tmpSo.Properties[i]);
                        }

                        try
                        {
							// A key row for the associated side is needed only if the composite
							// property used by this association is not among the composite's keys,
							// and only if the associated object has an association of the same
							// name.
							if (!ContainsInKey(keys, _currentDef.Associations[_assocItem.EditPosition].AssociatedProperties[0].CompositeProperty))
                                doCurrent = true;
                            if (!_associatedDef.Associations.ContainsName(_currentDef.Associations[_assocItem.EditPosition].Name))
                            {
                                doCurrent = false;
                            }
                            else
                            {
                                // The current side's row is added only when the mirrored
                                // association on the associated object points at a composite
                                // property that is not a key.
                                if (!ContainsInKey(keys, _associatedDef.Associations[_currentDef.Associations[_assocItem.EditPosition].Name].AssociatedProperties[0].CompositeProperty))
                                    doAssoc = true;
                            }
                        }
                        catch { }

                        K2Field kfield1 = CompositeName.K2Field;
                        kfield1.Parts.Clear();
                        kfield1.Parts.Add(tmpSo.Metadata.DisplayName);
                        CompositeName.K2Field = kfield1;
                        // The name of an existing composite cannot be changed while editing its
                        // association.
                        CompositeName.IsEnabled = false;

                        if (open)
                        {
                            if (tmpSo.ProjectFile != null)
                            {
                                tmpSo.ProjectFile.Close();
                            }
                        }
                        tmpSo = null;
                    }
                    else
                    {
                        // If the composite named in the association cannot be found, the page
                        // falls back to the default joined name and seeds both key rows.
                        K2Field kfield1 = CompositeName.K2Field;
                        kfield1.Parts.Clear();
                        kfield1.Parts.Add(_assocItem.CurrentSmartObjectDisplayName + " " + _assocItem.AssociatedSmartObjectDisplayName);
                        CompositeName.K2Field = kfield1;
                        doCurrent = true;
                        doAssoc = true;
                    }
                }
                else
                {
                    #region //For Manual Association, Mask the properties when both the objects are many association
                    // A new association gets both key rows, except a manual association where both
                    // sides are many, which gets none.
                    if (this.AssociationItem.IsManualAssociation && this.AssociationItem.IsAssociatedObjectManyAssociation.Value
                           && this.AssociationItem.IsCurrentObjectManyAssociation.Value)
                    {
                        doCurrent = false;
                        doAssoc = false;
                    }
                    else
                    {
                        //Make sure the porps are added from the objects
                        doCurrent = true;
                        doAssoc = true;
                    }
                    #endregion
                }

                if (doAssoc)
				{
					DataRow newRowCur = _set.Tables[1].NewRow();
					// The row name joins the object name and its key property name, for example
					// "Customer" and "ID" give "Customer ID", and the system name is that text
					// passed through FormatSmartObject.FormatSystemName.
					newRowCur[0] = this._currentDef.Metadata.DisplayName + " " + this._currentDef.Properties[this._assocItem.CurrentObjectKey].Metadata.DisplayName;
					newRowCur[1] = "";
					// Seeded rows are marked as keys, which blocks Delete_Property and
					// DeleteAll_Properties from removing them and stops the edit dialog from
					// changing their type.
					newRowCur[3] = true;
					newRowCur[4] = FormatSmartObject.FormatSystemName(this._currentDef.Metadata.DisplayName + " " + this._currentDef.Properties[this._assocItem.CurrentObjectKey].Metadata.DisplayName);
					if (this._currentDef.Properties[this._assocItem.CurrentObjectKey].Type == PropertyDefinitionType.Autonumber)
                    {
                        newRowCur[2] = GetDisplayType(PropertyDefinitionType.Number);
                        newRowCur[5] = PropertyDefinitionType.Number;
                    }
                    else if (this._currentDef.Properties[this._assocItem.CurrentObjectKey].Type == PropertyDefinitionType.AutoGuid)
                    {
                        newRowCur[2] = GetDisplayType(PropertyDefinitionType.Guid);
                        newRowCur[5] = PropertyDefinitionType.Guid;
                    }
                    else
                    {
                        newRowCur[2] = GetDisplayType(this._currentDef.Properties[this._assocItem.CurrentObjectKey].Type);
                        newRowCur[5] = this._currentDef.Properties[this._assocItem.CurrentObjectKey].Type;
                    }
					_set.Tables[1].Rows.Add(newRowCur);
				}
				if (doCurrent)
				{
					DataRow newRowAss = _set.Tables[1].NewRow();
					// Built like the row above, but from the associated object and the
					// AssociatedObjectKey property.
					newRowAss[0] = this._associatedDef.Metadata.DisplayName + " " + this._associatedDef.Properties[this._assocItem.AssociatedObjectKey].Metadata.DisplayName;
					newRowAss[1] = "";
					newRowAss[3] = true;
					newRowAss[4] = FormatSmartObject.FormatSystemName(this._associatedDef.Metadata.DisplayName + " " + this._associatedDef.Properties[this._assocItem.AssociatedObjectKey].Metadata.DisplayName);
					if (this._associatedDef.Properties[this._assocItem.AssociatedObjectKey].Type == PropertyDefinitionType.Autonumber)
                    {
                        newRowAss[2] = GetDisplayType(PropertyDefinitionType.Number);
                        newRowAss[5] = PropertyDefinitionType.Number;
                    }
                    else if (this._associatedDef.Properties[this._assocItem.AssociatedObjectKey].Type == PropertyDefinitionType.AutoGuid)
                    {
                        newRowAss[2] = GetDisplayType(PropertyDefinitionType.Guid);
                        newRowAss[5] = PropertyDefinitionType.Guid;
                    }
                    else
                    {
                        newRowAss[2] = GetDisplayType(this._associatedDef.Properties[this._assocItem.AssociatedObjectKey].Type);
                        newRowAss[5] = this._associatedDef.Properties[this._assocItem.AssociatedObjectKey].Type;
                    }
					_set.Tables[1].Rows.Add(newRowAss);
					_set.Tables[1].TableName = "tableName";
				}

                // The association item now refers to this table, so later activations take the
                // reuse branch instead of rebuilding.
                _assocItem.CompositeProperties = _set.Tables[1];
			}
			//This assures no assoication between dialogs sharing the same dataset, as well as makes sure the table exists
			else if (!_set.Tables.Contains("tableName"))
			{
				 // A stored table is put back into the DataSet only when no table named
				 // "tableName" is present.
				 DataTable tmpDT = _assocItem.CompositeProperties;
				 _set.Tables.Add(tmpDT);
			}
            // The list binds to the whole DataSet; the property type combo boxes bind to the same
            // DataSet through PropType_Load.
            this.listView1.DataContext = _set;
            CompositeVisibleCheck.IsChecked = true;
            return true;
        }

		/// <summary>
		/// Exact, case-sensitive match of a name against the Name of each collected key property;
		/// an empty list returns false.
		/// </summary>
		private bool ContainsInKey(List<SmartPropertyDefinition> keys, string name)
		{
			for (int i = 0; i < keys.Count; i++)
			{
				if (name == keys[i].Name)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Writes the page's state back to the association item; for a non-manual association where
		/// both sides are many, the composite name shown in the field is also stored.
		/// </summary>
		internal void Deactivate()
		{
			if (!this.AssociationItem.IsManualAssociation)
			{
				// Comparing the nullable flags with true treats a null flag as false.
				if (this.AssociationItem.IsAssociatedObjectManyAssociation == true && this.AssociationItem.IsCurrentObjectManyAssociation == true)
					_assocItem.CompositeObjectDisplayName = ConcatFieldParts(CompositeName.K2Field);
			}
			// Looked up by name rather than by index, so it returns whatever table is called
			// "tableName" at this point.
			_assocItem.CompositeProperties = _set.Tables["tableName"];
		}

		/// <summary>
		/// Always starts a new DataSet, so the count check is always true and the copied type table
		/// always becomes index 0.
		/// </summary>
		private void InitialzeDataSet()
		{			
			_set = new DataSet();
			if(_set.Tables.Count == 0)
            {
                // Copy takes both schema and rows, so the page's lookup table is separate from the
                // association item's PropertyTypes.
                DataTable dtbl = _assocItem.PropertyTypes.Copy();
				_set.Tables.Add(dtbl);
            }
		}

		/// <summary>
		/// Finds the type-table row whose name column equals the enum's text and returns its second
		/// column, for example PropertyDefinitionType.Number matches the row named "Number"; if no
		/// row matches, indexing the empty result throws.
		/// </summary>
		private string GetDisplayType(PropertyDefinitionType propertyDefinitionType)
        {
            return _set.Tables[0].Select("name = '" + propertyDefinitionType.ToString() + "'")[0][1].ToString();
        }

        /// <summary>
        /// Joins the Value of every part with no separator, so parts "Customer" and "Order" give
        /// "CustomerOrder"; a field with no parts gives an empty string.
        /// </summary>
        internal string ConcatFieldParts(K2Field k2Field)
        {
            StringBuilder display = new StringBuilder();

			for (int i = 0; i < k2Field.Parts.Count; i++)
			{
				display.Append(k2Field.Parts[i].Value);
			}
			return display.ToString();
		}

        /// <summary>
        /// Enter opens the edit dialog for the selected row and Delete removes it, through the same
        /// methods the buttons use.
        /// </summary>
        private void Preview_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                Edit_Property(sender, e);
            else if (e.Key == Key.Delete)
                Delete_Property(sender, e);
        }

        /// <summary>
        /// Swaps a cell's read-only text for its editor; this depends on the text being child 0 and
        /// the text box child 1 of the same StackPanel.
        /// </summary>
        private void TextBoxView_Click(object sender, EventArgs e)
        {
            ((TextBlock)sender).Visibility = Visibility.Collapsed;
            ((TextBox)((StackPanel)((TextBlock)sender).Parent).Children[1]).Visibility = Visibility.Visible;
            ((TextBox)((StackPanel)((TextBlock)sender).Parent).Children[1]).Focus();
        }

        /// <summary>
        /// Reverses TextBoxView_Click when the text box loses focus, using the same child
        /// positions.
        /// </summary>
        private void TextBoxEdit_LostFocus(object sender, EventArgs e)
        {
            ((TextBox)sender).Visibility = Visibility.Collapsed;
            ((TextBlock)((StackPanel)((TextBox)sender).Parent).Children[0]).Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Gives each type combo box the whole DataSet as its data context when it loads.
        /// </summary>
        private void PropType_Load(object sender, EventArgs e)
        {
            ((ComboBox)sender).DataContext = _set;
        }

        /// <summary>
        /// Only switches to the combo box when the text block's Tag reads "False"; otherwise the
        /// click does nothing. The combo box is preselected with the text currently shown.
        /// </summary>
        private void ComboBoxView_Click(object sender, EventArgs e)
        {
            if (((TextBlock)sender).Tag.ToString() == false.ToString())
            {
                ((TextBlock)sender).Visibility = Visibility.Collapsed;

                ((ComboBox)((StackPanel)((TextBlock)sender).Parent).Children[1]).SelectedValue = ((TextBlock)sender).Text;
                ((ComboBox)((StackPanel)((TextBlock)sender).Parent).Children[1]).Visibility = Visibility.Visible;

            }
        }

        /// <summary>
        /// Copies the chosen value back into the text block; the cast requires SelectedValue to be
        /// a string or null.
        /// </summary>
        private void ComboBoxEdit_LostFocus(object sender, EventArgs e)
        {
            ((ComboBox)sender).Visibility = Visibility.Collapsed;
            ((TextBlock)((StackPanel)((ComboBox)sender).Parent).Children[0]).Visibility = Visibility.Visible;
            ((TextBlock)((StackPanel)((ComboBox)sender).Parent).Children[0]).Text = (string)((ComboBox)sender).SelectedValue;

        }

        /// <summary>
        /// Deletes by the name held in the image's Tag, after the user confirms with OK; this path
        /// does not check the key column.
        /// </summary>
        private void DeleteProp_Click(object sender, EventArgs e)
        {
            ModalWindowButtonTypes[] buttonTypes = new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK, ModalWindowButtonTypes.Cancel };
            if (Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.WarningHead, String.Format(SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.DeletePropMessage, ((Image)sender).Tag.ToString()), buttonTypes) == ModalWindowButtonTypes.OK)
            {
                // Single quotes are doubled so the name is a valid DataTable.Select literal, for
                // example O'Brien becomes 'O''Brien'; only the first matching row is removed.
                DataRow[] rows = _set.Tables["tableName"].Select("name = '" + ((Image)sender).Tag.ToString().Replace("'", "''") + "'");
                _set.Tables["tableName"].Rows.Remove(rows[0]);
            }
        }

        private void Add_Property(object sender, EventArgs e)
        {
			// Clone copies only the columns, so the filtered rows are added one by one below.
			DataTable tempDataTable = _assocItem.PropertyTypes.Clone();
			for (int i = 0; i < _assocItem.PropertyTypes.Rows.Count; i++)
			{
				if (string.Compare(_assocItem.PropertyTypes.Rows[i]["name"].ToString(), "autonumber", true) != 0 && 
                    string.Compare(_assocItem.PropertyTypes.Rows[i]["name"].ToString(), "autoguid", true) != 0)
				{
					DataRow tempDataRow = tempDataTable.NewRow();
					tempDataRow.ItemArray = _assocItem.PropertyTypes.Rows[i].ItemArray;
					tempDataTable.Rows.Add(tempDataRow);
				}
			}
            // An edit row of -1 tells the shared OK handler to append a new row, and false marks
            // the property as not a key.
            _propAddEdit = new PropertyEditAdd(tempDataTable, -1, false);
            _propertyWindow = (ModalWindow)ModalWindow.ShowModalWindow(Wizard.Host.WindowHandle, _propAddEdit, new System.Windows.Size(_propAddEdit.Width, _propAddEdit.Height), false);
            _propertyWindow.CreateButtonArea(true);
            _propAddEdit.Window = _propertyWindow;

			this._propertyWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(propertyWindow_OKClicked);
			this._propertyWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(propertyWindow_CancelClicked);

            _propertyWindow.SetTitle("Add Property");
            _propertyWindow.ShowButton(ModalWindowButtonTypes.OK);
            _propertyWindow.ShowButton(ModalWindowButtonTypes.Cancel);
            _propertyWindow.Show();

			// The handlers are detached and the window and editor disposed and nulled as soon as
			// Show returns.
			this._propertyWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(propertyWindow_OKClicked);
			this._propertyWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(propertyWindow_CancelClicked);
			this._propertyWindow.Dispose();
            _propertyWindow = null;
			this._propAddEdit.Dispose();
            _propAddEdit = null;
        }
	
        /// <summary>
        /// Nothing to do on cancel; cleanup happens in the method that showed the window.
        /// </summary>
        void propertyWindow_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
        }

		/// <summary>
		/// Shared by the add and edit windows and uses whichever editor is in _propAddEdit; an
		/// invalid editor sets Cancelled on the click instead of changing the table.
		/// </summary>
		void propertyWindow_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
		{
			if (_propAddEdit.IsValid())
			{
				// New rows get a display name and system name made unique against every existing
				// row, the selected type's display text and name from columns 1 and 0 of the type
				// row, and key false.
				if (_propAddEdit.EditRow == -1)
				{
					DataRow newRow = _set.Tables[1].NewRow();
                    newRow[0] = this.CreateUniquePropDispName(this.ConcatFieldParts(_propAddEdit.propName.K2Field), -1);
					newRow[1] = _propAddEdit.propDescription.Text;
					newRow[2] = ((DataRowView)_propAddEdit.propType.SelectedItem)[1];
					newRow[3] = false;
                    newRow[4] = this.CreateUniquePropName(FormatSmartObject.FormatSystemName(this.ConcatFieldParts(_propAddEdit.propName.K2Field)), -1);
					newRow[5] = ((DataRowView)_propAddEdit.propType.SelectedItem)[0];
					_set.Tables[1].Rows.Add(newRow);
				}
				else
				{
					//If it changed, we need to make sure it's unique
                    if (_assocItem.EditPosition == -1)
					    _set.Tables[1].Rows[_propAddEdit.EditRow][4] = this.CreateUniquePropName(FormatSmartObject.FormatSystemName(this.ConcatFieldParts(_propAddEdit.propName.K2Field)), _propAddEdit.EditRow);

                    // The edited row is skipped in the uniqueness check so keeping the same name
                    // does not add a suffix.
                    _set.Tables[1].Rows[_propAddEdit.EditRow][0] = this.CreateUniquePropDispName(this.ConcatFieldParts(_propAddEdit.propName.K2Field), _propAddEdit.EditRow);
					_set.Tables[1].Rows[_propAddEdit.EditRow][1] = _propAddEdit.propDescription.Text;
					// Key rows keep their type and key flag; only their name and description can
					// change.
					if (!_propAddEdit.IsKey)
					{
						_set.Tables[1].Rows[_propAddEdit.EditRow][2] = ((DataRowView)_propAddEdit.propType.SelectedItem)[1];
						_set.Tables[1].Rows[_propAddEdit.EditRow][3] = false;
						_set.Tables[1].Rows[_propAddEdit.EditRow][5] = ((DataRowView)_propAddEdit.propType.SelectedItem)[0];
					}
				}

                // Clears the editor's inputs after a successful OK.
                K2Field kfield = _propAddEdit.propName.K2Field;
                kfield.Parts.Clear();
                _propAddEdit.propName.K2Field = kfield;
                _propAddEdit.propDescription.Text = "";
				_propAddEdit.propType.SelectedValue = SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.PropTypeText;
			}
			else
			{
				e.Cancelled = true;
			}
		}

        /// <summary>
        /// Does nothing without a selection; assumes the list's selected index is also the row's
        /// index in table 1.
        /// </summary>
        private void Edit_Property(object sender, EventArgs e)
        {
            if (listView1.SelectedIndex > -1)
            {
                bool key = false;
                // The key flag is stored as text in a plain column, so it is compared as lowercase
                // "true".
                if (_set.Tables[1].Rows[listView1.SelectedIndex][3].ToString().ToLower() == "true")
                {
                    key = true;
                }

                // Same filtered type list as Add_Property, without autonumber and autoguid.
                DataTable tempDataTable = _assocItem.PropertyTypes.Clone();

                for (int i = 0; i < _assocItem.PropertyTypes.Rows.Count; i++)
                {
					if (string.Compare(_assocItem.PropertyTypes.Rows[i]["name"].ToString(), "autonumber", true) != 0 && 
                        string.Compare(_assocItem.PropertyTypes.Rows[i]["name"].ToString(), "autoguid", true) != 0)
                    {
                        DataRow tempDataRow = tempDataTable.NewRow();
                        tempDataRow.ItemArray = _assocItem.PropertyTypes.Rows[i].ItemArray;
                        tempDataTable.Rows.Add(tempDataRow);
                    }
                }


                // Passing the row index makes the shared OK handler update that row, and the key
                // flag makes it leave type and key alone.
                _propAddEdit = new PropertyEditAdd(tempDataTable, listView1.SelectedIndex, key);

                //sets the values
				K2Field kfield = _propAddEdit.propName.K2Field;
				kfield.Parts.Clear();
				kfield.Parts.Add(_set.Tables[1].Rows[listView1.SelectedIndex][0].ToString());
				_propAddEdit.propName.K2Field = kfield;
                _propAddEdit.propDescription.Text = _set.Tables[1].Rows[listView1.SelectedIndex][1].ToString();
                // Preselects the row's type by its display text.
                _propAddEdit.propType.SelectedValue = _set.Tables[1].Rows[listView1.SelectedIndex][2];

                _propertyEditWindow = (ModalWindow)ModalWindow.ShowModalWindow(Wizard.Host.WindowHandle, _propAddEdit, new System.Windows.Size(300, 100), false);
                _propAddEdit.Window = _propertyEditWindow;
                _propertyEditWindow.CreateButtonArea(true);

                this._propertyEditWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(propertyWindow_OKClicked);
                this._propertyEditWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(propertyWindow_CancelClicked);

                _propertyEditWindow.SetTitle("Edit Property");
                _propertyEditWindow.ShowButton(ModalWindowButtonTypes.OK);
                _propertyEditWindow.ShowButton(ModalWindowButtonTypes.Cancel);
                _propertyEditWindow.Show();

                // Same cleanup as Add_Property once Show returns.
                this._propertyEditWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(propertyWindow_OKClicked);
                this._propertyEditWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(propertyWindow_CancelClicked);
                this._propertyEditWindow.Dispose();
                _propertyEditWindow = null;
                this._propAddEdit.Dispose();
                _propAddEdit = null;
            }
        }

        /// <summary>
        /// Only non-key rows can be deleted; the key column must read "False" without regard to
        /// case, so seeded key rows are protected.
        /// </summary>
        private void Delete_Property(object sender, EventArgs e)
        {
            if (listView1.SelectedIndex > -1 && string.Compare(_set.Tables[1].Rows[listView1.SelectedIndex]["key"].ToString(), false.ToString(), true) == 0)
            {
                ModalWindowButtonTypes[] buttonTypes = new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK, ModalWindowButtonTypes.Cancel };
                if (Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.WarningHead, String.Format(SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.DeletePropMessage, _set.Tables[1].Rows[listView1.SelectedIndex][0]), buttonTypes) == ModalWindowButtonTypes.OK)
                {
                    // Removes by the selected index, relying on the list order matching the
                    // table's row order.
                    _set.Tables[1].Rows.RemoveAt(listView1.SelectedIndex);
                }
            }
        }

        /// <summary>
        /// After confirmation removes every row whose key column is not "true", so key rows stay.
        /// </summary>
        private void DeleteAll_Properties(object sender, EventArgs e)
        {
            ModalWindowButtonTypes[] buttonTypes = new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK, ModalWindowButtonTypes.Cancel };
            if (Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.WarningHead, SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.DeletePropertiesExcludingKeys, buttonTypes) == ModalWindowButtonTypes.OK)
            {
                // Walks backwards so each RemoveAt leaves the indices still to be visited
                // unchanged.
                for (int i = _set.Tables[1].Rows.Count - 1; i >= 0; i--)
                {
                    if (string.Compare(_set.Tables[1].Rows[i]["key"].ToString().ToLower(), "true", true) != 0)
                    {
                        _set.Tables[1].Rows.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Edit is enabled for any selection and delete only for non-key rows; when the selection
        /// becomes empty the buttons keep their previous state.
        /// </summary>
        private void listView1_SelectionChanged(object sender, EventArgs e)
        {
            if (listView1.SelectedIndex > -1)
            {
                EditImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.Edit, System.Drawing.Imaging.ImageFormat.Gif);
                EditProp.IsEnabled = true;
                if (string.Compare(((DataRowView)listView1.SelectedItem)["key"].ToString(), false.ToString(), true) == 0)
                {
					RemoveImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.Remove, System.Drawing.Imaging.ImageFormat.Gif);
					DeleteProp.IsEnabled = true;
                }
                else
                {
					RemoveImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveDim, System.Drawing.Imaging.ImageFormat.Gif);
					DeleteProp.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Opens the edit dialog only when the double-click starts on a TextBlock or on a Border
        /// whose background is not a LinearGradientBrush, and only when a row is selected.
        /// </summary>
        private void listView_DoubleClick(object sender, MouseEventArgs e)
        {
            if (listView1.SelectedIndex > -1)
            {
                if ((e.OriginalSource is System.Windows.Controls.Border || e.OriginalSource is TextBlock) && (!(e.OriginalSource is System.Windows.Controls.Border) || !(((Border)e.OriginalSource).Background is System.Windows.Media.LinearGradientBrush)))
                {
                    Edit_Property(sender, e);
                }
            }
        }

        /// <summary>
        /// Returns a display name that matches no other row's name column, without regard to case,
        /// skipping row existingR (-1 skips none). On a clash it bumps a "(n)" suffix or appends
        /// "(1)" and checks again from the start; for example with "Name" and "Name(1)" present,
        /// "Name" becomes "Name(1)" and then "Name(2)".
        /// </summary>
        private string CreateUniquePropDispName(string dispname, int existingR)
        {
            for (int i = 0; i < _set.Tables[1].Rows.Count; i++)
            {
                if (i != existingR)
                {
                    if (string.Compare(_set.Tables[1].Rows[i][0].ToString(), dispname, true) == 0)
                    {
                        int cur;
                        int startOrderIndex = dispname.LastIndexOf('(');
                        int endOrderIndex = dispname.LastIndexOf(')');
                        // Anything after the last ')' is dropped when the number is bumped, since
                        // the name is rebuilt from the text before the last '('.
                        if (startOrderIndex > -1 && endOrderIndex > startOrderIndex && dispname.Length >= 2 && int.TryParse(dispname.Substring(startOrderIndex + 1, endOrderIndex - startOrderIndex - 1), out cur))
                        {
                            cur++;
                            dispname = dispname.Substring(0, startOrderIndex) + "(" + cur + ")";
                            dispname = this.CreateUniquePropDispName(dispname, existingR);
                            break;
                        }
                        else
                        {
                            dispname += "(1)";
                            dispname = this.CreateUniquePropDispName(dispname, existingR);
                            break;
                        }
                    }
                }
            }
            return dispname;
        }

        /// <summary>
        /// Same scheme for system names in column 4, using an "_n" suffix: "Name_1" clashing
        /// becomes "Name_2", while "Customer_ID" clashing becomes "Customer_ID_1" because the text
        /// after the last underscore is not a number.
        /// </summary>
        private string CreateUniquePropName(string name, int existingR)
        {
            for (int i = 0; i < _set.Tables[1].Rows.Count; i++)
            {
                if (i != existingR)
                {
                    if (string.Compare(_set.Tables[1].Rows[i][4].ToString(), name, true) == 0)
                    {
                        int cur;
                        int startOrderIndex = name.LastIndexOf('_');
                        if (startOrderIndex > -1 && int.TryParse(name.Substring(startOrderIndex + 1), out cur))
                        {
                            cur++;
                            name = name.Substring(0, startOrderIndex) + "_" + cur;
                            name = this.CreateUniquePropName(name, existingR);
                            break;
                        }
                        else
                        {
                            name += "_1";
                            name = this.CreateUniquePropName(name, existingR);
                            break;
                        }
                    }
                }
            }
            return name;
        }

        /// <summary>
        /// Returning false rejects the part. After any exception the message is shown and false is
        /// returned, so the part is rejected.
        /// </summary>
        private bool CompositeName_AddingFieldPart(object sender, K2FieldPart part)
		{
			try
			{
				// Only SmartObject definition parts that carry data are accepted; anything else is
				// rejected without a message.
				if (!(part is SmartDefinitionFieldPart))
					return false;
				SmartDefinitionFieldPart smartPart = (SmartDefinitionFieldPart)part;
				if (smartPart.Data == null)
					return false;

				CompositeDefinition = smartPart.Data as SmartObjectDefinition;
				CompositeDefinition.Mode = SmartObjectDefinitionMode.Simple;
				// Reading the first two properties throws when the dropped object has fewer than
				// two, and the catch below then rejects the part.
				SmartPropertyDefinition firstKeyProperty = CompositeDefinition.Properties[0];
				SmartPropertyDefinition secondKeyProperty = CompositeDefinition.Properties[1];

				IBuildProject proj = (base.Wizard.Host.ServiceProvider as SmartObjectDefinition).Project;


	            // The stored composite name is set to the two objects' display names joined by a
	            // space, not to the dropped object's name.
	            this.AssociationItem.CompositeObjectDisplayName = SmartObjectDefinition.Metadata.DisplayName + " " + AssociatedDefinition.Metadata.DisplayName;

				bool isopen;
				for (int i = 0; i < _set.Tables[1].Rows.Count; i++)
				{
					_set.Tables[1].Rows.RemoveAt(i);
				}
				//for some reason I have to clear the dataview, too
				(listView1.DataContext as DataSet).Tables[1].Rows.Clear();
				this.listView1.DataContext = _set;
				this.listView1.UpdateLayout();

				// Recreates the composite table with the same six columns if it is missing, so the
				// indexed writes below find their columns.
				if (!_set.Tables.Contains("tableName"))
				{
					_set.Tables.Add("tableName");
					_set.Tables[1].Columns.Add("name");
					_set.Tables[1].Columns.Add("description");
					_set.Tables[1].Columns.Add("type");
					_set.Tables[1].Columns.Add("key");
					_set.Tables[1].Columns.Add("systemname");
	                _set.Tables[1].Columns.Add("systemtype");
				}

				// Each property of the dropped object becomes a row, with AutoGuid and Autonumber
				// stored as Guid and Number as in Activate.
				for (int i = 0; i < CompositeDefinition.Properties.Count; i++)
				{
					DataRow newRow = _set.Tables[1].NewRow();
					newRow[0] = CompositeDefinition.Properties[i].Metadata.DisplayName;
					newRow[1] = CompositeDefinition.Properties[i].Metadata.Description;
					newRow[3] = CompositeDefinition.Properties[i].IsUnique;
					newRow[4] = CompositeDefinition.Properties[i].Name;
	                if (CompositeDefinition.Properties[i].Type == PropertyDefinitionType.AutoGuid)
	                {
	                    newRow[5] = PropertyDefinitionType.Guid;
	                    newRow[2] = GetDisplayType(PropertyDefinitionType.Guid);
	                }
	                else if (CompositeDefinition.Properties[i].Type == PropertyDefinitionType.Autonumber)
	                {
	                    newRow[5] = PropertyDefinitionType.Number;
	                    newRow[2] = GetDisplayType(PropertyDefinitionType.Number);
	                }
	                else
	                {
	                    newRow[5] = CompositeDefinition.Properties[i].Type;
	                    newRow[2] = GetDisplayType(CompositeDefinition.Properties[i].Type);
	                }
					_set.Tables[1].Rows.Add(newRow);
				}

				_set.Tables[1].TableName = "tableName";
				this.AssociationItem.CompositeProperties = _set.Tables[1];
				this.listView1.DataContext = _set;

				isopen = false;
				// The definition is looked up again in the project by its display name, which may
				// open an existing file or create a new one, and is then saved along with its
				// project file.
				CompositeDefinition = GetSMODefinitionFromProject(proj, CompositeDefinition.Metadata.DisplayName, this.CompositeDefinition, out isopen);
				CompositeDefinition.ProjectFile.Save();
				CompositeDefinition.Save();
				this.AssociationItem.CompositeSmartObjectName = CompositeDefinition.Metadata.DisplayName;

				// A file opened only for this lookup is closed again after saving.
				if (!isopen)
					CompositeDefinition.ProjectFile.Close();

				// take over the smartpart data now so that we can clean up later
				smartPart.Data = CompositeDefinition;
			}
			catch (Exception ex)
			{
				Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.WarningHead, ex.Message, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Makes sure the definition has a project file and loaded content, reading it from
		/// FileName when the content is missing or disposed; an empty file is not opened.
		/// </summary>
		private void LoadSmartObjectFromFile(SmartObjectDefinition smo)
		{
			if (smo.ProjectFile == null)
			{
				smo.ProjectFile = new ProjectFile(smo.FileName);
			}
			PersistableContainerObject content = smo.ProjectFile.Content as PersistableContainerObject;
			if (content == null || (content != null && content.IsDisposed))
			{
				smo.ProjectFile.Content = null;

				using (TextReader tr = new StreamReader(smo.FileName))
				{
					if (tr != null)
					{
						// Peek returns -1 at end of stream, so an empty file leaves the content
						// unset.
						if (tr.Peek() != -1)
						{
							smo.ProjectFile.Open(tr);
						}
					}
				}

				// Fix to handle the NullReferenceException for the IsDisposed.
				// Now we check for null and then check IsDisposed if the previous check returned something which is
				// not null.

				content = smo.ProjectFile.Content as PersistableContainerObject;
				if (content == null)
				{
					smo.ProjectFile.Content = content;
				}
			}
		}

		/// <summary>
		/// Returns the first project file whose Name equals name exactly, searching top-level files
		/// first and then folders depth first, opening a closed file and reporting through isopen
		/// whether it was already open. With no match it creates and saves a new file holding smo,
		/// and isopen stays false.
		/// </summary>
		internal SmartObjectDefinition GetSMODefinitionFromProject(IBuildProject project, string name, SmartObjectDefinition smo, out bool isopen)
		{
			isopen = false;
			for (int i = 0; i < project.Files.Count; i++)
			{
				if (project.Files[i].Name == name)
				{
					isopen = project.Files[i].IsOpen;
					if (!project.Files[i].IsOpen)
						project.Files[i].Open(false);

					// The file's content is returned as a SmartObjectDefinition, or null if it is
					// some other kind of content.
					smo = project.Files[i].Content as SmartObjectDefinition;
					return smo;
				}
			}
			IProjectFolderCollection folders = project.Folders;
			//if the foldercollection has folders go into folder scanning
			SmartObjectDefinition sodefinition = this.GetFileFromFolderCollection(folders, name, out isopen);
			if (sodefinition == null)
			{
				//if still not found create a new so in the project
				IProjectFile newfile = project.CreateNewFile();
				// The new file is named after smo's display name plus ".sodx", not after the name
				// that was searched for.
				newfile.FileName = smo.Metadata.DisplayName + ".sodx";
				newfile.Content = smo;
				// DirectoryInfo on the project file's full path gives the folder containing the
				// project file as its parent.
				String path = new DirectoryInfo(project.FullFileName).Parent.FullName;
				if (System.IO.File.Exists(System.IO.Path.Combine(path, newfile.FileName)))
					System.IO.File.Delete(System.IO.Path.Combine(path, newfile.FileName));
				if (!System.IO.File.Exists(System.IO.Path.Combine(path, newfile.FileName)))
				{
					FileStream fs = System.IO.File.Create(System.IO.Path.Combine(path, newfile.FileName));
					fs.Close();
				}
				project.Files.Add(newfile);
				newfile.Save();
				return newfile.Content as SmartObjectDefinition;
			}
			return sodefinition;
		}

		/// <summary>
		/// Searches each folder's files before its subfolders, then moves to the next folder,
		/// returning the first match by exact Name; isopen reports whether the matching file was
		/// already open, and null comes back when nothing matches or the collection is null.
		/// </summary>
		private SmartObjectDefinition GetFileFromFolderCollection(IProjectFolderCollection foldercollection, string name, out bool isopen)
		{
			isopen = false;
			if (foldercollection != null)
			{
				for (int i = 0; i < foldercollection.Count; i++)
				{
					for (int j = 0; j < foldercollection[i].Files.Count; j++)
					{
						//found
						if (foldercollection[i].Files[j].Name == name)
						{
							isopen = foldercollection[i].Files[j].IsOpen;
							if (!foldercollection[i].Files[j].IsOpen)
								foldercollection[i].Files[j].Open(false);
							return foldercollection[i].Files[j].Content as SmartObjectDefinition;
						}
					}
					if (foldercollection[i].Folders != null && foldercollection[i].Folders.Count > 0)
					{
						// A recursive search that finds nothing may reset isopen to false, but the
						// loop continues and any later match sets it again.
						SmartObjectDefinition tempDef = this.GetFileFromFolderCollection(foldercollection[i].Folders, name, out isopen);
						if (tempDef != null)
							return tempDef;
					}
				}
			}
			return null;
		}

    }
}
