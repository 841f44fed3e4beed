/*
 * Hosts a workflow process in a WPF grid that serves as the root designer view. It shows one tab
 * per process view, each holding that view's designer inside a scaled container and a scroll
 * viewer, and it passes toolbox, command, key, scroll and zoom calls to the designer of the
 * current view. Initialize must run first, because it wires the caption label, tab selection,
 * component-added and process events, and the size handler. Tabs and designers appear as views are
 * added through the change service, and selecting a tab sets the process's current view and
 * rebuilds the properties toolbar. The parent window handle, stored statically, feeds DPI
 * detection that shrinks explicit Width and Height values, and Dispose unhooks the handlers
 * attached here.
 */
namespace SourceCode.Workflow.VisualDesigners
{
    #region Using Directives
    using System;
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    using SourceCode.Framework;
    using SourceCode.Framework.Design;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Authoring.Design;
    using SourceCode.Workflow.Design;
    using SourceCode.Workflow.DesignerFramework;
    using SourceCode.Workflow.VisualDesigners.Controls;
    using SourceCode.Workflow.WizardFramework.Controls;

    using Debug = System.Diagnostics.Debug;
    using Image = System.Windows.Controls.Image;
    using Point = System.Windows.Point;
    using Process = SourceCode.Workflow.Authoring.Process;
    using PropertyChangedEventArgs = SourceCode.Framework.PropertyChangedEventArgs;
    #endregion
    
    public partial class KPREditor : System.Windows.Controls.Grid, IServiceProvider, IDesignerHostView, IToolboxUser, System.ComponentModel.Design.IDesigner, IDisposable, IRootDesigner, ICommandHandler, IDesignerFilter
    {
        #region Privates
        /// <summary>
        /// Static, so every editor instance shares one parent handle. SetParentHandle overwrites
        /// it, the constructor and Dispose reset it to zero for all instances, and
        /// ParentWindowHandle exposes it without an instance.
        /// </summary>
        private static IntPtr _parentHandle;
        /// <summary>
        /// Each scroll viewer created in icgs_ComponentAdded is recorded here so Dispose can detach
        /// content_ScrollChanged from it.
        /// </summary>
        private List<ScrollViewer> _scrollers;
        /// <summary>
        /// Zoom as a percentage, where 100 means no scaling. UpdateZoom divides it by 100 to get
        /// the scale factor, so 150 becomes a ScaleTransform of 1.5 on each axis.
        /// </summary>
        private double _currentZoomLevel = 100.0;
        private Process _process;
        private IServiceProvider _serviceProvider;
        /// <summary>
        /// Designer of the current view. Toolbox, command, key and scroll calls go to it, and most
        /// of them do nothing while it is null.
        /// </summary>
        private BaseDesigner _currentViewDesigner;

        /// <summary>
        /// Filled lazily by the Designers property. UpdateZoom and Dispose read this field
        /// directly, so they only see designers that have already been collected.
        /// </summary>
        private System.Collections.Generic.List<BaseDesigner> _designers;

        private TextLabel _processCaption;
        private TextLabel _processDescription;
        /// <summary>
        /// Device value read in SetParentHandle. It stays 0 when no handle was set or the read
        /// failed, and at 0 Width_Changed and Height_Changed change nothing.
        /// </summary>
        private int _dpi = 0;
        /// <summary>
        /// Verbs registered through CreateVerb collect here so ClearMenuItems can later remove them
        /// from the menu command service.
        /// </summary>
        private ArrayList _removeCommandList = new ArrayList();

        //DPI Percentages supportes. Does not support 96 DPI (100% Scale Factor), which is SD mode, we only support HD.
        private const int DPIPercentage125 = 120; //HD Mode
        /// <summary>
        /// _dpi is compared with these two values only; any other reading leaves sizes unchanged.
        /// </summary>
        private const int DPIPercentage150 = 144; //HD+ Mode

        //Scale Factor when Changing DPI
        private const double DPIScaleFactor125 = .20; //HD Mode
        /// <summary>
        /// Fraction taken off an explicit size: at 120 a Width of 1000 becomes 800, and at 144 it
        /// becomes 660.
        /// </summary>
        private const double DPIScaleFactor150 = .34; //HD+ Mode

        #region Monitor Width And Height Changed
        private EventHandler _widthChanged = null;
        private EventHandler _heightChanged = null;
        /// <summary>
        /// Re-entry guards. The size handlers assign Width or Height themselves, which raises the
        /// same value-changed notification again; these flags make that nested call return instead
        /// of shrinking the size a second time.
        /// </summary>
        private bool _skipWidthAdjustment = false;
        private bool _skipHeightAdjustment = false;
        #endregion

        #region IDisposable
        /// <summary>
        /// Set after the first Dispose or finalization so that Dispose runs its cleanup only once.
        /// </summary>
        private bool _isDisposed;
        #endregion
        #endregion

        #region Events

        /// <summary>
        /// Raised at the end of UpdateZoom, after every collected designer was rescaled, carrying
        /// the new zoom percentage.
        /// </summary>
        public event ZoomedHandler Zoomed;

        public delegate void ZoomedHandler(object sender, ZoomArgs e);

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the static layout and subscribes to value changes of this grid's Width and Height
        /// dependency properties. The handlers are kept in fields so Dispose can remove exactly
        /// these subscriptions.
        /// </summary>
        public KPREditor()
        {
            InitializeComponent();
            _parentHandle = IntPtr.Zero;
            Focusable = true;

            _scrollers = new List<ScrollViewer>();

            PropertiesToolBar.Background = System.Windows.Media.Brushes.Transparent;
            PropertiesToolBar.BorderBrush = System.Windows.Media.Brushes.Transparent;

            DependencyPropertyDescriptor widthProperty = DependencyPropertyDescriptor.FromProperty(WidthProperty, typeof(KPREditor));
            if (widthProperty != null)
            {
                _widthChanged = new EventHandler(Width_Changed);
                widthProperty.AddValueChanged(this, _widthChanged);
            }

            DependencyPropertyDescriptor heightProperty = DependencyPropertyDescriptor.FromProperty(HeightProperty, typeof(KPREditor));
            if (heightProperty != null)
            {
                _heightChanged = new EventHandler(Height_Changed);
                heightProperty.AddValueChanged(this, _heightChanged);
            }
        }

        /// <summary>
        /// Scales an explicitly set Width down for the detected DPI and leaves an Auto width (NaN)
        /// alone. The assignment inside raises this handler again, so the skip flag is set around
        /// it; without the flag the width would keep shrinking.
        /// </summary>
        private void Width_Changed(object sender, EventArgs args)
        {
            if (_skipWidthAdjustment || double.IsNaN(this.Width))
                return;

            _skipWidthAdjustment = true;
            if (_dpi == DPIPercentage125)
            {
                Width = Width - (Width * DPIScaleFactor125);
            }
            else if (_dpi == DPIPercentage150)
            {
                Width = Width - (Width * DPIScaleFactor150);
            }
            _skipWidthAdjustment = false;
        }

        /// <summary>
        /// Same rule as Width_Changed, applied to Height: at 144 a Height of 500 becomes 330.
        /// </summary>
        private void Height_Changed(object sender, EventArgs args)
        {
            if (_skipHeightAdjustment || double.IsNaN(this.Height))
                return;

            _skipHeightAdjustment = true;
            if (_dpi == DPIPercentage125)
            {
                Height = Height - (Height * DPIScaleFactor125);
            }
            else if (_dpi == DPIPercentage150)
            {
                Height = Height - (Height * DPIScaleFactor150);
            }
            _skipHeightAdjustment = false;
        }
        #endregion

        /// <summary>
        /// The editor itself is returned as the view, whatever technology is requested.
        /// </summary>
        public object GetView(ViewTechnology technology)
        {
            return this;
        }

        public void DoDefaultAction()
        {

        }

        /// <summary>
        /// Does nothing unless the component is a Process. Builds the bold caption label in the
        /// header and a description label that is not placed in any panel. It then subscribes to
        /// tab selection, the change service's ComponentAdded, and the process's view and property
        /// changes. It throws InvalidOperationException when the process offers no
        /// IComponentChangeService, and by then the labels and the tab handler are already
        /// attached.
        /// </summary>
        public void Initialize(IComponent component)
        {
            if (component != null && component is Process)
            {
                this._process = (Process)component;
                Focusable = true;

                _processCaption = new TextLabel(_process.Name);
                _processCaption.Margin = new Thickness(10, 0, 0, 0);
                _processCaption.EditorFontSize = 13;
                _processCaption.EditorFontWeight = System.Windows.FontWeights.Bold;
                _processCaption.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                _processCaption.SetBackground(System.Windows.Media.Colors.Transparent);
                _processCaption.Cursor = System.Windows.Input.Cursors.Arrow;
                _processCaption.TextChanged += new EventHandler(_processCaption_TextChanged);
                grdHeader.Children.Add(_processCaption);

                _processDescription = new TextLabel(_process.Description);
                _processDescription.TextChanged += new EventHandler(_processDescription_TextChanged);

                ViewsPresenter.SelectionChanged += new SelectionChangedEventHandler(ViewsPresenter_SelectionChanged);

                IComponentChangeService cs = _process.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
                if (cs == null)
                {
                    throw new InvalidOperationException(string.Format(SourceCode.Workflow.VisualDesigners.Resources.MissingServiceException, typeof(IComponentChangeService).FullName));
                }
                cs.ComponentAdded += new ComponentEventHandler(icgs_ComponentAdded);

                _process.CurrentViewChanged += new EventHandler(_process_CurrentViewChanged);
                _process.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(_process_PropertyChanged);

                // Kept from the component's site; GetService does not use it and forwards to the
                // process instead.
                _serviceProvider = component.Site;

                // SizeChanged is only wired for a Process component, so document designers get
                // container sizes only after Initialize has run.
                SizeChanged += new SizeChangedEventHandler(KPREditor_SizeChanged);
            }
        }

        /// <summary>
        /// Returns a new empty collection on each read, so no verbs are offered through this
        /// property.
        /// </summary>
        public DesignerVerbCollection Verbs
        {
            get
            {
                return new DesignerVerbCollection();
            }
        }

        #region IDisposable

        /// <summary>
        /// The finalizer passes false, so only the trailing field resets run. Unhooking events and
        /// disposing child objects happen only through Dispose.
        /// </summary>
        ~KPREditor()
        {
            Dispose(false);
            _isDisposed = true;


        }

        /// <summary>
        /// Calls after the first return at once. GC.SuppressFinalize keeps the finalizer from
        /// running the cleanup a second time.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// With disposing true it detaches the handlers added by the constructor, Initialize,
        /// icgs_ComponentAdded and the toolbar code, disposes the designers and labels, and drops
        /// references to the named layout parts. Removing a handler through a newly created
        /// delegate works because delegates compare equal when their target and method match. The
        /// fields after the block are cleared on both paths, including the static parent handle,
        /// which affects every instance.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_widthChanged != null)
                {
                    DependencyPropertyDescriptor widthProperty = DependencyPropertyDescriptor.FromProperty(WidthProperty, typeof(KPREditor));
                    if (widthProperty != null)
                    {
                        widthProperty.RemoveValueChanged(this, _widthChanged);
                    }
                }

                if (_heightChanged != null)
                {
                    DependencyPropertyDescriptor heightProperty = DependencyPropertyDescriptor.FromProperty(HeightProperty, typeof(KPREditor));
                    if (heightProperty != null)
                    {
                        heightProperty.RemoveValueChanged(this, _heightChanged);
                    }
                }

                if (_designers != null)
                {
                    foreach (BaseDesigner d in _designers)
                    {
                        d.Dispose();
                    }
                    _designers.Clear();
                }

                if (PropertiesToolBar != null)
                {
                    // Every toolbar item is visited. Removing a click handler that was never
                    // attached to an item does nothing.
                    foreach (Object o in PropertiesToolBar.Items)
                    {
                        if (o is K2RibbonItem)
                        {
                            ((K2RibbonItem)o).Click -= new RoutedEventHandler(documentViewItem_Click);
                        }
                    }

                    PropertiesToolBar.Items.Clear();
                }

                if (_scrollers != null)
                {
                    foreach (ScrollViewer viewer in _scrollers)
                    {
                        viewer.ScrollChanged -= new ScrollChangedEventHandler(content_ScrollChanged);
                    }
                    _scrollers.Clear();
                }

                if (_process != null)
                {
                    _process.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(_process_PropertyChanged);
                    _process.CurrentViewChanged -= new EventHandler(_process_CurrentViewChanged);

                    IComponentChangeService cs = _process.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
                    if ((cs != null))
                    {
                        cs.ComponentAdded -= new ComponentEventHandler(icgs_ComponentAdded);
                        cs = null;
                    }
                }

                if (ViewsPresenter != null)
                {
                    ViewsPresenter.SelectionChanged -= new SelectionChangedEventHandler(ViewsPresenter_SelectionChanged);
                }

                SizeChanged -= new SizeChangedEventHandler(KPREditor_SizeChanged);

                if (_processCaption != null)
                {
                    _processCaption.TextChanged -= new EventHandler(_processCaption_TextChanged);
                    _processCaption.Dispose();
                }

                if (_processDescription != null)
                {
                    _processDescription.TextChanged -= new EventHandler(_processDescription_TextChanged);
                    _processDescription.Dispose();
                }

                ViewsPresenter = null;
                _currentViewDesigner = null;
                _processCaption = null;
                _processDescription = null;
                // Clears a reference held in the shared Utilities type, not only in this instance.
                Utilities.ProcessDesigner = null;
                grdExtraContent = null;
                grdHeader = null;
                rdExtraContent = null;
                rdPropertiesToolbar = null;
                PropertiesToolBar = null;
                if (_removeCommandList != null)
                {
                    _removeCommandList.Clear();
                }
                _removeCommandList = null;
            }
            _scrollers = null;
            _designers = null;
            _serviceProvider = null;
            _parentHandle = IntPtr.Zero;
            Zoomed = null;
            _process = null;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion


        #region IServiceProvider Members

        /// <summary>
        /// Forwards every service request to the process, so it needs Initialize to have stored
        /// one.
        /// </summary>
        public object GetService(Type serviceType)
        {
            return _process.GetService(serviceType);
        }

        #endregion



        #region Public Methods

        /// <summary>
        /// Casts the enum value to a percentage. The value is not clamped, and UpdateZoom applies
        /// it at once.
        /// </summary>
        public void ZoomTo(ZoomLevels zoomLevel)
        {
            _currentZoomLevel = (int)zoomLevel;
            UpdateZoom();
        }

        /// <summary>
        /// Any percentage is accepted, without clamping to the 25 to 400 range that ZoomIn and
        /// ZoomOut keep.
        /// </summary>
        public void ZoomTo(double percentage)
        {
            _currentZoomLevel = percentage;
            UpdateZoom();
        }

        /// <summary>
        /// Moves to the next fixed step above the current level: 25, 50, 75, 100, 150, 200, 300,
        /// 400. An in-between level such as 110 goes to 150, and at 400 or more it stays at 400.
        /// </summary>
        public void ZoomIn()
        {
            if (_currentZoomLevel < 25)
                _currentZoomLevel = 25;
            else if (_currentZoomLevel < 50)
                _currentZoomLevel = 50;
            else if (_currentZoomLevel < 75)
                _currentZoomLevel = 75;
            else if (_currentZoomLevel < 100)
                _currentZoomLevel = 100;
            else if (_currentZoomLevel < 150)
                _currentZoomLevel = 150;
            else if (_currentZoomLevel < 200)
                _currentZoomLevel = 200;
            else if (_currentZoomLevel < 300)
                _currentZoomLevel = 300;
            else
                _currentZoomLevel = 400;

            UpdateZoom();
        }

        /// <summary>
        /// Mirror of ZoomIn. 110 becomes 100, 400 becomes 300, a level above 400 set through ZoomTo
        /// drops to 400, and anything at or below 50 becomes 25.
        /// </summary>
        public void ZoomOut()
        {
            if (_currentZoomLevel > 400)
                _currentZoomLevel = 400;
            else if (_currentZoomLevel > 300)
                _currentZoomLevel = 300;
            else if (_currentZoomLevel > 200)
                _currentZoomLevel = 200;
            else if (_currentZoomLevel > 150)
                _currentZoomLevel = 150;
            else if (_currentZoomLevel > 100)
                _currentZoomLevel = 100;
            else if (_currentZoomLevel > 75)
                _currentZoomLevel = 75;
            else if (_currentZoomLevel > 50)
                _currentZoomLevel = 50;
            else
                _currentZoomLevel = 25;

            UpdateZoom();
        }

        /// <summary>
        /// Sets the height of the extra content row in device-independent units.
        /// ViewsPresenter_SelectionChanged passes 24 for document designers that show their
        /// checkbox.
        /// </summary>
        public void ShowExtraContent(double height)
        {
            rdExtraContent.Height = new GridLength(height);
        }

        public void HideExtraContent()
        {
            rdExtraContent.Height = new GridLength(0);
        }

        /// <summary>
        /// The properties toolbar row is either 0 or a fixed 30 high.
        /// </summary>
        public void HidePropertiesToolbar()
        {
            rdPropertiesToolbar.Height = new GridLength(0);
        }

        public void ShowPropertiesToolbar()
        {
            rdPropertiesToolbar.Height = new GridLength(30);
        }

        /// <summary>
        /// Collapses only the items that are TabItem objects; any other item is left as it is.
        /// </summary>
        public void HideViewPresenter()
        {
            foreach (object tabItem in ViewsPresenter.Items)
            {
                if (tabItem is TabItem)
                {
                    (tabItem as TabItem).Visibility = Visibility.Collapsed;
                }
            }
        }

        public void ShowViewPresenter()
        {
            foreach (object tabItem in ViewsPresenter.Items)
            {
                if (tabItem is TabItem)
                {
                    (tabItem as TabItem).Visibility = Visibility.Visible;
                }
            }
        }

        #endregion

        #region IToolboxUser Members

        /// <summary>
        /// Without a current designer, no tool is supported and picked tools are ignored.
        /// </summary>
        bool IToolboxUser.GetToolSupported(ToolboxItem tool)
        {
            if (_currentViewDesigner == null)
                return false;

            return _currentViewDesigner.GetToolSupported(tool);
        }

        void IToolboxUser.ToolPicked(ToolboxItem tool)
        {
            if (_currentViewDesigner == null)
                return;

            _currentViewDesigner.ToolPicked(tool);
        }

        #endregion

        #region ICommandHandler Members

        /// <summary>
        /// e.Handled reports whether the current view accepted the command. It stays unchanged when
        /// there is no designer or no view.
        /// </summary>
        void SourceCode.Framework.ICommandHandler.ExecuteCommand(DesignerCommandId commandId, ExecuteCommandEventArgs e)
        {
            if (_currentViewDesigner == null)
                return;

            if (_currentViewDesigner != null && _currentViewDesigner.View != null)
            {
                e.Handled = _currentViewDesigner.View.ExecuteCommand(commandId);
            }
        }

        /// <summary>
        /// Copies the host container's components into a new array. When there is no designer host,
        /// an empty array is returned.
        /// </summary>
        object[] SourceCode.Framework.IDesignerHostView.GetObjectsAvailableForSelection()
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;

            if (host != null)
            {
                ArrayList list = new System.Collections.ArrayList(host.Container.Components);
                try
                {
                    return list.ToArray();
                }
                finally
                {
                    list.Clear();
                    list = null;
                }
            }
            else
                return new object[0];
        }

        /// <summary>
        /// NotSupported is returned until a designer with a view is current.
        /// </summary>
        SourceCode.Framework.QueryCommandResult SourceCode.Framework.ICommandHandler.QueryCommandStatus(DesignerCommandId commandId)
        {
            if (_currentViewDesigner != null && _currentViewDesigner.View != null)
            {
                return _currentViewDesigner.View.QueryCommandStatus(commandId);
            }

            return SourceCode.Framework.QueryCommandResult.NotSupported;
        }

        /// <summary>
        /// Selection requests are accepted without changing anything here.
        /// </summary>
        bool IDesignerHostView.SelectObjects(object[] selectedObjects)
        {
            return true;
        }

        void SourceCode.Framework.IDesignerHostView.SelectedToolboxItemChanged(ToolboxItem item)
        {
            if (_currentViewDesigner == null)
            {
                return;
            }

            _currentViewDesigner.SelectedToolChanged(item);
        }

        /// <summary>
        /// Stores the handle for this and every other instance, then reads the window's device
        /// capability into _dpi. Any failure in the native calls is ignored and keeps the previous
        /// _dpi, so sizes may stay unscaled.
        /// </summary>
        void IDesignerHostView.SetParentHandle(IntPtr parentHandle)
        {
            _parentHandle = parentHandle;

            try
            {
                IntPtr hDC = Utilities.GetWindowDC(parentHandle);
                _dpi = Utilities.GetDeviceCaps(hDC, 88);
            }
            catch
            {
            }
        }
        #endregion

        /// <summary>
        /// Scrolls the parent scroll viewer by 10 units while the mouse is near an edge: within 10
        /// of the left or top, or within 30 of the right or bottom. With a parent 500 wide, a mouse
        /// X of 475 is past 470 and scrolls right by 10. Width and Height are the explicitly set
        /// values; when they are unset they are NaN, and those comparisons are then false.
        /// Exceptions are shown through Utilities.DisplayError.
        /// </summary>
        internal void CheckScroll()
        {
            try
            {
                Point p = Mouse.GetPosition(this.Parent as ScrollViewer);

                if (p.X <= 10)
                    (this.Parent as ScrollViewer).ScrollToHorizontalOffset((this.Parent as ScrollViewer).HorizontalOffset - 10);

                if (p.X >= (this.Parent as ScrollViewer).Width - 30)
                    (this.Parent as ScrollViewer).ScrollToHorizontalOffset((this.Parent as ScrollViewer).HorizontalOffset + 10);

                if (p.Y <= 10)
                    (this.Parent as ScrollViewer).ScrollToVerticalOffset((this.Parent as ScrollViewer).VerticalOffset - 10);

                if (p.Y >= (this.Parent as ScrollViewer).Height - 30)
                    (this.Parent as ScrollViewer).ScrollToVerticalOffset((this.Parent as ScrollViewer).VerticalOffset + 10);
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
        }

        /// <summary>
        /// Returns the top-left corner of the parent window's rectangle in the pixel coordinates
        /// the native call reports.
        /// </summary>
        internal System.Windows.Point GetWindowLocation()
        {
            RECT rect = new RECT();
            NativeMethods.GetWindowRect(_parentHandle, ref rect);

            Point p = new Point((double)rect.Left, (double)rect.Top);

            return p;
        }

        /// <summary>
        /// Exposed so other designer code can add to the list that ClearMenuItems works through, or
        /// replace it.
        /// </summary>
        internal ArrayList RemoveCommandList
        {
            get { return _removeCommandList; }
            set { _removeCommandList = value; }
        }

        /// <summary>
        /// Removes each collected verb from the menu command service, first setting its GroupId to
        /// 0, then empties the list. The list is cleared even when the service is missing. Any
        /// exception is swallowed, and the list may then stay partly filled.
        /// </summary>
        internal void ClearMenuItems()
        {
            try
            {
                IMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as IMenuCommandService;

                if (mcs != null)
                {
                    foreach (WorkflowDesignerVerb menuCommand in _removeCommandList)
                    {
                        menuCommand.GroupId = 0;
                        mcs.RemoveCommand(menuCommand);
                    }
                }

                _removeCommandList.Clear();
            }
            catch
            { 
            }
        }

        /// <summary>
        /// Ctrl plus the mouse wheel zooms by one step: wheel up zooms in and wheel down zooms out,
        /// stopping at the limits from IsCompletelyZoomedIn and IsCompletelyZoomedOut. The event is
        /// marked handled only while Ctrl is down, so plain wheel scrolling still reaches the
        /// scroll viewer.
        /// </summary>
        internal void DoMouseWheelEvent(System.Windows.Input.MouseWheelEventArgs e)
        {
            //mouse wheel zoom
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Delta > 0)
                {
                    if (!IsCompletelyZoomedIn)
                    {
                        ZoomIn();
                    }
                }
                else
                {
                    if (!IsCompletelyZoomedOut)
                    {
                        ZoomOut();
                    }
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Works in three passes so each designer sees the whole change. First OnBeforeZoom runs on
        /// all designers, then each container gets a new ScaleTransform of _currentZoomLevel/100
        /// followed by its OnZoomed, then OnAfterZoom runs on all, and finally Zoomed is raised.
        /// Only designers already in _designers are touched.
        /// </summary>
        private void UpdateZoom()
        {
            foreach (BaseDesigner d in _designers)
            {
                d.OnBeforeZoom();
            }

            foreach (BaseDesigner d in _designers)
            {
                if (d.KPRContainer != null)
                {
                    // The cast expects the container's current transform to be a ScaleTransform,
                    // which icgs_ComponentAdded sets when it builds each container.
                    d.KPRContainer.LayoutTransform = new ScaleTransform((d.KPRContainer.LayoutTransform as ScaleTransform).ScaleX, (d.KPRContainer.LayoutTransform as ScaleTransform).ScaleY);
                    d.KPRContainer.LayoutTransform = new ScaleTransform(_currentZoomLevel / 100, _currentZoomLevel / 100);

                    d.KPRContainer.OnZoomed(this._currentZoomLevel);
                }
            }

            foreach (BaseDesigner d in _designers)
            {
                d.OnAfterZoom(this._currentZoomLevel);
            }

            if (Zoomed != null)
                Zoomed(this, new ZoomArgs(this._currentZoomLevel));
        }

        /// <summary>
        /// Records the verb for later removal by ClearMenuItems and sets its enabled state. The
        /// same verb object is returned.
        /// </summary>
        private WorkflowDesignerVerb CreateVerb(WorkflowDesignerVerb verb, ArrayList removeList, bool isEnabled)
        {
            removeList.Add(verb);

            verb.Enabled = isEnabled;
            return verb;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            // Key events are forwarded to the active view's designer, once one has been chosen.
            if (_currentViewDesigner != null)
                _currentViewDesigner.ForwardedPreviewKeyDown(e);
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);
            // Key releases go to the current designer under the same rule as key presses.
            if (_currentViewDesigner != null)
                _currentViewDesigner.ForwardedPreviewKeyUp(e);
        }

        #region Public Properties

        public double ZoomValue
        {
            get { return _currentZoomLevel; }
        }

        public bool IsCompletelyZoomedIn
        {
            get
            {
                // 400 is the top step of ZoomIn.
                return _currentZoomLevel >= 400;
            }
        }

        public bool IsCompletelyZoomedOut
        {
            get
            {
                // The lower limit is 25. While a document designer is current, 100 also counts as
                // fully zoomed out, so the Ctrl-wheel path never zooms such a view below 100.
                return (_currentZoomLevel <= 25 || (_currentViewDesigner is DocumentDesigner && _currentZoomLevel == 100));
            }
        }

        public bool IsOnActualZoomLevel
        {
            get
            {
                return _currentZoomLevel == 100;
            }
        }

        public Process Process
        {
            get
            {
                return this._process;
            }
        }

        public IComponent Component
        {
            get
            {
                return this._process;
            }
        }

        internal IntPtr ParentHandle
        {
            get
            {
                return _parentHandle;
            }
        }

        /// <summary>
        /// Gets the current parent window handle.
        /// </summary>
        public static IntPtr ParentWindowHandle
        {
            get
            {
                return _parentHandle;
            }
        }

        public ViewTechnology[] SupportedTechnologies
        {
            get
            {
                return new ViewTechnology[] { ViewTechnology.Default, ViewTechnology.WindowsForms };
            }
        }

        internal TabControl TabControl
        {
            get
            {
                return ViewsPresenter;
            }
        }

        internal List<BaseDesigner> Designers
        {
            get
            {
                // Each read rescans the process views, asks the designer host for the designer of
                // every sited view, and appends the BaseDesigner instances not yet in the list.
                // Existing entries are kept and never removed. It relies on a designer host being
                // available.
                if (_designers == null)
                    _designers = new List<BaseDesigner>();

                IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;

                foreach (View v in _process.Views)
                {
                    if (v.Site != null)
                    {
                        BaseDesigner baseDesigner = host.GetDesigner(v) as BaseDesigner;
                        if (baseDesigner != null && !_designers.Contains(baseDesigner))
                        {
                            _designers.Add(baseDesigner);
                        }
                    }
                }
                return _designers;
            }
        }


        #endregion

        #region Event Handlers
        void _processDescription_TextChanged(object sender, EventArgs e)
        {
            // Pushes the edited description into the process. If the setter throws, the label gets
            // the previous description back and the error is shown.
            string prevCaption = _process.Description;
            try
            {
                _process.Description = _processDescription.Text;
            }
            catch (Exception ex)
            {
                _processDescription.Text = prevCaption;
                Utilities.DisplayError(ex);
            }
        }
        /// <summary>
        /// Handles the process name change event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _processCaption_TextChanged(object sender, EventArgs e)
        {
            // The name is captured before the change so the label can be restored and the undo
            // text can show both the old and the new value.
            string currentName = _process.Name;
            try
            {
                IDesignerHost dh = GetService(typeof(IDesignerHost)) as IDesignerHost;
                if (dh == null)
                {
                    throw new MissingServiceException(typeof(IDesignerHost));
                }

                // The rename runs inside a designer transaction so it can be undone. If the name
                // setter throws, the transaction is cancelled and the exception is passed on to
                // the outer catch.
                using (DesignerTransaction dt = dh.CreateTransaction(
                    string.Format(SourceCode.Workflow.VisualDesigners.Resources.UndoMessage_Rename, currentName, _processCaption.Text)))
                {
                    try
                    {
                        _process.Name = _processCaption.Text;
                        dt.Commit();
                    }
                    catch
                    {
                        dt.Cancel();
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing designer host, restores the old name in the
                // label and shows the message in a modal error box.
                _processCaption.Text = currentName;
                K2MessageBox.ShowMessage(this.ParentHandle, "Process Designer", ex.Message, null, ModalWindowIconTypes.Error, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
            }
        }

        /// <summary>
        /// Selects the tab whose tagged view has the same Guid as the current view, comparing "B"
        /// formatted Guid strings. Nothing is selected when the process has no current view.
        /// </summary>
        void _process_CurrentViewChanged(object sender, EventArgs e)
        {
            foreach (TabItem item in ViewsPresenter.Items)
            {
                if (_process.CurrentView != null)
                {
                    if ((item.Tag as View).Guid.ToString("B") == _process.CurrentView.Guid.ToString("B"))
                    {
                        item.IsSelected = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the labels in step with the model when Name or Description changes outside the
        /// editor. Other properties, and items that are not processes, are ignored.
        /// </summary>
        void _process_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.Item is Process)
            {
                switch (e.PropertyName)
                {
                    case "Name":
                        _processCaption.Text = e.NewValue as string;
                        break;
                    case "Description":
                        _processDescription.Text = e.NewValue as string;
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the tab for a newly added view that has a designer. A view whose Guid already
        /// tags a tab is skipped, so adding the same view again creates no second tab. The tab is
        /// put into the presenter only when the view has an icon.
        /// </summary>
        private void icgs_ComponentAdded(object sender, ComponentEventArgs e)
        {
            try
            {
                if (e.Component is View)
                {
                    View v = e.Component as View;
                    if (v.HasAvailableDesigner)
                    {
                        bool isDesignerAdded = false;
                        foreach (TabItem item in ViewsPresenter.Items)
                        {
                            if (item.Tag is View)
                            {
                                if ((item.Tag as View).Guid.ToString("B") == v.Guid.ToString("B"))
                                    isDesignerAdded = true;
                            }
                        }

                        if (!isDesignerAdded)
                        {
                            ProcessViewTabItem tabItem = new ProcessViewTabItem();

                            if (v.Image != null)
                                if (v.Image.Icon != null)
                                {
                                    Image i = new Image();
                                    i.Stretch = System.Windows.Media.Stretch.None;
                                    i.Width = v.Image.Icon.Width;
                                    i.Height = v.Image.Icon.Height;
                                    i.Source = CommonMethods.CreateBitmapSourceFromBitmap(v.Image.Icon);
                                    tabItem.SetContent(i, v.GetResourceDisplayName());
                                    ViewsPresenter.Items.Add(tabItem);
                                }

                            // Relies on the process having a current view. Any exception in this
                            // method goes to Utilities.DisplayError.
                            if (v.Guid.ToString("B") == _process.CurrentView.Guid.ToString("B"))
                            {
                                ViewsPresenter.SelectedItem = tabItem;
                            }

                            // Only the first designer whose View is this view is wrapped, and the
                            // loop stops after it.
                            foreach (BaseDesigner bDesigner in Designers)
                            {
                                if (bDesigner.View == v)
                                {
                                    KPREditorsContainer editorContainer = new KPREditorsContainer(this);
                                    // An identity ScaleTransform, so UpdateZoom can later read
                                    // ScaleX and ScaleY from it.
                                    editorContainer.LayoutTransform = new ScaleTransform();
                                    editorContainer.Children.Add(bDesigner);
                                    bDesigner.KPRContainer = editorContainer;

                                    ScrollViewer content = new ScrollViewer();
                                    content.BorderThickness = new Thickness(4);
                                    content.Name = "MainScrollViewer";
                                    content.FlowDirection = FlowDirection.LeftToRight;
                                    content.CanContentScroll = true;
                                    content.ScrollChanged += new ScrollChangedEventHandler(content_ScrollChanged);
                                    // Kept so Dispose can unhook the scroll handler.
                                    _scrollers.Add(content);

                                    // Document views get no scrollbars. Other views scroll in both
                                    // directions when their content is larger than the viewer.
                                    if (v is DocumentView)
                                    {
                                        content.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                                        content.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                                    }
                                    else
                                    {
                                        content.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                                        content.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                                    }

                                    content.Background = System.Windows.Media.Brushes.White;

                                    content.Content = editorContainer;
                                    tabItem.Content = content;
                                    // The tag ties the tab to its view; selection, the duplicate
                                    // check and the current-view sync all read it.
                                    tabItem.Tag = v;

                                    // Once a current designer exists, later views do not change
                                    // it. The first view added picks one through
                                    // OnCurrentViewChanged.
                                    if (_currentViewDesigner != null)
                                        break;

                                    OnCurrentViewChanged(this, EventArgs.Empty);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
        }

        /// <summary>
        /// Scroll changes from any tab's viewer are passed only to the current designer.
        /// </summary>
        private void content_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            _currentViewDesigner.OnScrollChanged(e);
        }

        /// <summary>
        /// Bolds the selected tab, then for each known designer sets the process's current view
        /// from that tab's tag and rebuilds the toolbar for the view type. In a process view the
        /// document export item is removed and missing wizard items are added. In a document view
        /// the toolbar is replaced by one export item, and in other views it is cleared. A process
        /// designer also hides the extra row, and a document designer with its checkbox enabled
        /// shows a 24-unit row. Errors are shown, not rethrown.
        /// </summary>
        private void ViewsPresenter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                foreach (TabItem item in ViewsPresenter.Items)
                {
                    item.FontWeight = System.Windows.FontWeights.Normal;
                }

                (ViewsPresenter.SelectedItem as TabItem).FontWeight = System.Windows.FontWeights.Bold;

                foreach (BaseDesigner ed in Designers)
                {
                    if ((ViewsPresenter.SelectedItem as TabItem).Tag != null)
                    {
                        // Runs on every pass of the loop, so the same tagged view is assigned once
                        // per designer.
                        _process.CurrentView = (ViewsPresenter.SelectedItem as TabItem).Tag as WorkflowView;
                        // Only a process designer paired with a process view becomes current here,
                        // and the toolbox is refreshed so its tools match that designer.
                        if (this._process.CurrentView is ProcessView && (ed is ProcessDesigner))
                        {
                            _currentViewDesigner = ed;
                            (GetService(typeof(IToolboxService)) as IToolboxService).Refresh();
                        }
                    }

                    if (Process.CurrentView is ProcessView)
                    {
                        rdExtraContent.Height = new GridLength(0);

                        // Removes at most the first item tagged with a document designer. The cast
                        // expects every toolbar item to be a ribbon item.
                        for (int i = 0; i < PropertiesToolBar.Items.Count; i++)
                        {
                            if ((PropertiesToolBar.Items[i] as K2RibbonItem).Tag is DocumentDesigner)
                            {
                                PropertiesToolBar.Items.RemoveAt(i);
                                break;
                            }
                        }

                        if (_process.WizardDefinition != null)
                        {
                            foreach (PropertyWizardDefinition pWizardDef in _process.WizardDefinition.PropertyWizardDefinitions)
                            {
                                bool match = false;
                                foreach (K2RibbonItem item in PropertiesToolBar.Items)
                                {
                                    // Items are matched by reference to the wizard definition
                                    // stored in their Tag, which stops a definition from being
                                    // added twice across the repeated passes.
                                    if (item.Tag == pWizardDef)
                                    {
                                        match = true;
                                        break;
                                    }
                                }

                                //If the Designer is a process
                                //AND no match has been made
                                if (match == false && this._currentViewDesigner is ProcessDesigner)
                                {
                                    ((_currentViewDesigner as ProcessDesigner)).AddProcessPropertyWizardToToolBar(pWizardDef);
                                }
                            }
                        }
                    }
                    else if (Process.CurrentView is DocumentView)
                    {
                        PropertiesToolBar.Items.Clear();

                        K2RibbonItem item = new K2RibbonItem();
                        // The Tag holds the document designer for this view, found by Guid string,
                        // and documentViewItem_Click exports through it. It is null when no such
                        // designer is in _designers.
                        item.Tag = _designers.Find(delegate(BaseDesigner d) { return d is DocumentDesigner && d.View.Guid.ToString("B") == _process.CurrentView.Guid.ToString("B"); });
                        item.Header = DocumentDesignerResources.ExportToRtf;
                        item.Click += new RoutedEventHandler(documentViewItem_Click);
                        PropertiesToolBar.Items.Add(item);
                    }
                    else
                    {
                        rdExtraContent.Height = new GridLength(0);
                        PropertiesToolBar.Items.Clear();
                    }

                    // This block runs once for each designer in the loop, so with several
                    // designers the toolbar and the extra row may change more than once per
                    // selection.
                    if (ed is ProcessDesigner)
                    {
                        HideExtraContent();

                        if (_process.WizardDefinition != null)
                            if (_process.WizardDefinition.PropertyWizardDefinitions != null)
                        {
                            foreach (PropertyWizardDefinition pWizardDef in _process.WizardDefinition.PropertyWizardDefinitions)
                            {
                                bool match = false;

                                foreach (K2RibbonItem item in PropertiesToolBar.Items)
                                {
                                    if (item.Tag == pWizardDef)
                                    {
                                        match = true;
                                        break;
                                    }
                                }

                                if (match == false)
                                {
                                    (ed as ProcessDesigner).AddProcessPropertyWizardToToolBar(pWizardDef, PropertiesToolBar);
                                }
                            }
                        }
                    }
                    else if (Process.CurrentView is DocumentView && ed is DocumentDesigner && (ed as DocumentDesigner).ShowDocumentEnabledCheckBox)
                    {
                        ShowExtraContent(24);
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
        }

        /// <summary>
        /// Exports the designer stored in the clicked item's Tag to RTF.
        /// </summary>
        private void documentViewItem_Click(object sender, RoutedEventArgs e)
        {
            K2RibbonItem item = sender as K2RibbonItem;
            if (item.Tag != null && item.Tag is BaseDesigner)
            {
                ((item.Tag as BaseDesigner) as DocumentDesigner).SaveToRTF();
            } 
        }

        /// <summary>
        /// Makes the designer whose view Guid matches the current view current and refreshes the
        /// toolbox. When no view is current, it first falls back to the process's first view;
        /// _isCheckingCurrentView makes a nested call during that assignment return early instead
        /// of assigning again. Errors, including an empty view list, are shown through
        /// Utilities.DisplayError.
        /// </summary>
        public void OnCurrentViewChanged(object sender, EventArgs e)
        {
            try
            {
                if (_process.CurrentView == null)
                {
                    if (!_isCheckingCurrentView)
                    {
                        _isCheckingCurrentView = true;
                        _process.CurrentView = _process.Views[0];
                        _isCheckingCurrentView = false;
                    }
                    else
                    {
                        return;
                    }
                }

                foreach (BaseDesigner ed in Designers)
                {
                    if (ed.View.Guid.ToString("B") == _process.CurrentView.Guid.ToString("B"))
                    {
                        _currentViewDesigner = ed;
                        (_process.GetService(typeof(IToolboxService)) as IToolboxService).Refresh();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
        }

        /// <summary>
        /// Re-entry flag for OnCurrentViewChanged, set while it assigns the default view.
        /// </summary>
        private bool _isCheckingCurrentView = false;

        /// <summary>
        /// Gives each document-view designer the editor's new size, adding 20 to the width and
        /// taking 30 off the height: 800 by 600 arrives as 820 by 570. Designers of other views are
        /// not told. It makes sure _designers exists but does not fill it.
        /// </summary>
        private void KPREditor_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {

                if (_designers == null)
                    _designers = new List<BaseDesigner>();

                foreach (BaseDesigner ed in _designers)
                {
                    if (ed.View is DocumentView)
                    {
                        ed.OnContainerSizeChanged(e.NewSize.Width + 20, e.NewSize.Height - 30);
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
                        
        }

        #endregion

        #region IDesignerFilter Members

        void IDesignerFilter.PostFilterAttributes(IDictionary attributes)
        {            
        }

        void IDesignerFilter.PostFilterEvents(IDictionary events)
        {
            // If the FilterProperties app setting exists, with any value, events are left
            // untouched; otherwise every event is hidden.
            if (System.Configuration.ConfigurationManager.AppSettings["FilterProperties"] != null)
                return;

            events.Clear();
        }

        /// <summary>
        /// Unless FilterProperties is set, every property except Name, Metadata and Description is
        /// removed, with keys compared without regard to case. The keys are collected first and
        /// removed afterwards because the dictionary cannot be changed while it is being
        /// enumerated.
        /// </summary>
        void IDesignerFilter.PostFilterProperties(IDictionary properties)
        {
            if (System.Configuration.ConfigurationManager.AppSettings["FilterProperties"] != null)
                return;

            List<string> removedReferences = new List<string>();
            foreach (DictionaryEntry entry in properties)
            {
                if (string.Compare((string)entry.Key, "Name", StringComparison.CurrentCultureIgnoreCase)
                    != 0 && string.Compare((string)entry.Key, "Metadata", StringComparison.CurrentCultureIgnoreCase)
                    != 0 && string.Compare((string)entry.Key, "Description", StringComparison.CurrentCultureIgnoreCase) != 0)
                {
                    removedReferences.Add((string)entry.Key);
                }
            }

            foreach (string s in removedReferences)
            {
                properties.Remove(s);
            }
        }

        void IDesignerFilter.PreFilterAttributes(IDictionary attributes)
        {
        }

        void IDesignerFilter.PreFilterEvents(IDictionary events)
        {

        }

        void IDesignerFilter.PreFilterProperties(IDictionary properties)
        {

        }
        #endregion
    }
}
