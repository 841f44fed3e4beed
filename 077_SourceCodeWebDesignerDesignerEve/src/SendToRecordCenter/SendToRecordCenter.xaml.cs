/*
 * Lets the user pick a SharePoint record center site for an event and writes that site's Url back
 * into the activity's wizard event XML. Initialize reads settings from the event XML and from the
 * application's input data, then starts an asynchronous getSharepointSitesAsync call. Its
 * completion handler, buildTreeView, parses the returned sites XML into docSitesXML, adds one root
 * node and calls PopulateTree to add the children recursively. docSitesXML is shared by these two
 * methods and is cleared once the tree is built. TryFinish requires a selected node, and
 * ApplyToActivity reads the Url from that node.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using System.ServiceModel;
using SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service;
using System.ServiceModel.Description;
using System.Linq;


namespace SourceCode.WebDesigner.Designer.Events.SendToRecordCenter
{
    public partial class SendToRecordCenter : UserControl, Sourcecode.WebDesigner.Designer.MVC.IWizardControl, Sourcecode.WebDesigner.Designer.MVC.IEventWizardControl, IDisposable
    {
        #region Variables
        /// <summary>
        /// Set by SetWizardContainer; the Enter key handlers call InvokeNext on it, so they need
        /// this set first.
        /// </summary>
        private Sourcecode.WebDesigner.Designer.WizardContainer _wizardContainer;
        /// <summary>
        /// Set by OnClose; once true, errors raised by Initialize and buildTreeView are no longer
        /// shown to the user.
        /// </summary>
        private bool windowClosed = false;
        /// <summary>
        /// Read from the input data on the first Initialize only; later calls reuse the cached
        /// value.
        /// </summary>
        private string smoConnectionString = string.Empty;
        /// <summary>
        /// Resolved web service address that Initialize uses to build the endpoint.
        /// </summary>
        private string webSerUrl = string.Empty;
        /// <summary>
        /// Site Url to preselect, compared exactly with each site's Url element while the tree is
        /// built.
        /// </summary>
        private string selectedSite = string.Empty;
        private string currentSiteListId = string.Empty;
        private string selectedLibrary = string.Empty;
        private string activityName = string.Empty;
        /// <summary>
        /// True while the site request is outstanding; cleared as soon as buildTreeView starts.
        /// </summary>
        private bool _isLoadingLeft;
        private bool _isLoadingRight;
        /// <summary>
        /// Parsed site list, shared between buildTreeView and PopulateTree; it is null outside a
        /// buildTreeView call.
        /// </summary>
        private XDocument docSitesXML;



        #endregion
        public SendToRecordCenter()
        {
            this.InitializeComponent();
            // Initialize starts the loader animation, and buildTreeView stops it whether the
            // request succeeds or fails.
            this.Loader.Visibility = Visibility.Collapsed;
        }

        #region IWizardControl Members
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }
        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }
        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        /// <summary>
        /// Writes the selected node's Url into the SPSUrl value and stores the whole document back
        /// on the activity. TryFinish makes sure a node is selected. With no selection, item is
        /// null, and the exception from item.Data is reported through ShowMessage.
        /// </summary>
        public void ApplyToActivity(Activity activity)
        {
            XDocument doc = null;
            XElement e = null;
            XElement r = null;

            try
            {


                doc = XDocument.Parse(activity.WizardEventXml);

                // Both paths walk to the Value element under the property named Record. The first
                // targets SPSUrl and the second targets Library.
                e = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property/Property/Property[Name='Record']/Property[Name='SPSUrl']/Value");
                r = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property/Property/Property[Name='Record']/Property[Name='Library']/Value");

                TreeViewItemControl item = (TreeViewItemControl)SiteTree.SelectedItem;
                // Each node's Data is the site's XElement from the service result, so its Url
                // child is the site address.
                e.Value = (item.Data as XElement).Element("Url").Value;
                activity.WizardEventXml = doc.ToString();

            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                if (doc != null)
                {
                    doc = null;
                }
                if (e != null)
                {
                    e = null;
                }
                if (r != null)
                {
                    r = null;
                }
            }
        }

        #endregion

        #region IWizardControl Members

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;

        }



        #endregion

        #region IWizardControl Members


        public void OnActivated()
        {
        }

        public void OnDeactivated()
        {
        }

        public string PageTitle
        {
            get
            {
                return SourceCode.WebDesigner.Designer.Events.Resources.WizardStepHeading;
            }
        }

        /// <summary>
        /// Empty until Initialize copies the activity's DisplayName.
        /// </summary>
        public string PageHeading
        {
            get
            {
                return activityName;
            }
        }

        public double RequiredHeight
        {
            get
            {
                return 299;
            }
        }

        public double RequiredWidth
        {
            get
            {
                return 558;
            }
        }

        public bool RequiresContextBrowser
        {
            get
            {
                return false;
            }
        }

        public bool RequiresIcon
        {
            get
            {
                return true;
            }
        }

        public bool RequiresUsersSearch
        {
            get
            {
                return false;
            }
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
            if (SiteTree.SelectedItem == null)
            {
                // Blocks finishing until a site is chosen, which is what ApplyToActivity relies
                // on.
                MainPage.ShowMessage(SourceCode.WebDesigner.Designer.Events.Resources.SendToRecordSelectSiteMessage.ToString(), false);
                return false;
            }


            return true;

        }

        public System.Windows.Point Location
        {
            get
            {
                return default(System.Windows.Point);
            }
            set
            {
            }
        }

        public void OnClose()
        {
            // Suppresses later error messages, including those from a site request that completes
            // after closing.
            windowClosed = true;
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get
            {
                return true; 
            }
        }

        public string ContextBrowserType
        {
            get
            {
                return "";
            }
        }

        public string ContextBrowserHeading
        {
            get
            {
                return "";
            }
        }

        public void SetDragPanel(Panel panel)
        {
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get
            {
                return true;
            }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get
            {
                return true;
            }
        }

        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return false;
            }
            set
            {
                value = false;
            }
        }

        public void OnPageSizeMaximized(System.Windows.Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }

        public int HelpId
        {
            get
            {
                return -1;
            }
        }


        /// <summary>
        /// Reports completion at once, before the asynchronous site request has returned.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted.Invoke(this);
        }


        public void SetPages(List<IWizardControl> eventWizardPages)
        {
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes the tree and drops the cached site XML.
        /// </summary>
        public void Dispose()
        {
            if (SiteTree != null)
            {
                SiteTree.Dispose();
               
            }
            
            // A null SiteTree makes a late buildTreeView callback skip tree building.
            if (SiteTree != null)
            {
                SiteTree = null;
            }
            
            if (docSitesXML != null)
            {
                docSitesXML = null;
            }

            
          
        }

        #endregion

        #endregion
        /// <summary>
        /// Creates a binding with the given security mode, maximum message sizes and long timeouts
        /// for the site service.
        /// </summary>
        internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding siteBasic = null;

            try
            {
                siteBasic = new BasicHttpBinding(securityMode);
                // Set the necessary attributes.
                siteBasic.MaxBufferSize = 2147483647;
                // 2147483647 is int.MaxValue, so both the buffer size and the received message
                // size are uncapped.
                siteBasic.MaxReceivedMessageSize = 2147483647;

                // Close, open, receive and send timeouts are 59, 53, 30 and 21 minutes
                // respectively.
                siteBasic.CloseTimeout = new TimeSpan(0, 59, 0);
                siteBasic.OpenTimeout = new TimeSpan(0, 53, 0);
                siteBasic.ReceiveTimeout = new TimeSpan(0, 30, 0);
                siteBasic.SendTimeout = new TimeSpan(0, 21, 0);

                siteBasic.Security.Mode = securityMode;
                return siteBasic;
            }
            finally
            {
                // The return value is evaluated before finally runs, so nulling the local here
                // does not affect the caller.
                if (siteBasic != null)
                {
                    siteBasic = null;
                }
            }
        }

 
       
        #region Private Methods
    
        /// <summary>
        /// Reads the event and input settings, resolves the service address, then requests the site
        /// list asynchronously. The tree is filled later, in buildTreeView. Any exception,
        /// including a malformed XML document or a missing setting, is caught and shown unless the
        /// window has closed.
        /// </summary>
        public void Initialize(Process process, Activity activity)
        {
            _isLoadingLeft = true;

            XDocument document = null;
            XDocument docInputData = null;
            BasicHttpBinding siteBasic = null;
            EndpointAddress siteEndPoint = null;

            try
            {
                Loader.StartAnimation();

                string siteUrl = string.Empty;
                string adminUrl = string.Empty;

                // Sets the header and site labels from resources before any data is loaded.
                txtSendToRecordHeader.Text = SourceCode.WebDesigner.Designer.Events.Resources.SendToRecordCenterHeading.ToString();

                txtSite.Text = SourceCode.WebDesigner.Designer.Events.Resources.SendToRecordCenteSites.ToString();
                
                docInputData = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                document = XDocument.Parse(activity.WizardEventXml);

                siteUrl = MainApplication.SelectSingleNode(document.Root, "Event/EventPageDetails/WebServiceURL").Value.ToString();
                // The Record property stores the previously chosen site Url and library, which are
                // reused here for preselection.
                selectedSite = MainApplication.SelectSingleNode(document.Root, "/Event/EventItemProperties/Property/Property/Property[Name='Record']/Property[Name='SPSUrl']/Value").Value.ToString();
                selectedLibrary = MainApplication.SelectSingleNode(document.Root, "/Event/EventItemProperties/Property/Property/Property[Name='Record']/Property[Name='Library']/Value").Value.ToString();
                activityName = activity.DisplayName;
                
               

                // Single throws if the input data contains no SiteUrl property or more than one;
                // the exception ends initialization and is reported. ListId is read the same way
                // below.
                adminUrl = docInputData.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SiteUrl").Parent.Element("Value").Value;
                currentSiteListId = docInputData.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ListId").Parent.Element("Value").Value;
     

                // The check ignores case, so a relative path such as "Service.asmx" becomes
                // RootURL + "Service.asmx", while any value starting with http or https is used as
                // is.
                if (!siteUrl.ToLower().StartsWith("http"))
                {
                    webSerUrl = MainApplication.MainApplicationControl.RootURL + siteUrl;
                }
                else
                {
                    webSerUrl = siteUrl;
                }
                // With no saved site, the admin site Url is preselected instead.
                if (selectedSite.Length == 0)
                {
                    selectedSite = adminUrl;
                }

              
                siteEndPoint = new EndpointAddress(webSerUrl);
                // An https endpoint gets Transport security; any other scheme gets none.
                siteBasic = ((siteEndPoint.Uri.AbsoluteUri.ToLower().StartsWith("https")) ? GetWebServiceBinding(BasicHttpSecurityMode.Transport) : GetWebServiceBinding(BasicHttpSecurityMode.None));
              
                SilverlightServiceSoapClient cli = new SilverlightServiceSoapClient(siteBasic, siteEndPoint);

                if (string.IsNullOrEmpty(smoConnectionString))
                {
                    XDocument docInput = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                    smoConnectionString = docInput.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
                }
              
                // Attaches the SmartObject server connection string to the client through
                // CustomHeaderBehavior.
                cli.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));
               
                // The handler is attached before the async call so the completion cannot be
                // missed.
                cli.getSharepointSitesCompleted += new EventHandler<getSharepointSitesCompletedEventArgs>(buildTreeView);
                cli.getSharepointSitesAsync(adminUrl);

            }
            catch (Exception ex)
            {
                if (!windowClosed)
                    MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                if (docInputData != null)
                {
                    docInputData = null;
                }

                if (document != null)
                {
                    document = null;
                }

                if (siteBasic != null)
                {
                    siteBasic = null;
                }

                if (siteEndPoint != null)
                {
                    siteEndPoint = null;
                }
            }

        }

        /// <summary>
        /// Handles the site list result. It reports service or payload errors; otherwise it builds
        /// the tree from one root element and fills the descendants through PopulateTree.
        /// Exceptions are shown unless the window has closed.
        /// </summary>
        void buildTreeView(object sender, getSharepointSitesCompletedEventArgs e)
        {
            
            _isLoadingLeft = false;
            TreeViewItemControl treeViewRoot = null;
         
            XElement elError = null;

            try
            {
                
                // Short-circuit order matters: Result is read only when Error is null.
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    string message = string.Empty;

                    if (e.Error != null)
                    {
                        message = e.Error.Message;
                    }
                    else
                    {
                        // An error payload is a single Error element whose text becomes the
                        // message.
                        elError = XElement.Parse(e.Result);
                        message = elError.Value;
                    }
                    MainPage.ShowMessage(message, false);
                }
                else
                {
                    // SiteTree is null after Dispose, in which case the result is ignored.
                    if (SiteTree != null)
                    {
                        docSitesXML = XDocument.Parse(e.Result);

                       SiteTree.AllowDragDrop = false;

                     
                        // Takes the first element that either names itself as parent or whose
                        // ParentId is not already in the tree, and uses it as the only root.
                        foreach (var element in docSitesXML.Root.Elements())
                        {
                            string parentId = element.Element("ParentId").Value;

                            if (!SiteTree.Contains(parentId) || parentId == element.Element("Id").Value)
                            {
                                // Only the text "false", in any letter case, marks a site that is
                                // not a record center. Such sites get the disabled icon and cannot
                                // be selected; any other value makes the site selectable.
                                if (element.Element("IsRecordCenter").Value.ToLower() == "false")
                                {
                                    treeViewRoot = SiteTree.AddItem(element.Element("Title").Value, element, "SitesDisabled.png");
                                    treeViewRoot.IsSelectable = false;
                                }
                                else
                                {
                                    treeViewRoot = SiteTree.AddItem(element.Element("Title").Value, element, "Sites.png");
                                    treeViewRoot.IsSelectable = true;
                                }
                                // Preselects the root and expands it when it matches the saved or
                                // default site Url.
                                if(selectedSite == element.Element("Url").Value)
                                {
                                    SiteTree.Select(treeViewRoot);
                                    treeViewRoot.ExpandItem();
                                }
                                // Stops after the first root; every other site enters the tree
                                // only as a descendant of that root.
                                break;
                            }
                        }

                        // PopulateTree reads docSitesXML, so it must run here, before the finally
                        // block clears it. If no root was found, the null root throws and the
                        // catch below reports it.
                        PopulateTree(treeViewRoot);

                    }   
                }
            }
                
            catch (Exception ex)
            {
                if (!windowClosed)
                    MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                // Stops the loader on success, on error and on exception alike.
                Loader.StopAnimation();

                // Drops the site XML once the tree holds the elements it needs in each node's
                // Data.
                if (docSitesXML != null)
                {
                    docSitesXML = null;
                }

                if (treeViewRoot != null)
                {
                    treeViewRoot = null;
                }

                if (elError != null)
                {
                    elError = null;
                }
            }
        }

        /// <summary>
        /// Depth first, adds every site whose ParentId equals root's Id as a child of root, then
        /// recurses into each child. For example, site B with ParentId A is added under A, and B's
        /// own children are added before A's next child. A rethrown exception reaches
        /// buildTreeView's catch.
        /// </summary>
        private void PopulateTree(TreeViewItemControl root)
        {
            TreeViewItemControl treeViewItem = null;

            try
            {
                foreach (XElement item in docSitesXML.Root.Elements())
                {
                    string parentId = item.Element("ParentId").Value;

                    // The self-parent test skips root-style elements, so they are not added again
                    // under themselves.
                    if (parentId == (root.Data as XElement).Element("Id").Value && parentId != item.Element("Id").Value)
                    {
                        if (item.Element("IsRecordCenter").Value.ToLower() == "false")
                        {
                            treeViewItem = root.AddItem(item.Element("Title").Value, item, "SitesDisabled.png");
                            treeViewItem.IsSelectable = false;
                        }
                        else
                        {
                            treeViewItem = root.AddItem(item.Element("Title").Value, item, "Sites.png");
                            treeViewItem.IsSelectable = true;
                        }
                        if (selectedSite == item.Element("Url").Value)
                        {
                            SiteTree.Select(treeViewItem);
                            // A nested match may sit under collapsed nodes, so all of its
                            // ancestors are expanded to make it visible.
                            treeViewItem.ExpandAllParentItems();
                        }
                        PopulateTree(treeViewItem);
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (treeViewItem != null)
                {
                    treeViewItem = null;
                }
            }

        }
     
      
        #endregion

        /// <summary>
        /// If the site request finished before the control loaded, the animation is stopped again
        /// here.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isLoadingLeft)
            {
                Loader.StopAnimation();
            }
        }

        private void SiteTree_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the site tree moves the wizard to the next page.
            if (e.Key == Key.Enter)
            {
                _wizardContainer.InvokeNext();
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter anywhere in the control also moves the wizard to the next page.
            if (e.Key == Key.Enter)
            {
                _wizardContainer.InvokeNext();
            }
        }
     


    }
}
