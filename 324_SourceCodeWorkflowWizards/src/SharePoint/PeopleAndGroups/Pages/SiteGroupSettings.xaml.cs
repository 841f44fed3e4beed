/*
 * Shows and stores a SharePoint group's view-membership and edit-membership settings as two pairs
 * of radio buttons. Each activation sets the help index, applies localized resources and then
 * copies the group's current settings into the buttons. Leaving or validating the page copies the
 * checked buttons back into the group. The group comes from the item assigned to
 * SharePointPeopleAndGroupsItem, so that property must be set before the page activates. The
 * resource manager and the validation object are created lazily on first use and released in
 * Dispose.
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
	using SourceCode.Workflow.WizardFramework.Localization;

	/// <summary>
	/// Interaction logic for SiteGroupSettings.xaml
	/// </summary>
	public partial class SiteGroupSettings : WizardPage
	{
		//members
		public IWizardHostService _IWizardHostService;

		/// <summary>
		/// Item whose SharePointGroup the page reads and writes. It is exposed through
		/// SharePointPeopleAndGroupsItem and never created here, so a caller must assign it before
		/// LoadData or Save runs.
		/// </summary>
		public SharePointPeopleAndGroupsItem _SharePointPeopleAndGroupsItem;

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the SiteGroupSettings page.
		/// This is the default contrustructor which passes information
		/// about the event item to the base
		/// </summary>
		/// <param name="obj"> PersistableContainerObject eventItem</param>
		public SiteGroupSettings(PersistableContainerObject obj)
			: base(obj)
		{
			this.InitializeComponent();
			// Dispose removes this same handler on its disposing path.
			this.Loaded += new RoutedEventHandler(this.SiteGroupSettings_Loaded);
		}

		#endregion Constructor

		#region Properties

		/// <summary>
		/// Gets the eventItem of page
		/// This is the convienent method for referring to the page's EventItem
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
				// The validation object is built only once a wizard host is present. Without a
				// host, the getter returns whatever was last stored, which is null until something
				// is created or assigned.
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
		/// Gets or sets the Resource Manager
		/// </summary>
		public SourceCode.Workflow.WizardFramework.Localization.ResManager ResourceManager
		{
			get
			{
				if (_resourceManager == null)
				{
					// Built once on first access and then reused. Dispose disposes it and clears
					// the field, so a later read would build a new one.
					_resourceManager = new WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Common.Resources.Resource");
				}

				return _resourceManager;
			}
		}

		public CultureInfo CultureInfo
		{
			get
			{
				// Read on every call, so resource lookups follow any change to the thread's UI
				// culture.
				return CultureInfo.CurrentUICulture;
			}
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// This method is overridden to raise the initialized event of the page.
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
		}

		#region Events

		/// <summary>
		/// This method is overridden to perform the activate functionality and added to the page.
		/// </summary>
		/// <returns>bool</returns>
		protected override bool OnActivate()
		{
			//this method is called when user comes back to previous page
			if (this.Wizard == null)
			{
				//This is during designer , since there is no Wizard Host for design time
				this.InitializePage();
				// On both paths, initialization runs before LoadData, so resources are applied
				// before the radio buttons are set from the group.
				this.LoadData();
			}
			else
			{
				this.InitializePage();
				this.LoadData();
			}

			return base.OnActivate();
		}

		/// <summary>
		/// This method is overridden to perform the deactivate functionality  for the wizard.
		/// </summary>
		/// <returns>bool</returns>
		protected override bool OnDeactivate()
		{
			// Save writes the radio choices into the group before the base deactivation runs. A
			// false result would cancel leaving the page and skip the base call.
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
			// Repeats the write done on deactivate, so the group holds the chosen settings
			// whichever way the page is left.
			if (!this.Save())
			{
				return false;
			}

			return base.OnValidate();
		}

		/// <summary>
		/// This method is overridden to perform the set context functionality 
		/// when the designer is loaded in Visual Studio or pluggedin to Wizard Host
		/// </summary>
		protected override void OnSetPluginContext()
		{
			// Applies the help index and resources when the page is plugged into a host. Group
			// settings are not loaded here; that waits for activation.
			this.InitializePage();
			base.OnSetPluginContext();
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
		/// This method performs the disposing functions of the SiteGroupSetting.
		/// This can be considered as the destructor
		/// </summary>
		/// <param name="disposing"> bool</param>
		protected override void Dispose(bool disposing)
		{
			// Owned objects are disposed and the Loaded handler detached only when disposing is
			// true. The references below are cleared on both paths.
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

				if (_modalWindow != null)
				{
					((IDisposable)_modalWindow).Dispose();
					// The field is cleared right after disposal, so a repeated Dispose call finds
					// null and skips this block.
					_modalWindow = null;
				}

				this.Loaded -= new RoutedEventHandler(this.SiteGroupSettings_Loaded);
			}

			_sharePointPeopleAndGroupsItem = null;
			_IWizardHostService = null;
			_resourceManager = null;
			txbEditMembership = null;
			txbViewMembership = null;
			_sharePointValidation = null;

			base.Dispose(disposing);
		}

		#endregion Events

		#region Private methods

		private void SiteGroupSettings_Loaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// This method is used to initialize the controls of the SiteGroupSettings
		/// </summary>
		private void InitializePage()
		{
			// Set on every activation and every plug-in, before resources are applied.
			this.PageHelpIndex = "21020";

			//Helpindex for this page, see OH documentation
			this.InitializeResources();

			//Initialize component resources
		}

		/// <summary>
		/// This method is used to load the data for the controls of the SiteGroupSettings
		/// </summary>
		private void LoadData()
		{
			//Set the View Membership
			if (this.SharePointPeopleAndGroupsItem.SharePointGroup.ViewMembership == SharePointGroup.eViewMembership.Members)
			{
				// Only the two listed values select a button. Any other ViewMembership value
				// leaves both buttons as they were.
				this.radViewMembershipMembers.IsChecked = true;
			}
			else if (this.SharePointPeopleAndGroupsItem.SharePointGroup.ViewMembership == SharePointGroup.eViewMembership.Everyone)
			{
				this.radViewMembershipEveryone.IsChecked = true;
			}

			//Set the Edit Membership
			if (this.SharePointPeopleAndGroupsItem.SharePointGroup.EditMembership == SharePointGroup.eEditMembership.Owner)
			{
				// As with view membership, an EditMembership value other than Owner or Members
				// leaves both buttons untouched.
				this.radEditMembershipOwner.IsChecked = true;
			}
			else if (this.SharePointPeopleAndGroupsItem.SharePointGroup.EditMembership == SharePointGroup.eEditMembership.Members)
			{
				this.radEditMembershipMembers.IsChecked = true;
			}
		}

		/// <summary>
		/// This method is used to initialize the resources of the SiteGroupSettings page
		/// </summary>
		private void InitializeResources()
		{
			// Passes the whole page to the resource manager, which applies the localized resources
			// to it.
			this.ResourceManager.InitializeResources(this);
		}

		/// <summary>
		/// This method is used to save the data in the SiteGroupSettings control
		/// </summary>
		/// <returns>bool</returns>
		private bool Save()
		{
			//Save the View Membership
			if (this.radViewMembershipMembers.IsChecked.Value == true)
			{
				// The first checked button wins. If neither is checked, the group keeps its
				// earlier ViewMembership.
				this.SharePointPeopleAndGroupsItem.SharePointGroup.ViewMembership = SharePointGroup.eViewMembership.Members;
			}
			else if (this.radViewMembershipEveryone.IsChecked.Value == true)
			{
				this.SharePointPeopleAndGroupsItem.SharePointGroup.ViewMembership = SharePointGroup.eViewMembership.Everyone;
			}

			//Save the Edit Membership
			if (this.radEditMembershipOwner.IsChecked.Value == true)
			{
				// If neither edit button is checked, the group's EditMembership is left unchanged.
				this.SharePointPeopleAndGroupsItem.SharePointGroup.EditMembership = SharePointGroup.eEditMembership.Owner;
			}
			else if (this.radEditMembershipMembers.IsChecked.Value == true)
			{
				this.SharePointPeopleAndGroupsItem.SharePointGroup.EditMembership = SharePointGroup.eEditMembership.Members;
			}

			// Nothing here can fail, so deactivation and validation always go on to the base
			// class.
			return true;
		}

		#endregion Private methods

		#endregion Methods

		#region Fields

		/// <summary>
		/// Backs ResourceManager. It stays null until the first read.
		/// </summary>
		private ResManager _resourceManager;

		private IWizardHostService _wizardHostService;

		private SharePointPeopleAndGroupsItem _sharePointPeopleAndGroupsItem;

		private IModalWindow _modalWindow;

		/// <summary>
		/// Backs SharePointValidation. It is built lazily when a host exists and is disposed in
		/// Dispose.
		/// </summary>
		private Workflow.Wizards.SharePoint.Common.SharePointValidation _sharePointValidation;

		#endregion Fields
	}
}
