/*
 * Makes an abstract WPF canvas act as the designer for a WorkflowView component. Initialize stores
 * the component and subscribes to the view's Print event, and Dispose(true) removes that
 * subscription. A right-click release builds a context menu from several sources and registers it
 * with the process's IMenuCommandService. Those sources are the selected object's verbs, the
 * view's verbs, three zoom verbs and the ContextMenuVerbs override. A static flag, shared by all
 * designers, blocks a second menu while one is showing. OnBeforeZoom must run before OnAfterZoom
 * so the point under the mouse stays fixed across a zoom, and ObjectAddedEventArgs carries the
 * placement data for an added image or text label.
 */
namespace SourceCode.Workflow.VisualDesigners
{
    #region Using Directives

    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Configuration;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing.Design;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using SourceCode.Framework;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Authoring.Design;
    using SourceCode.Workflow.Design;
    using SourceCode.Workflow.DesignerFramework;

    #endregion

    #region BaseDesigner

    public abstract partial class BaseDesigner
        : Canvas, IDesigner, IDesignerFilter
    {
        #region Member Variables

        /// <summary>
        /// Set by Initialize and nulled by Dispose(bool) on both paths; View casts it, so View is
        /// null before Initialize and after disposal.
        /// </summary>
        private IComponent _component;
        /// <summary>
        /// Static, so it is shared by every BaseDesigner instance: while one designer shows its
        /// menu, ShowMenu on any designer does nothing.
        /// </summary>
        private static bool _isShowingContextMenu;

        /// <summary>
        /// Set by both Dispose and the finalizer; Dispose returns at once when it is already true.
        /// </summary>
        private bool _isDisposed; //to detect redundant calls
        /// <summary>
        /// Assigned only through the KPRContainer setter, which also sizes the container to this
        /// designer.
        /// </summary>
        private KPREditorsContainer _KPRContainer;

        /// <summary>
        /// Both zoom points are captured by OnBeforeZoom and read by OnAfterZoom, so a zoom must be
        /// bracketed by that call pair.
        /// </summary>
        private Point _zoomMousePoint;
        private Point _zoomOffset;
        /// <summary>
        /// Holds the last collection produced by the ContextMenuVerbs getter; nothing in this class
        /// reads it.
        /// </summary>
        private WorkflowDesignerVerbCollection _contextMenuVerbs;

        #endregion

        #region Constructors

        /// <summary>
        /// Created for Designer to satisfy the requirements of the Visual Studio 2005 Designer
        /// The Initialize method will be used to initialize the Data-Source
        /// </summary>
        public BaseDesigner()
        {
            AllowDrop = true;
            SnapsToDevicePixels = true;
            this.InitializeComponent();
        }

        #endregion

        #region IDesigner Members

        /// <summary>
        /// Gets the component this designer is designing.
        /// </summary>
        protected IComponent Component
        {
            get { return _component; }
        }

        /// <summary>
        /// Initializes the designer with the specified component.
        /// </summary>
        /// <param name="component">The IComponent to associate the designer with.</param>
        /// <remarks>
        /// This method is called by the designer host to initialize an
        /// object. Code in this method can safely reference the Component
        /// property and assume it is set. 
        /// 
        /// The Change the Source for the Designer to the Component
        /// </remarks>
        public virtual void Initialize(IComponent component)
        {
            _component = component;
            // View is Component cast to WorkflowView, so the component passed in must be a
            // WorkflowView or this line throws; Dispose(true) removes this handler.
            View.Print += OnViewPrint;
        }

        private void OnViewPrint(object sender, ViewCommandEventArgs e)
        {
            // Every designer subscribed to the view receives the Print event, but only the one
            // whose view is the process's current view (matched by Guid) prints.
            if (View.Process.CurrentView.Guid.ToString("B") == View.Guid.ToString("B"))
                Print();
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            // The base handler runs first; ShowMenu may then leave e.Handled false so the default
            // menu of a focused text box can appear.
            ShowMenu(e);
        }

        protected virtual void DoDefaultAction()
        {
        }

        #endregion

        #region Base Zoom

        public virtual void OnZoomed(double currentZoomLevel)
        {
        }

        #endregion

        #region KeyDown Forwarding

        /// <summary>
        /// used by the ActivityEditor to forward the keydown event to the underlying BaseDesigner.
        /// </summary>
        internal void ForwardedPreviewKeyDown(KeyEventArgs e)
        {
            // A dead-key press reports Key.DeadCharProcessed and keeps the real key in
            // DeadCharProcessedKey, so the real key is forwarded. A new KeyEventArgs is built, so
            // Handled set by the handler does not flow back to e.
            if (e.Key == Key.DeadCharProcessed)
                this.OnPreviewKeyDown(new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, e.DeadCharProcessedKey));
            else
                this.OnPreviewKeyDown(new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, e.Key));
        }

        internal virtual void ForwardedPreviewKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.DeadCharProcessed)
                this.OnPreviewKeyUp(new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, e.DeadCharProcessedKey));
            else
                this.OnPreviewKeyUp(new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, e.Key));
        }

        #endregion

        #region Verbs and View

        public DesignerVerbCollection Verbs
        {
            // Returns a fresh empty collection on every read; the menu verbs come from View.Verbs
            // and ContextMenuVerbs in ShowMenu instead.
            get { return new DesignerVerbCollection(); }
        }

        public WorkflowView View
        {
            // An as-cast: yields null rather than throwing when the component is not a
            // WorkflowView or has been cleared.
            get { return Component as WorkflowView; }
        }

        #endregion

        #region OpenPrivate

        /// <summary>
        /// The explicit IDesigner members forward to the protected and virtual members, so
        /// subclasses customise behaviour by overriding those.
        /// </summary>
        IComponent IDesigner.Component
        {
            get { return Component; }
        }

        void IDesigner.DoDefaultAction()
        {
            DoDefaultAction();
        }

        void IDesigner.Initialize(IComponent component)
        {
            Initialize(component);
        }

        DesignerVerbCollection IDesigner.Verbs
        {
            get { return Verbs; }
        }

        internal virtual void OnKPRContainerSet()
        {
        }

        protected internal KPREditorsContainer KPRContainer
        {
            get { return _KPRContainer; }
            // A non-null container is given this designer's current Width and Height before the
            // OnKPRContainerSet hook runs; assigning null skips both steps.
            internal set
            {
                _KPRContainer = value;
                if (value != null)
                {
                    _KPRContainer.Width = this.Width;
                    _KPRContainer.Height = this.Height;
                    OnKPRContainerSet();
                }
            }
        }

        #endregion

        #region IDisposable and Finalizer

        /// <summary>
        /// Finalization runs only the non-disposing path, which clears the component and verb
        /// fields but never touches View's event or the container.
        /// </summary>
        ~BaseDesigner()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Dispose - the call will propogate the call for IDisposable objects.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            // Dispose(true) runs before SuppressFinalize, so if it throws, the finalizer still
            // runs later.
            Dispose(true);
            // Take yourself off the Finalization queue
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Dispose - destroy all expensive resources here.
        /// if (disposing) {}
        ///      Expensive resources that implement IDisposable interface should use
        ///      the Dispose pattern.
        /// next set unmanaged resources to null.
        /// </summary>
        /// <devdoc>
        ///    <para>
        ///       Performs application-defined tasks associated with freeing,
        ///       releasing, or resetting unmanaged resources.
        ///    </para>
        /// </devdoc>
        protected virtual void Dispose(bool disposing)
        {
            // Other managed objects such as the view are touched only when disposing explicitly,
            // because during finalization they may already be finalized.
            if (disposing)
            {
                // View is null when Initialize never ran or the component is not a WorkflowView,
                // so the unsubscribe is skipped then.
                if (View != null)
                {
                    View.Print -= OnViewPrint;
                }
                _KPRContainer = null;
            }
            // Release unmanaged resources. If disposing is false, 
            // only the following code is executed.
            // Set large fields to null.
            _component = null;
            _contextMenuVerbs = null;
        }

        /// <summary>
        /// Indicates that this class has completed disposing.
        /// </summary>
        /// <value>True if this Object has been disposed.</value>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion

        #region Container Events

        /// <summary>
        /// Raised with EventArgs.Empty, so subscribers do not receive the new sizes and must read
        /// them themselves.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly", Justification="Legacy code.")]
        public event EventHandler ContainerSizeChanged;

        /// <summary>
        /// Called when the container is changing size, sub-classing designers are to override this method
        /// and ensure that the proper surface sizes are changed and that the associated I(Editor) is 
        /// changed to reflect the location of the BaseEditor.
        /// </summary>
        /// <remarks>The reason I changed this to a virtual method is that the infrastructure for re-sizing
        /// within the BaseDesigner object is highly generic (MapNodes and Lines etc)</remarks>
        public virtual void OnContainerSizeChanged(double newWidth, double newHeight)
        {
            // The base implementation ignores newWidth and newHeight and only raises the event;
            // overrides must call base to keep the event firing.
            if (ContainerSizeChanged != null)
            {
                ContainerSizeChanged(this, System.EventArgs.Empty);
            }
        }

        public virtual void OnScrollChanged(ScrollChangedEventArgs e)
        {
        }

        #endregion

        #region ShowMessage

        /// <summary>
        /// Displays the message for a null or invalid label, determined by the length.
        /// </summary>
        internal ModalWindowButtonTypes ShowMessageForNullOrEmptyLabel(K2Object @object, bool askToHideLabel)
        {
            string type;

            // The label type is chosen from the object's runtime type; any other K2Object falls
            // through to an empty string in the message.
            if (@object is Activity)
            {
                type = ProcessDesignerResources.Activity;
            }
            else if (@object is Line)
            {
                type = ProcessDesignerResources.Line;
            }
            else if (@object is Event)
            {
                type = ProcessDesignerResources.Event;
            }
            else
            {

                type = "";
            }

            // A prompt appears only when this designer's view is the process's current view,
            // matched by Name here rather than by Guid as in OnViewPrint; otherwise OK is returned
            // silently.
            if (View.Process.CurrentView.Name == View.Name)
            {
                if (askToHideLabel)
                {
                    // Only this branch returns the user's button choice. The error branch and the
                    // not-current-view case both return OK, so a caller cannot tell them apart
                    // from the result.
                    return K2MessageBox.ShowMessage(KPRContainer.ParentHandle, ProcessDesignerResources.Message_Warning, String.Format(ProcessDesignerResources.Message_InvalidNameAskToHide, type), null, ModalWindowIconTypes.Warning);
                }
                else
                {
                    K2MessageBox.ShowMessage(KPRContainer.ParentHandle, ProcessDesignerResources.Message_Warning, String.Format(ProcessDesignerResources.Message_InvalidName, type), null, ModalWindowIconTypes.Error);
                }
            }
            return ModalWindowButtonTypes.OK;
        }

        #endregion

        #region Zoom

        internal void OnBeforeZoom()
        {
            // The first point is in this canvas's own coordinates, and the second is the mouse
            // position inside the scroll viewer's viewport; with no container the viewport offset
            // is taken as zero.
            _zoomMousePoint = Mouse.GetPosition(this);
            if (KPRContainer != null)
            {
                _zoomOffset = Mouse.GetPosition(KPRContainer.ScrollViewer);
            }
            else
            {
                _zoomOffset = new Point(0, 0);
            }
        }

        internal void OnAfterZoom(double zoomLevel)
        {
            if (KPRContainer != null)
            {
                // zoomLevel is a percentage. Example: mouse at canvas X 200 and 50 pixels from the
                // viewport's left edge, zooming to 150 gives an offset of 200 × 1.5 − 50 = 250, so
                // canvas X 200 lands back under the mouse.
                KPRContainer.ScrollViewer.ScrollToHorizontalOffset((_zoomMousePoint.X * (zoomLevel / 100)) - _zoomOffset.X);
                KPRContainer.ScrollViewer.ScrollToVerticalOffset((_zoomMousePoint.Y * (zoomLevel / 100)) - _zoomOffset.Y);
            }
        }

        #endregion

        #region GetToolSupported

        /// <summary>
        /// Default: this designer accepts no toolbox item; subclasses override this to accept
        /// tools.
        /// </summary>
        protected internal virtual bool GetToolSupported(ToolboxItem tool)
        {
            return false;
        }

        #endregion

        #region ToolPicked

        protected internal virtual void ToolPicked(ToolboxItem tool)
        {
        }

        #endregion

        #region SelectedToolChanged

        protected internal virtual void SelectedToolChanged(ToolboxItem tool)
        {
        }

        #endregion

        #region UseDefaultMenu

        protected internal virtual bool UseDefaultMenu()
        {
            // If a TextBox has focus, ShowMenu leaves the event unhandled instead of building the
            // designer menu.
            UIElement focusedElement = Utilities.GetFocussedElement(this);

            if (focusedElement is TextBox)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Print

        protected internal virtual void Print()
        {
            System.Windows.Controls.PrintDialog pd = new System.Windows.Controls.PrintDialog();

            if (pd.ShowDialog() == true)
            {
                // Prints this canvas as a visual, using the process name as the print job
                // description; nothing is printed if the dialog is cancelled.
                pd.PrintVisual(this, View.Process.Name);
            }
        }

        #endregion

        #region Context Menu

        /// <summary>
        /// Defaults to an enabled verb.
        /// </summary>
        protected WorkflowDesignerVerb CreateVerb(WorkflowDesignerVerb verb, ArrayList removeList)
        {
            return CreateVerb(verb, removeList, true);
        }

        protected WorkflowDesignerVerb CreateVerb(WorkflowDesignerVerb verb, ArrayList removeList, bool isEnabled)
        {
            // The verb is recorded in removeList before it is returned; ShowMenu passes the root
            // editor's RemoveCommandList here.
            removeList.Add(verb);
            verb.Enabled = isEnabled;
            return verb;
        }

        protected virtual WorkflowDesignerVerbCollection ContextMenuVerbs
        {
            get
            {
                // The base returns a new empty collection on each read, so it adds no verbs;
                // overrides supply designer-specific menu verbs.
                _contextMenuVerbs = new WorkflowDesignerVerbCollection();
                return _contextMenuVerbs;
            }
        }

        protected static bool IsShowingContextMenu
        {
            get { return _isShowingContextMenu; }
        }

        /// <summary>
        /// Not read anywhere in this class; the property only stores the value for subclasses.
        /// </summary>
        bool _showUpgradeTemplates = false;
        protected bool ShowUpgradeTemplates
        {
            get
            {
                return _showUpgradeTemplates;
            }
            set
            {
                _showUpgradeTemplates = value;
            }
        }

        #endregion

        #region ShowContextMenu

        /// <summary>
        /// When false, ShowMenu returns without showing any menu.
        /// </summary>
        private bool _showContextMenu = true;

        protected bool ShowContextMenu
        {
            get
            {
                return _showContextMenu;
            }
            set
            {
                _showContextMenu = value;
            }
        }

        #endregion

        #region Menu Zoom Methods

        private void Menu_ZoomIn(object sender, System.EventArgs e)
        {
            // These handlers are attached only when RootEditor was non-null at menu-build time,
            // and they dereference KPRContainer without checks.
            KPRContainer.RootEditor.ZoomIn();
        }

        private void Menu_ZoomOut(object sender, System.EventArgs e)
        {
            KPRContainer.RootEditor.ZoomOut();
        }

        private void Menu_Zoom100(object sender, System.EventArgs e)
        {
            KPRContainer.RootEditor.ZoomTo(ZoomLevels.HundredPercent);
        }
        #endregion

        #region ShowMenu - Right Click

        private void ShowMenu(MouseButtonEventArgs e)
        {
            try
            {
                // Skips the menu while any designer is already showing one, or when this designer
                // has menus turned off.
                if (!IsShowingContextMenu && ShowContextMenu)
                {
                    if (UseDefaultMenu())
                    {
                        // Leaves the event unhandled so it keeps routing and the focused text box
                        // can show its own menu.
                        e.Handled = false;
                    }
                    else
                    {
                        // Items left over from an earlier menu are cleared first. This line also
                        // dereferences KPRContainer, so a missing container throws here and the
                        // outer catch reports it.
                        KPRContainer.RootEditor.ClearMenuItems();
                        IMenuCommandService MenuService = View.Process.GetService(typeof(IMenuCommandService)) as IMenuCommandService;
                        // The menu is built only when a menu service exists and the right button
                        // is actually released.
                        if (MenuService != null && e.RightButton == MouseButtonState.Released)
                        {
                            // Ensure that if we're on an item belonging to the Activity
                            // designer, that we display the Activity Edit verbs instead of the 
                            // Process Verbs.
                            WorkflowDesignerVerbCollection localVerbs = null;
                            // If no ISelectionService is registered, this throws and the outer
                            // catch displays it; a primary selection that is not a K2Object falls
                            // back to an empty verb collection.
                            K2Object selectedObject = (View.Process.GetService(typeof(ISelectionService)) as ISelectionService).PrimarySelection as K2Object;
                            if (selectedObject != null)
                            {
                                localVerbs = selectedObject.Verbs;
                                foreach (WorkflowDesignerVerb verb in localVerbs)
                                {
                                    // Selected-object verbs are tagged with SelectedItemVerbsGroup
                                    // so they group apart from the view, zoom and designer verbs
                                    // added after them.
                                    verb.GroupId = WorkflowDesignerVerbGroups.SelectedItemVerbsGroup;
                                }
                            }
                            else
                            {
                                localVerbs = new WorkflowDesignerVerbCollection();
                            }

                            foreach (WorkflowDesignerVerb verb in View.Verbs)
                            {
                                localVerbs.Add(verb);
                            }

                            /**************************************/
                            /*                                    */
                            /*              ZOOM                  */
                            /*                                    */
                            /**************************************/
                            KPREditor rootEditor = KPRContainer.RootEditor;

                            if (rootEditor != null)
                            {
                                // Each zoom verb is disabled at its limit. For example, Zoom In is
                                // disabled when the editor is completely zoomed in, and Zoom 100%
                                // is disabled when already at actual size.
                                localVerbs.Add(CreateVerb(new WorkflowDesignerVerb(VisualDesigners.Resources.ZoomInMenuText, Menu_ZoomIn, WorkflowDesignerVerbGroups.ZoomingGroup), rootEditor.RemoveCommandList, !rootEditor.IsCompletelyZoomedIn));
                                localVerbs.Add(CreateVerb(new WorkflowDesignerVerb(VisualDesigners.Resources.ZoomOutMenuText, Menu_ZoomOut, WorkflowDesignerVerbGroups.ZoomingGroup), rootEditor.RemoveCommandList, !rootEditor.IsCompletelyZoomedOut));
                                localVerbs.Add(CreateVerb(new WorkflowDesignerVerb(VisualDesigners.Resources.Zoom100MenuText, Menu_Zoom100, WorkflowDesignerVerbGroups.ZoomingGroup), rootEditor.RemoveCommandList, !rootEditor.IsOnActualZoomLevel));
                            }

                            foreach (WorkflowDesignerVerb verb in ContextMenuVerbs)
                            {
                                localVerbs.Add(verb);
                            }

                            // Every collected verb is recorded in RemoveCommandList. A verb whose
                            // CommandID is already registered with the menu service is not added
                            // again, so the first registration wins.
                            foreach (WorkflowDesignerVerb verb in localVerbs)
                            {
                                if (KPRContainer != null)
                                {
                                    if (KPRContainer.RootEditor != null)
                                    {
                                        KPRContainer.RootEditor.RemoveCommandList.Add(verb);
                                    }
                                }

                                if (MenuService.FindCommand(verb.CommandID) == null)
                                {
                                    MenuService.AddCommand(verb);
                                }
                            }
                            try
                            {
                                // The flag is set before the menu opens, so right-clicks on any
                                // designer while it is open are ignored.
                                _isShowingContextMenu = true;
                                // Uses the WinForms screen-coordinate cursor position, in pixels,
                                // as the menu location.
                                System.Drawing.Point location = System.Windows.Forms.Control.MousePosition;
                                MenuService.ShowContextMenu(StandardCommandIdentifiers.ProcessDesignerCtxMenu, location.X, location.Y);
                            }
                            finally
                            {
                                // The finally block clears the menu items and resets the flag even
                                // if showing the menu throws, so later menus are not blocked for
                                // good.
                                if (KPRContainer != null)
                                {
                                    if (KPRContainer.RootEditor != null)
                                    {
                                        KPRContainer.RootEditor.ClearMenuItems();
                                    }
                                }
                                _isShowingContextMenu = false;
                            }
                        }
                    }
                }
            }
            catch (Exception generalException)
            {
                // Any failure while building or showing the menu is shown to the user instead of
                // propagating out of the mouse handler.
                Utilities.DisplayError(generalException);
            }
        }

        #endregion
		
        #region IDesignerFilter Members

        /// <summary>
        /// This method is called immediately before properties are filtered.
        /// </summary>
        protected virtual void OnPostFilterAttributes(IDictionary attributes)
        {
        }

        protected virtual void OnPostFilterEvents(IDictionary events)
        {
        }

        protected virtual void OnPostFilterProperties(IDictionary properties)
        {
            // When the application settings have no "FilterProperties" key, every property is
            // removed, so the designer exposes no properties. Any value, even an empty one, keeps
            // them; overrides that skip base bypass this.
            if (ConfigurationManager.AppSettings["FilterProperties"] == null)
                properties.Clear();
        }

        protected virtual void OnPreFilterAttributes(IDictionary attributes)
        {
        }

        protected virtual void OnPreFilterEvents(IDictionary events)
        {
        }

        protected virtual void OnPreFilterProperties(IDictionary properties)
        {
        }

        #endregion

        #region IDesignerFilter Members

        /// <summary>
        /// The explicit IDesignerFilter members forward to the protected virtual hooks so
        /// subclasses can override them.
        /// </summary>
        void IDesignerFilter.PostFilterAttributes(IDictionary attributes)
        {
            OnPostFilterAttributes(attributes);
        }

        void IDesignerFilter.PostFilterEvents(IDictionary events)
        {
            OnPostFilterEvents(events);
        }

        void IDesignerFilter.PostFilterProperties(IDictionary properties)
        {
            OnPostFilterProperties(properties);
        }

        void IDesignerFilter.PreFilterAttributes(IDictionary attributes)
        {
            OnPreFilterAttributes(attributes);
        }

        void IDesignerFilter.PreFilterEvents(IDictionary events)
        {
            OnPreFilterEvents(events);
        }

        void IDesignerFilter.PreFilterProperties(IDictionary properties)
        {
            OnPreFilterProperties(properties);
        }

        #endregion


    }

    #endregion // end BaseDesigner

    #region ObjectAddedEventArgs

    /// <summary>
    /// Carries where an image or text label was inserted: above or below, at which index and
    /// indent, plus a guid and a settable Key.
    /// </summary>
    public class ObjectAddedEventArgs : EventArgs
    {
        private bool _isAbove;
        private int _index;
        private object _object;
        private double _tabIndent;
        private bool _isImage;
        private string _key;
        private string _guid;

        /// <summary>
        /// Shared by both public constructors; Key always starts as an empty string.
        /// </summary>
        private ObjectAddedEventArgs(bool isAbove, int index, double tabIndent, string guid)
        {
            _guid = guid;
            _key = "";
            _tabIndent = tabIndent;
            _isAbove = isAbove;
            _index = index;
        }

        public ObjectAddedEventArgs(bool isAbove, int index, double tabIndent, System.Windows.Controls.Image image, string guid)
            : this(isAbove, index, tabIndent, guid)
        {
            // The image constructor sets ObjectIsImage true, and the TextLabel constructor sets it
            // false.
            _isImage = true;
            _object = image;
        }

        public ObjectAddedEventArgs(bool isAbove, int index, double tabIndent, TextLabel textBlock, string guid)
            : this(isAbove, index, tabIndent, guid)
        {
            _isImage = false;
            _object = textBlock;
        }

        public bool IsAbove
        {
            get { return _isAbove; }
        }

        public int Index
        {
            get { return _index; }
        }

        /// <summary>
        /// Holds the Image when ObjectIsImage is true and the TextLabel otherwise, so consumers
        /// check that flag before casting.
        /// </summary>
        public object Object
        {
            get { return _object; }
        }

        public bool ObjectIsImage
        {
            get { return _isImage; }
        }

        public double TabIndent
        {
            get { return _tabIndent; }
        }

        public string GUID
        {
            get { return _guid; }
        }

        /// <summary>
        /// The only mutable property, so a handler can assign a Key that later readers of these
        /// args will see.
        /// </summary>
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }
    }

    #endregion
}
