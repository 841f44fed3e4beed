/*
 * Wizard page that edits a create-document-set event. It reads the saved site, library, folder,
 * name, description and content type id from the activity's event XML into its controls, and
 * ApplyToActivity writes the current control values back into that XML. The host calls Initialize
 * first, which sets up the SharePoint browser and, when a site URL is known, asks the web service
 * for the SharePoint version. Choosing a library or clicking refresh sends an asynchronous
 * content-type request, and populateContentTypes fills the list from the reply and clears the
 * loading overlay. BeforeNext runs TryFinish, so the page advances only when the name, content
 * type and library pass its checks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;


namespace SourceCode.WebDesigner.Designer.Events.CreateDocSet
{
	public partial class CreateDocSetPage1 : UserControl, Sourcecode.WebDesigner.Designer.MVC.IWizardControl, Sourcecode.WebDesigner.Designer.MVC.IEventWizardControl, IDisposable, Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop
	{
		#region Class Level Variables

		/// <summary>
		/// Parsed copy of the application's InputData. ApplyToActivity sets it and clears it in its
		/// finally block, so it holds nothing between calls.
		/// </summary>
		private XDocument docInputXML;
		private string _activityName = string.Empty;
		/// <summary>
		/// Set by OnClose. The catch blocks and populateContentTypes check it, so no messages are
		/// shown once the wizard has closed.
		/// </summary>
		private bool windowClosed = false;
		private Panel _dragPanel = null;
		private WizardContainer _wizardContainer = null;
		/// <summary>
		/// Content type id saved in the event XML, read by Initialize. populateContentTypes
		/// preselects the entry whose Id equals it, or the first entry when it is empty.
		/// </summary>
		private string selectedContentType = string.Empty;
		private string addressURL = string.Empty;
		/// <summary>
		/// Value of the SmartObjectServer property from InputData. It is filled by whichever of
		/// Initialize, the refresh handler or the value-changed handler runs first, and
		/// CustomHeaderBehavior sends it with each service call.
		/// </summary>
		private string smoConnectionString = string.Empty;
		private bool _isDisposed = false;
		private SourceCode.WebDesigner.Designer.ObjectModel.Activity _activity;
		/// <summary>
		/// Endpoint and binding of the latest call made by Initialize or the refresh handler.
		/// SharePointBrowser_ValueChanged uses its own locals instead.
		/// </summary>
		private EndpointAddress address;
		private BasicHttpBinding binding;
		/// <summary>
		/// Event XML of the activity. Both Initialize and ApplyToActivity parse it again from
		/// activity.WizardEventXml, and after ApplyToActivity it holds the edited values.
		/// </summary>
		public XDocument docWizardEventXML;
		/// <summary>
		/// Set once a content-type reply has been handled. UserControl_Loaded uses it to hide the
		/// overlay when the reply arrived before the control finished loading.
		/// </summary>
		private bool loaded = false;
		/// <summary>
		/// Set to true at the end of Initialize and whenever a content type is selected. This class
		/// never resets it to false.
		/// </summary>
		public bool ContentTypeChanged = false;
		#endregion


		#region Constructors
		public CreateDocSetPage1()
		{
			InitializeComponent();
		}
		#endregion

		#region Methods
		/// <summary>
		/// Parses the activity's event XML again and overwrites the Value nodes for site, library,
		/// folder, name, description and content type id. The name and description are stored as
		/// the XML that the expression boxes return from GetXml.
		/// </summary>
		public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
		{
			XElement xeSPSUrl = null;
			XElement xeDocLib = null;
			XElement xeDocLibFolder = null;
			XElement xeDocSetName = null;
			XElement xeDocSetDescription = null;
			XElement xeContentTypeID = null;
			XDocument docToBeValidatedXML = null;

			try
			{
				this.docInputXML = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
				this.docWizardEventXML = XDocument.Parse(activity.WizardEventXml);
				xeSPSUrl = MainApplication.SelectSingleNode(this.docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='SPSUrl']/Value");
				xeDocLib = MainApplication.SelectSingleNode(this.docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='DocumentLibrary']/Value");
				xeDocLibFolder = MainApplication.SelectSingleNode(this.docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='DocLibFolder']/Value");
				xeDocSetName = MainApplication.SelectSingleNode(this.docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='DocSetName']/Value");
				xeDocSetDescription = MainApplication.SelectSingleNode(this.docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='DocSetDescription']/Value");
				XElement xeContentSelected = MainApplication.SelectSingleNode(this.docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='DocSetContentTypeId']/Value");
				// This runs before the other assignments. If no content type is selected,
				// SelectedItemData is null and ToString throws, so no value is written and the
				// catch shows the error. TryFinish rejects that state before BeforeNext lets the
				// wizard move on.
				xeContentSelected.Value = cboContentType.SelectedItemData.ToString();
				xeSPSUrl.Value = SharePointBrowser.SharePointUrlXML;
				xeDocLib.Value = SharePointBrowser.LibraryXML;
				xeDocLibFolder.Value = SharePointBrowser.Folder;
				xeDocSetName.Value = txtDocSetName.GetXml();
				xeDocSetDescription.Value = txtDescription.GetXml();
			}
			catch (Exception ex)
			{
				// After OnClose the error is dropped silently.
				if (!this.windowClosed)
				{
					Page.MainPage.ShowMessage(ex.Message, false);
				}
			}
			finally
			{
				if (null != xeDocSetName)
				{
					xeDocSetName = null;
				}

				if (null != xeDocSetDescription)
				{
					xeDocSetDescription = null;
				}

				if (null != xeDocLibFolder)
				{
					xeDocLibFolder = null;
				}

				if (null != xeDocLib)
				{
					xeDocLib = null;
				}

				if (null != xeSPSUrl)
				{
					xeSPSUrl = null;
				}

				if (null != this.docInputXML)
				{
					this.docInputXML = null;
				}

				if (null != docToBeValidatedXML)
				{
					docToBeValidatedXML = null;
				}
			}
		}

		public bool BeforeBack()
		{
			return true;
		}

		public bool BeforeNext()
		{
			return TryFinish();
		}

		public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
		{
		}

		public string ContextBrowserHeading
		{
			get { return string.Empty; }
		}

		public string ContextBrowserType
		{
			get { return "Wizards"; }
		}

		public bool ContextBrowserUsesSilverlightDragDrop
		{
			get { return true; }
		}

		public bool ForceAllowBackButton()
		{
			return false;
		}

		public bool ForceAllowNextButton()
		{
			return false;
		}

		public int HelpId
		{
			get { return -1; }
		}

		public bool IsComplete(bool showMessages)
		{
			return true;
		}

		public bool IsMinMaxButtonEnabled
		{
			get
			{
				return false;
			}
			set
			{

			}
		}

		public System.Windows.Point Location
		{
			get
			{
				return new Point();
			}
			set
			{

			}
		}

		/// <summary>
		/// Reports the page as initialized at once, without waiting for the service replies that
		/// Initialize starts.
		/// </summary>
		public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
		{
			onInitializationCompleted(this);
		}

		public void OnActivated()
		{
		}

		public void OnClose()
		{
			this.windowClosed = true;
		}

		public void OnDeactivated()
		{
		}

		public void OnPageSizeMaximized(Size newSize)
		{
		}

		public void OnPageSizeRestored()
		{
		}

		public string PageHeading
		{
			get { return this._activityName; }
		}

		public string PageTitle
		{
			get { return Events.Resources.WizardStepHeading; }
		}

		public double RequiredHeight
		{
			get { return 435; }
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

		public void SetDragPanel(Panel panel)
		{
			this._dragPanel = panel;
		}

		public void SetWizardContainer(WizardContainer wizardContainer)
		{
			this._wizardContainer = wizardContainer;
		}

		public bool ShowDataFieldsInContextBrowser
		{
			get { return true; }
		}

		public bool ShowReferenceFieldsInContextBrowser
		{
			get { return true; }
		}

		/// <summary>
		/// Runs every check and collects one line per failure: name present, content type selected,
		/// characters and dots in the name, and library chosen. All lines are shown in one message,
		/// and the method returns false if any check failed.
		/// </summary>
		public bool TryFinish()
		{
			System.Text.StringBuilder errorList = new System.Text.StringBuilder();
			if (txtDocSetName.IsEmpty())
			{
				errorList.Append(((string)Events.Resources.CreateDocSetEmptyNameMessage) + Environment.NewLine);
			}

			if (cboContentType.SelectedItemData == null)
			{
				errorList.Append(Events.Resources.DocSetEnableError + Environment.NewLine);
			}

			#region Check for Invalid FileNames
			// The text is trimmed before it is checked. Each invalid character adds its own line,
			// so a name such as a:b?c produces the same message twice.
			string fileName = txtDocSetName.GetText(true).Trim();
			foreach (char c in fileName) //iterate through each char in the inputted string
			{
				//check if the array of invalid chars contains this character
				if ("~\"#%&*:<>?/\\{|}".Contains(c))
				{
					errorList.Append(((string)Events.Resources.CreateDocsetInvalidCharsNameMessage).Replace("{FN}", fileName) + Environment.NewLine);
				}
			}
			// Rejects names with a leading, trailing or doubled dot. For example, ".a", "a." and
			// "a..b" fail, while "a.b" passes.
			if (fileName.StartsWith(".") || fileName.EndsWith(".") || fileName.IndexOf("..") > -1)
			{
				errorList.Append(((string)Events.Resources.CreateDocsetInvalidCharsNameMessage).Replace("{FN}", fileName) + Environment.NewLine);
			}
			#endregion


			// Checks Library, the selection made in the browser, not the design-time list value
			// that the refresh handler sends.
			if (string.IsNullOrEmpty(SharePointBrowser.Library))
			{
				errorList.Append(((string)Events.Resources.CreateListItemSelectListMessage) + Environment.NewLine);
			}

			if (errorList.Length > 0)
			{
				Page.MainPage.ShowMessage(errorList.ToString(), false);
				return false;
			}

			return true;
		}

		public bool WaitForAsynchronousIsComplete()
		{
			return false;
		}

		public void Dispose()
		{
			this._isDisposed = true;
			if (null != this._dragPanel)
			{
				this._dragPanel = null;
			}
			this._wizardContainer = null;

			if (null != SharePointBrowser)
			{
				SharePointBrowser.Dispose();
				SharePointBrowser = null;
			}
		}

		/// <summary>
		/// Builds a basic HTTP binding with buffer and message limits set to the int maximum. The
		/// close, open, receive and send timeouts are 59, 53, 30 and 21 minutes. Callers pass
		/// Transport for https addresses and None for any other address.
		/// </summary>
		internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
		{
			BasicHttpBinding doSetsWebServiceBinding = new BasicHttpBinding(securityMode);

			try
			{
				doSetsWebServiceBinding.MaxBufferSize = int.MaxValue;
				doSetsWebServiceBinding.MaxReceivedMessageSize = (long)(2147483647);
				doSetsWebServiceBinding.CloseTimeout = new TimeSpan(0, 59, 0);
				doSetsWebServiceBinding.OpenTimeout = new TimeSpan(0, 53, 0);
				doSetsWebServiceBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
				doSetsWebServiceBinding.SendTimeout = new TimeSpan(0, 21, 0);

				doSetsWebServiceBinding.Security.Mode = securityMode;

				return doSetsWebServiceBinding;
			}
			finally
			{
				// The return value is captured before finally runs, so clearing the local does not
				// change what the caller receives.
				if (null != doSetsWebServiceBinding)
				{
					doSetsWebServiceBinding = null;
				}
			}
		}

		/// <summary>
		/// Loads the saved values into the controls and the browser, works out the service address
		/// and starts the version check. Content types are requested later by the browser's
		/// value-changed and refresh handlers.
		/// </summary>
		public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
		{
			XDocument docInput = null;

			try
			{
				docInput = XDocument.Parse(MainApplication.MainApplicationControl.InputData);

				this.docWizardEventXML = XDocument.Parse(activity.WizardEventXml);

				this._activity = activity;
				this.SharePointBrowser.Heading = Events.Resources.CreateDocSetHeading;
				this.SharePointBrowser.HelperText = Events.Resources.CreateDocSetListHeading;
				this.SharePointBrowser.SharePointSiteHeading = Events.Resources.CreateDocSetSitesHeading;
				this.SharePointBrowser.SharePointBrowserType = SourceCode.WebDesigner.DesignerPlugin.General.Controls.SharePointBrowser.BrowserType.DocSetNew;
				// The Saved* properties pass the previous site, library and folder to the browser
				// before SharePointBrowser.Initialize is called below.
				this.SharePointBrowser.SavedLibrary = MainApplication.SelectSingleNode(this.docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='DocumentLibrary']/Value").Value.ToString();
				this.SharePointBrowser.SavedSharePointSiteURL = MainApplication.SelectSingleNode(this.docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='SPSUrl']/Value").Value.ToString();
				this.SharePointBrowser.SavedFolder = MainApplication.SelectSingleNode(this.docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='DocLibFolder']/Value").Value.ToString();

				this.SharePointBrowser.ExcludeDocSets = true;
				this.SharePointBrowser.ListRequiresDesignTimeValue = false;

				lblDocSetHeader.Text = Events.Resources.CreateDocSetDocSetHeading;
				lblDescriptionHeader.Text = Events.Resources.CreateDocSetDescriptionHeading;
				lblContentType.Text = Events.Resources.DocSetContentType;

				txtDescription.EnableMultilineExpressions(true);

				cboContentType.SetDefaultText(Events.Resources.DocSetNoConetentTypeAvailable);

				// Name and description are stored as XML strings and parsed back into the
				// expression boxes. An empty value leaves its box unchanged.
				string docSetName = MainApplication.SelectSingleNode(this.docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='DocSetName']/Value").Value;
				string docSetDescription = MainApplication.SelectSingleNode(this.docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='DocSetDescription']/Value").Value;
				this.selectedContentType = MainApplication.SelectSingleNode(this.docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='DocSetContentTypeId']/Value").Value;
				if (!string.IsNullOrEmpty(docSetName))
				{
					txtDocSetName.SetValue(XDocument.Parse(docSetName).Root);
				}

				if (!string.IsNullOrEmpty(docSetDescription))
				{
					txtDescription.SetValue(XDocument.Parse(docSetDescription).Root);
				}

				this._activityName = this._activity.DisplayName;

				docInput = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
				if (string.IsNullOrEmpty(smoConnectionString))
				{
					// Finds the Property element whose Name child is SmartObjectServer and takes
					// its Value child. Single throws when there is no match or more than one, and
					// the catch reports that.
					smoConnectionString = docInput.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
				}

				// An optional SharePointUrl in the event page details replaces the browser's
				// default site. Element returns null when it is absent, which is why the null
				// check is needed.
				XElement spUrlOverride = this.docWizardEventXML.Element("Event").Element("EventPageDetails").Element("SharePointUrl");
				if ((null != spUrlOverride) && (!string.IsNullOrEmpty(spUrlOverride.Value)))
				{
					SharePointBrowser.DefaultSharePointUrl = spUrlOverride.Value;
				}

				string webServiceUrlRoot = MainApplication.SelectSingleNode(this.docWizardEventXML.Root, "Event/EventPageDetails/WebServiceURL").Value.ToString();
				// A relative service URL is joined to the application root. An absolute http or
				// https URL is used as it is.
				if (!webServiceUrlRoot.ToLower().StartsWith("http"))
				{
					SharePointBrowser.WebServiceAddressUrl = MainApplication.MainApplicationControl.RootURL + webServiceUrlRoot;
				}
				else
				{
					SharePointBrowser.WebServiceAddressUrl = webServiceUrlRoot;
				}

				SharePointBrowser.Initialize();

				// The version check needs a site, so it is skipped when the browser has no
				// SharePointUrl after its Initialize. The reply goes to CheckedSharePointVersion.
				if (!string.IsNullOrEmpty(SharePointBrowser.SharePointUrl))
				{
					address = new EndpointAddress(SharePointBrowser.WebServiceAddressUrl);
					// The address is lowercased first, so any address starting with https in any
					// letter case gets Transport security. Every other address gets None.
					binding = GetWebServiceBinding(address.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
					SilverlightServiceSoapClient proxy = new SilverlightServiceSoapClient(binding, address);
					proxy.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));
					proxy.getSharePointVersionCompleted += new EventHandler<getSharePointVersionCompletedEventArgs>(CheckedSharePointVersion);
					proxy.getSharePointVersionAsync(SharePointBrowser.SharePointUrl);
				}

				this.ContentTypeChanged = true;
			}
			catch (Exception ex)
			{
				if (!this.windowClosed)
				{
					Page.MainPage.ShowMessage(ex.Message, false);
				}
			}
		}

		/// <summary>
		/// Requests the content types for the browser's design-time list value. The loader and the
		/// disabling rectangle stay visible until the finally block in populateContentTypes hides
		/// them.
		/// </summary>
		private void SharePointBrowser_RefreshClicked(object sender, EventArgs e)
		{
			if (!string.IsNullOrEmpty(SharePointBrowser.ListDesignTimeValue))
			{
				this.loaderLists.StartAnimation();
				this.disableRectangle.Visibility = Visibility.Visible;

				address = new EndpointAddress(SharePointBrowser.WebServiceAddressUrl);
				binding = GetWebServiceBinding(address.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
				SilverlightServiceSoapClient proxy = new SilverlightServiceSoapClient(binding, address);
				if (string.IsNullOrEmpty(smoConnectionString))
				{
					XDocument docInput = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
					smoConnectionString = docInput.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
				}
				proxy.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));
				proxy.getSharepointContentTypesForDocSetsCompleted += new EventHandler<getSharepointContentTypesForDocSetsCompletedEventArgs>(populateContentTypes);
				proxy.getSharepointContentTypesForDocSetsAsync(SharePointBrowser.SharePointUrl, SharePointBrowser.ListDesignTimeValue);
			}
		}

		public void SetPages(List<IWizardControl> eventWizardPages)
		{
			// Not being used.
		}

		/// <summary>
		/// A reply counts as an error when the call failed or the result text starts with
		/// &lt;Error&gt;; the error text is then shown and the list is left as it was. Otherwise
		/// the list is rebuilt from the result root's children, using each child's Name and Id.
		/// </summary>
		private void populateContentTypes(object sender, getSharepointContentTypesForDocSetsCompletedEventArgs e)
		{
			try
			{
				if (null != e.Error || e.Result.StartsWith("<Error>"))
				{
					string errorMessage = string.Empty;

					if (null != e.Error)
					{
						errorMessage = e.Error.Message;
					}
					else
					{
						errorMessage = XElement.Parse(e.Result).Value;
					}

					if (!this.windowClosed)
					{
						Page.MainPage.ShowMessage(errorMessage, false);
					}
				}
				else
				{
					XDocument xdResultXML = XDocument.Parse(e.Result);
					cboContentType.ClearItems();
					// Clearing the selection here means an id from the previous library cannot
					// stay selected when no new entry matches.
					cboContentType.SelectedItemData = null;
					foreach (XElement element in xdResultXML.Root.Elements())
					{
						cboContentType.AddItem(element.Element("Name").Value, element.Element("Id").Value);
						// Selects the entry whose Id equals the saved id. If several entries
						// match, the last one stays selected.
						if (element.Element("Id").Value == selectedContentType)
						{
							cboContentType.SelectedItemData = element.Element("Id").Value;
							cboContentType.Select();
						}
					}

					// With no saved id, the first entry is chosen. With a saved id that matches
					// nothing, the selection stays null and TryFinish reports it.
					if (string.IsNullOrEmpty(selectedContentType) && cboContentType.ItemCount > 0)
					{
						cboContentType.SelectFirst();
					}

					if (cboContentType.ItemCount == 0)
					{
						cboContentType.SetDefaultText(Events.Resources.DocSetNoConetentTypeAvailable);
					}
				}
			}
			catch (Exception ex)
			{
				if (!this.windowClosed)
				{
					Page.MainPage.ShowMessage(ex.Message, false);
				}
			}
			finally
			{
				// Runs on both success and failure, so the loader always stops and the page can be
				// used again.
				this.loaded = true;
				this.loaderLists.StopAnimation();
				this.disableRectangle.Visibility = Visibility.Collapsed;
			}
		}


		#endregion

		#region IDragDrop Interface

		public bool IsDisposed
		{
			get { return false; }
		}

		public void OnDragLeave(object dragdata, MouseEventArgs e)
		{
		}

		/// <summary>
		/// Passes the drag to the first child under the pointer: description first, then name, then
		/// the browser. The bounds use each child's own size.
		/// </summary>
		public Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop OnDragOver(object dragData, MouseEventArgs e)
		{
			IDragDrop target = null;
			Point pointDesc = e.GetPosition(this.txtDescription);
			Point pointName = e.GetPosition(this.txtDocSetName);
			Point pointBrowser = e.GetPosition(this.SharePointBrowser);

			// X must lie strictly inside the width, while Y may equal the height. A point at X 0
			// or Y 0 misses the box.
			if ((pointDesc.X > 0) && (pointDesc.X < this.txtDescription.ActualWidth) && (pointDesc.Y > 0) && (pointDesc.Y <= this.txtDescription.ActualHeight))
			{
				target = txtDescription.OnDragOver(dragData, e);
			}
			else if ((pointName.X > 0) && (pointName.X < this.txtDocSetName.ActualWidth) && (pointName.Y > 0) && (pointName.Y <= this.txtDocSetName.ActualHeight))
			{
				target = txtDocSetName.OnDragOver(dragData, e);
			}
			else if ((pointBrowser.X > 0) && (pointBrowser.X < this.SharePointBrowser.ActualWidth) && (pointBrowser.Y > 0) && (pointBrowser.Y <= this.SharePointBrowser.ActualHeight))
			{
				target = this.SharePointBrowser.OnDragOver(dragData, e);
			}

			return target;
		}

		public void OnDrop(object dragData, MouseEventArgs e)
		{
		}

		#endregion IDragDrop Interface

		#region Private Methods
		/// <summary>
		/// Shows the call's error, or the text of an &lt;Error&gt; reply. When the reported version
		/// is the string 12 it shows InvalidSharePointVersion, and any other version returns
		/// without a message.
		/// </summary>
		private void CheckedSharePointVersion(object sender, getSharePointVersionCompletedEventArgs e)
		{
			XElement xeError = null;
			try
			{
				if (null != e.Error || e.Result.StartsWith("<Error>"))
				{
					string errorMessage = string.Empty;
					if (null != e.Error)
					{
						errorMessage = e.Error.Message;
					}
					else
					{
						xeError = XElement.Parse(e.Result);
						errorMessage = xeError.Value;
					}
					Page.MainPage.ShowMessage(errorMessage, false);
				}
				else if (e.Result == "12")
				{
					Page.MainPage.ShowMessage(Events.Resources.InvalidSharePointVersion, false);
				}
				else { return; }
			}
			catch (Exception ex)
			{
				if (!this.windowClosed)
				{
					Page.MainPage.ShowMessage(ex.Message, false);
				}
			}
			finally
			{
				if (null != xeError)
				{
					xeError = null;
				}
			}
		}

		private void cboContentType_Selected(object sender, EventArgs e)
		{
			this.ContentTypeChanged = true;
		}

		/// <summary>
		/// Requests content types for the chosen Library, unless the browser is in text-input mode
		/// or has no library. The reply goes to populateContentTypes and hides the overlay shown
		/// here.
		/// </summary>
		private void SharePointBrowser_ValueChanged(object sender, EventArgs e)
		{
			EndpointAddress address = null;
			try
			{
				if (!this.SharePointBrowser.ToggledTextInput && !string.IsNullOrEmpty(this.SharePointBrowser.Library))
				{
					this.loaderLists.StartAnimation();
					this.disableRectangle.Visibility = Visibility.Visible;
					address = new EndpointAddress(SharePointBrowser.WebServiceAddressUrl);
					BasicHttpBinding binding = GetWebServiceBinding(address.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
					SilverlightServiceSoapClient proxy = new SilverlightServiceSoapClient(binding, address);
					if (string.IsNullOrEmpty(smoConnectionString))
					{
						XDocument docInput = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
						smoConnectionString = docInput.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
					}
					proxy.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));
					proxy.getSharepointContentTypesForDocSetsCompleted += new EventHandler<getSharepointContentTypesForDocSetsCompletedEventArgs>(populateContentTypes);
					proxy.getSharepointContentTypesForDocSetsAsync(SharePointBrowser.SharePointUrl, SharePointBrowser.Library);
				}
			}
			catch (Exception ex)
			{
				if (!this.windowClosed)
				{
					Page.MainPage.ShowMessage(ex.Message, false);
				}
			}
		}

		/// <summary>
		/// If the content-type reply arrived before the control loaded, the overlay is hidden here
		/// as well.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (this.loaded)
			{
				this.loaderLists.StopAnimation();
				this.disableRectangle.Visibility = Visibility.Collapsed;
			}
		}
		#endregion

	}
}
