using System;
using System.Globalization;
using System.Windows;
using SourceCode.Framework;
using SourceCode.Workflow.Design.SharePoint.Publishing;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.SharePoint.Common;

namespace SourceCode.Workflow.Wizards.SharePoint.Publishing
{
	/// <summary>
	/// Review and end trigger setup steps.
	/// </summary>
	public partial class CMSServerEnd : WizardPage
	{
		#region Fields

		/// <summary>
		/// Created lazily by ResourceManager and disposed in Dispose.
		/// </summary>
		private ResManager _resourceManager;
		private IWizardHostService _wizardHostService;
		private IModalWindow _modalWindow;
		private SharePointValidation _sharePointValidation;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="CMSServerEnd"/> class.
		/// </summary>
		/// <param name="dataObj">The data obj.</param>
		public CMSServerEnd(PersistableContainerObject dataObj)
			: base(dataObj)
		{
			InitializeComponent();
			this.Loaded += new RoutedEventHandler(CMSServerEnd_Loaded);
		}

		#endregion

		#region Properties
		private PublishingServerEventItem EventItem
		{
			// Throws NullReferenceException if the page's data object is not a
			// PublishingServerEvent, since the as-cast result is dereferenced directly.
			get { return (DataObject as PublishingServerEvent).EventItem; }
		}


		/// <summary>
		/// Provide access to the host, e.g. to the modal window.
		/// </summary>
		public IWizardHostService WizardHost
		{
			get { return _wizardHostService; }
			set { _wizardHostService = value; }
		}

		/// <summary>
		/// Get the wizard definition
		/// </summary>
		public PublishingServerEventWizardDefinition WizardDefinition
		{
			get { return (DataObject as PublishingServerEvent).WizardDefinition as PublishingServerEventWizardDefinition; }
		}

		/// <summary>
		/// Get the SharePoint validation helper.
		/// </summary>
		public SharePointValidation SharePointValidation
		{
			get
			{
				// Stays null until a host is assigned; once created the same instance is reused,
				// so later changes to EventItem's credentials are not picked up.
				if (WizardHost != null && _sharePointValidation == null)
				{
					_sharePointValidation = new SharePointValidation(WizardHost, EventItem, EventItem.CredentialCache);
				}

				return _sharePointValidation;
			}

			set { _sharePointValidation = value; }
		}

		/// <summary>
		/// Get the resource manager for the wizard
		/// </summary>
		public ResManager ResourceManager
		{
			get
			{
				if (_resourceManager == null)
				{
					// It's resource file is different since it's in the top level wizard project
					_resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources");
				}
				return _resourceManager;
			}
		}

		/// <summary>
		/// Retrieve the culture used to retrieve the resource strings, which is the current UI culture.
		/// </summary>
		public CultureInfo CultureInfo
		{
			get { return CultureInfo.CurrentUICulture; }
		}
		#endregion

		#region Overrides

		/// <summary>
		/// Activate the page.
		/// </summary>
		protected override bool OnActivate()
		{
			LoadData();

			return base.OnActivate();
		}

		/// <summary>
		/// Deactivate the page.
		/// </summary>
		protected override bool OnDeactivate()
		{
			// Saving on both deactivate and validate means leaving the page in either direction
			// marks the wizard configured, not only finishing it.
			Save();

			return base.OnDeactivate();
		}

		/// <summary>
		/// Validate the page.
		/// </summary>
		protected override bool OnValidate()
		{
			// Save always returns true, so validation never fails on account of this page; the
			// outcome comes from the base class alone.
			Save();

			return base.OnValidate();
		}

		/// <summary>
		/// Retrieve the infotip text for the page.
		/// </summary>
		protected internal virtual string OnGetInfoTipText()
		{
			// The key is looked up in the current UI culture; a missing entry comes back from
			// ResManager rather than being handled here.
			return ResourceManager.GetString("TODO_INFOTIP", this.CultureInfo);
		}

		/// <summary>
		/// Set the context of the page.
		/// </summary>
		protected override void OnSetPluginContext()
		{
			base.OnSetPluginContext();

			InitializePage();
		}

		/// <summary>
		/// Releases unmanaged and  optionally managed resources
		/// </summary>
		/// <param name="disposing">If set to true, releases all (disposes) unmanaged and managed resources.  If false then
		/// releases only resources that are not being finalized by the garbage collector.
		/// </param>
		protected override void Dispose(Boolean disposing)
		{
			if (disposing)
			{
				if (_resourceManager != null)
				{
					this._resourceManager.Dispose();
				}

				if (_sharePointValidation != null)
				{
					_sharePointValidation.Dispose();
				}

				if (_modalWindow != null)
				{
					// Nulled here so a second Dispose call does not dispose the window twice.
					_modalWindow.Dispose();
					_modalWindow = null;
				}

				/* Detach from events here */
				this.Loaded -= new RoutedEventHandler(CMSServerEnd_Loaded);
			}

			// These references are cleared even when disposing is false, so after any Dispose call
			// the lazy getters build fresh instances on next access rather than reusing disposed
			// ones.
			_wizardHostService = null;
			_resourceManager = null;
			_sharePointValidation = null;

			base.Dispose(disposing);
		}


		#endregion

		#region Events

		/// <summary>
		/// When the user control is loaded.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CMSServerEnd_Loaded(object sender, RoutedEventArgs e)
		{
		}
		#endregion Events

		#region Methods

		private void InitializePage()
		{
			// Help topic identifier consumed by the wizard framework; it is kept as a string, not
			// a number.
			this.PageHelpIndex = "20002";

			// Load any data first since the resources might display that data.
			this.LoadData();

			this.InitializeResources();
		}

		private void LoadData()
		{
		}

		/// <summary>
		/// Initialize the page's text.
		/// </summary>
		private void InitializeResources()
		{
			// Must run before the background is set so that resource-driven initialization cannot
			// overwrite the branded image.
			ResourceManager.InitializeResources(this);

			// Load images and miscellaneous UI labels.
			this.Background = new System.Windows.Media.ImageBrush(CommonMethods.CreateBitmapFromSource(global::SourceCode.Workflow.Wizards.Resources.SharePointPublishingWizardImage, System.Drawing.Imaging.ImageFormat.Gif));
		}

		/// <summary>
		/// Marks the wizard as configured.
		/// </summary>
		private bool Save()
		{
			(EventItem.Event.WizardDefinition as PublishingServerEventWizardDefinition).IsWizardConfigured = true;
			return true;
		}
		#endregion
	}
}
