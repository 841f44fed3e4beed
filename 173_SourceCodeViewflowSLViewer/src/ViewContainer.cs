/*
 * Hosts a viewer for one running process instance. It fetches a layout document and an instance
 * document from a SOAP web service, turns them into Activity and Line objects, refreshes their
 * status on a timer, and animates the view's opening and closing. OnApplyTemplate collects the
 * template parts, reads settings from hidden fields on the host HTML page, builds the service
 * client and requests the layout, either from the IPC object or from the page fields. The layout
 * reply builds ActCol and LineCol and then requests the instance XML. Each instance reply updates
 * those same objects. On the first reply it also places the designer view that renders them. The
 * _firstUpdate and _firstLoad flags, together with the delay and pending flags, decide which of
 * these steps run on each reply.
 */
namespace SourceCode.Viewflow.SLViewer
{
    #region using
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Xml.Linq;

    using System.Windows;
    using System.Windows.Browser;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using System.Windows.Controls.DataVisualization.Charting;
    using SourceCode.Viewflow.Controls;
    using System.Linq;
    using System.Threading;
    #endregion


    /// <summary>
    /// A templated control. Its parts come from the default style keyed on this type, so nearly
    /// every member needs OnApplyTemplate to have run first, because that is where the parts, the
    /// timer, the service client and the animations are created.
    /// </summary>
    public class ViewContainer : System.Windows.Controls.Control
    {

        #region Fields (23)
        #region Public Fields (2)
        // Activity Collection
        public System.Windows.Controls.ObjectCollection ActCol = new System.Windows.Controls.ObjectCollection();
        // Line Collection
        public System.Windows.Controls.ObjectCollection LineCol = new System.Windows.Controls.ObjectCollection();
        #endregion Public Fields
        #region Private Fields (9)
        // Layout and Instance XML
        public bool isLatestInstanceXML;
        /// <summary>
        /// Set from each layout reply before the reply is checked for an error. WebView layouts are
        /// read through the Activities and Lines children of the root, while ProcessView layouts
        /// are read through Process/Acts and Process/Lines.
        /// </summary>
        public XDocument _layoutXML;
        /// <summary>
        /// Replaced on every accepted instance reply. Each instance parser reads this document, so
        /// it must be set before ParseInstanceXML is called.
        /// </summary>
        public XDocument _instanceXML;
        /// <summary>
        /// Not read anywhere in this control.
        /// </summary>
        public string _processtype;
        /// <summary>
        /// Server identifier passed unchanged to every service call. On the IPC path it is built as
        /// server name, a colon, then port. On the page path it is taken as-is from the K2Server
        /// hidden field.
        /// </summary>
        public string _server;
        public string _hostServer;
        /// <summary>
        /// Name of the view type sent to the service. It is set together with ViewType from the
        /// same source, so the service and the local parser switch agree.
        /// </summary>
        public string _viewTypeName;
        public uint _hostServerPort;
        /// <summary>
        /// Raised by SubProcess_Click when a designer view or graph view reports a sub-process
        /// click. Subscribers read the clicked IPC object from main.subClick.
        /// </summary>
        public EventHandler SubProcessClicked;
        public EventHandler BreadCrumbClicked;
        /// <summary>
        /// Raised when the storyboard of the "Closed" visual state completes.
        /// WireUpStoryboardEventHandlers hooks that storyboard to closeAnim_Completed.
        /// </summary>
        public EventHandler CloseAnimCompleted;
        /// <summary>
        /// Raised when the storyboard of the "CloseAndDelete" visual state completes, so the owner
        /// can remove this container after the animation has run.
        /// </summary>
        public EventHandler CloseAndDeleteCompleted;
        /// <summary>
        /// Supplies the instance ID, server, port and view type when the control was built with
        /// isIPC set to true.
        /// </summary>
        public SourceCode.Viewflow.Controls.IPC IPCInstance;
        /// <summary>
        /// Icon lookup document loaded in OnApplyTemplate. CreateProcessViewActivityObjets maps
        /// ProcessView event templates to 16-pixel icon files through it.
        /// </summary>
        XDocument iconMap;
        /// <summary>
        /// Starts as a resource string and is replaced by proc.NameAndFolio after every parsed
        /// instance. It is written into the HTML document title by ParseInstanceXML and OpenView.
        /// </summary>
        public string ProcName = SourceCode.Viewflow.SLViewer.Resources.Resource.ViewFlow;
        /// <summary>
        /// Refresh interval in seconds, read from the ViewFlowRefreshTime hidden field. Values of
        /// 15 or less are raised to 15 when the timer is configured.
        /// </summary>
        int _refreshtime;
        /// <summary>
        /// Process instance ID sent with every layout, instance and default-view-type request.
        /// </summary>
        public int _procInstID;
        /// <summary>
        /// Chooses where OnApplyTemplate takes the request parameters from: true means IPCInstance,
        /// false means the hidden fields of the HTML page.
        /// </summary>
        bool isIPC;

        // Web Service Parameters
        public string _webservice = string.Empty;
        /// <summary>
        /// Base address for every image URL. "images/" is appended to it directly with no
        /// separator, so the value has to end with a slash for the icon paths to form.
        /// </summary>
        public string _websiteURL = string.Empty;

        // Web Service
        SourceCode.Viewflow.SLViewer.VFService.WSViewFlowSoapClient _webServiceSoapClient;

        // Auto Refresh Timer
        DispatcherTimer _myDispatcherTimer;

        // Controls the loading of the views
        bool _firstLoad = true;
        /// <summary>
        /// True until the first instance document has been parsed. While true, the update methods
        /// resolve IDs, link lines to their activities and attach events. These steps run once, not
        /// on every refresh.
        /// </summary>
        bool _firstUpdate = true;
        /// <summary>
        /// Built in OnApplyTemplate from the scheme of the service address and then handed to the
        /// SOAP client.
        /// </summary>
        System.ServiceModel.Channels.Binding binding;
        EndpointAddress address;

        // Process Instance
        public SourceCode.Viewflow.Controls.Process proc = new SourceCode.Viewflow.Controls.Process();

        // App Reference
        public MainPage main = Application.Current.RootVisual as MainPage;
        #endregion Private Fields
        #endregion Fields

        #region Constructors (2)

        /// <summary>
        /// Parameterless constructor, used when the view gets its details from the page fields
        /// instead of an IPC object.
        /// </summary>
        public ViewContainer()
        {
            // Makes the framework apply the default style keyed on ViewContainer, which supplies
            // the template whose named parts OnApplyTemplate looks up.
            this.DefaultStyleKey = typeof(ViewContainer);
            // Created here, before any template exists, so the owner can fill in breadcrumb
            // entries before OnApplyTemplate copies them into the breadcrumb control.
            this.Breadcrumbs = new Dictionary<int, string>();
        }

        /// <summary>
        /// Constructor for a view opened from another process instance. The IPC object is only
        /// stored here; it is read later in OnApplyTemplate.
        /// </summary>
        public ViewContainer(SourceCode.Viewflow.Controls.IPC IPCOb, bool isIPC)
            : this()
        {
            // When isIPC is false, IPCInstance is stored but OnApplyTemplate never reads it.
            this.isIPC = isIPC;
            this.IPCInstance = IPCOb;
        }
        #endregion Constructors
        /// <summary>
        /// Initializes the storyboard animations
        /// </summary>
        private void InitializeAnimations()
        {
            // Builds two storyboards. Each animates a pair of CompositeTransform properties on
            // ContentRoot through two keyframes. The first keyframe, at 500 ms, goes to a target
            // value that callers set later. The second, at 1000 ms, returns to the resting value.
            sizeAnimation = new Storyboard();
            DoubleAnimationUsingKeyFrames widthAnimation = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTarget(widthAnimation, this.ContentRoot);
            // This property path only resolves if ContentRoot's RenderTransform is a
            // CompositeTransform. That transform comes from the template, not from this code.
            Storyboard.SetTargetProperty(widthAnimation, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.ScaleX)"));

            this.sizeAnimationWidthKeyFrame = new SplineDoubleKeyFrame();
            // Every one of the eight keyframes uses this same spline, so the move out and the move
            // back follow the same curve.
            this.sizeAnimationWidthKeyFrame.KeySpline = new KeySpline() { ControlPoint1 = new Point(0.528, 0), ControlPoint2 = new Point(0.142, 0.847) };
            this.sizeAnimationWidthKeyFrame2 = new SplineDoubleKeyFrame();
            this.sizeAnimationWidthKeyFrame2.KeySpline = new KeySpline() { ControlPoint1 = new Point(0.528, 0), ControlPoint2 = new Point(0.142, 0.847) };

            // KeyTimes are measured from the start of the storyboard. The first frame therefore
            // takes 500 ms and the second takes another 500 ms, 1000 ms in total.
            this.sizeAnimationWidthKeyFrame.KeyTime = TimeSpan.FromMilliseconds(500);
            this.sizeAnimationWidthKeyFrame.Value = 0;
            this.sizeAnimationWidthKeyFrame2.KeyTime = TimeSpan.FromMilliseconds(1000);
            // The scale returns to 1 at the end, so after a size animation the content is back at
            // full size. AnimateSize only changes the 500 ms targets.
            this.sizeAnimationWidthKeyFrame2.Value = 1;

            widthAnimation.KeyFrames.Add(this.sizeAnimationWidthKeyFrame);
            widthAnimation.KeyFrames.Add(this.sizeAnimationWidthKeyFrame2);

            DoubleAnimationUsingKeyFrames heightAnimation = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTarget(heightAnimation, this.ContentRoot);
            Storyboard.SetTargetProperty(heightAnimation, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.ScaleY)"));

            this.sizeAnimationHeightKeyFrame = new SplineDoubleKeyFrame();
            this.sizeAnimationHeightKeyFrame.KeySpline = new KeySpline() { ControlPoint1 = new Point(0.528, 0), ControlPoint2 = new Point(0.142, 0.847) };
            this.sizeAnimationHeightKeyFrame2 = new SplineDoubleKeyFrame();
            this.sizeAnimationHeightKeyFrame2.KeySpline = new KeySpline() { ControlPoint1 = new Point(0.528, 0), ControlPoint2 = new Point(0.142, 0.847) };

            this.sizeAnimationHeightKeyFrame.KeyTime = TimeSpan.FromMilliseconds(500);
            this.sizeAnimationHeightKeyFrame.Value = 0;
            this.sizeAnimationHeightKeyFrame2.KeyTime = TimeSpan.FromMilliseconds(1000);
            this.sizeAnimationHeightKeyFrame2.Value = 1;

            heightAnimation.KeyFrames.Add(this.sizeAnimationHeightKeyFrame);
            heightAnimation.KeyFrames.Add(this.sizeAnimationHeightKeyFrame2);

            this.sizeAnimation.Children.Add(widthAnimation);
            this.sizeAnimation.Children.Add(heightAnimation);
            // The handler is empty, so the sizeAnimating flag is not cleared when the storyboard
            // finishes.
            this.sizeAnimation.Completed += new EventHandler(SizeAnimation_Completed);

            this.positionAnimation = new Storyboard();
            DoubleAnimationUsingKeyFrames XAnimation = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTarget(XAnimation, this.ContentRoot);
            Storyboard.SetTargetProperty(XAnimation, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));

            this.positionAnimationXKeyFrame = new SplineDoubleKeyFrame();
            this.positionAnimationXKeyFrame.KeySpline = new KeySpline() { ControlPoint1 = new Point(0.528, 0), ControlPoint2 = new Point(0.142, 0.847) };
            this.positionAnimationXKeyFrame2 = new SplineDoubleKeyFrame();
            this.positionAnimationXKeyFrame2.KeySpline = new KeySpline() { ControlPoint1 = new Point(0.528, 0), ControlPoint2 = new Point(0.142, 0.847) };

            this.positionAnimationXKeyFrame.KeyTime = TimeSpan.FromMilliseconds(500);
            this.positionAnimationXKeyFrame.Value = 0;
            this.positionAnimationXKeyFrame2.KeyTime = TimeSpan.FromMilliseconds(1000);
            // Both translate keyframes start at 0. AnimatePosition sets the first one to the
            // requested offset and keeps the second at 0, so content moves out and comes back to
            // its resting place.
            this.positionAnimationXKeyFrame2.Value = 0;

            XAnimation.KeyFrames.Add(this.positionAnimationXKeyFrame);
            XAnimation.KeyFrames.Add(this.positionAnimationXKeyFrame2);

            DoubleAnimationUsingKeyFrames YAnimation = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTarget(YAnimation, this.ContentRoot);
            Storyboard.SetTargetProperty(YAnimation, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateY)"));
            this.positionAnimationYKeyFrame = new SplineDoubleKeyFrame();
            this.positionAnimationYKeyFrame.KeySpline = new KeySpline() { ControlPoint1 = new Point(0.528, 0), ControlPoint2 = new Point(0.142, 0.847) };
            this.positionAnimationYKeyFrame2 = new SplineDoubleKeyFrame();
            this.positionAnimationYKeyFrame2.KeySpline = new KeySpline() { ControlPoint1 = new Point(0.528, 0), ControlPoint2 = new Point(0.142, 0.847) };

            this.positionAnimationYKeyFrame.KeyTime = TimeSpan.FromMilliseconds(500);
            this.positionAnimationYKeyFrame.Value = 0;
            this.positionAnimationYKeyFrame2.KeyTime = TimeSpan.FromMilliseconds(1000);
            this.positionAnimationYKeyFrame2.Value = 0;

            YAnimation.KeyFrames.Add(this.positionAnimationYKeyFrame);
            YAnimation.KeyFrames.Add(this.positionAnimationYKeyFrame2);

            this.positionAnimation.Children.Add(XAnimation);
            this.positionAnimation.Children.Add(YAnimation);

            // The handler is empty, so positionAnimating stays true after the first run.
            this.positionAnimation.Completed += new EventHandler(PositionAnimation_Completed);


            // Reads the parent's actual size, so the control must already be in the visual tree. A
            // null Parent here throws a NullReferenceException.
            this.Height = (double)this.Parent.GetValue(ActualHeightProperty);
            this.Width = (double)this.Parent.GetValue(ActualWidthProperty);

        }
        #region Methods (44)
        #region Public Methods (13)
        /// <summary>
        /// Entry point once the template is applied. The order is: collect the parts, sync the
        /// breadcrumbs, hook the storyboards, set up the timer and the animations, then read the
        /// page fields, build the service client, and ask for the layout.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // These subscriptions are added each time the template is applied. Loaded leads to the
            // first-load state or to OpenView, and SizeChanged re-lays out the breadcrumb.
            this.Loaded += new RoutedEventHandler(ViewContainer_Loaded);
            this.SizeChanged += new SizeChangedEventHandler(ViewContainer_SizeChanged);

            // The "as" casts give null when a named part is missing, and the error surfaces later
            // at first use. The tab setters also attach their Loaded handlers as each part is
            // assigned.
            this.ProcessBorder = this.GetTemplateChild("ProcessBorder") as System.Windows.Controls.Border;
            this.CommentsBorder = this.GetTemplateChild("CommentsBorder") as System.Windows.Controls.Border;
            this.AttachmentsBorder = this.GetTemplateChild("AttachmentsBorder") as System.Windows.Controls.Border;
            this.GraphBorder = this.GetTemplateChild("GraphBorder") as System.Windows.Controls.Border;
            this.BIProcess = this.GetTemplateChild("BIProcess") as System.Windows.Controls.BusyIndicator;
            this.StackProcName = this.GetTemplateChild("StackProcName") as System.Windows.Controls.StackPanel;
            this.ProcessName = this.GetTemplateChild("ProcessName") as System.Windows.Controls.TextBlock;
            this.ProcessTab = this.GetTemplateChild("ProcessTab") as System.Windows.Controls.TabItem;
            this.CommentsTab = this.GetTemplateChild("CommentsTab") as System.Windows.Controls.TabItem;
            this.AttachmentsTab = this.GetTemplateChild("AttachmentsTab") as System.Windows.Controls.TabItem;
            this.GraphsTab = this.GetTemplateChild("GraphsTab") as System.Windows.Controls.TabItem;

            // ContentRoot has to be assigned before InitializeAnimations runs, because every
            // storyboard targets it.
            this.ContentRoot = this.GetTemplateChild("ContentRoot") as System.Windows.Controls.Grid;
            this.LayoutRoot = this.GetTemplateChild("LayoutRoot") as System.Windows.Controls.Grid;
            this.ErrorText = this.GetTemplateChild("ErrorText") as System.Windows.Controls.TextBlock;

            // A direct cast, unlike the parts above. A missing Breadcrumb part gives a
            // NullReferenceException on the next line, and a part of another type throws an
            // InvalidCastException.
            _ipcBreadcrumb = (IPCBreadcrumb)this.GetTemplateChild("Breadcrumb");
            // Copies entries the owner added to Breadcrumbs before the template existed.
            // Dictionary.Add on the breadcrumb's own collection would throw if a key were already
            // present there.
            foreach(var bcrumb in Breadcrumbs)
            {
                _ipcBreadcrumb.Breadcrumbs.Add(bcrumb.Key, bcrumb.Value);
            }
            _ipcBreadcrumb.Update();
            _ipcBreadcrumb.Click += new EventHandler<BreadcrumbEventArgs>(IPCBreadcrumb_Click);

            // Needs LayoutRoot, because the visual state groups are read from it.
            WireUpStoryboardEventHandlers();
            // Loaded once per template application from a file in the application package. Only
            // the ProcessView event icon lookup reads it.
            this.iconMap = XDocument.Load("TemplateIconMap.xml");

            // set the auto refresh timer interval
            _myDispatcherTimer = new DispatcherTimer();
            _myDispatcherTimer.Tick += new EventHandler(Each_Tick);
            // Convert.ToInt32 returns 0 for a null value and throws on non-numeric text. A missing
            // element makes GetElementById return null, and then GetAttribute throws.
            _refreshtime = Convert.ToInt32(HtmlPage.Document.GetElementById("ViewFlowRefreshTime").GetAttribute("value"));
            // Applies a 15-second minimum: a field value of 10 gives a 15-second interval, and 30
            // gives 30 seconds.
            if (_refreshtime > 15)
            {
                _myDispatcherTimer.Interval = new TimeSpan(0, 0, 0, _refreshtime, 0);
            }
            else
            {
                _myDispatcherTimer.Interval = new TimeSpan(0, 0, 0, 15, 0);
            }

            // Runs after ContentRoot is assigned, because InitializeAnimations binds every
            // storyboard to it and reads the parent's size.
            InitializeAnimations();

            // load needed variables from the html page
            this._websiteURL = HtmlPage.Document.GetElementById("WebSiteUrl").GetAttribute("value");
            this._webservice = HtmlPage.Document.GetElementById("WebServiceURL").GetAttribute("value");

            // Both addresses are rewritten to the scheme, host and port the page was served from,
            // so the requests go back to the same origin as the page.
            this._websiteURL = this.FormatUrl(this._websiteURL);
            this._webservice = this.FormatUrl(this._webservice);

            // The address comes from the rewritten service URL, so its scheme matches the page's
            // scheme.
            address = new EndpointAddress(_webservice);
            // An https service address gets transport-level security; anything else runs without
            // security.
            binding = GetWebServiceBinding(address.Uri.Scheme.ToLower() == "https" ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);

            // Initializing Web Service
            this._webServiceSoapClient = new VFService.WSViewFlowSoapClient(binding, address);
            // The layout and default-view-type handlers remove themselves after their first reply.
            // The instance handler stays attached so timer refreshes keep being delivered.
            this._webServiceSoapClient.GetLayoutXMLCompleted += new EventHandler<SourceCode.Viewflow.SLViewer.VFService.GetLayoutXMLCompletedEventArgs>(_webService_GetLayoutXMLCompleted);
            this._webServiceSoapClient.GetInstanceXMLCompleted += new EventHandler<SourceCode.Viewflow.SLViewer.VFService.GetInstanceXMLCompletedEventArgs>(_webServiceSoapClient_GetInstanceXMLCompleted);
            this._webServiceSoapClient.GetDefaultViewTypeCompleted += new EventHandler<SourceCode.Viewflow.SLViewer.VFService.GetDefaultViewTypeCompletedEventArgs>(WebServiceSoapClient_GetDefaultViewTypeCompleted);

            // Get layout xml
            if (isIPC)
            {
                // The IPC path copies every request parameter from the IPC object and goes
                // straight to the layout request, without a default-view-type lookup.
                _procInstID = IPCInstance.ProcessID;
                _server = IPCInstance.K2Server + ":" + IPCInstance.K2ServerPort;
                _viewTypeName = IPCInstance.ViewTypeName;
                this.ViewType = IPCInstance.ViewTypeName;

                // The reply arrives in _webService_GetLayoutXMLCompleted, which then requests the
                // instance data.
                _webServiceSoapClient.GetLayoutXMLAsync(_procInstID, _viewTypeName, _server);
            }
            else 
            {
                // The page path reads the instance ID, server and view type from hidden fields,
                // and may first ask the service for a default view type.
                this.ResolveDetailsFromUrl();
            }
        }

        /// <summary>
        /// Makes sure that the server and the port number parameters match the same as the html page ones
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        internal string FormatUrl(string location)
        {
            // Keeps the path and query of location but swaps its scheme, host and port for the
            // page's own. The result is the rewritten string, or the unchanged input when both
            // already agree. Throws if location is not an absolute URI.
            Uri serviceUri = new Uri(location, UriKind.Absolute);
            // Concatenating an empty string in script makes window.location come back as a plain
            // string rather than a script object.
            string currentLocation = (string)HtmlPage.Window.Eval("window.location + \"\"");
            Uri documentUri = new Uri(currentLocation, UriKind.Absolute);

            string serviceServer = string.Empty;
            // The port is kept only when the text spells it out. An http address with no port has
            // a Uri.Port of 80, but ":80" does not appear in the text, so the prefix becomes
            // scheme plus host only. This makes the prefix length match the actual start of the
            // string.
            if (location.Contains(":" + serviceUri.Port))
                serviceServer = serviceUri.Scheme + "://" + serviceUri.Host + ":" + serviceUri.Port;
            else
                serviceServer = serviceUri.Scheme + "://" + serviceUri.Host;

            string documentServer = string.Empty;
            if (currentLocation.Contains(":" + documentUri.Port))
                documentServer = documentUri.Scheme + "://" + documentUri.Host + ":" + documentUri.Port;
            else
                documentServer = documentUri.Scheme + "://" + documentUri.Host;

            // The substring drops exactly the prefix built above. A service prefix of scheme, host
            // and ":8080" followed by "/svc/ws.asmx", on a page whose prefix is scheme plus
            // another host, gives the page prefix followed by "/svc/ws.asmx".
            if (serviceServer != documentServer)
                location = documentServer + location.Substring(serviceServer.Length);

            return location;
        }

        /// <summary>
        /// Animates the position
        /// </summary>
        /// <param name="x1"></param>
        /// <param name="y1"></param>
        /// <param name="start"></param>
        public void AnimatePosition(double x1, double y1, double start)
        {
            // Pausing freezes an animation that is still running before its keyframes are changed
            // and the storyboard is begun again.
            if (this.positionAnimating)
                this.positionAnimation.Pause();
            // A view that has already been removed from its parent is not animated.
            if (this.Parent != null)
            {
                this.positionAnimating = true;
                // The first keyframe holds the offset reached at 500 ms. The second is reset to 0
                // so the content slides back to its resting place by 1000 ms.
                this.positionAnimationXKeyFrame.Value = x1;
                this.positionAnimationYKeyFrame.Value = y1;

                this.positionAnimationXKeyFrame2.Value = 0;
                this.positionAnimationYKeyFrame2.Value = 0;
                // start delays the whole storyboard by that many milliseconds. Every caller in
                // this control passes 0.
                this.positionAnimation.BeginTime = TimeSpan.FromMilliseconds(start);
                this.positionAnimation.Begin();
            }
        }

        /// <summary>
        /// Animates the size of the view
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="start"></param>
        public void AnimateSize(double width, double height, double start)
        {
            // The same pause-then-restart pattern as AnimatePosition, applied to the scale
            // storyboard.
            if (this.sizeAnimating)
                this.sizeAnimation.Pause();
            // prevent crash when view is in process of closing, but animation hasn't completed yet, and animate size is called 
            if (this.Parent != null)
            {
                // Pins Width and Height to the current rendered size so any layout pass during the
                // scale animation keeps the same box.
                this.Width = ActualWidth;
                this.Height = ActualHeight;
                this.sizeAnimating = true;
                // width and height are scale factors, not pixel sizes. A value of .5 shrinks the
                // content to half size at 500 ms, and the unchanged second keyframes bring it back
                // to 1 at 1000 ms.
                this.sizeAnimationWidthKeyFrame.Value = width;
                this.sizeAnimationHeightKeyFrame.Value = height;

                this.sizeAnimation.BeginTime = TimeSpan.FromMilliseconds(start);
                this.sizeAnimation.Begin();
            }
        }

        /// <summary>
        /// Animation Completed Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PositionAnimation_Completed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Animation Size Completed Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SizeAnimation_Completed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Stop Refresh Timer
        /// </summary>
        public void StopTimer()
        {
            try
            {
                // Once stopped, the timer is dropped to null. OpenView, CloseView and
                // CloseAndDelete check it for null before calling Start or Stop.
                if (this._myDispatcherTimer != null)
                {
                    // Stops ticking before the handler is removed, so no tick can arrive after
                    // this point.
                    this._myDispatcherTimer.Stop();
                    this._myDispatcherTimer.Tick -= new EventHandler(Each_Tick);
                    this._myDispatcherTimer = null;
                }
            }
            catch
            {
            }
            // Clears the busy indicator, so a load that failed or was stopped does not leave the
            // spinner showing. BIProcess must already be assigned by OnApplyTemplate.
            this.BIProcess.IsBusy = false;
        }

        /// <summary>
        /// Uses state management to start animation showing the view.
        /// </summary>
        public void OpenView()
        {
            // Bring the Views that are opened to the top on double click
            this.SetValue(Canvas.ZIndexProperty, this.main.LayoutRoot.Children.Count);
            // Sizes the view to the parent's current rendered size before the animations read
            // ActualWidth and ActualHeight.
            this.Width = Convert.ToDouble(this.Parent.GetValue(ActualWidthProperty));
            this.Height = Convert.ToDouble(this.Parent.GetValue(ActualHeightProperty));
            // Animate Size
            AnimatePosition(this.ActualWidth / 2, this.ActualHeight / 3.25, 0);
            AnimateSize(.5, .5, 0);
            // After StopTimer the timer is gone, so reopening a view whose loading failed does not
            // resume refreshes.
            if (this._myDispatcherTimer != null)
                this._myDispatcherTimer.Start();
            // "OpenNext" has to exist as a visual state in the template. If it does not, GoToState
            // returns false and nothing changes visually.
            VisualStateManager.GoToState(this, "OpenNext", true);
            // Restores the page title to this view's name, which matters when several containers
            // share one page.
            HtmlPage.Document.SetProperty("title", ProcName);
        }

        /// <summary>
        /// Uses state management to start animation showing the view.
        /// </summary>
        public void ReloadView()
        {
            // Bring the Views that are opened to the top on double click
            this.SetValue(Canvas.ZIndexProperty, this.main.LayoutRoot.Children.Count);

            // Only raises the view and replays the open state. Unlike OpenView, it does not
            // resize, run the transform animations or restart the timer.
            VisualStateManager.GoToState(this, "OpenNext", true);
        }

        /// <summary>
        /// Closes the view using state management
        /// </summary>
        public void CloseView()
        {
            // set level to bottom
            this.SetValue(Canvas.ZIndexProperty, 0);
            // animate position
            AnimatePosition(0, this.ActualHeight / 3, 0);
            // animate size
            AnimateSize(.45, .45, 0);
            // Pauses refreshing for a hidden view; OpenView starts the timer again. When the
            // "Closed" storyboard finishes, CloseAnimCompleted is raised.
            VisualStateManager.GoToState(this, "Closed", true);
            if (this._myDispatcherTimer != null)
                this._myDispatcherTimer.Stop();
        }

        /// <summary>
        /// Closes the view using state management
        /// </summary>
        public void CloseAndDelete()
        {
            // set level to bottom
            this.SetValue(Canvas.ZIndexProperty, 0);
            // animate position
            AnimatePosition(0, this.ActualHeight / 3, 0);
            // animate size
            AnimateSize(.45, .45, 0);
            // Same motion as CloseView, but it enters the "CloseAndDelete" state, whose storyboard
            // completion raises CloseAndDeleteCompleted instead of CloseAnimCompleted.
            VisualStateManager.GoToState(this, "CloseAndDelete", true);
            if (this._myDispatcherTimer != null)
                this._myDispatcherTimer.Stop();
        }

        /// <summary>
        /// Lets callers hold back instance refreshes. While delayed, ticks and instance replies
        /// only record that a refresh is pending. Releasing the delay runs a single refresh if any
        /// was missed.
        /// </summary>
        public void DelayInstanceRefresh(bool delay)
        {
            if (delay)
            {
                // Starting a delay discards any pending flag left from earlier, so only refreshes
                // requested during this delay count.
                this._instanceRefreshPending = false;
                this._delayInstanceRefresh = true;
            }
            else
            {
                this._delayInstanceRefresh = false;

                // Several missed ticks still produce only one refresh, because the pending flag is
                // a single boolean.
                if (this._instanceRefreshPending)
                {
                    this.RefreshInstanceData();

                    this._instanceRefreshPending = false;
                }
            }
        }

        #endregion Public Methods
        #region Private Methods (31)

        /// <summary>
        /// Setting up Event Handlers for storyboard animations.
        /// </summary>
        private void WireUpStoryboardEventHandlers()
        {
            // Get the animation collection
            System.Collections.IList animationCollection = VisualStateManager.GetVisualStateGroups(LayoutRoot);

            // Loop through the animation states and wire up the handlers.
            foreach (VisualStateGroup group in animationCollection)
            {
                // Only states whose storyboards are already defined in the template get handlers.
                // A state without a storyboard would make state.Storyboard null for the two named
                // cases.
                foreach (VisualState state in group.States)
                {
                    switch (state.Name)
                    {
                        case "Closed":
                            state.Storyboard.Completed += new EventHandler(closeAnim_Completed);
                            break;
                        case "CloseAndDelete":
                            state.Storyboard.Completed += new EventHandler(CloseAndDeleteAnim_Completed);
                            break;
                        default:
                            break;
                    }

                }
            }
        }

        /// <summary>
        /// Loads the instance xml from the webservice
        /// </summary>
        private void LoadInstanceXML()
        {
            // Asynchronous; the result arrives in _webServiceSoapClient_GetInstanceXMLCompleted.
            _webServiceSoapClient.GetInstanceXMLAsync(_procInstID, _viewTypeName, _server);
        }
        /// <summary>
        /// Sets up the controls for the first time the control is drawn. <br/>
        /// This is done by parsing the layout XML and adding the controls to the display screen
        /// </summary>
        private void ParseLayoutXML()
        {
            // Builds the static model from _layoutXML. It must run before any instance parse,
            // because the update methods look activities and lines up in ActCol and LineCol.
            try
            {
                // A view type other than these two builds no activities or lines. The instance
                // handler then shows ViewNotAvailable.
                switch (ViewType)
                {
                    case "WebView":
                        // get and parse the activities node from the layout xml
                        CreateWebViewActivityObjects();
                        // get and parse the lines node from the layout xml
                        CreateWebViewLineObjects();
                        break;
                    case "ProcessView":
                        CreateProcessViewActivityObjets();
                        CreateProcessViewLineObjects();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // Stops the refresh timer so a broken layout is not retried on every tick, then
                // rethrows to the caller.
                this.StopTimer();
                throw e;
            }
        }
        /// <summary>
        /// Parses the Instance XML <br/>
        /// Updates the already created controls
        /// </summary>
        private void ParseInstanceXML()
        {
            try
            {
                // Holds a display name built from the process name and folio. It is assigned here
                // but never read.
                string proctemp = string.Empty;

                switch (ViewType)
                {
                    case "WebView":
                        // get the process data
                        IEnumerable<XAttribute> processNode = _instanceXML.Root.Elements().Single(tmp => tmp.Name == "Process").Attributes();
                        // Single throws unless the root has exactly one Process element and
                        // exactly one ProcessInstance element.
                        XElement procInsNode = _instanceXML.Root.Elements().Single(tmp => tmp.Name == "ProcessInstance");

                        #region Process Update

                        // Single throws when Folio is missing, so the Any test below only runs
                        // once Folio is known to exist. Folio is stored on proc only when it is
                        // non-empty.
                        if (!string.IsNullOrEmpty(procInsNode.Attributes().Single(tmp => tmp.Name == "Folio").Value))
                        {
                            if (procInsNode.Attributes().Any(tmp => tmp.Name == "Folio"))
                            {
                                if (!string.IsNullOrEmpty(procInsNode.Attributes().Single(tmp => tmp.Name == "Folio").Value))
                                {
                                    // A process named "Leave" with folio "L-17" gives "Leave
                                    // (L-17)".
                                    proctemp = processNode.Single(tmp => tmp.Name == "Name").Value + " (" + procInsNode.Attributes().Single(tmp => tmp.Name == "Folio").Value + ")";
                                }
                                else
                                {
                                    proctemp = processNode.Single(tmp => tmp.Name == "Name").Value;
                                }
                            }
                            else
                            {
                                proctemp = processNode.Single(tmp => tmp.Name == "Name").Value;
                            }
                            
                            this.proc.Folio = procInsNode.Attributes().Single(tmp => tmp.Name == "Folio").Value;
                            this.proc.Name = processNode.Single(tmp => tmp.Name == "Name").Value;
                        }
                        else
                        {
                            proctemp = processNode.Single(tmp => tmp.Name == "Name").Value;
                            this.proc.Name = processNode.Single(tmp => tmp.Name == "Name").Value;
                        }
                        
                        // The Description attribute is required in WebView instance data; Single
                        // throws without it.
                        if (string.IsNullOrEmpty(processNode.Single(tmp => tmp.Name == "Description").Value))
                        {
                            this.proc.Description = String.Empty;
                        }
                        else
                        {
                            this.proc.Description = processNode.Single(tmp => tmp.Name == "Description").Value;
                        }
                        // Originator is optional. When absent, proc keeps whatever value it
                        // already had.
                        if (procInsNode.Attributes().Any(tmp => tmp.Name == "Originator"))
                        {
                           this.proc.Originator = procInsNode.Attributes().Single(tmp => tmp.Name == "Originator").Value;
                        }
                        // Status must parse as a 16-bit integer. Values up to 2 are treated as
                        // still running.
                        this.proc.Status = Convert.ToInt16(procInsNode.Attributes().Single(tmp => tmp.Name == "Status").Value);
                        this.proc.StartDate = ParseDate(procInsNode.Attributes().Single(tmp => tmp.Name == "StartDate").Value);
                        // A running instance's duration is measured to the local clock now. A
                        // finished one uses FinishDate, which must then be present.
                        if (this.proc.Status <= 2)
                        {
                            this.proc.RunningDuration = DateTime.Now - this.proc.StartDate;
                        }
                        else
                        {
                            this.proc.EndDate = ParseDate(procInsNode.Attributes().Single(tmp => tmp.Name == "FinishDate").Value);
                            this.proc.RunningDuration = this.proc.EndDate - this.proc.StartDate;
                        }
                        // Version is optional and becomes an empty string when missing.
                        if (processNode.Any(tmp => tmp.Name == "Version"))
                        {
                            this.proc.Version = processNode.Single(tmp => tmp.Name == "Version").Value;
                        }
                        else
                        {
                            this.proc.Version = "";
                        }
                        this.proc.Status = Convert.ToInt16(procInsNode.Attributes().Single(tmp => tmp.Name == "Status").Value);
                        // ProcInstID is required and must parse as a 32-bit integer.
                        this.proc.ID = Int32.Parse(procInsNode.Attributes().Single(tmp => tmp.Name == "ProcInstID").Value);
                        #endregion

                        // Update Activities
                        this.UpdateWebViewActivityObjects();
                        // Update Lines
                        this.UpdateWebViewLineObjects();
                        // Update Events
                        this.UpdateWebViewEventObjects();
                        break;
                    case "ProcessView":
                         // ProcessView reads the same two elements but also requires a Folder
                         // attribute on Process, and it names the description attribute Desc.
                         processNode = _instanceXML.Root.Elements().Single(tmp => tmp.Name == "Process").Attributes();
                         procInsNode = _instanceXML.Root.Elements().Single(tmp => tmp.Name == "ProcessInstance");

                        #region Process Update

                        if (!string.IsNullOrEmpty(procInsNode.Attributes().Single(tmp => tmp.Name == "Folio").Value))
                        {
                            if (procInsNode.Attributes().Any(tmp => tmp.Name == "Folio"))
                            {
                                if (!string.IsNullOrEmpty(procInsNode.Attributes().Single(tmp => tmp.Name == "Folio").Value))
                                {
                                    // Folder "HR", name "Leave" and folio "L-17" give "HR\Leave
                                    // (L-17)".
                                    proctemp = processNode.Single(tmp => tmp.Name == "Folder").Value + "\\" + processNode.Single(tmp => tmp.Name == "Name").Value + " (" + procInsNode.Attributes().Single(tmp => tmp.Name == "Folio").Value + ")";
                                }
                                else
                                {
                                    proctemp = processNode.Single(tmp => tmp.Name == "Folder").Value + "\\" + processNode.Single(tmp => tmp.Name == "Name").Value;
                                }
                            }
                            else
                            {
                                proctemp = processNode.Single(tmp => tmp.Name == "Folder").Value + "\\" + processNode.Single(tmp => tmp.Name == "Name").Value;
                            }
                            this.proc.Folio = procInsNode.Attributes().Single(tmp => tmp.Name == "Folio").Value;
                        }
                        else
                        {
                            proctemp = processNode.Single(tmp => tmp.Name == "Folder").Value + "\\" + processNode.Single(tmp => tmp.Name == "Name").Value;
                            // Unlike the WebView branch, ProcessView resets Folio to empty when
                            // the instance has none, so an old folio does not carry over.
                            this.proc.Folio = string.Empty;
                        }
                        this.proc.Name = processNode.Single(tmp => tmp.Name == "Name").Value;
                        this.proc.Folder = processNode.Single(tmp => tmp.Name == "Folder").Value;
                        // Desc is optional here, unlike the required Description in WebView data.
                        if (processNode.Any(tmp => tmp.Name == "Desc"))
                        {
                            if (string.IsNullOrEmpty(processNode.Single(tmp => tmp.Name == "Desc").Value))
                            {
                                this.proc.Description = String.Empty;
                            }
                            else
                            {
                                this.proc.Description = processNode.Single(tmp => tmp.Name == "Desc").Value;
                            }
                        }
                        else
                        {
                            this.proc.Description = String.Empty;
                        }
                        if (procInsNode.Attributes().Any(tmp => tmp.Name == "Originator"))
                        {
                            this.proc.Originator = procInsNode.Attributes().Single(tmp => tmp.Name == "Originator").Value;
                        }
                        this.proc.Status = Convert.ToInt16(procInsNode.Attributes().Single(tmp => tmp.Name == "Status").Value);
                        this.proc.StartDate = ParseDate(procInsNode.Attributes().Single(tmp => tmp.Name == "StartDate").Value);
                        if (this.proc.Status <= 2)
                        {
                            this.proc.RunningDuration = DateTime.Now - this.proc.StartDate;
                        }
                        else
                        {
                            this.proc.EndDate = ParseDate(procInsNode.Attributes().Single(tmp => tmp.Name == "FinishDate").Value);
                            this.proc.RunningDuration = this.proc.EndDate - this.proc.StartDate;
                        }
                        if (processNode.Any(tmp => tmp.Name == "Version"))
                        {
                            this.proc.Version = processNode.Single(tmp => tmp.Name == "Version").Value;
                        }
                        else
                        {
                            this.proc.Version = "";
                        }
                        // After the process fields, activities are updated before lines. The line
                        // update needs activity state and, on the first pass in WebView, activity
                        // IDs.
                        this.proc.ID = Int32.Parse(procInsNode.Attributes().Single(tmp => tmp.Name == "ProcInstID").Value);
                        #endregion

                        // Update Activities
                        this.UpdateProcessViewActivityObjets();
                        // Update Lines
                        this.UpdateProcessViewLineObjects();
                        break;
                    default:
                        break;
                }

                // update gui
                proc.K2Server = _server;
                // Runs after the activity instances are rebuilt, because it writes outcomes into
                // those instance objects.
                this.UpdateActivityInstancesOucome();
                // The name and folio text comes from proc, so it reflects the fields just parsed.
                ProcName =  this.proc.NameAndFolio;
                HtmlPage.Document.SetProperty("title", ProcName);
                // Cleared only after a successful parse. If the first parse throws, the next
                // attempt still runs the one-time ID resolution.
                this._firstUpdate = false;
                this.isLatestInstanceXML = true;
                 
            }
            catch (Exception e)
            {
                this.StopTimer();
                throw e;
            }
        }




        /// <summary>
        /// Gets a list of points for the lines
        /// </summary>
        /// <param name="strComma"></param>
        /// <returns></returns>
        private List<Point> GetPoints(string strComma)
        {

            // Turns a flat comma list into points by pairing values: "10,20,30,40" gives (10,20)
            // and (30,40). An odd count throws IndexOutOfRangeException on the last y, and a
            // non-numeric value throws FormatException.
            string[] tempPoint = strComma.Split(',');
            // Allocated but never used.
            double[] numPoints = new double[tempPoint.Length];

            List<Point> points = new List<Point>();
            Point pnt = new Point();

            for (int i = 0; i < tempPoint.Length; i += 2)
            {
                pnt.X = Double.Parse(tempPoint[i]);
                pnt.Y = Double.Parse(tempPoint[i + 1]);
                // Point is a struct, so Add stores a copy and reusing pnt on the next pass leaves
                // earlier entries unchanged.
                points.Add(pnt);
            }
            return points;
        }

        /// <summary>
        /// Takes in a date time string and converts it into a datetime object
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        private DateTime ParseDate(string dateTime)
        {
            // Expects the date and time separated by one space, the date parts by '-' in
            // year-month-day order, and the time parts by ':' as hour, minute, second.
            int[] vals = new int[6];
            // A string with no space has no dates[1], so the time split below throws
            // IndexOutOfRangeException.
            string[] dates = dateTime.Split(' ');
            string[] date = dates[0].Split('-');
            vals[0] = Int32.Parse(date[0]);
            vals[1] = Int32.Parse(date[1]);
            vals[2] = Int32.Parse(date[2]);

            // Seconds must be whole numbers; a fractional part makes Int32.Parse throw.
            string[] time = dates[1].Split(':');
            vals[3] = Int32.Parse(time[0]);
            vals[4] = Int32.Parse(time[1]);
            vals[5] = Int32.Parse(time[2]);

            // The result has Kind Unspecified. The DateTime constructor throws
            // ArgumentOutOfRangeException for impossible values such as month 13.
            return new DateTime(vals[0], vals[1], vals[2], vals[3], vals[4], vals[5]);
        }

        /// <summary>
        /// Page-hosted startup. If the InstanceID field is empty, no request is sent and the view
        /// stays empty.
        /// </summary>
        private void ResolveDetailsFromUrl()
        {
            string procInstId = HtmlPage.Document.GetElementById("InstanceID").GetAttribute("value");
            if (!string.IsNullOrEmpty(procInstId))
            {
                // Convert.ToInt32 throws on non-numeric text in the InstanceID field.
                _procInstID = Convert.ToInt32(procInstId);
                string server = HtmlPage.Document.GetElementById("K2Server").GetAttribute("value");
                string viewtype = HtmlPage.Document.GetElementById("ViewType").GetAttribute("value");

                // With both server and view type given, the layout is requested at once. Otherwise
                // the service is asked for a default view type first.
                if (!string.IsNullOrEmpty(server) && !string.IsNullOrEmpty(viewtype))
                {
                    this._viewTypeName = viewtype;
                    this.ViewType = viewtype;
                    this._server = server;

                    //use these values to get layout
                    _webServiceSoapClient.GetLayoutXMLAsync(_procInstID, _viewTypeName, _server);
                }
                else
                {
                    this._server = server;
                    // The reply arrives in WebServiceSoapClient_GetDefaultViewTypeCompleted, which
                    // then issues the layout request.
                    _webServiceSoapClient.GetDefaultViewTypeAsync(_procInstID, _server);
                }
            }
        }

        /// <summary>
        /// Update the selected viewtype and display the layout
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WebServiceSoapClient_GetDefaultViewTypeCompleted(object sender, SourceCode.Viewflow.SLViewer.VFService.GetDefaultViewTypeCompletedEventArgs e)
        {
            // The reply is either an Error root carrying a message, or a root whose text is the
            // view type name.
            XDocument xdoc = XDocument.Parse(e.Result);
            // On error the timer is stopped and the error text shown. Two known prefixes are
            // turned into localized connection messages, and anything else is rethrown with the
            // service's own text.
            if (xdoc.Root.Name == "Error")
            {
                // Created but never thrown; the throws below build their own exceptions.
                Exception adExc = new Exception(xdoc.Root.Value);

                this.StopTimer();
                this.ErrorText.Visibility = Visibility.Visible;

                if (xdoc.Root.Value.StartsWith("[Async_ExceptionOccurred]"))
                    throw new Exception(GlobalResource.ConnectionError);
                else if (xdoc.Root.Value.StartsWith("Unable to connect to localhost on port"))
                    throw new Exception(GlobalResource.ConnectionErrorK2Server);
                else
                    throw new Exception(xdoc.Root.Value);
            }
            // The root's text becomes both the name sent to the service and the local ViewType
            // used by the parser switches.
            _viewTypeName = xdoc.Root.Value;
            this.ViewType = _viewTypeName;

            //use these values to get layout
            _webServiceSoapClient.GetLayoutXMLAsync(_procInstID, _viewTypeName, _server);
            // The handler removes itself after the first reply, so later default-view-type replies
            // would not come back here.
            _webServiceSoapClient.GetDefaultViewTypeCompleted -= new EventHandler<VFService.GetDefaultViewTypeCompletedEventArgs>(WebServiceSoapClient_GetDefaultViewTypeCompleted);
        }

        /// <summary>
        /// Returns a binding for the given security mode with very large message limits and long
        /// timeouts.
        /// </summary>
        internal static BasicHttpBinding GetWebServiceBinding( BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding result = new BasicHttpBinding(securityMode);
            try
            {
                // Int32.MaxValue removes the practical size cap, so large layout and instance
                // documents are not rejected.
                result.MaxBufferSize = Int32.MaxValue;
                result.MaxReceivedMessageSize = Int32.MaxValue;
                // Timeouts in minutes: close 59, open 53, receive 30, send 21.
                result.CloseTimeout = new TimeSpan(0, 59, 0);
                result.OpenTimeout = new TimeSpan(0, 53, 0);
                result.ReceiveTimeout = new TimeSpan(0, 30, 0);
                result.SendTimeout = new TimeSpan(0, 21, 0);

                // Repeats the mode already given to the constructor.
                result.Security.Mode = securityMode;

                return result;
            }
            finally
            {
                // The return value is captured before finally runs, so nulling the local has no
                // effect on what the caller receives.
                if (result != null)
                {
                    result = null;
                }
            }
        }

        /// <summary>
        /// Parses the Activities node from the Layout XML
        /// </summary>
        private void CreateWebViewActivityObjects()
        {
            // Builds the WebView activity list from the layout's Activities element. ActCol is
            // cleared first, then one Activity is added per Activity child, with an empty instance
            // list and an empty event list.
            XElement processNode = new XElement("Events");

            string activityName = string.Empty;
            string eventType = string.Empty;
            IEnumerable<XAttribute> e;
            try
            {
                // Single throws unless the layout root has exactly one Activities child.
                XElement activitiesNode = _layoutXML.Root.Elements().Single(tmp => tmp.Name == "Activities");
                XElement eventsNode = new XElement("Events");


                // Clearing first means a repeated layout parse replaces the activity list instead
                // of adding to it.
                ActCol.Clear();


                foreach (XElement x in activitiesNode.Elements().Where(tmp => tmp.Name == "Activity"))
                {
                    Activity act = new Activity();
                    act.ActInstances = new List<SourceCode.Viewflow.Controls.ActivityInstance>();
                    act.Events = new List<SourceCode.Viewflow.Controls.Event>();
                    e = x.Attributes();
                    
                    // Activities without a guid attribute use their name as a GUID when it parses.
                    // Otherwise TryParse leaves temp as Guid.Empty.
                    if (x.Attributes().Any(tmp => tmp.Name == "guid"))
                    {
                        act.Guid = new Guid(x.Attributes().Single(tmp => tmp.Name == "guid").Value);
                    }
                    else
                    {
                        Guid temp;
                        Guid.TryParse(x.Attributes().Single(tmp => tmp.Name == "name").Value, out temp);
                        act.Guid = temp;
                    }
                    act.Name = x.Attributes().Single(tmp => tmp.Name == "name").Value;
                    // Case-insensitive lookup, so displayName, DisplayName and DISPLAYNAME all
                    // match. Without one, the activity's name is shown.
                    XAttribute displayName = this.FindXAttributeCaseInsensitive(x.Attributes(), "displayName");
                    if (displayName != null)
                    {
                        act.DisplayName = displayName.Value;
                    }
                    else
                    {
                        act.DisplayName = act.Name;
                    }

                    // Only the exact text "True" marks a start activity; "true" or "1" do not.
                    act.IsStart = (x.Attributes().Single(tmp => tmp.Name == "isStart").Value == "True") ? true : false;
                    act.Type = x.Attributes().Single(tmp => tmp.Name == "templateType").Value;
                    if (x.Attributes().Any(tmp => tmp.Name == "eventType"))
                    {
                        // Read with the case-sensitive name eventType, unlike displayName above.
                        act.Template = x.Attribute("eventType").Value;
                    }
                    // The Icon element holds a file name that is appended to the site's images
                    // folder.
                    act.Icon = new BitmapImage(new Uri(_websiteURL + "images/" + ((string)x.Elements().Single(tmp => tmp.Name == "Icon").Value).ToString(),
                                                        UriKind.Absolute));
                    // The explicit cast from XElement throws FormatException if X or Y is not a
                    // number, and Single throws if either element is missing or repeated.
                    act.X = (double)x.Elements()
                                            .Single(tmp => tmp.Name == "X");

                    act.Y = (double)x.Elements()
                                            .Single(tmp => tmp.Name == "Y");

                    // Tags each activity with the view type, since the same Activity class is used
                    // for both layouts.
                    act.ViewType = "WebView";
                    ActCol.Add(act);
                }

            }
            catch (Exception exp)
            {
                this.StopTimer();
                throw exp;
            }
            finally
            {
                e = null;
                activityName = string.Empty;
                eventType = string.Empty;
            }
        }

        /// <summary>
        /// Parses the Lines node from the Layout XML
        /// </summary>
        private void CreateWebViewLineObjects()
        {
            IEnumerable<XAttribute> e;
            try
            {
                // Adds one Line per Line child of the layout's Lines element, with its geometry,
                // label position and label flag. LineCol is not cleared here.
                XElement linesNode = _layoutXML.Root.Elements().Single(tmp => tmp.Name == "Lines");

                foreach (XElement line in linesNode.Elements().Where(tmp => tmp.Name == "Line"))
                {
                    SourceCode.Viewflow.Controls.Line l = new SourceCode.Viewflow.Controls.Line();
                    e = line.Attributes();
                    l.Name = e.Single(tmp => tmp.Name == "name").Value;
                    // The start and end values come from child elements, not attributes, and must
                    // be numeric.
                    l.StartX = (double)line.Elements()
                                                .Single(tmp => tmp.Name == "StartX");

                    l.StartY = (double)line.Elements()
                                                .Single(tmp => tmp.Name == "StartY");

                    l.EndX = (double)line.Elements()
                                                .Single(tmp => tmp.Name == "EndX");

                    l.EndY = (double)line.Elements()
                                                .Single(tmp => tmp.Name == "EndY");
                    XAttribute displayName = this.FindXAttributeCaseInsensitive(line.Attributes(), "displayName");
                    // The string cast on a null attribute gives null, so a line without a display
                    // name gets a null DisplayName.
                    l.DisplayName = (string)displayName;
                    // Data holds the route as a comma-separated coordinate list, kept as text on
                    // the line.
                    l.Coordinates = (string)line.Elements()
                                                    .Single(tmp => tmp.Name == "Data");
                    // The label position comes from the X and Y children of Label. It is stored on
                    // the LableX and LableY properties under their own spelling.
                    l.LableX = (double)line.Elements()
                                                        .Single(tmp => tmp.Name == "Label").Elements().Single(tmp => tmp.Name == "X");
                    l.LableY = (double)line.Elements()
                                                        .Single(tmp => tmp.Name == "Label").Elements().Single(tmp => tmp.Name == "Y");
                    // The bool cast throws FormatException unless moved is "true" or "false", in
                    // any letter case.
                    l.LabelMoved = (bool)line.Elements()
                                                        .Single(tmp => tmp.Name == "Label").Attributes().Single(tmp => tmp.Name == "moved");

                    // ID, StartActivity and EndActivity stay unset until the first instance update
                    // resolves them by name.
                    this.LineCol.Add(l);
                }
            }
            catch (Exception exp)
            {
                this.StopTimer();
                throw exp;
            }
            finally
            {
                e = null;
            }
        }

        /// <summary>
        /// Returns the last attribute whose local name matches, ignoring case, or null when none
        /// matches. When attributeValue is given, a match whose value differs from it, ignoring
        /// case, is dropped to null.
        /// </summary>
        private XAttribute FindXAttributeCaseInsensitive(IEnumerable<XAttribute> attributes, string attributeName, string attributeValue = null)
        {
            XAttribute result = null;
            // The loop does not stop at the first match. With displayName="A" and DISPLAYNAME="B"
            // present, the second one is returned.
            foreach (XAttribute att in attributes)
            {
                if (att.Name.LocalName.Equals(attributeName, StringComparison.InvariantCultureIgnoreCase) == true)
                {
                    result = att;
                }
            }
            if (attributeValue != null)
            {
                if (result != null && result.Value != null)
                {
                    if (result.Value.ToString().Equals(attributeValue, StringComparison.InvariantCultureIgnoreCase) == false)
                    {
                        result = null;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Parses the ActInsts node of the Instance XML
        /// </summary>
        private void UpdateWebViewActivityObjects()
        {
            // Rebuilds each WebView activity's instance list from ActInsts on every refresh. On
            // the first pass it also resolves each activity's ID and description from the instance
            // Activities element.
            IEnumerable<XElement> processNode;
            IEnumerable<XElement> actNode;
            IEnumerable<XElement> eventInstNode;
            string dataFields;

            SourceCode.Viewflow.Controls.ActivityInstance actIns;

            try
            {
                processNode = _instanceXML.Root.Elements().Where(tmp => tmp.Name == "Activities");
                actNode = _instanceXML.Root.Elements().Where(tmp => tmp.Name == "ActInsts");
                eventInstNode = _instanceXML.Root.Elements().Where(tmp => tmp.Name == "EventInsts");
                dataFields = string.Empty;

                foreach (SourceCode.Viewflow.Controls.Activity act in ActCol)
                {
                    if (this._firstUpdate == true)
                    {
                        XElement temp = null;
                        // The GUID match is tried only when some attribute value equals the text
                        // "Guid". Then every candidate element must carry a Guid attribute that
                        // parses, or the constructor throws.
                        if (processNode.Elements().Any(x => x.Attributes().Any(y => y.Value == "Guid")))
                        {
                            temp = processNode.Elements().FirstOrDefault(x => new Guid(x.Attribute("Guid").Value) == act.Guid);
                        }
                        // Name match by the exact, case-sensitive Name attribute. Every element
                        // must have a Name attribute, or the lambda throws.
                        XElement temptemp = processNode.Elements().FirstOrDefault(x => x.Attribute("Name").Value == act.Name);
                        // The name match is used only when no GUID match was found. In every other
                        // case the first element whose DisplayName equals the activity's display
                        // name, ignoring case, is taken, and First throws if there is none.
                        if (temp == null && temptemp != null)
                        {
                            temp = temptemp;
                        }
                        else
                        {
                            temp = processNode.Elements().First(x => this.FindXAttributeCaseInsensitive(x.Attributes(), "DisplayName", act.DisplayName) != null);
                        }
                        // ID and Description are required on the matched element. The ID is what
                        // ActInsts, lines and events use to refer to this activity.
                        act.ID = int.Parse(temp.Attribute("ID").Value);
                        act.Description = temp.Attribute("Description").Value;
                    }
                    // Instances are rebuilt from scratch on each refresh, so the list reflects
                    // only the current document.
                    act.ActInstances.Clear();
                    int maxIDProtect = -1;
                    // Every ActInsts child must carry ActID, or the filter throws.
                    foreach (XElement x in actNode.Elements().Where(tmp => tmp.Attribute("ActID").Value == act.ID.ToString()))
                    {
                        if (x.Attribute("ActID").Value == act.ID.ToString())
                        {
                            actIns = new SourceCode.Viewflow.Controls.ActivityInstance();
                            actIns.Activity = act;
                            actIns.StartDate = ParseDate(x.Attribute("StartDate").Value);
                            actIns.Status = Int32.Parse(x.Attribute("Status").Value);
                            if (x.Attributes().Any(tmp => tmp.Name == "Outcome"))
                            {
                                actIns.Outcome = x.Attribute("Outcome").Value;
                            }
                            // Only statuses 3 and 4 read a FinishDate. Any other status marks the
                            // instance as unfinished with DateTime.MinValue.
                            if (actIns.Status < 3 || actIns.Status > 4)
                            {
                                actIns.EndDate = DateTime.MinValue;
                            }
                            else
                                actIns.EndDate = ParseDate(x.Attribute("FinishDate").Value);
                            actIns.ID = Int32.Parse(x.Attribute("ActInstID").Value);

                            actIns.Status = Int32.Parse(x.Attribute("Status").Value);

                            // as lines are based off activity status must ensure last activity status is bound to the activity        
                            if (actIns.ID > maxIDProtect)
                            {
                                // The activity shows the status of its newest instance by
                                // ActInstID: instance 5 with status 4 and instance 9 with status 2
                                // leave the activity at status 2, whatever their order in the
                                // document.
                                maxIDProtect = actIns.ID;
                                act.Status = actIns.Status;
                            }

                            act.ActInstances.Add(actIns);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                this.StopTimer();
                throw e;
            }
            finally
            {
                processNode = null;
                actNode = null;
                dataFields = null;
                eventInstNode = null;
                actIns = null;
                actNode = null;
                processNode = null;
            }
        }

        /// <summary>
        /// Parses the LineInsts node of the Instance XML
        /// </summary>
        private void UpdateWebViewLineObjects()
        {
            // Rebuilds each WebView line's instance list from LineInsts. On the first pass it also
            // resolves line IDs and the activities at both ends.
            IEnumerable<XElement> lines;
            XElement lineInstNode, activityNode;
            IEnumerable<XAttribute> atts;

            SourceCode.Viewflow.Controls.LineInstance ls;
            try
            {

                lines = _instanceXML.Root.Elements().Where(tmp => tmp.Name == "Lines");
                // Single throws unless exactly one LineInsts element exists, even when it has no
                // children.
                lineInstNode = _instanceXML.Root.Elements().Single(tmp => tmp.Name == "LineInsts");
                activityNode = _layoutXML.Root.Elements().Single(tmp => tmp.Name == "Activities");

                // Lines loaded from a layout start with no instance list, so one is created on
                // first use and cleared on later refreshes.
                foreach (SourceCode.Viewflow.Controls.Line line in LineCol)
                {
                    // Clear the instance list

                    if (line.lineInstances != null)
                    {
                        line.lineInstances.Clear();
                    }
                    else
                    {
                        line.lineInstances = new List<LineInstance>();
                    }
                    if (this._firstUpdate == true)
                    {
                        // Lines are matched by the exact Name attribute. First throws if the
                        // instance's Lines element has no line of that name.
                        XElement temp = lines.Elements().First(x => x.Attribute("Name").Value == line.Name);
                        line.ID = Int32.Parse(temp.Attribute("ID").Value);
                        line.StartActivity = Int32.Parse(temp.Attribute("StartID").Value);
                        line.EndActivity = Int32.Parse(temp.Attribute("FinishID").Value);
                        // Resolving the endpoints needs activity IDs, so
                        // UpdateWebViewActivityObjects must have run first. First throws if no
                        // activity has the ID.
                        SourceCode.Viewflow.Controls.Activity a = ActCol.OfType<SourceCode.Viewflow.Controls.Activity>().First(s => s.ID == Convert.ToInt32(line.StartActivity));
                        SourceCode.Viewflow.Controls.Activity b = ActCol.OfType<SourceCode.Viewflow.Controls.Activity>().First(s => s.ID == Convert.ToInt32(line.EndActivity));
                        line.StartActivityType = a.Type;
                        // The endpoints are copied from the activities' layout positions, so lines
                        // can be drawn relative to the boxes they connect.
                        line.StartActivityPoint = new Point(a.X, a.Y);
                        line.EndActivityType = b.Type;
                        line.EndActivityPoint = new Point(b.X, b.Y);
                    }
                    // The line takes the Result of its highest LineInstID, the same rule the
                    // activities use for their status.
                    int maxID = -1;
                    foreach (XElement e in lineInstNode.Elements().Where(tmp => tmp.Name == "LineInst"))
                    {
                        atts = e.Attributes();
                        // Compared as text, so an ID written with leading zeros in the XML would
                        // not match.
                        if (atts.Single(tmp => tmp.Name == "LineID").Value == line.ID.ToString())
                        {
                            ls = new LineInstance();
                            // Assign ID from Instance XML                          
                            ls.ID = Int32.Parse(atts.Single(tmp => tmp.Name == "LineInstID").Value);
                            // Assign status
                            ls.Status = Int32.Parse(atts.Single(tmp => tmp.Name == "Result").Value);
                            // Start ActInstID
                            ls.StartActInstID = Int32.Parse(atts.Single(tmp => tmp.Name == "StartActInstID").Value);
                            // End ActInstID
                            ls.FinishActInstID = Int32.Parse(atts.Single(tmp => tmp.Name == "FinishActInstID").Value);

                            // Assign Status
                            if (ls.ID > maxID)
                            {
                                // Instances 3 with Result 1 and 7 with Result 0 leave the line's
                                // Status at 0.
                                line.Status = ls.Status;
                                maxID = ls.ID;
                            }

                            // Add instance to the collection of instances
                            line.lineInstances.Add(ls);

                        }
                    }
                }
            }
            catch (Exception e)
            {
                this.StopTimer();
                throw e;
            }
            finally
            {
                lines = null;
                lineInstNode = null;
                atts = null;
            }
        }
        /// <summary>
        /// Parses the Events node of the instance XML
        /// </summary>
        private void UpdateWebViewEventObjects()
        {

            // Reads event definitions from the instance Events element and attaches each to its
            // activity on the first update. On every update it rebuilds each event's instance list
            // from EventInsts.
            XElement temp;

            XElement layoutEventsNode;
            XElement instanceEventsNode;
            IEnumerable<XAttribute> atts;
            SourceCode.Viewflow.Controls.Event evt;
            SourceCode.Viewflow.Controls.EventInstance eventInst;
            
            try
            {
                // add all events to event collection on first load
                layoutEventsNode = _instanceXML.Root.Elements().Single(tmp => tmp.Name == "Events");
                // Both the Events and EventInsts elements are required; Single throws when either
                // is missing or repeated.
                instanceEventsNode = _instanceXML.Root.Elements().Single(tmp => tmp.Name == "EventInsts");
                // Events are attached only once. On later refreshes the existing Event objects are
                // reused and only their instance lists change.
                if (this._firstUpdate == true)
                {
                    foreach (XElement n in layoutEventsNode.Elements().Where(tmp => tmp.Name == "Event"))
                    {
                        evt = new SourceCode.Viewflow.Controls.Event();
                        atts = n.Attributes();
                        evt.Name = atts.Single(tmp => tmp.Name == "Name").Value;
                        evt.ID = Int32.Parse(atts.Single(tmp => tmp.Name == "ID").Value);
                        evt.ActivityID = Int32.Parse(atts.Single(tmp => tmp.Name == "ActID").Value);

                        // Single throws if no activity, or more than one, has that ID. Activity
                        // IDs must be resolved first by UpdateWebViewActivityObjects.
                        SourceCode.Viewflow.Controls.Activity Activity = ActCol.OfType<SourceCode.Viewflow.Controls.Activity>().Single(s => s.ID == Convert.ToInt32(evt.ActivityID));
                        Activity.Events.Add(evt);
                    }
                }
                // add all event instance nodes to its parent event
                foreach (SourceCode.Viewflow.Controls.Activity actTemp in ActCol)
                {
                    foreach (SourceCode.Viewflow.Controls.Event eventTemp in actTemp.Events)
                    {
                        // Each refresh starts the event's instance list again from an empty list.
                        eventTemp.EventInsts.Clear();


                        // Every EventInsts child must carry EventID, or the filter throws.
                        foreach (XElement x in instanceEventsNode.Elements().Where(tmp => tmp.Attribute("EventID").Value == eventTemp.ID.ToString()))
                        {
                            eventInst = new SourceCode.Viewflow.Controls.EventInstance();
                            Int32 maxIDProtect = -1;
                            // EventInstID, Status, StartDate and FinishDate are all optional here.
                            // Missing values leave the EventInstance defaults in place.
                            if (x.Attributes().Any(tmp => tmp.Name == "EventInstID"))
                            {
                                eventInst.ID = Int32.Parse(x.Attribute("EventInstID").Value);
                            }
                            if (x.Attributes().Any(tmp => tmp.Name == "Status") && !String.IsNullOrEmpty(x.Attribute("Status").Value))
                            {
                                eventInst.Status = Int32.Parse(x.Attribute("Status").Value);
                            }
                            
                            // as lines are based off activity status must ensure last activity status is bound to the activity  
                            if (eventInst.ID > maxIDProtect)
                            {
                                eventTemp.Status = eventInst.Status;
                                maxIDProtect = eventInst.ID;
                            }
                            // A date is parsed only when the attribute is present and non-empty.
                            if (x.Attributes().Any(tmp => tmp.Name == "StartDate") && !String.IsNullOrEmpty(x.Attribute("StartDate").Value))
                            {
                                eventInst.StartDate = ParseDate(x.Attribute("StartDate").Value);
                            }
                            if (x.Attributes().Any(tmp => tmp.Name == "FinishDate") && !String.IsNullOrEmpty(x.Attribute("FinishDate").Value))
                            {
                                eventInst.EndDate = ParseDate(x.Attribute("FinishDate").Value);
                            }


                            eventTemp.EventInsts.Add(eventInst);

                        }
                    }

                }
            }
            catch(Exception e)
            {
                this.StopTimer();
                throw e;
            }
            finally
            {
                temp = null;
                layoutEventsNode = null;
                instanceEventsNode = null;
                atts = null;
                evt = null;
                eventInst = null;
            }
        }

        /// <summary>
        /// Copies outcome values from the Outcomes element onto the matching activity instances. It
        /// matches on ActInstID and runs after both view types' activity updates.
        /// </summary>
        private void UpdateActivityInstancesOucome()
        {
            // ElementAt(0) on the document's elements is its root, so this finds the Outcomes
            // children of the root.
            IEnumerable<XElement> outcomeNode = _instanceXML.Elements().ElementAt(0).Elements().Where(x => x.Name == "Outcomes");

            // With no Outcomes element nothing changes, and instances keep any Outcome read from
            // their own attribute.
            if (outcomeNode.Count() > 0)
            {
                //create a dictionary
                Dictionary<int, string> ocDictionary = new Dictionary<int, string>();
                // Dictionary.Add throws ArgumentException if two outcomes share an ActInstID, and
                // Int32.Parse throws on a non-numeric ID.
                foreach (XElement x in outcomeNode.Elements())
                {
                    //using linq to XML 
                    ocDictionary.Add(Int32.Parse(x.Attribute("ActInstID").Value), x.Attribute("Value").Value);
                }
                //iterate dictionary to populate outcome of ActInsts
                bool isLast = false;
                // For each outcome, the search stops at the first activity instance with that ID.
                // The instance's value is overwritten with the outcome's.
                foreach (KeyValuePair<int, string> kvp in ocDictionary)
                {
                    foreach (SourceCode.Viewflow.Controls.Activity a in ActCol)
                    {
                        foreach (SourceCode.Viewflow.Controls.ActivityInstance actins in a.ActInstances)
                        {

                            // An outcome whose ActInstID matches no instance is ignored.
                            if (actins.ID == kvp.Key)
                            {
                                isLast = true;
                                actins.Outcome = kvp.Value;
                                // break the loops
                                break;
                            }
                        }
                        // break for outer loop when actins.ID == kvp.Key
                        if (isLast)
                        {
                            // Resets the flag before leaving the activity loop, so the next
                            // outcome starts its search clean.
                            isLast = false;
                            break;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Parses the Activities node from the Layout XML
        /// </summary>
        private void CreateProcessViewActivityObjets()
        {
            // Builds the ProcessView activity list from Process/Acts in the layout. Each activity
            // gets its name, position, icon, start flag and events, with IDs taken from the
            // ActInsts and EventInsts copies inside the layout document.
            Activity act;
            IEnumerable<XAttribute> atts;
            Event evt;
            string eventType = string.Empty;
            string isServerEvent;

            //XMLElements
            IEnumerable<XElement> actInsts = _layoutXML.Root.Elements().Where(tmp => tmp.Name == "ActInsts");
            // Both sequences are lazy, so they are only evaluated inside the loop. An empty result
            // simply leaves the IDs unset.
            IEnumerable<XElement> evtInsts = _layoutXML.Root.Elements().Where(tmp => tmp.Name == "EventInsts");

            try
            {

                // Clearing first means a repeated layout parse replaces the activity list instead
                // of adding to it.
                ActCol.Clear();

                // Each Activity
                foreach (XElement p in _layoutXML.Root.Element("Process").Element("Acts").Elements())
                {
                    // Unlike the WebView builder, this does not create an ActInstances list.
                    // UpdateProcessViewActivityObjets calls Clear on it.
                    act = new Activity();
                    act.Events = new List<SourceCode.Viewflow.Controls.Event>();
                    atts = p.Attributes();

                    // Name is required; Single throws if it is missing.
                    act.Name = p.Attributes().Single(tmp => tmp.Name == "Name").Value;
                    XAttribute displayName = this.FindXAttributeCaseInsensitive(atts, "displayName");
                    if (displayName != null)
                    {
                        act.DisplayName = displayName.Value;
                    }
                    else
                    {
                        act.DisplayName = act.Name;
                    }

                    // Get the ID of the Activity from the instance xml.
                    if (actInsts.Elements().Any(x => x.Attribute("ActName").Value == act.Name))
                    {
                        // The ID comes from the first ActInsts entry with the same ActName.
                        // Activities that have never run keep their default ID until an instance
                        // update finds them.
                        act.ID = Int32.Parse(actInsts.Elements().First(x => x.Attribute("ActName").Value == act.Name).Attribute("ActID").Value);
                    }

                    // The activity counts as server-side unless one of its events turns out to be
                    // a ClientEvent.
                    isServerEvent = "ServerSide";
                    // Check to see if the activity is maximized.
                    if (atts.Any(tmp => tmp.Name == "Max"))
                    {
                        // Max is optional. Boolean.Parse accepts "true" or "false" in any letter
                        // case and throws on anything else.
                        act.Maximized = Boolean.Parse(
                                            atts.Single(tmp => tmp.Name == "Max")
                                                .Value);
                    }

                    // Only the exact lower-case text "true" opens the activity. Any other value,
                    // or no StrOpn attribute, leaves it closed.
                    if (p.Attributes().Any(x => x.Name == "StrOpn"))
                    {
                        if (p.Attribute("StrOpn").Value == "true")
                        {
                            act.IsOpen = true;
                        }
                        else
                        {
                            act.IsOpen = false;
                        }
                    }
                    else
                    {
                        act.IsOpen = false;
                    }
                    act.ViewType = "ProcessView";
                    // The start activity is named by the Start attribute on the root's first child
                    // element. The Start attribute is optional.
                    if (_layoutXML.Root.Elements().ElementAt(0).Attributes().Any(x => x.Name == "Start"))
                    {
                        if (_layoutXML.Root.Elements().ElementAt(0).Attributes().First(x => x.Name == "Start").Value == act.Name)
                        {
                            act.IsStart = true;
                        }
                    }
                    // Start activities get a dedicated icon; all others share the default activity
                    // icon.
                    if (act.IsStart)
                    {
                        act.Icon = new BitmapImage(new Uri(_websiteURL + "images/start_new.PNG",
                                                               UriKind.Absolute));
                    }
                    else
                    {
                        act.Icon = new BitmapImage(new Uri(_websiteURL + "images/DefaultActivity.png", UriKind.Absolute));
                    }

                    // Each Activity Attribute
                    act.Name = (string)atts.Single(tmp => tmp.Name == "Name");
                    // Repeats the name and display-name lookup done above, with the same result.
                    displayName = this.FindXAttributeCaseInsensitive(atts, "displayName");
                    if (displayName != null)
                    {
                        act.DisplayName = displayName.Value;
                    }
                    else
                    {
                        act.DisplayName = act.Name;
                    }
                    // The string cast on a missing Desc attribute gives null, but Single throws
                    // first if Desc is absent.
                    act.Description = (string)atts.Single(tmp => tmp.Name == "Desc");
                    // Loc "100,40" with Size "120,60" gives the four-value string "100,40,120,60",
                    // position followed by size.
                    act.Coordinates = (string)atts.Single(tmp => tmp.Name == "Loc") + "," + (string)atts.Single(tmp => tmp.Name == "Size");
                    if (atts.Any(tmp => tmp.Name == "ExpDur"))
                    {
                        // ExpDur is read as whole minutes: "30" gives a 30-minute TimeSpan.
                        act.ExpectedDuration = new TimeSpan(0, Int32.Parse(atts.Single(tmp => tmp.Name == "ExpDur").Value), 0);
                    }
                    // Assign Each Event To Parent
                    foreach (XElement events in p.Elements("Evt"))
                    {
                        // Each Evt child becomes an Event linked back to this activity. Its ID
                        // comes from the layout's event instance data when a match exists.
                        evt = new SourceCode.Viewflow.Controls.Event();
                        IEnumerable<XAttribute> eventAttrs = events.Attributes();
                        // Name is required, but an empty value leaves evt.Name at its default.
                        if (!String.IsNullOrEmpty(eventAttrs.Single(tmp => tmp.Name == "Name").Value))
                        {
                            evt.Name = eventAttrs.Single(tmp => tmp.Name == "Name").Value;
                        }
                        // Assign Event ID
                        if (evtInsts.Elements().Any(x => x.Attribute("ActName").Value == act.Name))
                        {
                            // An ID is assigned only when some event instance of this activity
                            // carries the same EventName. Otherwise the event keeps its default ID
                            // until instance data supplies one.
                            if (evtInsts.Elements().Where(x => x.Attribute("ActName").Value == act.Name).Any(x => x.Attribute("EventName").Value == evt.Name))
                            {
                                IEnumerable<XElement> tmpxelements = evtInsts.Elements().Where(x => x.Attribute("ActName").Value == act.Name);
                                // When the activity has more than one event instance, the first
                                // one's EventID is used, whichever event name it carries. With
                                // exactly one, Single picks it by name.
                                if (tmpxelements.Count() > 1)
                                {
                                    evt.ID = Int32.Parse(tmpxelements.ElementAt(0).Attribute("EventID").Value);
                                }
                                else
                                {
                                    evt.ID = Int32.Parse(evtInsts.Elements().Where(x => x.Attribute("ActName").Value == act.Name).Single(x => x.Attribute("EventName").Value == evt.Name).Attribute("EventID").Value);
                                }

                            }
                        }
                        // Type is required; Single throws if it is missing. Any ClientEvent
                        // switches the whole activity to ClientSide.
                        if (!string.IsNullOrEmpty(eventAttrs.Single(tmp => tmp.Name == "Type").Value))
                        {
                            evt.Type = eventAttrs.Single(tmp => tmp.Name == "Type").Value;

                            if (eventAttrs.Single(tmp => tmp.Name == "Type").Value == "ClientEvent")
                            {
                                isServerEvent = "ClientSide";
                            }
                        }
                        if (eventAttrs.Any(tmp => tmp.Name == "EventType"))
                        {
                            if (!string.IsNullOrEmpty(eventAttrs.Single(tmp => tmp.Name == "EventType").Value))
                            {
                                evt.Template = eventAttrs.Single(tmp => tmp.Name == "EventType").Value;
                            }
                        }
                        if (eventAttrs.Any(tmp => tmp.Name == "Desc"))
                        {
                            evt.Description = eventAttrs.Single(tmp => tmp.Name == "Desc").Value;
                        }
                        else
                        {
                            evt.Description = "";
                        }
                        if (eventAttrs.Any(tmp => tmp.Name == "ExpDur"))
                        {
                            evt.ExpectedDuration = new TimeSpan(0, Int32.Parse(eventAttrs.Single(tmp => tmp.Name == "ExpDur").Value), 0);
                        }
                        // Repeats the EventType read above without the empty check, so an empty
                        // EventType ends up as an empty Template.
                        if (eventAttrs.Any(tmp => tmp.Name == "EventType"))
                        {
                            evt.Template = eventAttrs.Single(tmp => tmp.Name == "EventType").Value;
                        }
                        evt.Website = _websiteURL;
                        // A non-null template is looked up in the icon map by Name. No match
                        // leaves the icon unset, and a match without icon16 makes Single throw.
                        if (evt.Template != null)
                        {
                            IEnumerable<XAttribute> xtemp = iconMap.Root.Element("ProcessView").Element("EventTemplates").Elements().Where(x => x.Attribute("Name").Value == evt.Template).Attributes();
                            if (xtemp.Any())
                            {
                                evt.Icon = new BitmapImage(new Uri(_websiteURL + "images/Studio/" + 
                                        xtemp.Single(x => x.Name == "icon16").Value, UriKind.Absolute));
                            }
                        }
                        else
                        {
                            // Without a template, the icon is chosen from the event type, and
                            // unknown types get a generic placeholder.
                            switch (evt.Type)
                            {
                                case "ClientEvent":
                                    evt.Icon = new BitmapImage(new Uri(_websiteURL + "images/Studio/ClientEvent.png", UriKind.Absolute));
                                    break;
                                case "ServerEvent":
                                    evt.Icon = new BitmapImage(new Uri(_websiteURL + "images/Studio/DefaultServerEventCodeWizard.png", UriKind.Absolute));
                                    break;
                                default:
                                    evt.Icon = new BitmapImage(new Uri(_websiteURL + "images/Studio/GenericEventPlaceHolder16.png", UriKind.Absolute));
                                    break;
                            }
                        }

                        // Assign To Parent
                        evt.Activity = act;
                        // The parent activity's list receives the event in the same order as the
                        // Evt elements.
                        act.Events.Add(evt);
                    }
                    // Set after all events are scanned, so a single ClientEvent anywhere in the
                    // activity decides the result.
                    act.Type = isServerEvent;
                    ActCol.Add(act);
                }
            }
            catch (Exception exp)
            {
                this.StopTimer();
                throw exp;
            }
            finally
            {
                atts = null;
                act = null;
                evt = null;
                eventType = string.Empty;
                isServerEvent = string.Empty;
                actInsts = null;
            }
        }

        /// <summary>
        /// Parses the Lines node from the Layout XML
        /// </summary>
        private void CreateProcessViewLineObjects()
        {
            // Builds one Line per Process/Lines/Line element in the layout, with its label,
            // endpoint names, anchor sides and route coordinates. The route comes from one of
            // three sources, tried in a fixed order.
            string eventType = string.Empty;

            string start = string.Empty;
            string end = string.Empty;

            try
            {
                // Each Line In Collection
                foreach (XElement x in
                                _layoutXML.Root.Element("Process").Element("Lines").Elements().Where(tmp => tmp.Name == "Line"))
                {
                    // Each line is added to LineCol after its coordinates are set; LineCol is not
                    // cleared here.
                    SourceCode.Viewflow.Controls.Line line = new SourceCode.Viewflow.Controls.Line();
                    System.Windows.Point point = new System.Windows.Point();


                    IEnumerable<XAttribute> attrs = x.Attributes();

                    // Each Line needs a Label child with Label, Rot and Loc attributes; a missing
                    // one throws NullReferenceException.
                    line.DisplayName = x.Element("Label").Attribute("Label").Value;

                    int temp = 0;
                    // A Rot value that does not parse leaves LabelRotation at its default.
                    if (Int32.TryParse(x.Element("Label").Attribute("Rot").Value, out temp))
                    {
                        line.LabelRotation = temp;
                    }

                    line.Name = x.Attribute("Name").Value;

                    // Padding ",0,0" gives GetPoints an even count. Loc "120,45" becomes
                    // "120,45,0,0", which yields (120,45) and (0,0), and the first point is the
                    // label's position.
                    line.LabelPoints = x.Element("Label").Attribute("Loc").Value + ",0,0";

                    List<Point> labelLine = new List<Point>();
                    labelLine = GetPoints(line.LabelPoints);
                    line.LableX = labelLine[0].X;
                    line.LableY = labelLine[0].Y;

                    // Endpoints are kept as activity names. The ProcessView code here resolves no
                    // activity IDs or positions for lines.
                    start = (string)attrs.Single(tmp => tmp.Name == "Start");
                    end = (string)attrs.Single(tmp => tmp.Name == "End");

                    line.StartActivityName = start;
                    line.EndActivityName = end;



                    // Without an Anchor child, both ends default to "top".
                    XElement lineAnchor = x.Element("Anchor");
                    if (lineAnchor != null)
                    {
                        line.StartDirectionMax = lineAnchor.Attribute("Start").Value;
                    }
                    else
                    {
                        // "top" matches none of the cases in ConvertToOrientation, so it maps to
                        // None and AdjustPoint leaves that end point as it is.
                        line.StartDirectionMax = "top";
                    }
                    if (lineAnchor != null)
                    {
                        line.EndDirectionMax = lineAnchor.Attribute("End").Value;
                    }
                    else
                    {
                        line.EndDirectionMax = "top";
                    }


                    // An explicit Coords route on the anchor wins. Next comes a route computed
                    // from LineStart and the activity boxes, and last a zero route.
                    if (lineAnchor != null && lineAnchor.Attributes().Any(tmp => tmp.Name == "Coords"))
                    {
                        // Coords uses '+' between values: "10+20+30+40" becomes "10,20,30,40".
                        line.Coordinates = lineAnchor.Attribute("Coords").Value.Replace('+', ',');
                    }
                    else if (x.Attributes().Any(tmp => tmp.Name == "LineStart"))
                    {
                        // LineStart and LineEnd are offsets from each activity's top-left corner.
                        // All six attributes must be present once LineStart exists.
                        point = this.ConvertToPoint(x.Attribute("LineStart").Value);
                        System.Windows.Point activityStartPoint = this.ConvertToPoint(x.Attribute("ActivityStartLoc").Value);
                        System.Windows.Size activityStartSize = this.ConvertToSize(x.Attribute("ActivityStartSize").Value);
                        System.Windows.Point point2 = this.ConvertToPoint(x.Attribute("LineEnd").Value);
                        System.Windows.Point activityFinishPoint = this.ConvertToPoint(x.Attribute("ActivityEndLoc").Value);
                        System.Windows.Size activityFinishSize = this.ConvertToSize(x.Attribute("ActivityEndSize").Value);

                        ConnectorInfo first = new ConnectorInfo
                        {
                            DesignerItemLeft = activityStartPoint.X,
                            DesignerItemTop = activityStartPoint.Y,
                            DesignerItemSize = activityStartSize,
                            Orientation = this.ConvertToOrientation(line.StartDirectionMax),
                        };
                        // LineStart "60,0" on an activity at "100,40" gives (160,40), which
                        // AdjustPoint then keeps on the side the connector faces.
                        first.Position = this.AdjustPoint(first, new System.Windows.Point(point.X + activityStartPoint.X, point.Y + activityStartPoint.Y));

                        ConnectorInfo second = new ConnectorInfo
                        {
                            DesignerItemLeft = activityFinishPoint.X,
                            DesignerItemTop = activityFinishPoint.Y,
                            DesignerItemSize = activityFinishSize,
                            Orientation = this.ConvertToOrientation(line.EndDirectionMax),
                        };
                        second.Position = this.AdjustPoint(second, new System.Windows.Point(point2.X + activityFinishPoint.X, point2.Y + activityFinishPoint.Y));
                        

                        // The route between the two connector points comes from PathFinder as a
                        // list of corner points.
                        List<System.Windows.Point> controlPoints = SourceCode.Viewflow.SLViewer.Controls.PathFinder.GetConnectionLine(first, second, false);

                        Utilities.CorrectLines(labelLine);
                        // Points are cleaned up in place before they are serialised, so only the
                        // remaining points are written into the coordinate string.
                        Utilities.RemoveUnessecaryPoints(controlPoints);

                        // Serialises the route as "x,y,x,y" with values rounded to integers.
                        // Convert.ToInt32 rounds halves to even, so 2.5 becomes 2 and 3.5 becomes
                        // 4.
                        System.Text.StringBuilder builder = new System.Text.StringBuilder();
                        foreach (System.Windows.Point p in controlPoints)
                        {
                            builder.Append(Convert.ToInt32(p.X));
                            builder.Append(",");
                            builder.Append(Convert.ToInt32(p.Y));
                            builder.Append(",");
                        }
                        // Drops the trailing comma. An empty route leaves an empty string.
                        if (controlPoints.Count > 0)
                        {
                            builder.Remove(builder.Length - 1, 1);
                        }
                        line.Coordinates = builder.ToString();

                        
                    }
                    else
                    {
                        // A line with neither anchor coordinates nor LineStart gets a zero-length
                        // route at the origin.
                        line.Coordinates = "0,0,0,0";
                    }
                    this.LineCol.Add(line);
                }
            }
            catch (Exception exp)
            {
                this.StopTimer();
                throw exp;
            }
            finally
            {
                start = string.Empty;
                end = string.Empty;
                eventType = string.Empty;
            }
        }

        /// <summary>
        /// Maps anchor names to connector sides. The match is case-sensitive, and anything other
        /// than Up, Down, Left or Right, including "top", gives None.
        /// </summary>
        private ConnectorOrientation ConvertToOrientation(string value)
        {
            switch (value)
            {
                case "Up":
                    // The line comes out of the top of the button.
                    return ConnectorOrientation.Top;
                case "Down":
                    // The line comes out of the bottom of the button.
                    return ConnectorOrientation.Bottom;
                case "Left":
                    // The line comes out of the left of the button.
                    return ConnectorOrientation.Left;
                case "Right":
                    // The line comes out of the right of the button.
                    return ConnectorOrientation.Right;
                default:
                    return ConnectorOrientation.None;
            }
        }

        /// <summary>
        /// Parses "width,height" into a Size. Text with no comma gives an empty Size of 0 by 0,
        /// values after the second are ignored, and negative or non-numeric values throw.
        /// </summary>
        private System.Windows.Size ConvertToSize(string value)
        {
            char[] seperator = { ',' };
            string[] valueArray;
            if (value.Contains(","))
            {
                valueArray = value.Split(seperator);
                return new System.Windows.Size(Double.Parse(valueArray[0]), Double.Parse(valueArray[1]));
            }
            else
            {
                return new System.Windows.Size();
            }
        }

        /// <summary>
        /// Parses "x,y" into a Point. Text with no comma gives (0,0), and values after the second
        /// are ignored.
        /// </summary>
        private System.Windows.Point ConvertToPoint(string value)
        {
            char[] seperator = { ',' };
            string[] valueArray;
            if (value.Contains(","))
            {
                valueArray = value.Split(seperator);
                return new System.Windows.Point(Double.Parse(valueArray[0]), Double.Parse(valueArray[1]));
            }
            else
            {
                return new System.Windows.Point();
            }
        }

        #region Adjust the line Start/End points
        /// <summary>
        /// Keeps the line position on the side of the activity the connector is located on
        /// </summary>
        /// <param name="info">The connector and the activity it belongs to</param>
        /// <param name="linePosition">The point to adjust</param>
        /// <returns>New point adjusted</returns>
        private System.Windows.Point AdjustPoint(ConnectorInfo info, System.Windows.Point linePosition)
        {
            // Connected to left, always go 'down' or 'negative' direction from edge of Designeritem
            if (info.Orientation == ConnectorOrientation.Left)
            {
                // Left side: an x left of the box's left edge is moved onto that edge. Left 100
                // and x 90 give x 100, while x 110 is kept.
                if (linePosition.X < info.DesignerItemLeft)
                {
                    linePosition = new System.Windows.Point(info.DesignerItemLeft, linePosition.Y);
                }

            }
            else if (info.Orientation == ConnectorOrientation.Right)
            {
                // Right side: an x beyond left plus width is moved onto the right edge, and points
                // inside are kept.
                if (linePosition.X > info.DesignerItemLeft + info.DesignerItemSize.Width)
                {
                    linePosition = new System.Windows.Point(info.DesignerItemLeft + info.DesignerItemSize.Width, linePosition.Y);
                }
            }
            else if (info.Orientation == ConnectorOrientation.Top)
            {
                // Top side: a y above the box's top is moved onto the top edge.
                if (linePosition.Y < info.DesignerItemTop)
                {
                    linePosition = new System.Windows.Point(linePosition.X, info.DesignerItemTop);
                }
            }
            else if (info.Orientation == ConnectorOrientation.Bottom)
            {
                // Bottom side, with top 40 and height 60: y 110 becomes 95, five pixels inside the
                // bottom edge, and y 70, inside the box, becomes 40, the top edge. y 100 exactly
                // or y 40 exactly is left as is.
                if (linePosition.Y > info.DesignerItemTop + info.DesignerItemSize.Height)
                {
                    linePosition = new System.Windows.Point(linePosition.X, info.DesignerItemTop + info.DesignerItemSize.Height - 5);
                }
                else if (linePosition.Y < info.DesignerItemTop + info.DesignerItemSize.Height && linePosition.Y > info.DesignerItemTop)
                {
                    linePosition = new System.Windows.Point(linePosition.X, info.DesignerItemTop);
                }
            }
            return linePosition;
        }



        #endregion

        /// <summary>
        /// Parses the ActInsts node of the Instance XML
        /// </summary>
        private void UpdateProcessViewActivityObjets()
        {
            // Rebuilds the ProcessView activity and event instance lists from the instance
            // document. It also links event instances to their activity instances through the
            // optional Links element.
            List<Tuple<int, int>> links = new List<Tuple<int, int>>();

            // Update Each Activity

            IEnumerable<XElement> activityInstanceNode,
                                                layoutActivitiesNode,
                                                layoutProcessNode,
                                                eventInstNode,
                                                layoutEventNode,
                                                linksNode;
            SourceCode.Viewflow.Controls.EventInstance evtInst = null;
            SourceCode.Viewflow.Controls.ActivityInstance actIns = null;


            try
            {
                // Assigned but not read later; layoutEventNode and layoutActivitiesNode are
                // likewise never assigned a value.
                layoutProcessNode = _instanceXML.Root.Element("Process").Elements().Where(tmp => tmp.Name == "Acts");
                activityInstanceNode = _instanceXML.Root.Elements().Where(tmp => tmp.Name == "ActInsts");
                // EventInsts is required; Element returns null when it is missing, and Elements
                // then throws.
                eventInstNode = _instanceXML.Root.Element("EventInsts").Elements();
                linksNode = null;
                // Links is optional. Each child pairs an ActInstID with an EvtInstID and is
                // collected before the activity loop.
                if (_instanceXML.Root.Elements().Any(x => x.Name == "Links"))
                {
                    linksNode = _instanceXML.Root.Element("Links").Elements();
                    foreach (XElement xEle in linksNode)
                    {
                        links.Add(new Tuple<int, int>((int.Parse(xEle.Attribute("ActInstID").Value)),
                                                       (int.Parse(xEle.Attribute("EvtInstID").Value))));
                    }
                }
                

                // The ID is refreshed from ActInsts on every pass, so activities that start
                // running after the first load get their ID.
                foreach (SourceCode.Viewflow.Controls.Activity act in ActCol)
                {
                    if (activityInstanceNode.Elements().Any(x => x.Attribute("ActName").Value == act.Name))
                    {
                       act.ID = int.Parse(activityInstanceNode.Elements().First(x => x.Attribute("ActName").Value == act.Name).Attribute("ActID").Value);
                    }
                    // Calls Clear on the list directly; CreateProcessViewActivityObjets does not
                    // create it.
                    act.ActInstances.Clear();
                    int maxIDProtect = -1;
                    // Update Each Activity Instance
                    foreach (XElement p in activityInstanceNode.Elements().Where(tmp => tmp.Name == "ActInst").Where(tmp => tmp.Attribute("ActName").Value == act.Name.ToString()))
                    {
                        // Instances are selected by ActName, so renamed activities or two
                        // activities sharing a name would share instances.
                        if (p.Attributes().Single(tmp => tmp.Name == "ActName").Value == act.Name)
                        {
                            actIns = new SourceCode.Viewflow.Controls.ActivityInstance();
                            actIns.Activity = act;
                            actIns.StartDate = ParseDate(p.Attributes().Single(tmp => tmp.Name == "StartDate").Value);
                            actIns.Status = Int32.Parse(p.Attributes().Single(tmp => tmp.Name == "Status").Value);
                            if (p.Attributes().Any(tmp => tmp.Name == "Outcome"))
                            {
                                actIns.Outcome = p.Attribute("Outcome").Value;
                            }
                            // Only statuses 3 and 4 read a FinishDate, the same rule the WebView
                            // parser uses.
                            if (actIns.Status < 3 || actIns.Status > 4)
                            {
                                actIns.EndDate = DateTime.MinValue;
                            }
                            else
                                actIns.EndDate = ParseDate(p.Attributes().Single(tmp => tmp.Name == "FinishDate").Value);
                            actIns.ID = Int32.Parse(p.Attribute("ActInstID").Value);

                            actIns.Status = Int32.Parse(p.Attributes().Single(tmp => tmp.Name == "Status").Value);


                            // as lines are based off activity status must ensure last activity status is bound to the activity        
                            if (actIns.ID > maxIDProtect)
                            {
                                maxIDProtect = actIns.ID;
                                // The activity keeps the status of its highest ActInstID, whatever
                                // the order of the instances in the document.
                                if (act.Status != actIns.Status)
                                {
                                    act.Status = actIns.Status;
                                }
                            }

                            // The ActID of each matched instance is copied onto the activity
                            // again, keeping it in line with the instance data.
                            act.ID = Int32.Parse(p.Attributes().Single(tmp => tmp.Name == "ActID").Value);
                            act.ActInstances.Add(actIns);
                        }
                    }




                    // Update Event

                    foreach (SourceCode.Viewflow.Controls.Event evt in act.Events)
                    {
                        // Each event's instance list is rebuilt from EventInsts on every refresh.
                        evt.EventInsts.Clear();

                        IEnumerable<XElement> eventsNode = _instanceXML.Root.Element("EventInsts").Elements();

                        foreach (XElement evtNode in eventsNode)
                        {
                            int maxIDProtectEvt = -1;
                            {
                                // Event instances are matched on both ActName and EventName, and
                                // both attributes are required on every EventInsts child.
                                if (evtNode.Attributes().Single(tmp => tmp.Name == "ActName").Value == act.Name)
                                {
                                    if (evtNode.Attributes().Single(tmp => tmp.Name == "EventName").Value == evt.Name)
                                    {
                                        evtInst = new SourceCode.Viewflow.Controls.EventInstance();
                                        // EventInstID is required here, unlike in the WebView
                                        // event parser.
                                        evtInst.ID = Int32.Parse(evtNode.Attributes().Single(tmp => tmp.Name == "EventInstID").Value);
                                        if (evtNode.Attributes().Any(x => x.Name == "StartDate"))
                                        {
                                            evtInst.StartDate = ParseDate(evtNode.Attributes().Single(tmp => tmp.Name == "StartDate").Value);
                                        }
                                        evtInst.Status = Int32.Parse(evtNode.Attribute("Status").Value);
                                        // For events, statuses 2 and 3 are the finished range,
                                        // unlike 3 and 4 for activities. A finished instance
                                        // without FinishDate keeps the default EndDate.
                                        if (evtInst.Status < 2 || evtInst.Status > 3)
                                        {
                                            evtInst.EndDate = DateTime.MinValue;
                                        }
                                        else if (evtNode.Attributes().Any(x => x.Name == "FinishDate"))
                                        {
                                            evtInst.EndDate = ParseDate(evtNode.Attributes().Single(tmp => tmp.Name == "FinishDate").Value);
                                        }
                                        // The event's ID is overwritten from the instance data,
                                        // replacing whatever the layout pass assigned.
                                        evt.ID = Int32.Parse(evtNode.Attributes().Single(tmp => tmp.Name == "EventID").Value);
                                        if (evtNode.Attributes().Any(x => x.Name == "EventInstID"))
                                        {
                                            evtInst.ID = Int32.Parse(evtNode.Attribute("EventInstID").Value);
                                            if (evtInst.ID > maxIDProtectEvt)
                                            {
                                                maxIDProtectEvt = evtInst.ID;
                                                if (evt.Status != evtInst.Status)
                                                {
                                                    evt.Status = evtInst.Status;
                                                }
                                            }
                                        }
                                        evt.Status = Int32.Parse(evtNode.Attribute("Status").Value);
                                        // If several links name this event instance, the last one
                                        // in the Links element decides its ActivityInstanceID.
                                        foreach (Tuple<int, int> t in links)
                                        {
                                            if (t.Item2 == evtInst.ID)
                                            {
                                                evtInst.ActivityInstanceID = t.Item1;
                                            }
                                        }
                                        evt.EventInsts.Add(evtInst);
                                    }
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception exp)
            {
                this.StopTimer();
                throw exp;
            }
            finally
            {
                actIns = null;
                evtInst = null;
                eventInstNode = null;
                activityInstanceNode = null;
                layoutEventNode = null;
                layoutActivitiesNode = null;
                layoutProcessNode = null;
                activityInstanceNode = null;
            }

        }

        /// <summary>
        /// Parses the LineInsts node from the instance XML
        /// </summary>
        private void UpdateProcessViewLineObjects()
        {
            // Assigned but not read.
            IEnumerable<XElement> linesNode = _instanceXML.Root.Elements().Where(tmp => tmp.Name == "Lines");

            IEnumerable<XAttribute> atts;
            // Single throws unless exactly one LineInsts element exists.
            XElement lineInstNode = _instanceXML.Root.Elements().Single(tmp => tmp.Name == "LineInsts");
            SourceCode.Viewflow.Controls.LineInstance ls;
            try
            {


                // Creates the instance list when missing and clears it otherwise, so each line
                // reflects only the current document.
                foreach (SourceCode.Viewflow.Controls.Line line in LineCol)
                {

                    if (line.lineInstances != null)
                    {
                        // Clear the instances list
                        line.lineInstances.Clear();
                    }
                    else
                    {
                        line.lineInstances = new List<LineInstance>();
                    }
                    // The line ID comes from the first LineInsts entry carrying this line's
                    // LineName. Lines that have not been taken yet keep their previous ID.
                    if (lineInstNode.Elements().Any(x => x.Attribute("LineName").Value == line.Name))
                    {
                        line.ID = Int32.Parse(lineInstNode.Elements().First(x => x.Attribute("LineName").Value == line.Name).Attribute("LineID").Value);


                    }


                    int maxID = -1;

                    // Every LineInsts child must carry LineID, or the filter throws.
                    foreach (XElement e in lineInstNode.Elements().Where(tmp => tmp.Name == "LineInst").Where(x => x.Attribute("LineID").Value == line.ID.ToString()))
                    {
                        atts = e.Attributes();
                        if (atts.Single(tmp => tmp.Name == "LineID").Value == line.ID.ToString())
                        {
                            // Add the new instances
                            ls = new LineInstance
                            {
                                // Assign ID from Instance XML
                                ID = Int32.Parse(atts.Single(tmp => tmp.Name == "LineInstID").Value),
                                // Assign status
                                Status = Int32.Parse(atts.Single(tmp => tmp.Name == "Result").Value),
                                // Start ActInstID
                                StartActInstID = Int32.Parse(atts.Single(tmp => tmp.Name == "StartActInstID").Value),
                                // End ActInstID
                                FinishActInstID = Int32.Parse(atts.Single(tmp => tmp.Name == "FinishActInstID").Value)
                            };

                            // Assign Status
                            if (ls.ID > maxID)
                            {

                                // A higher LineInstID replaces the line's status: instances 4 and
                                // 11 leave the Result of 11.
                                line.Status = ls.Status;
                                maxID = ls.ID;
                            }

                            // Add instance to the collection of instances
                            line.lineInstances.Add(ls);


                        }

                    }

                }

            }
            catch (Exception exp)
            {
                this.StopTimer();
                throw exp;
            }
            finally
            {
                linesNode = null;
                atts = null;
                lineInstNode = null;
                ls = null;
            }
        }
        /// <summary>
        /// Runs on the UI thread every refresh interval. It defers to DelayInstanceRefresh's flag
        /// instead of sending a request while a delay is held.
        /// </summary>
        public void Each_Tick(object sender, EventArgs e)
        {
            if (this._delayInstanceRefresh)
            {
                this._instanceRefreshPending = true;
            }
            else
            {
                this.RefreshInstanceData();
            }
        }

        private void RefreshInstanceData()
        {
            try
            {
                // Only sends the request; parsing happens later in the completion handler, so this
                // catch sees only errors raised when the request is sent.
                this.LoadInstanceXML();
            }
            catch (Exception ex)
            {
                this.StopTimer();
                this.ErrorText.Visibility = Visibility.Visible;
                throw ex;
            }
        }

        /// <summary>
        /// Passes the clicked IPC object to the main page before raising SubProcessClicked. Without
        /// a subscriber, the click is ignored and subClick is left unchanged.
        /// </summary>
        private void SubProcess_Click(object sender, EventArgs e)
        {
            if (this.SubProcessClicked != null)
            {
                // The "as" cast stores null if the sender is not an IPC object.
                main.subClick = sender as SourceCode.Viewflow.Controls.IPC;
                this.SubProcessClicked.Invoke(this, new EventArgs());
            }
        }

        private void IPCBreadcrumb_Click(object sender, BreadcrumbEventArgs e)
        {
            // The breadcrumb click is forwarded only when a SubProcessCaller instance exists;
            // otherwise it is ignored.
            if (SubProcessCaller.Instance != null)
            {
                SubProcessCaller.Instance.SetCurrentView(this, e.Index);
            }
        }

        /// <summary>
        /// if first load, then no animation
        /// else animate
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ViewContainer_Loaded(object sender, RoutedEventArgs e)
        {
            // The first container loaded in the application skips the opening animation. The flag
            // lives on the main page, so only one container gets this treatment.
            if (this.main.firstLoad == true)
            {
                VisualStateManager.GoToState(this, "FirstLoad", true);
                this.main.firstLoad = false;
            }
            else
            {
                // Later containers are sized to their parent and opened with the zoom animation.
                this.Width = Convert.ToDouble(this.Parent.GetValue(ActualWidthProperty));
                this.Height = Convert.ToDouble(this.Parent.GetValue(ActualHeightProperty));
                OpenView();
            }
        }



        /// <summary>
        /// removes itself from the canvas once closed animation has completed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void closeAnim_Completed(object sender, EventArgs e)
        {
            // Raised on the storyboard of the "Closed" state; callers use it to act after the
            // close animation finishes.
            if (this.CloseAnimCompleted != null)
            {
                this.CloseAnimCompleted.Invoke(this, new EventArgs());
            }
        }

        private void CloseAndDeleteAnim_Completed(object sender, EventArgs e)
        {
            // Raised on the storyboard of the "CloseAndDelete" state; only subscribers decide what
            // removal means.
            if (this.CloseAndDeleteCompleted != null)
            {
                this.CloseAndDeleteCompleted.Invoke(this, new EventArgs());
            }
        }

        private void bIProcess_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Comment View 'lazy loads' the comments to avoid slow connexions from the server
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void commentsTab_Loaded(object sender, RoutedEventArgs e)
        {
            // The comments view is created when the tab loads, not at startup, and replaces
            // whatever the border held before.
            CommentsView commentsView = new CommentsView();
            this.CommentsBorder.Child = commentsView;
        }

        /// <summary>
        /// Attachment View loads after tab has been clicked on
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void attachmentsTab_Loaded(object sender, RoutedEventArgs e)
        {
            // Same lazy pattern: a new attachments view replaces the border's child each time this
            // handler runs.
            AttachmentsView attView = new AttachmentsView();
            this.AttachmentsBorder.Child = attView;
        }

        /// <summary>
        /// Graph View loads after tab has been clicked on
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void graphsTab_Loaded(object sender, RoutedEventArgs e)
        {
            GraphView graphView = new GraphView();
            // The graph view's sub-process clicks are routed through the same handler as the
            // designer views.
            graphView.SubProcessClicked += new EventHandler(SubProcess_Click);
            this.GraphBorder.Child = graphView;
        }

        /// <summary>
        /// The event gets called when the container resizes. Used to update the breadcrumb width.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void ViewContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Re-lays out the breadcrumb whenever the container's size changes.
            _ipcBreadcrumb.Update();
        }

        /// <summary>
        /// Gets the Layout XML from the Web Service
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _webService_GetLayoutXMLCompleted(object sender, SourceCode.Viewflow.SLViewer.VFService.GetLayoutXMLCompletedEventArgs e)
        {
            try
            {
                // The order after a good layout matters: the controls are built from it, the
                // instance data is requested, then the refresh timer starts. Starting the timer
                // first could send an instance request before any activities exist.
                XDocument temp = XDocument.Parse(e.Result);
                // Stored before the error check, so an Error reply also replaces _layoutXML.
                this._layoutXML = temp;

                // Check that there isn't a error
                if (temp.Root.Name == "Error")
                {
                    // An error whose text begins with "302" means the session was lost. The page
                    // is reloaded instead of showing an error.
                    if (temp.Root.Value.Substring(0, 3) == "302") // 302 Session has been lost need to reload
                    {
                        ScriptObject location = (ScriptObject)HtmlPage.Window.GetProperty("location");
                        // Passing true forces a reload from the server rather than from the cache.
                        location.Invoke("reload", true);
                        return;
                    }

                    throw new Exception(temp.Root.Value);
                }

                // Parse the Layout XML to setup controls
                this.ParseLayoutXML();

                // Get the Instance XML for the layout
                this.LoadInstanceXML();

                // Start the refresh timer
                this._myDispatcherTimer.Start();

            }
            catch (Exception ex)
            {
                this.StopTimer();
                this.ErrorText.Visibility = Visibility.Visible;
                throw ex;
            }
            finally
            {
                // Runs on success, on error and on the reload return alike, so only the first
                // layout reply is handled here.
                this._webServiceSoapClient.GetLayoutXMLCompleted -= new EventHandler<SourceCode.Viewflow.SLViewer.VFService.GetLayoutXMLCompletedEventArgs>(this._webService_GetLayoutXMLCompleted);

            }
        }

        /// <summary>
        /// Gets the Instance XML from the webservice and delegates to the parsers
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _webServiceSoapClient_GetInstanceXMLCompleted(object sender, SourceCode.Viewflow.SLViewer.VFService.GetInstanceXMLCompletedEventArgs e)
        {
            // A reply that arrives during a delay is dropped rather than parsed. The pending flag
            // makes DelayInstanceRefresh request fresh data when the delay ends.
            if (this._delayInstanceRefresh)
            {
                this._instanceRefreshPending = true;
            }
            else
            {
                // _instanceXML is replaced before the error check, so an Error reply also
                // overwrites the last good document.
                XDocument temp = XDocument.Parse(e.Result);
                _instanceXML = temp;
                try
                {
                    if (temp.Root.Name == "Error")
                    {
                        Exception adExc = new Exception(temp.Root.Value);
                        // Same session-lost rule as the layout handler: a message starting with
                        // "302" reloads the page.
                        if (temp.Root.Value.Substring(0, 3) == "302") // 302 Session has been lost need to reload
                        {
                            ScriptObject location = (ScriptObject)HtmlPage.Window.GetProperty("location");
                            location.Invoke("reload", true);
                            return;
                        }
                        // Known service messages are turned into localized text; anything else
                        // keeps the service's own wording.
                        if (temp.Root.Value.StartsWith("[Async_ExceptionOccurred]"))
                            throw new Exception(GlobalResource.ConnectionError);
                        else if (temp.Root.Value.StartsWith("Unable to connect to localhost on port"))
                            throw new Exception(GlobalResource.ConnectionErrorK2Server);
                        else
                            throw new Exception(temp.Root.Value);
                    }
                    
                    // Updates the existing model objects in place, so a view already on screen
                    // reflects the new data without being recreated.
                    this.ParseInstanceXML();
                    this.isLatestInstanceXML = true;
                    // The designer view is created only after the first successful parse, so it
                    // starts with populated activities and lines.
                    if (_firstLoad.Equals(true))
                    {
                        switch (ViewType)
                        {
                            case "WebView":
                                WebDesignerView WebDesignerView = new WebDesignerView();
                                WebDesignerView.Container = this;
                                WebDesignerView.SubProcessClicked += new EventHandler(SubProcess_Click);
                                // The view receives this container as its data source through
                                // Container and is placed inside the process tab's border.
                                this.processBorder.Child = WebDesignerView;
                                break;
                            case "ProcessView":
                                ProcessView ProcessView = new ProcessView();
                                ProcessView.Container = this;
                                ProcessView.SubProcessClicked += new EventHandler(SubProcess_Click);
                                this.processBorder.Child = ProcessView;
                                break;
                            default:
                                // Any view type other than the two known ones shows a
                                // not-available placeholder.
                                this.processBorder.Child = new ViewNotAvailable();
                                break;
                        }

                        // Records this container as the current one on the main page and hides the
                        // busy indicator once the first data is shown.
                        this.main.currentContainer = this;
                        this._firstLoad = false;
                        this.BIProcess.IsBusy = false;
                    }
                }
                catch (Exception ex)
                {
                    this.StopTimer();
                    this.ErrorText.Visibility = Visibility.Visible;
                    throw ex;
                }
            }
        }
        #endregion Private Methods
        #endregion Methods
	
        #region Properties (17)

        // Layout
        public System.Windows.Controls.Grid LayoutRoot
        {
            get
            {
                return this.layoutRoot;
            }
            set
            {
                this.layoutRoot = value;
            }
        }

        // Content Root
        public System.Windows.Controls.Grid ContentRoot
        {
            get
            {
                return this.contentRoot;
            }
            set
            {
                this.contentRoot = value;
            }
        }

        // Table
        public System.Windows.Controls.StackPanel StackProcName
        {
            get
            {
                return this.stackProcName;
            }
            set
            {
                this.stackProcName = value;
            }
        }
        // Process Tab "Process History"
        public System.Windows.Controls.TabItem ProcessTab
        {
            get
            {
                return this.processTab;
            }
            set
            {
                this.processTab = value;
            }
        }
        // Comments Tab
        public System.Windows.Controls.TabItem CommentsTab
        {
            get
            {
                return this.commentsTab;
            }
            set
            {
                // Detaches from the previous tab before attaching to the new one, so a repeated
                // template application does not add a second Loaded handler.
                if (this.commentsTab != null)
                {
                    this.commentsTab.Loaded -= new RoutedEventHandler(this.commentsTab_Loaded);
                }
                this.commentsTab = value;
                if (this.commentsTab != null)
                {
                    this.commentsTab.Loaded += new RoutedEventHandler(this.commentsTab_Loaded);
                }
            }
        }
        // Attachments Tab
        public System.Windows.Controls.TabItem AttachmentsTab
        {
            get
            {
                return this.attachmentsTab;
            }
            set
            {
                // Same detach-then-attach pattern as CommentsTab, for the attachments tab.
                if (this.attachmentsTab != null)
                {
                    this.attachmentsTab.Loaded -= new RoutedEventHandler(this.attachmentsTab_Loaded);
                }
                this.attachmentsTab = value;
                if (this.attachmentsTab != null)
                {
                    this.attachmentsTab.Loaded += new RoutedEventHandler(this.attachmentsTab_Loaded);
                }
            }
        }
        // Graphs Tab
        public System.Windows.Controls.TabItem GraphsTab
        {
            get
            {
                return this.graphsTab;
            }
            set
            {
                // Same detach-then-attach pattern, for the graphs tab.
                if (this.graphsTab != null)
                {
                    this.graphsTab.Loaded -= new RoutedEventHandler(this.graphsTab_Loaded);
                }
                this.graphsTab = value;
                if (this.graphsTab != null)
                {
                    this.graphsTab.Loaded += new RoutedEventHandler(this.graphsTab_Loaded);
                }
            }
        }
        // Process Name
        public System.Windows.Controls.TextBlock ProcessName
        {
            get
            {
                return this.processName;
            }
            set
            {
                this.processName = value;
            }
        }
        // Error Text Block
        public System.Windows.Controls.TextBlock ErrorText
        {
            get
            {
                return this.errorText;
            }
            set
            {
                this.errorText = value;
            }
        }
        // Process Border
        public System.Windows.Controls.Border ProcessBorder
        {
            get
            {
                return this.processBorder;
            }
            set
            {
                this.processBorder = value;
            }
        }
        // Comments Border
        public System.Windows.Controls.Border CommentsBorder
        {
            get
            {
                return this.commentsBorder;
            }
            set
            {
                this.commentsBorder = value;
            }
        }
        // Attachments Border
        public System.Windows.Controls.Border AttachmentsBorder
        {
            get
            {
                return this.attachmentsBorder;
            }
            set
            {
                this.attachmentsBorder = value;
            }
        }
        // Graph Border
        public System.Windows.Controls.Border GraphBorder
        {
            get
            {
                return this.graphBorder;
            }
            set
            {
                this.graphBorder = value;
            }
        }
        // Busy Indicator
        public System.Windows.Controls.BusyIndicator BIProcess
        {
            get
            {
                return this.bIProcess;
            }
            set
            {
                this.bIProcess = value;
            }
        }

        /// <summary>
        /// Breadcrumb entries keyed by index. They are copied into the breadcrumb control only in
        /// OnApplyTemplate, so entries added later do not appear there.
        /// </summary>
        public Dictionary<int, string> Breadcrumbs { get; private set; }

        /// <summary>
        /// Null until OnApplyTemplate has run.
        /// </summary>
        public IPCBreadcrumb Breadcrumb { get { return _ipcBreadcrumb; } }

        #endregion Properties
        #region Fields (7)

        private System.Windows.Controls.Grid layoutRoot;
        private System.Windows.Controls.Grid contentRoot;
        // Table on Graphs Page
        private System.Windows.Controls.StackPanel stackProcName;
        // Process Name
        private System.Windows.Controls.TextBlock processName;
        // Error Message
        private System.Windows.Controls.TextBlock errorText;
        // Process Tab "Process History"
        private System.Windows.Controls.TabItem processTab;
        // Graphs Tab
        private System.Windows.Controls.TabItem graphsTab;
        // Comments Tab
        private System.Windows.Controls.TabItem commentsTab;
        // Attachments Tab
        private System.Windows.Controls.TabItem attachmentsTab;
        // Busy Indicator
        private System.Windows.Controls.BusyIndicator bIProcess;
        // Process Border
        private System.Windows.Controls.Border processBorder;
        // Comments Border
        private System.Windows.Controls.Border commentsBorder;
        // Attachments Border
        private System.Windows.Controls.Border attachmentsBorder;
        // Graph Border
        private System.Windows.Controls.Border graphBorder;

        IPCBreadcrumb _ipcBreadcrumb;

        /// <summary>
        /// Selects the parser path. Anything other than "WebView" or "ProcessView" builds no model
        /// and shows the not-available view.
        /// </summary>
        public string ViewType = "WebView";
        /// <summary>
        /// True while DelayInstanceRefresh(true) is in force; ticks and instance replies then only
        /// set the pending flag.
        /// </summary>
        private bool _delayInstanceRefresh = false;
        /// <summary>
        /// Records that at least one refresh was skipped during a delay, so releasing the delay can
        /// refresh once.
        /// </summary>
        private bool _instanceRefreshPending = false;
        /// <summary>
        /// The first four frames hold the 500 ms targets that callers change. The four ending in 2
        /// hold the resting values reached at 1000 ms.
        /// </summary>
        private SplineDoubleKeyFrame sizeAnimationWidthKeyFrame,
                                     sizeAnimationHeightKeyFrame,
                                     positionAnimationXKeyFrame,
                                     positionAnimationYKeyFrame,
                                     sizeAnimationWidthKeyFrame2,
                                     sizeAnimationHeightKeyFrame2,
                                     positionAnimationXKeyFrame2,
                                     positionAnimationYKeyFrame2;
        private Storyboard sizeAnimation;
        private Storyboard positionAnimation;
        /// <summary>
        /// Set when an animation starts and used to pause it before restarting. The Completed
        /// handlers are empty, so these are not reset.
        /// </summary>
        private bool sizeAnimating = false;
        private bool positionAnimating = false;
        #endregion Fields
    }
}
