/*
 * Provides a wizard page where the user picks a site, then one of its document libraries, then an
 * HTML file, and passes that file's HTML to the parent LoadTemplateControl. Each level is loaded
 * by its own asynchronous call to EventWeb/SilverlightService.asmx under
 * MainApplicationControl.RootURL. OnActivated requests the sites and buildTreeView fills SiteTree.
 * Selecting a site requests its libraries, which buildListView fills into ItemsList. Selecting a
 * library requests its HTML files for htmList, and selecting a file requests its content, which
 * getHtmlContent hands to the parent before marking the page complete. The handlers share siteUrl,
 * which the site selection overwrites, and smoConnectionString, which is read from InputData once
 * and sent as a header on each request; each request also shows a loader animation and a white-out
 * overlay that its completion handler hides.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using Sourcecode.WebDesigner.Designer;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using System.Xml.XPath;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using System.ServiceModel;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using SourceCode.WebDesigner.DesignerPlugin.General.Service;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Client
{
    public partial class DocumentLibraryTemplateControl : UserControl, IWizardControl, IDisposable
    {
        #region Fields
        /// <summary>
        /// Receives the chosen file's HTML in getHtmlContent; cleared by Dispose.
        /// </summary>
        private LoadTemplateControl _parent;
        /// <summary>
        /// Starts false and is set true only by getHtmlContent after HTML arrives without error; a
        /// later failed file request leaves it as it was.
        /// </summary>
        private bool canComplete = false;
        /// <summary>
        /// Set by SetWizardContainer and used by the Enter-key handlers and by getHtmlContent. It
        /// must be set before any of those run, and it is null again after Dispose.
        /// </summary>
        private WizardContainer _wizardContainer;
        private Panel _dragPanel;
        /// <summary>
        /// Disposed and cleared by OnLoadTemplateClosed, which expects this field and
        /// _loadDocLibPopup to be non-null when it runs.
        /// </summary>
        private WizardContainer _loadDocLibContainer;
        private Popup _loadDocLibPopup;
        /// <summary>
        /// Starts empty; each request builder reads the SmartObjectServer property from InputData
        /// while this is empty, so the value is read once and then reused.
        /// </summary>
        private string smoConnectionString = string.Empty;
        /// <summary>
        /// Set in OnActivated from the SiteUrl property (or the DefaultSiteUrlEnvironmentFieldValue
        /// override), then replaced by the Url of each selected site. ListTree_SelectionChanged and
        /// HtlmList_SelectionChanged send it as the site of their requests.
        /// </summary>
        private string siteUrl = string.Empty;
        /// <summary>
        /// Assigned only in SiteTree_SelectionChanged and passed to the helper in buildListView,
        /// which runs only after that request completes.
        /// </summary>
        private string webServiceUrl = string.Empty;
        private XDocument docSitesXML;
        /// <summary>
        /// These three delegates are created again on each successful library load and attached to
        /// the new _helper's StartloadingFolders, ErrorOccured and FinishedLoading events.
        /// </summary>
        private EventHandler _startloading;
        private EventHandler _errorOccured;
        private EventHandler _finishLoading;
        /// <summary>
        /// Replaced with a new helper each time buildListView gets a library list without error.
        /// </summary>
        private SharePointListAndLibraryHelper _helper;
        #endregion

        #region Constructor
        /// <summary>
        /// Keeps the parent so getHtmlContent can hand the selected HTML back through its Html
        /// property.
        /// </summary>
        public DocumentLibraryTemplateControl(LoadTemplateControl parent)
        {
            _parent = parent;

            InitializeComponent();
        }
        #endregion

        #region Implementations

        #region IWizardControl Members

        /// <summary>
        /// Reports canComplete as it is and ignores showMessages, so no message is shown when the
        /// page is incomplete.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return canComplete;
        }

        /// <summary>
        /// Writes nothing to the activity; this page's result reaches the parent through
        /// _parent.Html.
        /// </summary>
        public void ApplyToActivity(Activity activity)
        {

        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
        }

        /// <summary>
        /// Resolves the starting site, sets the captions and starts the asynchronous site request
        /// whose result buildTreeView draws.
        /// </summary>
        public void OnActivated()
        {
            var webserviceURL = MainApplicationControl.RootURL + "EventWeb/SilverlightService.asmx";
            // Runs before the try block, so if no SiteUrl property exists or it occurs more than
            // once, Single throws out of OnActivated rather than going to MainPage.ShowMessage. It
            // searches the children of every Property element for a Name whose text is SiteUrl,
            // then reads the sibling Value through the parent Property.
            siteUrl = XDocument.Parse(MainApplicationControl.InputData).Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SiteUrl").Parent.Element("Value").Value;
            var inputDataDoc = XDocument.Parse(MainApplicationControl.InputData);
            // An InputData property named DefaultSiteUrlEnvironmentFieldValue, when present, takes
            // priority over SiteUrl as the starting site.
            if (inputDataDoc.XPathSelectElement("InputData/Property[Name='DefaultSiteUrlEnvironmentFieldValue']") != null)
            {
                siteUrl = inputDataDoc.XPathSelectElement("InputData/Property[Name='DefaultSiteUrlEnvironmentFieldValue']").Element("Value").Value;
            }
            EndpointAddress endpoint = null;
            BasicHttpBinding binding = null;
            // Turns off drag and drop on the library list, because on this page items are chosen
            // only by selection.
            ItemsList.AllowDragDrop = false;
            try
            {
                //Initalize the text on the dialog
                txtDocumentLibrary.Text = General.Resources.DocumentLibraryControlLibrary;
                txtHeader.Text = General.Resources.DocumentLibraryControlCaption;
                txtSite.Text = General.Resources.DocumentLibraryControlSite;
                txtHtml.Text = General.Resources.DocumentLibraryControlHtml;

                // Stopped in buildTreeView's finally block once the site request completes.
                siteLoader.StartAnimation();
                endpoint = new EndpointAddress(webserviceURL);
                // Matches the binding's security to the URL scheme: an https RootURL gives
                // Transport security, and any other scheme gives None.
                binding = GetWebServiceBinding((endpoint.Uri.AbsoluteUri.ToLower().StartsWith("https")) ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
                var caller = new SilverlightServiceSoapClient(binding, endpoint);
                if (string.IsNullOrEmpty(smoConnectionString))
                {
                    var doc = XDocument.Parse(MainApplicationControl.InputData);
                    // Same lookup pattern as the SiteUrl read above; Single throws if
                    // SmartObjectServer is missing or repeated, and the catch below shows that
                    // message.
                    smoConnectionString = doc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
                }
                // Attaches the connection string to this client's requests; each request creates a
                // new client, so each one adds its own behavior.
                caller.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));
                // The handler is attached before the async call is started, so the completion is
                // routed to buildTreeView.
                caller.getSharepointSitesCompleted += new EventHandler<getSharepointSitesCompletedEventArgs>(buildTreeView);
                caller.getSharepointSitesAsync(siteUrl);
            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                if (endpoint != null)
                {
                    endpoint = null;
                }
                if (binding != null)
                {
                    binding = null;
                }
            }
        }

        public void OnDeactivated()
        {

        }

        public string PageTitle
        {
            get { return General.Resources.DocumentLibraryControlHeader; }
        }

        public string PageHeading
        {
            get { return "";}
        }
        public double RequiredHeight
        {
            get { return 300d; }
        }

        public double RequiredWidth
        {
            get { return 563d; }
        }

        public bool RequiresContextBrowser
        {
            get { return false; }
        }

        public bool RequiresIcon
        {
            get { return false; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        public bool BeforeNext()
        {
            return true;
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

        public bool TryFinish()
        {
            return true;
        }

        /// <summary>
        /// Always reports the origin, and the setter discards what it is given.
        /// </summary>
        public Point Location
        {
            get { return new Point(); }
            set { }
        }

        public void OnClose()
        {

        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        public string ContextBrowserType
        {
            get { return string.Empty; }
        }

        public string ContextBrowserHeading
        {
            get { return string.Empty; }
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return false; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return false; }
        }

        public void SetDragPanel(Panel panel)
        {
            _dragPanel = panel;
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

        public void OnPageSizeMaximized(Size newSize)
        {

        }

        public void OnPageSizeRestored()
        {

        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases only the container, parent and drag-panel references. An Enter key press or a
        /// getHtmlContent success that arrives after this would find them null.
        /// </summary>
        public void Dispose()
        {
            _wizardContainer = null;
            _parent = null;
            _dragPanel = null;
        }

        #endregion
        #endregion

        #region Event Handlers

        /// <summary>
        /// Closes and detaches the popup after disposing its container, then clears both fields; a
        /// second call would dereference null fields.
        /// </summary>
        private void OnLoadTemplateClosed(bool finished)
        {
            _loadDocLibContainer.Dispose();
            _loadDocLibPopup.IsOpen = false;
            _loadDocLibPopup.Child = null;

            _loadDocLibContainer = null;
            _loadDocLibPopup = null;
        }

        /// <summary>
        /// Call silverlightservice.asmx in order to get the Sites configured in SharePoint 
        /// via getSharepointSites Method implemented in SilverlightService.asmx.cs
        /// Once sites are returned from the function, they are draw in treeview so that user
        /// can select one of them in order to configure te target for HTML
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">The getSharepointSitesCompletedEventArgs contains the result from the webservice
        ///  in an XML tree format</param>
        private void buildTreeView(object sender, getSharepointSitesCompletedEventArgs e)
        {
            TreeViewItemControl t = null;
            XElement elemError = null;
            try
            {
                // A failure comes either as a transport error or as a result string starting with
                // <Error>, whose element text becomes the message; for example <Error>Access
                // denied</Error> shows Access denied. The || test is evaluated left to right, so
                // e.Result is not read when e.Error is set, because generated async event args
                // throw on Result in that case.
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    string error = string.Empty;
                    if (e.Error != null)
                    {
                        error = e.Error.Message;
                    }
                    else
                    {
                        elemError = XElement.Parse(e.Result);
                        error = elemError.Value;
                    }
                    MainPage.ShowMessage(error, false);

                }
                else
                {
                    SharePointListAndLibraryHelper helper = new SharePointListAndLibraryHelper();
                    // A new helper is created for each response and draws the returned site XML
                    // into SiteTree.
                    helper.BuildSharePointSitesTreeView(e.Result, this.SiteTree, "", "");
                }
            }
            catch(Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false); ;
            }
            finally
            {
                if (t != null)
                {
                    t = null;
                }
                if (elemError != null)
                {
                    elemError = null;
                }
                // In the finally block, so the site loader stops after success, a reported error,
                // or an exception.
                siteLoader.StopAnimation();
            }
           
        }
        /// <summary>
        /// This function return a web service call on BaiscHttpBinding
        /// </summary>
        /// <param name="securityMode"></param>
        /// <returns></returns>
        internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        { 
            // Builds the binding every request in this control uses, with the given security mode.
            BasicHttpBinding b = new BasicHttpBinding(securityMode);
            try
            {
                // Both size limits are raised to int.MaxValue so that large XML or HTML responses
                // are not rejected by the default message quota.
                b.MaxBufferSize = int.MaxValue;
                b.MaxReceivedMessageSize = Int32.MaxValue;
                // Timeouts used are 59 minutes to close, 53 to open, 30 to receive and 21 to send.
                b.CloseTimeout = new TimeSpan(0, 59, 0);
                b.OpenTimeout = new TimeSpan(0, 53, 0);
                b.ReceiveTimeout = new TimeSpan(0, 30, 0);
                b.SendTimeout = new TimeSpan(0, 21, 0);
                b.Security.Mode = securityMode;
                return b;
            }
            finally
            {
                // The return value has already been evaluated when finally runs, so clearing the
                // local here does not change what the caller gets.
                if (b != null)
                {
                    b = null;
                }
            }
                
        }

        /// <summary>
        /// Enter goes directly to the next page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SiteTree_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter goes to the next page without checking any selection; the wizard's own Next
            // handling decides whether that is allowed.
            if (e.Key == Key.Enter)
            {
                _wizardContainer.InvokeNext();
            }
        }
        /// <summary>
        /// Enter goes directly to the next page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemsList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _wizardContainer.InvokeNext();
            }
        }
        /// <summary>
        /// Enter goes directly to the next page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void htmList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _wizardContainer.InvokeNext();
            }
        }
        /// <summary>
        /// Enter goes directly to the next page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _wizardContainer.InvokeNext();
            }
        }
        /// <summary>
        /// Loads the document libraries of the selected site
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SiteTree_SelectionChanged(object sender, EventArgs e)
        {
            // Loads the libraries of the newly selected site and shows the list overlay until
            // buildListView's helper events or errorOccured hide it.
            EndpointAddress endpointAddress = null;
            XElement siteURLElement = null;
            try
            {
                listLoader.StartAnimation();
                this.whiteOutList.Visibility = Visibility.Visible;
                // Stored in a field, not a local, because buildListView passes it on to the
                // helper.
                this.webServiceUrl = MainApplicationControl.RootURL + "EventWeb/SilverlightService.asmx";
                endpointAddress = new EndpointAddress(webServiceUrl);
                var caller = new SilverlightServiceSoapClient(GetWebServiceBinding(((endpointAddress.Uri.AbsoluteUri.ToLower().StartsWith("https")) ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None)), endpointAddress);
                if (string.IsNullOrEmpty(smoConnectionString))
                {
                    var doc = XDocument.Parse(MainApplicationControl.InputData);
                    smoConnectionString = doc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
                }
                caller.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));
                caller.getSharepointLibrariesPerSitesCompleted += new EventHandler<getSharepointLibrariesPerSitesCompletedEventArgs>(buildListView);
                // The selected node's Data is expected to be an XElement with a Url child. Any
                // other type makes 'as' return null, so the next line throws and the catch shows
                // the message.
                siteURLElement = SiteTree.SelectedItem.Data as XElement;
                // Updated before the call so that later file-list and content requests are sent
                // against this site.
                this.siteUrl = siteURLElement.Element("Url").Value;
                caller.getSharepointLibrariesPerSitesAsync(siteURLElement.Element("Url").Value);
            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
            }

            finally
            {
                
                endpointAddress = null;
                siteURLElement = null;
            }

        }
        /// <summary>
        /// Loads the html files of the selected document library
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListTree_SelectionChanged(object sender, EventArgs e)
        {
            // Loads the HTML files of the selected library. The loader, overlay and reading of the
            // selection run before the try block, so a null selection throws out of this handler.
            var webserviceURL =  MainApplicationControl.RootURL + "EventWeb/SilverlightService.asmx";
            var listGuid = string.Empty;
            var url = string.Empty;
            htmlLoader.StartAnimation();
            this.whiteOutHTML.Visibility = Visibility.Visible;
            // Library nodes carry either an XElement with Url and ListId children, or a plain
            // value taken as the list GUID, in which case url stays empty.
            if (ItemsList.SelectedItem.Data is XElement)
            {
                // Re-parses the element's XML text so that Root is the library element itself; Url
                // and ListId must both exist, or Value is read from null.
                var item = XDocument.Parse(ItemsList.SelectedItem.Data.ToString());
                url = item.Root.Element("Url").Value;
                listGuid = item.Root.Element("ListId").Value;
            }
            else
            {
                listGuid = ItemsList.SelectedItem.Data.ToString();
            }
            
            EndpointAddress endpoint = null;
            BasicHttpBinding binding = null;
            try
            {
                endpoint = new EndpointAddress(webserviceURL);
                binding = GetWebServiceBinding((endpoint.Uri.AbsoluteUri.ToLower().StartsWith("https")) ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
                var caller = new SilverlightServiceSoapClient(binding, endpoint);
                if (string.IsNullOrEmpty(smoConnectionString))
                {
                    var doc = XDocument.Parse(MainApplicationControl.InputData);
                    smoConnectionString = doc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
                }
                caller.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));
                caller.getDocumentLibraryHtmlFilesCompleted += new EventHandler<getDocumentLibraryHtmlFilesCompletedEventArgs>(buildHtmlFilesList);
                // Sends the site stored by the last site selection together with the list GUID and
                // the optional library URL.
                caller.getDocumentLibraryHtmlFilesAsync(this.siteUrl, listGuid, url);

            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                if (endpoint != default(EndpointAddress))
                {
                    endpoint = null;
                }
                if (binding != null)
                {
                    binding = null;
                }
            }
        }
        /// <summary>
        /// This function takes the result from the webservice call (getDocumentLibraryHtmlFiles) 
        /// to build a list of html files in  document libraries in order to user select
        ///  a target for HTML to scrape.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">The getDocumentLibraryHtmlFilesCompletedEventArgs contains the result of the 
        /// call as an XML tree structure</param>
        private void buildHtmlFilesList(object sender, getDocumentLibraryHtmlFilesCompletedEventArgs e)
        {

            // Fills htmList from the file XML; the overlay and loader shown by
            // ListTree_SelectionChanged are hidden in finally whatever the outcome.
            XDocument docList = null;
            Controls.TreeViewItemControl t = null;
            XElement elemError = null;
            try
            {
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    string error = string.Empty;
                    if (e.Error != null)
                    {
                        error = e.Error.Message;
                    }
                    else
                    {
                        elemError = XElement.Parse(e.Result);
                        error = elemError.Value;
                    }
                    MainPage.ShowMessage(error, false);

                }
                else
                {
                    if (htmList != null)
                    {
                        // Clears the list first, so choosing another library replaces the files
                        // instead of appending to them.
                        htmList.Clear();
                        docList = XDocument.Parse(e.Result);

                        // Each child of the result root becomes one selectable entry, labelled
                        // with its Name and holding its Url as data; for example a child with Name
                        // a.html and Url /lib/a.html becomes an item a.html whose data is
                        // /lib/a.html. An empty root leaves the list empty.
                        foreach (XElement result in docList.Root.Elements())
                        {
                            t = htmList.AddItem(result.Element("Name").Value, result.Element("Url").Value.ToString(), "HTML16.png");
                            t.IsSelectable = true;
                        }
                        // Runs once after all entries are added, so the layout covers the full
                        // list.
                        htmList.folderLayoutSetup();
                    }
                } 
            }
            catch(Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                this.whiteOutHTML.Visibility = Visibility.Collapsed;
                htmlLoader.StopAnimation();
                if (docList != null)
                {
                    docList = null;
                }
                if (t != null)
                {
                    t = null;
                }
                if (elemError != null)
                {
                    elemError = null;
                }
            }
        }
        /// <summary>
        /// This function takes the result from the webservice call (getSharepointLibrariesPerSites) 
        /// to build a list of document libraries in sharepoint in order the user to select a document library
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">The getSharepointLibrariesPerSitesCompletedEventArgs contains the result of the 
        /// call as an XML tree structure</param>
        private void buildListView(object sender, getSharepointLibrariesPerSitesCompletedEventArgs e)
        {
            // Hands the library XML to a new helper that fills ItemsList and reports progress
            // through its events.
            XDocument docList = null;
            TreeViewItemControl t = null;
            TreeViewItemControl rootNode = null;
            XElement elemError = null;

            try
            {
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    string error = string.Empty;
                    if (e.Error != null)
                    {
                        error = e.Error.Message;
                    }
                    else
                    {
                        elemError = XElement.Parse(e.Result);
                        error = elemError.Value;
                    }
                    MainPage.ShowMessage(error, false);
                    // Called directly on failure to hide the overlay and loader started by
                    // SiteTree_SelectionChanged, since no helper exists in this case to raise its
                    // events.
                    errorOccured(this, EventArgs.Empty);

                }
                else
                {
                    _helper = new SharePointListAndLibraryHelper();
                    _startloading = new EventHandler(startLoading);
                    _errorOccured = new EventHandler(errorOccured);
                    _finishLoading = new EventHandler(finishLoading);
                    // Subscriptions are made before BuildSharePointTreeview so that any start,
                    // error or finish events it raises reach this control.
                    _helper.StartloadingFolders += _startloading;
                    _helper.ErrorOccured += _errorOccured;
                    _helper.FinishedLoading += _finishLoading;
                    // Reads the Url of whichever site is selected when the response arrives, and
                    // passes webServiceUrl and the Library tree type to the helper.
                    _helper.BuildSharePointTreeview(e.Result, this.ItemsList, ((XElement)SiteTree.SelectedItem.Data).Element("Url").Value, "", "", webServiceUrl, SharePointListAndLibraryHelper.TreeType.Library, false);
                }
            }
            catch(Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                if (docList != null)
                {
                    docList = null;
                }
                if (t != null)
                {
                    t = null;
                }
                if (rootNode != null)
                {
                    rootNode = null;
                }
                if (elemError != null)
                {
                    elemError = null;
                }
            }
            
        }
        /// <summary>
        /// This function is called when the helper starts loading the 
        /// XML tree structure to build the document library treeview
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"><see cref="SourceCode.WebDesigner.DesignerPlugin.General.Controls.SharePointListAndLibraryHelper.StartloadingFolders"/></param>
        protected void startLoading(object sender, EventArgs e)
        {
            // Shows the list overlay and loader again whenever the helper starts loading folders.
            this.whiteOutList.Visibility = Visibility.Visible;
            this.listLoader.StartAnimation();
        }
        /// <summary>
        /// This function is called when the helper encounters an error on
        /// building the document library treeview
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"><see cref="SourceCode.WebDesigner.DesignerPlugin.General.Controls.SharePointListAndLibraryHelper.ErrorOccured"/></param>
        protected void errorOccured(object sender, EventArgs e)
        {
            // Hides the list overlay and loader; it is called by the helper and also directly by
            // buildListView on a failed response.
            this.whiteOutList.Visibility = Visibility.Collapsed;
            listLoader.StopAnimation();
        }
        /// <summary>
        /// This function is called when the helper finishes building the
        /// document library treeview.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"><see cref="SourceCode.WebDesigner.DesignerPlugin.General.Controls.SharePointListAndLibraryHelper.FinishedLoading"/></param>
        protected void finishLoading(object sender, EventArgs e)
        {
            // Hides the list overlay and loader when the helper reports the tree is built.
            this.listLoader.StopAnimation();
            this.whiteOutList.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// This function receives the html content of the selected file and passes it to the parent control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void getHtmlContent(object sender, getDocumentLibraryItemHTMLContentCompletedEventArgs e)
        {
            // On success it stores the HTML in the parent, marks the page complete and asks the
            // wizard to re-check its buttons, which lets Next or Finish pick up the new IsComplete
            // value.
            XElement elemError = null;
            try
            {
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    string error = string.Empty;
                    if (e.Error != null)
                    {
                        error = e.Error.Message;
                    }
                    else
                    {
                        elemError = XElement.Parse(e.Result);
                        error = elemError.Value;
                    }
                    MainPage.ShowMessage(error, false);

                }
                else
                {
                    _parent.Html = e.Result;
                    canComplete = true;
                    _wizardContainer.CheckButtons();
                }
            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                // Hides the HTML overlay and loader whatever the outcome, ending the state set in
                // HtlmList_SelectionChanged.
                htmlLoader.StopAnimation();
                this.whiteOutHTML.Visibility = Visibility.Collapsed;
                if (elemError != null)
                {
                    elemError = null;
                }
            }

        }
        /// <summary>
        /// This function requests the html content of the selected file; getHtmlContent
        /// passes the result back to the parent control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HtlmList_SelectionChanged(object sender, EventArgs e)
        {
            // Requests the content of the selected file; getHtmlContent receives the result.
            var webserviceURL =  MainApplicationControl.RootURL + "EventWeb/SilverlightService.asmx";
            // This request uses the site stored by the last site selection, or the start-up value
            // (with any DefaultSiteUrlEnvironmentFieldValue override) if no site was chosen yet.
            var siteurl = this.siteUrl;
            EndpointAddress endpoint = null;
            BasicHttpBinding binding = null;
            try
            {
                htmlLoader.StartAnimation();
                this.whiteOutHTML.Visibility = Visibility.Visible;
                endpoint = new EndpointAddress(webserviceURL);
                binding = GetWebServiceBinding((endpoint.Uri.AbsoluteUri.ToLower().StartsWith("https")) ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
                var caller = new SilverlightServiceSoapClient(binding, endpoint);
                if (string.IsNullOrEmpty(smoConnectionString))
                {
                    var doc = XDocument.Parse(MainApplicationControl.InputData);
                    smoConnectionString = doc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
                }
                caller.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));
                caller.getDocumentLibraryItemHTMLContentCompleted += new EventHandler<getDocumentLibraryItemHTMLContentCompletedEventArgs>(getHtmlContent);
                // The selected item's Data is the file Url stored by buildHtmlFilesList, sent
                // together with the current site.
                caller.getDocumentLibraryItemHTMLContentAsync(siteurl, this.htmList.SelectedItem.Data.ToString());
            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {

                if (endpoint != default(EndpointAddress))
                {
                    endpoint = null;
                }
                if (binding != null)
                {
                    binding = null;
                }
                
            }
        }

        #endregion

        #region IWizardControl Members

        public int HelpId
        {
            get { return 10211; }
        }

        /// <summary>
        /// Not Implemented
        /// </summary>
        /// <returns></returns>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        /// <summary>
        /// Not Implemented 
        /// </summary>
        /// <param name="showMessages"></param>
        /// <param name="onFinishedMethod"></param>
        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {

        }

        /// <summary>
        /// Reports this page as initialized at once, without waiting for the site request started
        /// in OnActivated.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        #endregion
    }
}
