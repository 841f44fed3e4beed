/*
 * Shows the categories returned by the framework web service as a tree inside a wizard page and
 * lets the user pick one. The constructor starts LoadCategories immediately.
 * GetCategoriesCompleted then builds the tree under a root item that is not selectable, and
 * addChildCategory walks the XML depth first, adding items, tooltips and double-click handlers and
 * selecting the category whose id was passed in. After TryFinish has confirmed a selection,
 * CategoryId, CategoryName and CategoryFullPath read the selected tree item. Context menu events
 * are handed on to the tree.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer.FrameworkInterop;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Sourcecode.WebDesigner.Designer.Category
{
    public partial class CategoryControl : UserControl, IWizardControl, IContextMenu
    {
        /// <summary>
        /// Id of the category to preselect; it stays -1 when the parameterless constructor is used.
        /// </summary>
        private int _categoryId = -1;
        /// <summary>
        /// Scratch buffer shared by CategoryFullPath and GetFullPath; between the two steps it
        /// holds the path in leaf-to-root order.
        /// </summary>
        private string _path = string.Empty;

        public CategoryControl()
        {
            this.InitializeComponent();
            this.LoadCategories();

            //disabled drag drop in categories popup for now
            this.tvCategories.AllowDragDrop = false;

            // For safari and chrome override right mouse click and displayed right mouse click message box.
            if (HtmlPage.BrowserInformation.ProductName != "MSIE")
            {
                // Applies to every browser whose product name is not "MSIE"; marking the press
                // handled on LayoutRoot stops it from being processed further.
                LayoutRoot.MouseRightButtonDown += new MouseButtonEventHandler((s,e)=>
                {
                    e.Handled = true;
                });
            }


        }

        /// <summary>
        /// Chains to the parameterless constructor, which has already started loading; the
        /// preselection in addChildCategory relies on the service reply being handled after this
        /// assignment has run.
        /// </summary>
        public CategoryControl(int CategoryId) : this()
        {
            _categoryId = CategoryId;
        }

        public int CategoryId
        {
            // Parses the id string stored as the selected item's Data, so a selection must exist;
            // TryFinish checks for one.
            get { return int.Parse(this.tvCategories.SelectedItem.Data.ToString()); }
        }

        public string CategoryName
        {
            get { return this.tvCategories.SelectedItem.GroupHeading.Text; }
        }

        public string CategoryDisplayName
        {
            // Always yields an empty string.
            get {
                string retString = string.Empty;
                return retString; 
            }            
        }

        public string CategoryFullPath
        { get 
        {
            // Worked example: with Q1 selected under Sales, under the root heading R, _path starts
            // as Q1 and GetFullPath turns it into Q1/Sales/R. The loop walks the split pieces from
            // last to first and returns R/Sales/Q1, so the root heading is always the first
            // segment.
            _path = this.tvCategories.SelectedItem.GroupHeading.Text;
            GetFullPath(this.tvCategories.SelectedItem);
            string[] arrPath = _path.Split('/');
            string retVal = string.Empty;
            // Walks from the last piece down to index 0; only the first pass omits the leading
            // slash.
            for (int i = arrPath.Count() - 1; i > -1; i--)
            {
                if (i == (arrPath.Count()-1))
                {
                    retVal = arrPath[i];
                }
                else
                {
                    retVal = retVal + "/" + arrPath[i];
                }

            }


            return retVal; 
        } }

        /// <summary>
        /// Appends "/" and each ancestor's heading to _path, climbing one parent per call until it
        /// reaches an item with no ParentItem.
        /// </summary>
        private void GetFullPath(TreeviewItemControl TreeviewItemControl)
        {
            if (TreeviewItemControl.ParentItem != null)
            {
                
                if (TreeviewItemControl.ParentItem != null)
                {
                    _path = _path + "/" + TreeviewItemControl.ParentItem.GroupHeading.Text;
                    GetFullPath(TreeviewItemControl.ParentItem);
                }

            }
        }

        #region Methods

        /// <summary>
        /// Load categories from the webservice
        /// </summary>
        private void LoadCategories()
        {
            try
            {
                // The spinner runs until either GetCategoriesCompleted or the catch below stops
                // it.
                this.Loader.StartAnimation();

                XDocument inputDoc = XDocument.Parse(MainApplication.MainApplicationControl.InputData);

                Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient categoryWebservice = Page.GetFrameworkInteropSoapClient();

                categoryWebservice.GetCategoriesCompleted += new EventHandler<FrameworkInterop.GetCategoriesCompletedEventArgs>(GetCategoriesCompleted);
                // Same SmartObjectServer lookup in InputData as on the add page; a missing
                // property throws into the catch.
                categoryWebservice.GetCategoriesAsync(inputDoc.XPathSelectElement("InputData/Property[Name='SmartObjectServer']").Element("Value").Value);
            }
            catch (Exception ex)
            {
                this.Loader.StopAnimation();
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + ex.Message, false);
            }


        }

        /// <summary>
        /// GetCategories completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetCategoriesCompleted(object sender, GetCategoriesCompletedEventArgs e)
        {
            this.Loader.StopAnimation();

            string result = "";
            if (e.Error != null)
            {
                // Transport errors are wrapped as an Error document so that the root-name check
                // below treats them like service errors.
                result = "<Error>" + Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message + "</Error>";
            }
            else
            {
                result = e.Result;
            }

            XDocument temp = XDocument.Parse(result);
            // A root named error or Error is shown as a message, and the tree is left without
            // items.
            if (temp.Root.Name == "error" || temp.Root.Name == "Error")
            {
                Page.MainPage.ShowMessage(Page.GetErrorMessage(temp), false);
                return;
            }


            // On success the same reply is parsed again as the category list; each child of its
            // root becomes one top-level category.
            XElement doc = XElement.Parse(e.Result);

            // The root carries the id string "-1" and is marked not selectable on the next line,
            // so the categories themselves are the items meant to be picked.
            TreeviewItemControl tvRootItem = tvCategories.AddItem(Sourcecode.WebDesigner.Designer.Resources.AllItems, "-1", "FolderOpen16flat.png", "FolderClosed16flat.png");

            tvRootItem.IsSelectable = false;

            foreach (XElement elCategory in doc.Elements())
            {
                this.addChildCategory(elCategory, tvRootItem);
            }

            // The tree's folderLayoutSetup runs only when there is exactly one top-level category;
            // with none or several it is skipped.
            if (doc.Elements().Count() == 1)
            {
                tvCategories.folderLayoutSetup();
            }
        }

        /// <summary>
        /// Add a category with childcategories
        /// </summary>
        /// <param name="elCategory"></param>
        /// <param name="tvRootItem"></param>
        private void addChildCategory(XElement elCategory, TreeviewItemControl tvRootItem)
        {
            // Each element needs a Name child, an id attribute and a Description child, and all
            // three are read through Value. For example, id 7 with Name Sales and an empty
            // Description adds an item titled Sales with Data "7" and no tooltip.
            TreeviewItemControl tvItemControl = null;
            // A null parent puts the item at the top level of the tree; otherwise the item becomes
            // a child of the given item.
            if (tvRootItem == null)
            {
                tvItemControl = tvCategories.AddItem(elCategory.Element("Name").Value, elCategory.Attribute("id").Value, "FolderOpen16flat.png", "FolderClosed16flat.png");
            }
            else
            {
                tvItemControl = tvRootItem.AddItem(elCategory.Element("Name").Value, elCategory.Attribute("id").Value, "FolderOpen16flat.png", "FolderClosed16flat.png");
            }

            tvItemControl.doubleClick += new EventHandler(tvItemControl_doubleClick);

            if (!string.IsNullOrEmpty(elCategory.Element("Description").Value))
            {
                System.Windows.Controls.ToolTipService.SetToolTip(tvItemControl.GroupHeading, elCategory.Element("Description").Value);
            }

            // Ids are compared as integers, so an id written "007" matches 7; the match is
            // selected and its ancestors are expanded so that it is visible.
            if (int.Parse(elCategory.Attribute("id").Value) == _categoryId)
            {
                tvCategories.Select(tvItemControl);
                tvItemControl.ExpandAllParentItems();
            }

            // Recursion is depth first, so children are added right after their parent; only child
            // elements named Category are followed.
            if (elCategory.Element("Category") != null)
            {
                foreach (XElement elSubItem in elCategory.Elements("Category"))
                {
                    this.addChildCategory(elSubItem, tvItemControl);
                }
            }


        }

        private void tvItemControl_doubleClick(object sender, EventArgs e)
        {
            TreeviewItemControl TreeviewItemControl = sender as TreeviewItemControl;

            // Only items that have children toggle; double-clicking a leaf does nothing.
            if (TreeviewItemControl.Items.Count > 0)
            {
                TreeviewItemControl.Toggle();
            }
          
        }
        #endregion

        #region IWizardControl Members

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
         
        }

        public bool BeforeBack()
        {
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

        private WizardContainer _wizContainer;

        bool _lastPage;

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
            get { return 10309; }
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
            get { return Sourcecode.WebDesigner.Designer.Resources.ProcessSettingsHeading; }
        }

        public string PageTitle
        {
            get { return Sourcecode.WebDesigner.Designer.Resources.SelectCategory; }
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

        public bool TryFinish()
        {
            // Finishing is blocked, with a message, until some tree item is selected; the Category
            // properties above depend on that selection.
            if (this.tvCategories.SelectedItem == null)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.SelectCategory, false);
                return false;
            }

            return true;
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        #endregion

        #region IContextMenu Members

        public void OnContextMenu(Sourcecode.WebDesigner.Designer.MVC.ContextMenuEventArgs e)
        {
            // The tree handles the menu itself through its IContextMenu implementation; the null
            // check skips forwarding when no tree is present.
            if (this.tvCategories != null)
            {
                ((IContextMenu)this.tvCategories).OnContextMenu(e);
            }
        }

        #endregion
    }
}
