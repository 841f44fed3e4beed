using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.OleDb;
using System.Resources;

using SourceCode.Framework;
using SourceCode.Framework.Events;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework.UniqueKeyControl;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Design.SharePoint.Search;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Common.SharePoint;
using SourceCode.Workflow.Common.SharePoint.Search;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using System.Diagnostics;

namespace SourceCode.Workflow.Wizards.SharePoint.Search.Pages
{
	/// <summary>
	/// This class is used to seppcify the constraints of the search 
	/// </summary>
	public partial class FilterPage : WizardPage
	{
		#region Fields

		// Internal enum for controlling Value Widget state
		private enum InternalState
		{
			DTP,
			DropDown,
			K2Txt
		}

		// Internal state used for control the value widget
		private InternalState state = InternalState.K2Txt;

		private SPMetaDataFilter _spMetaDataFilter;
		private SPMetaDataFilterCollection _spMetaDataFilterCollection;
		private ResManager _resMngr;
		private IWizardHostService _host;
		private System.Net.CredentialCache _credentials = null;
		private PropertyWizard _wizard = null;
		private SearchWizardDefinition _wizardDefinition = null;
		private Browser.DialogWindow _browserDialog = null;
		private Hashtable _htOperator = new Hashtable();
		private Hashtable _htFieldType = new Hashtable();
		private bool _editMode = false;


		#endregion

		#region Properties

		// Private properties
		private SearchEventItem EventItem
		{
			get { return base.DataObject as SearchEventItem; }
		}

		/// <summary>
		/// Define if in Edit or Startup mode
		/// </summary>
		public bool EditMode
		{
			get { return _editMode; }
			set { _editMode = value; }
		}

		///<summary>
		///Gets the reference to the Resource Manager module responsible for handling resources for current object.
		///</summary>
		public ResManager ResMngr
		{
			get
			{
				if (_resMngr == null)
					_resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources.Resources");
				return _resMngr;
			}
		}
		#endregion

		#region Constructors

		/// <summary>
		/// This is the Constructor required to launch this wizard
		/// </summary>
		/// <param name="searchEventItem">The data object to be passed to the wizard</param>
		/// <param name="spMetaDataFilter">The filter edited on this page</param>
		/// <param name="spMetaDataFilterCollection">The collection the filter belongs to</param>
		/// <param name="wizardHost">The wizard host</param>
		/// <param name="credentials">The credentials used to reach the site</param>
		/// <param name="wizard">The owning wizard</param>
		/// <param name="wizardDefinition">The wizard definition</param>
		public FilterPage(SearchEventItem searchEventItem, ref SPMetaDataFilter spMetaDataFilter, ref SPMetaDataFilterCollection spMetaDataFilterCollection, IWizardHostService wizardHost, System.Net.CredentialCache credentials, PropertyWizard wizard, SearchWizardDefinition wizardDefinition)
			: base(searchEventItem)
		{
			if (EventItem.ActionType == ActionType.Search)
				base.PageHelpIndex = "19005";
			else
				base.PageHelpIndex = "19015";

			_spMetaDataFilter = spMetaDataFilter;
			_spMetaDataFilterCollection = spMetaDataFilterCollection;
			_host = wizardHost;
			_credentials = credentials;
			_wizard = wizard;
			_wizardDefinition = wizardDefinition;
            
			InitializeComponent();
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Data is written back to the filter only after validation passes, so a rejected page
		/// leaves the filter unchanged.
		/// </summary>
		protected override bool OnValidate()
		{
			if (ValidatePage())
			{
				SaveData();
				return true;
			}

			return false;
		}

		///<summary>Initialize the page.</summary>
		///<param name="e">Contains the event data.</param>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			InitializeResources();
			// Both tables map localized display names back to enum names and must be filled before
			// LoadData and SaveData look names up in them.
			InitializeEnumTable(_htOperator, typeof(Operators), ResMngr, "labelOperator");
			InitializeEnumTable(_htFieldType, typeof(SourceCode.SharePoint.WebServices.SPFieldType), ResMngr, "labelColumnType");
			InitializeControls();
			LoadData();
		}

		///<summary>Handles this page getting activated.</summary>
		///<returns>true if the page is 'allowed' to be activated else false.</returns>
		protected override bool OnActivate()
		{
			SetContextButtons();
			return true;
		}

		/// <summary>
		/// Dispose
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
                if (_resMngr != null)
                    _resMngr.Dispose();
                if (_browserDialog != null)
                {
                    _browserDialog.Dispose();
                    _browserDialog = null;
                }
                if (this.txtField != null)
                {
                    this.txtField.Dispose();
                    this.txtField = null;
                }
                if (this.txtValue != null)
                {
                    this.txtValue.AddingFieldPart -= new AddingPartHandler(txtValueDate_AddingFieldPart);
                    this.txtValue.Dispose();
                    this.txtValue = null;
                }
                if (this.cmbValue != null)
                {
                    this.cmbValue.Dispose();
                    this.cmbValue = null;
                }
			}

			// Set class level resources to null
			_resMngr = null;
			_spMetaDataFilter = null;
			_credentials = null;
			_wizard = null;
			_wizardDefinition = null;
			_host = null;
			base.Dispose(disposing);
		}
		#endregion

		/// <summary>
		/// Validate textbox user input
		/// </summary>
		private bool ValidatePage()
		{
			bool isValid = true;
			if (EventItem.ActionType == ActionType.Search)
			{
				// The search page picks columns from a combo, so the column is checked by
				// selection instead of by the hidden field textbox.
				if (cmbField.SelectedItem == null || cmbField.SelectedItem.ToString().Trim() == string.Empty)
				{
					base.ShowK2Error(cmbField, SPSharedResources.errorEmptyField.Replace("{0}", txbField.Text));
					isValid = false;
				}
				// The value textbox is checked only while visible; the yes/no combo always has a
				// selection.
				if (txtValue.Visibility == Visibility.Visible && K2TextboxIsEmpty(txtValue, txbValue))
					isValid = false;
			}
			else
			{
				if (txtValue.Visibility == Visibility.Visible && K2TextboxIsEmpty(txtValue, txbValue))
				{
					base.ShowK2Error(txtValue, SPSharedResources.errorEmptyField.Replace("{0}", txbValue.Text));
					isValid = false;
				}
				if (K2TextboxIsEmpty(txtField, txbField))
					isValid = false;
			}
			// For Date Time filters, if value part is typed in directly, need to validate compatability of date format
			if (state == InternalState.DTP && SourceCode.Workflow.Wizards.Validation.StandardValidation.IsValuePartTypeField(txtValue.K2Field))
			{
				DateTime result;
				if (!DateTime.TryParse(((K2FieldPart)txtValue.K2Field).DesignTimeValue, out result))
				{
					base.ShowK2Error(txtValue, SPSharedResources.errorInvalidDateFormat);
					isValid = false;
				}
			}

			return isValid;
		}


		/// <summary>
		/// Populate the Value combo with Yes and No items
		/// </summary>
		private void PopulateValueCombo()
		{
			// Populate Yes No Combo;
			cmbValue.AddField(new K2Field(new ValueTypePart(SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources.Resources.labelValueYes)));
			cmbValue.AddField(new K2Field(new ValueTypePart(SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources.Resources.labelValueNo)));
		}

		/// <summary>
		/// Get the SPSite K2 Field from the queryWizard
		/// </summary>
		private K2Field GetSPSite()
		{
			using (SharePointValidation spValidation = new SharePointValidation(_credentials))
				return spValidation.GetSharePointSite(EventItem.SiteUrl, _wizardDefinition.DesignTimeSiteURL);
		}

		/// <summary>
		/// Get the Design time value of the sharepoint list
		/// </summary>
		private string GetSPListDesignTimeValue()
		{
			using (SharePointValidation spValidation = new SharePointValidation(_credentials))
				return ((K2FieldPart)spValidation.GetSharePointList(EventItem.SharePointList, _wizardDefinition.DesignTimeListName)).DesignTimeValue;
		}

		/// <summary>
		/// Get the Design time value of the content type
		/// </summary>
		private string GetSPContentTypeDesignTimeValue()
		{
			return (string)cmbContentType.SelectedItem;
		}
		#region Private Methods
		/// <summary>
		/// Initializes the wizard resources.
		/// </summary>
		private void InitializeResources()
		{
			ResMngr.InitializeResources(this);
		}

		/// <summary>
		/// Initialize the page controls
		/// </summary>
		private void InitializeControls()
		{
			// The Value textbox and Field Textbox are set to required in case they are default/context values
			txtValue.IsRequired = true;
			txtField.IsRequired = true;

			this.txtField.ContextBrowserButton = this.btnCtxField;
			this.txtValue.ContextBrowserButton = this.btnCtxValue;
			this.cmbValue.ContextBrowserButton = this.btnCtxCmbValue;

			if (EventItem.ActionType == ActionType.Search)
			{
				// Rows 0, 4 and 5 hold the content type and column type selectors; only the one
				// that applies to the action type is kept visible.
				this.grdMain.RowDefinitions[0].Height = new GridLength(GridLength.Auto.Value, GridUnitType.Auto);
				this.grdMain.RowDefinitions[4].Height = new GridLength(0, GridUnitType.Pixel);
				this.grdMain.RowDefinitions[5].Height = new GridLength(0, GridUnitType.Pixel);
				this.txtField.Visibility = System.Windows.Visibility.Hidden;
				this.btnCtxField.Visibility = System.Windows.Visibility.Hidden;
				this.cmbFieldType.Visibility = System.Windows.Visibility.Hidden;
				this.cmbField.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				// The non-search page has no site list to read, so the content type row is
				// collapsed and the column is typed or picked from context instead.
				this.grdMain.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Pixel);
				this.grdMain.RowDefinitions[6].Height = new GridLength(GridLength.Auto.Value, GridUnitType.Auto);
				this.txtField.Visibility = System.Windows.Visibility.Visible;
				this.btnCtxField.Visibility = System.Windows.Visibility.Visible;
				this.cmbFieldType.Visibility = System.Windows.Visibility.Visible;
				this.cmbField.Visibility = System.Windows.Visibility.Hidden;
			}
		}

		/// <summary>
		/// Set the context buttons to be available/unavailble.
		/// </summary>
		private void SetContextButtons()
		{
			Type[] filter = SourceCode.Workflow.Wizards.SharePoint.Common.FieldFilters.Other;
			SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(this.txtField, _wizard);
			SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties(this.txtField, true);
			SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(this.txtValue, _wizard);
			SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties(this.txtValue, true);
			this.cmbValue.PluginContext = _wizard.Host.ServiceProvider;
		}

		/// <summary>
		/// Load the page from the object
		/// </summary>
		private void LoadData()
		{
			PopulateComboSorted(cmbOperator, typeof(Operators), ResMngr, "labelOperator");
			cmbOperator.SelectedValue = GetEnumDisplayName(typeof(Operators), _spMetaDataFilter.Operator, ResMngr, "labelOperator");
			PopulateValueCombo();

			// Set up the control if this is a search or a landing page
			if (EventItem.ActionType == ActionType.Search)
			{
				// Order matters: content types must be loaded before one is selected, the
				// selection decides which columns are loaded, and the column decides the value
				// widget.
				PopulateContentType();
				SelectContentType();
				PopulateMetaData();
				SelectFieldType();
				SetupValueField();
			}
			else
			{
				this.txtField.K2Field = _spMetaDataFilter.Field;
				PopulateCombo(cmbFieldType, typeof(SourceCode.SharePoint.WebServices.SPFieldType), ResMngr, "labelColumnType");
				// A filter without a stored column type defaults to the first column type in the
				// combo.
				if (_spMetaDataFilter.FieldType != String.Empty && _spMetaDataFilter.FieldType != null)
				{
					// The stored FieldType must be an SPFieldType name; any other text makes
					// Enum.Parse throw.
					cmbFieldType.SelectedValue = GetEnumDisplayName(typeof(SourceCode.SharePoint.WebServices.SPFieldType), (Enum)Enum.Parse(typeof(SourceCode.SharePoint.WebServices.SPFieldType), _spMetaDataFilter.FieldType), ResMngr, "labelColumnType");
				}
				else
					cmbFieldType.SelectedIndex = 0;

				SetupValueFieldType();
				this.txtValue.K2Field = _spMetaDataFilter.Value;
				// SetupValueFieldType rebuilt the operator list, clearing the earlier selection,
				// so the saved operator is selected again.
				cmbOperator.SelectedValue = GetEnumDisplayName(typeof(Operators), _spMetaDataFilter.Operator, ResMngr, "labelOperator");
			}

			// The branches below overwrite whatever the action-type branch put into the value
			// widget, so the stored value is always shown in the form that matches the current
			// widget state.
			if (this.state == InternalState.DTP)
			{
				//  If value part is typed in directly into the textbox, need to convert from DateTime type to string type manually
				if (SourceCode.Workflow.Wizards.Validation.StandardValidation.IsValuePartTypeField(_spMetaDataFilter.Value))
				{
					// A typed date is stored in sortable form (see SaveData) and is reparsed here
					// into the local display form so it reads naturally in the textbox; a stored
					// value that does not parse as a date throws here.
					K2Field newK2Field = new K2Field(_spMetaDataFilter.Value.Parent);
					newK2Field.Parts.Add(new ValueTypePart(DateTime.Parse(((K2FieldPart)_spMetaDataFilter.Value).DesignTimeValue).ToString()));
					this.txtValue.K2Field = newK2Field;
				}
				else
					this.txtValue.K2Field = _spMetaDataFilter.Value;
			}
			else if (this.state == InternalState.DropDown)
			{
				// Boolean values are stored as "1" or "0"; any other value part selects No, and a
				// value made of context fields falls back to the first item, which is Yes because
				// PopulateValueCombo adds Yes first.
				if (_spMetaDataFilter.Value.Parts.Count > 0 && _spMetaDataFilter.Value.Parts[0] is ValueTypePart)
				{
					if (((K2FieldPart)_spMetaDataFilter.Value).DesignTimeValue == "1")
						SetSelectedItem(cmbValue, SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources.Resources.labelValueYes);
					else
						SetSelectedItem(cmbValue, SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources.Resources.labelValueNo);
				}
				else
					cmbValue.SelectedIndex = 0;
			}
			else
				this.txtValue.K2Field = _spMetaDataFilter.Value;
		}

		/// <summary>
		/// Select Content Type in the content type combo
		/// </summary>
		private void SelectContentType()
		{
			// An empty stored content type, or one no longer offered by the list, falls back to
			// the show-all entry, so a renamed or removed content type loads all columns instead
			// of leaving the combo empty.
			if (((K2FieldPart)(_spMetaDataFilter.ContentType)).DesignTimeValue != string.Empty && cmbContentType.Items.Contains(((K2FieldPart)(_spMetaDataFilter.ContentType)).DesignTimeValue))
				cmbContentType.SelectedItem = ((K2FieldPart)(_spMetaDataFilter.ContentType)).DesignTimeValue;
			else
				cmbContentType.SelectedItem = SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources.Resources.labelShowAllFields;
		}

		/// <summary>
		/// Sets the selected item in a combo.
		/// </summary>
		private void SetSelectedItem(K2ComboBox cmb, string valueToSelect)
		{
			// Items are compared by design-time value, so the text passed in must match the value
			// text exactly, including case.
			for (int i = 0; i < cmb.Items.Count; i++)
			{
				if (cmb.FieldItems[i].DesignTimeValue.Equals(valueToSelect))
				{
					cmb.SelectedIndex = i;
					break;
				}
			}
		}

		/// <summary>
		/// Set up the Value field type combo
		/// </summary>
		private void SetupValueFieldType()
		{
			// _htFieldType maps the localized display name back to the SPFieldType name; the combo
			// must have a selection, or the lookup returns null and Parse throws.
			SourceCode.SharePoint.WebServices.SPFieldType rtnFieldType = (SourceCode.SharePoint.WebServices.SPFieldType)Enum.Parse(typeof(SourceCode.SharePoint.WebServices.SPFieldType), ((string)_htFieldType[(string)cmbFieldType.SelectedItem]));
			if (rtnFieldType == SourceCode.SharePoint.WebServices.SPFieldType.DateTime)
			{
				// Unlike the search path, a DateTime column type here leaves the state as K2Txt,
				// so the date reparse and validation keyed on DTP do not run for it.
				state = InternalState.K2Txt; // Switch to K2 textbox
				this.cmbValue.Visibility = System.Windows.Visibility.Hidden;
				this.btnCtxCmbValue.Visibility = System.Windows.Visibility.Hidden;
				this.txtValue.Visibility = System.Windows.Visibility.Visible;
				this.btnCtxValue.Visibility = System.Windows.Visibility.Visible;
				this.grdContext.Visibility = System.Windows.Visibility.Visible;
				// Restricts context fields that can be dropped into the value to date and number
				// types while a date column is chosen; the other branches detach the handler.
				this.txtValue.AddingFieldPart -= new AddingPartHandler(txtValueDate_AddingFieldPart);
				this.txtValue.AddingFieldPart += new AddingPartHandler(txtValueDate_AddingFieldPart);
				PopulateComboSorted(cmbOperator, typeof(DateTypeOperators), ResMngr, "labelOperator");
			}
			else if (rtnFieldType == SourceCode.SharePoint.WebServices.SPFieldType.Boolean)
			{
				state = InternalState.DropDown;
				this.cmbValue.Visibility = System.Windows.Visibility.Visible;
				this.btnCtxCmbValue.Visibility = System.Windows.Visibility.Visible;
				this.txtValue.Visibility = System.Windows.Visibility.Hidden;
				this.btnCtxValue.Visibility = System.Windows.Visibility.Hidden;
				this.grdContext.Visibility = Visibility.Hidden;
				this.txtValue.AddingFieldPart -= new AddingPartHandler(txtValueDate_AddingFieldPart);
				PopulateComboSorted(cmbOperator, typeof(Operators), ResMngr, "labelOperator");
			}
			else
			{
				state = InternalState.K2Txt;
				this.cmbValue.Visibility = System.Windows.Visibility.Hidden;
				this.btnCtxCmbValue.Visibility = System.Windows.Visibility.Hidden;
				this.txtValue.Visibility = System.Windows.Visibility.Visible;
				this.btnCtxValue.Visibility = System.Windows.Visibility.Visible;
				this.grdContext.Visibility = System.Windows.Visibility.Visible;
				this.txtValue.AddingFieldPart -= new AddingPartHandler(txtValueDate_AddingFieldPart);
				PopulateComboSorted(cmbOperator, typeof(Operators), ResMngr, "labelOperator");
			}
		}


		private void SetupValueField()
		{
			// The operator is captured before the operator combo is rebuilt, so the user's choice
			// survives a field change whenever the new operator list still contains it.
			object rtnOpSelectedValue = cmbOperator.SelectedValue;

			// With no columns loaded, the state and operator list keep their previous setup.
			if (cmbField.Items.Count != 0)
			{
				string fieldType = ((QueryFields)cmbField.SelectedItem).FieldType;
				switch (fieldType)
				{
					case "DateTime":
					case "PublishingScheduleEndDateFieldType":
					case "PublishingScheduleStartDateFieldType":
						state = InternalState.DTP;
						this.cmbValue.Visibility = System.Windows.Visibility.Hidden;
						this.btnCtxCmbValue.Visibility = System.Windows.Visibility.Hidden;
						this.txtValue.Visibility = System.Windows.Visibility.Visible;
						this.btnCtxValue.Visibility = System.Windows.Visibility.Visible;
						this.grdContext.Visibility = System.Windows.Visibility.Visible;
						this.txtValue.AddingFieldPart -= new AddingPartHandler(txtValueDate_AddingFieldPart);
						this.txtValue.AddingFieldPart += new AddingPartHandler(txtValueDate_AddingFieldPart);
						PopulateComboSorted(cmbOperator, typeof(DateTypeOperators), ResMngr, "labelOperator");
						break;
					case "Boolean":
						state = InternalState.DropDown;
						this.cmbValue.Visibility = System.Windows.Visibility.Visible;
						this.btnCtxCmbValue.Visibility = System.Windows.Visibility.Visible;
						this.txtValue.Visibility = System.Windows.Visibility.Hidden;
						this.grdContext.Visibility = System.Windows.Visibility.Hidden;
						this.btnCtxValue.Visibility = System.Windows.Visibility.Hidden;
						this.txtValue.AddingFieldPart -= new AddingPartHandler(txtValueDate_AddingFieldPart);
						PopulateComboSorted(cmbOperator, typeof(Operators), ResMngr, "labelOperator");
						break;
					default:
						state = InternalState.K2Txt;
						this.cmbValue.Visibility = System.Windows.Visibility.Hidden;
						this.btnCtxCmbValue.Visibility = System.Windows.Visibility.Hidden;
						this.txtValue.Visibility = System.Windows.Visibility.Visible;
						this.btnCtxValue.Visibility = System.Windows.Visibility.Visible;
						this.grdContext.Visibility = System.Windows.Visibility.Visible;
						this.txtValue.AddingFieldPart -= new AddingPartHandler(txtValueDate_AddingFieldPart);
						PopulateComboSorted(cmbOperator, typeof(Operators), ResMngr, "labelOperator");
						break;
				}
				// Falls back to the first operator when the previous one is not in the new list,
				// for example an operator absent from DateTypeOperators after switching to a date
				// column.
				TryAssignSelectedValue(cmbOperator, rtnOpSelectedValue);
			}
		}

		private void TryAssignSelectedValue(ComboBox comboBox, object selectedValue)
		{
			comboBox.SelectedValue = selectedValue;
			if (comboBox.SelectedIndex == -1 && comboBox.Items.Count > 0)
				comboBox.SelectedIndex = 0;
		}

		/// <summary>
		/// Populate a combo box from an enumerator
		/// </summary>
		/// <param name="comboBox">The combo box to fill</param>
		/// <param name="enumerator">The enum type</param>
		private void PopulateCombo(ComboBox comboBox, Type enumerator)
		{
			foreach (string enumField in Enum.GetNames(enumerator))
			{
				comboBox.Items.Add(enumField);
			}
		}

		/// <summary>
		/// Populate a combo box from an enumerator and sort the items.
		/// The resource key needs to have the Enum as such Property + Value + Enum
		/// </summary>
		/// <param name="comboBox">The combo box to fill</param>
		/// <param name="enumerator">The enum type</param>
		private void PopulateComboSorted(ComboBox comboBox, Type enumerator, ResManager tempResMngr, string prefix)
		{
			// The combo is cleared first because it is rebuilt each time the column or column type
			// changes.
			if (comboBox.Items.Count > 0)
				comboBox.Items.Clear();
			ArrayList sortedItems = new ArrayList();
			foreach (string enumField in Enum.GetNames(enumerator))
			{
				// Enum members with no resource string are left out, so they can never be chosen
				// on this page.
				string displayName = tempResMngr.GetString(prefix + enumField + "Enum");
				if (displayName != null)
					sortedItems.Add(displayName);
			}
			// Items are sorted by localized display name, so their order follows the display
			// language rather than enum order.
			sortedItems.Sort();
			foreach (string displayName in sortedItems)
				comboBox.Items.Add(displayName);
		}

		/// <summary>
		/// Populate a combo box from an enumerator. The resource key needs to have the Enum as such Property + Value + Enum
		/// </summary>
		/// <param name="comboBox">The combo box to fill</param>
		/// <param name="enumerator">The enum type</param>
		private void PopulateCombo(ComboBox comboBox, Type enumerator, ResManager tempResMngr, string prefix)
		{
			foreach (string enumField in Enum.GetNames(enumerator))
			{
				string displayName = tempResMngr.GetString(prefix + enumField + "Enum");
				if (displayName != null)
					comboBox.Items.Add(displayName);
			}
		}

		/// <summary>
		/// Get the display name for the enumerator. The resource key needs to have the Enum as such Property + Value + Enum
		/// </summary>
		private string GetEnumDisplayName(Type enumType, Enum enumObject, ResManager tempResMngr, string prefix)
		{
			// The resource key is prefix, enum name, then "Enum"; for example the prefix
			// "labelOperator" with a member named Equals looks up "labelOperatorEqualsEnum".
			return tempResMngr.GetString(prefix + Enum.GetName(enumType, enumObject) + "Enum");
		}

		/// <summary>
		/// Map each display name to its Enum Value. The resource key needs to have the Enum as such Property + Value + Enum
		/// </summary>
		private void InitializeEnumTable(Hashtable enumTable, Type enumType, ResManager tempResMngr, string prefix)
		{
			foreach (string enumField in Enum.GetNames(enumType))
			{
				string displayName = tempResMngr.GetString(prefix + enumField + "Enum");
				if (displayName != null)
					enumTable.Add(displayName, enumField);
			}
		}

		/// <summary>
		/// Populate the metadata dropdown
		/// </summary>
		private void PopulateMetaData(bool GotContentType)
		{
			// Clearing the columns raises a selection change, which resets the value widget before
			// the new columns load.
			cmbField.Items.Clear();

			SourceCode.SharePoint.WebServices.K2SPField[] spFields = null;
			//Get the MetaData

			if (GotContentType)
			{
				using (Lists spLists = new Lists(((K2FieldPart)GetSPSite()).DesignTimeValue))
					spFields = spLists.GetListFieldsByContentType(GetSPListDesignTimeValue(), GetSPContentTypeDesignTimeValue(), true, _credentials);
			}
			else
			{
                Lists spLists = new Lists(((K2FieldPart)GetSPSite()).DesignTimeValue);
				spFields = spLists.GetListFields(GetSPListDesignTimeValue(), true, EventItem.ListIsDocumentLibrary, _credentials);
			}
			List<QueryFields> fields = new List<QueryFields>();
			foreach (SourceCode.SharePoint.WebServices.K2SPField spField in spFields)
			{
				QueryFields queryField = new QueryFields();
				queryField.Title = spField.Title;
				queryField.FieldType = spField.Type;
				queryField.InternalName = spField.InternalName;
				fields.Add(queryField);
			}
			// Columns are sorted by title, and null entries are placed first.
			fields.Sort(new Comparison<QueryFields>(CompareCollectionByDisplayName));
			foreach (QueryFields queryField in fields)
			{
				cmbField.Items.Add(queryField);
			}
			// Selecting the first column raises cmbField_SelectionChanged, which sets up the value
			// widget for that column.
			if (cmbField.Items.Count != 0)
				cmbField.SelectedIndex = 0;
		}

		/// <summary>
		/// Populate the content type dropdown
		/// </summary>
		private void PopulateContentType()
		{
			ContentTypes spContentTypes = null;

			try
			{
				// The show-all entry is added first, so it is always at index 0 and always
				// available as the fallback choice.
				cmbContentType.Items.Add(SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources.Resources.labelShowAllFields);
				spContentTypes = new ContentTypes(((K2FieldPart)GetSPSite()).DesignTimeValue);
				SourceCode.SharePoint.WebServices.K2SPContentType[] k2SPContentTypes = spContentTypes.GetContentTypesForList(GetSPListDesignTimeValue(), true, false, false, _credentials);

				foreach (SourceCode.SharePoint.WebServices.K2SPContentType k2SPContentType in k2SPContentTypes)
				{
					// Content types whose parent list is an external list are not offered.
					if (k2SPContentType.ParentList.BaseTemplate != SourceCode.SharePoint.WebServices.K2SPListTemplateType.ExternalList)
					{
						cmbContentType.Items.Add(k2SPContentType.Name);
					}
				}
			}
			finally
			{
				if (spContentTypes != null)
					spContentTypes.Dispose();
			}
		}
		private int CompareCollectionByDisplayName(QueryFields obj1, QueryFields obj2)
		{
			if (obj1 == null)
			{
				if (obj2 == null)
					return 0;
				else
					return -1;
			}
			else
			{
				if (obj2 == null)
					return 1;
				else
					return string.Compare(obj1.Title, obj2.Title);
			}
		}

		/// <summary>
		/// Populate the metadata drop down with custom meta data
		/// </summary>
		private void PopulateMetaData()
		{
			// Treats no selection the same as the show-all entry.
			if (cmbContentType.SelectedItem == null || (string)cmbContentType.SelectedItem == SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources.Resources.labelShowAllFields)
				PopulateMetaData(false);
			else
				PopulateMetaData(true);
		}

		/// <summary>
		/// Save the page to the object
		/// </summary>
		private void SaveData()
		{
			// The operator combo shows localized names; _htOperator maps them back to enum names,
			// so a display name missing from the resources cannot be saved.
			_spMetaDataFilter.Operator = (Operators)Enum.Parse(typeof(Operators), ((string)_htOperator[cmbOperator.Text]));

			if (EventItem.ActionType == ActionType.Search)
			{
				// Parts are replaced rather than the fields reassigned, so the filter keeps its
				// own field objects.
				_spMetaDataFilter.Field.Parts.Clear();
				_spMetaDataFilter.Field.Parts.Add(new ValueTypePart(((QueryFields)cmbField.SelectedValue).Title));

				QueryFields queryField = (QueryFields)cmbField.SelectedItem;

				_spMetaDataFilter.FieldType = queryField.FieldType;

				_spMetaDataFilter.InternalName.Parts.Clear();
				_spMetaDataFilter.InternalName.Parts.Add(new ValueTypePart(queryField.InternalName));

				_spMetaDataFilter.ContentType.Parts.Clear();
				_spMetaDataFilter.ContentType.Parts.Add(new ValueTypePart((string)cmbContentType.SelectedItem));
			}
			else
			{
				// The field is stored both as the column name and, as a clone, as the internal
				// name, so later edits to one do not change the other.
				_spMetaDataFilter.Field = this.txtField.K2Field;
				_spMetaDataFilter.InternalName = this.txtField.K2Field.Clone<SourceCode.Workflow.Authoring.K2Field>();
				_spMetaDataFilter.FieldType = (string)_htFieldType[cmbFieldType.Text];
			}

			if (this.state == InternalState.DTP)
			{
				if (SourceCode.Workflow.Wizards.Validation.StandardValidation.IsValuePartTypeField(txtValue.K2Field))
				{
					_spMetaDataFilter.Value.Parts.Clear();
					// Typed dates are saved in sortable "s" form, for example 2010-03-05T14:30:00,
					// independent of the designer's culture; ValidatePage has already checked that
					// the text parses, so Parse does not throw here.
					_spMetaDataFilter.Value.Parts.Add(new ValueTypePart(DateTime.Parse(((K2FieldPart)txtValue.K2Field).DesignTimeValue).ToString("s")));
				}
				else
				{
					_spMetaDataFilter.Value = this.txtValue.K2Field;
				}
			}
			else if (this.state == InternalState.DropDown)
			{
				// The yes/no choice is saved as "1" or "0", the encoding LoadData expects when
				// reading it back.
				_spMetaDataFilter.Value.Parts.Clear();
				if (cmbValue.DesignTimeValue == SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources.Resources.labelValueYes)
					_spMetaDataFilter.Value.Parts.Add(new ValueTypePart("1"));
				else
					_spMetaDataFilter.Value.Parts.Add(new ValueTypePart("0"));
			}
			else
				_spMetaDataFilter.Value = this.txtValue.K2Field;
		}

		/// <summary>
		/// Select the corresponding field type in the combo box
		/// </summary>
		private void SelectFieldType()
		{
			// Columns are matched by title, so a column renamed on the site is not found and the
			// first column selected earlier stays selected.
			if (((K2FieldPart)(_spMetaDataFilter.Field)).DesignTimeValue != string.Empty)
			{
				for (int i = 0; i < cmbField.Items.Count; i++)
				{
					if (((QueryFields)cmbField.Items[i]).Title == ((K2FieldPart)(_spMetaDataFilter.Field)).DesignTimeValue)
					{
						cmbField.SelectedIndex = i;

						return;
					}
				}
			}
			else
			{
				if (cmbField.Items.Count >= 1)
					cmbField.SelectedIndex = 0;
			}
		}

		#endregion

		#region Event Handlers

		#region Context Button only Events

		/// <summary>
		/// Event handler for the combo box selection change.
		/// </summary>
		/// <param name="sender">The object raised this event.</param>
		/// <param name="e">The event data.</param>
		private void cmbContentType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			PopulateMetaData();
		}

		#endregion

		#region K2txts

		/// <summary>
		/// Restrict the data fields that can be added to the value widget if in Date Mode
		/// </summary>
		private bool txtValueDate_AddingFieldPart(object sender, K2FieldPart part)
		{
			if (part is DataFieldPart)
			{
				DataFieldPart dataFieldPart = (DataFieldPart)part;
				// Number fields are accepted as well as DateTime fields.
				if (dataFieldPart.Type == DataTypes.DateTime || dataFieldPart.Type == DataTypes.Number)
					return true;
				else
					return false;
			}
			return true;
		}

		/// <summary>
		/// Set up the value widget when the field type is changed
		/// </summary>
		/// <param name="sender">The object raised this event.</param>
		/// <param name="e">The event data.</param>
		private void cmbFieldType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Changing the column type clears the value, because a value entered for the old type
			// may not suit the new one.
			this.SetupValueFieldType();
			this.cmbValue.SelectedIndex = 0;
			this.txtValue.K2Field.Parts.Clear();
		}

		/// <summary>
		/// Set up the value widget when the field is changed
		/// </summary>
		/// <param name="sender">The object raised this event.</param>
		/// <param name="e">The event data.</param>
		private void cmbField_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Changing the column resets the yes/no choice to Yes and clears any typed value.
			this.SetupValueField();
			this.cmbValue.SelectedIndex = 0;
			this.txtValue.K2Field.Parts.Clear();
		}

		/// <summary>
		/// Check if the textbox is empty and show an error if it is
		/// </summary>
		/// <param name="k2Textbox">The textbox to check</param>
		/// <param name="textBlock">The label of the textbox</param>
		private bool K2TextboxIsEmpty(K2TextBox k2Textbox, TextBlock textBlock)
		{
			bool errorExists = false;
			errorExists = SourceCode.Workflow.Wizards.Validation.StandardValidation.IsEmpty(k2Textbox);

			if (errorExists)
				base.ShowK2Error(k2Textbox, SPSharedResources.errorEmptyField.Replace("{0}", textBlock.Text));
			return errorExists;
		}
		#endregion

		#region Popup Events

		/// <summary>
		/// Select an item from the popup
		/// </summary>
		/// <param name="sender">The object raised this event.</param>
		/// <param name="e">The event data.</param>
		private void browserDialog_OkClicked(object sender, EventArgs e)
		{
			// The handler is detached first, so each dialog's OK is handled at most once.
			_browserDialog.OKClicked -= new EventHandler(browserDialog_OkClicked);
			PopulateMetaData();
		}
		#endregion

		#endregion
	}
}
