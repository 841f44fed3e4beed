/*
 * Builds one collapsible node of a context browser tree from an XML element. The node has a
 * heading and, in ItemsStack, leaf ContextRuleGroupItemControl entries or nested
 * ContextRuleGroupControl groups. Constructors read the element through Setup or CommonLoad, which
 * call Init or InitRootContexts to store shared drag and template state, add children through
 * AddChildItem and leave the node collapsed. When the element declares a ContextPlugin, the first
 * DoExpand calls a SOAP service, and ProcessOnDemandLoadedContextData feeds the returned XML back
 * into Init. Mouse handlers tell a click (expand or collapse) apart from a drag that moves further
 * than DRAG_DELTA; a drag is handed to Page.MainPage.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.Loaders;
using Sourcecode.WebDesigner.Designer.WizardIcons;
using Sourcecode.WebDesigner.Designer.CommonButtonIcons;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class ContextRuleGroupControl : UserControl, IDisposable
    {
        /// <summary>
        /// A drag starts only when the pointer moves more than this on either axis from where the
        /// button went down. For example, a press at (5,5) then a move to (16,5) gives |11| &gt; 10
        /// and starts a drag, while a move to (15,5) does not.
        /// </summary>
        private const double DRAG_DELTA = 10;

        /// <summary>
        /// Image name and resolve class are set by Init or InitRootContexts, and every child
        /// template created later is built from them.
        /// </summary>
        private string _imageName = null;
        private string _resolver = null;
        /// <summary>
        /// Passed unchanged to every child item and nested group this node creates, including those
        /// added after a dynamic load.
        /// </summary>
        private bool _doSilverlightDragDrop = false;
        /// <summary>
        /// The Context* fields are filled by CheckDynamic only when the element has a ContextPlugin
        /// child, and are sent unchanged as arguments of the on-demand service calls.
        /// </summary>
        private string _contextPlugin = null;
        private string _contextAssembly = null;
        private string _contextClass = null;
        private string _contextMethod = null;
        private string _contextName = null;
        private string _contextType = null;
        private string _contextData = null;
        /// <summary>
        /// True when the element has a ContextParameter child. The parameter value is then read
        /// from the process-wide ContextBrowserParameters dictionary at load time, using
        /// _contextParameterKeyName as the key.
        /// </summary>
        private bool _useContextParameter = false;
        /// <summary>
        /// Set by the string-parameter constructor or by a LocalContextParameter child. The loaders
        /// use _localContextParameterValue only when _useContextParameter is false.
        /// </summary>
        private bool _useLocalContextParameter = false;
        private string _localContextParameterValue = string.Empty;
        private string _contextParameterKeyName = null;
        /// <summary>
        /// Together with _isDynamicWithInutData, this chooses which loader DoExpand calls on the
        /// first expansion.
        /// </summary>
        private bool _isDynamic = false;
        private bool _isDynamicWithInutData = false;
        /// <summary>
        /// When _dragger is non-null, moving the mouse over the group header can start a drag, and
        /// _template is cloned for each drag. AddChildItem passes both as null or both as set.
        /// </summary>
        private ContextRuleGroupItemControl _dragger = null;
        private ContextRuleTemplate _template = null;
        private Panel _dragDropPanel = null;
        /// <summary>
        /// Set only by the constructor that takes isDataField. It is passed to the items created in
        /// CommonLoad and makes OnContextMenu show the data fields menu.
        /// </summary>
        private bool _isDataField = false;
        private string _contextBrowserType = string.Empty;
        private bool _imageForce = false;
        /// <summary>
        /// Becomes true once AddChildItem adds a nested group. Init then leaves the ItemsStack
        /// margin unchanged, so leaf icons are only indented in lists made entirely of leaves.
        /// </summary>
        private bool containChildItems = false;

        /// <summary>
        /// Delegates to the isDataField constructor with false.
        /// </summary>
        public ContextRuleGroupControl(Panel dragDropPanel, XElement element, bool doSilverlightDrag) : this(dragDropPanel, element, doSilverlightDrag, false) { }

        /// <summary>
        /// Both local-parameter fields are set before Setup runs, so the value is already in place
        /// when the first expansion chooses a loader. CheckDynamic can also set the flag but never
        /// clears it.
        /// </summary>
        public ContextRuleGroupControl(Panel dragDropPanel, XElement element, bool doSilverlightDrag, string localContextParameter)
        {
            _useLocalContextParameter = true;
            _localContextParameterValue = localContextParameter;
            Setup(dragDropPanel, element, doSilverlightDrag, false);
            // On browsers that do not report "MSIE" as their product name, right-button presses on
            // LayoutRoot are marked handled and so go no further.
            if (System.Windows.Browser.HtmlPage.BrowserInformation.ProductName != "MSIE")
            {
                this.LayoutRoot.MouseRightButtonDown += new MouseButtonEventHandler(delegate(object s, MouseButtonEventArgs e) { e.Handled = true; });
            }
        }

        /// <summary>
        /// Constructor for creating new items
        /// </summary>
        public ContextRuleGroupControl(Panel dragDropPanel, XElement element, string imageName, string resolver, string heading, bool doSilverlightDrag, ContextRuleGroupItemControl draggerObject, ContextRuleTemplate templateObject, bool forceChildren = false) : this(dragDropPanel, element, imageName, resolver, heading, doSilverlightDrag, draggerObject, templateObject, string.Empty, false) 
        {
        }

        /// <summary>
        /// Compared with "ProcessSettings" in AddChildItem to filter Forms plugin entries, and
        /// handed on to every nested group.
        /// </summary>
        public string ContextBrowserType
        {
            get { return _contextBrowserType; }
            set { _contextBrowserType = value; }
        }

        /// <summary>
        /// Constructor for creating new items
        /// </summary>
        public ContextRuleGroupControl(Panel dragDropPanel, XElement element, string imageName, string resolver, string heading, bool doSilverlightDrag, ContextRuleGroupItemControl draggerObject, ContextRuleTemplate templateObject, string contextBrowserType, bool forceChildren = false)
        {
            // Must run first, because GroupHeading, ItemsStack, DragIcon and the storyboards come
            // from the XAML part.
            InitializeComponent();

            // CommonLoad may replace this heading with a SpecialTitle element.
            this.GroupHeading.Text = heading;
            ContextBrowserType = contextBrowserType;

            // Runs before CommonLoad because AddChildItem, reached through Init, reads
            // _contextPlugin for the Forms filter, and the dynamic flags must be set before any
            // expansion.
            CheckDynamic(element);
            // Only direct Field children are used here, whereas Setup also accepts a Fields
            // wrapper element.
            System.Collections.Generic.IEnumerable<XElement> allElements = element.Elements().Where(tmp => tmp.Name == "Field");

            CommonLoad(allElements, dragDropPanel, element, imageName, resolver, doSilverlightDrag, draggerObject, templateObject, forceChildren);
            if (System.Windows.Browser.HtmlPage.BrowserInformation.ProductName != "MSIE")
            {
                this.LayoutRoot.MouseRightButtonDown += new MouseButtonEventHandler(delegate(object s, MouseButtonEventArgs e) { e.Handled = true; });
            }
        }

        /// <summary>
        /// Starts true so that the DoCollapse at the end of Init really collapses. DoCollapse does
        /// nothing when this flag is already false.
        /// </summary>
        private bool _isExpanded = true;
        /// <summary>
        /// Empty until the first Init stores the image name here. On a later Init, such as after a
        /// dynamic load, a non-empty value triggers the leaf icon indent even without a template.
        /// </summary>
        private string parentImage = String.Empty;
        /// <summary>
        /// Used for top-level definition elements and for every Context child made by
        /// InitRootContexts.
        /// </summary>
        public ContextRuleGroupControl(Panel dragDropPanel, XElement element, bool doSilverlightDrag, bool isDataField)
        {
            _isDataField = isDataField;
            Setup(dragDropPanel, element, doSilverlightDrag, isDataField);
            if (System.Windows.Browser.HtmlPage.BrowserInformation.ProductName != "MSIE")
            {
                LayoutRoot.MouseRightButtonDown += new MouseButtonEventHandler(delegate(object s, MouseButtonEventArgs e) { e.Handled = true; });
            }
        }

        /// <summary>
        /// Title is preferred over Name for the heading. Image and ResolveClass must each appear
        /// exactly once, or Single throws InvalidOperationException.
        /// </summary>
        protected void Setup(Panel dragDropPanel, XElement element, bool doSilverlightDrag, bool isDataField)
        {
            InitializeComponent();

            // Get the header
            this.GroupHeading.Text = element.Elements().SingleOrDefault(tmp => tmp.Name == "Title") != null ? element.Elements().Single(tmp => tmp.Name == "Title").Value : element.Elements().Single(tmp => tmp.Name == "Name").Value;

            // Get the image name
            string imageName = element.Elements().Single(tmp => tmp.Name == "Image").Value;
            string resolver = element.Elements().Single(tmp => tmp.Name == "ResolveClass").Value;

            // Called before children are added, for the same reason as in the item constructor:
            // the Forms filter and the expand logic depend on it.
            CheckDynamic(element);

            // Check first for contexts
            if (element.Elements("Context").Count() > 0)
            {
                // Each Context child becomes a nested group and any fields are ignored. The early
                // return skips CommonLoad, so SpecialTitle, Tooltip and DragIcon handling never
                // run for this node.
                InitRootContexts(dragDropPanel, element.Elements("Context"), imageName, resolver, true, doSilverlightDrag, false);
                return;
            }

            System.Collections.Generic.IEnumerable<XElement> allElements = null;

            // A Fields wrapper takes precedence. Elements never returns null, so without a wrapper
            // the direct Field children are used, even when that sequence is empty.
            if (element.Element("Fields") != null)
            {
                allElements = element.Element("Fields").Elements();
            }
            else if (element.Elements("Field") != null)
            {
                allElements = element.Elements("Field");
            }

            // No dragger or template is passed, so the header of a group built this way cannot
            // start a drag itself.
            CommonLoad(allElements, dragDropPanel, element, imageName, resolver, doSilverlightDrag, null, null);
        }

        private void CommonLoad(System.Collections.Generic.IEnumerable<XElement> allElements, Panel dragDropPanel, XElement element, string imageName, string resolver, bool doSilverlightDrag, ContextRuleGroupItemControl draggerObject, ContextRuleTemplate templateObject, bool forceChildren = false)
        {
            // No context, so now check the fields if they are there
            if (allElements.Count() > 0 || forceChildren)
            {
                // if the ContextRuleGroupControl has dynamic fields from another assembly, then it needs a new dragger rule to be able to drag the group itself
                // This was initiated by the context plugin and then split up into the respective sub-contextBrowsers
                // Init is populated with the all Fields
                Init(dragDropPanel, allElements, imageName, resolver, false, doSilverlightDrag, draggerObject, templateObject);
                // SpecialTitle replaces the heading only in the fields-or-forced branch.
                if(element.Element("SpecialTitle") != null)
                {
                    this.GroupHeading.Text = element.Element("SpecialTitle").Value;
                }
            }
            else
            {
                // A childless element whose local name is not Context is treated as a single
                // entry, not as an empty group.
                if (element.Name.LocalName != "Context")
                {
                    // A missing drag attribute counts as true. bool.Parse accepts only true or
                    // false, in any case, and throws FormatException for anything else.
                    if (element.Attribute("drag") == null || bool.Parse(element.Attribute("drag").Value))
                    {
                        // create a duplicate child rule that replaces the current one in order to allow the user to drag this root item
                        // into the process
                        ContextRuleTemplate template = new ContextRuleTemplate(resolver, imageName, element);

                        // a group of 1, that will never be shown
                        ContextRuleGroupItemControl itemControl = new ContextRuleGroupItemControl(null, template, new ServerWizardIcon(template.ImageName, ServerWizardIconSizes.s16), null, null, doSilverlightDrag, true, _isDataField);

                        // The visible item is paired with a hidden item, built just above, that
                        // serves as its drag source. It uses the _dragDropPanel field rather than
                        // the dragDropPanel parameter.
                        ItemsStack.Children.Add(new ContextRuleGroupItemControl(_dragDropPanel, template, new ServerWizardIcon(template.ImageName, ServerWizardIconSizes.s16), itemControl, element, doSilverlightDrag, false, _isDataField));
                    }
                    else
                    {
                        // No context items and it is not draggable, so add ourselves
                        Init(dragDropPanel, allElements, imageName, resolver, false, doSilverlightDrag, draggerObject, templateObject);
                    }

                }
                else
                {
                    // A Context element with no fields: Init is given an empty sequence, so it
                    // only stores state, hooks the handlers and collapses.
                    Init(dragDropPanel, allElements, imageName, resolver, false, doSilverlightDrag, draggerObject, templateObject);
                }
            }
            // The header icon is shown only if it is still collapsed, the element has an Image,
            // and either a dragger was supplied or an ImageForce attribute parses as true. With
            // ImageForce="false" and no dragger, the icon stays hidden.
            if (this.DragIcon.Visibility == Visibility.Collapsed && element.Element("Image") != null)
            {
                // The dragger object sets the image of the dragger to the image of its child
                if (draggerObject != null || (element.Attribute("ImageForce") !=null && bool.Parse(element.Attribute("ImageForce").Value)))
                {
                    string imageNameVal = element.Element("Image").Value;
                    this.DragIcon.Content = new ServerWizardIcon(imageNameVal, ServerWizardIconSizes.s16);
                    this.DragIcon.Visibility = Visibility.Visible;
                }
            }
            // The tooltip is attached to the whole control, heading and children alike.
            if (element.Element("Tooltip") != null)
                {
                    ToolTipService.SetToolTip(this, element.Element("Tooltip").Value);
                }

            if (element.Attribute("ImageForce") != null)
            {
                _imageForce = true;
            }
        }

        /// <summary>
        /// Once ContextPlugin is present, ContextAssembly, ContextClass and ContextMethod are read
        /// unconditionally, and a missing one makes .Value throw NullReferenceException.
        /// ContextName and ContextType stay null when absent.
        /// </summary>
        private void CheckDynamic(XElement element)
        {
            // Check if we have a dynamic context
            if (element.Element("ContextPlugin") != null)
            {
                _isDynamic = true;
                _contextPlugin = element.Element("ContextPlugin").Value;
                _contextAssembly = element.Element("ContextAssembly").Value;
                _contextClass = element.Element("ContextClass").Value;
                _contextMethod = element.Element("ContextMethod").Value;
                if (element.Element("ContextName") != null)
                {
                    _contextName = element.Element("ContextName").Value;
                }
                if (element.Element("ContextType") != null)
                {
                    _contextType = element.Element("ContextType").Value;
                }
                if (element.Element("ContextParameter") != null)
                {
                    _useContextParameter = true;
                    _contextParameterKeyName = element.Element("ContextParameter").Value;
                    // Subscribes to the shared process dictionary so a change of this key reloads
                    // the group. Dispose removes the handler, but only when _useContextParameter
                    // is set.
                    MainApplication.MainApplicationControl.Process.ContextBrowserParameters.KeyValueChanged += new EventHandler<SourceCode.WebDesigner.Designer.ObjectModel.EventedDictionaryKeyValueChangedEventArgs<string, string>>(ContextBrowserParameters_KeyValueChanged);
                }
                if (element.Element("LocalContextParameter") != null)
                {
                    _useLocalContextParameter = true;
                }
                if (element.Element("UseInputData") != null)
                {
                    _isDynamicWithInutData = true;
                }

                if (element.Element("ContextData") != null)
                {
                    // When ContextData holds a definition element, it is added into the first
                    // child and that child is serialized. For example,
                    // <ContextData><Query/><definition/></ContextData> produces
                    // "<Query><definition/></Query>". This changes the passed element tree.
                    if (element.Element("ContextData").Element("definition") != null)
                    {
                        // we need to add the definition separately
                        XElement replacementElement = element.Element("ContextData").Elements().First();
                        replacementElement.Add(element.Element("ContextData").Element("definition"));
                        _contextData = replacementElement.ToString();
                    }
                    else
                    {
                        // Only the first child of ContextData is serialized, and First throws if
                        // ContextData has no child elements.
                        _contextData = element.Element("ContextData").Elements().First().ToString();
                    }
                }
            }
            else
            {
                _isDynamic = false;
            }
        }

        /// <summary>
        /// Reacts only to this group's own key and only while expanded; a collapsed group picks up
        /// the new value on its next expansion anyway. Clearing the old children and resetting
        /// _hasLoadedDynamically makes DoExpand call the service again with the new value.
        /// </summary>
        private void ContextBrowserParameters_KeyValueChanged(object sender, SourceCode.WebDesigner.Designer.ObjectModel.EventedDictionaryKeyValueChangedEventArgs<string, string> e)
        {
            if (e.Key == _contextParameterKeyName && _isExpanded)
            {
                DoCollapse();
                ClearChildren();
                // DoCollapse has already cleared the flag; DoExpand does nothing unless it is
                // false.
                _isExpanded = false;
                _hasLoadedDynamically = false;
                DoExpand();
            }
        }

        /// <summary>
        /// Callers of this overload always pass isDataField as false.
        /// </summary>
        private void Init(Panel dragDropPanel, System.Collections.Generic.IEnumerable<XElement> elements, string imageName, string resolver, bool isFirst, bool doSilverlightDrag, ContextRuleGroupItemControl draggerObject, ContextRuleTemplate template)
        {
            Init(dragDropPanel, elements, imageName, resolver, isFirst, doSilverlightDrag, false, draggerObject, template);
        }

        /// <summary>
        /// Stores the state that later children, drags and dynamic loads depend on. It then adds
        /// one child per element, hooks mouse and storyboard handlers and collapses. It runs again
        /// on the same control after a dynamic load.
        /// </summary>
        private void Init(Panel dragDropPanel, System.Collections.Generic.IEnumerable<XElement> elements, string imageName, string resolver, bool isFirst, bool doSilverlightDrag, bool isDataField, ContextRuleGroupItemControl draggerObject, ContextRuleTemplate template)
        {
            _template = template;
            _dragger = draggerObject;
            _imageName = imageName;
            _resolver = resolver;
            _doSilverlightDragDrop = doSilverlightDrag;
            _dragDropPanel = dragDropPanel;
            if (elements.Count() > 0)
            {
                foreach (XElement el in elements)
                {
                    AddChildItem(el, isDataField);
                }

                // Shifts the stack 18 units right only when every child is a leaf and there is a
                // template or an earlier image. For example, a left margin of 0 becomes 18.
                if (!containChildItems)
                {
                    // Align the icons
                    if (_template != null || !string.IsNullOrEmpty(parentImage))
                    {
                        ItemsStack.Margin = new Thickness(this.ItemsStack.Margin.Left + 18, this.ItemsStack.Margin.Top, this.ItemsStack.Margin.Right, this.ItemsStack.Margin.Bottom);
                    }
                }
            }
            // Stored after the children are added, so the indent check above sees the previous
            // call's image, not this one.
            parentImage = imageName;

            this.MouseLeftButtonDown += new MouseButtonEventHandler(ContextRuleGroupControl_MouseLeftButtonDown);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(ContextRuleGroupControl_MouseLeftButtonUp);
            this.MouseMove += new MouseEventHandler(ContextRuleGroupControl_MouseMove);

            Expand.Completed += new EventHandler(Expand_Completed);
            Collapse.Completed += new EventHandler(Collapse_Completed);

            // Only collapses if currently expanded. New groups start with _isExpanded true, so
            // they always end up collapsed.
            DoCollapse();
        }

        /// <summary>
        /// Makes one nested group per Context element through the isDataField constructor with
        /// false. No MouseMove handler and no dragger are set, so this node never starts a drag.
        /// </summary>
        private void InitRootContexts(Panel dragDropPanel, System.Collections.Generic.IEnumerable<XElement> elements, string imageName, string resolver, bool isFirst, bool doSilverlightDrag, bool isDataField)
        {
            _imageName = imageName;
            _resolver = resolver;
            _doSilverlightDragDrop = doSilverlightDrag;
            _dragDropPanel = dragDropPanel;

            foreach (XElement el in elements)
            {
                ItemsStack.Children.Add(new ContextRuleGroupControl(_dragDropPanel, el, _doSilverlightDragDrop, false));
            }

            this.MouseLeftButtonUp += new MouseButtonEventHandler(ContextRuleGroupControl_MouseLeftButtonUp);
            this.MouseLeftButtonDown += new MouseButtonEventHandler(ContextRuleGroupControl_MouseLeftButtonDown);
            Expand.Completed += new EventHandler(Expand_Completed);
            Collapse.Completed += new EventHandler(Collapse_Completed);

            DoCollapse();
        }

        internal void AddChildItem(XElement el, bool isDataField)
        {
            // In a ProcessSettings browser with the Forms plugin, entries whose Name ends in
            // "_Value" are skipped entirely.
            if (this._contextPlugin != null && this._contextPlugin.Equals("Forms") && this.ContextBrowserType.Equals("ProcessSettings"))
            {
                if (el.Element("Name")!=null && el.Element("Name").Value.EndsWith("_Value"))
                {
                    return;
                }
            }
            bool hasLocalFields;
            bool isForced = false;
            // drag="false" gives hasLocalFields true and isForced false, which makes a plain
            // subgroup. drag="true" gives hasLocalFields false and isForced true, so the element
            // becomes a draggable subgroup if it has fields or a plugin, and a leaf otherwise.
            if (el.Attributes().Count(tmp => tmp.Name == "drag") > 0)
            {
                hasLocalFields = !bool.Parse(el.Attributes().Single(tmp => tmp.Name == "drag").Value);
                isForced = bool.Parse(el.Attributes().Single(tmp => tmp.Name == "drag").Value);
            }
            else if (el.Elements().Count(tmp => tmp.Name == "Field") > 0)
            {
                hasLocalFields = true;
            }
            else
            {
                hasLocalFields = false;
            }
            // True when there is a non-empty Fields wrapper or at least one direct Field child.
            bool hasFields = (el.Element("Fields") != null && el.Element("Fields").Elements().Count() > 0) || el.Elements("Field").Count() > 0;

            // It has either Kids or a contextPlugin
            if (hasLocalFields || hasFields || el.Element("ContextPlugin") != null)
            {
                if (!containChildItems)
                {
                    containChildItems = true;
                }
                // if there is a context plugin but no fields, then use the "Special Title"
                bool isForce = !hasLocalFields && !hasFields && el.Element("ContextPlugin") != null;
                hasLocalFields = true;
                // Title must appear exactly once here, or Single throws.
                string headingTitle = el.Elements().Single(tmp => tmp.Name == "Title").Value;
                if (isForce && el.Element("SpecialTitle") != null)
                {
                    headingTitle = el.Element("SpecialTitle").Value;
                }
                ContextRuleGroupItemControl itemControlClone = null;
                ContextRuleTemplate cloneTemplate = null;
                // A forced-drag subgroup gets a hidden item and template of its own, which lets
                // its header start a drag through MouseMove.
                if (isForced)
                {
                    cloneTemplate = new ContextRuleTemplate(_resolver, _imageName, el);
                    itemControlClone = new ContextRuleGroupItemControl(null, cloneTemplate, new ServerWizardIcon(cloneTemplate.ImageName, ServerWizardIconSizes.s16), null, null, _doSilverlightDragDrop, true, isDataField);
                }

                // The subgroup runs CheckDynamic on el itself, so dynamic settings belong to each
                // level separately. ContextBrowserType is passed down so the Forms filter applies
                // at every depth.
                ContextRuleGroupControl subItem = new ContextRuleGroupControl(_dragDropPanel, el, _imageName, _resolver, headingTitle, _doSilverlightDragDrop, itemControlClone, cloneTemplate, ContextBrowserType, isForce);
                // The value is copied after construction. That is enough, because the subgroup
                // reads it only when it loads on expansion, and only if el itself enabled the
                // local parameter.
                if (_useLocalContextParameter)
                {
                    subItem._localContextParameterValue = _localContextParameterValue;
                }
                ItemsStack.Children.Add(subItem);
            }
            else
            {
                // A leaf is a visible item plus a hidden item that acts as its drag source, the
                // same pairing CommonLoad uses.
                ContextRuleTemplate template = new ContextRuleTemplate(_resolver, _imageName, el);

                ContextRuleGroupItemControl itemControl = new ContextRuleGroupItemControl(null, template, new ServerWizardIcon(template.ImageName, ServerWizardIconSizes.s16), null, null, _doSilverlightDragDrop, true, isDataField);

                ItemsStack.Children.Add(new ContextRuleGroupItemControl(_dragDropPanel, template, new ServerWizardIcon(template.ImageName, ServerWizardIconSizes.s16), itemControl, el, _doSilverlightDragDrop, false, isDataField));
            }
        }

        /// <summary>
        /// The storyboards keep _isExpanded in line with what is shown once an animation finishes.
        /// </summary>
        private void Collapse_Completed(object sender, EventArgs e)
        {
            _isExpanded = false;
        }

        private void Expand_Completed(object sender, EventArgs e)
        {
            _isExpanded = true;
        }

        /// <summary>
        /// Hides the children and shows the expand icon. It does nothing when already collapsed.
        /// </summary>
        private void DoCollapse()
        {
            if (_isExpanded)
            {
                _isExpanded = false;
                this.ItemsStack.Visibility = Visibility.Collapsed;
                Icon.Content = new ExpandIcon();
            }
        }

        /// <summary>
        /// Ignored while expanded or while a service call is pending. A dynamic group that has not
        /// loaded calls the service instead of showing children, and
        /// ProcessOnDemandLoadedContextData shows them once the data arrives.
        /// </summary>
        public void DoExpand()
        {
            if (!_isExpanded && !_isLoadingDynamically)
            {
                if (_isDynamic && !_hasLoadedDynamically && !_isDynamicWithInutData)
                {
                    LoadDynamically();
                }
                else if (_isDynamic && !_hasLoadedDynamically && _isDynamicWithInutData)
                {
                    LoadDynamicallyWithInput();
                }
                else
                {
                    ShowChildren();
                }
            }
        }

        private void ShowChildren()
        {
            _isExpanded = true;
            this.ItemsStack.Visibility = Visibility.Visible;
            this.Icon.Content = new CollapseIcon();            
        }

        /// <summary>
        /// Shows the loader in place of the expand icon until ProcessOnDemandLoadedContextData
        /// restores it. A parameter, global or local, selects the input-data call; without one, the
        /// plain call is used and no input data is sent.
        /// </summary>
        private void LoadDynamicallyWithInput()
        {
            _isLoadingDynamically = true;
            this.Loader.Visibility = Visibility.Visible;
            this.Loader.Start();
            this.Icon.Visibility = Visibility.Collapsed;

            if (this._useContextParameter || _useLocalContextParameter)
            {
                Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient client = Page.GetFrameworkInteropSoapClient();
                client.GetOnDemandContextDataWithInputDataCompleted += new EventHandler<Sourcecode.WebDesigner.Designer.FrameworkInterop.GetOnDemandContextDataWithInputDataCompletedEventArgs>(c_GetOnDemandContextDataWithInputDataCompleted);
                if (_useContextParameter)
                {
                    string paramValue = string.Empty;
                    // A key missing from the dictionary sends an empty string as the parameter.
                    if (MainApplication.MainApplicationControl.Process.ContextBrowserParameters.ContainsKey(_contextParameterKeyName))
                    {
                        paramValue = MainApplication.MainApplicationControl.Process.ContextBrowserParameters[_contextParameterKeyName];
                    }
                    client.GetOnDemandContextDataWithInputDataAsync(_contextAssembly, _contextClass, _contextMethod, MainApplication.MainApplicationControl.InputData, paramValue);
                }
                else if (_useLocalContextParameter)
                {
                    client.GetOnDemandContextDataWithInputDataAsync(_contextAssembly, _contextClass, _contextMethod, MainApplication.MainApplicationControl.InputData, _localContextParameterValue);
                }
            }
            else
            {
                Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient client = Page.GetFrameworkInteropSoapClient();
                client.GetOnDemandContextDataCompleted += new EventHandler<Sourcecode.WebDesigner.Designer.FrameworkInterop.GetOnDemandContextDataCompletedEventArgs>(c_GetOnDemandContextDataCompleted);
                client.GetOnDemandContextDataAsync(MainApplication.MainApplicationControl.QueryString, _contextData, _contextAssembly, _contextClass, _contextMethod, _contextName, _contextType);
            }
        }

        /// <summary>
        /// Same loader pattern as LoadDynamicallyWithInput, but the parameter call sends the query
        /// string and context data instead of the application input data.
        /// </summary>
        private void LoadDynamically()
        {
            _isLoadingDynamically = true;
            this.Loader.Visibility = Visibility.Visible;
            this.Loader.Start();
            this.Icon.Visibility = Visibility.Collapsed;

            if (this._useContextParameter || _useLocalContextParameter)
            {
                Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient client = Page.GetFrameworkInteropSoapClient();
                client.GetOnDemandContextDataWithParameterCompleted += new EventHandler<Sourcecode.WebDesigner.Designer.FrameworkInterop.GetOnDemandContextDataWithParameterCompletedEventArgs>(c_GetOnDemandContextDataWithParameterCompleted);
                if (_useContextParameter)
                {
                    string paramValue = string.Empty;
                    if (MainApplication.MainApplicationControl.Process.ContextBrowserParameters.ContainsKey(_contextParameterKeyName))
                    {
                        paramValue = MainApplication.MainApplicationControl.Process.ContextBrowserParameters[_contextParameterKeyName];
                    }
                    client.GetOnDemandContextDataWithParameterAsync(MainApplication.MainApplicationControl.QueryString, _contextData, _contextAssembly, _contextClass, _contextMethod, _contextName, _contextType, paramValue);
                }
                else if (_useLocalContextParameter)
                {
                    client.GetOnDemandContextDataWithParameterAsync(MainApplication.MainApplicationControl.QueryString, _contextData, _contextAssembly, _contextClass, _contextMethod, _contextName, _contextType, _localContextParameterValue);
                }
            }
            else
            {
                Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient client = Page.GetFrameworkInteropSoapClient();
                client.GetOnDemandContextDataCompleted += new EventHandler<Sourcecode.WebDesigner.Designer.FrameworkInterop.GetOnDemandContextDataCompletedEventArgs>(c_GetOnDemandContextDataCompleted);
                client.GetOnDemandContextDataAsync(MainApplication.MainApplicationControl.QueryString, _contextData, _contextAssembly, _contextClass, _contextMethod, _contextName, _contextType);
            }
        }
        /// <summary>
        /// Blocks DoExpand from starting a second call while one is pending.
        /// </summary>
        private bool _isLoadingDynamically = false;
        private bool _hasLoadedDynamically = false;
        /// <summary>
        /// Set when a drag starts, so the matching mouse up does not also toggle the group.
        /// </summary>
        private bool _hasDragDropped = false;
        /// <summary>
        /// Set on mouse down and cleared on mouse up, on drag start or on cancel. While it is true,
        /// mouse moves are measured against _dragDropPointStart.
        /// </summary>
        private bool _mightDragDrop = false;
        private Point _dragDropPointStart;

        /// <summary>
        /// Restores the icon first so it comes back on every outcome. Both transport errors and
        /// service-reported errors go through the same XML error check, and on success the returned
        /// root's children are added through Init and shown.
        /// </summary>
        private void ProcessOnDemandLoadedContextData(string result, Exception error)
        {
            _isLoadingDynamically = false;
            this.Icon.Visibility = Visibility.Visible;
            this.Loader.Stop();
            this.Loader.Visibility = Visibility.Collapsed;
            try
            {
                string val = string.Empty;
                if (error != null)
                {
                    // The transport error is wrapped in an Error root so the parse below reports
                    // it like a service error. If the text breaks the XML, the inner catch still
                    // shows the raw message.
                    val = "<Error>" + Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + error.Message + "</Error>";
                }
                else
                {
                    val = result;
                }

                try
                {
                    XDocument doc = XDocument.Parse(val);
                    // Check for error
                    if (doc.Root.Name == "error" || doc.Root.Name == "Error")
                    {
                        // An error or Error root leaves _hasLoadedDynamically false, so the next
                        // expansion tries the service again.
                        Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToDynamicallyLoadContextBrowserItems + " - " + Page.GetErrorMessage(doc), false);
                        return;
                    }

                    // Set before Init so a failure inside Init still prevents another automatic
                    // reload.
                    _hasLoadedDynamically = true;
                    // Reuses the state stored by the first Init, so the loaded children get the
                    // same panel, image, resolver and dragger.
                    Init(_dragDropPanel, doc.Root.Elements(), _imageName, _resolver, false, _doSilverlightDragDrop, _dragger, _template);
                    // Init's DoCollapse does nothing here because _isExpanded is false, so the
                    // children must be shown explicitly.
                    ShowChildren();

                    return;
                }
                catch (Exception ex2)
                {
                    // Unparseable text, or an exception from Init, is shown together with the raw
                    // response.
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToDynamicallyLoadContextBrowserItems + " - " + val + "\r\n\r\n" + ex2.Message, false);
                    return;

                }
            }
            catch (Exception ex)
            {
                // Catches anything the inner handler did not, including failures while building
                // the message itself.
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToValidateUsername + " - " + ex.Message, false);
                return;
            }
        }

        /// <summary>
        /// Result is read only when Error is null, because generated completed-event arguments
        /// throw when Result is read after a failure.
        /// </summary>
        private void c_GetOnDemandContextDataWithInputDataCompleted(object sender, Sourcecode.WebDesigner.Designer.FrameworkInterop.GetOnDemandContextDataWithInputDataCompletedEventArgs e)
        {
            ProcessOnDemandLoadedContextData(e.Error == null ? e.Result : string.Empty, e.Error);
        }

        private void c_GetOnDemandContextDataWithParameterCompleted(object sender, Sourcecode.WebDesigner.Designer.FrameworkInterop.GetOnDemandContextDataWithParameterCompletedEventArgs e)
        {
            ProcessOnDemandLoadedContextData(e.Error == null ? e.Result : string.Empty, e.Error);
        }

        private void c_GetOnDemandContextDataCompleted(object sender, Sourcecode.WebDesigner.Designer.FrameworkInterop.GetOnDemandContextDataCompletedEventArgs e)
        {
            ProcessOnDemandLoadedContextData(e.Error == null ? e.Result : string.Empty, e.Error);
        }

        /// <summary>
        /// Only groups that have a dragger can start a drag, and only after a press on this
        /// control.
        /// </summary>
        private void ContextRuleGroupControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (_mightDragDrop && _dragger != null)
            {
                Point newPoint = e.GetPosition(this);
                if (Math.Abs(newPoint.X - _dragDropPointStart.X) > DRAG_DELTA || Math.Abs(newPoint.Y - _dragDropPointStart.Y) > DRAG_DELTA)
                {
                    // Capture is released before the main page takes over the pointer for the
                    // drag.
                    this.ReleaseMouseCapture();
                    _mightDragDrop = false;
                    _hasDragDropped = true;
                    // The cancel handler is removed again on either cancel or completion, so each
                    // drag adds only one subscription for its lifetime.
                    Page.MainPage.DragDropCancelled += new EventHandler<MouseEventArgs>(MainPage_DragDropCancelled);
                    // A clone of the template is passed, so each drop gets its own copy. The two
                    // callbacks let the main page report the end of the drag.
                    Page.MainPage.PrepareForDragDrop(this, _dragger, _template.Clone(), e, OnDragDropCompleted, InDragDropStarted, _dragDropPanel);
                }
            }
        }

        private void MainPage_DragDropCancelled(object sender, MouseEventArgs e)
        {
            _mightDragDrop = false;
            _hasDragDropped = false;
            // Removing works with a new delegate because delegates with the same target and method
            // compare equal.
            Page.MainPage.DragDropCancelled -= new EventHandler<MouseEventArgs>(MainPage_DragDropCancelled);
        }

        private void InDragDropStarted(MouseEventArgs e)
        {
        }

        /// <summary>
        /// Passed to PrepareForDragDrop as the completion callback and resets the drag state that
        /// MouseMove set.
        /// </summary>
        internal void OnDragDropCompleted(MouseEventArgs e)
        {
            Page.MainPage.DragDropCancelled -= new EventHandler<MouseEventArgs>(MainPage_DragDropCancelled);
            _mightDragDrop = false;
            _hasDragDropped = false;
        }

        /// <summary>
        /// A plain click toggles the group, but a release that ends a drag does not.
        /// _hasDragDropped is cleared afterwards for the next press.
        /// </summary>
        private void ContextRuleGroupControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            ReleaseMouseCapture();
            _mightDragDrop = false;
            if (!_hasDragDropped)
            {
                e.Handled = true;
                if (_isExpanded)
                {
                    DoCollapse();
                }
                else
                {
                    DoExpand();
                }
            }
            _hasDragDropped = false;
        }

        /// <summary>
        /// Records where the press happened so MouseMove can measure the distance against
        /// DRAG_DELTA.
        /// </summary>
        private void ContextRuleGroupControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            _mightDragDrop = true;
            _dragDropPointStart = e.GetPosition(this);
            // Capture keeps move and up events coming to this control even if the pointer leaves
            // it.
            CaptureMouse();
        }

        /// <summary>
        /// Disposes each child before removing it, which recursively unhooks nested groups from the
        /// shared parameter dictionary.
        /// </summary>
        private void ClearChildren()
        {
            foreach (FrameworkElement child in ItemsStack.Children)
            {
                if (child is ContextRuleGroupItemControl)
                {
                    (child as ContextRuleGroupItemControl).Dispose();
                }
                else if (child is ContextRuleGroupControl)
                {
                    (child as ContextRuleGroupControl).Dispose();
                }
            }
            ItemsStack.Children.Clear();
        }

        #region IDisposable Members

        /// <summary>
        /// Unhooks from the shared dictionary only when this group subscribed, then disposes the
        /// whole subtree.
        /// </summary>
        public void Dispose()
        {
            if (_useContextParameter)
            {
                MainApplication.MainApplicationControl.Process.ContextBrowserParameters.KeyValueChanged -= ContextBrowserParameters_KeyValueChanged;
            }
            _dragDropPanel = null;
            ClearChildren();
        }

        #endregion

        /// <summary>
        /// Sets the panel here and pushes it down the whole subtree, so items created later by a
        /// dynamic load use it too.
        /// </summary>
        internal void SetDragDropPanel(Panel dragDropPanel)
        {
            _dragDropPanel = dragDropPanel;
            foreach (FrameworkElement child in ItemsStack.Children)
            {
                if (child is ContextRuleGroupItemControl)
                {
                    (child as ContextRuleGroupItemControl).SetDragDropPanel(dragDropPanel);
                }
                else if (child is ContextRuleGroupControl)
                {
                    (child as ContextRuleGroupControl).SetDragDropPanel(dragDropPanel);
                }
            }
        }

        /// <summary>
        /// Forwards the flag recursively to existing children only, and does not change this
        /// group's _doSilverlightDragDrop.
        /// </summary>
        internal void SetSilverlightDrag(bool doSilverlightDrag)
        {
            foreach (FrameworkElement child in ItemsStack.Children)
            {
                if (child is ContextRuleGroupItemControl)
                {
                    (child as ContextRuleGroupItemControl).SetSilverlightDrag(doSilverlightDrag);
                }
                else if (child is ContextRuleGroupControl)
                {
                    (child as ContextRuleGroupControl).SetSilverlightDrag(doSilverlightDrag);
                }
            }
        }

        /// <summary>
        /// Offers the right-click to this group's header, then to its children, and stops at the
        /// first handler that sets e.Handled. Any exception is swallowed, and no menu appears.
        /// </summary>
        internal void OnContextMenu(ContextBrowser contextBrowser, Sourcecode.WebDesigner.Designer.MVC.ContextMenuEventArgs e)
        {
            try
            {
                MatrixTransform transform = TransformToVisual(Page.MainPage) as MatrixTransform;
                // Hit test on a 20-unit strip at the top of the group. For a group at offset
                // (100,200) with width 150, a click at (120,210) hits and one at (120,225) does
                // not.
                if (transform.Matrix.OffsetY < e.Location.Y
                    && transform.Matrix.OffsetY + 20 > e.Location.Y
                    && transform.Matrix.OffsetX < e.Location.X
                    && transform.Matrix.OffsetX + this.ActualWidth > e.Location.X
                    )
                {
                    // In a data field group the children are asked first, and each is cast to an
                    // item control. If none handles it, the data fields menu is shown at the click
                    // point.
                    if (_isDataField)
                    {
                        foreach (var item in ItemsStack.Children)
                        {
                            ((ContextRuleGroupItemControl)item).OnContextMenu(contextBrowser, e);
                            if (e.Handled)
                            {
                                return;
                            }
                        }

                        RightClickControl r = new RightClickControl();
                        r.SetDataFieldsMenu(contextBrowser, false);
                        Page.MainPage.ShowPopup(r, null, false, e.Location);
                        e.Handled = true;
                    }
                    // A click on the header of a group that is not a data field is consumed
                    // without a menu, and the children are not asked.
                    return;
                }

                // A click below the header is passed down through nested groups and items until
                // one handles it.
                foreach (var item in ItemsStack.Children)
                {
                    if (item is ContextRuleGroupItemControl)
                    {
                        (item as ContextRuleGroupItemControl).OnContextMenu(contextBrowser, e);
                        if (e.Handled) return;
                    }
                    else if (item is ContextRuleGroupControl)
                    {
                        (item as ContextRuleGroupControl).OnContextMenu(contextBrowser, e);
                        if (e.Handled) return;
                    }
                }
            }
            catch { }
        }
    }
}
