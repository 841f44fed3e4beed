/*
 * Wizard page that lets the user pick a form from a category tree, which is loaded piece by piece
 * from the forms web service. The two-argument constructor records the category and form to
 * preselect, then requests the top-level tree. The callback builds an "All items" root and walks
 * nested Category elements recursively, adding the Forms children under each one. Empty categories
 * get a placeholder child so they can be expanded. Expanding or double-clicking such a node
 * removes the placeholder and fetches that category's contents, which GetCategoryFormsCompleted
 * appends under the node. Double-clicking a form asks the wizard container to finish, and the
 * selected node's data, heading and references are exposed through the wizard properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Windows.Browser;
using System.Xml.XPath;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers;
using SourceCode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.ServiceModel;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Service;
using Sourcecode.WebDesigner.Designer;
using System.Linq;
using System.ServiceModel.Channels;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.General_Controls
{
    using General = SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers.General;
    public partial class BrowseFormsControl : UserControl, IWizardControl
    {
        /// <summary>
        /// Category to reveal once loaded, with -1 meaning none; it is sent as the last argument of
        /// the initial request and compared against each category id as nodes are built.
        /// </summary>
        private int _categoryId = -1;
        /// <summary>
        /// Sentinel heading for a dummy child that marks a category whose contents have not been
        /// fetched yet; tvItemControl_LoadItem recognises it by exact string comparison.
        /// </summary>
        private string _placeHolder = "{81785A9E-5DA7-4C55-9BB4-33AD09F6DC01}";
        /// <summary>
        /// Id of the form to select when it appears in any loaded response; it is also sent on the
        /// initial request.
        /// </summary>
        private string _formId = string.Empty;
        private bool _lastPage = false;
        /// <summary>
        /// Set by SetWizardContainer and used when a form is double-clicked, so it must be assigned
        /// before the user can interact with the tree.
        /// </summary>
        private WizardContainer _wizContainer;

        public BrowseFormsControl()
        {
            InitializeComponent();
            tvCategories.AllowDragDrop = false;
            // Outside Internet Explorer, right-button presses on the layout root are marked
            // handled so they go no further.
            if (HtmlPage.BrowserInformation.ProductName != "MSIE" && HtmlPage.BrowserInformation.Name != "Microsoft Internet Explorer")
            {

                this.LayoutRoot.MouseRightButtonDown += (s, e) =>
                {
                    e.Handled = true;
                };
            }
        }

        /// <summary>
        /// Header and preselection state are set before LoadCategories, because the completion
        /// callback reads _categoryId and _formId while it builds nodes.
        /// </summary>
        public BrowseFormsControl(int CategoryId, string FormId)
            : this()
        {
            lblHeader.Text = Resources.SelectForm;
            _categoryId = CategoryId;
            _formId = FormId;
            LoadCategories();
        }

        #region Private Methods

        private void LoadCategories()
        {
            try
            {
                // The animation is stopped in the completion handler, or in the catch block if the
                // request cannot even be started.
                Loader.StartAnimation();
                // The SmartObjectServer value comes from the host's InputData XML; if that
                // property is missing, the chained Element call throws and the catch reports it.
                XDocument xDoc = XDocument.Parse(MainApplicationControl.InputData);

                EndpointAddress endpointAddress = new EndpointAddress(MainApplicationControl.RootURL + "EventWeb/FormsWebService.asmx");
                // Transport security is used when the lower-cased service URL starts with https;
                // otherwise the binding has no security.
                var client = new FormsWebServiceSoapClient(General.GetWebServiceBinding(endpointAddress.Uri.AbsoluteUri.ToLower().StartsWith("https")? BasicHttpSecurityMode.Transport: BasicHttpSecurityMode.None), endpointAddress);
                client.GetCategoryFormsDynamicCompleted += new EventHandler<GetCategoryFormsDynamicCompletedEventArgs>(GetCategoriesFormsCompleted);
                // The initial request passes -1 as the category together with the target form and
                // category ids, and GetCategoriesFormsCompleted answers it.
                client.GetCategoryFormsDynamicAsync(xDoc.XPathSelectElement("InputData/Property[Name='SmartObjectServer']").Element("Value").Value, -1, _formId, _categoryId);
            }
            catch (Exception ex)
            {
                Loader.StopAnimation();
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(Resources.Message_ErrorConnectingToWebService + "\r"+ Sourcecode.WebDesigner.Designer.Page.GetWebServiceEndpoingAddress().ToString()+"\r" + ex.Message, false);
            }
        }

        /// <summary>
        /// Fetches one category's contents on demand; the lambda captures the node so that the
        /// response is attached beneath it.
        /// </summary>
        private void LoadCategory(int categoryID, TreeviewItemControl currentTreeviewItemControl)
        {
            try
            {
                Loader.StartAnimation();
                XDocument xDoc = XDocument.Parse(MainApplicationControl.InputData);

                EndpointAddress endpointAddress = new EndpointAddress(MainApplicationControl.RootURL + "EventWeb/FormsWebService.asmx");
                var client = new FormsWebServiceSoapClient(General.GetWebServiceBinding(endpointAddress.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None), endpointAddress);
                client.GetCategoryFormsDynamicCompleted += (sender, e)=>
                {
                    GetCategoryFormsCompleted(e, currentTreeviewItemControl);
                };
                // Only the category id identifies the request here: the form id is null and the
                // last argument is -1.
                client.GetCategoryFormsDynamicAsync(xDoc.XPathSelectElement("InputData/Property[Name='SmartObjectServer']").Element("Value").Value, categoryID, null, -1);
            }
            catch (Exception ex)
            {
                Loader.StopAnimation();
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(Resources.Message_ErrorConnectingToWebService + "\r" + Sourcecode.WebDesigner.Designer.Page.GetWebServiceEndpoingAddress().ToString()+"\r" + ex.Message, false);
            }
        }

        /// <summary>
        /// Applies a LoadCategory response by adding forms and child categories under
        /// currentTreeviewItem.
        /// </summary>
        private void GetCategoryFormsCompleted(GetCategoryFormsDynamicCompletedEventArgs e, TreeviewItemControl currentTreeviewItem)
        {
            string xml = "";
            Loader.StopAnimation();
            if (e.Error != null)
            {
                // A transport failure is wrapped in an Error element so that it takes the same
                // path as an error document returned by the service.
                xml = new XElement("Error", Resources.Message_ErrorConnectingToWebService + "\r" + MainApplicationControl.RootURL +"EventWeb/FormsWebService.asmx\r"+ e.Error.Message).ToString();
            }
            else
            {
                xml = e.Result;
            }

            XDocument xDoc = XDocument.Parse(xml);

            // Both spellings of the error root are accepted; the message is shown and the node is
            // left unchanged.
            if (xDoc.Root.Name == "error" || xDoc.Root.Name == "Error")
            {
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Page.GetErrorMessage(xDoc), false);
                return;
            }


            XElement node = XElement.Parse(e.Result);


            // Each direct child of the response root is treated like a category: its Forms are
            // added to the node, then its Category children are added recursively.
            foreach (XElement forms in node.Elements())
            {
                AddForms(forms, currentTreeviewItem);

                if (forms.Element("Category") != null)
                {
                    foreach (XElement category in forms.Elements("Category"))
                    {
                        addChildCategory(category, currentTreeviewItem);
                    }
                }

            }
            // When the response root has no grandchildren at all, for example <r><c/></r>, the
            // node switches to its empty-folder layout.
            if (node.Elements().Elements().Count() == 0)
            {
                currentTreeviewItem.folderLayoutSetup();
            }
        }

        /// <summary>
        /// Handles the initial LoadCategories response and builds the tree from scratch under a
        /// synthetic All items root whose data is -1.
        /// </summary>
        private void GetCategoriesFormsCompleted(object sender, GetCategoryFormsDynamicCompletedEventArgs e)
        {
            string xml = "";
            Loader.StopAnimation(); 
            if (e.Error != null)
            {
                xml = new XElement("Error", Resources.Message_ErrorConnectingToWebService + "\r" + MainApplicationControl.RootURL + "EventWeb/FormsWebService.asmx\r" + e.Error.Message).ToString();
            }
            else
            {
                xml = e.Result;
            }

            XDocument xDoc = XDocument.Parse(xml);

            if (xDoc.Root.Name == "error" || xDoc.Root.Name == "Error")
            {
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Page.GetErrorMessage(xDoc), false);
                return;
            }

            XElement node = XElement.Parse(e.Result);

            TreeviewItemControl item = tvCategories.AddItem(Resources.AllItems, "-1", "FolderOpen16flat.png", "FolderClosed16flat.png");
            item.doubleClick += tvItemControl_LoadItem;
            // Folder nodes are marked unselectable, while the form nodes added by AddForms are
            // not, so the selection read by the wizard properties targets forms.
            item.IsSelectable = false;
            foreach (XElement category in node.Elements())
            {
                addChildCategory(category, item);
            }
            // When there is exactly one top-level element, the tree itself gets the folder layout.
            if (node.Elements().Count() == 1)
            {
                tvCategories.folderLayoutSetup();
            }
            // The root is expanded only after its children exist, so they are visible at once.
            item.DoExpand();
        }

        /// <summary>
        /// Creates a node for one Category element, which needs a Name child and an integer id
        /// attribute. It then fills in the node's forms, handles preselection and recurses into
        /// nested categories; a null parent puts the node at the top level of the tree.
        /// </summary>
        private void addChildCategory(XElement elCategory, TreeviewItemControl tvRootItem)
        {
            TreeviewItemControl item = null;
            if (tvRootItem == null)
            {
                item = tvCategories.AddItem(elCategory.Element("Name").Value, elCategory.Attribute("id").Value, "FolderOpen16flat.png", "FolderClosed16flat.png");
            }
            else
            {
                item = tvRootItem.AddItem(elCategory.Element("Name").Value, elCategory.Attribute("id").Value, "FolderOpen16flat.png", "FolderClosed16flat.png", null);
            }

            item.IsSelectable = false;

            // Double-click and expand both trigger lazy loading; once the placeholder is gone,
            // tvItemControl_LoadItem does nothing, so repeated events do not fetch again.
            item.doubleClick += tvItemControl_LoadItem;
            item.Expanded += tvItemControl_LoadItem;

            AddForms(elCategory, item);
            // When this is the requested category, its ancestors are expanded so it becomes
            // visible, and if it already holds forms it is expanded as well.
            if (int.Parse(elCategory.Attribute("id").Value) == _categoryId)
            {
                item.ExpandAllParentItems();
                if (item.Items.Count > 0)
                {
                    tvItemControl_LoadItem(item, EventArgs.Empty);
                    item.ExpandItem();
                }
            }

            if (elCategory.Element("Category") != null)
            {
                foreach (XElement category in elCategory.Elements("Category"))
                {
                    addChildCategory(category, item);
                }
            }
            else if(item.Items.Count == 0)
            {
                item.AddItem(_placeHolder, "", "", null);
            }

        }

        /// <summary>
        /// Adds each child of the category's Forms element as a leaf. Every form needs Name,
        /// IsCheckedOut and an id attribute; IsCheckedOut is parsed as a bool, which chooses the
        /// checked-out icon, and SecondaryItemRef is passed on even when it is absent.
        /// </summary>
        private void AddForms(XElement elCategory, TreeviewItemControl tvItemControl)
        {
            XElement forms = elCategory.Element("Forms");
            if (forms != null)
            {
                foreach (XElement form in forms.Elements())
                {
                    TreeviewItemControl tvItem = tvItemControl.AddItem(form.Element("Name").Value, form.Attribute("id").Value, bool.Parse(form.Element("IsCheckedOut").Value) ? "Forms/FormCheckOut16.png" : "Forms/Page16.png", form.Element("SecondaryItemRef"));
                    tvItem.IsCheckedOut = bool.Parse(form.Element("IsCheckedOut").Value);
                    // An ordinal match on the form id selects that node and expands its ancestors,
                    // so the previously chosen form is shown.
                    if (string.Equals(form.Attribute("id").Value, _formId))
                    {
                        tvCategories.Select(tvItem);
                        tvItem.ExpandAllParentItems();
                    }
                    tvItem.doubleClick += tvItemControl_doubleClick;
                }
            }
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// Lazy loader: only when the first child is the placeholder is that child removed and the
        /// category's contents requested, using the node's Data as the category id. Removing it
        /// first makes any later expand a no-op.
        /// </summary>
        private void tvItemControl_LoadItem(object sender, EventArgs e)
        {
            TreeviewItemControl treeviewItemControl = sender as TreeviewItemControl;

            if (treeviewItemControl.Items.Count > 0 && treeviewItemControl.Items[0].Heading == _placeHolder)
            {
                treeviewItemControl.RemoveItem(treeviewItemControl.Items[0] as TreeviewItemControl);
                LoadCategory(Convert.ToInt32(treeviewItemControl.Data), treeviewItemControl);
            }
        }
        private void tvItemControl_doubleClick(object sender, EventArgs e)
        {
            // Relies on SetWizardContainer having been called.
            _wizContainer.InvokeFinish();
        }

        #endregion
        #region IWizardControl Members

        /// <summary>
        /// Selected node's Data as text, or empty when nothing is selected or the data is empty.
        /// </summary>
        public string FormId
        {
            get { return tvCategories.SelectedItem != null && !string.IsNullOrEmpty(tvCategories.SelectedItem.Data.ToString()) ? tvCategories.SelectedItem.Data.ToString() : string.Empty; }
        }
        public string FormName
        {
            get { return tvCategories.SelectedItem != null && !string.IsNullOrEmpty(tvCategories.SelectedItem.Heading.ToString()) ? tvCategories.SelectedItem.Heading.ToString() : string.Empty; }
        }
        public bool IsCheckedOut
        {
            get { return tvCategories.SelectedItem.IsCheckedOut; }
        }
        public string SmartObjectNames
        {
            get { return tvCategories.SelectedItem != null && !string.IsNullOrEmpty(tvCategories.SelectedItem.SmartObjectNames.ToString()) ? tvCategories.SelectedItem.SmartObjectNames.ToString() : string.Empty; }
        }
        public XElement SecondaryItemReferences
        {
            get { return tvCategories.SelectedItem != null && tvCategories.SelectedItem.SecondaryItemReferences != null ? tvCategories.SelectedItem.SecondaryItemReferences : null; }
        }
        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }
        #endregion

        public void ApplyToActivity(Activity activity)
        {
        }

        public bool BeforeBack()
        {
            // Going back clears _lastPage, and back navigation is never blocked.
            _lastPage = false;
            return true;
        }

        public bool BeforeNext()
        {
            return true;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        public string ContextBrowserHeading
        {
            get { return ""; }
        }

        public string ContextBrowserType
        {
            get { return ""; }
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return false; }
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
            get { return 10308; }
        }

        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
            set { value = false; }
        }

        public System.Windows.Point Location
        {
            get { return default(System.Windows.Point); }
            set { }
        }

        /// <summary>
        /// The host is told at once that the page is initialized, even though the category request
        /// may still be running.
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
            get { return Resources.ProcessSettings; }
        }

        public string PageTitle
        {
            get { return Resources.SelectForm; }
        }

        public double RequiredHeight
        {
            get { return 265; }
        }

        public double RequiredWidth
        {
            get { return 358; }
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
        /// Finishing is blocked with a prompt only when nothing is selected; any selected node
        /// passes.
        /// </summary>
        public bool TryFinish()
        {
 
            if (tvCategories.SelectedItem == null)
            {
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(Resources.SelectForm, false);
                return false;
            }
            return true;
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        /// <summary>
        /// Context-menu requests are passed on to the tree through its IContextMenu implementation.
        /// </summary>
        public void OnContextMenu(ContextMenuEventArgs e)
        {
            if (tvCategories != null)
            {
                (tvCategories as IContextMenu).OnContextMenu(e);
            }
        }
    }
}
