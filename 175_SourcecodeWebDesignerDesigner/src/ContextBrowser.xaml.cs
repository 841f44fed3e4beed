/*
 * Shows the context fields a wizard can drag or pick, for a given context type. Non-outcome types
 * are read as XML from a static per-type cache or fetched asynchronously from a SOAP service. Each
 * root child becomes a group control in ItemsStack, and reference and data field groups built from
 * the process are added to it. Groups are then reordered by a fixed heading rank. A fresh load id
 * tags every request so that late replies for an older load are dropped. The "Outcomes" type
 * instead lists outcome template lines from the ribbon, with no service call. Search clones
 * prefix-matching items into SearchItemsStack, and dragging the grip reports a new width of at
 * least 170 to the wizard container.
 */
namespace Sourcecode.WebDesigner.Designer {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Resources;
    using System.Xml.Linq;
    using Sourcecode.WebDesigner.Designer.MVC;
    using SourceCode.WebDesigner.Designer.ObjectModel;
    using Sourcecode.WebDesigner.Designer.FrameworkInterop;
    using System.Diagnostics;
    using System.Windows.Automation.Peers;
    using System.ComponentModel;
    using System.Windows.Threading;
    using Sourcecode.WebDesigner.Designer.Loaders;

    public partial class ContextBrowser : UserControl, IDisposable {

        /// <summary>
        /// The type shown by the last load. Disposal, search and drag-panel updates choose their
        /// child casts from it: outcome line controls when it is "Outcomes", group controls
        /// otherwise.
        /// </summary>
        string _currentType = string.Empty;
        string _parameterValue  = string.Empty;
        /// <summary>
        /// A new GUID in "B" form is made on every load and sent in the request's user state, so
        /// the completion handler can tell the newest request from stale ones.
        /// </summary>
        string _currentContextLoadId = string.Empty;
        string _contextBrowserUrl = string.Empty;

        /// <summary>
        /// When false, the native list is hidden and an HTML div wrapper is used instead; see
        /// SetSilverlightDrag.
        /// </summary>
        bool _doSilverlightDrag;

        DivWrapper _divContextWrapper;
        bool _isLoaded;
        /// <summary>
        /// Shared by every instance and keyed by context type. It holds the raw XML response
        /// string, so reopening a type skips the service until Refresh or ClearCache empties it.
        /// </summary>
        static Dictionary<string, string> _contextBrowserCache;
        WizardContainer _wizardContainer;
        /// <summary>
        /// Starts as a copy of the process data fields and grows through AddTempDataField and
        /// Refresh. It is the source for the data fields group.
        /// </summary>
        List<DataField> _tempDataFields;
        /// <summary>
        /// Set only by the parameterValue overload and never cleared here, so once used, later
        /// loads of this instance also pass _parameterValue to new groups.
        /// </summary>
        bool _useLocalParameter;
        bool _isLoading;
        bool _showDataFields;
        bool _showReferenceFields;
        Panel _dragDropPanel;
        bool _isDisposed;
        /// <summary>
        /// Holds the last group created by PopulateRefenceFields, or null when the reference XML
        /// was empty.
        /// </summary>
        ContextRuleGroupControl _referenceFieldsHeading;
        /// <summary>
        /// Holds the last group created by PopulateDataFields. AddTempDataField appends new fields
        /// to it.
        /// </summary>
        ContextRuleGroupControl _dataFieldsHeading;
        /// <summary>
        /// Reset on each load. It stops both PopulateContextBrowser and the completion handler from
        /// adding the data fields group twice.
        /// </summary>
        bool _dataFieldsPopulated;

        Point _resizeDragStart;
        bool _isResizing;
        double _lastWidth;
        /// <summary>
        /// The width at the start of a resize drag, updated on mouse up. 170 is also the minimum
        /// width enforced while dragging.
        /// </summary>
        double _originalWidth = 170;

        /// <summary>
        /// The process data fields are copied once here, so fields added to the process later
        /// appear only after Refresh merges them in.
        /// </summary>
        public ContextBrowser(WizardContainer wizardContainer) {
            _wizardContainer = wizardContainer;
            _tempDataFields = new List<DataField>();
            // The cache is static, so only the first instance creates it and later instances reuse
            // its contents.
            if (_contextBrowserCache == null) {
                _contextBrowserCache = new Dictionary<string, string>();
            }
            _doSilverlightDrag = true;
            this.InitializeComponent();
            foreach (var df in MainApplication.MainApplicationControl.Process.DataFields) {
                _tempDataFields.Add(df);

            }
            this.Loaded += new RoutedEventHandler(ContextBrowser_Loaded);

            ToolTipService.SetToolTip(this.RefreshButton, Sourcecode.WebDesigner.Designer.Resources.ContextBrowserRefreshTooltip);

            contextBrowserSearch.SearchInvoked += new EventHandler<ContextBrowserSearchEventArgs>(contextBrowserSearch_SearchInvoked);
            contextBrowserSearch.CancelInvoked += new EventHandler(contextBrowserSearch_CancelInvoked);
            contextBrowserSearch.ClearInvoked += new EventHandler(contextBrowserSearch_ClearInvoked);
        }

        /// <summary>
        /// LoadContextBrowser sets _isLoaded at the start of every load. When a load is still
        /// pending, both flags are true, so the animation is stopped and started again and ends up
        /// running; after a finished load it ends up stopped.
        /// </summary>
        private void ContextBrowser_Loaded(object sender, RoutedEventArgs e) {
            if (_isLoaded) {
                this.LoaderAnimation.StopAnimation();
            }
            if (_isLoading) {
                this.LoaderAnimation.StartAnimation();
            }
        }

        #region "properties"

        public string CurrentType {
            get { return _currentType; }
        }

        #endregion

        #region "public methods"

        /// <summary>
        /// Records the parameter value for new group controls, then loads without forcing a cache
        /// refresh.
        /// </summary>
        public void LoadContextBrowser(string type, bool showDataFields, bool showReferenceFields, string parameterValue){
            _useLocalParameter = true;
            _parameterValue = parameterValue;
            this.LoadContextBrowser(type, showDataFields, showReferenceFields);
        }

        public void LoadContextBrowser(string type, bool showDataFields, bool showReferenceFields) {
            this.LoadContextBrowser(type,false, showDataFields, showReferenceFields);
        }
        /// <summary>
        /// Clears the previous content and shows the new type. Outcome lines are built at once;
        /// other types are filled from the cache or from the async service reply. A second request
        /// for a type already being loaded is ignored. A request for a different type goes ahead,
        /// and the new load id makes the older reply be discarded.
        /// </summary>
        public void LoadContextBrowser(string type, bool refreshCache, bool showDataFields, bool showReferenceFields) {


            if (_isLoading && _currentType == type) {
                return;
            }

            _dataFieldsPopulated = false;
            _currentContextLoadId = Guid.NewGuid().ToString("B");
            _isLoading = true;
            _showDataFields = showDataFields;
            _showReferenceFields = showReferenceFields;
            _isLoaded = true;
            contextBrowserSearch.Reset();

            // _currentType still names the previous type here, so the casts match the controls
            // that the previous load put into the stacks. Each one is disposed before the stack is
            // cleared.
            if (_currentType == "Outcomes") {
                foreach (ContextBrowserOutcomeLineControl contextBrowserOutcomeLineControl in ItemsStack.Children) {
                    contextBrowserOutcomeLineControl.Dispose();
                }

                ItemsStack.Children.Clear();

                foreach (ContextBrowserOutcomeLineControl contextBrowserOutcomeLineControl in SearchItemsStack.Children) {
                    contextBrowserOutcomeLineControl.Dispose();
                }
                SearchItemsStack.Children.Clear();
            }
            else {
                foreach (ContextRuleGroupControl contextRuleGroupControl in ItemsStack.Children) {
                    contextRuleGroupControl.Dispose();
                }
                
                ItemsStack.Children.Clear();

                foreach (ContextRuleGroupItemControl contextRuleGroupItemControl in SearchItemsStack.Children) {
                    contextRuleGroupItemControl.Dispose();
                }
                SearchItemsStack.Children.Clear();
            }


            // The new type is stored only after the old children are gone, so the disposal above
            // used the old type's control classes.
            _currentType = type;

            // Outcomes are built synchronously from the ribbon's templates. They bypass the cache,
            // the loader animation and sorting, and the loading state is finished here.
            if (type == "Outcomes") {
                var outcomeTemplates = MainApplication.MainApplicationControl.TopRibbon.OutcomeTemplates;
                foreach (OutcomeTemplate outcomeTemplate in outcomeTemplates) {
                    ContextBrowserOutcomeLineControl line = new ContextBrowserOutcomeLineControl(outcomeTemplate, _dragDropPanel);
                    ItemsStack.Children.Add(line);
                }
                _isLoading = false;
                return;
            }


            // The animation is stopped by PopulateContextBrowser or by the completion handler.
            this.LoaderAnimation.StartAnimation();
            // refreshCache forces a service call even when the type is cached. The user state
            // joins the type and load id with "|", for example "Workflow|{guid}", and the handler
            // splits it back into type and id.
            if (refreshCache || !_contextBrowserCache.ContainsKey(type)) {
                _contextBrowserCache.Remove(type);
                string loadKey = type + "|" + _currentContextLoadId;
                try {
                    FrameworkInteropSoapClient c = Page.GetFrameworkInteropSoapClient();
                    c.GetContextFieldsCompleted += new EventHandler<GetContextFieldsCompletedEventArgs>(c_GetContextFieldsCompleted);
                    c.GetContextFieldsAsync(MainApplication.MainApplicationControl.InputData, type, MainApplication.MainApplicationControl.QueryString, loadKey);
                } catch (Exception ex) {
                    _isLoaded = false;
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + ex.Message);
                    this.c_GetContextFieldsCompleted(null, new GetContextFieldsCompletedEventArgs(new object[] { "<Error>" + ex.Message + "</Error>" }, ex, false, loadKey));
                }
            }
            else {
                // Cached path: the stored XML is rendered synchronously and the load finishes
                // without a service call.
                this.PopulateContextBrowser(_contextBrowserCache[type], showDataFields, showReferenceFields);
                _isLoading = false;
            }

        }

        /// <summary>
        /// Renders context XML in a fixed order: reference fields, then one group per root child,
        /// then data fields once per load. An "error" or "Error" root shows a message instead.
        /// Sorting and stopping the animation happen on both branches.
        /// </summary>
        private void PopulateContextBrowser(string data, bool showDataFields, bool showReferenceFields) {

            _isLoaded = true;
            XDocument contextData = XDocument.Parse(data);
            if (contextData.Root.Name == "error" || contextData.Root.Name == "Error") {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToLoadContextData + "\r\r" + Page.GetErrorMessage(contextData));
                this.LoaderAnimation.StopAnimation();
            }
            else {
                if (showReferenceFields) {
                    this.PopulateRefenceFields();
                }

                foreach (XElement xe in contextData.Root.Elements()) {
                    ContextRuleGroupControl c = null;
                    // With a local parameter, each group is built with _parameterValue as an extra
                    // argument; otherwise the three-argument constructor is used.
                    if (_useLocalParameter) {
                        c = new ContextRuleGroupControl(_dragDropPanel, xe, _doSilverlightDrag, _parameterValue);
                    }
                    else {
                        c = new ContextRuleGroupControl(_dragDropPanel, xe, _doSilverlightDrag);
                    }
                    c.ContextBrowserType = _currentType;
                    ItemsStack.Children.Add(c);
                }
                // Marks data fields as done, so the check that follows in the completion handler
                // adds nothing more.
                if (showDataFields && !_dataFieldsPopulated) {
                    this.PopulateDataFields();
                }
            }
            this.SortContextBrowser();
            this.LoaderAnimation.StopAnimation();
        }

        /// <summary>
        /// Applies an async reply only if this control is not disposed and the reply's load id
        /// matches the newest load. The wizard container is notified before any error checks, so it
        /// hears about failed loads too.
        /// </summary>
        void c_GetContextFieldsCompleted(object sender, GetContextFieldsCompletedEventArgs e) {
            if (_isDisposed) {
                return;
            }
            string[] keys = ((string)e.UserState).Split('|');
            if (keys[1] != _currentContextLoadId) {
                return;
            }

            if (this._wizardContainer != null) { this._wizardContainer.OnContextBrowserLoaded(); }

            if (e.Error != null) {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + e.Error.Message);
                this._isLoading = false;
                this.LoaderAnimation.StopAnimation();
                return;
            }
            // A non-empty result whose root is named "Error" in any case shows that element's
            // text, and nothing is cached.
            if (!string.IsNullOrEmpty(e.Result) && string.Equals(XElement.Parse(e.Result).Name.LocalName, "Error", StringComparison.OrdinalIgnoreCase)) {
                Page.MainPage.ShowMessage(XElement.Parse(e.Result).Value);
                this._isLoading = false;
                this.LoaderAnimation.StopAnimation();
                return;
            }
            // The cache key comes from the user state rather than _currentType; the two match
            // because the id check has passed. Any older entry is replaced before Add, which would
            // throw on a duplicate key.
            if (!string.IsNullOrEmpty(e.Result)) {
                string type = keys[0];
                if(_contextBrowserCache.ContainsKey(type)){
                    _contextBrowserCache.Remove(type);
                }
                _contextBrowserCache.Add(type, e.Result);
                this.PopulateContextBrowser(e.Result, _showDataFields, _showReferenceFields);
            }
            // When the result is empty, nothing was rendered above, but the data fields group is
            // still added once.
            if (_showDataFields && !_dataFieldsPopulated) {
                PopulateDataFields();
            }

            this._isLoading = false;
            this.LoaderAnimation.StopAnimation();
        }

        /// <summary>
        /// Ranks groups by heading text, ignoring case: Item References 0, Data Fields 1, Workflow
        /// Context 2, SmartObjects 3, SmartForms 4, Inline Functions 5, Environment Fields 6,
        /// Favorites 7, any other 99. Every child must be a ContextRuleGroupControl.
        /// </summary>
        private void SortContextBrowser() {
            List<KeyValuePair<UIElement, int>> keyValuePairs = new List<KeyValuePair<UIElement, int>>();
            foreach (UIElement element in ItemsStack.Children) {
                string itemType = (element as ContextRuleGroupControl).GroupHeading.Text;
                if (string.Equals(itemType, "Item References", StringComparison.OrdinalIgnoreCase)) {
                    keyValuePairs.Add(new KeyValuePair<UIElement, int>(element, 0));
                    continue;
                }
                if (string.Equals(itemType, "Data Fields", StringComparison.OrdinalIgnoreCase)) {
                    keyValuePairs.Add(new KeyValuePair<UIElement, int>(element, 1));
                    continue;
                }
                if (string.Equals(itemType, "Workflow Context", StringComparison.OrdinalIgnoreCase)) {
                    keyValuePairs.Add(new KeyValuePair<UIElement, int>(element, 2));
                    continue;
                }
                if (string.Equals(itemType, "SmartObjects", StringComparison.OrdinalIgnoreCase)) {
                    keyValuePairs.Add(new KeyValuePair<UIElement, int>(element, 3));
                    continue;
                }
                if (string.Equals(itemType, "SmartForms", StringComparison.OrdinalIgnoreCase)) {
                    keyValuePairs.Add(new KeyValuePair<UIElement, int>(element, 4));
                    continue;
                }
                if (string.Equals(itemType, "Inline Functions", StringComparison.OrdinalIgnoreCase)) {
                    keyValuePairs.Add(new KeyValuePair<UIElement, int>(element, 5));
                    continue;
                }
                if (string.Equals(itemType, "Environment Fields", StringComparison.OrdinalIgnoreCase)) {
                    keyValuePairs.Add(new KeyValuePair<UIElement, int>(element, 6));
                    continue;
                }
                if (string.Equals(itemType, "Favorites", StringComparison.OrdinalIgnoreCase)) {
                    keyValuePairs.Add(new KeyValuePair<UIElement, int>(element, 7));
                    continue;
                }
                keyValuePairs.Add(new KeyValuePair<UIElement, int>(element, 99));
            }



            // OrderBy is a stable sort, so sorting by rank after sorting by text keeps
            // alphabetical order within a rank. For example, "Zeta", "Data Fields" and "Alpha" get
            // ranks 99, 1 and 99 and come out as Data Fields, Alpha, Zeta.
            var z = keyValuePairs.OrderBy(x => (x.Key as ContextRuleGroupControl).GroupHeading.Text).OrderBy(y => y.Value);

            // The children are removed before being re-added in the new order, because an element
            // can have only one parent.
            ItemsStack.Children.Clear();
            foreach (KeyValuePair<UIElement, int> item in z) {
                ItemsStack.Children.Add(item.Key);
            }
        }

        /// <summary>
        /// Stores the panel for controls created later and passes it to the current children, using
        /// the cast that matches _currentType.
        /// </summary>
        public void SetDragDropPanel(Panel dragDropPanel) {
            _dragDropPanel = dragDropPanel;
            if (_currentType == "Outcomes") {
                foreach (ContextBrowserOutcomeLineControl contextBrowserOutcomeLineControl in ItemsStack.Children) {
                    contextBrowserOutcomeLineControl.SetDragPanel(_dragDropPanel);
                }
            }
            else {
                foreach (ContextRuleGroupControl ctxc in ItemsStack.Children) {
                    ctxc.SetDragDropPanel(dragDropPanel);
                }
            }
        }
            
        public bool DoSilverlightDrag {
            get { return _doSilverlightDrag; }
        }

        /// <summary>
        /// The URL is read only when SetSilverlightDrag creates the HTML wrapper, so it must be set
        /// before drag is switched off.
        /// </summary>
        public void setContextBrowserUrl(string newUrl) {
            _contextBrowserUrl = newUrl;
        }

        /// <summary>
        /// For non-outcome types, passes the mode to every group. Switching native drag off creates
        /// the "WizardContextDiv" wrapper and hides the native list; if creation throws, a message
        /// is shown and the native list stays as it was. Switching it on drops the wrapper, shows
        /// the list again and resets the search. For Outcomes with drag off, only the flag changes.
        /// </summary>
        public void SetSilverlightDrag(bool doSilverlightDrag) {
            _doSilverlightDrag = doSilverlightDrag;
            if (_currentType != "Outcomes") {
                foreach (ContextRuleGroupControl ctxc in ItemsStack.Children) {
                    ctxc.SetSilverlightDrag(doSilverlightDrag);
                }

                if (!_doSilverlightDrag) {
                    try {
                        _divContextWrapper = new DivWrapper("WizardContextDiv", true, true, _contextBrowserUrl, string.Empty, string.Empty, false, null);
                    }
                    catch {
                        Page.MainPage.ShowMessage("Unable to create instances of the DivWrapper class with Ids \"WizardDiv\" and \"WizardContextDiv\".", false, true);
                        return;
                    }

                    this.Group_2.Visibility = Visibility.Collapsed;                    
                    this.ContentScroller.Visibility = Visibility.Collapsed;
                }
            }
            if (_doSilverlightDrag) {
                _divContextWrapper = null;
                this.Group_2.Visibility = Visibility.Visible;                
                this.ContentScroller.Visibility = Visibility.Visible;
                this.contextBrowserSearch.Reset();
                this.SearchContentScroller.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Does nothing in native mode, where no wrapper exists.
        /// </summary>
        public void EnsureHtmlContextBrowserVisibility(Visibility visibility) {
            if (_divContextWrapper != null) {
                _divContextWrapper.Visibility = visibility;
            }
        }

        /// <summary>
        /// Moves the HTML wrapper and applies the offset; does nothing when no wrapper exists.
        /// </summary>
        public void EnsureHtmlContextBrowserLocation(Point location, Point offset) {
            if (_divContextWrapper != null) {
                _divContextWrapper.Location = location;
                _divContextWrapper.UpdateLocation(offset, true);
            }
        }

        #endregion

        #region "private methods"

        /// <summary>
        /// Builds reference field XML from the process and input data and adds one group per root
        /// child. The fourth constructor argument is false here and true for data fields.
        /// </summary>
        private void PopulateRefenceFields() {
            _referenceFieldsHeading = null;
            string refFieldsXml = SourceCode.WebDesigner.Designer.ObjectModel.Process.GetReferenceFieldsXmlForContextBrowser(MainApplication.MainApplicationControl.Process.ReferenceFields, MainApplication.MainApplicationControl.InputData);
            if (!string.IsNullOrEmpty(refFieldsXml)) {
                XDocument refFieldsData = XDocument.Parse(refFieldsXml);
                foreach (XElement xe in refFieldsData.Root.Elements()) {
                    ContextRuleGroupControl c = new ContextRuleGroupControl(_dragDropPanel, xe, _doSilverlightDrag,false);
                    _referenceFieldsHeading = c;
                    ItemsStack.Children.Add(c);
                }
            }
        }

        /// <summary>
        /// Adds one group per root child of the XML built for the named for-each item; does nothing
        /// if that XML is null or empty.
        /// </summary>
        private void PopulateForEachField(string forEachName) {
            string forEachXml = SourceCode.WebDesigner.Designer.ObjectModel.Process.GetForEachFieldXmlForContextBrowser(MainApplication.MainApplicationControl.InputData, forEachName);
            if (string.IsNullOrEmpty(forEachXml)) {
                return;
            }

            XDocument forEachData = XDocument.Parse(forEachXml);
            foreach (XElement xe in forEachData.Root.Elements()) {
                ContextRuleGroupControl c = new ContextRuleGroupControl(_dragDropPanel, xe, _doSilverlightDrag,false);
                ItemsStack.Children.Add(c);
            }
        }

        /// <summary>
        /// The populated flag is set first, so the field counts as done even when the XML is empty.
        /// In that case _dataFieldsHeading stays null.
        /// </summary>
        private void PopulateDataFields() {
            _dataFieldsPopulated = true;

            this._dataFieldsHeading = null;

            string dataFieldsXml = SourceCode.WebDesigner.Designer.ObjectModel.Process.GetDataFieldsXmlForContextBrowser(_tempDataFields.ToArray());

            if (!string.IsNullOrEmpty(dataFieldsXml)) {
                XDocument dataFieldsData = XDocument.Parse(dataFieldsXml);
                foreach (XElement xe in dataFieldsData.Root.Elements()) {
                    ContextRuleGroupControl c = new ContextRuleGroupControl(_dragDropPanel, xe, _doSilverlightDrag,true);
                    this._dataFieldsHeading = c;
                    ItemsStack.Children.Add(c);
                }
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// _isDisposed is set first so a service reply arriving later returns at once. Children are
        /// disposed using the cast that matches _currentType, search handlers are detached and the
        /// container reference is released.
        /// </summary>
        public void Dispose() {
            _isDisposed = true;

            if (_tempDataFields != null) {
                _tempDataFields.Clear();
                _tempDataFields = null;
            }

            if (_currentType == "Outcomes") {
                foreach (ContextBrowserOutcomeLineControl contextBrowserOutcomeLineControl in ItemsStack.Children) {
                    contextBrowserOutcomeLineControl.Dispose();
                }
                ItemsStack.Children.Clear();

                foreach (ContextBrowserOutcomeLineControl contextBrowserOutcomeLineControl in SearchItemsStack.Children) {
                    contextBrowserOutcomeLineControl.Dispose();
                }
                SearchItemsStack.Children.Clear();
            }
            else {
                foreach (ContextRuleGroupControl contextRuleGroupControl in ItemsStack.Children) {
                    contextRuleGroupControl.Dispose();
                }               
                ItemsStack.Children.Clear();

                foreach (ContextRuleGroupItemControl contextRuleGroupItemControl in SearchItemsStack.Children) {
                    contextRuleGroupItemControl.Dispose();
                }
                SearchItemsStack.Children.Clear();
            }



            contextBrowserSearch.SearchInvoked -= new EventHandler<ContextBrowserSearchEventArgs>(contextBrowserSearch_SearchInvoked);
            contextBrowserSearch.CancelInvoked -= new EventHandler(contextBrowserSearch_CancelInvoked);
            contextBrowserSearch.ClearInvoked -= new EventHandler(contextBrowserSearch_ClearInvoked);

            _wizardContainer = null;
        }
        #endregion

        /// <summary>
        /// Blanks the HTML wrapper's page when one exists.
        /// </summary>
        internal void EnsureHtmlContextBrowserEmpty() {
            if (this._divContextWrapper != null) {
                this._divContextWrapper.NavigateToBlank();
            }
        }

        /// <summary>
        /// Refresh merges process data fields and reloads the current type, bypassing the cache.
        /// </summary>
        private void RefreshButton_Click(object sender, RoutedEventArgs e) {
            this.Refresh();
        }

        /// <summary>
        /// Returns to the full list but leaves the search results in place, unlike ClearInvoked,
        /// which disposes them.
        /// </summary>
        void contextBrowserSearch_CancelInvoked(object sender, EventArgs e) {
            this.ContentScroller.Visibility = Visibility.Visible;
            this.SearchContentScroller.Visibility = Visibility.Collapsed;

            this.RefreshButton.Visibility = Visibility.Visible;
            this.refreshBorder.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides the full list and the refresh button while results show, then fills the results
        /// for e.Text.
        /// </summary>
        void contextBrowserSearch_SearchInvoked(object sender, ContextBrowserSearchEventArgs e) {
            this.ContentScroller.Visibility = Visibility.Collapsed;
            this.SearchContentScroller.Visibility = Visibility.Visible;

            this.RefreshButton.Visibility = Visibility.Collapsed;
            this.refreshBorder.Visibility = Visibility.Collapsed;

            this.Search(e.Text);
        }



        /// <summary>
        /// Disposes and removes every result clone before showing the full list and refresh button
        /// again.
        /// </summary>
        void contextBrowserSearch_ClearInvoked(object sender, EventArgs e) {
            if (_currentType == "Outcomes") {
                foreach (ContextBrowserOutcomeLineControl contextBrowserOutcomeLineControl in SearchItemsStack.Children) {
                    contextBrowserOutcomeLineControl.Dispose();
                }
                SearchItemsStack.Children.Clear();
            }
            else {
                foreach (ContextRuleGroupItemControl contextRuleGroupItemControl in SearchItemsStack.Children) {
                    contextRuleGroupItemControl.Dispose();
                }
                SearchItemsStack.Children.Clear();
            }

            this.ContentScroller.Visibility = Visibility.Visible;
            this.SearchContentScroller.Visibility = Visibility.Collapsed;

            this.RefreshButton.Visibility = Visibility.Visible;
            this.refreshBorder.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Case-insensitive prefix match using ToLower. Earlier results are disposed first, and
        /// each match is cloned so the original stays in the main list. For example, "cu" matches
        /// "Customer" and "CUSTOM", and HighlightText gets length 2. An empty text matches every
        /// item.
        /// </summary>
        void Search(string text) {

            if (_currentType == "Outcomes") {
                foreach (ContextBrowserOutcomeLineControl contextBrowserOutcomeLineControl in SearchItemsStack.Children) {
                    contextBrowserOutcomeLineControl.Dispose();
                }
                SearchItemsStack.Children.Clear();

                for (int i = 0; i < ItemsStack.Children.Count; i++) {
                    var item = ItemsStack.Children[i] as ContextBrowserOutcomeLineControl;
                    if (item == null) {
                        continue;
                    }

                    if (item.NameText.Text.ToLower().StartsWith(text.ToLower())) {
                        var contextBrowserOutcomeLineControl = item.Clone();
                        contextBrowserOutcomeLineControl.HighlightText(text.Length);
                        SearchItemsStack.Children.Add(contextBrowserOutcomeLineControl);
                    }
                }
            }
            else {
                foreach (ContextRuleGroupItemControl contextRuleGroupItemControl in SearchItemsStack.Children) {
                    contextRuleGroupItemControl.Dispose();
                }
                SearchItemsStack.Children.Clear();

                this.SearchContextRuleGroupItem(text, ItemsStack);
            }
        }

        /// <summary>
        /// Recurses into each group's own ItemsStack and adds matching leaf items, at any depth, to
        /// one flat result list in document order.
        /// </summary>
        private void SearchContextRuleGroupItem(string text, StackPanel itemStack) {
            for (int i = 0; i < itemStack.Children.Count; i++) {
                var item = itemStack.Children[i] as ContextRuleGroupControl;
                if (item != null) {
                    this.SearchContextRuleGroupItem(text, item.ItemsStack);
                    continue;
                }

                var item2 = itemStack.Children[i] as ContextRuleGroupItemControl;
                if (item2 == null) {
                    continue;
                }

                if(item2.FieldName.Text.ToLower().StartsWith(text.ToLower())){
                    var contextRuleGroupItemControl = item2.Clone();
                    contextRuleGroupItemControl.HighlightText(text.Length);
                    SearchItemsStack.Children.Add(contextRuleGroupItemControl);
                }                
            }
        }

        /// <summary>
        /// Requires PopulateDataFields to have created _dataFieldsHeading, since the new field's
        /// XML is appended to that group as well as stored in the list.
        /// </summary>
        internal void AddTempDataField(DataField field) {
            _tempDataFields.Add(field);

            var fieldXElement = XDocument.Parse(field.GetXmlForContextBrowser());
            _dataFieldsHeading.AddChildItem(fieldXElement.Root,true);
        }

        /// <summary>
        /// Returns the live list, so callers see, and can change, fields added later.
        /// </summary>
        public List<DataField> AddedDataFields {
            get { return _tempDataFields; }
        }

        /// <summary>
        /// Affects every instance because the cache is static. The next load of any type calls the
        /// service.
        /// </summary>
        public static void ClearCache() {
            if (_contextBrowserCache != null) {
                _contextBrowserCache.Clear();
            }
        }

        /// <summary>
        /// Adds process data fields whose names are not yet in the list, keeping fields added only
        /// here. Temp {A, B} with process {A, C} becomes {A, B, C}. It then reloads the current
        /// type with the cache bypassed.
        /// </summary>
        internal void Refresh() {

            foreach (var df in MainApplication.MainApplicationControl.Process.DataFields) {
                bool found = false;
                foreach (DataField d in _tempDataFields) {
                    if (d.Name == df.Name) {
                        found = true;
                        break;
                    }
                }

                if (found) continue;

                _tempDataFields.Add(df);
            }


            this.LoadContextBrowser(this._currentType, true, _showDataFields, _showReferenceFields);
        }     

        /// <summary>
        /// The start point is relative to this control. Capturing the mouse keeps move and up
        /// events coming when the pointer leaves the control.
        /// </summary>
        private void Layer_1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            this._isResizing = true;
            this._resizeDragStart = e.GetPosition(this);
            this.Cursor = Cursors.SizeWE;
            this.CaptureMouse();
        }

        /// <summary>
        /// Makes the last dragged width the base for the next drag.
        /// </summary>
        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            this._isResizing = false;
            this.Cursor = Cursors.Arrow;
            this.ReleaseMouseCapture();
            this._originalWidth = this._lastWidth;
        }

        /// <summary>
        /// The new width is the base width plus the horizontal offset, floored at 170. From 170, a
        /// drag of 50 right gives 220, and 30 left gives max(170, 140) = 170.
        /// </summary>
        private void UserControl_MouseMove(object sender, MouseEventArgs e) {
            if (!this._isResizing)
                return;

            var currentMousePosition = e.GetPosition(this);

            var deltaWidth = currentMousePosition.X - this._resizeDragStart.X;

            var newWidth = Math.Max(170, this._originalWidth + deltaWidth);

            this._lastWidth = newWidth;

            this._wizardContainer.ResizeContextBrowser(newWidth);
        }

        /// <summary>
        /// Offers the menu event to each group in display order and stops at the first one that
        /// marks it handled.
        /// </summary>
        internal void OnContextMenu(MVC.ContextMenuEventArgs e) {
            foreach (ContextRuleGroupControl contextRuleGroupControl in ItemsStack.Children) {
                contextRuleGroupControl.OnContextMenu(this, e);
                if (e.Handled) return;
            }
        }
    }
}
