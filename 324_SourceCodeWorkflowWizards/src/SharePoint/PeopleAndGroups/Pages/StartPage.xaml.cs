/*
 * Opening page of the SharePoint people and groups wizard. It shows a check box that switches the
 * wizard between default and advanced mode, plus an info bar message when the event is chained to
 * a permissions integration. Each activation sets the help index, loads the check box state from
 * the wizard definition and the running wizard, then applies localized resources and the
 * background image. Leaving or validating the page resets the chosen action and item type when the
 * wizard is in default mode and no item has been configured. Toggling the check box changes the
 * wizard's mode at once rather than at save time.
 */
namespace SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Pages
{
	using System;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Media;
	using SourceCode.Framework;
	using SourceCode.Workflow.Authoring;
	using SourceCode.Workflow.Design.SharePoint.PeopleAndGroups;
	using SourceCode.Workflow.WizardFramework;
	using SourceCode.Workflow.WizardFramework.Controls;
	using SourceCode.Workflow.WizardFramework.Localization;

	/// <summary>
	/// This class is responsible for creating the StartPageControl of the SharePoint PeopleAndGroups Wizard
	/// </summary>
	public partial class StartPage : WizardPage
	{
		//members
		public IWizardHostService _IWizardHostService;

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the StartPage page.
		/// This is the default contrustructor which passes information
		/// about the event item to the base
		/// </summary>
		/// <param name="obj"> PersistableContainerObject eventItem</param>
		public StartPage(PersistableContainerObject obj)
			: base(obj)
		{
			this.InitializeComponent();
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
		/// Gets or sets the WizardHost
		/// </summary>
		public IWizardHostService WizardHost
		{
			get { return _IWizardHostService; }
			set { _IWizardHostService = value; }
		}

		/// <summary>
		/// Gets the wizard definition
		/// This is the convenient property for the designer to access
		/// the wizard definition without casting
		/// </summary>
		public UserManagementWizardDefinition WizardDefinition
		{
			// The as cast gives null instead of throwing when the event's definition is another
			// type.
			get { return ((UserManagementEvent)this.DataObject).WizardDefinition as UserManagementWizardDefinition; }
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
		/// Gets or sets the ResourceManager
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
			//this method is called when user comes back to previous page
			this.InitializePage();
			// Activation reloads the page each time, so when the user returns, the check box
			// reflects the current mode and item count.
			return base.OnActivate();
		}

		/// <summary>
		/// This method is overridden to perform the deactivate functionality  for the wizard.
		/// </summary>
		/// <returns>bool</returns>
		protected override bool OnDeactivate()
		{
			// Save only resets state and always returns true, so leaving the page is never refused
			// here.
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
			// Running the same reset on validation keeps Action and the item type consistent
			// whichever way the page is left.
			if (!this.Save())
			{
				return false;
			}

			return base.OnValidate();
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
		/// This method performs the disposing functions of the Start Page.
		/// This can be considered as the destructor
		/// </summary>
		/// <param name="disposing"> bool</param>
		protected override void Dispose(bool disposing)
		{
			// Owned objects are disposed only when disposing is true. The references, including
			// the header text blocks, are cleared on both paths.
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
			}

			_IWizardHostService = null;
			_resourceManager = null;
			txbStartPageTitleHeader = null;
			txbStartPageTitleHeaderGroups = null;
			txbStartPageTitleHeaderInheritance = null;
			txbStartPageTitleHeaderPermissions = null;
			txbStartPageTitleHeaderUsers = null;
			_sharePointValidation = null;

			base.Dispose(disposing);
		}

		#region Events

		/// <summary>
		/// Occurs when CHKWizardMode got Unchecked
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">RoutedEventArgs</param>
		private void CHKWizardMode_Unchecked(object sender, RoutedEventArgs e)
		{
			// Unchecking drops the running wizard to default mode immediately, independent of
			// Save.
			this.Wizard.SetWizardMode(WizardModes.DefaultMode);
		}

		/// <summary>
		/// Occurs when CHKWizardMode got Checked
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">RoutedEventArgs</param>
		private void CHKWizardMode_Checked(object sender, RoutedEventArgs e)
		{
			// Checking switches the running wizard to advanced mode immediately.
			this.Wizard.SetWizardMode(WizardModes.AdvanceMode);
		}

		#endregion Events

		#region Private methods

		#region Private methods related to initialize

		/// <summary>
		/// This method is used to initialize the controls of the StartPage
		/// </summary>
		private void InitializePage()
		{
			// LoadData runs before InitializeResources, so the info bar text and check box state
			// are set before resources are applied to the page.
			this.PageHelpIndex = "21001";

			//Helpindex for this page, see OH documentation
			this.LoadData();

			//Load Data into controls
			this.InitializeResources();

			//Initialize component resources
		}

		/// <summary>
		/// This method is used to load the data for the controls of the StartPage
		/// </summary>
		private void LoadData()
		{
			// The chained-event message appears only when all three conditions hold: the action is
			// PermissionsIntegration, the owning event has a non-empty IntegrationID, and its
			// integration type is Event. Otherwise the info bar is left untouched here.
			if (this.EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.PermissionsIntegration && ((UserManagementEvent)this.EventItem.Event).IntegrationID != Guid.Empty && ((UserManagementEvent)this.EventItem.Event).IntegrationType == UserManagementEvent.eIntegrationType.Event)
			{
				this.pageStartPage.InfoBarContent = this.ResourceManager.GetString("labelManagePermissionsForChainedEvent", this.CultureInfo);
			}

			// The box mirrors the mode stored in the wizard definition, which is read separately
			// from the running wizard's mode tested below.
			if ((this.EventItem.Event.WizardDefinition as UserManagementWizardDefinition).WizardMode == WizardModes.AdvanceMode)
			{
				this.CHKWizardMode.IsChecked = true;
			}
			else
			{
				this.CHKWizardMode.IsChecked = false;
			}

			//During Advanced mode, the wizard mode cannot be switched
			if (this.Wizard.WizardMode == WizardModes.AdvanceMode)
			{
				this.CHKWizardMode.IsEnabled = false;
			}
			else if (this.Wizard.WizardMode == WizardModes.DefaultMode && this.EventItem.SharePointPeopleAndGroupsItemCollection.Count <= 1)
			{
				//during Default mode, allow switching only if multiple items have not been configured
				this.CHKWizardMode.IsEnabled = true;
			}
			else
			{
				// Reached for any mode other than advanced or default, and for default mode with
				// more than one item. For example, default mode with 2 configured items fails
				// Count <= 1 and lands here, disabling the box.
				this.CHKWizardMode.IsEnabled = false;
			}
		}

		/// <summary>
		/// This method is used to initialize the resources of the StartPage page
		/// </summary>
		private void InitializeResources()
		{
			// Resources are applied first. The background is then replaced with a brush made from
			// the embedded GIF image, and a new bitmap and brush are built on every activation.
			this.ResourceManager.InitializeResources(this);

			////Set page Background
			this.Background = new ImageBrush(SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(Workflow.Wizards.SharePoint.PeopleAndGroups.Properties.Resources.SharePointUserManagementWizardImage, System.Drawing.Imaging.ImageFormat.Gif));
		}

		#endregion Private methods related to initialize

		/// <summary>
		/// This method is used to save the data in the StartPage control
		/// </summary>
		/// <returns>bool</returns>
		private bool Save()
		{
			// Only default mode resets anything. In advanced mode, Save leaves the event item as
			// it is.
			if (this.Wizard.WizardMode == WizardModes.DefaultMode)
			{
				//Need to check if at least 1 item has been configured
				if (this.EventItem.SharePointPeopleAndGroupsItemCollection.Count == 0)
				{
					//No item has been configured, reset the action and the item type
					this.EventItem.Action = UserManagementEventItem.ePeopleAndGroupsAction.Undefined;
					// The current item's type is reset along with the action, so both read as
					// Undefined afterwards. CurrentItem is dereferenced directly, so it must exist
					// when the collection is empty.
					this.EventItem.CurrentItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.Undefined;
				}
			}

			// Save never fails, so deactivation and validation always go on to the base class.
			return true;
		}

		#endregion Private methods

		#endregion Methods

		#region Fields

		/// <summary>
		/// Backs ResourceManager. It stays null until the first read.
		/// </summary>
		private ResManager _resourceManager;

		/// <summary>
		/// Backs SharePointValidation. It is built lazily when a host exists and is disposed in
		/// Dispose.
		/// </summary>
		private SharePoint.Common.SharePointValidation _sharePointValidation;

		#endregion Fields
	}
}
