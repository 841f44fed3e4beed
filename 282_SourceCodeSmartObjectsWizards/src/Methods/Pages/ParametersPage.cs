/*
 * A WPF wizard page that lists the parameters of a SmartObject method and lets the user add, edit,
 * remove one or remove all of them. A DataTable, set as the list view's DataContext, mirrors the
 * method's Parameters collection in the same order, and every change is written to both so that a
 * list index also indexes the method's parameters. Add and Edit host an EditParameter control in a
 * modal window; its OK handler reads that control back into the table and the method, and the
 * window and control are released once Show returns. Removal also clears parameter mappings that
 * name the parameter in each execution block. OnActivate rebuilds the table from the method
 * whenever the page is shown.
 */
namespace SourceCode.SmartObjects.Wizards.Methods.Pages {
	using System;
	using System.Data;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Collections.Specialized;

	using SourceCode.SmartObjects.Wizards.Methods.Resources;
	using SourceCode.SmartObjects.Wizards.Properties;
	
	using SourceCode.Framework;
	using SourceCode.SmartObjects.Authoring;
	using SourceCode.Workflow.Authoring;
	using SourceCode.Workflow.VisualDesigners.WizardHost;
	using SourceCode.Workflow.WizardFramework;
	using SourceCode.Workflow.WizardFramework.Controls;
	
	/// <summary>
	/// Interaction logic for ParametersPage.xaml.
	/// <remarks>
	///  Enables the user to view existing params and add new ones.
	/// </remarks>
	/// </summary>
	public partial class ParametersPage : WizardPage {
		#region Fields (6) 

		/// <summary>
		/// Editor control for the open Add or Edit dialog; the OK handlers read it, so it is only
		/// non-null while a dialog is being shown.
		/// </summary>
		private EditParameter _editParameter;
		private ModalWindow _propertyAddWindow;
		private ModalWindow _propertyWindow;
		/// <summary>
		/// Method whose parameters are edited; it may arrive null from the constructor and is then
		/// taken from the wizard in OnActivate.
		/// </summary>
		private SourceCode.SmartObjects.Authoring.SmartMethodDefinition _method;
		/// <summary>
		/// Keys are PropertyDefinitionType names and values are localized display names; the
		/// table's type column stores the display name, and GetKeyFromValue maps it back.
		/// </summary>
		private NameValueCollection _propTypes;
		/// <summary>
		/// Rows mirror _method.Parameters by position, with systemname holding the parameter's Name
		/// and name holding its display name.
		/// </summary>
		private DataTable _table;

		#endregion Fields 

		#region Constructors (1) 

		/// <summary>
		///  Default constructor for UI initialization purposes.
		/// </summary>
		public ParametersPage(SourceCode.SmartObjects.Authoring.SmartMethodDefinition method) {
			// A null method is allowed here because OnActivate falls back to the wizard's method.
			this._method = method;
			
			// Must run before the two initializers below, which set content on the list view,
			// buttons and images that it creates.
			this.InitializeComponent();
			
			this.PageHelpIndex = "42003";

			this.InitializeResources();
			// Builds the type map and binds the empty table; rows are only filled in OnActivate.
			this.InitilazeDataSet();
		}

		#endregion Constructors 

		#region Protected Methods (3) 

		/// <summary>
		///  Disposes the object.
		/// </summary>
		protected override void Dispose(bool disposing) {
			// Managed parts are released only when disposing, but the references are dropped in
			// both cases below.
			if (disposing) {
				if (this._table != null) {
					this._table.Rows.Clear();
					this._table.Dispose();
				}
				
				if (this._propTypes != null) {
					this._propTypes.Clear();
				}
				
				if (this._editParameter != null) {
					this._editParameter.Dispose();
				}
				
				if (this._propertyWindow != null) {
					// The handler is detached before disposal so the window no longer holds a
					// reference to this page.
					this._propertyWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(this.propertyWindow_OKClicked);
					this._propertyWindow.Dispose();
				}
				
				if (this._propertyAddWindow != null) {
					this._propertyAddWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(this.propertyAddWindow_OKClicked);
					this._propertyAddWindow.Dispose();
				}
			}
			
			this._method = null;
			this._table = null;
			this._propTypes = null;
			this._editParameter = null;
			this._propertyAddWindow = null;
			this._propertyWindow = null;
			
			base.Dispose(disposing);
		}

		/// <summary>
		/// Called by the wizard when this page is deactivated.
		/// </summary>
		/// <returns>true if the page was successfully deactivated, false if the page should remain active.</returns>
		protected override bool OnDeactivate() {
			// Every edit is written to the method as it happens, so there is nothing pending to
			// keep the page open for.
			return true;
		}

		/// <summary>
		/// Called by the wizard when it is time to validate the data on this page.
		/// </summary>
		/// <returns>true if the data is valid, false if it isn't.</returns>
		protected override bool OnValidate() {
			return true;
		}

		#endregion Protected Methods 

		#region Private Methods (15) 

		/// <summary>
		///  Adds a parameter to the datatable for the listview, and to the method.
		/// </summary>
		private void Add_Parameter(object sender, EventArgs e) {
			// An empty starting name gives a blank editor for a new parameter.
			this._editParameter = new EditParameter("");
			
			this._editParameter.TitleBarContent = Resource.ParameterAddHeading;
			
			// The window and editor are stored in fields because propertyAddWindow_OKClicked reads
			// the editor through _editParameter.
			this._propertyAddWindow = (ModalWindow)ModalWindow.ShowModalWindow(this.Wizard.Host.WindowHandle, this._editParameter, new Size(this._editParameter.Width, this._editParameter.Height), false);
			
			this._propertyAddWindow.CreateButtonArea(true);
			
			this._propertyAddWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(this.propertyAddWindow_OKClicked);
			this._propertyAddWindow.SetTitle(Resource.ParameterAddHeading);
			this._propertyAddWindow.ShowButton(ModalWindowButtonTypes.OK);
			this._propertyAddWindow.ShowButton(ModalWindowButtonTypes.Cancel);
			
			this._propertyAddWindow.Show();
			
			// Cleanup follows Show directly; the OK handler needs _editParameter, so it has to
			// fire before these lines null it.
			this._propertyAddWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(this.propertyAddWindow_OKClicked);
			this._propertyAddWindow.Dispose();
			this._propertyAddWindow = null;
			
			this._editParameter.Dispose();
			this._editParameter = null;
		}

		/// <summary>
		///  Processes the dialog results for parameter adding.
		/// </summary>
		private void propertyAddWindow_OKClicked(object sender, ModalWindowButtonClickEventArgs e) {
			// Any exception while building the parameter marks the click cancelled and shows its
			// message instead of propagating.
			try {
				if (this._editParameter.IsValid()) {
					DataRow table_row = this._table.NewRow();
					
					// The display name is made unique against both the method's parameters and the
					// SmartObject's properties, e.g. "Amount" becomes "Amount(1)" when "Amount"
					// already exists.
					table_row["name"] = this.CreateUniqueParamDispName(Common.ConcatFieldParts(this._editParameter.NameText.K2Field));
					table_row["description"] = this._editParameter.DescriptionText.Text;
					table_row["type"] = this._editParameter.TypeCombo.SelectedValue;
					// The system name is formatted from the same field text and then made unique
					// with a numeric suffix, e.g. "amount" becomes "amount_1".
					table_row["systemname"] = this.CreateUniqueParamName(SourceCode.Common.FormatSmartObject.FormatSystemName(Common.ConcatFieldParts(this._editParameter.NameText.K2Field)));
					
					SmartMethodParameterDefinition newParam = new SmartMethodParameterDefinition();
					
					newParam.Metadata.DisplayName = table_row["name"].ToString();
					newParam.Metadata.Description = table_row["description"].ToString();
					// The type column holds the combo's display value, which GetKeyFromValue turns
					// back into an enum name; an unmatched value yields "" and Enum.Parse then
					// throws, landing in the catch below.
					newParam.Type = (PropertyDefinitionType)Enum.Parse(typeof(PropertyDefinitionType), this.GetKeyFromValue(table_row["type"].ToString()));
					newParam.Name = table_row["systemname"].ToString();
					
					// The parameter is added to the method and the row to the table, both at the
					// end, keeping their indexes aligned for Delete_Parameter.
					this._method.Parameters.Add(newParam);
					
					this._table.Rows.Add(table_row);
					
					// At least one row now exists, so Remove All is enabled with its active image.
					this.RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAll, System.Drawing.Imaging.ImageFormat.Gif);
					this.DeleteAllButton.IsEnabled = true;
				}
				else {
					// Invalid editor input cancels the OK click and nothing is written.
					e.Cancelled = true;
				}
			}
			catch (Exception ex) {
				e.Cancelled = true;
				ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Exclamation, Resource.WarningHead,
					ex.Message, new ModalWindowButtonTypes[1] { ModalWindowButtonTypes.OK });
			}
		}

		/// <summary>
		///  Creates a unique parameter display name based on a input string.
		/// </summary>
		private string CreateUniqueParamDispName(string name) {
			// Recurses until the name clashes with neither the method's parameter display names
			// nor the SmartObject's property display names.
			if ((this._method.Parameters.ContainsDisplayName(name)) || (((SOMethodDefaultWizard)base.Wizard).SoDef.Properties.ContainsDisplayName(name))
				) {
				int current;
				int fIndex = name.LastIndexOf('(');
				int lIndex = name.LastIndexOf(')');
				
				// A trailing number in parentheses is bumped: "Total(1)" becomes "Total(2)". Text
				// after the last ')' is dropped, and a non-numeric part such as "Total(x)" falls
				// to the else branch and becomes "Total(x)(1)".
				if ((fIndex > -1) && (lIndex > fIndex) && (name.Length >= 2) && (int.TryParse(name.Substring(fIndex + 1, lIndex - fIndex - 1), out current))) {
					current++;
					
					name = name.Substring(0, fIndex) + "(" + current + ")";
					
					name = this.CreateUniqueParamDispName(name);
				}
				else {
					name += "(1)";
					
					name = this.CreateUniqueParamDispName(name);
				}
			}
			
			return name;
		}

		/// <summary>
		///  Creates a unique parameter name based on an input string.
		/// </summary>
		private string CreateUniqueParamName(string name) {
			// Checks system names in the method's parameters and the SmartObject's properties,
			// recursing until a free name is found.
			if ((this._method.Parameters.Contains(name)) || (((SOMethodDefaultWizard)base.Wizard).SoDef.Properties.ContainsName(name))) {
				int current;
				int index = name.LastIndexOf('_');
				
				// A numeric part after the last underscore is incremented, so "price_5" becomes
				// "price_6"; "my_name" has no numeric part and becomes "my_name_1".
				if ((index > -1) && (int.TryParse(name.Substring(index + 1), out current))) {
					current++;
					
					name = name.Substring(0, index) + "_" + current;
					
					name = this.CreateUniqueParamName(name);
				}
				else {
					name += "_1";
					
					name = this.CreateUniqueParamName(name);
				}
			}
			
			return name;
		}

		/// <summary>
		///  Deletes all references to a property and it's mapping.
		/// </summary>
		private void DeleteFromSO(string parameterName) {
			// Every execution block is scanned, but only the first service object of its instance
			// and that object's first method.
			foreach (ExecutionBlock block in this._method.ExecutionBlocks) {
				ServiceObject serviceObject = block.ServiceInstance.ServiceObjects[0];

				// Service object properties.
				for (int count = serviceObject.Properties.Count - 1; count >= 0; count--) {
					ServiceObjectProperty property = serviceObject.Properties[count];

					// Only mappings of type Parameter whose name equals the given system name are
					// touched; the mapping is cleared on the property and on the block.
					if ((property.Map != null) && (property.Map.Name != null)
						&& (property.Map.MappingType == PropertyMappingType.Parameter)
						&& (parameterName == property.Map.Name)
						) {
						property.ClearMapping();

						block.ClearPropertyMapping(parameterName);
					}
				}

				// Service object method parameters.
				for (int count = serviceObject.Methods[0].Parameters.Count - 1; count >= 0; count--) {
					ServiceObjectMethodParameter parameter = serviceObject.Methods[0].Parameters[count];

					if ((parameter.Map != null) && (parameter.Map.Name != null)
						&& (parameter.Map.MappingType == PropertyMappingType.Parameter)
						&& (parameterName == parameter.Map.Name)
						) {
						parameter.ClearMapping();

						block.ClearParameterMapping(parameterName);
					}
				}
			}
		}

		/// <summary>
		/// Gets the key (SmartObject Type) for the matching value (Display name)
		/// </summary>
		private string GetKeyFromValue(string value) {
			// Linear, case-sensitive scan of the values; the key of the first match is returned,
			// and "" means the display name is not in the map.
			for (int count = 0; count < this._propTypes.Count; count++) {
				if ((this._propTypes[count]) == value) {
					return this._propTypes.GetKey(count);
				}
			}
			
			return "";
		}

		/// <summary>
		///  Initializes resources.
		/// </summary>
		private void InitializeResources() {
			base.TitleBarContent = Resource.ParamsHead;
			base.InfoBarContent = Resource.ParamsInfo;
			
			this.ParamAdd.Content = Resource.ParamAdd;
			this.ParamEdit.Content = Resource.ParamEdit;
			this.ParamRemove.Content = Resource.ParamRemove;
			this.ParamRemoveAll.Content = Resource.ParamRemoveAll;
			
			// Relies on the XAML view being a GridView with name, description and type columns in
			// that order.
			GridView view = (GridView)this.listView1.View;
			
			view.Columns[0].Header = Resource.ParamNameHead;
			view.Columns[1].Header = Resource.ParamDescHead;
			view.Columns[2].Header = Resource.ParamTypeHead;
			
			// Single selection lets Edit and Delete work from SelectedIndex alone.
			this.listView1.SelectionMode = SelectionMode.Single;
			
			this.AddImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.Add, System.Drawing.Imaging.ImageFormat.Gif);
			// Edit, Remove and Remove All start dimmed and disabled until there is a selection or
			// rows to act on.
			this.EditImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.EditDim, System.Drawing.Imaging.ImageFormat.Gif);
			this.RemoveImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveDim, System.Drawing.Imaging.ImageFormat.Gif);
			this.RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAllDim, System.Drawing.Imaging.ImageFormat.Gif);
			
			this.EditButton.IsEnabled = false;
			this.DeleteButton.IsEnabled = false;
			this.DeleteAllButton.IsEnabled = false;
		}

		/// <summary>
		///  Initializes the dataset.
		/// </summary>
		private void InitilazeDataSet() {
			// Thirteen types are offered; a parameter whose type is not listed here gets no
			// display name in OnActivate.
			this._propTypes = new NameValueCollection();
			
			this._propTypes.Add(PropertyDefinitionType.DateTime.ToString(), Resource.PropTypeDateTime);
			this._propTypes.Add(PropertyDefinitionType.Decimal.ToString(), Resource.PropTypeDecimal);
			this._propTypes.Add(PropertyDefinitionType.File.ToString(), Resource.PropTypeFile);
			this._propTypes.Add(PropertyDefinitionType.Guid.ToString(), Resource.PropTypeGuid);
			this._propTypes.Add(PropertyDefinitionType.HyperLink.ToString(), Resource.PropTypeLink);
			this._propTypes.Add(PropertyDefinitionType.Image.ToString(), Resource.PropTypeImage);
			this._propTypes.Add(PropertyDefinitionType.Memo.ToString(), Resource.PropTypeMemo);
			this._propTypes.Add(PropertyDefinitionType.MultiValue.ToString(), Resource.PropTypeMultivalue);
			this._propTypes.Add(PropertyDefinitionType.Number.ToString(), Resource.PropTypeNumber);
			this._propTypes.Add(PropertyDefinitionType.Text.ToString(), Resource.PropTypeText);
			this._propTypes.Add(PropertyDefinitionType.YesNo.ToString(), Resource.PropTypeYesNo);
			this._propTypes.Add(PropertyDefinitionType.Date.ToString(), Resource.PropTypeDate);
			this._propTypes.Add(PropertyDefinitionType.Time.ToString(), Resource.PropTypeTime);
			
			this._table = new DataTable();
			
			// Columns are added without a type, so they hold strings; defaultValue is part of the
			// schema alongside the four filled columns.
			this._table.Columns.Add("systemname");
			this._table.Columns.Add("name");
			this._table.Columns.Add("description");
			this._table.Columns.Add("type");
			this._table.Columns.Add("defaultValue");
			
			this.listView1.DataContext = this._table;
		}

		/// <summary>
		///  Handles the SelectionChanged event on the listview.
		/// </summary>
		private void ListView_SelectionChanged(object sender, EventArgs e) {
			// Only enables Edit and Remove; they are disabled again by Delete_Parameter,
			// DeleteAll_Parameter and OnActivate.
			if (this.listView1.SelectedIndex > -1) {
				this.EditImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.Edit, System.Drawing.Imaging.ImageFormat.Gif);
				this.RemoveImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.Remove, System.Drawing.Imaging.ImageFormat.Gif);
				
				this.EditButton.IsEnabled = true;
				this.DeleteButton.IsEnabled = true;
			}
		}

		/// <summary>
		///  Handles the Double Click event on the listview.
		/// </summary>
		private void ListView1_DoubleClick(object sender, System.Windows.Input.MouseEventArgs e) {
			if (this.listView1.SelectedIndex > -1) {
				// The edit opens only when the double click lands on a Border, TextBlock or
				// CheckBox, excluding a Border painted with a LinearGradientBrush.
				if ((e.OriginalSource is Border) || (e.OriginalSource is TextBlock) || (e.OriginalSource is CheckBox)) {
					if (!((e.OriginalSource is Border) && (((Border)e.OriginalSource).Background is System.Windows.Media.LinearGradientBrush))) {
						this.Edit_Parameter(sender, e);
					}
				}
			}
		}

		/// <summary>
		///  Handles the KeyDown event on the listview (for the return and delete keys).
		/// </summary>
		private void Preview_KeyDown(object sender, KeyEventArgs e) {
			// Both handlers check for a selection themselves, so a key press with nothing selected
			// does nothing.
			if (e.Key == Key.Return) {
				this.Edit_Parameter(sender, e);
			}
			else if (e.Key == Key.Delete) {
				this.Delete_Parameter(sender, e);
			}
		}

		/// <summary>
		///  Edits a parameter in the datatable for the listview, and in the method.
		/// </summary>
		private void Edit_Parameter(object sender, EventArgs e) {
			if (this.listView1.SelectedIndex > -1) {
				// The editor is seeded from the selected row; the page's indexes and the table's
				// rows are assumed to line up.
				this._editParameter = new EditParameter(this._table.Rows[this.listView1.SelectedIndex]["name"].ToString());
				
				// The name field's K2Field is replaced by a single part holding the current
				// display name, then assigned back so the control picks up the change.
				K2Field temp = this._editParameter.NameText.K2Field;
				temp.Parts.Clear();
				temp.Parts.Add(this._table.Rows[this.listView1.SelectedIndex]["name"].ToString());
				this._editParameter.NameText.K2Field = temp;
				
				this._editParameter.DescriptionText.Text = this._table.Rows[this.listView1.SelectedIndex]["description"].ToString();
				this._editParameter.TypeCombo.SelectedValue = this._table.Rows[this.listView1.SelectedIndex]["type"].ToString();
				
				// PropName carries the system name, which stays fixed during an edit and is how
				// propertyWindow_OKClicked finds the row and the method parameter.
				this._editParameter.PropName = this._table.Rows[this.listView1.SelectedIndex]["systemname"].ToString();

				this._editParameter.TitleBarContent = Resource.ParameterEditHeading;
				
				this._propertyWindow = (ModalWindow)ModalWindow.ShowModalWindow(this.Wizard.Host.WindowHandle, this._editParameter, new Size(this._editParameter.Width, this._editParameter.Height), false);
				
				this._propertyWindow.CreateButtonArea(true);
				
				this._propertyWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(this.propertyWindow_OKClicked);
				this._propertyWindow.SetTitle(Resource.ParameterEditHeading);
				this._propertyWindow.ShowButton(ModalWindowButtonTypes.OK);
				this._propertyWindow.ShowButton(ModalWindowButtonTypes.Cancel);
				
				this._propertyWindow.Show();
				
				// The handler is detached and the window and editor released once Show returns, as
				// in Add_Parameter.
				this._propertyWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(this.propertyWindow_OKClicked);
				this._propertyWindow.Dispose();
				this._propertyWindow = null;
				
				this._editParameter.Dispose();
				this._editParameter = null;
			}
		}

		/// <summary>
		///  Processes the dialog results for parameter editing.
		/// </summary>
		private void propertyWindow_OKClicked(object sender, ModalWindowButtonClickEventArgs e) {
			if (this._editParameter.IsValid()) {
				// Finds the row by system name; single quotes are doubled to escape them inside
				// the DataTable filter expression, and the first match is used.
				DataRow[] table_rows = this._table.Select("systemname='" + this._editParameter.PropName.Replace("'", "''") + "'");

				// Uniqueness runs only on a changed name, because the method's own parameter still
				// holds the old display name and would otherwise clash with itself, turning
				// "Total" into "Total(1)".
				if (this._editParameter.HasNameChanged()) {
					table_rows[0]["name"] = this.CreateUniqueParamDispName(Common.ConcatFieldParts(this._editParameter.NameText.K2Field));
				}
				table_rows[0]["description"] = this._editParameter.DescriptionText.Text;
				table_rows[0]["type"] = this._editParameter.TypeCombo.SelectedValue;
				
				// The method parameter is looked up by system name and given the row's display
				// name, description and type, with the type mapped back through GetKeyFromValue.
				this._method.Parameters[this._editParameter.PropName].Metadata.DisplayName = table_rows[0]["name"].ToString();
				this._method.Parameters[this._editParameter.PropName].Metadata.Description = table_rows[0]["description"].ToString();
				this._method.Parameters[this._editParameter.PropName].Type = (PropertyDefinitionType)Enum.Parse(typeof(PropertyDefinitionType), this.GetKeyFromValue(table_rows[0]["type"].ToString()));
			}
			else {
				e.Cancelled = true;
			}
		}

		/// <summary>
		///  Deletes a parameter in the datatable for the listview, and in the method.
		/// </summary>
		private void Delete_Parameter(object sender, EventArgs e) {
			if (this.listView1.SelectedIndex > -1) {
				// The display name is shown in the confirmation message; the system name is used
				// for removal below.
				string temp = ((DataRowView)this.listView1.SelectedItem)["name"].ToString();
				
				if (ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Exclamation, Resource.WarningHead,
						String.Format(Resource.DeleteParamMessage, temp), new ModalWindowButtonTypes[2] { ModalWindowButtonTypes.OK, ModalWindowButtonTypes.Cancel }) == ModalWindowButtonTypes.OK) {
					// Mappings are cleared by system name before the parameter is removed, while
					// its name is still available.
					this.DeleteFromSO(((DataRowView)this.listView1.SelectedItem)["systemname"].ToString());
					// The same index removes from the method and the table, which depends on the
					// two staying in the same order.
					this._method.Parameters.RemoveAt(this.listView1.SelectedIndex);
					this._table.Rows.RemoveAt(this.listView1.SelectedIndex);
				}
			}

			// When nothing is selected afterwards, Edit and Remove are dimmed and Remove All
			// follows whether any rows are left.
			if (this.listView1.SelectedIndex == -1) {
				this.EditImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.EditDim, System.Drawing.Imaging.ImageFormat.Gif);
				this.RemoveImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveDim, System.Drawing.Imaging.ImageFormat.Gif);
				this.RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAllDim, System.Drawing.Imaging.ImageFormat.Gif);
				
				this.EditButton.IsEnabled = false;
				this.DeleteButton.IsEnabled = false;
				
				if (this._table.Rows.Count > 0) {
					this.RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAll, System.Drawing.Imaging.ImageFormat.Gif);
					this.DeleteAllButton.IsEnabled = true;
				}
				else {
					this.RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAllDim, System.Drawing.Imaging.ImageFormat.Gif);
					this.DeleteAllButton.IsEnabled = false;
				}
			}
		}

		/// <summary>
		/// Deletes all parameters.
		/// </summary>
		private void DeleteAll_Parameter(object sender, EventArgs e) {
			if (ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Exclamation, Resource.WarningHead,
					Resource.DeleteParamsMessage, new ModalWindowButtonTypes[2] { ModalWindowButtonTypes.OK, ModalWindowButtonTypes.Cancel }) == ModalWindowButtonTypes.OK) {
				// The table is cleared first; the method's parameters are still needed for their
				// names.
				this._table.Clear();
				
				// Each parameter's mappings are cleared by system name before the whole collection
				// is emptied.
				for (int count = 0; count < this._method.Parameters.Count; count++) {
					this.DeleteFromSO(this._method.Parameters[count].Name);
				}
				
				this._method.Parameters.Clear();
				
				this.EditImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.EditDim, System.Drawing.Imaging.ImageFormat.Gif);
				this.RemoveImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveDim, System.Drawing.Imaging.ImageFormat.Gif);
				this.RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAllDim, System.Drawing.Imaging.ImageFormat.Gif);
				
				this.EditButton.IsEnabled = false;
				this.DeleteButton.IsEnabled = false;
				this.DeleteAllButton.IsEnabled = false;
			}
		}

		/// <summary>
		///  Called by the wizard when this page is activated to allow the page to initialize itself based on the wizard's properties.
		/// </summary>
		/// <returns>true if the page was successfully activated, false if the page should deactivate again.</returns>
		protected override bool OnActivate() {
			// Covers a page built with a null method by falling back to the wizard's current
			// method.
			if (this._method == null) {
				this._method = ((SOMethodDefaultWizard)this.Wizard).SoMethod;
			}

			//If it is still null - we didn't supply a proper method.
			if (this._method == null) {
				// With no method at all, the wizard is moved to the page at index 1 and activation
				// still reports success.
				this.Wizard.CurrentPage = this.Wizard.Pages[1];
				return true;
			}

			// Cleared and refilled on each activation, so the list reflects the method's current
			// parameters without duplicating rows.
			this._table.Clear();
			
			for (int count = 0; count < this._method.Parameters.Count; count++) {
                SourceCode.SmartObjects.Authoring.SmartMethodParameterDefinition param = this._method.Parameters[count];
				
				var temp = this._table.NewRow();
				
                temp["systemname"] = param.Name;
                temp["name"] = param.Metadata.DisplayName;
                temp["description"] = param.Metadata.Description;
                // Converts the enum name to its display name; NameValueCollection returns null for
                // a key it does not hold.
                temp["type"] = this._propTypes[param.Type.ToString()];

				this._table.Rows.Add(temp);
			}
			
			// default to Edit and Remove disabled (items were cleared above)
			this.EditButton.IsEnabled = false;
			this.DeleteButton.IsEnabled = false;
			
			// check if we have items in the list
			if (this._table.Rows.Count > 0) {
				// Remove All mirrors the row count: active image and enabled when rows exist,
				// dimmed and disabled otherwise.
				this.RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAll, System.Drawing.Imaging.ImageFormat.Gif);
				this.DeleteAllButton.IsEnabled = true;
			}
			else {
				this.RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAllDim, System.Drawing.Imaging.ImageFormat.Gif);
				this.DeleteAllButton.IsEnabled = false;
			}
			
			return true;
		}

		#endregion Private Methods 
	}
}
