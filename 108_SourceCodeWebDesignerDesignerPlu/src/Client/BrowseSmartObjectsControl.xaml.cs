#pragma warning disable 1591

namespace SourceCode.WebDesigner.DesignerPlugin.General.Client {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using SourceCode.WebDesigner.DesignerPlugin.General.Service;
    using SourceCode.WebDesigner.DesignerPlugin.General;
    using Sourcecode.WebDesigner.Designer;
    using System.Linq;
    using static Sourcecode.WebDesigner.Designer.MainApplication;
    using Sourcecode.WebDesigner.Designer.MVC;
    using SourceCode.WebDesigner.DesignerPlugin;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Diagnostics;
    using Page = Sourcecode.WebDesigner.Designer.Page;


    public partial class BrowseSmartObjectsControl : UserControl, IWizardControl {
        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        /// <value>The selected item.</value>
        public TreeviewItemControl SelectedItem { get { return this.tvCategories.SelectedItem; } set { this.tvCategories.SelectedItem = value; } }
        
        public BrowseSmartObjectsControl() {
            InitializeComponent();

            this.webSerUrl = MainApplicationControl.RootURL + (MainApplicationControl.RootURL.EndsWith("/") ? "" : "/") + @"EventWeb/SilverlightService.asmx";
            LoadCategories();
        }

        #region Load

        /// <summary>
        /// Call this method to load the root categories data.
        /// </summary>
        private void LoadCategories() {
            try {
                this.Loader.StartAnimation();

                XDocument xDoc = XDocument.Parse(MainApplicationControl.InputData);
                // The server name comes from the host's InputData XML. If the Property or its
                // Value is missing, this throws, and the catch below shows the connection error
                // message.
                string SmartObjectServer = xDoc.XPathSelectElement("InputData/Property[Name='SmartObjectServer']").Element("Value").Value;

                // Transport security is used only when the service URL uses https, so the binding
                // matches the scheme of the page's server.
                SilverlightServiceSoapClient proxy = new SilverlightServiceSoapClient(GetWebServiceBinding(new Uri(this.webSerUrl).AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None), new EndpointAddress(this.webSerUrl));
                proxy.GetCategorySmartObjectsDynamicCompleted += new EventHandler<GetCategorySmartObjectsDynamicCompletedEventArgs>(GetCategoriesSmartObjectsCompleted);
                // Root request. The category id of -1 asks for the top level, and the current
                // object and category ids are passed so the server can return the branch that
                // holds them.
                proxy.GetCategorySmartObjectsDynamicAsync(SmartObjectServer, -1, this._smartObjectId, this._categoryId);
            } catch (Exception e) {
                this.Loader.StopAnimation();
                Page.MainPage.ShowMessage(global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + e.Message, false);
            }
        }

        /// <summary>
        /// Call this method to load the category data.
        /// </summary>
        /// <param name="categoryID">The category ID.</param>
        /// <param name="currentTreeviewItemControl">The current treeview item control.</param>
        private void LoadCategory(int categoryID, TreeviewItemControl currentTreeviewItemControl) {
            try {
                this.Loader.StartAnimation();
                XDocument xDoc = XDocument.Parse(MainApplicationControl.InputData);
                string SmartObjectServer = xDoc.XPathSelectElement("InputData/Property[Name='SmartObjectServer']").Element("Value").Value;

                SilverlightServiceSoapClient proxy = new SilverlightServiceSoapClient(GetWebServiceBinding(new Uri(this.webSerUrl).AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None), new EndpointAddress(this.webSerUrl));
                // The lambda captures the tree item so the reply is added under the node that
                // asked for it. Each call builds its own proxy, so handlers never pile up on a
                // shared client.
                proxy.GetCategorySmartObjectsDynamicCompleted += new EventHandler<GetCategorySmartObjectsDynamicCompletedEventArgs>((sender, e) => GetCategorySmartObjectsCompleted(e, currentTreeviewItemControl));
                // Subcategory request. Only the category id is given, with no object id and -1 for
                // the preselected category.
                proxy.GetCategorySmartObjectsDynamicAsync(SmartObjectServer, categoryID, null, -1);
            } catch (Exception e) {
                this.Loader.StopAnimation();
                Page.MainPage.ShowMessage(global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + e.Message, false);
            }
        }

        private void GetSmartObjectName(string smartObjectId) {
            try {
                this.Loader.StartAnimation();
                XDocument xDoc = XDocument.Parse(MainApplicationControl.InputData);
                string SmartObjectServer = xDoc.XPathSelectElement("InputData/Property[Name='SmartObjectServer']").Element("Value").Value;

                SilverlightServiceSoapClient proxy = new SilverlightServiceSoapClient(GetWebServiceBinding(new Uri(this.webSerUrl).AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None), new EndpointAddress(this.webSerUrl));
                proxy.GetSmartObjectNameCompleted += new EventHandler<GetSmartObjectNameCompletedEventArgs>(GetSmartObjectNameCompleted);
                proxy.GetSmartObjectNameAsync(SmartObjectServer, smartObjectId);
            } catch (Exception e) {
                this.Loader.StopAnimation();
                Page.MainPage.ShowMessage(global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + e.Message, false);
            }
        }

        /// <summary>
        /// Methods to handle when the SilverlightService has returned the results of an Asynchronous
        /// request to get the Categories and SmartObjects.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The result arguments from the result.</param>
        /// <remarks>This is the Root Category, the start of the database.</remarks>
        private void GetCategoriesSmartObjectsCompleted(object sender, GetCategorySmartObjectsDynamicCompletedEventArgs e) {
            string xmlResult = "";
            this.Loader.StopAnimation();

            if (e.Error != null) {
                // A transport failure is wrapped in an <Error> element, so the same root-name
                // check below handles both server-reported and connection errors.
                xmlResult = new XElement("Error", global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Message_ErrorConnectingToWebService + "\r" + webSerUrl + "\r" + e.Error.Message).ToString();
            } else {
                xmlResult = e.Result;
            }

            //Verify if the result is an error.
            XDocument xDoc = XDocument.Parse(xmlResult);
            // The root element name is compared in two exact spellings only. The name lookup
            // handler below ignores case instead.
            if (xDoc.Root.Name == "error" || xDoc.Root.Name == "Error") {
                Page.MainPage.ShowMessage(Page.GetErrorMessage(xDoc), false);
                return;
            }
            // Parse the results XML.
            XElement results = XElement.Parse(e.Result);

            // Display a root item
            TreeviewItemControl tvRootItem = tvCategories.AddItem(global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.AllItems, "-1", "FolderOpen16flat.png", "FolderClosed16flat.png");
            // The root "all items" node is not selectable. It uses the same lazy-load handler as
            // the other categories.
            tvRootItem.doubleClick += new EventHandler(this.tvItemControl_LoadItem);
            tvRootItem.IsSelectable = false;

            // For each result add the items to the list.
            foreach (XElement elCategory in results.Elements()) {
                this.AddChildCategory(elCategory, tvRootItem);
            }
            // If no categories were loaded, we need to setup the layout for no arrows.
            if (results.Elements().Count() == 1) {
                tvCategories.folderLayoutSetup();
            }

            tvRootItem.DoExpand();
        }

        /// <summary>
        /// Methods to handle when the SilverlightService has returned the results of an Asynchronous
        /// request to get the Categories and SmartObjects.
        /// </summary>
        /// <param name="e">The result arguments from the result.</param>
        /// <param name="currentTreeviewItem">The treeview control that has had it's items loaded already.</param>
        private void GetCategorySmartObjectsCompleted(GetCategorySmartObjectsDynamicCompletedEventArgs e, TreeviewItemControl currentTreeviewItem) {
            string xmlResult = "";
            this.Loader.StopAnimation();

            if (e.Error != null) {
                xmlResult = new XElement("Error", global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Message_ErrorConnectingToWebService + "\r" + webSerUrl + "\r" + e.Error.Message).ToString();
            } else {
                xmlResult = e.Result;
            }

            //Verify if the result is an error.
            XDocument xDoc = XDocument.Parse(xmlResult);
            if (xDoc.Root.Name == "error" || xDoc.Root.Name == "Error") {
                Page.MainPage.ShowMessage(Page.GetErrorMessage(xDoc), false);
                return;
            }
            // Parse the results XML.
            XElement results = XElement.Parse(e.Result);

            // For each result add the categories/SmartObjects to the list. 
            // This has already done the top root category.
            foreach (XElement elCategory in results.Elements()) {
                // The reply for one category holds its objects and its child categories. Objects
                // are added first, so they appear above the subfolders.
                this.AddSmartObjects(elCategory, currentTreeviewItem);

                if (elCategory.Element("Category") != null) {
                    foreach (XElement elChildCategory in elCategory.Elements("Category")) {
                        this.AddChildCategory(elChildCategory, currentTreeviewItem);
                    }
                }
            }

            // If no categories were loaded, we need to setup the layout for no arrows.
            if (results.Elements().Elements().Count() == 0) {
                currentTreeviewItem.folderLayoutSetup();
            }
        }

        private void GetSmartObjectNameCompleted(object sender, GetSmartObjectNameCompletedEventArgs e) {
            string xmlResult = "";
            this.Loader.StopAnimation();

            if (e.Error != null) {
                xmlResult = new XElement("Error", global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Message_ErrorConnectingToWebService + "\r" + webSerUrl + "\r" + e.Error.Message).ToString();
            } else {
                xmlResult = e.Result;
            }

            //Verify if the result is an error.
            XDocument xDoc = XDocument.Parse(xmlResult);
            if (StringComparer.OrdinalIgnoreCase.Equals(xDoc.Root.Name.LocalName, "error")) {
                Page.MainPage.ShowMessage(Page.GetErrorMessage(xDoc), false);
                return;
            }
            // Parse the results XML.
            XElement results = XElement.Parse(e.Result);
            // SmartObjectName is in the Value of the document
            this.SelectedItem.Id = results.Value.ToString();
            // After the name has been resolved, the click handler is taken off the current item,
            // so later clicks on it no longer start new lookups.
            this.SelectedItem.MouseLeftButtonUp -= new MouseButtonEventHandler(this.tvItemControl_click);

            // The name lookup is asynchronous, so a double-click on an object only finishes the
            // wizard here, once the name has arrived. Finished is checked so that a repeated
            // callback cannot finish the wizard twice.
            if (this._doubleClicked && !this._wizContainer.Finished) {
                this._wizContainer.InvokeFinish();
            }
        }

        #endregion

        /// <summary>
        /// Adds Child Category.
        /// </summary>
        /// <param name="elCategory">The el category.</param>
        /// <param name="tvRootItem">The tv root item.</param>
        private void AddChildCategory(XElement elCategory, TreeviewItemControl tvRootItem) {
            TreeviewItemControl tvItemControl = null;
            // A missing Name or id element yields an empty heading or id instead of throwing.
            string heading = elCategory.Element("Name") == null ? string.Empty : elCategory.Element("Name").Value;
            string id = elCategory.Attribute("id") == null ? string.Empty : elCategory.Attribute("id").Value;
            // A null parent adds the category at the top level of the tree.
            if (tvRootItem == null) {
                tvItemControl = tvCategories.AddItem(heading, id, "FolderOpen16flat.png", "FolderClosed16flat.png");
            } else {
                tvItemControl = tvRootItem.AddItem(heading, id, "FolderOpen16flat.png", "FolderClosed16flat.png");
            }
            // Categories are not selectable; only data objects can be selected.
            tvItemControl.IsSelectable = false;
            // Attach a doubleClick event so that the tempalte loader has something to work with.
            tvItemControl.doubleClick += new EventHandler(this.tvItemControl_LoadItem);
            // Attach an expand event so that we get them categories to show next time.
            tvItemControl.Expanded += new EventHandler(this.tvItemControl_LoadItem);

            this.AddSmartObjects(elCategory, tvItemControl);
            // When this category is the preselected one, its parents are opened and, if it has
            // children, its contents are fetched at once. Any parsed number works here, but a
            // missing or non-numeric id attribute throws, unlike the lookup above that falls back
            // to an empty id.
            if (int.Parse(elCategory.Attribute("id").Value) == this._categoryId) {
                tvItemControl.ExpandAllParentItems();
                // The count check runs before the recursion below adds child categories, so at
                // this point it only sees objects added by AddSmartObjects.
                if (tvItemControl.Items.Count != 0) {
                    this.tvItemControl_LoadItem(tvItemControl, EventArgs.Empty);
                    tvItemControl.ExpandItem();
                }
            }

            // Determines if the child category has children of its own. If it does we 
            // add them in. If it doesn't we attach a non-clickable placeholder to the item
            // so that we don't lose the expand/contract arrow.
            if (elCategory.Element("Category") != null) {
                foreach (XElement elChildCategory in elCategory.Elements("Category")) {
                    this.AddChildCategory(elChildCategory, tvItemControl);
                }
            } else if (tvItemControl.Items.Count == 0) {
                // Only childless categories get the placeholder, so the tree still draws an expand
                // arrow. tvItemControl_LoadItem treats it as the signal that the category's
                // contents have not been fetched yet.
                tvItemControl.AddItem(_placeHolder, "", "");
            }
        }

        private void tvItemControl_LoadItem(object sender, EventArgs e) {
            TreeviewItemControl tvItemControl = sender as TreeviewItemControl;
            // A category that still holds only the placeholder child has not been fetched yet.
            // Removing the placeholder before the request means a second expand or double-click
            // finds no placeholder and does not request the same category again.
            if (tvItemControl.Items.Count > 0 && tvItemControl.Items[0].Heading == this._placeHolder) {
                tvItemControl.RemoveItem((TreeviewItemControl)tvItemControl.Items[0]);
                LoadCategory(Convert.ToInt32(tvItemControl.Data), tvItemControl);
            }
        }

        private void tvItemControl_doubleClick(object sender, EventArgs e) {
            Guid smartObjectId = System.Guid.Empty;
            // Only ids that parse as a Guid are treated as data objects and get a name lookup. Any
            // other id finishes the wizard straight away.
            if (Guid.TryParse((sender as TreeviewItemControl).Id, out smartObjectId)) {
                GetSmartObjectName((sender as TreeviewItemControl).Id);
            }
            else {
                if (!this._wizContainer.Finished) {
                    this._wizContainer.InvokeFinish();
                }
            }
            // This flag is set after the lookup has been started. That is fine because the reply
            // is handled later on the UI thread, which reads the flag only after this handler has
            // returned.
            this._doubleClicked = true;
        }

        private void tvItemControl_click(object sender, EventArgs e) {
            if (sender != null)
            {
                // The first clicked item becomes the selection only when nothing is selected yet.
                // GetSmartObjectNameCompleted writes the name into SelectedItem, not into the
                // clicked item.
                if (SelectedItem == null)
                {
                    SelectedItem = (sender as TreeviewItemControl);
                }
                GetSmartObjectName((sender as TreeviewItemControl).Id);
            }
        }

        /// <summary>
        /// Adds the SmartObjects.
        /// </summary>
        /// <param name="elCategory">The el category.</param>
        /// <param name="tvItemControl">The tv item control.</param>
        private void AddSmartObjects(XElement elCategory, TreeviewItemControl tvItemControl) {
            XElement elSmartObjects = elCategory.Element("SmartObjects");
            if (elSmartObjects != null) {
                foreach (XElement elSmartObject in elSmartObjects.Elements()) {
                    // Each object needs an id attribute; without one this throws a
                    // NullReferenceException.
                    TreeviewItemControl newItem = tvItemControl.AddItem(elSmartObject.Value, elSmartObject.Attribute("id").Value, "/SmartObject16.png", "/SmartObject16.png");
                    newItem.Id = elSmartObject.Attribute("id").Value;
                    newItem.Name = elSmartObject.Value;
                    // An object whose id matches the preselected one is selected and its parent
                    // folders are opened, so the page reopens on the earlier choice. With the
                    // empty default id, no object is preselected.
                    if (string.Equals(elSmartObject.Attribute("id").Value, this._smartObjectId)) {
                        this.tvCategories.Select(newItem);
                        newItem.ExpandAllParentItems();
                    }

                    newItem.doubleClick += new EventHandler(this.tvItemControl_doubleClick);
                    newItem.MouseLeftButtonUp += new MouseButtonEventHandler(this.tvItemControl_click);
                }
            }
        }

        #region IWizardControl Members
        private int _categoryId = -1;
        /// <summary>
        /// Sentinel heading for the placeholder child of an unloaded category. It is compared by
        /// value in tvItemControl_LoadItem, so it must never match a real category or object name.
        /// </summary>
        private string _placeHolder = "{81785A9E-5DA7-4C55-9BB4-33AD09F6DC01}";
        private string webSerUrl = string.Empty;
        private bool _doubleClicked;
        private string _smartObjectId = string.Empty;
        private bool _lastPage;
        private WizardContainer _wizContainer;

        /// <summary>
        /// Called just before the user clicks on the Back button. Return true to
        /// allow the wizard to move to the next page.
        /// </summary>
        /// <returns></returns>
        public bool BeforeBack() {
            // Leaving by Back clears the last-page flag. Nothing shown here sets it back to true.
            this._lastPage = false;
            return true;
        }

        /// <summary>
        /// Called just before the user clicks on the Next button. Return true to
        /// allow the wizard to move to the next page, or false to stop them.
        /// </summary>
        /// <returns></returns>
        public bool BeforeNext() {
            return true;
        }

        /// <summary>
        /// Checks to see if any asynchronous calls are complete. If they are, return true.  
        /// If they are not, return false.  If you use this method - you must use 
        /// this.WizardContainer.AsynchronousIsCompleteFinished() to indicate 
        /// that the asynchronous query has finished once all checks are complete.
        /// </summary>
        /// <param name="showMessages">True if messages should be displayed to the user if the control is invalid.</param>
        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod) {
        }

        /// <summary>
        /// Optional - The heading that you wish to show in the Context Browser (for example, "Input Parameters"). 
        /// If not specified - the control heading will be used.
        /// </summary>
        public string ContextBrowserHeading {
            get { return ""; }
        }

        /// <summary>
        /// Optional - Specify the ContextBrowserType - otherwise the first field will be selected.
        /// </summary>
        public string ContextBrowserType {
            get { return ""; }
        }

        /// <summary>
        /// Optional - AllowDrag must be True. If this is set to True then the Context Browser will use Silverlight Drag and Drop, 
        /// and the control can, and must, handle the drop. Typically you need to specify the SetDragPanel() method 
        /// when using Silverlight Drag and Drop, and that the ContextBrowser will not automatically pick up datafields from the Plugin.
        /// The DropBox will also not be automatically scanned for Fields, Tables, etc.
        /// DevNote: At the moment this is mostly just designed for use by the Step.
        /// </summary>
        public bool ContextBrowserUsesSilverlightDragDrop {
            get { return false; }
        }

        /// <summary>
        /// Called when the page is OnDeactivated or the Wizard is told to Finish.  Perform any cleaning up of the PageResult
        /// here (for example - remove leading slashes).
        /// </summary>
        /// <param name="activity">The activity being modified</param>
        public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity) {
        }

        /// <summary>
        /// Called when the control is added to the MainPage. Since the inherited control is a XUserControl
        /// you would typically call NotifyHostWhenInitialized() to indicate that the control is not done
        /// loading and should be refreshed.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted) {
            // The page has nothing to load before display, so it reports itself initialized at
            // once. The tree is filled later by the call started in the constructor.
            onInitializationCompleted(this);
        }

        /// <summary>
        /// When overriden, returns true if the control has completed and should force the back button to be allowed.
        /// You might use this e.g. on a page not being finished if some condition is not met to stop them finishing.
        /// </summary>
        public bool ForceAllowBackButton() {
            return false;
        }

        /// <summary>
        /// When overriden, returns true if the control has completed and should force the next button to be 
        /// allowed.  You might use this e.g. on a page not being finished if some condition is not met to
        /// stop them finishing.
        /// </summary>
        public bool ForceAllowNextButton() {
            return false;
        }

        /// <summary>
        /// Gets the help id for this Wizard Page. Typically this will return a number, but please 
        /// just check with the Designer Team.
        /// </summary>
        public int HelpId {
            // Fixed help topic id for this page.
            get { return 10308; }
        }

        /// <summary>
        /// Returns true if this control is Complete, False if it is not. If showErrorIfNot
        /// is True, an error message will be shown to the user indicating what is missing.
        /// </summary>
        /// <param name="showMessages">True if messages should be displayed to the user if the control is invalid.</param>
        public bool IsComplete(bool showMessages) {
            // The page never blocks completion, because a selection is optional.
            return true;
        }

        /// <summary>
        /// Specifies whether the maximise and minimise buttons on the wizard page are enabled.
        /// </summary>
        public bool IsMinMaxButtonEnabled {
            get { return false; }
            // The setter only overwrites its own parameter, so the property always reads false.
            set { value = false; }            
        }

        /// <summary>
        /// Specifies the location that the ping should be placed on the design surface.
        /// If the left is set to zero, the position defaults to that of the last ping.
        /// </summary>
        public Point Location {
            get { return new Point(); }
            set { }
        }

        /// <summary>
        /// Called on every page when the Wizard is OnActivated.
        /// </summary>
        public void OnActivated() {
        }

        /// <summary>
        /// Called when the Wizard is closed, or the last step of the Wizard is completed.
        /// </summary>
        public void OnClose() {
        }

        /// <summary>
        /// Called on every page when the wizard is OnDeactivated.
        /// </summary>
        public void OnDeactivated() {
        }

        public void OnPageSizeMaximized(Size newSize) {
        }

        public void OnPageSizeRestored() {
        }

        /// <summary>
        /// The page Heading which appears in the top gradient of the page. If not set, this is set from the 
        /// Plugin control Heading.
        /// </summary>
        public string PageHeading {
            get { return global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.SelectSmartObject; }
        }

        /// <summary>
        /// The Page Title is used to show the actual Title of the page, which appears just below the top gradient.
        /// If not set, this is set from the Plugin control Heading.
        /// </summary>
        public string PageTitle {
            get { return global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.SelectSmartObject; }
        }

        /// <summary>
        /// If you plugin has a maximum width or height, you can return the value here - override it in your inherited class
        /// </summary>
        public double RequiredHeight {
            // The page asks for 265 by 358 pixels.
            get { return 265; }
        }
        /// <summary>
        /// If you plugin has a maximum width, you can return the value here - override it in your inherited class
        /// </summary>
        public double RequiredWidth {
            get { return 358; }
        }

        /// <summary>
        /// Optional - used in the World Event Designer Item Editor. Setting to True will require the
        /// SetDragPanel() method be specified since this is Silverlight Drag and Drop. Context Browsing must
        /// also be enabled.
        /// </summary>
        public bool RequiresContextBrowser {
            get { return false; }
        }

        /// <summary>
        /// Set to True to include an icon in the page. Default is true. Some pages (such as those which are small)
        /// cannot support the icon, so it can be left off by setting false
        /// </summary> 
        public bool RequiresIcon {
            get { return true; }
        }

        /// <summary>
        /// Set to True if your page has a Create User button. You must also call the HasUsersForSearching() method
        /// once you have your ManualUsers which should be searched.
        /// </summary>
        public bool RequiresUsersSearch {
            get { return false; }
        }

        /// <summary>
        /// Method to allow a Page to set which panel should be used to retrieve drops to. This is a must,
        /// and the method must call System.Windows.Controls.Panel.SetDropTarget(panel, this._contextBrowserDropTarget)
        /// or the drop-process will not work properly. In addition, just below this method call
        /// this.ContextBrowserDragAndDrop.FinishInit(panel, drawer);
        /// </summary>
        /// <param name="panel"></param>
        public void SetDragPanel(Panel panel) {
            // Not needed, but required for the interface
        }

        /// <summary>
        /// Called on every page when the Wizard container control is created.
        /// </summary>
        /// <param name="wizardContainer"></param>
        public void SetWizardContainer(WizardContainer wizardContainer) {
            this._wizContainer = wizardContainer;
        }

        /// <summary>
        /// If set to True the Context Browser will attempt to show fields (RequiresContextBrowser must be True first).
        /// </summary>
        public bool ShowDataFieldsInContextBrowser {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser {
            get { return true; }
        }

        /// <summary>
        /// The last step of the Wizard has completely finished - do something.
        /// </summary>
        public bool TryFinish() {
            return true;
        }

        /// <summary>
        /// Called to determine if the if BeginAsynchronousIsComplete has been called to determine
        /// if the step should wait for the results.  If false the IsComplete(true) is called directly
        /// if true, BeginAsynchronousIsComplete is called instead.
        /// </summary>
        public bool WaitForAsynchronousIsComplete() {
            return false;
        }
        #endregion

        /// <summary>
        /// Creates a binding for the given security mode. Buffer and message limits are set to
        /// Int32.MaxValue, which is 2147483647, so large category trees are not rejected for size.
        /// The timeouts are long enough that slow servers do not cut off the request.
        /// </summary>
        internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding result = new BasicHttpBinding(securityMode);
            try
            {
                result.MaxBufferSize = Int32.MaxValue;
                result.MaxReceivedMessageSize = 2147483647;
                result.CloseTimeout = new TimeSpan(0, 59, 0);
                result.OpenTimeout = new TimeSpan(0, 53, 0);
                result.ReceiveTimeout = new TimeSpan(0, 30, 0);
                result.SendTimeout = new TimeSpan(0, 21, 0);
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
    }
}
