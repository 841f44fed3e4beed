/*
 * Lets the user pick the SharePoint site, list, folder or list item whose permissions a
 * user-management workflow event acts on, and checks that choice. On activation the page sets its
 * help index, wires the four K2 text boxes to context services, sets its title text, binds the
 * boxes to the event's SharePointPeopleAndGroupsItem fields, and shows only the rows needed for
 * the item type. The browse buttons validate the site (and the list for folders) before opening a
 * DialogWindow, and MyOK records what kind of list came back. OnValidate checks the fields for the
 * item type; for a site it also fetches a K2SPWeb through a web service to decide whether the role
 * settings apply. Save copies the box fields back to the item, both on deactivation and after
 * validation passes, while the validation helpers update WizardDefinition's site and list fields
 * only when their dialogs return ID_OK.
 */
using System;
using System.Net;
using System.Globalization;
using System.Resources;
using System.Windows;
using System.Windows.Input;
using SourceCode.Design;
using SourceCode.Framework;
using SourceCode.HostClientAPI;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.Authentication;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.Lists;
using SourceCode.Workflow.Design.SharePoint.PeopleAndGroups;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Authentication;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.WizardFramework.PeopleSearch;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.WorkflowDesigner;
using Microsoft.Win32;
using System.Windows.Controls;

namespace SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Pages
{
	/// <summary>
	/// Interaction logic for PermissionSource.xaml
	/// </summary>
	public partial class PermissionSource : WizardPage
	{
		#region Fields (18)

		/// <summary>
		/// Set by MyOK when the browser returns a list: true for a document library base type,
		/// false for a generic list.
		/// </summary>
		private bool _bIsList;
		/// <summary>
		/// Set to true by MyOK once the browser has returned a document library or generic list;
		/// other base types leave it unchanged.
		/// </summary>
		private bool _bIsListFromBrowser;
		private IModalWindow _modalWindow;
		/// <summary>
		/// Role settings whose Enabled, Visible and Visibility OnValidate switches for a site item
		/// under ManagePermissions; disposed and cleared in Dispose.
		/// </summary>
		private SPRoleSettings _spRoleSettings;
		private IWizardHostService _wizardHostService;
		/// <summary>
		/// Site description filled by GetSharePointSiteProperties; it stays at its previous value
		/// when the site is invalid or the user cancels the credential prompt, and OnValidate reads
		/// its parent id and unique-role flags.
		/// </summary>
		private K2SPWeb _k2SPWeb;
		private ResManager _resourceManager;
		/// <summary>
		/// Created on first use by the SharePointValidation property.
		/// </summary>
		private SharePointValidation _sharePointValidation;
		/// <summary>
		/// A reference to the SP Object of the event
		/// </summary>
		private SharePointPeopleAndGroupsItem _sharePointPeopleAndGroupsItem;
		/// <summary>
		/// A reference to the DialogWindow of the K2-SharePoint search
		/// </summary>
		private DialogWindow _sharePointBrowserWindow;

		#endregion Fields

		#region Constructors (1)

		/// <summary>
		/// Standard constructor.
		/// </summary>
		/// <param name="obj"></param>
		public PermissionSource(PersistableContainerObject obj) : base(obj)
		{
			InitializeComponent();
			// The handler is removed again in Dispose.
			Loaded += new RoutedEventHandler(PermissionSource_Loaded);
		}

		#endregion Constructors

		#region Properties (10)

		/// <summary>
		/// Get the Event Kepair Item that is passed in from the  designer..
		/// </summary>
		UserManagementEventItem EventItem
		{
			// If DataObject is not a UserManagementEvent, the as-cast gives null and reading
			// EventItem throws a NullReferenceException.
			get { return (DataObject as SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.UserManagementEvent).EventItem; }
		}

		/// <summary>
		/// Gets or sets the wizard host.
		/// </summary>
		/// <value>The wizard host.</value>
		public IWizardHostService WizardHost
		{
			get { return _wizardHostService; }
			set { _wizardHostService = value; }
		}

		public UserManagementWizardDefinition WizardDefinition
		{
			// Gives null when the event's wizard definition is not a
			// UserManagementWizardDefinition, and throws when DataObject is not a
			// UserManagementEvent.
			get { return ((DataObject as SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.UserManagementEvent).WizardDefinition as UserManagementWizardDefinition); }
		}

		public SharePointPeopleAndGroupsItem SharePointPeopleAndGroupsItem
		{
			get { return this._sharePointPeopleAndGroupsItem; }
			set { this._sharePointPeopleAndGroupsItem = value; }
		}

		public SPRoleSettings SPRoleSettings
		{
			get { return _spRoleSettings; }
			set { _spRoleSettings = value; }
		}

		/// <summary>
		/// Provides validation specialized for SharePoint.
		/// Created on the fly, if WizardHost is set and _sharePointValidation is null
		/// </summary>
		public SharePointValidation SharePointValidation
		{
			get
			{
				// Creation waits until WizardHost is set; before that the getter returns whatever
				// was last assigned, which starts as null. The event item and its credential cache
				// are passed in once, at creation.
				if (WizardHost != null && _sharePointValidation == null)
				{
					_sharePointValidation = new SharePointValidation(WizardHost, EventItem, EventItem.CredentialCache);
				}
				return _sharePointValidation;
			}
			set { _sharePointValidation = value; }
		}

		/// <summary>
		/// Extension of ResourceManager to facilitate the loading of strings from assigned
		/// resource files.
		/// </summary>
		public ResManager ResourceManager
		{
			get
			{
				// Created on first access with a fixed resource base name; Dispose disposes it and
				// clears the field, so a later access builds a new one.
				if (_resourceManager == null)
					_resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Common.Resources.Resource");
				return _resourceManager;
			}
		}

		/// <summary>
		/// Gives access to the current culture information.
		/// </summary>
		public CultureInfo CultureInfo { get { return CultureInfo.CurrentUICulture; } }

		#endregion Properties

		#region Methods (22)

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
		}

		/// <summary>
		/// Called when [activate].
		/// </summary>
		protected override bool OnActivate()
		{
			// Each activation runs InitializePage and then LoadData, so the boxes are rebound to
			// the item's current fields every time the page is shown.
			if (Wizard == null)
			{
				InitializePage();
				LoadData();
			}
			else
			{
				InitializePage();
				LoadData();
			}
			return base.OnActivate();
		}

		/// <summary>
		/// Called when [deactivate].
		/// </summary>
		protected override bool OnDeactivate()
		{
			// Writes the box fields back to the item before the base deactivation runs.
			Save();
			return base.OnDeactivate();
		}

		/// <summary>
		/// Called when [validate].
		/// </summary>
		/// <returns></returns>
		protected override bool OnValidate()
		{

			// Holds the site result so that the list, folder and list item checks still run and
			// mark their own fields when the site fails.
			bool bisValidSite = false;

			// With no item, the per-type checks are skipped and the method goes on to Save.
			if (SharePointPeopleAndGroupsItem != null)
			{
				// The All item type has no case here, so it passes with no field checks.
				switch (SharePointPeopleAndGroupsItem.SharePointItemType)
				{
					case SharePointPeopleAndGroupsItem.eSharePointItemType.Web:
						// EvaluateSharePointSite may rewrite WizardDefinition.SharePointSite
						// through its dialog; GetSharePointSiteProperties then validates the site
						// once more and fetches _k2SPWeb from it.
						if (!EvaluateSharePointSite())
						{
							return false;
						}
						GetSharePointSiteProperties();
						// A ParentWebId of Guid.Empty marks a top-level site; for
						// ResetRoleInheritance both a missing web and a top-level web are rejected
						// with the invalid-site error on the site box.
						if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.ResetRoleInheritance)
						{
							//Site Reset Inheritance, only proceed if a Child Site is chosen (not the TopLevel Site)
							if (_k2SPWeb == null)
							{
								ShowK2Error(K2TxTSharePointSite, SourceCode.Workflow.Design.SharePoint.Lists.SPSharedResources.errorInvalidSite);
								return false;
							}
							else if (_k2SPWeb.ParentWebId == Guid.Empty)
							{
								ShowK2Error(K2TxTSharePointSite, SourceCode.Workflow.Design.SharePoint.Lists.SPSharedResources.errorInvalidSite);
								return false;
							}
						}
						else
						{
							//Manage Permissions, show the option to select children sites too
							if (_k2SPWeb == null)
							{
								ShowK2Error(K2TxTSharePointSite, SourceCode.Workflow.Design.SharePoint.Lists.SPSharedResources.errorInvalidSite);
								return false;
							}

							// For example, a child site with unique role assignments or unique
							// role definitions hides the role settings, a child that inherits both
							// shows them, and a top-level site always hides them.
							if (_k2SPWeb.ParentWebId != Guid.Empty)
							{
								//Is a Child site for sure

								//if this is a Child site only show the Role settings if the Roles are not unique
								if (_k2SPWeb.HasUniqueRoleAssignments || _k2SPWeb.HasUniqueRoleDefinitions)
								{
									this.SPRoleSettings.Enabled = false;
									this.SPRoleSettings.Visible = false;
									this.SPRoleSettings.Visibility = Visibility.Hidden;
								}
								else
								{
									this.SPRoleSettings.Enabled = true;
									this.SPRoleSettings.Visible = true;
									this.SPRoleSettings.Visibility = Visibility.Visible;
								}

							}
							else
							{
								//This is a Top level site, do not allow Unique Roles
								this.SPRoleSettings.Enabled = false;
								this.SPRoleSettings.Visible = false;
								this.SPRoleSettings.Visibility = Visibility.Hidden;
							}

						}
						break;
					case SharePointPeopleAndGroupsItem.eSharePointItemType.List:
						bisValidSite = EvaluateSharePointSite();
						// EvaluateSharePointList is the left operand of the OR, so it runs even
						// when the site failed, and both boxes can show their errors at once.
						if (!EvaluateSharePointList() || !bisValidSite)
						{
							return false;
						}
						break;
					case SharePointPeopleAndGroupsItem.eSharePointItemType.Folder:
						bisValidSite = EvaluateSharePointSite();
						// The site result is combined with the list result, so in the Folder and
						// ListItem cases a failure of any field stops validation.
						bisValidSite = EvaluateSharePointList() && bisValidSite;
						// The folder is checked first in the condition, so it is evaluated even
						// when the site or list already failed.
						if (!EvaluateSharePointFolder() || !bisValidSite)
						{
							return false;
						}
						break;
					case SharePointPeopleAndGroupsItem.eSharePointItemType.ListItem:
						bisValidSite = EvaluateSharePointSite();
						bisValidSite = EvaluateSharePointList() && bisValidSite;
						// The folder box is validated here only when it holds a value, so an empty
						// folder does not stop a list item from passing.
						if (!K2TxTSharePointFolder.IsEmpty)
							bisValidSite = EvaluateSharePointFolder() && bisValidSite;

						if (!EvaluateSharePointListItem() || !bisValidSite)
						{
							return false;
						}
						break;
				}
			}
			// Reached only when every check for the item type passed, so the validated fields are
			// stored before the base validation runs.
			Save();

			return base.OnValidate();
		}

		/// <summary>
		/// Called when [get info tip text].
		/// </summary>
		/// <returns></returns>
		protected internal virtual string OnGetInfoTipText()
		{
			return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
		}

		/// <summary>
		/// Called when [set plugin context].
		/// </summary>
		protected override void OnSetPluginContext()
		{
			InitializePage();
			base.OnSetPluginContext();
		}


		/// <summary>
		/// Disposes the owned helpers and windows only when disposing is true; the reference fields
		/// further down are cleared either way.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_resourceManager != null)
					_resourceManager.Dispose();

				if (_spRoleSettings != null)
				{
					_spRoleSettings.Dispose();
					_spRoleSettings = null;
				}

				if (_sharePointValidation != null)
				{
					_sharePointValidation.Dispose();
				}
				if (_modalWindow != null)
				{
					_modalWindow.Dispose();
					_modalWindow = null;
				}
				if (_sharePointBrowserWindow != null)
				{
					// The dialog's OK and Cancel handlers are detached before it is disposed, so
					// it no longer holds references to this page.
					_sharePointBrowserWindow.OKClicked -= new EventHandler(MyOK);
					_sharePointBrowserWindow.CancelClicked -= new EventHandler(MyCancel);
					_sharePointBrowserWindow.OKClicked -= new EventHandler(MyOK);
					_sharePointBrowserWindow.CancelClicked -= new EventHandler(MyCancel);
					_sharePointBrowserWindow.Dispose();
					_sharePointBrowserWindow = null;
				}

				Loaded -= new RoutedEventHandler(PermissionSource_Loaded);
			}

			// These references are dropped on both the disposing and the finalizer path.
			_sharePointPeopleAndGroupsItem = null;
			_wizardHostService = null;
			_resourceManager = null;
			_k2SPWeb = null;
			_sharePointValidation = null;

			base.Dispose(disposing);
		}

		/// <summary>
		/// Handles the Loaded event of the PermissionSource control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void PermissionSource_Loaded(object sender, RoutedEventArgs e)
		{
		}


		/// <summary>
		/// The site is validated as required first, which may open the validation dialog; on
		/// failure the error goes on the site box and no browser opens. Otherwise the list browser
		/// opens against the site field resolved from the box or the definition.
		/// </summary>
		private void CMDSharePointListBrowse_Click(object sender, RoutedEventArgs e)
		{
			bool bisValidSite = false;
			bisValidSite = IsValidSharePointSite(true);

			if (!bisValidSite)
			{
				ShowK2Error(K2TxTSharePointSite, this.SharePointValidation.ErrorMessage);
				return;
			}
			ReadSharePointList(SharePointValidation.GetSharePointSite(K2TxTSharePointSite, WizardDefinition.SharePointSite));
		}

		/// <summary>
		/// A folder can only be browsed under a known list, so the site and then the list are both
		/// validated as required, each failure marking its own box and stopping before the browser
		/// opens.
		/// </summary>
		private void CMDSharePointFolderBrowse_Click(object sender, RoutedEventArgs e)
		{
			bool bisValidSite = false;
			bisValidSite = IsValidSharePointSite(true);

			if (!bisValidSite)
			{
				ShowK2Error(K2TxTSharePointSite, this.SharePointValidation.ErrorMessage);
				return;
			}
			//check to see if List is valid
			bisValidSite = IsValidSharePointList(true);

			if (!bisValidSite)
			{
				ShowK2Error(K2TxTSharePointList, this.SharePointValidation.ErrorMessage);
				return;
			}
			ReadSharePointFolder(SharePointValidation.GetSharePointSite(K2TxTSharePointSite, WizardDefinition.SharePointSite));
		}

		/// <summary>
		/// Mies the cancel.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		public void MyCancel(Object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Mies the ok.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		public void MyOK(Object sender, EventArgs e)
		{
			// Reads the selection only when a browser window exists and returned a list; a base
			// type other than Document or Lists leaves both flags unchanged.
			if (_sharePointBrowserWindow != null)
			{
				if (_sharePointBrowserWindow.SelectedList != null)
				{
					if (((K2SPBaseType)_sharePointBrowserWindow.SelectedList.BaseType) == K2SPBaseType.Document)
					{
						//document library
						_bIsListFromBrowser = true; //now we read this info from the search
						_bIsList = true; //what it is like E.g. source documentlibrary
					}
					else if (((K2SPBaseType)_sharePointBrowserWindow.SelectedList.BaseType) == K2SPBaseType.Lists)
					{
						//Generic list
						_bIsListFromBrowser = true; //now we read this info from the search
						_bIsList = false; //what it is like E.g. source GenericList
					}
				}
			}
			// Runs even when nothing was selected, refreshing the design-time link from the
			// current definition.
			this.EvaluateDesignTimeLink();
		}

		/// <summary>
		/// Opens the link source.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
		private void TxTDesignTimeValues_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Works on clones of the definition's site and list fields and assigns them back only
			// when the dialog result is ID_OK.
			K2Field siteField = WizardDefinition.SharePointSite.Clone<K2Field>();
			K2Field listField = WizardDefinition.SharePointList.Clone<K2Field>();
			ModalWindowButtonTypes modalResult = ModalWindowButtonTypes.ID_OK;

			// The list has precedence: with list parts the site and list are edited together; with
			// site parts alone only the site; with neither, modalResult stays ID_OK and the
			// untouched clones are assigned back.
			if (listField.Parts.Count != 0)
			{
				modalResult = this.SharePointValidation.EditSharePointList(K2TxTSharePointSite, ref siteField, K2TxTSharePointList, ref listField, BrowserType.Lists);
			}
			else if (siteField.Parts.Count != 0)
			{
				modalResult = this.SharePointValidation.EditSharePointSite(K2TxTSharePointSite, ref siteField);
			}

			if (modalResult == ModalWindowButtonTypes.ID_OK)
			{
				WizardDefinition.SharePointSite = siteField.Clone<K2Field>();
				WizardDefinition.SharePointList = listField.Clone<K2Field>();
			}
		}

		private void CMDSharePointSiteTest_Click(object sender, RoutedEventArgs e)
		{
			// Uses the page's own wizard when it has one, otherwise the host's current wizard cast
			// to PropertyWizard, which is null when it is not one.
			if (Wizard != null)
			{
				WizardHelper.TestConnection(Wizard, K2TxTSharePointSite.DesignTimeValue, EventItem.CredentialCache);
			}
			else
			{
				WizardHelper.TestConnection((WizardHost.CurrentWizard as PropertyWizard), K2TxTSharePointSite.DesignTimeValue, EventItem.CredentialCache);
			}
		}

		/// <summary>
		/// Returns true only when the site evaluation returns ID_OK, and only then writes the
		/// possibly edited site field back to the definition; required is passed on to the
		/// evaluation.
		/// </summary>
		private bool IsValidSharePointSite(bool required)
		{
			K2Field fld = WizardDefinition.SharePointSite.Clone<K2Field>();
			bool bisvalid = false;

			if (this.SharePointValidation.EvaluateDesignTimeSharePointSite(K2TxTSharePointSite, ref fld, required) == ModalWindowButtonTypes.ID_OK)
			{
				WizardDefinition.SharePointSite = fld.Clone<K2Field>();
				bisvalid = true;
			}
			return bisvalid;
		}

		/// <summary>
		/// The list evaluation may change the site as well, so on ID_OK both fields are written
		/// back; any other result leaves the definition as it was.
		/// </summary>
		private bool IsValidSharePointList(bool required)
		{
			K2Field fldSite = WizardDefinition.SharePointSite.Clone<K2Field>();
			K2Field fldList = WizardDefinition.SharePointList.Clone<K2Field>();
			bool bisvalid = false;

			if (this.SharePointValidation.EvaluateDesignTimeSharePointList(K2TxTSharePointSite, ref fldSite, K2TxTSharePointList, ref fldList, required, BrowserType.Lists) == ModalWindowButtonTypes.ID_OK)
			{
				WizardDefinition.SharePointSite = fldSite.Clone<K2Field>();
				WizardDefinition.SharePointList = fldList.Clone<K2Field>();
				bisvalid = true;
			}
			return bisvalid;
		}

		private bool IsValidSharePointFolder()
		{
			return this.SharePointValidation.EvaluateDesignTimeSharePointFolder(K2TxTSharePointFolder);
		}

		/// <summary>
		/// The general evaluation runs first; for a value-type part field its result is replaced.
		/// For example, a design-time value of "42" parses as an integer and counts as valid, while
		/// "Report.docx" falls through to a second evaluation with any MIME type, and that result
		/// decides.
		/// </summary>
		private bool IsValidSharePointListItem()
		{
			bool isValidSharePointListItem = false;
			isValidSharePointListItem = this.SharePointValidation.EvaluateDesignTimeSharePointListItem(K2TxTSharePointListItem);

			if (this.SharePointValidation.IsValueTypePartField(K2TxTSharePointListItem.K2Field))
			{
				int listItemId = -1;

				if (Int32.TryParse(K2TxTSharePointListItem.DesignTimeValue, out listItemId))
					isValidSharePointListItem = true;
				else
					isValidSharePointListItem = this.SharePointValidation.EvaluateDesignTimeSharePointListItem(K2TxTSharePointListItem, true, Validation.StandardValidation.MimeType.ANY);
			}

			return isValidSharePointListItem;
		}

		/// <summary>
		/// Initializes the resources.
		/// </summary>
		private void InitializeResources()
		{
			// Applies the page's resource strings to its own controls.
			ResourceManager.InitializeResources(this);
		}

		/// <summary>
		/// Reads the list.
		/// </summary>
		private void ReadSharePointList(K2Field sharePointSite)
		{
			try
			{
				// Each browse builds a new dialog in this field, so MyOK reads the window opened
				// last. ReturnSelectedObject is set so MyOK can read SelectedList, and any
				// exception while setting up or showing the dialog puts the invalid-site error on
				// the list box.
				_sharePointBrowserWindow = new DialogWindow(WizardHost);
				_sharePointBrowserWindow.Type = BrowserType.AllLists;
				_sharePointBrowserWindow.SiteURL = sharePointSite;
				_sharePointBrowserWindow.CredentialCache = EventItem.CredentialCache;
				_sharePointBrowserWindow.ResultField = K2TxTSharePointList;
				_sharePointBrowserWindow.OKClicked += new EventHandler(MyOK);
				_sharePointBrowserWindow.CancelClicked += new EventHandler(MyCancel);
				_sharePointBrowserWindow.ReturnSelectedObject = true;
				_sharePointBrowserWindow.ShowDialog();
			}
			catch
			{
				ShowK2Error(K2TxTSharePointList, SourceCode.Workflow.Design.SharePoint.Lists.SPSharedResources.errorInvalidSite);
			}
		}

		/// <summary>
		/// Reads the folder.
		/// </summary>
		private void ReadSharePointFolder(K2Field sharePointSite)
		{
			try
			{
				_sharePointBrowserWindow = new DialogWindow(WizardHost);
				_sharePointBrowserWindow.Type = BrowserType.Folders;
				_sharePointBrowserWindow.SiteURL = sharePointSite;
				_sharePointBrowserWindow.CredentialCache = EventItem.CredentialCache;
				_sharePointBrowserWindow.ResultField = K2TxTSharePointFolder;
				// ParentValue takes the list's design-time value, resolved from the list box or
				// the definition's list field; an exception here is caught below and reported on
				// the folder box.
				_sharePointBrowserWindow.ParentValue = SharePointValidation.GetSharePointList(K2TxTSharePointList, WizardDefinition.SharePointList).DesignTimeValue;
				_sharePointBrowserWindow.OKClicked += new EventHandler(MyOK);
				_sharePointBrowserWindow.CancelClicked += new EventHandler(MyCancel);
				_sharePointBrowserWindow.ReturnSelectedObject = true;
				_sharePointBrowserWindow.ShowDialog();
			}
			catch
			{
				ShowK2Error(K2TxTSharePointFolder, SourceCode.Workflow.Design.SharePoint.Lists.SPSharedResources.errorInvalidSite);
			}
		}

		/// <summary>
		/// Requires SharePointPeopleAndGroupsItem to be set, since its item type is read without a
		/// null check here and in InitializeK2.
		/// </summary>
		private void InitializePage()
		{
			//Set the proper Help ID
			if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.ManagePermissions)
			{
				this.PageHelpIndex = "21007";
			}
			else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.ResetRoleInheritance)
			{
				this.PageHelpIndex = "21008";
			}

			// For both actions the first help index is overwritten here: each action starts from
			// the same value and then takes a value by item type, with the same mapping for both;
			// other actions keep whatever index the page already had.
			if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.ManagePermissions)
			{
				this.PageHelpIndex = "21023";
				if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.Web)
				{
					this.PageHelpIndex = "21063";
				}
				else if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.List)
				{
					this.PageHelpIndex = "21064";
				}
				else if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.Folder)
				{
					this.PageHelpIndex = "21065";
				}
				else if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.ListItem)
				{
					this.PageHelpIndex = "21066";
				}
				else if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.All)
				{
					this.PageHelpIndex = "21067";
				}
			}
			else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.ResetRoleInheritance)
			{
				this.PageHelpIndex = "21023";
				if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.Web)
				{
					this.PageHelpIndex = "21063";
				}
				else if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.List)
				{
					this.PageHelpIndex = "21064";
				}
				else if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.Folder)
				{
					this.PageHelpIndex = "21065";
				}
				else if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.ListItem)
				{
					this.PageHelpIndex = "21066";
				}
				else if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.All)
				{
					this.PageHelpIndex = "21067";
				}
			}

			// The context services and box settings come first, then resource strings, and
			// LoadPageContext sets the title and info text last.
			InitializeK2();
			InitializeResources();
			LoadPageContext();
		}

		private void Bind()
		{
			// Save is the reverse of this step; Bind reads the item before LoadData's null check,
			// so the item must already be set.
			K2TxTSharePointSite.K2Field = SharePointPeopleAndGroupsItem.SharePointSite;
			K2TxTSharePointList.K2Field = SharePointPeopleAndGroupsItem.SharePointList;
			K2TxTSharePointFolder.K2Field = SharePointPeopleAndGroupsItem.SharePointFolder;
			K2TxTSharePointListItem.K2Field = SharePointPeopleAndGroupsItem.SharePointListItem;
		}

		/// <summary>
		/// Binds the fields and shows the controls needed for the item type.
		/// </summary>
		private void LoadData()
		{
            Bind();

			if (SharePointPeopleAndGroupsItem != null)
			{
				//Hide all UI objects, we will show the ones that are needed
				K2TxTSharePointList.Visibility = Visibility.Hidden;
				K2TxTSharePointFolder.Visibility = Visibility.Hidden;
				K2TxTSharePointListItem.Visibility = Visibility.Hidden;
				CMDSharePointListBrowse.Visibility = Visibility.Hidden;
				CMDSharePointFolderBrowse.Visibility = Visibility.Hidden;
				PermissionSource_txbSharePointList.Visibility = Visibility.Hidden;
				PermissionSource_txbSharePointFolder.Visibility = Visibility.Hidden;
				PermissionSource_txbSharePointListItem.Visibility = Visibility.Hidden;

                //Hide all UI rows, we will show the ones that are needed
                gridPermissionSource.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Auto);
                gridPermissionSource.RowDefinitions[4].Height = new GridLength(0, GridUnitType.Auto);
                gridPermissionSource.RowDefinitions[6].Height = new GridLength(0, GridUnitType.Auto);

                switch (SharePointPeopleAndGroupsItem.SharePointItemType)
                {
                    // Rows 2, 4 and 6 all collapse, so only the site entry remains.
                    case SharePointPeopleAndGroupsItem.eSharePointItemType.Web:
                        //Only the Site is shown and required
                        gridPermissionSource.RowDefinitions[2].Height = new GridLength(0);
                        gridPermissionSource.RowDefinitions[4].Height = new GridLength(0);
                        gridPermissionSource.RowDefinitions[6].Height = new GridLength(0);
                        break;
                    // Rows 4 and 6 collapse; row 2 stays Auto and the list box, its browse button
                    // and its label are shown.
                    case SharePointPeopleAndGroupsItem.eSharePointItemType.List:
                        //Site and List
                        gridPermissionSource.RowDefinitions[4].Height = new GridLength(0);
                        gridPermissionSource.RowDefinitions[6].Height = new GridLength(0);
                        K2TxTSharePointList.Visibility = Visibility.Visible;
                        CMDSharePointListBrowse.Visibility = Visibility.Visible;
                        PermissionSource_txbSharePointList.Visibility = Visibility.Visible;
                        break;
                    // Only row 6 collapses; the list and folder controls are both shown.
                    case SharePointPeopleAndGroupsItem.eSharePointItemType.Folder:
                        //Site, List and Folder
                        gridPermissionSource.RowDefinitions[6].Height = new GridLength(0);
                        K2TxTSharePointList.Visibility = Visibility.Visible;
                        CMDSharePointListBrowse.Visibility = Visibility.Visible;
                        PermissionSource_txbSharePointList.Visibility = Visibility.Visible;

                        K2TxTSharePointFolder.Visibility = Visibility.Visible;
                        CMDSharePointFolderBrowse.Visibility = Visibility.Visible;
                        PermissionSource_txbSharePointFolder.Visibility = Visibility.Visible;
                        break;
                    // No row is collapsed here, so all three optional rows keep Auto height, and
                    // the list, folder and list item controls are shown; the list item has no
                    // browse button of its own.
                    case SharePointPeopleAndGroupsItem.eSharePointItemType.ListItem:
                        //Site, List, Folder and List Item (optional)
                        K2TxTSharePointList.Visibility = Visibility.Visible;
                        CMDSharePointListBrowse.Visibility = Visibility.Visible;
                        PermissionSource_txbSharePointList.Visibility = Visibility.Visible;

                        K2TxTSharePointFolder.Visibility = Visibility.Visible;
                        CMDSharePointFolderBrowse.Visibility = Visibility.Visible;
                        PermissionSource_txbSharePointFolder.Visibility = Visibility.Visible;

                        K2TxTSharePointListItem.Visibility = Visibility.Visible;
                        PermissionSource_txbSharePointListItem.Visibility = Visibility.Visible;
                        break;
                }
			}
			// The title text is set again here because LoadData also runs on its own, after
			// InitializePage.
			LoadPageContext();
			EvaluateDesignTimeLink();
		}

		/// <summary>
		/// Load the Page based on the situation and the Event chosen. Just to cutomize the text and descriptions a little..
		/// </summary>
		private void LoadPageContext()
		{
			// Picks title and info text by item type and action; the All type, and any other
			// action, leave the current text. A list under ManagePermissions reuses the site
			// strings.
			if (SharePointPeopleAndGroupsItem != null)
			{
				switch (SharePointPeopleAndGroupsItem.SharePointItemType)
				{
					case SharePointPeopleAndGroupsItem.eSharePointItemType.Web:
						//This is for the Site Level
						if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.ManagePermissions)
						{//Manage Permissions Action
							pagePermissionSource.TitleBarContent = ResourceManager.GetString("labelSharePointSiteConnectionManagePermissionsTitleBarContent", CultureInfo);
							pagePermissionSource.InfoBarContent = ResourceManager.GetString("labelSharePointSiteConnectionManagePermissionsInfoBarContent", CultureInfo);
						}
						else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.ResetRoleInheritance)
						{//Reset Inhertitance Action
							pagePermissionSource.TitleBarContent = ResourceManager.GetString("labelSharePointSiteConnectionResetInheritanceTitleBarContent", CultureInfo);
							pagePermissionSource.InfoBarContent = ResourceManager.GetString("labelSharePointSiteConnectionResetInheritanceInfoBarContent", CultureInfo);
						}
						break;

					case SharePointPeopleAndGroupsItem.eSharePointItemType.List:
						if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.ManagePermissions)
						{//Manage Permissions Action
							pagePermissionSource.TitleBarContent = ResourceManager.GetString("labelSharePointSiteConnectionManagePermissionsTitleBarContent", CultureInfo);
							pagePermissionSource.InfoBarContent = ResourceManager.GetString("labelSharePointSiteConnectionManagePermissionsInfoBarContent", CultureInfo);
						}
						else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.ResetRoleInheritance)
						{//Reset Inhertitance Action
							pagePermissionSource.TitleBarContent = ResourceManager.GetString("labelSharePointListConnectionResetInheritanceTitleBarContent", CultureInfo);
							pagePermissionSource.InfoBarContent = ResourceManager.GetString("labelSharePointListConnectionResetInheritanceInfoBarContent", CultureInfo);
						}
						break;

					case SharePointPeopleAndGroupsItem.eSharePointItemType.Folder:
						if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.ManagePermissions)
						{//Manage Permissions Action
							pagePermissionSource.TitleBarContent = ResourceManager.GetString("labelSharePointFolderConnectionManagePermissionsTitleBarContent", CultureInfo);
							pagePermissionSource.InfoBarContent = ResourceManager.GetString("labelSharePointFolderConnectionManagePermissionsInfoBarContent", CultureInfo);
						}
						else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.ResetRoleInheritance)
						{//Reset Inhertitance Action
							pagePermissionSource.TitleBarContent = ResourceManager.GetString("labelSharePointFolderConnectionResetInheritanceTitleBarContent", CultureInfo);
							pagePermissionSource.InfoBarContent = ResourceManager.GetString("labelSharePointFolderConnectionResetInheritanceInfoBarContent", CultureInfo);
						}
						break;

					case SharePointPeopleAndGroupsItem.eSharePointItemType.ListItem:
						if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.ManagePermissions)
						{//Manage Permissions Action
							pagePermissionSource.TitleBarContent = ResourceManager.GetString("labelSharePointListItemConnectionManagePermissionsTitleBarContent", CultureInfo);
							pagePermissionSource.InfoBarContent = ResourceManager.GetString("labelSharePointListItemConnectionManagePermissionsInfoBarContent", CultureInfo);
						}
						else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.ResetRoleInheritance)
						{//Reset Inhertitance Action
							pagePermissionSource.TitleBarContent = ResourceManager.GetString("labelSharePointListItemConnectionResetInheritanceTitleBarContent", CultureInfo);
							pagePermissionSource.InfoBarContent = ResourceManager.GetString("labelSharePointListItemConnectionResetInheritanceInfoBarContent", CultureInfo);
						}
						break;
				}
			}
		}

		/// <summary>
		/// Each of the four boxes gets its context service from the page's wizard when present,
		/// otherwise from the host's current wizard; only the site box is given the SharePointURL
		/// type. Each box is then linked to its context browse button.
		/// </summary>
		private void InitializeK2()
		{
			//AddContextService
			if (Wizard != null)
			{
				//Sharepoint Site link
				Shared.AddContextService(K2TxTSharePointSite, Wizard, typeof(SharePointURL));
			}
			else
			{
				//Sharepoint Site link
				Shared.AddContextService(K2TxTSharePointSite, WizardHost.CurrentWizard as PropertyWizard, typeof(SharePointURL));
			}
			Shared.SetK2TextboxProperties(K2TxTSharePointSite, true, true, true, false);
			K2TxTSharePointSite.ContextBrowserButton = CMDK2CTXSharePointSite;  //Add browse button

			if (Wizard != null)
			{
				//Sharepoint List link
				Shared.AddContextService(K2TxTSharePointList, Wizard);
			}
			else
			{
				//Sharepoint List link
				Shared.AddContextService(K2TxTSharePointList, WizardHost.CurrentWizard as PropertyWizard);
			}
			Shared.SetK2TextboxProperties(K2TxTSharePointList, true, true, true, false);
			K2TxTSharePointList.ContextBrowserButton = CMDK2CTXSharePointList;  //Add browse button

			if (Wizard != null)
			{
				//Sharepoint Folder Link
				Shared.AddContextService(K2TxTSharePointFolder, Wizard);
			}
			else
			{
				//Sharepoint Folder Link
				Shared.AddContextService(K2TxTSharePointFolder, WizardHost.CurrentWizard as PropertyWizard);
			}
			// The folder box gets false as the first flag unless the item type is Folder, where
			// all three leading flags are true as for the other boxes.
			if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.Folder)
				Shared.SetK2TextboxProperties(K2TxTSharePointFolder, true, true, true, false);
			else
				Shared.SetK2TextboxProperties(K2TxTSharePointFolder, false, true, true, false);
			K2TxTSharePointFolder.ContextBrowserButton = CMDK2CTXSharePointFolder;  //Add browse button

			if (Wizard != null)
			{
				//Sharepoint List Item Link
				Shared.AddContextService(K2TxTSharePointListItem, Wizard);
			}
			else
			{
				//Sharepoint List Item Link
				Shared.AddContextService(K2TxTSharePointListItem, WizardHost.CurrentWizard as PropertyWizard);
			}
			Shared.SetK2TextboxProperties(K2TxTSharePointListItem, true, true, true, false);
			K2TxTSharePointListItem.ContextBrowserButton = CMDK2CTXSharePointListItem;  //Add browse button
		}

		/// <summary>
		/// Reads the site properties.
		/// </summary>
		private void GetSharePointSiteProperties()
		{
			// Validates the site as required once more and returns early on failure, leaving
			// _k2SPWeb unchanged.
			bool bisValidSite = false;
			bisValidSite = IsValidSharePointSite(true);

			if (!bisValidSite)
			{
				ShowK2Error(K2TxTSharePointSite, this.SharePointValidation.ErrorMessage);
				return;
			}
			K2SPWebs workflowWebService = new K2SPWebs();
			System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.Cancel;
			WebServices authentication = new WebServices();
			// Calls the web service under the site's URL until it succeeds or the user stops: a
			// failed call shows the credential prompt with the error text, and OK tries again. For
			// example, a first call that fails, then OK on the prompt, then a successful call
			// leaves _k2SPWeb set; Cancel on the prompt ends the loop with _k2SPWeb unchanged.
			do
			{
				try
				{
                    // The URL is built from the site field resolved from the box or the
                    // definition, formatted by K2Uri before the service path is added.
                    SourceCode.Workflow.Common.Validation.K2Uri uri = new SourceCode.Workflow.Common.Validation.K2Uri(SharePointValidation.GetSharePointSite(K2TxTSharePointSite, WizardDefinition.SharePointSite).DesignTimeValue);
					System.Net.CredentialCache tempCredentialCache = null;
					tempCredentialCache = EventItem.CredentialCache;
                    authentication.SetProperties(workflowWebService, uri.FormatURI(true), "_vti_bin/K2SPWebs.asmx", tempCredentialCache, false, Design.DesignHelper.GetSmartObjectServerConnectionString());
					EventItem.CredentialCache = tempCredentialCache;
					_k2SPWeb = workflowWebService.GetWeb();
				}
				catch (Exception ex)
				{
					System.Net.CredentialCache tempCredentialCache = null;
					tempCredentialCache = EventItem.CredentialCache;
					// The service's Url and the exception message go to the credential prompt; its
					// result controls the loop condition through continue.
					result = EventAssist.GetCorrectCredentials(workflowWebService.Url, tempCredentialCache, ex.Message, false);
					EventItem.CredentialCache = tempCredentialCache;
					continue;
				}
				break;
			} while (result == System.Windows.Forms.DialogResult.OK);
			// The service is disposed once the loop has ended, whether the call succeeded or the
			// user cancelled.
			workflowWebService.Dispose();
		}

		/// <summary>
		/// Evaluate the DesignTime object at design time only.
		/// </summary>
		private void EvaluateDesignTimeLink()
		{
			// The link is shown and enabled when the definition's site or list field has any
			// parts, and is hidden and disabled when both are empty.
			if (WizardDefinition.SharePointSite.Parts.Count != 0)
			{
				TxTDesignTimeValues.IsEnabled = true;
				TxTDesignTimeValues.Visibility = Visibility.Visible;
			}
			else if (WizardDefinition.SharePointList.Parts.Count != 0)
			{
				TxTDesignTimeValues.IsEnabled = true;
				TxTDesignTimeValues.Visibility = Visibility.Visible;
			}
			else
			{
				TxTDesignTimeValues.IsEnabled = false;
				TxTDesignTimeValues.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Copies the four box fields into the item, the reverse of Bind; it always returns true
		/// and needs a non-null item.
		/// </summary>
		private bool Save()
		{
            SharePointPeopleAndGroupsItem.SharePointSite = K2TxTSharePointSite.K2Field;
            SharePointPeopleAndGroupsItem.SharePointList = K2TxTSharePointList.K2Field;
            SharePointPeopleAndGroupsItem.SharePointFolder = K2TxTSharePointFolder.K2Field;
            SharePointPeopleAndGroupsItem.SharePointListItem = K2TxTSharePointListItem.K2Field;

            return true;
		}

		/// <summary>
		/// The site is required; the error marker on its box is shown or cleared to match the
		/// result.
		/// </summary>
		private bool EvaluateSharePointSite()
		{
			if (!IsValidSharePointSite(true))
			{
				ShowK2Error(K2TxTSharePointSite, this.SharePointValidation.ErrorMessage);
				return false;
			}
			HideK2Error(K2TxTSharePointSite);
			return true;
		}

		private bool EvaluateSharePointList()
		{
			// The list is evaluated with required set to false, unlike the list browse button,
			// which requires it.
			if (!IsValidSharePointList(false))
			{
				ShowK2Error(K2TxTSharePointList, this.SharePointValidation.ErrorMessage);
				return false;
			}
			HideK2Error(K2TxTSharePointList);
			return true;
		}

		/// <summary>
		/// Shows or clears the folder box's error marker from the validation result.
		/// </summary>
		private bool EvaluateSharePointFolder()
		{
			if (!IsValidSharePointFolder())
			{
				ShowK2Error(K2TxTSharePointFolder, this.SharePointValidation.ErrorMessage);
				return false;
			}
			HideK2Error(K2TxTSharePointFolder);
			return true;
		}

		private bool EvaluateSharePointListItem()
		{
			if (!IsValidSharePointListItem())
			{
				// When validation left no message, a fixed invalid list item or file name error is
				// shown instead, so the box is never marked without text.
				if (String.IsNullOrEmpty(this.SharePointValidation.ErrorMessage))
				{
					ShowK2Error(K2TxTSharePointListItem, SourceCode.Workflow.Design.SharePoint.Lists.SPSharedResources.errorInvalidListItemFileName);
				}
				else
				{
					ShowK2Error(K2TxTSharePointListItem, this.SharePointValidation.ErrorMessage);
				}

				return false;
			}
			HideK2Error(K2TxTSharePointListItem);
			return true;
		}

		#endregion Methods
	}
}
