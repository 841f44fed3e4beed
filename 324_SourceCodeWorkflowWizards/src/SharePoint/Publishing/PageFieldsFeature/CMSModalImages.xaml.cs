/*
 * Lets the user browse a SharePoint site's image folders and pick one image, as a wizard page. The
 * constructor resolves the site URL and builds two K2ImageView panels: the location panel lists
 * image folders returned by the K2SPDocumentLibraries web service, and the image panel lists
 * thumbnails of a chosen folder's files. Picking a folder fills the image panel; picking a
 * thumbnail sets ImageName and ImageUri, which OnValidate requires before the page can complete.
 * The read button can point the browser at another site typed into the location text box. The
 * current site is held in _sharePointSite and is shared by every lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SourceCode.Workflow.WizardFramework;
using mDesign = SourceCode.Workflow.Design.SharePoint.Publishing;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.HostClientAPI;
using SourceCode.Workflow.Design.ServiceObjects;
using SourceCode.SmartObject.Authoring;
using System.Drawing.Imaging;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Common.Authentication;
using SourceCode.Workflow.Common.SharePoint;
using SourceCode.Workflow.Common.Validation;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.Publishing;
using SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.SharePoint.Common;
using System.Web.UI;
using System.Web;
using System.Reflection;
using System.Net;
using System.Net.Security;
using System.IO;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.WizardFramework.Authentication;
using XmlNamespaces = SourceCode.Workflow.Common.SharePoint.XmlNamespaces;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Serialization;
using SourceCode.SharePoint.WebServices;
using SourceCode.Framework.Serialization;
using SourceCode.Framework;
using System.Security.Cryptography;

namespace SourceCode.Workflow.Wizards.SharePoint.Publishing.PageFieldsFeature
{
	/// <summary>
	/// Interaction logic for CMSModalImages.xaml
	/// </summary>
	public partial class CMSModalImages : WizardPage
	{
		#region Fields

		#region Private Fields
		/// <summary>
		/// Created on first use by the ResourceManager property; Dispose disposes it if it exists.
		/// </summary>
		private ResManager _resourceManager = null;
		/// <summary>
		/// Backing field for both PublishingWizard and WizardHost, so setting either one changes
		/// both.
		/// </summary>
		private SourceCode.Framework.IWizardHostService _wizardHostService;
		private SourceCode.Framework.IModalWindow _modalWindow;
		private mDesign.PublishingPageField _publishingPageField;
		/// <summary>
		/// Maps generated image element names ("IMg_0", "IMg_1", ...) to file names; replaced each
		/// time a folder's images are loaded.
		/// </summary>
		private Hashtable _imageCollection;
		/// <summary>
		/// Upper panel that shows the site's image folders; filled by CreateSharePointFolderItem.
		/// </summary>
		private K2ImageView _k2IMgLocation;
		/// <summary>
		/// Lower panel that shows thumbnails of the selected folder's files; filled by
		/// CreateSharePointFolderIMgItem.
		/// </summary>
		private K2ImageView _k2IMg;
		private K2Uri _k2Uri;
		/// <summary>
		/// Credentials for the folder-listing web service; it lives as long as the page, so
		/// credentials entered after a failed call are reused on later listings.
		/// </summary>
		private CredentialCache _credentialCache = new CredentialCache();
		/// <summary>
		/// Thumbnail size for the image panel; the folder panel uses the smaller size below.
		/// </summary>
		private int _IMgWIDTH = 100;
		private int _IMgHEIGHT = 110;
		private int _IMgLocationWIDTH = 60;
		private int _IMgLocationHEIGHT = 70;
		SharePointValidation _sharePointValidation = null;
		private string _sharePointSite;
		private string _imageName;
		private string _imageUri;
		#endregion Private Fields

		#endregion

		#region Construction

		#region Normal constructor
		/// <summary>
		/// Registers only the Loaded handler; it does not create the image panels or set a site,
		/// unlike the constructor that takes a site.
		/// </summary>
		public CMSModalImages(PersistableContainerObject dataObj)
			: base(dataObj)
		{
			InitializeComponent();

			this.Loaded += new RoutedEventHandler(CMSModalImages_Loaded);
		}

		#endregion

		#region Normal constructor with parameters
		/// <summary>
		/// An empty SharePointSite makes the page resolve the site from the event's publishing
		/// server; otherwise the given string is used as is.
		/// </summary>
		public CMSModalImages(PersistableContainerObject dataObj, string SharePointSite)
			: base(dataObj)
		{
			InitializeComponent();

			this.Loaded += new RoutedEventHandler(CMSModalImages_Loaded);

			// Get SharePoint Site information
			if (SharePointSite.Length == 0)
			{
				// The required flag is true, so an empty or unresolvable server site counts as
				// invalid.
				bool isValid = IsValidSharePointSite(
					((PublishingPageBase)this.EventItem.PublishingPage).PublishingServer.SharePointSite, true);

				if (!isValid)
				{
					// Returning here skips creating the image collection and both image panels.
					this.ShowK2Error(K2TxTImageLocation, this.SharePointValidation.ErrorMessage);
					return;
				}
				else
					_sharePointSite = ((K2FieldPart)this.SharePointValidation.GetSharePointSite(
						((PublishingPageBase)this.EventItem.PublishingPage).PublishingServer.SharePointSite, this.WizardDefinition.SharePointSite)).DesignTimeValue;
			}
			else
				_sharePointSite = SharePointSite;
			// This is the initial, empty map; CreateSharePointFolderIMgItem replaces it when a
			// folder is loaded.
			_imageCollection = new Hashtable();
			//
			// hook the image file controls up with the K2ImageView panel
			//
			this._k2IMgLocation = new K2ImageView(this.LvLocation);
			this._k2IMgLocation.VerticalAlignment = VerticalAlignment.Center;
			this._k2IMgLocation.ImageHeight = _IMgLocationHEIGHT;
			this._k2IMgLocation.ImageWidth = _IMgLocationWIDTH;
			// Choosing a folder in this panel reloads the image panel through
			// MyK2IMgLocation_ItemSelected.
			this._k2IMgLocation.ItemSelected += new K2ImageView.ItemSelectedDelegate(MyK2IMgLocation_ItemSelected);

			this._k2IMg = new K2ImageView(this.LvImages);
			this._k2IMg.ImageHeight = _IMgHEIGHT;
			this._k2IMg.ImageWidth = _IMgWIDTH;
			// Choosing a thumbnail records the selection through MyK2IMg_ItemSelected.
			this._k2IMg.ItemSelected += new K2ImageView.ItemSelectedDelegate(MyK2IMg_ItemSelected);

			//
			// create some items for the ListView
			// 
			this.CreateSharePointFolderItem(this.SharePointSite);
		}

		#endregion

		#endregion Construction

		#region Properties

		#region Private Properties
		#region EventItem
		/// <summary>
		/// Casts DataObject to PublishingServerEvent; that cast returns null for any other data
		/// object type.
		/// </summary>
		private PublishingServerEventItem EventItem
		{
			get
			{
				return (DataObject as PublishingServerEvent).EventItem;
			}
		}
		#endregion EventItem
		#endregion Private Properties

		#region Public Properties
		#region Wizard
		public SourceCode.Framework.IWizardHostService PublishingWizard
		{
			get
			{
				return this._wizardHostService;
			}
			set
			{
				this._wizardHostService = value;
			}
		}
		#endregion Wizard

		#region WizardHost
		public SourceCode.Framework.IWizardHostService WizardHost
		{
			get
			{
				return this._wizardHostService;
			}
			set
			{
				this._wizardHostService = value;
			}
		}
		#endregion WizardHost

		#region Wizard Definition
		public mDesign.PublishingServerEventWizardDefinition WizardDefinition
		{
			get
			{
				// Yields null if the data object is not a PublishingServerEvent or its definition
				// is of another type.
				return ((DataObject as PublishingServerEvent) as SourceCode.Workflow.Authoring.Event).WizardDefinition as mDesign.PublishingServerEventWizardDefinition;
			}
		}

		#endregion Wizard Definition

		#region PublishingPageField
		public mDesign.PublishingPageField PublishingPageField
		{
			get
			{
				return this._publishingPageField;
			}
			set
			{
				this._publishingPageField = value;
			}
		}
		#endregion PublishingPageField

		#region SharePointSite
		public string SharePointSite
		{
			get
			{
				return this._sharePointSite;
			}
			set
			{
				this._sharePointSite = value;
			}
		}
		#endregion SharePointSite

		#region ImageName
		public string ImageName
		{
			get
			{
				return this._imageName;
			}
			set
			{
				this._imageName = value;
			}
		}
		#endregion ImageName

		#region ImageUri
		public string ImageUri
		{
			get
			{
				return this._imageUri;
			}
			set
			{
				this._imageUri = value;
			}
		}
		#endregion ImageUri

		#region SharePointValidation
		/// <summary>
		/// Created lazily, and only once a WizardHost is set; before that the getter returns null,
		/// which callers such as IsValidSharePointSite would dereference.
		/// </summary>
		public SharePointValidation SharePointValidation
		{
			get
			{
				if ((this.WizardHost != null) && (this._sharePointValidation == null))
				{
					this._sharePointValidation = new SharePointValidation(
						this.WizardHost, this.EventItem, this.EventItem.CredentialCache);
				}
				return this._sharePointValidation;
			}
			set
			{
				this._sharePointValidation = value;
			}
		}
		#endregion SharePointValidation

		#region ResourceManager
		public ResManager ResourceManager
		{
			get
			{
				if (this._resourceManager == null)
					this._resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources");
				return this._resourceManager;
			}
		}
		#endregion ResourceManager

		#region CultureInfo
		public System.Globalization.CultureInfo CultureInfo
		{
			get { return System.Globalization.CultureInfo.CurrentUICulture; }
		}
		#endregion CultureInfo
		#endregion Public Properties

		#endregion

		#region Base Method Overrides

		#region OnInitialized
		/// <summary>
		/// This method implements the WizardPage's OnInitialized method and is the first entry point into the wizard.
		/// </summary>
		/// <param name="e">EventArgs</param>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			
		}
		#endregion OnInitialized

		#region OnActivate
		/// <summary>
		/// This method implements the WizardPage's OnActivate method and is executed when a page is loaded into the Wizard.
		/// </summary>
		/// <returns>Boolean</returns>
		protected override bool OnActivate()
		{
			// Runs on every activation, so the location text box gets a fresh K2Field each time
			// the page is shown.
			InitializePage();
			return base.OnActivate();
		}
		#endregion OnActivate

		#region OnValidate
		/// <summary>
		/// This method should be overridden to validate input parameters or to set WizardFinished = false to cancel the page as complete.
		/// </summary>
		/// <returns>Boolean</returns>
		protected override bool OnValidate()
		{
			// Both values are set together in MyK2IMg_ItemSelected and cleared together when a
			// folder changes or the empty placeholder is picked, so either one empty means no
			// image is chosen.
			if (String.IsNullOrEmpty(ImageName) || String.IsNullOrEmpty(ImageUri))
			{
				ShowK2Error(this._k2IMg, this.ResourceManager.GetString("errorImageBrowserSelection", this.CultureInfo));
				return false;
			}
			else
				HideK2Error(this._k2IMg);

			// Save always returns true and its result is ignored here.
			Save();

			return base.OnValidate();
		}
		#endregion OnValidate

		#region OnSetPluginContext
		/// <summary>
		/// This method should be overridden to handle PluginContext for WizardPages
		/// </summary>
		protected override void OnSetPluginContext()
		{
			base.OnSetPluginContext();
		}
		#endregion OnSetPluginContext

		#region OnGetInfoTipText
		/// <summary>
		/// This method returns InfoTipText to the Host.
		/// </summary>
		/// <returns>String</returns>
		protected internal virtual string OnGetInfoTipText()
		{
			return this.ResourceManager.GetString("TODO_INFOTIP", this.CultureInfo);
		}
		#endregion OnGetInfoTipText

		#region Dispose
		/// <summary>
		/// This method disposes of the page when it has finished.
		/// </summary>
		/// <param name="disposing">Boolean</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Resource Manager Object
				if (this._resourceManager != null)
					this._resourceManager.Dispose();

				// PublishingPageField Object
				if (this._publishingPageField != null)
					this._publishingPageField.Dispose();

				// K2ImageView object
				if (this._k2IMgLocation != null)
				{
					// Unhooks the handler before disposing the panel so that the panel no longer
					// holds a reference to this page.
					this._k2IMgLocation.ItemSelected -= new K2ImageView.ItemSelectedDelegate(MyK2IMgLocation_ItemSelected);
					this._k2IMgLocation.Dispose();
					this._k2IMgLocation = null;
				}

				// K2ImageView object
				if (this._k2IMg != null)
				{
					this._k2IMg.ItemSelected -= new K2ImageView.ItemSelectedDelegate(MyK2IMg_ItemSelected);
					this._k2IMg.Dispose();
					this._k2IMg = null;
				}

				// Shared SP Web Services object
				if (this._sharePointValidation != null)
					this._sharePointValidation.Dispose();

				// Modal Window object
				if (this._modalWindow != null)
				{
					this._modalWindow.Dispose();
					this._modalWindow = null;
				}

				// PublishingPageField Object
				if (this._publishingPageField != null)
					this._publishingPageField.Dispose();

				// K2TextBox object
				if (this.K2TxTImageLocation != null)
				{
					this.K2TxTImageLocation.Dispose();
					this.K2TxTImageLocation = null;
				}
				this.Loaded -= new RoutedEventHandler(CMSModalImages_Loaded);
				this.Loaded -= new RoutedEventHandler(CMSModalImages_Loaded);
			}
			// These fields are cleared whether or not disposing is true.
			this._wizardHostService = null;
			this._resourceManager = null;
			this._credentialCache = null;
			this._imageCollection = null;
			this._k2Uri = null;
			this._publishingPageField = null;
			this._sharePointValidation = null;
			this._publishingPageField = null;
			base.Dispose(disposing);
		}
		#endregion Dispose

		#endregion Base Method Overrrides

		#region Events

		#region Private Events
		
		#region MyK2IMgLocation_ItemSelected
		/// <summary>
		/// Populated when the selction of an Image Collection item is changed.
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">EventArgs</param>
		private void MyK2IMgLocation_ItemSelected(object sender, EventArgs e)
		{
			// The sender is the clicked item; its Tag holds the folder name set in
			// CreateSharePointFolderItem.
			K2ImageViewItem selectedItem = sender as K2ImageViewItem;

			// Clears old thumbnails first; when the folder has files,
			// CreateSharePointFolderIMgItem clears the panel again itself.
			this._k2IMg.Clear();
			//
			// create some items for the ListView
			//
			this.CreateSharePointFolderIMgItem(SharePointSite, selectedItem.Tag.ToString());
			// A new folder discards any earlier pick, so OnValidate fails until a thumbnail in
			// this folder is chosen.
			this.ImageName = String.Empty;
			this.ImageUri = String.Empty;
		}
		#endregion MyK2IMgLocation_ItemSelected

		#region MyK2IMg_ItemSelected
		/// <summary>
		/// Populated when the selction of an Image Item is changed.
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">EventArgs</param>
		private void MyK2IMg_ItemSelected(object sender, EventArgs e)
		{
			K2ImageViewItem selectedItem = sender as K2ImageViewItem;
			// "EMPTY" marks the placeholder item added when a folder has no files; picking it
			// clears the selection rather than storing the placeholder.
			if (selectedItem.Tag.ToString() != "EMPTY")
			{
				this.ImageName = selectedItem.Name;
				this.ImageUri = selectedItem.Tag.ToString();
			}
			else
			{
				this.ImageName = String.Empty;
				this.ImageUri = String.Empty;
			}
		}
		#endregion MyK2IMg_ItemSelected

		#region CMDReadSharePointLocation_Click
		private void CMDReadSharePointLocation_Click(object sender, RoutedEventArgs e)
		{
			// An empty text box shows the empty-URL error without calling validation.
			if (!this.K2TxTImageLocation.IsEmpty)
			{
				// Validate
				bool isValidSharePointSite = this.IsValidSharePointSite(this.K2TxTImageLocation.K2Field, true);
				if (!isValidSharePointSite)
				{
					// Site invalid
					this.ShowK2Error(K2TxTImageLocation, SharePointValidation.ErrorMessage);
					return;
				}
				else
				{
					try
					{
						// A resolved value that is not an absolute URI makes the Uri constructor
						// throw, and the catch below shows an invalid-URL error.
						Uri sharePointSite = new Uri(((K2FieldPart)SharePointValidation.GetSharePointSite(
							this.K2TxTImageLocation, this.WizardDefinition.SharePointSite)).DesignTimeValue);

						//create some items for the ListView 
						LvLocation.Items.Clear();
						LvLocation.Items.Refresh();
						this._k2IMgLocation.Clear();
						// The Uri's string form becomes the shared site used by every later folder
						// and image lookup.
						this.SharePointSite = sharePointSite.ToString();
						this.CreateSharePointFolderItem(this.SharePointSite);
						// Old thumbnails belong to the previous site's folders, so they are
						// dropped.
						this._k2IMg.Clear();
					}
					catch
					{
						this.ShowK2Error(this.K2TxTImageLocation, SPSharedResources.errorInvalidURL);
					}
				}
			}
			else
			{
				ShowK2Error(this.K2TxTImageLocation, SPSharedResources.errorEmptySiteURL);
				return;
			}
		}
		#endregion CMDReadSharePointLocation_Click

		#region CMSModalImages_Loaded
		private void CMSModalImages_Loaded(object sender, RoutedEventArgs e)
		{
			// Both panels are made non-focusable once the page is loaded.
			this._k2IMgLocation.Focusable = false;
			this._k2IMg.Focusable = false;
		}
		#endregion CMSModalImages_Loaded

		#endregion

		#region Public Events
		#endregion

		#endregion

		#region Methods

		#region Private Methods

		#region IsValidSharePointSite
		/// <summary>
		/// Returns true only when EvaluateDesignTimeSharePointSite answers OK; in that case the
		/// definition's SharePointSite is replaced with the value that the call passed back by ref.
		/// </summary>
		private bool IsValidSharePointSite(Authoring.K2Field sharePointSite, bool required)
		{
			Authoring.K2Field designTimeSharePointSite = this.WizardDefinition.SharePointSite;

			bool returnValue = false;

			SourceCode.Framework.ModalWindowButtonTypes isValid = this.SharePointValidation.EvaluateDesignTimeSharePointSite(
				sharePointSite, ref designTimeSharePointSite, required);

			if (isValid == ModalWindowButtonTypes.OK)
			{
				this.WizardDefinition.SharePointSite = designTimeSharePointSite;
				returnValue = true;
			}

			return returnValue;
		}
		#endregion IsValidSharePointSite

		#region InitializeResources
		private void InitializeResources()
		{
			// Applies localized strings from the resource set to this page's controls.
			this.ResourceManager.InitializeResources(this);
		}
		#endregion InitializeResources

		#region CreateSharePointFolderItem
		#region Show Modal Libraries Dialog
		/// <summary>
		/// The parameter shadows the SharePointSite property; the list is built from the argument,
		/// not the stored value.
		/// </summary>
		internal void CreateSharePointFolderItem(string SharePointSite)
		{
			this.LvLocation.Items.Clear();

			Image img; System.Windows.Forms.DialogResult theDialogResult = System.Windows.Forms.DialogResult.Cancel;

			K2SPFolder[] Folder = null;
			K2SPDocumentLibraries _K2SPDocumentLibraries = new K2SPDocumentLibraries();

			// FormatURI(true) on this object gives the base URL that the web service path is
			// appended to.
			K2Uri k2Uri = new K2Uri((string)(SharePointSite));

			// Retries the folder lookup: a successful pass breaks out, and a failure prompts for
			// credentials and loops again only if the user answers OK; otherwise the panel is left
			// with whatever folders were added before the failure.
			do
			{
				try
				{
					// Set up the web service call.
					WebServices ws = new WebServices();
					// Binds the proxy to the site's "_vti_bin/K2SPDocumentLibraries.asmx" endpoint
					// with the page's credential cache.
					ws.SetProperties(_K2SPDocumentLibraries,
						k2Uri.FormatURI(true),
						"_vti_bin/K2SPDocumentLibraries.asmx",
						 this._credentialCache,
						false, SourceCode.Workflow.Design.DesignHelper.GetSmartObjectServerConnectionString()
					);

					// Uses an empty string as the argument to GetFolders.
					Folder = _K2SPDocumentLibraries.GetFolders("");

					foreach (K2SPFolder item in Folder)
					{
						// Keeps folders whose name contains IMAGES or PICTURES in any case; for
						// example "Site Pictures" is kept and "Documents" is skipped.
						if (item.Name.ToUpper().IndexOf("IMAGES") != -1 || item.Name.ToUpper().IndexOf("PICTURES") != -1)
						{
							// Skips folders whose name equals their list title, and folders with
							// no list title; for example a folder "Images" in the list "Images" is
							// left out, while "Images" in "Site Assets" is listed.
							if (item.Name != item.ParentListTitle && item.ParentListTitle != null)
							{
								img = new Image();
								BitmapImage bitMapImgObject = new BitmapImage();
								bitMapImgObject.BeginInit();
								// Each folder gets the same browser icon, read from an image
								// embedded in the assembly that defines
								// PublishingServerEventWizard.
								bitMapImgObject.StreamSource = typeof(PublishingServerEventWizard).Assembly.GetManifestResourceStream(
									"SourceCode.Workflow.Wizards.SharePoint.Publishing.Images.CMSBrowser.gif");
								bitMapImgObject.EndInit();
								img.Source = bitMapImgObject;
								img.ToolTip = this.ResourceManager.GetString("labelBrowseImagesFolderTooltip", this.CultureInfo);
								img.Tag = item.Name;
								img.Cursor = System.Windows.Input.Cursors.Hand;
								img.ForceCursor = true;
								K2ImageViewItem theViewImageItem = new K2ImageViewItem(img, item.ParentListTitle, item.Name);
								// The folder name is stored in the Tag so the selection handler
								// can load that folder's files.
								theViewImageItem.Tag = item.Name;
								this._k2IMgLocation.AddItem(theViewImageItem);
							}
						}
					}
					break;
				}
				catch (Exception ex)
				{
					// Shows the error text and asks for credentials for the service URL; the
					// answer updates _credentialCache and decides whether the loop tries again.
					theDialogResult = EventAssist.GetCorrectCredentials(_K2SPDocumentLibraries.Url, this._credentialCache, ex.Message, false);
				}

			} while (theDialogResult == System.Windows.Forms.DialogResult.OK);

			// The proxy is disposed after the loop ends, whether it ended in success or in a
			// cancelled prompt.
			_K2SPDocumentLibraries.Dispose();

			this.LvLocation.Visibility = Visibility.Visible;
		}
		#endregion
		#endregion CreateSharePointFolderItem

		#region CreateSharePointFolderIMgItem
		#region Show Modal Libraries Dialog
		/// <summary>
		/// IMgUri is a folder name taken from a location item's Tag, not a full URI; errors from
		/// any step are shown on the image panel rather than thrown.
		/// </summary>
		internal void CreateSharePointFolderIMgItem(string SharePointSite, string IMgUri)
		{
			try
			{
				K2SPFile[] imageFiles = null;
				Files fs = new Files(SharePointSite);
				// Lists the folder's files using the event item's credential cache, which is
				// separate from the page's cache used for the folder listing.
				imageFiles = fs.GetDocLibFiles(IMgUri, this.EventItem.CredentialCache);

				if (imageFiles != null && imageFiles.Length > 0)
				{
					this._k2IMg.Clear();
					this._imageCollection = new Hashtable();
					// Counter used to build unique element names; with three files the names are
					// IMg_0, IMg_1 and IMg_2, so the Hashtable.Add below never gets a duplicate
					// key.
					int i = 0;

					this._k2Uri = new K2Uri(SharePointSite);

					foreach (K2SPFile File in imageFiles)
					{
						BitmapImage bitMapImgObject = new BitmapImage();
						Image img = new Image();
						// Adds the wizard's certificate check to the process-wide callback for the
						// duration of this download; it is removed again after the item is added.
						ServicePointManager.ServerCertificateValidationCallback = 
							Delegate.Combine(ServicePointManager.ServerCertificateValidationCallback, 
							new RemoteCertificateValidationCallback(WizardHelper.ValidateServerCertificate)) 
							as RemoteCertificateValidationCallback;
						// The image URL is the formatted site base joined with the file's Url.
						HttpWebRequest imgWebReq = (HttpWebRequest)WebRequest.Create(this._k2Uri.FormatURI(true) + File.Url);
						// Sends the current Windows credentials for both Negotiate and NTLM to
						// this exact image URL.
						imgWebReq.Credentials = CreateCredential(this._k2Uri.FormatURI(true) + File.Url);
						ProxyCertification pc = new ProxyCertification(SourceCode.Workflow.Design.DesignHelper.GetSmartObjectServerConnectionString());
						pc.GetCertificateForSsl(imgWebReq);
						HttpWebResponse theResponse = (HttpWebResponse)imgWebReq.GetResponse();

						bitMapImgObject.BeginInit();
						// OnLoad reads the whole image into memory at EndInit, which is why the
						// response can be closed right after.
						bitMapImgObject.CacheOption = BitmapCacheOption.OnLoad;
						bitMapImgObject.StreamSource = theResponse.GetResponseStream();
						bitMapImgObject.EndInit();
						theResponse.Close();
						// Records the file name under the same generated name given to the Image
						// element below.
						this._imageCollection.Add("IMg_" + i.ToString(), File.Name);
						img.Name = "IMg_" + i.ToString();
						img.Source = bitMapImgObject;
						img.VerticalAlignment = VerticalAlignment.Center;
						img.HorizontalAlignment = HorizontalAlignment.Center;
						img.Visibility = Visibility.Visible;
						img.Margin = new Thickness(5, 5, 5, 5);
						img.Cursor = System.Windows.Input.Cursors.Hand;
						img.ForceCursor = true;
						img.Focusable = true;
						// The file's Url is stored as the Tag and becomes ImageUri when this
						// thumbnail is selected.
						img.Tag = File.Url;
						
						K2ImageViewItem theViewImageItem = new K2ImageViewItem(img, File.Name, File.Name);
						theViewImageItem.Tag = File.Url;
						//add the image collection to the view control
						this._k2IMg.AddItem(theViewImageItem);
						// Delegate.Remove takes off the callback added at the start of this
						// iteration, so the global callback does not grow with each file.
						ServicePointManager.ServerCertificateValidationCallback = 
							Delegate.Remove(ServicePointManager.ServerCertificateValidationCallback, 
							new RemoteCertificateValidationCallback(WizardHelper.ValidateServerCertificate)) 
							as RemoteCertificateValidationCallback;
						i++;
					}
				}
				else
				{
					// A null or empty file list shows three disabled 40x40 items: blank ones on
					// each side of a centred "no images" item.
					Image img2 = new Image();
					K2ImageViewItem theViewImageItem2 = new K2ImageViewItem(img2, null, null);
					theViewImageItem2.Height = 40; theViewImageItem2.Width = 40;
					theViewImageItem2.IsEnabled = false;
					this._k2IMg.AddItem(theViewImageItem2);

					img2 = new Image();
					img2.Source = (ImageSource)CommonMethods.CreateBitmapFromSource(
						SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources.No_Image, ImageFormat.Png);
					img2.Name = "IMg_NoImage";
					img2.VerticalAlignment = VerticalAlignment.Center;
					img2.HorizontalAlignment = HorizontalAlignment.Center;
					img2.Focusable = false;
					// This "EMPTY" Tag is the value that MyK2IMg_ItemSelected checks for.
					img2.Tag = "EMPTY";
					img2.Height = 40; img2.Width = 40;
					
					theViewImageItem2 = new K2ImageViewItem(img2, this.ResourceManager.GetString("errorNoImagesToDisplay"), "");
					theViewImageItem2.Tag = "EMPTY";
					theViewImageItem2.Height = 40; theViewImageItem2.Width = 40;
					theViewImageItem2.IsEnabled = false;
					this._k2IMg.AddItem(theViewImageItem2);

					img2 = new Image();
					theViewImageItem2 = new K2ImageViewItem(img2, null, null);
					theViewImageItem2.Height = 40; theViewImageItem2.Width = 40; 
					theViewImageItem2.IsEnabled = false;
					this._k2IMg.AddItem(theViewImageItem2);
				}
			}
			catch (Exception ex)
			{
				this.ShowK2Error(this._k2IMg, ex.Message);
			}
		}
		#endregion
		#endregion CreateSharePointFolderIMgItem

		#region CreateCredential

		/// <summary>
		/// Builds a cache that answers only for this exact URI, with the process's default
		/// credentials registered under both Negotiate and NTLM; Url must be absolute or the Uri
		/// constructor throws.
		/// </summary>
		public static CredentialCache CreateCredential(string Url)
		{
			NetworkCredential theNetworkCredential;

			CredentialCache cache = new CredentialCache();

			Uri newUri = new Uri(Url);
			theNetworkCredential = CredentialCache.DefaultCredentials.GetCredential(newUri, "Negotiate");
			cache.Add(newUri, "Negotiate", theNetworkCredential);
			theNetworkCredential = CredentialCache.DefaultCredentials.GetCredential(newUri, "NTLM");
			cache.Add(newUri, "NTLM", theNetworkCredential);

			return cache;
		}
		#endregion CreateCredential
		#region InitializePage
		private void InitializePage()
		{
			// Sets the page's help topic index.
			this.PageHelpIndex = "20019";

			this.LoadData();

			this.InitializeK2();
			this.InitializeResources();
		}
		#endregion InitializePage

		#region LoadData
		private void LoadData()
		{
		}
		#endregion LoadData

		#region InitializeK2
		private void InitializeK2()
		{
			// Binds the location text box to a new K2Field tied to the event item, so any earlier
			// entry in the box is replaced.
			this.K2TxTImageLocation.K2Field = new SourceCode.Workflow.Authoring.K2Field(this.EventItem);

			// Requires WizardHost to be set; the current wizard is passed as a PropertyWizard.
			SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(
				this.K2TxTImageLocation, this.WizardHost.CurrentWizard as SourceCode.Workflow.WizardFramework.PropertyWizard);

			SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties(this.K2TxTImageLocation, false);

			// Links the context browser button to the text box.
			this.K2TxTImageLocation.ContextBrowserButton = this.CMDK2CTXImageLocation;
		}
		#endregion InitializeK2
		#region Save
		private bool Save()
		{
			return true;
		}
		#endregion Save
		#endregion Private Methods

		#region Public Methods
		#endregion Public Methods

		#endregion Methods

	}
}
