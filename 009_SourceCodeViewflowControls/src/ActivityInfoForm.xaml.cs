/*
 * Shows a details panel for one workflow activity and lets the user step through its instances,
 * and also holds a small table-driven CRC-32 helper. Initialize stores the activity and view type,
 * and InitalizeOverview picks which tabs and grid rows are visible for "WebView" or "ProcessView".
 * UpdateInstanceData then reads those choices to decide what to load for the selected instance.
 * Loading goes through a SOAP client whose URL comes from the host HTML page. The scroll buttons
 * change _instanceIndex and rerun UpdateInstanceData. The Loaded and Closing handlers hook into a
 * parent ChildWindow and close the tabs and client when it closes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Xml.Linq;
using SourceCode.Viewflow.Controls.VFService;
using SourceCode.Viewflow.Controls.Resources;

namespace SourceCode.Viewflow.Controls
{
    public partial class ActivityInfoForm : UserControl
    {
        #region Private Members

        /// <summary>
        /// Compared against "WebView" and "ProcessView"; any other value shows neither view's tabs
        /// or rows.
        /// </summary>
        private string _viewType;
        private Activity _activity;
        /// <summary>
        /// Zero-based position in ActInstances of the instance on display; it stays 0 unless
        /// Initialize or the scroll buttons move it.
        /// </summary>
        private int _instanceIndex;
        /// <summary>
        /// Guards tabProcessData so it is initialized once; it is fed _activity.Proc, which does
        /// not change with the instance.
        /// </summary>
        private bool _processDataInitialized;
        /// <summary>
        /// Replaced each time InitializeWebService succeeds, and shared with every tab that
        /// UpdateInstanceData initializes.
        /// </summary>
        private WSViewFlowSoapClient _webServiceSoapClient;
        /// <summary>
        /// A pending event to highlight, read and cleared by ActivityInfoForm_Loaded.
        /// </summary>
        private Event _navigateToEvent;

        #endregion

        #region Public Methods

        public ActivityInfoForm()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(ActivityInfoForm_Loaded);
        }

        /// <summary>
        /// Order matters: InitalizeOverview sets tab visibility and IPCRow height first, and
        /// UpdateInstanceData checks both to decide what to load.
        /// </summary>
        public void Initialize(Activity activity, string viewType)
        {
            _activity = activity;
            _viewType = viewType;
            InitalizeOverview();
            // Starts on the newest instance, e.g. 3 instances gives index 2.
            if (_activity.ActInstances.Count > 1)
            {
                this._instanceIndex = this._activity.ActInstances.Count - 1;
            }
            UpdateInstanceData();

        }

        /// <summary>
        /// Only takes effect if called before the Loaded event fires, because that handler is the
        /// only reader.
        /// </summary>
        public void NavigateToEvent(Event evt)
        {
            _navigateToEvent = evt;
        }

        #endregion

        #region Private Methods

        private void InitalizeOverview()
        {
            if (_viewType == "WebView")
            {
                tabProcessData.Visibility = Visibility.Visible;
                if (_activity.Type == "ClientSide")
                {
                    tabParticipants.Visibility = Visibility.Visible;
                }

                // A non-zero IPCRow height is what later makes UpdateInstanceData call
                // LoadIPCInfo.
                if (_activity.Template == "SourceCode.Workflow.Design.IPC.IPCEvent")
                {
                    IPCRow.Height = new GridLength(30);
                }

                // With the indicator collapsed below, the running-time text takes over its column
                // by spanning two columns with no margin.
                ExpectedDurationRow.Height = new GridLength(0);

                txtRunningTime.SetValue(Grid.ColumnSpanProperty, 2);
                txtRunningTime.Margin = new Thickness(0,0,0,0);

                RunningTimeIndicator.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (_viewType == "ProcessView")
            {
                tabEvents.Visibility = Visibility.Visible;
                tabActivityData.Visibility = Visibility.Visible;
                // Participants are shown only if at least one event is a client event.
                foreach (Event evt in _activity.Events)
                {
                    if (evt.Type == "ClientEvent")
                    {
                        tabParticipants.Visibility = Visibility.Visible;
                        break;
                    }
                }

                bool isFinished;
                // Status values 3 and 4 count as finished for the running-time indicator.
                if (_activity.Status == 4 || _activity.Status == 3)
                    isFinished = true;
                else
                    isFinished = false;

                RunningTimeIndicator.Initialize(_activity.RunningTime, _activity.ExpectedDuration, isFinished);
            }

            if (_activity.ActInstances != null && _activity.ActInstances.Count > 1)
            {
                // Multiple instances show the scroller row at its natural height.
                rowInstanceScroller.Height = GridLength.Auto;
                foreach (Event evt in _activity.Events)
                {
                    if (evt.Type == "ClientEvent")
                    {
                        tabParticipants.Visibility = Visibility.Visible;
                        break;
                    }
                }
            }

            SetResourceNames();
        }

        /// <summary>
        /// Reads the value of the host page's "WebServiceURL" element, rewrites it with
        /// Helpers.FormatUrl to use the host page's scheme, host and port, and builds the client;
        /// returns false if the element is missing or the URL is empty, in which case
        /// UpdateInstanceData loads no tabs.
        /// </summary>
        private bool InitializeWebService()
        {
            if (HtmlPage.Document.GetElementById("WebServiceURL") != null)
            {
                string webServiceUrl = HtmlPage.Document.GetElementById("WebServiceURL").GetAttribute("value");
                webServiceUrl = Helpers.FormatUrl(webServiceUrl);
                
                if (!String.IsNullOrEmpty(webServiceUrl))
                {
                    EndpointAddress endPointAddress = new EndpointAddress(webServiceUrl);
                    BasicHttpBinding basicHttpBinding = new BasicHttpBinding();
                    // Buffer and message limits are set to int.MaxValue so large responses are not
                    // rejected by size.
                    basicHttpBinding.MaxBufferSize = int.MaxValue;
                    basicHttpBinding.MaxReceivedMessageSize = Int32.MaxValue;
                    basicHttpBinding.CloseTimeout = new TimeSpan(0, 59, 0);
                    basicHttpBinding.OpenTimeout = new TimeSpan(0, 53, 0);
                    basicHttpBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                    basicHttpBinding.SendTimeout = new TimeSpan(0, 21, 0);
                    // An https endpoint needs Transport security; any other scheme uses none.
                    basicHttpBinding.Security.Mode = endPointAddress.Uri.Scheme.ToLower() == "https" ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None;
                    _webServiceSoapClient = new WSViewFlowSoapClient(basicHttpBinding, endPointAddress);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the IPC cached on the first event's first instance if present; otherwise it asks
        /// the service and the completion handler fills the link.
        /// </summary>
        private void LoadIPCInfo()
        {
            loaderSubprocess.StartAnimation();

            if (_activity.Events[0].EventInsts[0].IPC != null)
            {
                IPC ipc = _activity.Events[0].EventInsts[0].IPC;
                linkSubProcess.Tag = ipc;
                loaderSubprocess.StopAnimation();
                brdLoaderHost.Visibility = Visibility.Collapsed;
                linkSubProcess.IsEnabled = true;
                // Label is "Name (Folio)"; e.g. an empty name and folio "12" gives "<No Name>
                // (12)".
                linkSubProcess.Content = String.Format("{0} ({1})", string.IsNullOrEmpty(ipc.Name) ? "<No Name>" : ipc.Name, string.IsNullOrEmpty(ipc.Folio) ? "Empty" : ipc.Folio);
                return;
            }

            _webServiceSoapClient.GetIPCDestinationProcInfoCompleted += WebServiceSoapClient_GetIPCDestinationProcInfoCompleted;
            // The lookup uses the process ID, the current instance's ID, the view type and the
            // process's server.
            _webServiceSoapClient.GetIPCDestinationProcInfoAsync(_activity.Proc.ID, _activity.ActInstances[_instanceIndex].ID, _viewType, _activity.Proc.K2Server);
        }

        private void SetResourceNames()
        {
            tabOverview.Header = Resource.Overview;
            textName.Text = Resource.Name2;
            textDesc.Text = Resource.Description;
            textStatus.Text = Resource.Status;
            textDateStarted.Text = Resource.StartDate;
            textDateEnded.Text = Resource.FinishDate;
            textRunningTime.Text = Resource.RunningDuration;
            textOutcome.Text = Resource.Outcome;
            textExpectedDuration.Text = Resource.ExpectedDuration;
            txtName.Text = _activity.DisplayName;
            txtDescription.Text = _activity.Description;
            txtExpectedDuration.Text = _activity.ExpectedDuration.FormatToCurrentCulture();
            txbNumberOfinstances.Text = this._activity.ActInstances.Count().ToString();

        }

        /// <summary>
        /// Fills the overview fields from the selected instance, then, if a client can be built,
        /// loads the tabs. The events tab is set up once and then only updated by index, process
        /// data once, and participants and activity data are reinitialized for every instance.
        /// </summary>
        private void UpdateInstanceData()
        {
            if (_activity.ActInstances != null && _activity.ActInstances.Count > 0)
            {
                this.txbCurrentIndex.Text = (_instanceIndex + 1).ToString();
                ActivityInstance AcInst = _activity.ActInstances[_instanceIndex];

                txtOutcome.Text = string.IsNullOrEmpty(AcInst.Outcome) ? "" : AcInst.Outcome;

                // DateTime.MinValue stands for "not finished", shown as an empty field.
                if (AcInst.EndDate == DateTime.MinValue)
                    txtTimeCompleted.Text = string.Empty;
                else
                    txtTimeCompleted.Text = AcInst.EndDate.FormatToCurrentCulture();

                txtRunningTime.Text = AcInst.RunningTime.FormatToCurrentCulture();

                txtTimeStarted.Text = AcInst.StartDate.FormatToCurrentCulture();

                ActivityStatus Status = (ActivityStatus)AcInst.Status;
                if (Status == ActivityStatus.Active)
                {
                    // In WebView an Active instance whose first event has status 4 is shown as
                    // Error.
                    if (_viewType == "WebView" && _activity.Events[0].Status == 4)
                        txtStatus.Text = ActivityStatus.Error.ToString();
                    else
                        txtStatus.Text = ActivityStatus.Active.ToString();
                }
                else
                    txtStatus.Text = Status.ToString();

                // Each call builds a new client, so every scroll step creates one.
                if (InitializeWebService())
                {
                    if (IPCRow.Height.Value > 0)
                    {
                        LoadIPCInfo();
                    }

                    if (tabEvents.Visibility == Visibility.Visible)
                    {
                        if (!tabEvents.IsInitialized)
                        {
                            tabEvents.Initialize(_instanceIndex, _activity, _viewType, _webServiceSoapClient);
                            tabEvents.LoadData();
                        }
                        else
                        {
                            tabEvents.UpdateData(_instanceIndex);
                        }
                    }

                    if (!_processDataInitialized)
                    {
                        _processDataInitialized = true;
                        tabProcessData.Initialize(_activity.Proc, _viewType, _webServiceSoapClient);
                    }

                    if (tabParticipants.Visibility == Visibility.Visible)
                    {
                        tabParticipants.Initialize(_activity.ActInstances[_instanceIndex], _viewType, _webServiceSoapClient);
                        tabParticipants.LoadData();
                    }

                    if (tabActivityData.Visibility == Visibility.Visible)
                    {
                        tabActivityData.Initialize(_activity.ActInstances[_instanceIndex], _viewType, _webServiceSoapClient);
                        tabActivityData.LoadData();
                    }
                }
            }
        }

        /// <summary>
        /// Participants and events are closed before switching instance. Button states are
        /// recomputed after the step, e.g. 3 instances at index 1: left moves to 0, disabling left
        /// and enabling right.
        /// </summary>
        private void ScrollLeft_Click(object sender, RoutedEventArgs e)
        {
            tabParticipants.Close();
            tabEvents.Close();

            if (_activity != null && _instanceIndex > 0)
            {
                _instanceIndex--;
                txbCurrentIndex.Text = (_instanceIndex + 1).ToString();
                UpdateInstanceData();
            }

            if (_instanceIndex == 0)
                ScrollLeft.IsEnabled = false;
            else
                ScrollLeft.IsEnabled = true;

            if (_instanceIndex == this._activity.ActInstances.Count - 1)
                ScrollRight.IsEnabled = false;
            else
                ScrollRight.IsEnabled = true;

        }

        /// <summary>
        /// Mirror of ScrollLeft_Click. At the last index nothing changes, and only the button
        /// states are refreshed.
        /// </summary>
        private void ScrollRight_Click(object sender, RoutedEventArgs e)
        {
            tabParticipants.Close();
            tabEvents.Close();

            if (_activity != null && _instanceIndex < this._activity.ActInstances.Count - 1)
            {
                _instanceIndex++;
                txbCurrentIndex.Text = (_instanceIndex + 1).ToString();
                UpdateInstanceData();
            }

            if (_instanceIndex == 0)
                ScrollLeft.IsEnabled = false;
            else
                ScrollLeft.IsEnabled = true;

            if (_instanceIndex == this._activity.ActInstances.Count - 1)
                ScrollRight.IsEnabled = false;
            else
                ScrollRight.IsEnabled = true;

        }

        /// <summary>
        /// Pins Height to the laid-out height, subscribes to a parent ChildWindow's Closing, and
        /// applies any event queued by NavigateToEvent by selecting the events tab.
        /// </summary>
        private void ActivityInfoForm_Loaded(object sender, RoutedEventArgs e)
        {
            this.Height = this.ActualHeight;
            if (this.Parent is ChildWindow)
                ((ChildWindow)this.Parent).Closing += this.ActivityInfoForm_Closing;

            if (_navigateToEvent != null)
            {
                tabHost.SelectedItem = tabEvents;
                tabEvents.HighlightEventInstance(_navigateToEvent);
                _navigateToEvent = null;
            }

        }

        /// <summary>
        /// Unsubscribes first so the handler runs once per window, then closes every tab and starts
        /// an asynchronous close of the client.
        /// </summary>
        private void ActivityInfoForm_Closing(object sender, CancelEventArgs e)
        {
            ((ChildWindow)sender).Closing -= this.ActivityInfoForm_Closing;

            if (tabParticipants != null)
                tabParticipants.Close();

            if (tabActivityData != null)
                tabActivityData.Close();

            if (tabProcessData != null)
                tabProcessData.Close();

            if (tabEvents != null)
                tabEvents.Close();

            if (_webServiceSoapClient != null)
                _webServiceSoapClient.CloseAsync();
        }

        /// <summary>
        /// Tag holds the IPC set by LoadIPCInfo or the completion handler; it is handed to
        /// SubProcessCaller, and the dialog is closed with DialogResult true.
        /// </summary>
        private void SubProcess_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement linkSender = (FrameworkElement)sender;
            if (SubProcessCaller.Instance != null && linkSender.Tag is IPC)
            {
                SubProcessCaller.Instance.SetSubProcess((IPC)linkSender.Tag);
                if (this.Parent is ChildWindow)
                    ((ChildWindow)this.Parent).DialogResult = true;
            }
        }

        /// <summary>
        /// The loader is stopped on every outcome. A result is used only when it has no error, was
        /// not cancelled, and its text contains "ProcessDetails".
        /// </summary>
        private void WebServiceSoapClient_GetIPCDestinationProcInfoCompleted(object sender, GetIPCDestinationProcInfoCompletedEventArgs e)
        {
            loaderSubprocess.StopAnimation();
            brdLoaderHost.Visibility = Visibility.Collapsed;

            if (e.Error == null && !e.Cancelled && !string.IsNullOrEmpty(e.Result) && e.Result.Contains("ProcessDetails"))
            {
                XElement xml = XElement.Parse(e.Result);

                // The ProcessInfo child must carry more than one attribute; otherwise the
                // sub-process is reported as not available.
                if (xml.HasElements && xml.Element("ProcessInfo").Attributes().Count() > 1)
                {
                    foreach (XElement s in xml.Elements())
                    {
                        // Every child with a Name attribute is turned into an IPC, so when several
                        // match, the last one ends up on the link and in the cache.
                        if (s.Attributes().Any(x => x.Name == "Name"))
                        {
                            IPC ipc = new IPC();
                            // int.Parse and uint.Parse throw FormatException on non-numeric text,
                            // and a missing attribute makes .Value throw.
                            ipc.ID = int.Parse(s.Attribute("EventInstID").Value);
                            ipc.Name = s.Attributes().Single(x => x.Name == "Name").Value;
                            ipc.Folio = s.Attributes().Single(x => x.Name == "Folio").Value;
                            ipc.K2Server = s.Attribute("Server").Value;
                            ipc.K2ServerPort = uint.Parse(s.Attribute("Port").Value);
                            ipc.ProcessID = int.Parse(s.Attribute("ID").Value);
                            ipc.ViewTypeName = s.Attribute("ViewType").Value;

                            // Caching on the first event instance lets the next LoadIPCInfo skip
                            // the service call.
                            this._activity.Events[0].EventInsts[0].IPC = ipc;

                            linkSubProcess.IsEnabled = true;
                            linkSubProcess.Tag = ipc;
                            linkSubProcess.Content = String.Format("{0} ({1})", string.IsNullOrEmpty(ipc.Name) ? "<No Name>" : ipc.Name, string.IsNullOrEmpty(ipc.Folio) ? "Empty" : ipc.Folio);
                        }
                    }

                    // A link still disabled after the loop gets the not-available text.
                    if (!linkSubProcess.IsEnabled)
                        linkSubProcess.Content = Resource.SubProcessNotAvailable;

                }
                else
                {
                    linkSubProcess.Content = Resource.SubProcessNotAvailable;
                }
            }
            else
            {
                linkSubProcess.Content = Resource.SubProcessNotAvailable;
            }
        }

        #endregion
    }

    /// <summary>
    /// Computes a CRC-32 over a string's UTF-8 bytes, using a 256-entry lookup table.
    /// </summary>
    public static class Crc32
    {
        private static readonly uint[] _crc32Table;

        /// <summary>
        /// Builds the table once with the reflected polynomial: each entry is its byte index
        /// shifted right eight times, XORing in the polynomial whenever the low bit is 1; e.g.
        /// index 0 stays 0.
        /// </summary>
        static Crc32()
        {
            const uint polynomial = 0xEDB88320;
            _crc32Table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint crc = i;
                for (uint j = 8; j > 0; j--)
                {
                    if ((crc & 1) == 1)
                    {
                        crc = (crc >> 1) ^ polynomial;
                    }
                    else
                    {
                        crc >>= 1;
                    }
                }
                _crc32Table[i] = crc;
            }
        }

        /// <summary>
        /// Null returns 0. The register starts at 0 and is inverted at the end, so an empty string
        /// gives ~0, which is -1 as an int.
        /// </summary>
        public static int GetCrc32(string value)
        {
            if (value == null) return 0;
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(value);
            uint crc = 0;
            for (int i = 0; i < bytes.Length; i++)
            {
                // Processes one byte per step: the low 8 bits of the register XORed with the byte
                // select a table entry, which is XORed into the register shifted right by 8.
                crc = (crc >> 8) ^ _crc32Table[(bytes[i] ^ crc) & 0xFF];
            }
            return (int)(~crc);
        }
    }
}
