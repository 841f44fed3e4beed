/*
 * A popup window that shows the details of one workflow activity: name, description, status, start
 * and end times, running time, outcome and expected duration. The user can step through the
 * activity's instances, and for inter-process events can open the linked sub-process.
 * OnApplyTemplate finds the template parts, reads connection settings from the host HTML page and
 * builds the SOAP client. The Loaded handler then fills the fields through LoadInfo. The shared
 * index currentInstance selects both the activity instance and the matching event instance, and
 * the scroll buttons change it and reload. Sub-process details arrive asynchronously, are cached
 * on each EventInstance, and clicking the link raises SubProcessClicked with currentIPC and closes
 * the window.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Controls;
using System.ServiceModel;
using SourceCode.Viewflow.Controls.VFService;
using SourceCode.Viewflow.Controls.Resources;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Media;
using System.Windows.Threading;

namespace SourceCode.Viewflow.Controls
{
    public class ActivityInfo : ChildWindow
    {
        /// <summary>
        /// Holds the last reply parsed by the sub-process lookup completion handler; it is only
        /// read inside that handler.
        /// </summary>
        private XDocument _IPCXML;

        /// <summary>
        /// Zero-based position of the instance on display. The same index is used into
        /// Activity.ActInstances and Activity.Events[0].EventInsts, so both lists are expected to
        /// line up by position.
        /// </summary>
        private int currentInstance;
        /// <summary>
        /// Sub-process details for the displayed instance; passed as the sender of
        /// SubProcessClicked when the link is clicked.
        /// </summary>
        private IPC currentIPC;
        private TabItem Participants { get; set; }
        private TabItem Overview { get; set; }
        private TabItem Data { get; set; }
        private FrameworkElement scroller;
        public TextBlock NumberOf { get; set; }
        private Button leftScrollButton;
        private Button rightScrollButton;
        private HyperlinkButton subProcess;

        //General
        public TextBox NameT { get; set; }
        private TextBox desc;
        private TextBox status;

        //Times
        private TextBox timeStarted;
        private TextBox timeCompleted;
        private TextBox runningTime;

        //Exit
        private TextBox outcome;
        public TextBox ExpectedDuration { get; set; }
        /// <summary>
        /// The setter moves the Click handler from the old link to the new one, so a re-applied
        /// template does not leave a handler on a discarded element.
        /// </summary>
        public HyperlinkButton SubProcess
        {
            get { return subProcess; }
            set
            {
                if (subProcess != null)
                {
                    subProcess.Click -= subProcess_Click;
                }
                subProcess = value;
                if (subProcess != null)
                {
                    subProcess.Click += subProcess_Click;
                }
            }
        }
        public TextBlock SubProcessText { get; set; }
        public RowDefinition IPCRow { get; set; }
        public RowDefinition ExpectedDurationRow { get; set; }
        public TextBlock ExpectedDurationText { get; set;}
        public TextBox Desc
        {
            get { return desc; }
            set { desc = value; }
        }

        public TextBox Status
        {
            get { return status; }
            set { status = value; }
        }
        #region Time Properties
        public TextBox TimeStarted
        {
            get { return timeStarted; }
            set { timeStarted = value; }
        }
        public TextBox TimeCompleted
        {
            get { return timeCompleted; }
            set { timeCompleted = value; }
        }
        public TextBox RunningTime
        {
            get { return runningTime; }
            set { runningTime = value; }
        }
        #endregion


        public TextBox Outcome
        {
            get { return outcome; }
            set { outcome = value; }
        }
        public FrameworkElement Scroller
        {
            get { return scroller; }
            set { scroller = value; }
        }
        /// <summary>
        /// Swaps the hover and click handlers from any previous button to the new one, the same way
        /// the SubProcess setter does.
        /// </summary>
        public Button LeftScrollButton
        {
            get { return leftScrollButton; }
            set
            {
                if (leftScrollButton != null)
                {
                    leftScrollButton.MouseEnter -= leftScrollButton_MouseEnter;
                    leftScrollButton.MouseLeave -= leftScrollButton_MouseLeave;
                    leftScrollButton.Click -= leftScrollButton_Click;
                }
                leftScrollButton = value;
                if (leftScrollButton != null)
                {
                    leftScrollButton.MouseEnter += leftScrollButton_MouseEnter;
                    leftScrollButton.MouseLeave += leftScrollButton_MouseLeave;
                    leftScrollButton.Click += leftScrollButton_Click;
                }
            }
        }
        public Button RightScrollButton
        {
            get { return rightScrollButton; }
            set
            {
                if (rightScrollButton != null)
                {
                    rightScrollButton.MouseEnter -= rightScrollButton_MouseEnter;
                    rightScrollButton.MouseLeave -= rightScrollButton_MouseLeave;
                    rightScrollButton.Click -= rightScrollButton_Click;
                }
                rightScrollButton = value;
                if (rightScrollButton != null)
                {
                    rightScrollButton.MouseEnter += rightScrollButton_MouseEnter;
                    rightScrollButton.MouseLeave += rightScrollButton_MouseLeave;
                    rightScrollButton.Click += rightScrollButton_Click;
                }
            }
        }

        /// <summary>
        /// Compared with "WebView": when equal, sub-process data is fetched, the expected duration
        /// row is hidden and an event status of 4 shows as Error. It must be set before the
        /// template is applied, because OnApplyTemplate reads it.
        /// </summary>
        public string ViewType;
        private WSViewFlowSoapClient _webServiceSoapClient;

        /// <summary>
        /// Activity must be set before OnApplyTemplate runs, because that method reads its Template
        /// and ExpectedDuration without a null check.
        /// </summary>
        public static readonly DependencyProperty ActivityProperty =
                   DependencyProperty.Register("Activity", typeof(Activity), typeof(ActivityInfo), null);
        public Activity Activity
        {
            get { return (Activity)GetValue(ActivityProperty); }
            set { SetValue(ActivityProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Type.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TypeProperty =
            DependencyProperty.Register("Type", typeof(string), typeof(ActivityInfo), null);
        public string Type
        {
            get
            {
                // Return the value of the TypeProperty
                return (string)GetValue(TypeProperty);
            }

            set
            {
                // Set the value of TypeProperty
                SetValue(TypeProperty, value);
            }
        }

        public ActivityInfo(Activity act)
        {
            DefaultStyleKey = typeof(ActivityInfo);
            Activity = act;
        }
        public ActivityInfo()
        {
            DefaultStyleKey = typeof(ActivityInfo);
    
        }

        #region Methods

        #region Overrides
        /// <summary>
        /// Fetches the named template parts, labels the tabs, reads connection settings from the
        /// page, and decides which optional rows to show. Loaded is subscribed here, so LoadInfo
        /// only runs once the parts are in place.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Loaded += new RoutedEventHandler(ActivityInfo_Loaded);
            // GetTemplateChild with "as" yields null for a missing part. The three tabs are
            // dereferenced right after without a check, so the template must supply them.
            Participants = GetTemplateChild("ActParticipantsTab") as TabItem;
            Overview = GetTemplateChild("ActOverViewTab") as TabItem;
            Data = GetTemplateChild("ActDataTab") as TabItem;
            Scroller = GetTemplateChild("ScrollInstances") as FrameworkElement;            
            NumberOf = GetTemplateChild("textNumber") as TextBlock;
            NameT = GetTemplateChild("Name") as TextBox;
            Desc = GetTemplateChild("Description") as TextBox;
            Status = GetTemplateChild("Status") as TextBox;

            TimeStarted = GetTemplateChild("TimeStarted") as TextBox;
            TimeCompleted = GetTemplateChild("TimeCompleted") as TextBox;
            RunningTime = GetTemplateChild("RunningTime") as TextBox;
            Outcome = GetTemplateChild("Outcome") as TextBox;
            ExpectedDuration = GetTemplateChild("ExpectedDuration") as TextBox;
            SubProcess = GetTemplateChild("SubProcess") as HyperlinkButton;
            LeftScrollButton = GetTemplateChild("ScrollLeft") as Button;
            RightScrollButton = GetTemplateChild("ScrollRight") as Button;
            SubProcessText = GetTemplateChild("SubProcessText") as TextBlock;
            IPCRow = GetTemplateChild("IPCRow") as RowDefinition;
            ExpectedDurationRow = GetTemplateChild("ExpectedDurationRow") as RowDefinition;
            ExpectedDurationText = GetTemplateChild("ExpectedDurationText") as TextBlock;

            //Tabs
            Participants.Header = Resource.Participants;
            Overview.Header = Resource.Overview;
            Data.Header = Resource.Data;

            // The left button starts disabled because the index starts at 0, the first instance.
            if(LeftScrollButton != null)
            LeftScrollButton.IsEnabled = false;
            if (SubProcess != null)
                SubProcess.IsEnabled = false;

            // The settings come from the value attributes of elements in the host HTML page.
            // Convert.ToUInt16 and Convert.ToInt32 throw on non-numeric text or on values out of
            // range, such as 70000 for the port.
            _server = HtmlPage.Document.GetElementById("K2Server").GetAttribute("value");
            _hostServer = HtmlPage.Document.GetElementById("HostServer").GetAttribute("value");
            _hostServerPort = Convert.ToUInt16(HtmlPage.Document.GetElementById("HostServerPort").GetAttribute("value"));
            _procInstID = Convert.ToInt32(HtmlPage.Document.GetElementById("InstanceID").GetAttribute("value"));
            _webservice = HtmlPage.Document.GetElementById("WebServiceURL").GetAttribute("value");

            _webservice = Helpers.FormatUrl(_webservice);
            address = new EndpointAddress(_webservice);
            binding = GetWebServiceBinding(address.Uri.Scheme.ToLower() == "https" ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
            // Detaches the completion handler from any earlier client before the client is
            // replaced.
            if (_webServiceSoapClient != null)
                _webServiceSoapClient.GetIPCDestinationProcInfoCompleted -= _webServiceSoapClient_GetIPCDestinationProcInfoCompleted;
            _webServiceSoapClient = new WSViewFlowSoapClient(binding, address);
            _webServiceSoapClient.GetIPCDestinationProcInfoCompleted += _webServiceSoapClient_GetIPCDestinationProcInfoCompleted;

            if (!string.IsNullOrEmpty(Activity.Template))
            {
                // Only this event template has a sub-process, so its row is opened to 35 pixels;
                // every other case collapses the row to height 0.
                if (Activity.Template == "SourceCode.Workflow.Design.IPC.IPCEvent")
                {
                    SubProcess.Visibility = Visibility.Visible;
                    SubProcessText.Visibility = Visibility.Visible;
                    IPCRow.Height = new GridLength(35);

                    // In WebView the sub-process lookup starts now, so the link can be filled in
                    // by the time the user looks at it.
                    if (ViewType == "WebView")
                    {
                        LoadIPCData();
                    }
                }
                else
                {
                    SubProcess.Visibility = Visibility.Collapsed;
                    SubProcessText.Visibility = Visibility.Collapsed;
                    IPCRow.Height = new GridLength(0);
                }
            }
            else
            {
                SubProcess.Visibility = Visibility.Collapsed;
                SubProcessText.Visibility = Visibility.Collapsed;
                IPCRow.Height = new GridLength(0);
            }

            // Expected duration is hidden in WebView. Otherwise it is converted to text, parsed
            // back as a TimeSpan with the current culture, and shown.
            if (ViewType == "WebView")
            {
                ExpectedDuration.Visibility = Visibility.Collapsed;
                ExpectedDurationText.Visibility = Visibility.Collapsed;
                ExpectedDurationRow.Height = new GridLength(0);
            }
            else
            {
                ExpectedDuration.Visibility = Visibility.Visible;
                ExpectedDurationText.Visibility = Visibility.Visible;
                ExpectedDurationRow.Height = new GridLength(35);
                ExpectedDuration.Text = TimeSpan.Parse(Activity.ExpectedDuration.ToString(), System.Threading.Thread.CurrentThread.CurrentCulture).ToString();
            }

        }
        #endregion

        /// <summary>
        /// Filled from the host page in OnApplyTemplate; _server and _procInstID are passed on
        /// every sub-process lookup.
        /// </summary>
        public string _server, _hostServer, _webservice = string.Empty, _websiteURL = string.Empty;
        public ushort _hostServerPort;
        public string _viewTypeName;
        public int _procInstID;

        /// <summary>
        /// Reading e.Result rethrows the call's error if the request failed. A reply whose root
        /// element is named Error is turned into an exception carrying its text. Any other reply
        /// must carry all seven attributes read below, or a NullReferenceException or
        /// FormatException follows.
        /// </summary>
        void _webServiceSoapClient_GetIPCDestinationProcInfoCompleted(object sender, GetIPCDestinationProcInfoCompletedEventArgs e)
        {
            try
            {
                _IPCXML = XDocument.Parse(e.Result);
                if (_IPCXML.Root.Name == "Error")
                {
                    throw new Exception(_IPCXML.Root.Value);
                }

                XElement xmlElement = _IPCXML.Root;

                currentIPC = new IPC();
                currentIPC.ID = int.Parse(xmlElement.Attribute("EventInstID").Value);
                currentIPC.Name =  xmlElement.Attribute("Name").Value;
                currentIPC.K2Server = xmlElement.Attribute("Server").Value;
                currentIPC.K2ServerPort = UInt32.Parse(xmlElement.Attribute("Port").Value);
                currentIPC.ProcessID = int.Parse(xmlElement.Attribute("ID").Value);
                currentIPC.ViewTypeName = xmlElement.Attribute("ViewType").Value;
                currentIPC.Folio = xmlElement.Attribute("Folio").Value;

                // Caches the result on every event instance whose ID matches, so scrolling back to
                // it later needs no second request.
                foreach(EventInstance evInst in Activity.Events[0].EventInsts)
                {
                    if (evInst.ID == currentIPC.ID)
                    {
                        evInst.IPC = currentIPC;
                    }
                }
                // The user may have scrolled while the request was in flight. If the reply matches
                // the shown instance, the link is enabled with the label "Name (Folio)", or just
                // Name when Folio is empty.
                if (Activity.Events[0].EventInsts[currentInstance].IPC != null && currentIPC.ID == Activity.Events[0].EventInsts[currentInstance].IPC.ID)
                {
                    SubProcess.IsEnabled = true;
                    if (!string.IsNullOrEmpty(currentIPC.Folio))
                    {
                        SubProcess.Content = currentIPC.Name +" ("+ currentIPC.Folio + ")";
                    }
                    else
                    {
                        SubProcess.Content = currentIPC.Name;
                    }
                }
                else if (Activity.Events[0].EventInsts[currentInstance].IPC == null)
                {
                    _webServiceSoapClient.GetIPCDestinationProcInfoAsync(_procInstID, Activity.Events[0].EventInsts[currentInstance].ID, "WebView", _server);
                }
                else
                {
                    // The shown instance already has different cached data, so that data is
                    // displayed instead.
                    LoadIPCData();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// The Participants tab is visible only for ClientSide activities. The instance scroller is
        /// collapsed for zero or one instances and shown for two or more.
        /// </summary>
        private void ActivityInfo_Loaded(object sender, RoutedEventArgs e)
        {
                LoadInfo();
                if (Activity.Type == "ServerSide")
                {
                    Participants.Visibility = Visibility.Collapsed;
                }
                else if (Activity.Type == "ClientSide")
                {
                    Participants.Visibility = Visibility.Visible;
                }
                else
                {
                    Participants.Visibility = Visibility.Collapsed;
                }

                if (Activity.ActInstances != null && Activity.ActInstances.Count <= 1)
                {
                    Scroller.Visibility = Visibility.Collapsed;
                }
                else if (this.Activity != null)
                {
                    if (Activity.ActInstances.Count > 1)
                    {
                        Scroller.Visibility = Visibility.Visible;
                    }
                }

                VisualTreeHelper.GetParent(this);
            
        }

        /// <summary>
        /// Shows the sub-process for the current event instance. With nothing cached, it sends the
        /// async lookup, and the completion handler fills the link later. With a cached value, it
        /// copies that value into a new currentIPC and enables the link at once.
        /// </summary>
        private void LoadIPCData()
        {
            if (Activity.Events[0].EventInsts[currentInstance].IPC == null)
            {
                _webServiceSoapClient.GetIPCDestinationProcInfoAsync(_procInstID, Activity.Events[0].EventInsts[currentInstance].ID, "WebView", _server);
            }
            else
            {
                currentIPC = new IPC();
                currentIPC.Name = Activity.Events[0].EventInsts[currentInstance].IPC.Name;
                currentIPC.K2Server = Activity.Events[0].EventInsts[currentInstance].IPC.K2Server;
                currentIPC.K2ServerPort = Activity.Events[0].EventInsts[currentInstance].IPC.K2ServerPort;
                currentIPC.ProcessID = Activity.Events[0].EventInsts[currentInstance].IPC.ProcessID;
                currentIPC.ViewTypeName = Activity.Events[0].EventInsts[currentInstance].IPC.ViewTypeName;
                currentIPC.Folio = Activity.Events[0].EventInsts[currentInstance].IPC.Folio;

                SubProcess.IsEnabled = true;
                // With a folio the label reads "Name (Folio)", for example "Approval (PO-17)";
                // without one it is just the name.
                if (!string.IsNullOrEmpty(currentIPC.Folio))
                {
                    SubProcess.Content = currentIPC.Name + " ("+currentIPC.Folio +")";
                }
                else
                {
                    SubProcess.Content = currentIPC.Name;
                }

            }
 

        }

        #region Click Methods
        private void leftScrollButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void leftScrollButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        /// <summary>
        /// Steps back one instance unless already at index 0, reloads, and sets both buttons from
        /// the new index. For example, with 3 instances, going from index 2 to 1 enables both
        /// buttons.
        /// </summary>
        private void leftScrollButton_Click(object sender, RoutedEventArgs e)
        {
            if (currentInstance != 0)
            {
                currentInstance--;
                LoadInfo();
                if (currentInstance == 0)
                {
                    this.leftScrollButton.IsEnabled = false;
                }
                else
                {
                    this.leftScrollButton.IsEnabled = true;
                }

                if (currentInstance == this.Activity.ActInstances.Count-1)
                {
                    this.rightScrollButton.IsEnabled = false;
                }
                else
                {
                    this.rightScrollButton.IsEnabled = true;
                }

            }
            // For sub-process events the link is disabled until LoadIPCData enables it again for
            // the instance now shown. This runs even when the index did not change.
            if (this.Activity.Template == "SourceCode.Workflow.Design.IPC.IPCEvent")
            {
                this.SubProcess.IsEnabled = false;
                this.LoadIPCData();
            }
        }

        private void rightScrollButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void rightScrollButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        /// <summary>
        /// Steps forward one instance unless already at the last index (Count - 1), then reloads.
        /// For example, with 3 instances, going from index 1 to 2 disables the right button and
        /// enables the left.
        /// </summary>
        private void rightScrollButton_Click(object sender, RoutedEventArgs e)
        {
            if (currentInstance != this.Activity.ActInstances.Count-1)
            {
                currentInstance++;
                LoadInfo();
                if (currentInstance == this.Activity.ActInstances.Count-1)
                {
                    this.rightScrollButton.IsEnabled = false;
                }
                else
                {
                    this.rightScrollButton.IsEnabled = true;
                }
                if (currentInstance == 0)
                {
                    this.leftScrollButton.IsEnabled = false;
                }
                else
                {
                    this.leftScrollButton.IsEnabled = true;
                }

            }

                if (this.Activity.Template == "SourceCode.Workflow.Design.IPC.IPCEvent")
                {
                    this.SubProcess.IsEnabled = false;
                    this.LoadIPCData();
                }
            }
 
        #endregion
        private BasicHttpBinding binding;
        private EndpointAddress address;
        /// <summary>
        /// Public delegate field invoked by subProcess_Click, with currentIPC as the sender.
        /// </summary>
        public EventHandler SubProcessClicked;

        /// <summary>
        /// Notifies any subscriber first, then closes the window by setting DialogResult to true.
        /// </summary>
        public void subProcess_Click(object sender, RoutedEventArgs e)
        {
            if (SubProcessClicked != null)
                SubProcessClicked(this.currentIPC, new EventArgs());

            DialogResult = true;
        }

        /// <summary>
        /// Fills the fields from Activity and the instance at currentInstance, so it must run again
        /// whenever the index changes. The expected duration text is set here too, even when that
        /// row is hidden.
        /// </summary>
        public void LoadInfo()
        {
            //General tab
            this.NameT.Text = Activity.DisplayName;
            this.Desc.Text = Activity.Description;
            ExpectedDuration.Text = TimeSpan.Parse(Activity.ExpectedDuration.ToString(), System.Threading.Thread.CurrentThread.CurrentCulture).ToString();
           
            //Time tab
            if (Activity.ActInstances.Count > 0)
            {
                // Status 2 is shown as Active, except in WebView when the first event's status is
                // 4, which shows Error. Any other value is cast to ActivityStatus and shown by
                // name, or as a number if the value has no named member.
                if (Activity.ActInstances[currentInstance].Status == 2)
                {
                    if (ViewType == "WebView" && Activity.Events[0].Status == 4)
                    {
                        Status.Text = ActivityStatus.Error.ToString();
                    }
                    else
                    {
                        Status.Text = ActivityStatus.Active.ToString();
                    }
                }
                else
                {
                    Status.Text = ((ActivityStatus)Activity.ActInstances[currentInstance].Status).ToString();
                }

                Outcome.Text = Activity.ActInstances[currentInstance].Outcome;
                // Converts the start date to local time, then round-trips it through a string
                // parsed with the current culture before display.
                TimeStarted.Text = DateTime.Parse(Activity.ActInstances[currentInstance].StartDate.ToLocalTime().ToString(), System.Threading.Thread.CurrentThread.CurrentCulture).ToString();
                // Both branches format EndDate the same way: converted to local time,
                // round-tripped through a string, and shown.
                if (Activity.ActInstances[currentInstance].EndDate == DateTime.MinValue)
                {
                    TimeCompleted.Text = DateTime.Parse(Activity.ActInstances[currentInstance].EndDate.ToLocalTime().ToString(), System.Threading.Thread.CurrentThread.CurrentCulture).ToString();

                }
                else
                {
                    TimeCompleted.Text = DateTime.Parse(Activity.ActInstances[currentInstance].EndDate.ToLocalTime().ToString(), System.Threading.Thread.CurrentThread.CurrentCulture).ToString();
                }
                // Parses the text of the instance's running time as a TimeSpan with the current
                // culture for display.
                RunningTime.Text = TimeSpan.Parse(Activity.ActInstances[currentInstance].RunningTime.ToString(), System.Threading.Thread.CurrentThread.CurrentCulture).ToString();
            }
            // Shows a one-based counter, such as "2 of 5" when currentInstance is 1 and there are
            // five instances.
            NumberOf.Text = (currentInstance + 1).ToString() + " of " + Activity.ActInstances.Count;

        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Builds a basic HTTP binding with the given security mode. Buffer and message size limits
        /// are Int32.MaxValue, and timeouts are 59 minutes to close, 53 to open, 30 to receive and
        /// 21 to send. The finally block only clears the local variable after the return value has
        /// been taken, so the caller still receives the binding.
        /// </summary>
        internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding binding = new BasicHttpBinding(securityMode);
            try
            {
                binding.MaxBufferSize = Int32.MaxValue;
                binding.MaxReceivedMessageSize = 2147483647;
                binding.CloseTimeout = new TimeSpan(0, 59, 0);
                binding.OpenTimeout = new TimeSpan(0, 53, 0);
                binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                binding.SendTimeout = new TimeSpan(0, 21, 0);
                binding.Security.Mode = securityMode;
                return binding;
            }
            finally
            {
                if (binding != null)
                    binding = null;
            }
        }
        #endregion
    }
}
