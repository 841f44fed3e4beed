/*
 * Final page of the SharePoint people and groups wizard. It shows an info bar and two check boxes
 * that decide whether permission integration and user or group integration are created, and it
 * marks the wizard as configured when left. The check boxes write straight into the wizard
 * definition from their Checked and Unchecked handlers, which the constructor hooks up and Dispose
 * removes. Each activation sets the help index, then decides from the wizard type, the event
 * action and EnableIntegration which box is visible, then reapplies resources. Saving on
 * deactivate or validate sets IsWizardConfigured on the definition.
 */
namespace SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Pages
{
	using System;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using SourceCode.Framework;
	using SourceCode.Workflow.Authoring;
	using SourceCode.Workflow.Design.SharePoint.PeopleAndGroups;
	using SourceCode.Workflow.WizardFramework;
	using SourceCode.Workflow.WizardFramework.Controls;
	using SourceCode.Workflow.WizardFramework.Localization;

	/// <summary>
	/// Description for Summary page.
	/// </summary>
	public partial class Summary : WizardPage
	{
		//members
		public IWizardHostService _IWizardHostService;

		public SharePointPeopleAndGroupsItem _SharePointPeopleAndGroupsItem;

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the Summary Page.
		/// This is the default contrustructor which passes information
		/// about the event item to the base
		/// </summary>
		/// <param name="obj"> PersistableContainerObject eventItem</param>
		public Summary(PersistableContainerObject obj)
			: base(obj)
		{
			this.InitializeComponent();
			// Each of the four handlers writes its flag to the wizard definition as soon as its
			// box changes, so the choice takes effect before Save runs. Dispose detaches all four.
			this.CHKIntegrateWithPermissions.Checked += new RoutedEventHandler(this.CHKIntegrateWithPermissions_Checked);
			this.CHKIntegrateWithPermissions.Unchecked += new RoutedEventHandler(this.CHKIntegrateWithPermissions_Unchecked);
			this.CHKIntegrateWithUsersAndGroups.Checked += new RoutedEventHandler(this.CHKIntegrateWithUsersAndGroups_Checked);
			this.CHKIntegrateWithUsersAndGroups.Unchecked += new RoutedEventHandler(this.CHKIntegrateWithUsersAndGroups_Unchecked);
		}

		#endregion Constructor

		#region Properties

		/// <summary>
		/// Gets the eventItem of page
		/// This is the convienent method for referring to the page's EventItem. We can consider this as Shortcut
		/// </summary>
		private Workflow.Design.SharePoint.PeopleAndGroups.UserManagementEventItem EventItem
		{
			// DataObject is cast to UserManagementEvent on every read, so any other data object
			// type throws InvalidCastException here.
			get { return ((Workflow.Design.SharePoint.PeopleAndGroups.UserManagementEvent)this.DataObject).EventItem; }
		}

		/// <summary>
		/// Gets or sets the Wizard Host
		/// </summary>
		public IWizardHostService WizardHost
		{
			get { return _IWizardHostService; }
			set { _IWizardHostService = value; }
		}

		/// <summary>
		/// Gets the wizard definition
		/// </summary>
		public UserManagementWizardDefinition WizardDefinition
		{
			// The as cast gives null instead of throwing when the event's definition is another
			// type.
			get { return ((UserManagementEvent)this.DataObject).WizardDefinition as UserManagementWizardDefinition; }
		}

		/// <summary>
		/// Gets or sets the SharePoint People and Groups Item
		/// </summary>
		public SharePointPeopleAndGroupsItem SharePointPeopleAndGroupsItem
		{
			get { return _SharePointPeopleAndGroupsItem; }
			set { _SharePointPeopleAndGroupsItem = value; }
		}

		/// <summary>
		/// Gets or sets the SharePoint Validation Object.
		/// </summary>
		public SharePoint.Common.SharePointValidation SharePointValidation
		{
			get
			{
				// Built only when a wizard host is present. Without one, the stored value is
				// returned, which is null until created or assigned.
				if (this.WizardHost != null)
				{
					if (_sharePointValidation == null)
					{
						//  Create a new SharePoint Validation Object.
						_sharePointValidation = new SharePoint.Common.SharePointValidation(this.WizardHost, this.EventItem, EventItem.CredentialCache);
					}
				}

				return _sharePointValidation;
			}

			set
			{
				_sharePointValidation = value;
			}
		}

		/// <summary>
		/// Defaults to true, so the main wizard can show the permissions box unless a caller sets
		/// this to false before activation.
		/// </summary>
		private bool _enableIntegration = true;

		public bool EnableIntegration
		{
			get { return _enableIntegration; }
			set { _enableIntegration = value; }
		}

		/// <summary>
		/// Gets or sets the Resource Manager
		/// </summary>
		public SourceCode.Workflow.WizardFramework.Localization.ResManager ResourceManager
		{
			get
			{
				if (_resourceManager == null)
				{
					// Built once on first access and reused until Dispose disposes it and clears
					// the field.
					_resourceManager = new WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Common.Resources.Resource");
				}

				return _resourceManager;
			}
		}

		public CultureInfo CultureInfo
		{
			get
			{
				// Read on every call, so lookups follow the thread's current UI culture.
				return CultureInfo.CurrentUICulture;
			}
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// This method is overridden to perform the activate functionality and added to the page.
		/// </summary>
		/// <returns>bool</returns>
		protected override bool OnActivate()
		{
			// Visibility and info bar text are recomputed every time the page becomes current, so
			// changes made on earlier pages show here.
			this.InitializePage();
			return base.OnActivate();
		}

		/// <summary>
		/// This method is overridden to perform the deactivate functionality  for the wizard.
		/// </summary>
		/// <returns>bool</returns>
		protected override bool OnDeactivate()
		{
			// Save only flags the definition as configured and always returns true, so leaving is
			// never refused.
			if (!this.Save())
			{
				return false;
			}

			return base.OnDeactivate();
		}

		/// <summary>
		/// This method is overridden to perform the  validate functionality that gets called 
		/// when the page is about to be navigated
		/// </summary>
		/// <returns>bool</returns>
		protected override bool OnValidate()
		{
			// Validation sets the same flag, so the definition is marked configured whichever way
			// the page is left.
			if (!this.Save())
			{
				return false;
			}

			return base.OnValidate();
		}

		/// <summary>
		/// This method is overridden to initialize the resources once the page is initialized.
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
			// Resources are applied once when the element is initialized and again on every
			// activation through InitializePage.
			base.OnInitialized(e);
			this.InitializeResources();
		}

		/// <summary>
		/// This method is called to get the text to be displayed in the tooltip.
		/// </summary>
		/// <returns> String</returns>
		protected internal virtual string OnGetInfoTipText()
		{
			// Looks up the tooltip text in the page's resource table for the current UI culture.
			return this.ResourceManager.GetString("TODO_INFOTIP", this.CultureInfo);
		}

		/// <summary>
		/// This method performs the disposing functions of the Summary Page.
		/// This can be considered as the destructor
		/// </summary>
		/// <param name="disposing"> bool</param>
		protected override void Dispose(bool disposing)
		{
			// Owned objects are disposed and the check box handlers detached only when disposing
			// is true. The references below are cleared on both paths.
			if (disposing)
			{
				if (_resourceManager != null)
				{
					_resourceManager.Dispose();
				}

				if (_sharePointValidation != null)
				{
					_sharePointValidation.Dispose();
				}

				// The new delegates wrap the same instance and method as those added in the
				// constructor, and delegate equality matches on target and method, so removal
				// takes off the original handlers.
				this.CHKIntegrateWithPermissions.Checked -= new RoutedEventHandler(this.CHKIntegrateWithPermissions_Checked);
				this.CHKIntegrateWithPermissions.Unchecked -= new RoutedEventHandler(this.CHKIntegrateWithPermissions_Unchecked);
				this.CHKIntegrateWithUsersAndGroups.Checked -= new RoutedEventHandler(this.CHKIntegrateWithUsersAndGroups_Checked);
				this.CHKIntegrateWithUsersAndGroups.Unchecked -= new RoutedEventHandler(this.CHKIntegrateWithUsersAndGroups_Unchecked);
			}

			_sharePointPeopleAndGroupsItem = null;
			_IWizardHostService = null;
			_resourceManager = null;
			_sharePointValidation = null;

			base.Dispose(disposing);
		}

		#region Events

		/// <summary>
		/// This method occurs when CHKIntegrateWithUsersAndGroups is unchecked
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">RoutedEventArgs</param>
		private void CHKIntegrateWithUsersAndGroups_Unchecked(object sender, RoutedEventArgs e)
		{
			(this.EventItem.Event.WizardDefinition as UserManagementWizardDefinition).CreateUserOrGroupIntegration = false;
		}

		/// <summary>
		/// This method occurs when CHKIntegrateWithUsersAndGroups is checked
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">RoutedEventArgs</param>
		private void CHKIntegrateWithUsersAndGroups_Checked(object sender, RoutedEventArgs e)
		{
			(this.EventItem.Event.WizardDefinition as UserManagementWizardDefinition).CreateUserOrGroupIntegration = true;
		}

		/// <summary>
		/// This method occurs when CHKIntegrateWithPermissions is Unchecked
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">RoutedEventArgs</param>
		private void CHKIntegrateWithPermissions_Unchecked(object sender, RoutedEventArgs e)
		{
			(this.EventItem.Event.WizardDefinition as UserManagementWizardDefinition).CreatePermissionIntegration = false;
		}

		/// <summary>
		/// This method occurs when CHKIntegrateWithPermissions is Checked
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">RoutedEventArgs</param>
		private void CHKIntegrateWithPermissions_Checked(object sender, RoutedEventArgs e)
		{
			(this.EventItem.Event.WizardDefinition as UserManagementWizardDefinition).CreatePermissionIntegration = true;
		}

		#endregion Events

		#region Private methods

		/// <summary>
		/// This method is used to initialize the controls of the SharePoint PeopleAndGroups Summary Page
		/// </summary>
		private void InitializePage()
		{
			// LoadData runs before InitializeResources, so visibility and info bar text are set
			// before resources are applied to the page.
			this.PageHelpIndex = "21033";

			//Helpindex for this page, see OH documentation
			this.LoadData();

			//Load Data into controls
			this.InitializeResources();

			//Initialize component resources
		}

		/// <summary>
		/// This method is used to load the data for the controls of the SharePoint PeopleAndGroups Summary Page
		/// </summary>
		private void LoadData()
		{
			// Both boxes start hidden on every load and the default info bar text is set. After
			// this, only the branches below can make the permissions box visible or replace the
			// text.
			this.CHKIntegrateWithUsersAndGroups.Visibility = Visibility.Hidden;
			this.CHKIntegrateWithPermissions.Visibility = Visibility.Hidden;
			this.pageSummary.InfoBarContent = this.ResourceManager.GetString("pageSummary_InfoBarContent", this.CultureInfo);

			if (this.CHKIntegrateWithPermissions.Visibility == Visibility.Visible)
			{
				this.CHKIntegrateWithPermissions.IsChecked = (this.EventItem.Event.WizardDefinition as UserManagementWizardDefinition).CreatePermissionIntegration;
			}

			if (this.CHKIntegrateWithUsersAndGroups.Visibility == Visibility.Visible)
			{
				this.CHKIntegrateWithUsersAndGroups.IsChecked = (this.EventItem.Event.WizardDefinition as UserManagementWizardDefinition).CreateUserOrGroupIntegration;
			}

			// The wizard's runtime type decides the layout. The main wizard may offer permission
			// integration, the property wizard shows neither box, and any other wizard keeps both
			// hidden from the reset above.
			if (this.Wizard is UserManagementWizard)
			{
				// Permission integration is offered only when no action is chosen yet or the
				// action is CreateModifyUser. For example, a PermissionsIntegration action takes
				// the else branch and keeps the box hidden.
				if (this.EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.Undefined || this.EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.CreateModifyUser)
				{
					if (this.EnableIntegration)
					{
						this.CHKIntegrateWithPermissions.Visibility = Visibility.Visible;
						// Replaces the default info bar text set at the top of this method with
						// the permissions message.
						this.pageSummary.InfoBarContent = this.ResourceManager.GetString("labelManagePermissionsForEvent", this.CultureInfo);
					}
					else
					{
						this.CHKIntegrateWithPermissions.Visibility = Visibility.Hidden;
					}
				}
				else
				{
					this.CHKIntegrateWithPermissions.Visibility = Visibility.Hidden;
				}
			}
			else if (this.Wizard is UserManagementPropertyWizard)
			{
				this.CHKIntegrateWithPermissions.Visibility = Visibility.Hidden;
				this.CHKIntegrateWithUsersAndGroups.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// This method is used to initialize the resources of the Summary page
		/// </summary>
		private void InitializeResources()
		{
			// Resources are applied first, then the background is replaced with a brush built from
			// the embedded GIF image.
			this.ResourceManager.InitializeResources(this);

			////Set page Background
			this.Background = new ImageBrush(SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(Workflow.Wizards.SharePoint.PeopleAndGroups.Properties.Resources.SharePointUserManagementWizardImage, System.Drawing.Imaging.ImageFormat.Gif));
		}

		/// <summary>
		/// Save
		/// </summary>
		/// <returns>bool</returns>
		private bool Save()
		{
			(this.EventItem.Event.WizardDefinition as UserManagementWizardDefinition).IsWizardConfigured = true;
			// IsWizardConfigured is set on every save, even when nothing on this page changed.
			return true;
		}

		#endregion Private methods

		#endregion Methods

		#region Fields

		/// <summary>
		/// Backs ResourceManager. It stays null until the first read.
		/// </summary>
		private ResManager _resourceManager;

		private SharePointPeopleAndGroupsItem _sharePointPeopleAndGroupsItem;

		/// <summary>
		/// Backs SharePointValidation. It is built lazily when a host exists and is disposed in
		/// Dispose.
		/// </summary>
		private SharePoint.Common.SharePointValidation _sharePointValidation;

		#endregion Fields
	}
}
