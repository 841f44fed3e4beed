/*
 * Shows Active Directory domains or organizational units as a tree on a wizard page and lets the
 * user pick one. The host calls BuildTreeView with XML whose root children each carry DisplayName,
 * HasChildren and Path elements. Selecting a node that has children stores it in root and raises
 * SelectionChanged with its Path, and the host can answer by calling buildListView, which fills
 * that node. Every selection or refresh starts the loaderLists animation and shows the disabling
 * rectangle, and the finally blocks of both build methods stop them again. The chosen name ends up
 * in _selectedValue, which TryFinish checks before the wizard may finish.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using CommonButtonIcons = Sourcecode.WebDesigner.Designer.CommonButtonIcons;
using static Sourcecode.WebDesigner.Designer.Page;

namespace SourceCode.WebDesigner.Designer.Events.Controls
{
    public partial class ADBrowser : UserControl, IDragDrop, IDisposable, IWizardControl
    {

        /// <summary>
        /// Holds the selected node's XElement only while SiteTree_SelectionChanged runs; that
        /// handler's finally sets it back to null, so outside it this is null.
        /// </summary>
        public XElement _data;
        /// <summary>
        /// _adType is compared with DOMAIN only; DOMAIN picks domain icons and the domain
        /// description, and any other value, such as this one, is handled as OU browsing with
        /// folder icons.
        /// </summary>
        public const string ORGANIZATIONALUNIT = "OrganizationalUnit";
        public const string DOMAIN = "Domain";

        /// <summary>
        /// Parsed top-level XML, set by buildTreeView and reset to null in its finally block, so it
        /// is only non-null while that call runs.
        /// </summary>
        private XDocument docItemsXML;
        /// <summary>
        /// Set to true by every tree selection and never reset in this class.
        /// </summary>
        public bool ListSelectionChanged;
        public bool isBack;
        /// <summary>
        /// DisplayName or heading of the last selected node. It is not cleared when the tree is
        /// rebuilt, so a selection survives a refresh.
        /// </summary>
        public String _selectedValue = String.Empty;
        public String _adType = String.Empty;
        /// <summary>
        /// Node that buildListView fills. The selection handler sets it to the selected item, and
        /// both build methods set it to null in their finally blocks, so a list reply only lands if
        /// a selection happened after the last build.
        /// </summary>
        private TreeViewItemControl root;
        private string activityName = String.Empty;
        /// <summary>
        /// True from OnActivated until BeforeBack; IsComplete returns it unchanged.
        /// </summary>
        private bool _lastPage = false;
        /// <summary>
        /// Set by OnClose; once true, every ShowMessage call in this class is skipped.
        /// </summary>
        private bool windowClosed = false;
        /// <summary>
        /// Set by SetWizardContainer; OnActivated calls into it, so it has to be set before the
        /// page is activated.
        /// </summary>
        WizardContainer _wizContainer;
        public XDocument _xDocEventData;
        private bool _isDisposed;

        public ADBrowser()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Stores adType before building because buildTreeView picks icons by _adType. Both
        /// branches build the same tree; they differ in the description text and in DefaultDomain,
        /// which stays empty for the domain browser and shows defaultDomain for the OU browser.
        /// </summary>
        public void BuildTreeView(String adType,String adXML, String defaultDomain)
        {
            InitializeComponent();
            _adType = adType;
            if (adType == DOMAIN)
            {
                buildTreeView(adXML);
           
                btnRefreshButton.Content = new IconTextContentControlSmall(new CommonButtonIcons.RefreshIcon(), "Refresh");
                txtScreenDescription.Text = Controls.Resources.ADBrowserDescription;

                System.Windows.Media.Imaging.BitmapImage img = new System.Windows.Media.Imaging.BitmapImage(new Uri(MainApplicationControl.RootURL + "/images/ActiveDirectory64.png"));
            
                IconPopUp.Source = img;
                DefaultDomain.Text = "";
            }
            else
            {
                buildTreeView(adXML);

                btnRefreshButton.Content = new IconTextContentControlSmall(new CommonButtonIcons.RefreshIcon(), "Refresh");
                txtScreenDescription.Text = Controls.Resources.OUBrowserDescription;
                System.Windows.Media.Imaging.BitmapImage img = new System.Windows.Media.Imaging.BitmapImage(new Uri(MainApplicationControl.RootURL + "/images/ActiveDirectory64.png"));

                IconPopUp.Source = img;
                DefaultDomain.Text = defaultDomain;
            }
        }

        /// <summary>
        /// Replaces the whole tree with one node per child element of activeXML's root. Parsing
        /// happens before the try, so malformed XML throws to the caller without the finally block
        /// running; failures while adding nodes are shown as a message instead.
        /// </summary>
        public void buildTreeView(string activeXML)
        {

            
            docItemsXML = XDocument.Parse(activeXML);
           
            try
            {
               
                if (SiteTree != null)
                {
                    SiteTree.Clear();
                    SiteTree.Items.Clear();
                    SiteTree.AllowDragDrop = false;
                    foreach (XElement domainNodeXML in docItemsXML.Root.Elements())
                    {
                        // HasChildren must equal the exact string "True"; any other value, e.g.
                        // "true", makes a leaf. A missing HasChildren or DisplayName element
                        // throws a NullReferenceException that the catch below reports.
                        if (domainNodeXML.Element("HasChildren").Value == "True")
                        {
                            if (_adType == DOMAIN)
                            {
                                root = SiteTree.AddItem(domainNodeXML.Element("DisplayName").Value, domainNodeXML, "Domains16_2.png", false);
                                // A node with children gets a collapsed child with an empty
                                // heading and the same XElement, so it has a child before its real
                                // children are loaded; buildListView calls root.Clear() before
                                // adding them.
                                root.AddItem("", domainNodeXML, "Domains16_2.png").Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                root = SiteTree.AddItem(domainNodeXML.Element("DisplayName").Value, domainNodeXML, "FolderOpen16flat.png", false);
                                root.AddItem("", domainNodeXML, "Domains16_2.png").Visibility = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            if (_adType == DOMAIN)
                            {
                                root = SiteTree.AddItem(domainNodeXML.Element("DisplayName").Value, domainNodeXML, "Domains16_2.png", false);
                            }
                            else
                            {
                                root = SiteTree.AddItem(domainNodeXML.Element("DisplayName").Value, domainNodeXML, "FolderOpen16flat.png", false);
                            }
                        }
                    }

                    // folderLayoutSetup runs only when there is exactly one top-level element;
                    // with zero or several it is not called.
                    if (docItemsXML.Root.Elements().Count() == 1)
                    {
                        SiteTree.folderLayoutSetup();
                    }
                }
            }
            catch (Exception ex)
            {
                if (windowClosed == false)
                {
                    MainPage.ShowMessage(ex.Message, false);
                }
            }
            finally
            {
                // Stops the animation started by a refresh or selection on both success and a
                // caught failure, and uncovers the page.
                if (loaderLists != null)
                {
                    loaderLists.StopAnimation();
                    disableRectangle.Visibility = Visibility.Collapsed;
                 }
                 if (Loader != null)
                 {
                     Loader.StopAnimation();
                 }
                 // Both fields are cleared after every build, so a new selection must set root
                 // again before buildListView can add anything.
                 if (docItemsXML != null)
                 {
                     docItemsXML = null;
                  }
                  if (root != null)
                  {
                      root = null;
                  }
            }
        }
        /// <summary>
        /// Adds under the given node one child per top-level element of docItemsXML whose
        /// DisplayName differs from the node's own DisplayName, using the same icon and placeholder
        /// rules as buildTreeView. It needs docItemsXML to be non-null when called; exceptions are
        /// rethrown to the caller.
        /// </summary>
        private void PopulateTree(TreeViewItemControl root)
         {
            TreeViewItemControl childNode = null;
             try
             {
                string siteName = (root.Data as XElement).Element("DisplayName").Value;

               foreach (XElement siteNodeXML in docItemsXML.Root.Elements())
                 {

                     if (siteNodeXML.Element("DisplayName").Value != siteName)
                     {
                         if (siteNodeXML.Element("HasChildren").Value == "True")
                         {
                             if (_adType == DOMAIN)
                             {
                                 childNode = root.AddItem(siteNodeXML.Element("DisplayName").Value, siteNodeXML, "Domains16_2.png", false);
                                 // childNode is overwritten by the placeholder, so after this
                                 // branch it holds the collapsed empty child, not the named node.
                                 childNode = root.AddItem("", siteNodeXML, "Domains16_2.png");
                                 childNode.Visibility = Visibility.Collapsed;
                             }
                             else
                             {
                                 childNode = root.AddItem(siteNodeXML.Element("DisplayName").Value, siteNodeXML, "FolderOpen16flat.png", false);
                                 childNode = root.AddItem("", siteNodeXML, "Domains16_2.png");
                                 childNode.Visibility = Visibility.Collapsed;                            
                             }
                         }
                         else
                         {

                             if (_adType == DOMAIN)
                             {
                                 childNode = root.AddItem(siteNodeXML.Element("DisplayName").Value, siteNodeXML, "Domains16_2.png", false);
                             }
                             else
                             {
                                 childNode = root.AddItem(siteNodeXML.Element("DisplayName").Value, siteNodeXML, "FolderOpen16flat.png", false);
                             }

                         }
                     }
                 }
             }
             catch (Exception ex)
             {
                 throw ex;
             }
             finally
             {
                 if (childNode != null)
                 {
                     childNode = null;
                 }
             }
         }

        /// <summary>
        /// Clears the node in root and adds one child per element of listXML's root. When root is
        /// null, the XML is not parsed and nothing is added, but the finally block still stops the
        /// loader.
        /// </summary>
        public void buildListView(string listXML)
        {
            XDocument listXMLDoc = null;
            TreeViewItemControl listNode = null;
            XElement toBeRemovedNode = null;
            try
            {


                if (root != null)
                {
                    root.Clear();
                    listXMLDoc = XDocument.Parse(listXML);

                    foreach (XElement listNodeXML in listXMLDoc.Root.Elements())
                    {
                        // listNode is reset to root for each element, so every element becomes a
                        // direct child of root rather than of the node added before it.
                        listNode = root;
                        // Same rule as the top level: only "True" gets a collapsed placeholder
                        // child, so the new node can be expanded and loaded in turn.
                        if (listNodeXML.Element("HasChildren").Value == "True")
                        {
                            if (_adType == DOMAIN)
                            {
                                listNode = listNode.AddItem(listNodeXML.Element("DisplayName").Value, listNodeXML, "Domains16_2.png");
                                listNode.AddItem("", listNodeXML, "Domains16_2.png").Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                listNode = listNode.AddItem(listNodeXML.Element("DisplayName").Value, listNodeXML, "FolderOpen16flat.png");
                                listNode.AddItem("", listNodeXML, "Domains16_2.png").Visibility = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            if (_adType == DOMAIN)
                            {
                                listNode = listNode.AddItem(listNodeXML.Element("DisplayName").Value, listNodeXML, "Domains16_2.png");
                            }
                            else
                            {
                                listNode = listNode.AddItem(listNodeXML.Element("DisplayName").Value, listNodeXML, "FolderOpen16flat.png");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (windowClosed == false)
                {
                    MainPage.ShowMessage(ex.Message, false);
                }
            }
            finally
            {
                if (loaderLists != null)
                {
                    loaderLists.StopAnimation();
                    disableRectangle.Visibility = Visibility.Collapsed;
                }
                if (listXMLDoc != null)
                {
                    listXMLDoc = null;
                }
                if (listNode != null)
                {
                    listNode = null;
                }
                // After this, a second reply for the same selection adds nothing; the user has to
                // select a node again.
                if (root != null)
                {
                    root = null;
                }
                if (toBeRemovedNode != null) { 
                    toBeRemovedNode = null;
                }
            }
        }


        public event EventHandler SelectionChanged;
        public event EventHandler SelectedItem;
        /// <summary>
        /// Handles a selection in the tree. SelectedItem is raised first with the node's data as
        /// sender, even when that data is not an XElement. For an XElement node its DisplayName
        /// becomes _selectedValue; when HasChildren is "True" the node is stored in root and
        /// SelectionChanged is raised with the Path text as sender.
        /// </summary>
        private void SiteTree_SelectionChanged(object sender, EventArgs e)
        {
            
            try
            {
                ListSelectionChanged = true;
                _data = SiteTree.SelectedItem.Data as XElement;

                if (SelectedItem != null)
                {
                    this.SelectedItem(_data, e);
                }

                if (_data != null)
                {
                    _selectedValue = _data.Element("DisplayName").Value;
                    if (_data.Element("HasChildren").Value == "True")
                        {
                            root = SiteTree.SelectedItem;

                            if (this.SelectionChanged != null)
                            {
                                this.SelectionChanged(_data.Element("Path").Value, e);
                            }
                            // The loader started here keeps the tree covered until buildListView's
                            // finally block stops it.
                            loaderLists.StartAnimation();
                            disableRectangle.Visibility = Visibility.Visible;

                        }
                 }
                 else if (!string.IsNullOrEmpty(SiteTree.SelectedItem.Heading))
                 {
                     // Reached when the node's data is not an XElement but the node has a heading:
                     // the data's text is parsed as XML and passed straight to buildListView, so
                     // the node is filled from its own data without raising SelectionChanged.
                     root = SiteTree.SelectedItem;

                     loaderLists.StartAnimation();
                     disableRectangle.Visibility = Visibility.Visible;
                     XDocument listXML = null;
                     listXML = XDocument.Parse(SiteTree.SelectedItem.Data.ToString());
                     buildListView(listXML.ToString());                  
                     _selectedValue = SiteTree.SelectedItem.Heading;
                 }
            }
            catch (Exception ex)
            {
                if (windowClosed == false)
                {
                    MainPage.ShowMessage(ex.Message, false);
                }
            }
            finally
            {
                // Runs on every path, so _data is null again once the handler returns.
                _data = null;
            }
        }

        #region IWizardControl Members

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        public void ApplyToActivity(ObjectModel.Activity activity)
        {
        }

        /// <summary>
        /// Going back clears _lastPage so IsComplete reports false until the page is activated
        /// again.
        /// </summary>
        public bool BeforeBack()
        {
            _lastPage = false;
            return true;
        }

        public bool BeforeNext()
        {
            StringBuilder errors = new StringBuilder();
            if (errors.Length > 0)
            {
                if (windowClosed == false)
                {
                    MainPage.ShowMessage(errors.ToString(), false);
                }
                return false;
            }
            return true;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
            //Not used in these events.
        }

        public string ContextBrowserHeading
        {
            get { return String.Empty; }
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
            get { return 10214; }
        }

        /// <summary>
        /// Completion depends only on whether this page is active as the last page, not on a
        /// selection; the selection is checked in TryFinish.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return _lastPage;
        }

        /// <summary>
        /// The getter returns false and the setter only assigns its own parameter, so the stored
        /// state never changes.
        /// </summary>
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

        /// <summary>
        /// Calls back synchronously with this page, as it needs no asynchronous setup.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        /// <summary>
        /// Marks the page as last so IsComplete returns true, then has the container recompute its
        /// button states.
        /// </summary>
        public void OnActivated()
        {
            _lastPage = true;
            _wizContainer.ResetButtonStates();
        }

        public void OnClose()
        {
            windowClosed = true;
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
            get { return activityName; }
        }

        public string PageTitle
        {
            get { return Controls.Resources.ADBrowserHeader; }
        }

        public double RequiredHeight
        {
            get { return 265; }
        }

        public double RequiredWidth
        {
            get { return 566; }
        }

        public bool RequiresContextBrowser
        {
            get { return false; }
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
        }


        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizContainer = wizardContainer;
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// Refuses to finish while nothing has been selected, prompting for a domain or an OU
        /// depending on _adType unless the window is closed. Any non-empty selection passes,
        /// including one kept from a tree before a refresh.
        /// </summary>
        public bool TryFinish()
        {
            if (String.IsNullOrEmpty(_selectedValue))
            {
                if (_adType == DOMAIN)
                {
                    if (windowClosed == false)
                    {
                        MainPage.ShowMessage(Controls.Resources.SelectDomain, false);
                    }
                }
                else
                {
                    if (windowClosed == false)
                    {
                        MainPage.ShowMessage(Controls.Resources.SelectOU, false);
                    }
                }

                return false;
            }
            return true;
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void Initialize(Process process, Activity activity)
        {
        }

        public void SetPages(List<IWizardControl> eventWizardPages)
        {
        }

        #endregion

        #region IDisposable Members

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Marks the control disposed, drops the references to both loaders and disposes then
        /// releases the tree; the null checks make a second call do nothing further.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            if (Loader != null)
                Loader = null;
            if (loaderLists != null)
                loaderLists = null;
            if (SiteTree != null)
                SiteTree.Dispose();
            if (SiteTree != null)
                SiteTree = null;
        }

        #endregion
        #region IDragDrop Members

        public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
        {
        }

        /// <summary>
        /// Returning null means this control never offers itself as a drop target.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            return null;
        }

        public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
        {
        }
        
        #endregion

        public event EventHandler RefreshClicked;
        /// <summary>
        /// Starts the loader before raising RefreshClicked with _adType as sender; the page stays
        /// covered until a build method's finally block stops the loader.
        /// </summary>
        private void btnRefreshButton_Click(object sender, RoutedEventArgs e)
        {
            loaderLists.StartAnimation();
            disableRectangle.Visibility = Visibility.Visible;
            if (RefreshClicked != null)
            {
                RefreshClicked(_adType, e);
            }
        }
    }
}
