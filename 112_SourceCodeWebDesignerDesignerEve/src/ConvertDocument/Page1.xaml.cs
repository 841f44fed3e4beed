/*
 * Drives one step of an event wizard that picks a SharePoint site, a document library or folder, a
 * referenced document field and a conversion type, then writes the choices back into the
 * activity's wizard XML. Initialize reads saved values from the activity XML and from the
 * application's input data, fills the referenced-document combo, and starts two asynchronous web
 * service calls whose callbacks build the site tree and fill the type combo. Selecting a site asks
 * the service for its libraries and folders, which buildListView and addFolders turn into the
 * ItemsList tree. Selecting an item there sets Folder and DocumentLibraryName, which
 * ApplyToActivity stores. The loading flags, the two loader animations and the cached SmartObject
 * connection string are shared by Initialize, the selection handlers and the callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.DesignerPlugin.General;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.ServiceModel;
using SourceCode.WebDesigner.DesignerPlugin.General.Service;
using SilverlightServiceReference = SourceCode.WebDesigner.DesignerPlugin.General.Service;
using System.IO.IsolatedStorage;
using System.ServiceModel.Channels;
using System.Text;

namespace SourceCode.WebDesigner.Designer.Events.WDE.ConvertDocument
{
	public partial class Page1 : UserControl, IWizardControl, IEventWizardControl, IDisposable
	{
		/// <summary>
		/// Host container set by SetWizardContainer; Initialize calls InvokeCancel on it when no
		/// referenced document can be offered, so the container must be set before Initialize.
		/// </summary>
		WizardContainer _wizardContainer;
		
		/// <summary>
		/// Set by OnClose; once true, most error handlers stop showing messages.
		/// </summary>
		private bool windowClosed = false;
		public string webSerUrl = string.Empty;
		public string selectedSite = string.Empty;
		
		/// <summary>
		/// Compared, brace-free and lower-case, with each list Id in buildListView; a matching list
		/// is shown dimmed and not selectable.
		/// </summary>
		private string currentSiteListId = string.Empty;
		public string selectedLibrary = string.Empty;
		public string activityName = string.Empty;
		/// <summary>
		/// True from the sites request in Initialize until buildTreeView runs; UserControl_Loaded
		/// stops Loader only while this is false, so a request already running keeps its animation.
		/// </summary>
		private bool _isLoadingLeft = false;
		/// <summary>
		/// True from SiteTree_SelectionChanged until buildListView runs; UserControl_Loaded hides
		/// the overlay and stops loaderLists only while this is false.
		/// </summary>
		private bool _isLoadingRight = false;
		public string selectedFolder = string.Empty;
		public string fullListUrl = string.Empty;
		public string saveAsDocumentType = string.Empty;
		/// <summary>
		/// Returned by ContextBrowserType: "Wizards" by default, "NoContextWizards" when the
		/// process field is not allowed after the internal event data.
		/// </summary>
		private string contextBrowser = string.Empty;
		/// <summary>
		/// Values for the current ItemsList selection, assigned only in ListTree_SelectionChanged;
		/// Folder and DocumentLibraryName are what ApplyToActivity writes, so they stay empty until
		/// the user changes that selection.
		/// </summary>
		private string SelectedSiteUrl = string.Empty;
		private string Folder = string.Empty;
		private string DocumentLibraryName = string.Empty;
		private string FullUrl = string.Empty;
		public string savedList = string.Empty;
		public string currentListName = string.Empty;
		private bool _isDisposed = false;
		/// <summary>
		/// Site list from the latest sites response, read by buildTreeView and the recursive
		/// PopulateTree; it is cleared in buildTreeView's finally, so PopulateTree can only use it
		/// during that callback.
		/// </summary>
		XDocument docSitesXML;
		public bool ListSelectionChanged = false;
		public bool isBack;
		private string SharePointUrl = string.Empty;
		private string smoConnectionString = string.Empty;
		private string siteUrl = string.Empty;
		/// <summary>
		/// Path accumulated by getFoldersFromTree; kept in a field so the catch there can return
		/// what was built before the walk stopped.
		/// </summary>
		private string currentItemfolders = "";
		private string currentDocumentName = string.Empty;
		
		public Page1()
		{
			InitializeComponent();
			// Library and folder items can't be dragged.
			ItemsList.AllowDragDrop = false;
		}

		#region IWizardControl Members

		/// <summary>
		/// Returns false and BeginAsynchronousIsComplete does nothing; completeness is reported
		/// synchronously through IsComplete.
		/// </summary>
		public bool WaitForAsynchronousIsComplete()
		{
			return false;
		}

		public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
		{
			
			

		}

		public int HelpId
		{
			get { return -1; }
		}

		public bool ShowDataFieldsInContextBrowser
		{
			get { return true; }
		}

		public bool ShowReferenceFieldsInContextBrowser
		{
			get { return true; }
		}

		public bool IsMinMaxButtonEnabled
		{
			get
			{
				return false;
			}
			set
			{
				// Assigning to value has no effect outside the setter, so the property reads false
				// whatever is assigned.
				value = false;
			}
		}

		public void OnPageSizeMaximized(Size newSize)
		{

		}

		public void OnPageSizeRestored()
		{

		}

		/// <summary>
		/// Returns true in every case; the selection checks live in BeforeNext and TryFinish.
		/// </summary>
		public bool IsComplete(bool showMessages)
		{
			return true;
		}

		/// <summary>
		/// Rewrites the Value of four Property elements in the activity's wizard XML. Each is found
		/// by its Name child through Single, so a missing or repeated property throws, the message
		/// is shown, and WizardEventXml keeps its old text because the new string is assigned only
		/// after all four values are set. Example: library "Docs" and folder "A/B" selected give
		/// LibraryName "Docs" and FolderName "A/B".
		/// </summary>
		public void ApplyToActivity(Activity activity)
		{
			activity.WizardEventXml = activity.WizardEventXml;
			

			XDocument x = null;
			XElement root = null;
			XElement listName = null;
			XElement folderElement = null;
			XElement fileElement = null;
            XDocument docWizardXML = null;
            XElement urlElement = null;
            XElement typeElement = null;
			XElement designSiteUrlElement = null;

			try
			{
				x = XDocument.Parse(activity.WizardEventXml);
				//current element values on the xml
                var properties = from _prop in x.Root.Element("EventItemProperties").Elements()
                                 select _prop;
				// Single throws when no Property or more than one Property has this Name.
				designSiteUrlElement = properties.Single(tmp => tmp.Element("Name").Value == "SharePointURL").Element("Value");
				listName = properties.Single(tmp => tmp.Element("Name").Value == "LibraryName").Element("Value");
                folderElement = properties.Single(tmp => tmp.Element("Name").Value == "FolderName").Element("Value");
                typeElement = properties.Single(tmp => tmp.Element("Name").Value == "ContentType").Element("Value");

				//new vales to store
				designSiteUrlElement.Value = selectedSite;
				listName.Value = DocumentLibraryName;
				folderElement.Value = Folder;
				// The displayed text is stored, not the item data; populateConversionTypes adds
				// each type with its display name as text and its extension as data.
				typeElement.Value = cboType.SelectedItemText;
				
				activity.WizardEventXml = x.ToString();


				return;
			}
			catch (Exception ex)
			{
				
				if (!windowClosed)
					MainPage.ShowMessage(ex.Message, false);
				return;
			}
			finally
			{
				if (root != null)
				{
					root = null;
				}

				if (x != null)
				{
					x = null;
				}

				if (listName != null)
				{
					listName = null;
				}
				if (folderElement != null)
				{
					listName = null;
				}

				if (docWizardXML != null)
				{
					docWizardXML = null;
				}

				if (urlElement != null)
				{
					urlElement = null;
				}

				if (typeElement != null)
				{
					typeElement = null;
				}

				if (designSiteUrlElement != null)
				{
					designSiteUrlElement = null;
				}
			}
		}

		#endregion

		#region IWizardControl Members


		public void SetWizardContainer(WizardContainer wizardContainer)
		{
			this._wizardContainer = wizardContainer;
		}

		#endregion

		public void OnActivated() {
		}

		/// <summary>
		/// Copies the current selections into the public fields when the page is left. ItemsList
		/// data is the library name for a library node and the folder XML text for a folder node.
		/// With nothing selected in either tree the property access throws and the message is
		/// shown.
		/// </summary>
		public void OnDeactivated() {
			try
			{
				selectedLibrary = ItemsList.SelectedItem.Data.ToString();
				// Site tree items carry the site's XElement as data, and its Url value becomes
				// selectedSite.
				selectedSite = MainApplication.SelectSingleNode(SiteTree.SelectedItem.Data as XElement, "/Url").Value;
			}
			catch (Exception ex)
			{
				MainPage.ShowMessage(ex.Message, false);
			}
		}

		#region IWizardControl Members

		public string PageTitle
		{
			get
			{
				return WDE.Resources.WizardStepHeading;
			}
		}

		#endregion

		#region IWizardControl Members


		public string PageHeading
		{
			get
			{
				return activityName;
			}
		}

		public double RequiredHeight
		{
			get { return 329; }
		}

		public double RequiredWidth
		{
			get { return 558; }
		}

		public bool RequiresContextBrowser
		{
			get { return true; }
		}

		public bool RequiresIcon
		{
			get { return true; }
		}

		public bool RequiresUsersSearch
		{
			get { return false; }
		}

		/// <summary>
		/// Blocks Next until both a site and an ItemsList item with data are selected, showing the
		/// same message for either case.
		/// </summary>
		public bool BeforeNext()
		{
			if ((SiteTree.SelectedItem == null) || (ItemsList.SelectedItem == null))
			{
				MainPage.ShowMessage(WDE.Resources.SelectListMessage.ToString(), false);
				return false;
			}
			if (ItemsList.SelectedItem.Data != null)
			{
				return true;
			}
			else
			{
				MainPage.ShowMessage(WDE.Resources.SelectListMessage.ToString(), false);
				return false;
			}
		}



		public bool BeforeBack()
		{
			return true;
		}

		public bool ForceAllowNextButton()
		{
			return false;
		}

		public bool ForceAllowBackButton()
		{
			return false;
		}

		/// <summary>
		/// Collects one line for each missing choice and shows them together. Example: no library
		/// and no conversion type give two lines, the DocumentsHeading text and the SaveAs text,
		/// and false is returned.
		/// </summary>
		public bool TryFinish()
		{
			StringBuilder errorMessage = new StringBuilder();
			try {
				if ((SiteTree.SelectedItem == null) || (ItemsList.SelectedItem == null))
				{
					errorMessage.Append(WDE.Resources.DocumentsHeading.ToString() + System.Environment.NewLine);
				}
				else
				{
                    if (ItemsList.SelectedItem.Data == null)
                    {
                        errorMessage.Append(WDE.Resources.DocumentsHeading.ToString() + System.Environment.NewLine);
                    }
				}

				if (cboRefDocs.SelectedItemData == null)
				{
					errorMessage.Append(WDE.Resources.ReferencedDocument.ToString() + System.Environment.NewLine);
				}

				if (cboType.SelectedItemData == null)
				{
					errorMessage.Append(WDE.Resources.SaveAs.ToString() + System.Environment.NewLine);
				}

				if (errorMessage.Length > 0)
				{
					MainPage.ShowMessage(errorMessage.ToString(), false);
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				MainPage.ShowMessage(ex.Message, false);
				return false;
			}
			
		}

		#endregion

		#region IWizardControl Members


		/// <summary>
		/// Reads as a default Point; the setter ignores the value.
		/// </summary>
		public Point Location
		{
			get
			{
				return new Point();
			}
			set
			{

			}
		}

		#endregion
		#region IWizardControl Members


		public void OnClose()
		{
			windowClosed = true;
		}

		#endregion

		#region IWizardControl Members

		public bool ContextBrowserUsesSilverlightDragDrop
		{
			get { return true; }
		}

		public string ContextBrowserType
		{
			get { return contextBrowser; }
		}

		public string ContextBrowserHeading
		{
			get { return ""; }
		}

		public void SetDragPanel(Panel panel)
		{

		}

		#endregion

		#region IWizardControl Members

		/// <summary>
		/// Reports the page as initialized at once, without waiting for the asynchronous calls that
		/// Initialize starts.
		/// </summary>
		public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
		{
			onInitializationCompleted(this);
		}

		#endregion
		
		#region IWizardControl Members


		public void SetPages(List<IWizardControl> eventWizardPages)
		{
			
		}

		#endregion


		/// <summary>
		/// Buffer and message limits are raised to Int32.MaxValue so large site and folder lists
		/// fit in one response. The finally only clears the local variable after the return value
		/// has been taken, so the caller still gets the binding.
		/// </summary>
		internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode) {

			BasicHttpBinding result = new BasicHttpBinding(securityMode);
			try 
			{
				result.MaxBufferSize = Int32.MaxValue;
				result.MaxReceivedMessageSize = Int32.MaxValue;
				result.CloseTimeout = new TimeSpan(0, 59, 00);
				result.OpenTimeout = new TimeSpan(0, 53, 00);
				result.ReceiveTimeout = new TimeSpan(0, 30, 00);
				result.SendTimeout = new TimeSpan(0, 21, 00);
				result.Security.Mode = securityMode;
				return result;
			}
			finally
			{
				if (result != null)
				{
					result = null;
				}
			}
		}

		/// <summary>
		/// Fills the labels, restores saved settings, builds the referenced-document combo, then
		/// starts the sites request (only when a SharePoint URL is known) and the conversion-types
		/// request. Any exception is reported through the catch and the remaining steps are
		/// skipped.
		/// </summary>
		public void Initialize(Process process, Activity activity)
		{


			XDocument docXMLResults = null;
			XDocument docWizardXML = null;
			EndpointAddress address = null;
			BasicHttpBinding webServiceBinding = null;
			Dictionary<string, string> allowedReferences = null;
			Dictionary<string, string> originalList = null;
			Dictionary<string, string> usedList = null;
			General gen = null;
			try
			{


				contextBrowser = "Wizards";
				lblOutputLocation.Text = WDE.Resources.OutputLocation;
				frameControl.Text = WDE.Resources.ConvertDocumentPage1HelperText;
				lblListHeader.Text = WDE.Resources.DocumentsHeading;
				lblReferencedDocument.Text = WDE.Resources.ReferencedDocument;
				lblSiteHeader.Text = WDE.Resources.SitesHeading;
				lblSaveAs.Text = WDE.Resources.SaveAs;
				lblUpdateFiels.Text = WDE.Resources.UpdateFields;
				rdbYes.Content = WDE.Resources.Yes;
				rdbNo.Content = WDE.Resources.No;
				string webservicepath = string.Empty;
				// Two XML sources: the application input data, a list of Property elements with
				// Name and Value, and the activity's wizard XML with saved settings.
				docXMLResults = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
				docWizardXML = XDocument.Parse(activity.WizardEventXml);
				webservicepath = MainApplication.SelectSingleNode(docWizardXML.Root, "Event/EventPageDetails/WebServiceURL").Value.ToString();
				selectedSite = MainApplication.SelectSingleNode(docWizardXML.Root, "/Event/EventItemProperties/Property[Name='SharePointURL']/Value").Value.ToString();
				// The saved library name is kept in selectedLibrary, used for matching in
				// buildListView, and in savedList.
				selectedLibrary = MainApplication.SelectSingleNode(docWizardXML.Root, "/Event/EventItemProperties/Property[Name='LibraryName']/Value").Value.ToString();
				this.savedList = MainApplication.SelectSingleNode(docWizardXML.Root, "/Event/EventItemProperties/Property[Name='LibraryName']/Value").Value.ToString();
				selectedFolder = MainApplication.SelectSingleNode(docWizardXML.Root, "/Event/EventItemProperties/Property[Name='FolderName']/Value").Value.ToString();
				saveAsDocumentType = MainApplication.SelectSingleNode(docWizardXML.Root, "/Event/EventItemProperties/Property[Name='ContentType']/Value").Value.ToString();
				fullListUrl = MainApplication.SelectSingleNode(docWizardXML.Root, "/Event/EventPageDetails/FullListUrl").Value;

				// The saved type is set as both text and data before populateConversionTypes adds
				// the service's types; with no saved type the combo's first entry is selected.
				if (!string.IsNullOrEmpty(this.saveAsDocumentType))
				{
					cboType.SelectedItemText = saveAsDocumentType;
					cboType.SelectedItemData = saveAsDocumentType;
				}
				else
				{
					cboType.SelectFirst();
				}

				activityName = activity.DisplayName;
				// The page-level SharePoint URL wins; the input data's SiteUrl is used only when
				// this is absent and the input data has a ListId property.
				XElement sharePointURLXML = docWizardXML.Element("Event").Element("EventPageDetails").Element("SharePointUrl");
				if (sharePointURLXML != null) 
				{
					this.SharePointUrl = sharePointURLXML.Value;
				}
				
				if (docXMLResults.Root.Elements("Property").Elements().Where(tmp => tmp.Name == "Name" && tmp.Value == "ListId").Count() > 0)
				{
					// Single throws if ListId is present but ListName is missing or repeated.
					currentListName = docXMLResults.Root.Elements("Property").Elements().Where(tmp => tmp.Name == "Name" && tmp.Value == "ListName").Single().Parent.Element("Value").Value;
					if (string.IsNullOrEmpty(this.SharePointUrl))
					{
						this.SharePointUrl = docXMLResults.Root.Elements("Property").Elements().Where(tmp => tmp.Name == "Name" && tmp.Value == "SiteUrl").Single().Parent.Element("Value").Value;
					}
				}
				// A relative service path is prefixed with the application root. An absolute
				// "http..." path is used as it is.
				if (!(webservicepath.ToLower().StartsWith("http")))
				{
					webSerUrl = MainApplication.MainApplicationControl.RootURL + webservicepath;
				}
				else
				{
					webSerUrl = webservicepath;
				}

				gen = new General();
				allowedReferences = gen.GetRelatedContentFieldMetaDataDetails(activity.FromLines, XDocument.Parse(activity.WizardEventXml), activity.Level);

				// Falls back to "WFIProcessField", so this value is empty only when the node
				// exists with an empty value.
				string requiredInternalEventValue = string.Empty;
                if (MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue") != null) 
				{
					requiredInternalEventValue = MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue").Value;
				}
				else
				{
					requiredInternalEventValue = "WFIProcessField";
				}


				docXMLResults = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
				// SingleOrDefault gives an empty name when ListName is missing, but still throws
				// when it is repeated.
				string listName = docXMLResults.Root.Elements("Property").Elements().Where(tmp => tmp.Name == "Name" && tmp.Value == "ListName").Select(tmp => tmp.Parent.Element("Value").Value).SingleOrDefault() ?? string.Empty;
                // Braces are removed from the list name so that the "{0}" placeholder in the label
                // does not show them. The field is set to the raw name again further down.
                currentListName = listName.Replace("{", "").Replace("}", "");
				// Makes sure the current-document process field is offered even if it isn't among
				// the related content fields.
				if (!(allowedReferences.Keys.Contains("WFIProcessField")))
				{
					allowedReferences.Add("WFIProcessField", WDE.Resources.SelectCurrentDocumentContentField.Replace("{0}", this.currentListName));
				}


				this.siteUrl = docXMLResults.Root.Elements("Property").Elements().Where(tmp => tmp.Name == "Name" && tmp.Value == "SiteUrl").Select(tmp => tmp.Parent.Element("Value").Value).SingleOrDefault() ?? string.Empty;
				this.currentListName = listName;
				Dictionary<string, string> notAllowed = null;
				// Fields that may not be referenced after the internal event data; these are left
				// out of the combo.
				notAllowed = gen.NotAllowedAfterInternalEventData(activity.FromLines, XDocument.Parse(activity.WizardEventXml));

				usedList = new Dictionary<string, string>();
				originalList = new Dictionary<string, string>();

				// When the process field itself is not allowed, the context browser type switches
				// to "NoContextWizards".
				if (notAllowed.ContainsKey("WFIProcessField"))
				{
					contextBrowser = "NoContextWizards";
				}
				string indexvalue = string.Empty;
				// Keys are either XML holding a ContentFieldName element or a plain field name. An
				// entry is added only if its field name hasn't been seen, it isn't in notAllowed,
				// and its display text isn't used yet. Example: two keys that both name field
				// "Doc" add one item, and two fields with the same display text also add one item.
				foreach (KeyValuePair<string, string> k in allowedReferences)
				{
					string keyName = string.Empty;


					try
					{
						keyName = XDocument.Parse(k.Key).Root.Element("ContentFieldName").Value;
					}
					catch
					{
						// A key that isn't XML is used as the field name as it stands.
						keyName = k.Key.ToString();
					}

					bool ok = true;
					if (!(originalList.ContainsKey(keyName)))
					{
						originalList.Add(keyName, keyName);
					}
					else
					{
						ok = false;
					}

					if ((!notAllowed.ContainsKey(keyName)) & (!usedList.ContainsValue(k.Value)))
					{
						if (ok)
						{
							usedList.Add(k.Key, k.Value);
							if (keyName == "WFIProcessField")
							{
								cboRefDocs.AddItem(WDE.Resources.SelectCurrentDocumentContentField.Replace("{0}", this.currentListName), k.Key);
								// Remembers the process field's key so it can be preselected when
								// no required value is given.
								indexvalue = k.Key;
							}
							else 
							{
								cboRefDocs.AddItem(k.Value, k.Key);
							}
						}
					}
				}



				// With nothing to reference, the wizard is cancelled and neither web service
				// request is started.
				if (cboRefDocs.ItemCount == 0)
				{
					if (!this.windowClosed)
					{
						MainPage.ShowMessage(WDE.Resources.UpdateDocumentnoItemsToUpdate, false); 
					}
					this._wizardContainer.InvokeCancel();
					return;
				}


				// Preselects by the required internal event value; the else branch runs only when
				// that node exists but is empty.
				if (!string.IsNullOrEmpty(requiredInternalEventValue))
				{
					cboRefDocs.SelectedItemData = requiredInternalEventValue;
					cboRefDocs.Select();
				}
				else
				{
					if (cboRefDocs.ItemCount > 0)
					{
						if (!notAllowed.ContainsKey("WFIProcessField"))
						{
							cboRefDocs.SelectedItemData = indexvalue;
							cboRefDocs.Select();


						}
						else
						{
							cboRefDocs.SelectFirst();
							cboRefDocs.Select();
						}
					}
				}
				address = new EndpointAddress(webSerUrl);
				// The security mode follows the URL scheme: an address starting with "https" uses
				// Transport, any other uses None.
				webServiceBinding = GetWebServiceBinding(address.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
				// Without a SharePoint URL no sites are requested and the site tree stays empty.
				if (!string.IsNullOrEmpty(this.SharePointUrl))
				{

					_isLoadingLeft = true;
					Loader.StartAnimation();
					SilverlightServiceReference.SilverlightServiceSoapClient silverLightClient = new SilverlightServiceReference.SilverlightServiceSoapClient(webServiceBinding, address);
					// The SmartObject server value is read once from the input data and cached;
					// every client sends it through CustomHeaderBehavior.
					if (string.IsNullOrEmpty(this.smoConnectionString))
					{
						this.smoConnectionString = docXMLResults.Root.Elements("Property").Elements().Where(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Single().Parent.Element("Value").Value;
					}

                    silverLightClient.Endpoint.Behaviors.Add(new CustomHeaderBehavior(this.smoConnectionString));
					silverLightClient.getSharepointSitesCompleted += buildTreeView;
					
					silverLightClient.getSharepointSitesAsync(SharePointUrl);
				}
				
					// A second client is always created for the conversion types. Both callbacks
					// stop Loader, so whichever response arrives first ends that animation.
					SilverlightServiceReference.SilverlightServiceSoapClient silverLightClientX = new SilverlightServiceReference.SilverlightServiceSoapClient(webServiceBinding, address); 
					if (string.IsNullOrEmpty(this.smoConnectionString)) 
					{
						this.smoConnectionString = docXMLResults.Root.Elements("Property").Elements().Where(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Single().Parent.Element("Value").Value;
					}
                    silverLightClientX.Endpoint.Behaviors.Add(new CustomHeaderBehavior(this.smoConnectionString));

				silverLightClientX.getDocumentConversionTypesCompleted += populateConversionTypes;
				silverLightClientX.getDocumentConversionTypesAsync();

			}
			catch (Exception ex)
			{
				if (!windowClosed)
				{
					MainPage.ShowMessage(ex.Message, false);
				}
				return;
			}
			finally 
			{
				if (docXMLResults != null)
				{
					docXMLResults = null;
				}
				if (docWizardXML != null)
				{
					docWizardXML = null;
				}
				if (webServiceBinding != null)
				{
					webServiceBinding = null;
				}
				if (address != null)
				{
					address = null;
				}
				if (gen != null)
				{
					gen = null;
				}
			}
		}

		/// <summary>
		/// Fills cboType from the service response. An error is either a transport error or a
		/// result beginning with "&lt;Error&gt;", whose element text becomes the message. Otherwise
		/// each child of the root adds one item, its DisplaynName as text and its Extension as
		/// data; for example a child with DisplaynName "Text" and Extension "txt" adds "Text"
		/// carrying "txt".
		/// </summary>
		private void populateConversionTypes(object sender, SilverlightServiceReference.getDocumentConversionTypesCompletedEventArgs e)
		{
			XElement errorResult = null;
			try
			{
				// The || short-circuits, so e.Result is read only when no transport error
				// occurred.
				if ((e.Error != null) || e.Result.StartsWith("<Error>"))
				{
					string errorMessage = string.Empty;
					if (e.Error != null)
						errorMessage = e.Error.Message;
					else
					{
						errorResult = XElement.Parse(e.Result);
						errorMessage = errorResult.Value;

					}

					MainPage.ShowMessage(errorMessage, false);
				}
				else
				{
                    var xmlDoc = XDocument.Parse(e.Result);

                    foreach (var dType in xmlDoc.Root.Elements())
                    {
                        this.cboType.AddItem(dType.Element("DisplaynName").Value, dType.Element("Extension").Value);
					}

				}
			}
			catch (Exception ex)
			{
				if (!windowClosed)
				{
					MainPage.ShowMessage(ex.Message, false);
				}
			}
			finally 
			{ 
				Loader.StopAnimation();
				if (errorResult != null)
				{
					errorResult = null;
				}	
			}
			
		}

		/// <summary>
		/// Builds the site tree from the sites response. The loop adds the first element whose
		/// ParentId is not yet an item in the tree or equals its own Id, and every branch then
		/// breaks, so at most one top-level site is added. That site is selected and expanded when
		/// its Url matches selectedSite or SharePointUrl, ignoring case, and PopulateTree then adds
		/// its descendants.
		/// </summary>
		private void buildTreeView(object sender, SilverlightServiceReference.getSharepointSitesCompletedEventArgs e)
		{
			_isLoadingLeft = false;
			TreeViewItemControl newItem = null;
			XElement errorResult = null;
			try
			{
				if ((e.Error != null) || e.Result.StartsWith("<Error>"))
				{
					string errorMessage = string.Empty;
					if (e.Error != null)
						errorMessage = e.Error.Message;
					else
					{
						errorResult = XElement.Parse(e.Result);
						errorMessage = errorResult.Value;
					}

					MainPage.ShowMessage(errorMessage, false);
				}
				else
				{
					
					
					if (SiteTree != null)
					{
						docSitesXML = XDocument.Parse(e.Result);
						SiteTree.AllowDragDrop = false;
						foreach (XElement parentNode in docSitesXML.Root.Elements())
						{
							string parentId = parentNode.Element("ParentId").Value;
							if ((!SiteTree.Contains(parentId)) || (parentId == parentNode.Element("Id").Value))
							{
								newItem = SiteTree.AddItem(parentNode.Element("Title").Value, parentNode, "Sites.png");
								if (selectedSite.ToLower() == parentNode.Element("Url").Value.ToLower()) 
								{
									SiteTree.Select(newItem);
									newItem.ExpandItem();
									break;
								}
								else 
								{
									if (this.SharePointUrl.Equals(parentNode.Element("Url").Value, StringComparison.OrdinalIgnoreCase))
									{
										SiteTree.Select(newItem);
										newItem.ExpandItem();
										break;
									}
									break;
								}
							}
						}
						// If no element qualified, newItem is null, PopulateTree throws on it, and
						// the catch below reports the error.
						PopulateTree(newItem);
					}
					if (newItem != null)
					{
						newItem.ExpandRoot();
					}
					// A response with exactly one site triggers the tree's folderLayoutSetup.
					if (docSitesXML.Root.Elements().Count() == 1)
					{
						
						SiteTree.folderLayoutSetup();
						
					}
					
				}
				
			}
			catch (Exception ex)
			{
				if (!windowClosed)
				{
					MainPage.ShowMessage(ex.Message, false);
				}
				return;

			}
			finally
			{ 
				// The site loader is stopped whether the response succeeded or failed.
				if (Loader != null)
				{
					Loader.StopAnimation();
				}
				if (docSitesXML != null)
				{
					docSitesXML = null;
				}

				if (newItem != null)
				{
					newItem = null;
				}
				if (errorResult != null)
				{
					errorResult = null;
				}
			}
		}

		/// <summary>
		/// Adds the descendants of root depth first. A child is any site whose ParentId equals
		/// root's Id and differs from its own Id, since self-parented sites are roots. Each call
		/// rescans the whole list. Example: A (Id 1, ParentId 1), B (Id 2, ParentId 1) and C (Id 3,
		/// ParentId 2) put B under A and C under B. A site whose Url matches selectedSite is
		/// selected and its parents are expanded.
		/// </summary>
		private void PopulateTree(TreeViewItemControl root)
		{
			TreeViewItemControl newItem = null;
			try
			{
				string rootId = (root.Data as XElement).Element("Id").Value;

				foreach (XElement childNode in docSitesXML.Root.Elements())
				{
					string parentId = childNode.Element("ParentId").Value;
					if ((parentId == rootId) && (parentId != childNode.Element("Id").Value))
					{
						newItem = root.AddItem(childNode.Element("Title").Value, childNode, "Sites.png");
						if (selectedSite.ToLower() == childNode.Element("Url").Value.ToLower())
						{
							SiteTree.Select(newItem);
							newItem.ExpandAllParentItems();
						}
						PopulateTree(newItem);
					}
				}
			}
			catch (Exception ex)
			{
				// Errors go back to buildTreeView, whose catch shows them.
				throw ex;
			}
			finally 
			{
				if (newItem != null)
				{
					newItem = null;
				}
			}
		}

		/// <summary>
		/// Asks the service for the libraries of the newly selected site. The list loader starts
		/// and disableRectangle is shown until buildListView's finally hides it. selectedSite takes
		/// the site's Url after the request is sent, which buildListView and addFolders use to
		/// build folder paths.
		/// </summary>
		private void SiteTree_SelectionChanged(object sender, EventArgs e)
		{

			_isLoadingRight = true;
			loaderLists.StartAnimation();
			disableRectangle.Visibility = System.Windows.Visibility.Visible;
			XElement selectedElement = null;
			EndpointAddress address = null;
			BasicHttpBinding webServiceBinding = null;
			try
			{
				address = new EndpointAddress(webSerUrl);
				webServiceBinding = GetWebServiceBinding(address.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
				SilverlightServiceReference.SilverlightServiceSoapClient silverLightClient = new SilverlightServiceReference.SilverlightServiceSoapClient(webServiceBinding, address);

				// Reads and caches the SmartObject server value if Initialize did not already do
				// so.
				if (string.IsNullOrEmpty(this.smoConnectionString))
				{
					XDocument docXML = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
					this.smoConnectionString = docXML.Root.Elements("Property").Elements().Where(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Single().Parent.Element("Value").Value;
				}				
				
                silverLightClient.Endpoint.Behaviors.Add(new CustomHeaderBehavior(this.smoConnectionString));

				silverLightClient.getSharepointLibrariesPerSitesCompleted += buildListView;
				selectedElement = SiteTree.SelectedItem.Data as XElement;
				silverLightClient.getSharepointLibrariesPerSitesAsync(selectedElement.Element("Url").Value);
				this.selectedSite = selectedElement.Element("Url").Value;
			}
			catch (Exception ex)
			{
				if (!windowClosed)
				{
					MainPage.ShowMessage(ex.Message, false); 
				}
				return;
			}
			finally
			{
				if (selectedElement != null)
				{
					selectedElement = null;
				}
				if (address != null)
				{
					address = null;
				}
				if (webServiceBinding != null)
				{
					webServiceBinding = null;
				}
			}
		}

		/// <summary>
		/// Works out library, folder path and full URL from the ItemsList selection. A folder
		/// node's data is folder XML, so the parse succeeds and the folder values are read from it.
		/// A library node's data is its plain name, so XDocument.Parse throws and the catch treats
		/// the item as a library. Example: site "S" and library "Docs" give Folder "" and FullUrl
		/// "S/Docs".
		/// </summary>
		private void ListTree_SelectionChanged(object sender, EventArgs e) 
		{
			// Site tree data is an XElement, and its XML text is parsed to read the Url.
			SelectedSiteUrl = XDocument.Parse(SiteTree.SelectedItem.Data.ToString()).Root.Element("Url").Value;
			try
			{
				if (XDocument.Parse(ItemsList.SelectedItem.Data.ToString()).Element("Folder") != null)
				{
					Folder = getFoldersFromTree(ItemsList.SelectedItem);
					DocumentLibraryName = getDocumentName(ItemsList.SelectedItem);
					FullUrl = XDocument.Parse(ItemsList.SelectedItem.Data.ToString()).Element("Folder").Element("Url").Value;


				}
			}
			catch
			{
				DocumentLibraryName = ItemsList.SelectedItem.Data.ToString();
                Folder = string.Empty;
				FullUrl = SelectedSiteUrl + "/" + DocumentLibraryName;
			}

			

		}

		/// <summary>
		/// Rebuilds ItemsList from the libraries response, one item per library with the library
		/// name as both text and data. Top-level folders hang under their library, and addFolders
		/// adds deeper levels. When a folder was saved, the folder whose fullUrl equals
		/// selectedSite/selectedLibrary/selectedFolder is selected. Otherwise the library whose
		/// name matches selectedLibrary is selected, ignoring case for libraries with folders and
		/// matching case exactly for those without.
		/// </summary>
		private void buildListView(object sender, SilverlightServiceReference.getSharepointLibrariesPerSitesCompletedEventArgs e)
		{
			XDocument docSitesListsCollectionXML = null;
			XElement errorResult = null;
			TreeViewItemControl item = null;
			try
			{
				_isLoadingRight = false;
				if ((e.Error != null) || e.Result.StartsWith("<Error>"))
				{
					string errorMessage = string.Empty;
					if (e.Error != null)
						errorMessage = e.Error.Message;
					else
					{
						errorResult = XElement.Parse(e.Result);
						errorMessage = errorResult.Value;
					}
					if (!windowClosed)
					{
						MainPage.ShowMessage(errorMessage, false); 
					}
				}
				else
				{
					if (ItemsList != null)
					{
						ItemsList.Clear();
						docSitesListsCollectionXML = XDocument.Parse(e.Result);
						bool haveMoreFolders = false;
						foreach (XElement parentNode in docSitesListsCollectionXML.Root.Elements())
						{
							
							if (parentNode.Element("Id").Value.Replace("{", "").Replace("}", "").ToLower() == currentSiteListId.Replace("{", "").Replace("}", "").ToLower())
							{
								item = ItemsList.AddItem(parentNode.Element("Name").Value, parentNode.Element("Name").Value, "SharePointDoc16_Dim.png");
								item.IsSelectable = false;
							}
							else
							{
								item = ItemsList.AddItem(parentNode.Element("Name").Value, parentNode.Element("Name").Value, "List_large.png");
								item.IsSelectable = true;
							}




							if (parentNode.Element("Folders") != null)
							{
								haveMoreFolders = true;
								string fullPathToCurrentSelectedFolder = string.Empty;
								bool smallHit = false;
								if (selectedFolder.Length > 0)
								{
									// Example: site "S", library "Docs" and folder "A/B" give
									// "S/Docs/A/B", compared with each folder's fullUrl.
									fullPathToCurrentSelectedFolder = selectedSite + "/" + selectedLibrary + "/" + selectedFolder;
									smallHit = true;
								}
								else
								{
									fullPathToCurrentSelectedFolder = selectedLibrary;
								}

								TreeViewItemControl x = null;
								
								XDocument docFolders = XDocument.Parse(parentNode.Element("Folders").ToString());

								foreach (XElement parentNodeFolder in docFolders.Root.Elements())
								{

									// Only folders with an empty ParentId are direct children of
									// the library.
									if (parentNodeFolder.Element("ParentId").Value == string.Empty)
									{

										// The folder's XML text is the item data;
										// getFoldersFromTree, getDocumentName and
										// ListTree_SelectionChanged parse it back.
										x = item.AddItem(parentNodeFolder.Element("Name").Value, parentNodeFolder.ToString(), parentNodeFolder.Attribute("Image").Value, parentNodeFolder.Attribute("CollapsedImage").Value);
										if (smallHit)
										{
											if (fullPathToCurrentSelectedFolder == parentNodeFolder.Element("fullUrl").Value)
											{
												ItemsList.Select(x);
												x.ExpandAllParentItems();
											}
										}
										else
										{
											if (this.selectedLibrary.ToLower() == parentNode.Element("Name").Value.ToLower())
											{
												ItemsList.Select(item);
												item.ExpandAllParentItems();
											}
										}
										// addFolders gets a fresh parse of the whole folder set
										// and finds the children of x by ParentId.
										addFolders(XDocument.Parse(parentNode.Element("Folders").ToString()), x);
									}
								}
							}
							else 
							{
								if (this.selectedLibrary == parentNode.Element("Name").Value) 
								{
									ItemsList.Select(item);
									item.ExpandAllParentItems();
									
								}
							}
						}

						// folderLayoutSetup runs only when no library in the response has folders.
						if (!haveMoreFolders)
						{
							ItemsList.folderLayoutSetup();
						}
					}
				}


			}
			catch (Exception ex)
			{
				if (!windowClosed)
				{
					MainPage.ShowMessage(ex.Message, false);
				}
				return;
			}
			finally
			{
				// The overlay is hidden and the list loader is stopped on success and on error.
				if (loaderLists != null)
				{
					disableRectangle.Visibility = System.Windows.Visibility.Collapsed;
					loaderLists.StopAnimation();
				}
				if (docSitesListsCollectionXML != null)
				{
					docSitesListsCollectionXML = null;
				}
				if (errorResult != null)
				{
					errorResult = null;
				}
				if (item != null)
				{
					item = null;
				}
			}
		}

		/// <summary>
		/// Recursively adds every folder whose ParentId equals the Id stored in treeItem's folder
		/// XML, so each level rescans the full set. A folder whose fullUrl equals selectedSite +
		/// "/" + selectedLibrary + "/" + selectedFolder is selected and its parents are expanded.
		/// Folders with an empty ParentId are skipped because buildListView has already placed
		/// them.
		/// </summary>
		private void addFolders(XDocument docFolders, TreeViewItemControl treeItem)
		{
			TreeViewItemControl x = null;
			try
			{
				foreach (XElement nodefolder in docFolders.Root.Elements())
				{
					string pararentFolderId = nodefolder.Element("ParentId").Value;
					if ((pararentFolderId != string.Empty) && (pararentFolderId == XDocument.Parse(treeItem.Data.ToString()).Element("Folder").Element("Id").Value))
					{
						x = treeItem.AddItem(nodefolder.Element("Name").Value, nodefolder.ToString(), nodefolder.Attribute("Image").Value, nodefolder.Attribute("CollapsedImage").Value);

						if (selectedSite + "/" + selectedLibrary + "/" + selectedFolder == nodefolder.Element("fullUrl").Value)
						{
							x.ExpandAllParentItems();
							ItemsList.Select(x);
						}
						addFolders(docFolders, x);
					}
				}
			}
			finally
			{
				if (x != null)
				{
					x = null;
				}
			}
		}

		/// <summary>
		/// Once the control loads, stops any loader whose request is no longer running, as shown by
		/// the loading flags.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{

			if (!_isLoadingLeft)
			{
			  Loader.StopAnimation();
			}

			if (!_isLoadingRight)
			{
				disableRectangle.Visibility = System.Windows.Visibility.Collapsed;
				loaderLists.StopAnimation();
			}
		}

		private void txtSiteUrl_KeyDown(object sender, KeyEventArgs e)
		{
			
		}



		/// <summary>
		/// Walks up from the selected item while its data parses as a Folder element, prepending
		/// each Name so the path reads from the top down. Example: Docs &gt; A &gt; B with B
		/// selected gives "B", then "A/B". At "Docs" the data is not XML, XElement.Parse throws,
		/// and the catch returns "A/B". A library node gives an empty string.
		/// </summary>
		private string getFoldersFromTree(TreeViewItemControl currentTreeItem)
		{
			try
			{
				currentItemfolders = string.Empty;
				while (XElement.Parse(currentTreeItem.Data.ToString()).Name.LocalName == "Folder")
				{
					if (!(string.IsNullOrEmpty(currentItemfolders)))
					{
						currentItemfolders = XElement.Parse(currentTreeItem.Data.ToString()).Element("Name").Value + "/" + currentItemfolders;
					}
					else
					{
						currentItemfolders = XElement.Parse(currentTreeItem.Data.ToString()).Element("Name").Value;
					}

					currentTreeItem = currentTreeItem.ParentItem;
				}
				return currentItemfolders;
			}
			catch
			{
				return currentItemfolders;
			}
		}

		/// <summary>
		/// Walks up past folder nodes until it reaches data that is not folder XML; the library
		/// node's plain name makes XDocument.Parse throw, and the catch returns that name.
		/// </summary>
		private string getDocumentName(TreeViewItemControl currentTreeItem)
		{
			currentDocumentName = string.Empty;
			try
			{
				while (XDocument.Parse(currentTreeItem.Data.ToString()).Element("Folder") != null)
				{
					currentTreeItem = currentTreeItem.ParentItem;
				}
			}
			catch
			{
				return currentTreeItem.Data.ToString();
			}
			return currentTreeItem.Data.ToString();
		}


		#region IDisposable Members

		public bool IsDisposed
		{
			get 
			{
				return _isDisposed;
			}
		}

		/// <summary>
		/// Marks the page disposed, disposes the two trees before dropping their references, and
		/// releases the loaders and the cached site XML.
		/// </summary>
		public void Dispose()
		{
			_isDisposed = true;
			if (docSitesXML != null)
			{
				docSitesXML = null;
			}

			if (Loader != null)
			{
				Loader = null;
			}

			if (loaderLists != null)
			{
				loaderLists = null;
			}

			if (SiteTree != null)
			{
				SiteTree.Dispose();
			}

			if (ItemsList != null)
			{
				ItemsList.Dispose();
			}
			if (SiteTree != null)
			{
				SiteTree = null;
			}

			if (ItemsList != null)
			{
				ItemsList = null;
			}
		}

		#endregion
}
}
