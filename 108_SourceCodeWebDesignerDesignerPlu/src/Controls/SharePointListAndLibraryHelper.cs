/*
 * Fills tree view controls with SharePoint sites, and with lists or libraries whose folders load
 * on demand from a web service. Sites come from an XML string: root sites are added first, and
 * each root recursively gets its sub sites. For lists or libraries, a node that holds folders gets
 * a hidden placeholder child and an Expanded handler, and expanding it calls getFoldersAsync on
 * the service. The call goes through an endpoint behavior that adds a HostServer SOAP header to
 * each request. The completion handler adds the returned folders under the node that was expanded
 * and, when a selected folder path was given, loads the next matching level, counting depth in
 * folderLevelOnLoad. BuildSharePointTreeview must run before any expansion, since it stores the
 * site, library, folder, URL and tree type that the service calls read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using SourceCode.WebDesigner.DesignerPlugin.General.Service;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    /// <summary>
    /// Client message inspector that adds a header holding the connection string given at
    /// construction to every outgoing request, and leaves replies untouched.
    /// </summary>
    internal class CustomHeaderInspector : IClientMessageInspector
    {
        string hostServerConnectionString = string.Empty;
        public CustomHeaderInspector(string conString)
        {
            this.hostServerConnectionString = conString;
        }
        public void AfterReceiveReply(ref System.ServiceModel.Channels.Message reply, object correlationState)
        {

        }

        /// <summary>
        /// Returns null because AfterReceiveReply uses no correlation state.
        /// </summary>
        public object BeforeSendRequest(ref System.ServiceModel.Channels.Message request, IClientChannel channel)
        {
            // The header is named HostServer in the given namespace, and its body is the
            // connection string, serialized by the default data contract serializer of
            // MessageHeader.CreateHeader.
            System.ServiceModel.Channels.MessageHeader newHeader = System.ServiceModel.Channels.MessageHeader.CreateHeader(@"HostServer", @"http://www.k2.example", hostServerConnectionString);
            request.Headers.Add(newHeader);

            return null;
        }
    }

    /// <summary>
    /// Endpoint behavior whose only effect is on the client side: it registers a
    /// CustomHeaderInspector on the client runtime. Adding it to a client's Endpoint.Behaviors
    /// before the first call therefore makes every request carry the header.
    /// </summary>
    public class CustomHeaderBehavior : IEndpointBehavior
    {
        string hostServerConnectionString = string.Empty;
        public CustomHeaderBehavior(string conString)
        {
            this.hostServerConnectionString = conString;
        }
        public void AddBindingParameters(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
        {

        }

        public void ApplyClientBehavior(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(new CustomHeaderInspector(hostServerConnectionString));
            
        }

        public void ApplyDispatchBehavior(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.EndpointDispatcher endpointDispatcher)
        {

        }

        public void Validate(System.ServiceModel.Description.ServiceEndpoint endpoint)
        {

        }
    }

    /// <summary>
    /// This class handles the loading of SharePoint libraries and lists.
    /// </summary>
    public class SharePointListAndLibraryHelper
    {
        /// <summary>
        /// Decides what top-level nodes store as Data. Library nodes keep only the name string, and
        /// List nodes keep the whole XML element. PopulateFoldersOrDocSets and addFolders branch on
        /// this value.
        /// </summary>
        public enum TreeType
        {
            List,
            Library
        }

        /// <summary>
        /// Read lazily from the main application's plugin configuration on the first folder
        /// request, then reused for every later request.
        /// </summary>
        private string smoConnectionString = string.Empty;
        /// <summary>
        /// Selection and server values captured by BuildSharePointTreeview and read by the folder
        /// loading calls.
        /// </summary>
        private string _selectedSite = string.Empty;
        private string _selectedFolder = string.Empty;
        private string _selectedLibrary = string.Empty;
        private string _webServerUrl = string.Empty;
        private XDocument _librariesXml;
        private TreeViewControl _treeView;
        private TreeType _treeType;
        private bool _excludeDocSets;
        
        /// <summary>
        /// The node whose expansion last started a folder request. The completion handler gets its
        /// node from a captured local instead, so overlapping requests each fill their own node.
        /// </summary>
        private TreeViewItemControl _expandedTreeviewItem;
        private XDocument _docSitesXML;
        private string _selectedSiteUrl = string.Empty;
        /// <summary>
        /// Index into the '/'-separated selected folder path during automatic expansion. addFolders
        /// compares the path segment at this index with each folder's Url, increments the index
        /// after each level, and resets it to zero when no deeper level was requested.
        /// </summary>
        private int folderLevelOnLoad = 0;
        /// <summary>
        /// StartloadingFolders fires before each service call. ErrorOccured passes a message string
        /// as the sender. FinishedLoading fires after each folder batch, or when a tree is built
        /// with nothing to load.
        /// </summary>
        public event EventHandler StartloadingFolders;
        public event EventHandler ErrorOccured;
        public event EventHandler FinishedLoading;

        /// <summary>
        /// Builds the site tree from XML whose root children carry Id, ParentId, Title and Url
        /// elements, and does nothing when treeview is null. Root sites are added in document order
        /// until one matches the selected URL, or the default URL when none was selected, or the
        /// first root when neither URL was given. Roots after that match are not added.
        /// </summary>
        public void BuildSharePointSitesTreeView(string sitesXml, TreeViewControl treeview, string selectedSiteUrl, string defaultSiteUrl)
        {
            if (treeview != null)
            {

                this._docSitesXML = XDocument.Parse(sitesXml);
                this._selectedSiteUrl = selectedSiteUrl;

                TreeViewItemControl baseItem = null;

                treeview.AllowDragDrop = false;
                //1. Add main SharePoint Site....
                foreach (XElement item in this._docSitesXML.Root.Elements())
                {
                    // For example, with site Id 1 ParentId 1 and site Id 2 ParentId 1, only site 1
                    // is a root, and site 2 is added beneath it by PopulateSubSharePointSites.
                    string parentId = item.Element("ParentId").Value;
                    // An item counts as a root when its parent is not in the site list or it is its
                    // own parent. Each root gets its sub sites as it is added.
                    if (!this._docSitesXML.Root.Elements().Any(s => s.Element("Id").Value == parentId) || parentId == item.Element("Id").Value)
                    {
                        // The node's Data is the XElement itself, which PopulateSubSharePointSites
                        // reads back through root.Data.
                        baseItem = treeview.AddItem(item.Element("Title").Value, item, "Sites.png");
                        PopulateSubSharePointSites(baseItem, treeview);
                        //If the selected site has a URL which is one of the main sites, break out of the loop
                        if (selectedSiteUrl.ToLower() == (item.Element("Url").Value.ToLower()))
                        {
                            treeview.Select(baseItem);
                            break;
                        }
                        //If the selected site is empty, select the default site
                        else if (string.IsNullOrEmpty(selectedSiteUrl) && defaultSiteUrl.ToLower() == (item.Element("Url").Value.ToLower()))
                        {
                            treeview.Select(baseItem);
                            break;
                        }

                        //With neither URL given, just select the first item
                        else if (string.IsNullOrEmpty(selectedSiteUrl) && string.IsNullOrEmpty(defaultSiteUrl))
                        {
                            treeview.Select(baseItem);
                            break;
                        }


                    }
                }

                //2. Expand the selected site
                if (baseItem != null)
                    baseItem.ExpandItem();


                // A document with a single site gets the same layout call that
                // BuildSharePointTreeview makes when no node can expand.
                if (this._docSitesXML.Root.Elements().Count() == 1)
                {
                    treeview.folderLayoutSetup();
                }
                // baseItem is the last root added: the matched root when the loop broke, otherwise
                // the last root in the document. It is expanded again after the layout call.
                if (baseItem != null) 
                    baseItem.ExpandItem();
            }
        }

        /// <summary>
        /// Adds every site whose ParentId equals root's Id, skipping sites that are their own
        /// parent, and recurses into each one, so the whole subtree under root is built depth
        /// first. Each call scans the full site list. A sub site whose Url matches the selected
        /// URL, ignoring case, is selected and its ancestors are expanded.
        /// </summary>
        private void PopulateSubSharePointSites(TreeViewItemControl root, TreeViewControl treeview)
        {
            TreeViewItemControl baseItem = null;

            try
            {
                foreach (XElement item in this._docSitesXML.Root.Elements())
                {
                    string parentId = item.Element("ParentId").Value;

                    //If the item has a parent id - it is a sub site.
                    if (parentId == (root.Data as XElement).Element("Id").Value && parentId != item.Element("Id").Value)
                    {
                        baseItem = root.AddItem(item.Element("Title").Value, item, "Sites.png");
                        if (this._selectedSiteUrl.ToLower() == (item.Element("Url").Value.ToLower()))
                        {
                            treeview.Select(baseItem);
                            baseItem.ExpandAllParentItems();
                        }
                        //Populate the sub sites of this site->Recursion
                        PopulateSubSharePointSites(baseItem, treeview);
                    }
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                if (baseItem != null)
                    baseItem = null;
            }
        }

        /// <summary>
        /// Clears the tree, stores the arguments for later folder loading, and adds one top-level
        /// node per list or library in libraryXml. When a node matches selectedLibrary and
        /// selectedFolder is non-empty, its folders load at once and FinishedLoading is left to
        /// addFolders. Otherwise FinishedLoading fires here.
        /// </summary>
        public void BuildSharePointTreeview(string libraryXml, TreeViewControl treeview, string selectedSite, string selectedLibrary, string selectedFolder, string webServerUrl, TreeType type, bool excludeDocSets)
        {
            if (treeview != null)
            {
                this._treeType = type;
                this._treeView = treeview;
                this._webServerUrl = webServerUrl;
                this._selectedFolder = selectedFolder;
                this._selectedLibrary = selectedLibrary;
                this._selectedSite = selectedSite;
                this._excludeDocSets = excludeDocSets;
                // Reset so that path matching for the selected folder starts at its first segment.
                this.folderLevelOnLoad = 0;

                treeview.Clear();
                this._librariesXml = XDocument.Parse(libraryXml);

                bool tobeExpand = false;
                bool folderFound = false;
                TreeViewItemControl baseItem = null;
                foreach (XElement item in this._librariesXml.Root.Elements())
                {
                    // Library nodes hold the Name string as Data, so PopulateFoldersOrDocSets
                    // takes its non-XElement branch for them. List nodes hold the element itself.
                    if (this._treeType == TreeType.Library)
                        baseItem = treeview.AddItem(item.Element("Name").Value, item.Element("Name").Value, "List_large.png");
                    else if (_treeType == TreeType.List)
                        baseItem = treeview.AddItem(item.Element("Name").Value, item, "List_large.png");

                    baseItem.IsSelectable = true;
                    if (item.Element("ContainFolders").Value == "true")
                    {
                        // The collapsed placeholder makes the node expandable and sets its item
                        // count to 1, which PopulateFoldersOrDocSets treats as not yet loaded.
                        // Once folders are added, the count exceeds 1 and later expansions make no
                        // new call. A node whose call returned no folders still has one item and
                        // calls again on its next expansion.
                        baseItem.AddItem("", item.Element("Name").Value, "List_large.png").Visibility = System.Windows.Visibility.Collapsed;
                        baseItem.Expanded += new EventHandler(PopulateFoldersOrDocSets);
                        tobeExpand = true;
                    }

                    //If the library name matches the selected library name, then we expand!
                    if (selectedLibrary == item.Element("Name").Value)
                    {
                        treeview.Select(baseItem);
                        baseItem.ExpandAllParentItems();
                        if (selectedFolder.Length > 0)
                        {
                            if (baseItem.Items.Count > 0)
                            {
                                // Only set when a placeholder exists, that is when the library
                                // holds folders.
                                folderFound = true;
                                //Populate the Folders!
                                PopulateFoldersOrDocSets(baseItem, EventArgs.Empty);
                            }
                        }
                    }
                }

                //If none of the nodes could expand, then make sure to set the flow of the nodes back!
                if (!tobeExpand)
                {
                    treeview.folderLayoutSetup();
                }

                if (!folderFound)
                {
                    if (FinishedLoading != null)
                    {
                        FinishedLoading(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the HTTP binding used for the web service calls.
        /// </summary>
        /// <param name="securityMode"></param>
        internal static System.ServiceModel.BasicHttpBinding GetWebServiceBinding(System.ServiceModel.BasicHttpSecurityMode securityMode)
        {
            System.ServiceModel.BasicHttpBinding httpBinding = new System.ServiceModel.BasicHttpBinding(securityMode);
            try
            {
                // Both size limits take Int32.MaxValue, so large folder XML replies stay within
                // the binding's limits.
                httpBinding.MaxBufferSize = 2147483647;
                httpBinding.MaxReceivedMessageSize = 2147483647;
                // TimeSpan takes days, hours, minutes and seconds, so these give 59, 53, 30 and 21
                // minutes for close, open, receive and send. securityMode is applied both in the
                // constructor and again on Security.Mode.
                httpBinding.CloseTimeout = new TimeSpan(0, 0, 59, 0);
                httpBinding.OpenTimeout = new TimeSpan(0, 0, 53, 0);
                httpBinding.ReceiveTimeout = new TimeSpan(0, 0, 30, 0);
                httpBinding.SendTimeout = new TimeSpan(0, 0, 21, 0);
                httpBinding.Security.Mode = securityMode;
                return httpBinding;
            }
            finally
            {
                if (httpBinding != null)
                    httpBinding = null;
            }
        }

        /// <summary>
        /// Serves both as the Expanded handler and as a direct loader for a node's folders. It
        /// calls the service only when the node has fewer than two children, meaning just the
        /// placeholder or nothing. It uses Transport security when the service URL begins with
        /// https, ignoring case, and None otherwise. The call is asynchronous, and results arrive
        /// in getFolders. Exceptions thrown while setting up the call are reported through
        /// ErrorOccured, with the exception text as the sender.
        /// </summary>
        protected void PopulateFoldersOrDocSets(object sender, EventArgs e)
        {
            XElement item = null;
            EndpointAddress address = null;
            BasicHttpBinding httpBinding = null;
            try
            {
                _expandedTreeviewItem = (TreeViewItemControl)sender;
                if (_expandedTreeviewItem.Items.Count < 2)
                {
                    if (StartloadingFolders != null)
                        StartloadingFolders(this, e);

                    address = new EndpointAddress(_webServerUrl);
                    httpBinding = GetWebServiceBinding(address.Uri.AbsoluteUri.ToLower().StartsWith("https")
                        ? BasicHttpSecurityMode.Transport
                        : BasicHttpSecurityMode.None);
                    SilverlightServiceSoapClient webservice = new SilverlightServiceSoapClient(httpBinding, address);
                    // Looked up once: among the children of all Property elements, the single Name
                    // element whose value is SmartObjectServer is found, and its parent's Value
                    // child supplies the connection string. Single throws unless exactly one such
                    // element exists, and that exception goes to ErrorOccured.
                    if (string.IsNullOrEmpty(smoConnectionString))
                    {
                        string configXML = Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.InputData;
                        XDocument docPluginConfig = XDocument.Parse(configXML);
                        smoConnectionString = docPluginConfig.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
                    }
                    // A new client and behavior are created for each request, and the header
                    // carries the cached connection string.
                    webservice.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));
                    // Copying the node into a local lets the lambda keep this node even if another
                    // expansion overwrites _expandedTreeviewItem before the reply arrives.
                    TreeViewItemControl expandedItem = _expandedTreeviewItem;
                    webservice.getFoldersCompleted += (s, args) => getFolders(expandedItem, args);
                    // Top-level library nodes hold a name string and send it as the list
                    // identifier with an empty URL. Folder nodes hold the service's XElements and
                    // send their ListId and Url.
                    if (this._treeType == TreeType.Library)
                    {
                        if (this._expandedTreeviewItem.Data is XElement)
                            webservice.getFoldersAsync(this._selectedSite, (this._expandedTreeviewItem.Data as XElement).Element("ListId").Value, (this._expandedTreeviewItem.Data as XElement).Element("Url").Value, this._excludeDocSets);
                        else
                            webservice.getFoldersAsync(this._selectedSite, this._expandedTreeviewItem.Data.ToString(), "", this._excludeDocSets);
                    }
                    else if (_treeType == TreeType.List)
                    {
                        // Elements with no ListId child send their Name and an empty URL. Elements
                        // returned by the service send ListId and Url.
                        if ((_expandedTreeviewItem.Data as XElement).Element("ListId") != null)
                            webservice.getFoldersAsync(this._selectedSite, (this._expandedTreeviewItem.Data as XElement).Element("ListId").Value, (this._expandedTreeviewItem.Data as XElement).Element("Url").Value, this._excludeDocSets);
                        else
                            webservice.getFoldersAsync(this._selectedSite, (this._expandedTreeviewItem.Data as XElement).Element("Name").Value, "", this._excludeDocSets);
                    }
                }
            }
            catch (Exception ex)
            {
                if (ErrorOccured != null)
                    ErrorOccured(ex.ToString(), e);
            }
            finally
            {
                if (item != null)
                    item = null;
                if (address != null)
                    address = null;
                if (httpBinding != null)
                    httpBinding = null;
            }
        }
        // Service call completed event, to add folders to tree view.
        private void getFolders(TreeViewItemControl treeItem, getFoldersCompletedEventArgs e)
        {
            // A transport error, or a reply starting with <Error>, goes to ErrorOccured with the
            // message as the sender. For an <Error> reply, the message is the text of that
            // element. This path raises no FinishedLoading.
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                string message = string.Empty;
                if (e.Error != null)
                    message = e.Error.Message;
                else
                    message = XElement.Parse(e.Result).Value;
                if (ErrorOccured != null)
                    ErrorOccured(message, e);
            }
            else
            {
                // The results go under the node whose expansion started this call.
                addFolders(XDocument.Parse(e.Result), treeItem);
            }
        }

        /// <summary>
        /// Adds one child under treeItem per folder element, using its Image and CollapsedImage
        /// attributes, and drives automatic expansion toward the selected folder. A folder that is
        /// on the selected path and has subfolders loads its children at once. FinishedLoading
        /// fires after every batch, including when an exception was reported.
        /// </summary>
        private void addFolders(XDocument docFolders, TreeViewItemControl treeItem)
        {
            TreeViewItemControl baseItem = null;
            bool walkedDeeper = false;

            try
            {
                foreach (XElement item in docFolders.Root.Elements())
                {
                    baseItem = treeItem.AddItem(item.Element("Name").Value, item,
                        item.Attribute("Image").Value,
                        item.Attribute("CollapsedImage").Value);

                    // For example, with selected library Docs and folder A/B, a fullUrl ending in
                    // docs/a/b matches, since both sides are lowercased.
                    if (item.Element("fullUrl").Value.ToLower().EndsWith(this._selectedLibrary.ToLower() + "/" + this._selectedFolder.ToLower()))
                    {
                        baseItem.ExpandAllParentItems();
                        _treeView.Select(baseItem);
                    }
                    else
                    {
                        // Here the selected library is compared with the folder's ListId, not with
                        // its name.
                        if (!string.IsNullOrEmpty(this._selectedFolder)
                            && this._selectedLibrary.ToLower() == item.Element("ListId").Value.ToLower()
                            && item.Element("ContainFolders").Value == "true")
                        {
                            // For example, with _selectedFolder A/B at depth 0, a Library folder
                            // Url of Docs/A splits to [Docs, A], and index 1 is compared with A.
                            // List Urls are checked one segment further on, at index 2. A Url with
                            // too few segments throws, and the exception is reported through
                            // ErrorOccured.
                            string[] splittedFolders = _selectedFolder.Split('/');
                            if (_treeType == TreeType.Library)
                            {
                                if (item.Element("Url").Value.Split('/')[folderLevelOnLoad + 1].ToLower().Equals(splittedFolders[folderLevelOnLoad].ToLower()))
                                {
                                    PopulateFoldersOrDocSets(baseItem, EventArgs.Empty);
                                    walkedDeeper = true;
                                }
                            }
                            else
                            {
                                if (item.Element("Url").Value.Split('/')[folderLevelOnLoad + 2].ToLower().Equals(splittedFolders[folderLevelOnLoad].ToLower()))
                                {
                                    PopulateFoldersOrDocSets(baseItem, EventArgs.Empty);
                                    walkedDeeper = true;
                                }
                            }
                        }
                    }
                    // Folders still without children get a hidden placeholder with null data and
                    // an Expanded handler, as in BuildSharePointTreeview, so a later expansion
                    // loads them.
                    if (baseItem.Items.Count == 0 && item.Element("ContainFolders").Value == "true")
                    {
                        baseItem.AddItem("", null, "List_large.png").Visibility = System.Windows.Visibility.Collapsed;
                        baseItem.Expanded += new EventHandler(PopulateFoldersOrDocSets);
                    }
                }
                // One level is done, so the next batch compares the next path segment.
                folderLevelOnLoad++;
            }
            catch (Exception ex)
            {
                if (ErrorOccured != null)
                    ErrorOccured(ex.Message.ToString(), EventArgs.Empty);
            }
            finally
            {
                // Reset in finally unless a deeper level is still being loaded.
                if (!walkedDeeper)
                    folderLevelOnLoad = 0;
                if (baseItem != null)
                    baseItem = null;
                // Runs after every batch, so while the selected path is walked, FinishedLoading
                // fires once per level.
                if (FinishedLoading != null)
                {
                    FinishedLoading(this, EventArgs.Empty);
                }
            }
        }
    }
}
