/*
 * Builds and coordinates the pages of a property wizard that links a workflow process to
 * SharePoint. It offers a choice of ASPX or InfoPath forms pages. InitializePages must run before
 * any other member that touches a page field. It creates every page, hides the forms-technology
 * pages and adds all pages to the wizard's Pages collection. It then enables or shows pages
 * depending on whether the wizard is new or already executed. Afterwards, GetNextPage, SwitchPages
 * and TogglePagesForWizardMode recompute which pages are enabled and visible. They work from the
 * shared WFIntegrationPropertyWizardDefinition, which the pages read and write.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Windows.Controls;

using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Events.MiniWizardPages;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process;
using SourceCode.Workflow.Wizards.AdvancedSettings;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Framework;
using SourceCode.Framework.Wizards;
using WorkflowIntegrationCommon = SourceCode.Workflow.Common.WorkflowIntegration;
using System.Collections.Generic;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.SharePoint.WebServices;

#pragma warning disable 1591 // Ignore "Missing XML Code Comments" for this file.
namespace SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process
{
	/// <summary>
	/// Manages and holds the pages that make up the WF-i-SP Wizard.
	/// </summary>
	class ProcessCommon
	{
		#region Member Declarations
		internal const string ResourceString = "SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process.Resource";
		/// <summary>
		/// Static, so one value is shared by every ProcessCommon instance and every wizard that
		/// uses this class.
		/// </summary>
		internal static bool ActionSelectionChanged;
		
		/// <summary>
		/// Created on first read of ResMngr; leave it null here so the lazy getter builds it.
		/// </summary>
		private ResManager _resMngr;
		
		private WFIntegrationPropertyWizardDefinition _propertyWizardDefinition;
		private WizardData _wizardData;
		private PropertyWizard _propertyWizard;
		/// <summary>
		/// Status passed in by the caller, kept apart from _propertyWizard.Wizard.Status. It is
		/// handed to the connection page and decides whether a default start option is added.
		/// </summary>
		private WizardStatus _status;
		
		private WelcomePage _welcomePage;	
		private ActionSelectionPage _actionSelectionPage;
		private ConnectionSettingsPage _connectionSettingsPage;	
		private WorkflowAssociationSettingsPage _workflowAssociationSettingsPage;
		private StartOptionsSelectionPage _startOptionsSelectionPage;
		private ProcessFinishRulePage _processFinishRulePage;		
		private MetaDataSettingsPage _metaDataSettingsPage;
		private ManageAdvancedSettings _manageAdvancedSetting;
		private SummaryPage _summaryPage;
		
		private IPProjectSystemSourcePage _ipProjectSystemSourcePage;
		
		//ASP.NET
		private ASPNETNetworkSettingsPage _aspnetNetworkSettingsPage;
		private ASPNETServerSettingsPage _aspnetServerSettingsPage;
		private DataSourceSelectionPage _aspnetDataSourceSelectionPage;
		private ASPNETSettingsPage _aspnetSettingsPage;
		private LayoutSelectionPage _aspnetLayoutSelectionPage;
		
		private StartActionPage _startActionPage;
		#endregion

		#region Initialize WizardPage Definition Objects
		/// <summary>
		/// Only stores references. No page exists until InitializePages runs, so page-backed
		/// properties dereference null fields before that.
		/// </summary>
		internal ProcessCommon(WFIntegrationPropertyWizardDefinition propertyWizardDefinition, WizardData wizardData, PropertyWizard propertyWizard, WizardStatus status)
		{
			_propertyWizardDefinition = propertyWizardDefinition;
			_wizardData = wizardData;
			_propertyWizard = propertyWizard;
			_status = status;
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Should the forms be generated?
		/// </summary>
		public bool GenerateForms
		{
			// Reads the checkbox's nullable IsChecked through .Value, which throws
			// InvalidOperationException if the checkbox is in its indeterminate (null) state.
			get { return _connectionSettingsPage.chkGenerateForms.IsChecked.Value; }
		}

		public bool ConfigureClientEvent
		{
			get { return _summaryPage.ConfigureClientEvent; }
		}

		public ManageAdvancedSettings ManageAdvancedSettingPage
		{
			get { return _manageAdvancedSetting; }
			set { _manageAdvancedSetting = value; }
		}

		public bool MustRunClientEvent
		{
			get { return _summaryPage.MustRunClientEvent; }
			set { _summaryPage.MustRunClientEvent = value; }
		}

		public bool MustConfigureProcessFinishRule
		{
			get { return _processFinishRulePage.MustConfigureProcessFinishRule; }
		}

		public PropertyWizard PropertyWizard
		{
			get { return _propertyWizard; }
			set { _propertyWizard = value; }
		}
		
		public ResManager ResMngr
		{
			get
			{
				// Lazy creation: the first caller builds the ResManager for ResourceString and
				// later callers reuse it.
				if (_resMngr == null)
				{
					_resMngr = new ResManager(ResourceString);
				}
				return _resMngr;
			}
		}

		public CultureInfo CI
		{
			// Read fresh on each call, so a change to the thread's UI culture shows up at once.
			get { return CultureInfo.CurrentUICulture; }
		}

		#endregion

		#region Page Enabling/Disabling/Showing/Hiding Methods

		private void DisablePage(IWizardPage wizardPage)
		{
		}

		/// <summary>
		/// Both enables and shows the advanced settings page; the other helpers each change only
		/// one of the two flags.
		/// </summary>
		public void EnableAdvancedPage()
		{
			this.EnablePage(this._manageAdvancedSetting.Page);
			this.ShowPage(this._manageAdvancedSetting.Page);
		}

		private void EnablePage(IWizardPage wizardPage)
		{
			wizardPage.Enabled = true;
		}

		private void HidePage(IWizardPage wizardPage)
		{
			wizardPage.Visible = false;
		}

		private void ShowPage(IWizardPage wizardPage)
		{
			wizardPage.Visible = true;
		}
		#endregion

		/// <summary>
		/// The order matters. Pages must exist before they can be hidden or added. They must be in
		/// the wizard before the enable passes run. The new and executed passes test different
		/// wizard states, and a null Wizard reaches only the executed pass.
		/// </summary>
		internal void InitializePages()
		{
			InstantiatePages();
			DisableAllPages();
			AddPagesToWizard();
			EnablePagesForNewWizard();
			EnablePagesForExecutedWizard();
		}

		#region Instantiate Pages
		private void InstantiatePages()
		{
			#region Base Pages
			// Standard Page
			_welcomePage = new WelcomePage(_propertyWizardDefinition);
			
			_actionSelectionPage = new ActionSelectionPage(this._propertyWizardDefinition);
			
			// describes how the WF-i wizard shoud be configured.
			_connectionSettingsPage = new ConnectionSettingsPage(_propertyWizardDefinition);
			// Gives the connection page a back reference so it can call this coordinator, for
			// example TogglePagesForWizardMode or SwitchPages.
			_connectionSettingsPage.ProcessCommon = this;
			_connectionSettingsPage.WizardStatus = _status;

			// Default destination page when submitting.
			_workflowAssociationSettingsPage = new WorkflowAssociationSettingsPage(_propertyWizardDefinition);
			
			_startOptionsSelectionPage = new StartOptionsSelectionPage(_propertyWizardDefinition);
			
			_processFinishRulePage = new ProcessFinishRulePage(_propertyWizardDefinition);

			// advanced settings page.
			this._manageAdvancedSetting = new ManageAdvancedSettings(GetAdvancedSettings(this._propertyWizardDefinition), this._propertyWizard);
			((System.Windows.FrameworkElement)this._manageAdvancedSetting.Page).Tag = "Required";
			this._manageAdvancedSetting.Page.PageHelpIndex = "04006"; // 04006 - Environment

			// summary page.
			_summaryPage = new SummaryPage(_propertyWizardDefinition);

			// initialize meta data page.
			_metaDataSettingsPage = new MetaDataSettingsPage(_propertyWizardDefinition, _wizardData);
			// The folio is edited on the start action page instead: its Folio is seeded from the
			// definition below and copied back in GetNextASPXPage.
			_metaDataSettingsPage.HideFolio = true;
			#endregion

			#region InfoPath
			_ipProjectSystemSourcePage = new IPProjectSystemSourcePage(_propertyWizardDefinition);
			#endregion

			#region ASPNET
			_aspnetNetworkSettingsPage = new ASPNETNetworkSettingsPage(_propertyWizardDefinition);

			_aspnetServerSettingsPage = new ASPNETServerSettingsPage(_propertyWizardDefinition);

			_aspnetDataSourceSelectionPage = new DataSourceSelectionPage(_propertyWizardDefinition);
			// The data source page shares the SmartObjects, DataFields and XmlFields collections
			// held on the definition's ASP.NET page-generation properties.
			_aspnetDataSourceSelectionPage.SmartObjects = _propertyWizardDefinition.ASPNETAssociationPageGenerationProperties.SmartObjects;
			_aspnetDataSourceSelectionPage.DataFields = _propertyWizardDefinition.ASPNETAssociationPageGenerationProperties.DataFields;
			_aspnetDataSourceSelectionPage.XmlFields = _propertyWizardDefinition.ASPNETAssociationPageGenerationProperties.XmlFields;
			_aspnetDataSourceSelectionPage.CurrentProcess = this._wizardData.CurrentProcess;
			_aspnetDataSourceSelectionPage.PageHelpIndex = "04009"; // 04009 - Choose Data
			// Resolves the header through ResMngr, which creates the resource manager on this
			// first use.
			_aspnetDataSourceSelectionPage.MenuTitle = this.GetResString("lblWizardHeader");

			_aspnetLayoutSelectionPage = new LayoutSelectionPage(_propertyWizardDefinition,
				_propertyWizardDefinition.ASPNETAssociationPageGenerationProperties.Layout);
			_aspnetLayoutSelectionPage.PageHelpIndex = "04010"; // 04010 - Form

			_aspnetSettingsPage = new ASPNETSettingsPage(_propertyWizardDefinition);
			#endregion

			// Runs after the page is constructed so the page gets site, list and content-type
			// values from the definition; GetNextPage repeats this when the metadata page is the
			// destination.
			InitializeMetaDataPage(_metaDataSettingsPage, _propertyWizard, _propertyWizardDefinition, _wizardData);

			#region Start Action
			_startActionPage = new StartActionPage(_propertyWizardDefinition);
			_startActionPage.GlobalCredentialCache = this._wizardData.GlobalCredentialCache;
			// Seeds the start action page's folio from the definition; GetNextASPXPage copies it
			// back, so edits made on this page reach the definition.
			_startActionPage.Folio = this._propertyWizardDefinition.Folio;
			#endregion
		}

		/// <summary>
		/// Disable all the created pages by default.
		/// </summary>
		private void DisableAllPages()
		{
			// Base Pages
			DisablePage(_welcomePage);
			DisablePage(_actionSelectionPage);
			DisablePage(_connectionSettingsPage);
			DisablePage(_workflowAssociationSettingsPage);
			DisablePage(_startOptionsSelectionPage);
			DisablePage(_processFinishRulePage);
			DisablePage(_metaDataSettingsPage);
			DisablePage(this._manageAdvancedSetting.Page);
			DisablePage(this._startActionPage);
			DisablePage(_summaryPage);

			DisableAllFormsPages();
		}
		
		/// <summary>
		/// Disables all the pages that make up each forms technology page set.
		/// </summary>
		private void DisableAllFormsPages()
		{
			// Resets every forms-technology page, plus the start action page, so that only one
			// source's pages can be re-shown afterwards by GetNextASPXPage or GetNextInfoPathPage.
			DisablePage(_ipProjectSystemSourcePage);
			DisablePage(_aspnetNetworkSettingsPage);
			DisablePage(_aspnetServerSettingsPage);
			DisablePage(_aspnetDataSourceSelectionPage);
			DisablePage(_aspnetLayoutSelectionPage);
			DisablePage(_aspnetSettingsPage);
			DisablePage(this._startActionPage);
			// Visibility is what the later switch statements restore, so hiding here is what stops
			// pages of a previously chosen source from lingering.
			HidePage(_ipProjectSystemSourcePage);
			HidePage(_aspnetNetworkSettingsPage);
			HidePage(_aspnetServerSettingsPage);
			HidePage(_aspnetDataSourceSelectionPage);
			HidePage(_aspnetLayoutSelectionPage);
			HidePage(_aspnetSettingsPage);
			HidePage(this._startActionPage);
		}
		#endregion

		#region Enable Pages

		private void EnablePagesForNewWizard()
		{
			// Runs only when a wizard object exists and is New. Only welcome, action selection and
			// summary are enabled. The middle pages are made visible but keep their current
			// Enabled value.
			if (_propertyWizard.Wizard != null && _propertyWizard.Wizard.Status ==	WizardStatus.New)
			{
				EnablePage(_welcomePage);
				EnablePage(_actionSelectionPage);

				// these pages should be displayed but will be set to disabled when actions that apply to them don't exist.
				// don't enable all for new wizard, specific enabling happens when an action is created. this is to prevent improper page navigation when initializing wizards
				ShowPage(_connectionSettingsPage);
				ShowPage(_workflowAssociationSettingsPage);
				ShowPage(_startOptionsSelectionPage);
				ShowPage(_processFinishRulePage);
				ShowPage(_metaDataSettingsPage);
				ShowPage(this._manageAdvancedSetting.Page);
				
				EnablePage(_summaryPage);
			}
		}

		private void EnablePagesForExecutedWizard()
		{
			// Applies when there is no wizard object or it has already executed. It enables the
			// full page path, including the forms page for the source already stored in the
			// definition.
			if (_propertyWizard.Wizard == null || _propertyWizard.Wizard.Status ==	WizardStatus.Executed)
			{
				EnablePage(_welcomePage);
				EnablePage(_actionSelectionPage);
				EnablePage(_connectionSettingsPage);

				// ASPXForms picks among network, ASP site and database sources; every other
				// technology is treated as InfoPath, where only InfoPathProject and Database
				// enable a page.
				if (_propertyWizardDefinition.FormsTechnology == WorkflowIntegrationCommon.FormsTechnologies.ASPXForms)
				{
					// ASPXForms
					if (_propertyWizardDefinition.AssociationForm.FormsSource == WorkflowIntegrationCommon.FormsSources.FromNetwork)
					{
						// Enable Network Based
						EnablePage(_aspnetNetworkSettingsPage);
					}
					else if (_propertyWizardDefinition.AssociationForm.FormsSource == WorkflowIntegrationCommon.FormsSources.ASPSite)
					{
						// Enable Server Based
						EnablePage(_aspnetServerSettingsPage);
					}
					else if (_propertyWizardDefinition.AssociationForm.FormsSource == WorkflowIntegrationCommon.FormsSources.Database)
					{
						EnablePage(_aspnetDataSourceSelectionPage);
					}
				}
				else
				{
					// InfoPath
					if (_propertyWizardDefinition.AssociationForm.FormsSource == WorkflowIntegrationCommon.FormsSources.InfoPathProject)
					{
						EnablePage(_ipProjectSystemSourcePage);
					}
					else if (_propertyWizardDefinition.AssociationForm.FormsSource == WorkflowIntegrationCommon.FormsSources.Database)
					{
						EnablePage(_aspnetDataSourceSelectionPage);
					}
				}
				
				EnablePage(_workflowAssociationSettingsPage);
				EnablePage(_startOptionsSelectionPage);
				EnablePage(_processFinishRulePage);
				EnablePage(_metaDataSettingsPage);
				EnablePage(this._manageAdvancedSetting.Page);
				EnablePage(_summaryPage);

				// check for new wizards, making sure to add at least one start-action.
				if (_status == WizardStatus.New && (!_propertyWizardDefinition.AllowStartOnItemCreated
					&& !_propertyWizardDefinition.AllowStartOnItemChanged && !_propertyWizardDefinition.AllowStartOnItemMajorCheckIn
					&& !_propertyWizardDefinition.AllowStartManually))
				{
					_propertyWizardDefinition.AllowStartOnItemCreated = true;
				}
			}
		}
		#endregion

		#region Add the pages to the Wizard
		private void AddPagesToWizard()
		{
			// Pages go into the Pages collection in this sequence. The InfoPath and ASP.NET forms
			// pages sit between association settings and start options, and start action and
			// advanced settings come just before the summary.
			_propertyWizard.Pages.Add(_welcomePage);
			_propertyWizard.Pages.Add(_actionSelectionPage);
			_propertyWizard.Pages.Add(_connectionSettingsPage);
			_propertyWizard.Pages.Add(_workflowAssociationSettingsPage);
			
			//InfoPath
			_propertyWizard.Pages.Add(_ipProjectSystemSourcePage);
			
			//ASPNET
			_propertyWizard.Pages.Add(_aspnetNetworkSettingsPage);
			_propertyWizard.Pages.Add(_aspnetServerSettingsPage);
			_propertyWizard.Pages.Add(_aspnetDataSourceSelectionPage);
			_propertyWizard.Pages.Add(_aspnetLayoutSelectionPage);
			_propertyWizard.Pages.Add(_aspnetSettingsPage);

			_propertyWizard.Pages.Add(_startOptionsSelectionPage);
			_propertyWizard.Pages.Add(_processFinishRulePage);
			_propertyWizard.Pages.Add(_metaDataSettingsPage);
			_propertyWizard.Pages.Add(this._startActionPage);
			_propertyWizard.Pages.Add(this._manageAdvancedSetting.Page);
			_propertyWizard.Pages.Add(_summaryPage);
		}
		#endregion

		/// <summary>
		/// Makes pages available on the way to destinationPage. For the connection or association
		/// settings page it only turns that page on and returns, skipping the forms refresh and the
		/// advanced-page toggle below. Every other destination first rebuilds the forms pages for
		/// the current technology and source.
		/// </summary>
		internal void GetNextPage(WizardPage destinationPage, WizardPage navigateToWizardPage)
		{
			if(destinationPage is ConnectionSettingsPage)
			{
				EnablePage(_connectionSettingsPage);
				return;
			}
			else if (destinationPage is WorkflowAssociationSettingsPage)
			{
				_workflowAssociationSettingsPage.Enabled = true;
				_workflowAssociationSettingsPage.Visible = true;
				return;
			}
			else
			{
				// Only ASPXForms and InfoPath are handled by name here; any other technology value
				// leaves the forms pages as they were. SwitchPages, by contrast, sends every
				// non-ASPX value to the InfoPath path.
				if (_propertyWizardDefinition.FormsTechnology == WorkflowIntegrationCommon.FormsTechnologies.ASPXForms)
				{
					GetNextASPXPage();
				}
				else if (_propertyWizardDefinition.FormsTechnology == WorkflowIntegrationCommon.FormsTechnologies.InfoPath)
				{
					GetNextInfoPathPage();
				}
			}

			// Start options and the finish rule page are turned on together, and only in standard
			// mode; in other modes they stay as TogglePagesForWizardMode left them.
			if (destinationPage is StartOptionsSelectionPage && _propertyWizard.WizardMode == WizardModes.StandardMode)
			{
				_startOptionsSelectionPage.Enabled = true;
				_startOptionsSelectionPage.Visible = true;
				_processFinishRulePage.Enabled = true;
				_processFinishRulePage.Visible = true;
			}

			if (destinationPage is MetaDataSettingsPage)
			{
				_metaDataSettingsPage.Enabled = true;
				_metaDataSettingsPage.Visible = true;
				// Re-initializes the page so it reflects site, list and content-type values the
				// user may have changed on earlier pages.
				this.InitializeMetaDataPage(_metaDataSettingsPage, _propertyWizard, _propertyWizardDefinition, _wizardData);
			}
			
			// Checked on every navigation that gets this far, so switching RunInAdvancedMode off
			// hides and disables the advanced page on the next step. Switching it on reloads its
			// data each time.
			if (_propertyWizardDefinition.RunInAdvancedMode == true)
			{
				this._manageAdvancedSetting.Page.Enabled = true;
				this._manageAdvancedSetting.Page.Visible = true;
				_manageAdvancedSetting.Page.LoadData();
			}
			else
			{
				this._manageAdvancedSetting.Page.Enabled = false;
				this._manageAdvancedSetting.Page.Visible = false;
			}

			if (destinationPage is SummaryPage)
			{
				_summaryPage.Enabled = true;
				_summaryPage.Visible = true;
			}
		}



		#region Initialize the necessary ASPX pages
		/// <summary>
		/// Hides all forms pages first, then reopens only the set for the association form's
		/// source. Example: source Database turns on the data source and layout pages, while
		/// FromNetwork turns on only the network settings page.
		/// </summary>
		internal void GetNextASPXPage()
		{
			DisableAllFormsPages();

			// store the necessary meta data
			_propertyWizardDefinition.MetaData = _metaDataSettingsPage.MetaData;
			_propertyWizardDefinition.Folio = this._startActionPage.Folio;

			// Smart objects are used only when the definition's FormsSource is Database; this
			// reads the definition-level FormsSource, not AssociationForm.FormsSource as the
			// switch below does.
			_aspnetDataSourceSelectionPage.UseSmartObjects = (_propertyWizardDefinition.FormsSource == WorkflowIntegrationCommon.FormsSources.Database);

			switch (_propertyWizardDefinition.AssociationForm.FormsSource)
			{
				case WorkflowIntegrationCommon.FormsSources.None:
					// With no forms source, the start action page is the page made available in
					// place of any forms page.
					this._startActionPage.Enabled = true;
					this._startActionPage.Visible = true;
					break;
				case WorkflowIntegrationCommon.FormsSources.FromNetwork:
					_aspnetNetworkSettingsPage.Enabled = true;
					_aspnetNetworkSettingsPage.Visible = true;
					break;
				// An ASP site source needs the server settings page.
				case WorkflowIntegrationCommon.FormsSources.ASPSite:
					_aspnetServerSettingsPage.Enabled = true;
					_aspnetServerSettingsPage.Visible = true;
					break;
				// This source leaves every forms page hidden and disabled after the reset above.
				case WorkflowIntegrationCommon.FormsSources.InfoPathProject:
					break;
				case WorkflowIntegrationCommon.FormsSources.Database:
					_aspnetDataSourceSelectionPage.Enabled = true;
					_aspnetDataSourceSelectionPage.Visible = true;
					_aspnetLayoutSelectionPage.Enabled = true;
					_aspnetLayoutSelectionPage.Visible = true;
					break;
			}
		}
		#endregion

		#region Initialize the necessary InfoPath pages
		/// <summary>
		/// Same reset-then-reopen pattern as GetNextASPXPage for InfoPath. InfoPathProject shows
		/// the project source page and Database shows only the data source page. Any other source
		/// leaves all forms pages hidden.
		/// </summary>
		internal void GetNextInfoPathPage()
		{
			this.DisableAllFormsPages();
			switch (_propertyWizardDefinition.AssociationForm.FormsSource)
			{
				case WorkflowIntegrationCommon.FormsSources.InfoPathProject:
					 _ipProjectSystemSourcePage.Enabled = true;
					_ipProjectSystemSourcePage.Visible = true;
					break;
				case WorkflowIntegrationCommon.FormsSources.Database:
					_aspnetDataSourceSelectionPage.Enabled = true;
					_aspnetDataSourceSelectionPage.Visible = true;
					break;
			}
		}
		#endregion

		#region Initialize the Meta Data Page
		/// <summary>
		/// Copies site URL, design-time values, associated list and content type, and wizard data
		/// from the definition onto the page. IsDocumentLibrary is true only when the associated
		/// list's type is DocumentLibrary.
		/// </summary>
		internal void InitializeMetaDataPage(MetaDataSettingsPage metaDataSettingsPage, PropertyWizard propertyWizard, WFIntegrationPropertyWizardDefinition propertyWizardDefinition, WizardData wizardData)
		{
			try
			{
				metaDataSettingsPage.PropertyWizard = propertyWizard;
				metaDataSettingsPage.SiteURL = propertyWizardDefinition.SiteURL;
				metaDataSettingsPage.DesignTimeSiteURL = propertyWizardDefinition.DesignTimeValues.DesignTimeSiteURL;
				metaDataSettingsPage.DesignTimeList = propertyWizardDefinition.DesignTimeValues.DesignTimeList;
				metaDataSettingsPage.DesignTimeContentType = propertyWizardDefinition.DesignTimeValues.DesignTimeContentType;
				metaDataSettingsPage.List = propertyWizardDefinition.AssociatedList.Title;
				metaDataSettingsPage.ContentType = propertyWizardDefinition.AssociatedContentType.Name;
				metaDataSettingsPage.IsDocumentLibrary = (propertyWizardDefinition.AssociatedList.Type == K2SPBaseType.DocumentLibrary);
				metaDataSettingsPage.WizardData = wizardData;
				// 04007 - Metadata
				metaDataSettingsPage.PageHelpIndex = "04007";

				if (metaDataSettingsPage.MetaData == null)
				{
					metaDataSettingsPage.MetaData = new K2Field(propertyWizardDefinition);
					metaDataSettingsPage.MetaData = propertyWizardDefinition.MetaData;
				}
			}
			catch
			{
			}
		}
		#endregion

		#region Get Advanced Settings

		/// <summary>
		/// The purpose of this function is to return a dictionary object to be used by the FrameworkAdvancedSettingsPage.
		/// </summary>
		/// <param name="Definition"></param>
		/// <returns></returns>
		public static Dictionary<Type, K2Field> GetAdvancedSettings(WFIntegrationPropertyWizardDefinition Definition)
		{
			// Keyed by the field type the advanced settings page expects. The two keys differ, so
			// Add never meets a duplicate here. The values are the definition's server and
			// management server fields themselves.
			Dictionary<Type, K2Field> settings = new Dictionary<Type, K2Field>();

			settings.Add(typeof(WorkflowServerField), Definition.K2ServerName);
			settings.Add(typeof(WorkflowManagementServerField), Definition.K2ManagementServerName);

			return settings;
		}

		#endregion
		
		/// <summary>
		/// Changes only visibility, never Enabled, and then lets the connection page adjust its own
		/// controls for the same mode.
		/// </summary>
		internal void TogglePagesForWizardMode()
		{
			if (_propertyWizard.WizardMode == WizardModes.StandardMode)
			{
				ShowPage(_startOptionsSelectionPage);
				ShowPage(_processFinishRulePage);
				ShowPage(this._manageAdvancedSetting.Page);
			}
			else
			{
				HidePage(_startOptionsSelectionPage);
				HidePage(_processFinishRulePage);
				HidePage(this._manageAdvancedSetting.Page);
			}

			_connectionSettingsPage.ToggleControlsForWizardMode();
		}

		/// <summary>
		/// Loads data from wizard definition into pages.
		/// </summary>
		internal void LoadAllPagesData()
		{
			// Loads eight pages. Welcome, metadata, layout, ASP.NET settings, InfoPath source,
			// start action, advanced and summary pages are not reloaded here.
			_actionSelectionPage.LoadData();
			_connectionSettingsPage.LoadData();
			_workflowAssociationSettingsPage.LoadData();
			_aspnetDataSourceSelectionPage.LoadData();
			_aspnetNetworkSettingsPage.LoadData();
			_aspnetServerSettingsPage.LoadData();
			_startOptionsSelectionPage.LoadData();
			_processFinishRulePage.LoadData();
		}
		
		/// <summary>
		/// Rebuilds the forms pages without navigating. Any technology other than ASPXForms takes
		/// the InfoPath path.
		/// </summary>
		public void SwitchPages()
		{
			if (_propertyWizardDefinition.FormsTechnology == WorkflowIntegrationCommon.FormsTechnologies.ASPXForms)
			{
				GetNextASPXPage();
			}
			else
			{
				GetNextInfoPathPage();
			}
		}

		private string GetResString(string field)
		{
			return ResMngr.GetString(field);
		}

		internal void UpdateMetadata(K2Field Metadata)
		{
			// Stores the result of Clone<K2Field>() on the metadata page rather than the instance
			// passed in.
			_metaDataSettingsPage.MetaData = Metadata.Clone<K2Field>();
		}

	}
}
#pragma warning restore 1591
