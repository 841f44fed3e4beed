using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Xsl;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.InfoPath;
using SourceCode.Workflow.Wizards.InfoPath.Resources;
using SourceCode.Workflow.Wizards.SharePoint;
using SourceCode.Workflow.WizardFramework;
using System.Windows.Controls.Primitives;
using System.Net;

namespace SourceCode.Workflow.Wizards.InfoPath
{
	/// <summary>
	/// Class to select form template(s) from infopath process settings wizard
	/// </summary>
	public partial class StartWorkflowPage : WizardPage
	{
		private bool _isInitialized = false;
		private FormTemplateItem _formTemplate = null;
		private readonly CredentialCache _credentials;
		private string _view = string.Empty;
		/// <summary>
		/// Set once the folio box has been entered with a valid form template, and cleared when
		/// either combo box gets focus, so the template name is checked again after the user goes
		/// back to change it.
		/// </summary>
		private bool _hasFolioObjectBrowserContext = false; // update basic order to select form-template before wf-folio

		/// <summary>
		/// Initializes a new instance of the <see cref="StartWorkflowPage"/> class.
		/// </summary>
		/// <param name="dataObject">The data object.</param>
		public StartWorkflowPage(PersistableContainerObject dataObject, CredentialCache credentials)
			: base(dataObject)
		{
			if (credentials == null)
			{
				throw new ArgumentNullException("credentials");
			}
			_credentials = credentials;
			this.InitializeComponent();
		}

		/// <summary>
		/// Gets the current info path data object.
		/// </summary>
		/// <value>The current info path data object.</value>
		private InfoPathProcessPropertyWizardDefinition IpProcessSettings
		{
			get { return this.DataObject as InfoPathProcessPropertyWizardDefinition; }
		}

		#region --< Overrides >--
		/// <summary>
		/// Called when [initialized].
		/// </summary>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			this.Enabled = true;
			this.PageHelpIndex = "02007";
			_isInitialized = true;

			Common.InitializeResources(this);

			cbiDoNotUseFormStart.Content = Resource.cbiDoNotUseFormStart;
			cbiNoViews.Content = Resource.cbiNoViews;
		}

		/// <summary>
		/// Called when [activate].
		/// </summary>
		/// <returns>True if succeeded.</returns>
		protected override bool OnActivate()
		{
			try
			{
				this.InitializeK2TextboxControls();
				// Saving straight after loading writes the loaded or default selection back to the
				// settings, so they match the controls even if the user changes nothing.
				this.LoadData(); this.SaveData();
				return true;
			}
			catch (Exception ex)
			{
				Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Called when [deactivate].
		/// </summary>
		/// <returns>True if succeeded.</returns>
		protected override bool OnDeactivate()
		{
			try
			{
				this.SaveData();
				return true;
			}
			catch (Exception ex)
			{
				Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Called when [validate].
		/// </summary>
		/// <returns>True if succeeded.</returns>
		protected override bool OnValidate()
		{
			try
			{
				bool isValid = this.ValidatePage();
				if (isValid)
				{
					this.SaveData();
				}
				return isValid;
			}
			catch (Exception ex)
			{
				Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Both the text box setup and loading need the plugin context, so they run again once it
		/// is set.
		/// </summary>
		protected override void OnSetPluginContext()
		{
			base.OnSetPluginContext();
			this.InitializeK2TextboxControls();
			this.LoadData();
		}

		#endregion

		/// <summary>
		/// Handles the wizard page loaded.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void WizardPage_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				this.LoadData();
				cboFormTemplate.Focus();
			}
			catch (Exception ex)
			{
				Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
			}
		}

		/// <summary>
		/// Handles the objectform templates combo box selection changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
		private void cboFormTemplates_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				// Ignores changes raised while the combo box is filled before initialization, and
				// changes that only remove a selection.
				if (!_isInitialized || e.AddedItems.Count <= 0) return;

				this.ToggleControlEnability();

				if (cbiDoNotUseFormStart.IsSelected)
				{
					_formTemplate = null;
					_view = string.Empty;
					// Clearing the template also clears the folio parts, because those parts may
					// point at the old template's fields.
					Common.PopulateViews(_formTemplate, cboStartView, _view, false);
					txtWorkflowFolio.K2Field.Parts.Clear();
					return;
				}
				else
				{
					// The item Tag holds the key into FormTemplates; templates without credentials
					// get the page's credentials so their views can be read.
					_formTemplate = IpProcessSettings.FormTemplates[((ComboBoxItem)e.AddedItems[0]).Tag.ToString()];
					if (_formTemplate != null && _formTemplate.Credentials == null)
					{
						_formTemplate.Credentials = _credentials;
					}
				}
			}
			catch (Exception ex)
			{
				Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
			}

			// Reached after a successful template change, or after an error in the first block; a
			// view failure is shown on the combo box instead of in a message box.
			try
			{
				Common.PopulateViews(_formTemplate, cboStartView, _view, true);
			}
			catch (Exception ex)
			{
				this.ShowK2Error(cboFormTemplate, ex.Message);
			}
		}

		/// <summary>
		/// Handles the K2TextBox dynamic context menu control.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void txtWorkflowFolio_GotFocus(object sender, RoutedEventArgs e)
		{
			try
			{
				// update basic order to select form-template before wf-folio
				if (_hasFolioObjectBrowserContext)
				{
					return;
				}

				// update basic order to select form-template before wf-folio
				var isValid = Common.ValidateFormTemplateName(this, this.cboFormTemplate);
				if (!isValid)
				{
					return;
				}

				_hasFolioObjectBrowserContext = true;
			}
			catch (Exception ex)
			{
				Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
			}
		}

		/// <summary>
		/// Handles the objectform templates selection changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void ResetObjectBrowserContext(object sender, RoutedEventArgs e)
		{
			try
			{
				if (!_hasFolioObjectBrowserContext)
				{
					return;
				}

				// update basic order to select form-template before wf-folio
				_hasFolioObjectBrowserContext = false;
			}
			catch (Exception ex)
			{
				Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
			}
		}

		/// <summary>
		/// Initializes the K2 textbox controls.
		/// </summary>
		private void InitializeK2TextboxControls()
		{
			Type[] filter = new Type[] { typeof(ValueTypePart), typeof(XmlFieldPart) };

			this.txtWorkflowFolio.AllowUserInput = true;
			this.txtWorkflowFolio.SingleField = false;
			this.txtWorkflowFolio.FieldPartFilter = filter;
			this.txtWorkflowFolio.K2Field = new K2Field(this.IpProcessSettings);
			((UIElement)this.txtWorkflowFolio).GotFocus += new RoutedEventHandler(txtWorkflowFolio_GotFocus);
			this.txtWorkflowFolio.ContextBrowserButton = this.btnWorkflowFolioContextBrowser;
			SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(this.txtWorkflowFolio, this.Wizard);
		}

		/// <summary>
		/// Loads the data.
		/// </summary>
		private void LoadData()
		{
			this.txtWorkflowFolio.ParentWindowHandle = this.Wizard.Host.WindowHandle;

			this._formTemplate = this.IpProcessSettings.StartFormTemplate;
			this._view = this.IpProcessSettings.StartView;
			if (this._formTemplate != null)
			{
				// The stored folio is used only when a start template exists; otherwise the empty
				// field from InitializeK2TextboxControls stays.
				this.txtWorkflowFolio.K2Field = this.IpProcessSettings.FolioField;
			}

			this.LoadFormTemplatesAndViews();
			this.ToggleControlEnability();
		}

		/// <summary>
		/// Saves the data.
		/// </summary>
		private void SaveData()
		{
			if (cbiDoNotUseFormStart.IsSelected)
			{
				IpProcessSettings.StartFormTemplate = null;
				IpProcessSettings.StartView = string.Empty;
				IpProcessSettings.FolioField = new K2Field();
			}
			else
			{
				IpProcessSettings.StartFormTemplate = _formTemplate;
				// _formTemplate must not be null when a real template is selected; the template's
				// default view is kept in step with the start view.
				IpProcessSettings.StartFormTemplate.DefaultView = cboStartView.Text;
				IpProcessSettings.StartView = cboStartView.Text;
				this._view = IpProcessSettings.StartView;
				IpProcessSettings.FolioField = this.txtWorkflowFolio.K2Field;
			}
		}

		/// <summary>
		/// Loads the form templates and views.
		/// </summary>
		private void LoadFormTemplatesAndViews()
		{
			if (_formTemplate == null)
			{
				// With no template the combo box selects index 0, the "do not use form start"
				// item.
				Common.PopulateFormTemplates(IpProcessSettings.FormTemplates, cboFormTemplate, 1, 0, false);
			}
			else
			{
				Common.PopulateFormTemplates(IpProcessSettings.FormTemplates, cboFormTemplate, 1, _formTemplate, false);
			}
			Common.PopulateViews(_formTemplate, cboStartView, IpProcessSettings.StartView, false);
		}

		/// <summary>
		/// Toggles the control enability.
		/// </summary>
		private void ToggleControlEnability()
		{
			((UIElement)this.txtWorkflowFolio).IsEnabled = this.cboStartView.IsEnabled = this.btnWorkflowFolioContextBrowser.IsEnabled = !this.cbiDoNotUseFormStart.IsSelected;
		}

		/// <summary>
		/// Validates the page.
		/// </summary>
		/// <returns></returns>
		private bool ValidatePage()
		{
			if (!this.Visible)
			{
				return true;
			}
			if (this.cbiDoNotUseFormStart.IsSelected)
			{
				return true;
			}

			// Validates the selected form template name and ensures we have valid link or a local file name
			var isValid = Common.ValidateFormTemplateName(this, this.cboFormTemplate);
			if (!isValid)
			{
				return false;
			}

			// Force the form template to initialize the XSN file, if it has not already been initialized,
			// and then get the available views for the form template.
			if (!this._formTemplate.HasOpenXsn)
			{
				try
				{
					this._formTemplate.InitializeXsn(true);
					Common.PopulateViews(this._formTemplate, this.cboStartView, this._view, false);
				}
				catch (Exception ex)
				{
					this.ShowK2Error(this.cboFormTemplate, ex.Message);
					return false;
				}
				finally
				{
					this._formTemplate.CloseXsn();
				}

			}

			// Check if a view was selected.
			isValid = Common.ValidateViewName(this, this.cboStartView);
			if (!isValid)
			{
				return false;
			}

			// Check if the folio field contains any invalid type of parts.
			// Currently we only accept ValueTypePart and XmlFieldPart parts.
			var invalidPartFound = false;
			// Typed or dropped parts may not pass the filter, so each part is checked here as
			// well; one invalid part fails the page.
			foreach (var part in this.txtWorkflowFolio.K2Field.Parts)
			{
				if ((part is ValueTypePart) == false && (part is XmlFieldPart) == false)
				{
					invalidPartFound = true;
				}
			}

			if (invalidPartFound)
			{
				this.ShowK2Error(this.txtWorkflowFolio, Resource.errorInvalidParts);
				return false;
			}

			return true;
		}
	}
}
