/*
 * Lists the events of one activity instance in a grid tab and, for inter-process call events,
 * fills a "Sub Process" column from an asynchronous web service reply. Initialize must run first:
 * it stores the activity, instance index, view type and SOAP client, and hooks the reply handler.
 * LoadData then builds one EventInfo per matching event instance and binds the list to the grid.
 * On Loaded the tab decides whether to add the sub-process column and, if it does, requests
 * destination process info; the reply is matched to rows by event instance ID and enables each
 * row's hyperlink. UpdateData switches instance and repeats the load and request; Close unhooks
 * the handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using SourceCode.Viewflow.Controls.Resources;
using System.Collections.ObjectModel;

namespace SourceCode.Viewflow.Controls
{
    public partial class EventsTab : TabItem
    {
        /// <summary>
        /// Counts the rows the grid loads. Rows take their EventInfo from their DataContext, as a
        /// virtualized grid loads them out of order.
        /// </summary>
        private int _loadingIndex;
        /// <summary>
        /// Index into _activity.ActInstances; it picks which activity instance's events are listed
        /// and which instance ID is sent to the service.
        /// </summary>
        private int _instanceIndex;
        private Activity _activity;
        /// <summary>
        /// Compared against "WebView" and "ProcessView" in EventsTab_Loaded, and also passed to the
        /// service and to EventInfoForm.
        /// </summary>
        private String _viewType;
        /// <summary>
        /// Client shared with the caller and handed in by Initialize; this tab subscribes to its
        /// completion event, and Close removes that subscription.
        /// </summary>
        private VFService.WSViewFlowSoapClient _webServiceClient;

        /// <summary>
        /// Built once in the constructor. It is added to the grid at most once, guarded by
        /// Columns.Contains, and its cell template is the "SubProcessColumnStyle" resource.
        /// </summary>
        private DataGridTemplateColumn _columnSubProcess;
        private ObservableCollection<EventInfo> _events;
        /// <summary>
        /// Set by HighlightEventInstance and used once, on the next Loaded, to scroll that event's
        /// row into view.
        /// </summary>
        private Event _highlightEvent;
        private List<DataGridRow> _rows;
        private bool _isInitialized;

        public EventsTab()
        {
            // Must run before dgEvents or Resources are used below.
            InitializeComponent();

            _events = new ObservableCollection<EventInfo>();
            _loadingIndex = 0;
            _rows = new List<DataGridRow>();

            _columnSubProcess = new DataGridTemplateColumn();
            _columnSubProcess.Header = "Sub Process";
            // The 'as' cast leaves CellTemplate null if the resource is not a DataTemplate.
            _columnSubProcess.CellTemplate = base.Resources["SubProcessColumnStyle"] as DataTemplate;

            // Column setup waits for Loaded because _activity and _viewType are only set by
            // Initialize, which is called after construction.
            this.Loaded += EventsTab_Loaded;

            (this.dgEvents.Columns[0] as DataGridColumn).Header = Resource.NameTab;
            (this.dgEvents.Columns[1] as DataGridColumn).Header = Resource.StartTimeTab;
            (this.dgEvents.Columns[2] as DataGridColumn).Header = Resource.EndTimeTab;
        }

        void EventsTab_Loaded(object sender, RoutedEventArgs e)
        {
            // Skips the setup when Initialize has not run yet, or when an earlier Loaded has
            // already added the column.
            if (_activity != null && !this.dgEvents.Columns.Contains(_columnSubProcess))
            {
                if (_viewType == "WebView")
                {
                    // In WebView the activity's own template decides: the column is added for any
                    // activity whose template differs from the IPC event template string.
                    if (_activity.Template != "SourceCode.Workflow.Design.IPC.IPCEvent")
                    {
                        this.dgEvents.Columns.Add(_columnSubProcess);
                        // With four columns, the start, end and sub-process columns get fixed
                        // widths of 160, 160 and 181; the name column keeps its XAML width.
                        this.dgEvents.Columns[1].Width = new DataGridLength(160);
                        this.dgEvents.Columns[2].Width = new DataGridLength(160);
                        this.dgEvents.Columns[3].Width = new DataGridLength(181);
                    }
                }
                else if (_viewType == "ProcessView")
                {
                    // In ProcessView the column is added if any event has Type "IPCEvent"; break
                    // stops at the first match so the column is added only once.
                    foreach (Event item in _activity.Events)
                    {
                        if (item.Type == "IPCEvent")
                        {
                            this.dgEvents.Columns.Add(_columnSubProcess);
                            this.dgEvents.Columns[1].Width = new DataGridLength(160);
                            this.dgEvents.Columns[2].Width = new DataGridLength(160);
                            this.dgEvents.Columns[3].Width = new DataGridLength(181);
                            break;
                        }
                    }
                }
            }

            // Runs on every Loaded while the column exists, so each Loaded sends a fresh request
            // for the current instance; the reply goes to
            // WebServiceClient_GetIPCDestinationProcInfoCompleted. _instanceIndex must be a valid
            // index into ActInstances.
            if (this.dgEvents.Columns.Contains(_columnSubProcess))
            {
                _webServiceClient.GetIPCDestinationProcInfoAsync(_activity.Proc.ID, _activity.ActInstances[_instanceIndex].ID, _viewType, _activity.Proc.K2Server);
            }

            if (_highlightEvent != null)
            {
                // Matches by reference; if no loaded row holds that event, nothing scrolls, but
                // the request is still cleared below.
                EventInfo highlightInfo = _events.FirstOrDefault(x => x.Event == _highlightEvent);

                if (highlightInfo != null)
                    this.dgEvents.ScrollIntoView(highlightInfo, this.dgEvents.Columns[0]);
                // Cleared so the highlight applies only to the first Loaded after
                // HighlightEventInstance.
                _highlightEvent = null;
            }
        }

        /// <summary>
        /// Called by the grid as it realizes rows; a virtualized grid can hand the same row object
        /// back again for another item.
        /// </summary>
        private void dgEvents_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            if (_loadingIndex > (_events.Count - 1))
            {
                _loadingIndex = 0;
            }

            // Tag keeps the row's bound EventInfo, so the click handler reads the item from the
            // row itself rather than from a position.
            e.Row.Tag = e.Row.DataContext;

            // A reused row is already in _rows and already has the click handler, so it is not
            // subscribed a second time.
            if (!_rows.Contains(e.Row))
            {
                e.Row.MouseLeftButtonUp += new MouseButtonEventHandler(Row_MouseLeftButtonUp);
            }

            _rows.Add(e.Row);

            _loadingIndex++;
        }

        /// <summary>
        /// Opens a detail window for the clicked row; it looks up the instance's position in
        /// Event.EventInsts because EventInfoForm.Initialize takes the event plus an index.
        /// </summary>
        private void Row_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DataGridRow row = (DataGridRow)sender;

            if (row.Tag is EventInfo)
            {
                EventInfo info = (EventInfo)row.Tag;

                for (int i = 0; i < info.Event.EventInsts.Count; i++)
                {
                    EventInstance eventInstance = info.Event.EventInsts[i];

                    // The first EventInstance that Equals the row's instance is used and the loop
                    // stops; if none matches, no window opens.
                    if (info.EventInstance.Equals(eventInstance))
                    {
                        EventInfoForm content = new EventInfoForm();

                        content.Initialize(info.Event, i, _viewType);

                        ViewFlowChildWindow cw = new ViewFlowChildWindow();

                        cw.Background = new SolidColorBrush(Colors.White);
                        // The localized Details text is appended directly after the event name.
                        cw.Title = info.Event.Name + Resource.Details;
                        cw.Content = content;
                        cw.Show();

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Click handler for a row's sub-process hyperlink; the link's Tag holds the IPC stored by
        /// EventInfo.Subprocess.
        /// </summary>
        private void SubProcessLink_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement parentElement;
            DependencyObject parentOfParentElement;

            parentElement = (FrameworkElement)sender;

            // Does nothing when no SubProcessCaller instance exists or the Tag is not an IPC.
            if (SubProcessCaller.Instance != null)
            {
                if (parentElement.Tag is IPC)
                {
                    SubProcessCaller.Instance.SetSubProcess((IPC)parentElement.Tag);
                    parentOfParentElement = this.Parent;

                    // Walks up the logical parents from this tab until it finds a ChildWindow; it
                    // stops with null at a null parent or at any parent that is not a
                    // FrameworkElement.
                    while (!(parentOfParentElement is ChildWindow))
                    {
                        if (parentOfParentElement is FrameworkElement)
                            parentOfParentElement = ((FrameworkElement)parentOfParentElement).Parent;
                        else
                        {
                            parentOfParentElement = null;
                            break;
                        }
                    }

                    // Setting DialogResult closes the hosting ChildWindow with a true result once
                    // the sub-process has been handed to SubProcessCaller.
                    if (parentOfParentElement is ChildWindow)
                    {
                        ((ChildWindow)parentOfParentElement).DialogResult = true;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the async reply. It acts only when there is no error and the text contains
        /// "ProcessDetails"; otherwise the rows stay as they are.
        /// </summary>
        private void WebServiceClient_GetIPCDestinationProcInfoCompleted(object sender, VFService.GetIPCDestinationProcInfoCompletedEventArgs e)
        {
            if (e.Error == null && !string.IsNullOrEmpty(e.Result) && e.Result.Contains("ProcessDetails"))
            {
                // Each child of the root element describes one destination process; only children
                // that have a Name attribute are used.
                XElement xml = XElement.Parse(e.Result);

                foreach (XElement xmlItem in xml.Elements())
                {
                    if (xmlItem.Attributes().Any(x => x.Name == "Name"))
                    {
                        IPC newIPC = new IPC();

                        // Each attribute read here must be present, and the numeric ones must
                        // parse; a missing or malformed attribute throws out of this handler.
                        newIPC.ID = int.Parse(xmlItem.Attribute("EventInstID").Value);
                        newIPC.Name = xmlItem.Attributes().Single(x => x.Name == "Name").Value;
                        newIPC.Folio = xmlItem.Attributes().Single(x => x.Name == "Folio").Value;
                        newIPC.K2Server = xmlItem.Attribute("Server").Value;
                        newIPC.K2ServerPort = uint.Parse(xmlItem.Attribute("Port").Value);
                        newIPC.ProcessID = int.Parse(xmlItem.Attribute("ID").Value);
                        newIPC.ViewTypeName = xmlItem.Attribute("ViewType").Value;
                        // With IsLoading false, SubprocessConverter shows the name (or "No link
                        // found") instead of "Loading...".
                        newIPC.IsLoading = false;

                        for (int i = 0; i < _events.Count; i++)
                        {
                            EventInfo info = _events[i];

                            // The first row whose event instance ID matches takes the IPC, and the
                            // search stops.
                            if (info.EventInstance.ID == newIPC.ID)
                            {
                                // The setter also puts the IPC into the link's Tag, which
                                // SubProcessLink_Click reads.
                                info.Subprocess = newIPC;
                                info.SubProcessLink.IsEnabled = true;
                                // Removing and then adding keeps exactly one Click handler when a
                                // row gets replies more than once.
                                info.SubProcessLink.Click -= new RoutedEventHandler(SubProcessLink_Click);
                                info.SubProcessLink.Click += new RoutedEventHandler(SubProcessLink_Click);

                                string content = "<No Name>";

                                if (!string.IsNullOrEmpty(newIPC.Name))
                                {
                                    // Keeps the text after the first backslash, e.g. "Folder\Proc"
                                    // gives "Proc"; with no backslash IndexOf returns -1, so the
                                    // whole name is kept.
                                    content = newIPC.Name.Substring(newIPC.Name.IndexOf("\\") + 1, newIPC.Name.Length - newIPC.Name.IndexOf("\\") - 1);
                                }

                                // Replaces the converter-bound TextBlock with plain text.
                                info.SubProcessLink.Content = content;
                                // Tooltip shows the full name and folio, e.g. "Folder\Proc (F1)",
                                // with "<No Name>" or "Empty" when either is missing.
                                ToolTipService.SetToolTip(info.SubProcessLink, string.Format("{0} ({1})", string.IsNullOrEmpty(newIPC.Name) ? "<No Name>" : newIPC.Name, string.IsNullOrEmpty(newIPC.Folio) ? "Empty" : newIPC.Folio));
                                break;
                            }
                        }
                    }
                }

                //force unset isloading property for failed loaded
                for (int i = 0; i < _events.Count; i++)
                {
                    EventInfo info = _events[i];

                    // Rows with no match in the reply still hold the IPC created in LoadData;
                    // those whose IPC still reports IsLoading are disabled and labelled as
                    // unavailable.
                    if (info.Event.Template == "SourceCode.Workflow.Design.IPC.IPCEvent")
                    {
                        if (info.Subprocess != null && info.Subprocess.IsLoading)
                        {
                            info.SubProcessLink.IsEnabled = false;
                            info.SubProcessLink.Content = Resource.SubProcessNotAvailable;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Must be called before LoadData and before the tab loads. A null activity or client
        /// throws; a null viewType means Loaded adds no column.
        /// </summary>
        public void Initialize(int instanceIndex, Activity activity, string viewType, VFService.WSViewFlowSoapClient soapClient)
        {
            if (activity == null)
                throw new ArgumentNullException("activity", "Parameter cannot be null");

            if (soapClient == null)
                throw new ArgumentNullException("soapClient", "Parameter cannot be null");

            this.Header = Resource.Events;
            _instanceIndex = instanceIndex;
            _activity = activity;
            _viewType = viewType;
            _webServiceClient = soapClient;
            // Close and UpdateData remove this subscription; UpdateData adds it back.
            _webServiceClient.GetIPCDestinationProcInfoCompleted += WebServiceClient_GetIPCDestinationProcInfoCompleted;
            _isInitialized = true;
        }

        /// <summary>
        /// Appends to _events without clearing it; UpdateData clears the list before calling this.
        /// </summary>
        public void LoadData()
        {
            foreach (Event evt in _activity.Events)
            {
                foreach (EventInstance eventInst in evt.EventInsts)
                {
                    // Only event instances whose ActivityInstanceID equals the selected activity
                    // instance's ID are listed; an event with several such instances yields
                    // several rows.
                    if (_activity.ActInstances[_instanceIndex].ID == eventInst.ActivityInstanceID)
                    {
                        EventInfo info = new EventInfo();
                        info.Name = evt.Name;
                        info.StartDate = eventInst.StartDate;
                        info.EndDate = eventInst.EndDate;
                        info.EventInstance = eventInst;
                        info.Event = evt;
                        info.Outcome = eventInst.Status.ToString();

                        if (info.Event.Type == "IPCEvent")
                        {
                            // A placeholder IPC gives the converter an object to render before the
                            // reply arrives.
                            info.Subprocess = new IPC();
                        }

                        _events.Add(info);
                    }
                }
            }

            // Binds the same collection every time; later Clear and Add calls reach the grid
            // through ObservableCollection change notifications.
            this.dgEvents.ItemsSource = _events;
        }

        /// <summary>
        /// Switches to another activity instance: it rebuilds the rows and, if the sub-process
        /// column is shown, re-subscribes with remove-then-add and requests destination info again.
        /// </summary>
        public void UpdateData(int instanceIndex)
        {
            _instanceIndex = instanceIndex;

            _events.Clear();
            LoadData();

            if (this.dgEvents.Columns.Contains(_columnSubProcess))
            {
                _webServiceClient.GetIPCDestinationProcInfoCompleted -= WebServiceClient_GetIPCDestinationProcInfoCompleted;
                _webServiceClient.GetIPCDestinationProcInfoCompleted += WebServiceClient_GetIPCDestinationProcInfoCompleted;
                _webServiceClient.GetIPCDestinationProcInfoAsync(_activity.Proc.ID, _activity.ActInstances[_instanceIndex].ID, _viewType, _activity.Proc.K2Server);
            }
        }

        /// <summary>
        /// Detaches from the shared client so later replies no longer reach this tab.
        /// </summary>
        public void Close()
        {
            if (_webServiceClient != null)
            {
                _webServiceClient.GetIPCDestinationProcInfoCompleted -= WebServiceClient_GetIPCDestinationProcInfoCompleted;
            }
        }

        /// <summary>
        /// Only stores the event; the next Loaded scrolls to it.
        /// </summary>
        public void HighlightEventInstance(Event evt)
        {
            _highlightEvent = evt;
        }

        public bool IsInitialized
        {
            get
            {
                return _isInitialized;
            }
        }

        /// <summary>
        /// Grid item for one event instance. Each item owns a panel holding an icon and a
        /// hyperlink, shown in the sub-process cell through Content.
        /// </summary>
        public class EventInfo
        {
            /// <summary>
            /// Static, so the embedded icon stream is opened once and shared by all items.
            /// </summary>
            private static Stream _viewIconStream;
            private Image _icon;
            private HyperlinkButton _link;
            private StackPanel _panel;
            private IPC _subprocess;

            public EventInfo()
            {
                if (_viewIconStream == null)
                    _viewIconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("SourceCode.Viewflow.Controls.Resources.viewflow icon.png");

                BitmapImage imageSource = new BitmapImage();

                // Rewinds the stream because the previous item's SetSource read it to the end.
                _viewIconStream.Position = 0;
                imageSource.SetSource(_viewIconStream);

                _icon = new Image();
                _icon.Source = imageSource;
                _icon.Width = 14;
                _icon.Height = 14;
                _icon.Margin = new Thickness(4, 0, 4, 0);

                // No Source is set, so "Subprocess" resolves against the TextBlock's inherited
                // DataContext; the converter turns the IPC into display text.
                Binding linkContentBinding = new Binding();
                linkContentBinding.BindsDirectlyToSource = true;
                linkContentBinding.Path = new PropertyPath("Subprocess");

                linkContentBinding.Converter = new SubprocessConverter();

                TextBlock tbLink = new TextBlock();
                tbLink.SetBinding(TextBlock.TextProperty, linkContentBinding);
                tbLink.VerticalAlignment = VerticalAlignment.Center;
                tbLink.HorizontalAlignment = HorizontalAlignment.Left;

                _link = new HyperlinkButton();
                _link.Content = tbLink;
                // Starts disabled; only a matching reply enables it.
                _link.IsEnabled = false;
                _link.VerticalAlignment = VerticalAlignment.Center;

                _panel = new StackPanel();
                _panel.Orientation = Orientation.Horizontal;

                _panel.Children.Add(_icon);
                _panel.Children.Add(_link);
            }

            public String Name { get; set; }
            public DateTime StartDate { get; set; }
            public DateTime EndDate { get; set; }
            public String Outcome { get; set; }

            /// <summary>
            /// Detaches the panel from an earlier Border parent so a new cell can host it; any
            /// other kind of parent throws.
            /// </summary>
            public StackPanel Content
            {
                get
                {
                    if (_panel.Parent != null)
                    {
                        if (_panel.Parent is Border)
                        {
                            ((_panel.Parent as Border)).Child = null;
                        }
                        else
                        {
                            throw new Exception(Resource.ParentNotHandledException);
                        }
                    }

                    return _panel;
                }
            }

            public HyperlinkButton SubProcessLink
            {
                get
                {
                    return _link;
                }
            }

            public IPC Subprocess
            {
                get
                {
                    return _subprocess;
                }
                set
                {
                    // Null does not change _subprocess; it empties the panel, so the cell shows
                    // nothing.
                    if (value == null)
                    {
                        _panel.Children.Clear();
                        return;
                    }

                    _subprocess = value;
                    // Tag carries the IPC to SubProcessLink_Click.
                    _link.Tag = value;
                }
            }

            public EventInstance EventInstance { get; set; }
            public Event Event { get; set; }
        }
    }
}
