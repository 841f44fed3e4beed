/*
 * Shows a templated child window with the details of one workflow event and of one of its
 * instances at a time. OnApplyTemplate fetches the named template parts, reads server and instance
 * settings from elements of the hosting HTML page, builds a SOAP client, and shows or hides the
 * sub-process, participants, scroller and expected-duration rows. currentInstance indexes
 * Event.EventInsts: the scroll buttons move it, and LoadInfo fills the text boxes for it. For
 * IPC-template events, LoadIPCData either reuses the instance's cached IPC or asks the service,
 * whose reply handler caches the result and enables the sub-process link. Event must be set before
 * the template is applied, since OnApplyTemplate reads it straight away.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Linq;
using System.Threading;
using System.Windows.Browser;
using System.ComponentModel;
using SourceCode.Viewflow.Controls.VFService;

namespace SourceCode.Viewflow.Controls
{
	public class EventInfo : ChildWindow
	{
        #region Data Members
		/// <summary>
		/// Raised by subProcess_Click with currentIPC as the sender; as a public delegate field,
		/// callers assign or combine handlers on it directly.
		/// </summary>
		public EventHandler SubProcessClicked;
		public string _webservice = string.Empty;
		public string _websiteURL = string.Empty;
		/// <summary>
		/// Holds the last service reply parsed by the completed handler; each new reply overwrites
		/// it.
		/// </summary>
		private XDocument _IPCXML;
		/// <summary>
		/// Sub-process details for the shown instance, filled either from a service reply or from
		/// the instance's cached IPC, and passed to SubProcessClicked subscribers.
		/// </summary>
		private IPC currentIPC;
		/// <summary>
		/// Zero-based index into Event.EventInsts; only the scroll handlers change it, and their
		/// bounds checks keep it between 0 and Count - 1.
		/// </summary>
		private int currentInstance = 0;
        public String ViewType;

		/// <summary>
		/// Client, binding and address are all rebuilt in OnApplyTemplate from the page's web
		/// service URL.
		/// </summary>
		private WSViewFlowSoapClient _webServiceSoapClient;
		private System.ServiceModel.Channels.Binding binding;
		private System.ServiceModel.EndpointAddress address;

		#endregion

		#region Public Properties



		/// <summary>
		/// Filled from hidden page elements in OnApplyTemplate; _server and _procInstID go into
		/// every IPC request.
		/// </summary>
		public string _server;
		public string _hostServer;
		public ushort _hostServerPort;
		public string _viewTypeName;
		public int _procInstID;

		/// <summary>
		/// Backs the Event property; OnApplyTemplate, LoadInfo and every handler dereference Event,
		/// so it has to be set before the template is applied.
		/// </summary>
		public static readonly DependencyProperty EventProperty =
			DependencyProperty.Register("Event", typeof(Event),
			typeof(EventInfo), null);

		public Event Event {
			get { return (Event)GetValue(EventProperty); }
			set { SetValue(EventProperty, value); }
		}

		public static readonly DependencyProperty TypeProperty =
			DependencyProperty.Register("Type", typeof(string),
			typeof(ActivityInfo), null);

		public string Type {
			get { return (string)GetValue(TypeProperty); }
			set { SetValue(TypeProperty, value); }
		}
		TabItem Participants { get; set; }
		TabItem Overview { get; set; }
		public TextBox NameT{get;set;}
		TextBox desc;
		public TextBox Desc {
			get { return desc; }
			set { desc= value; }
		}
		TextBox status;
		public TextBox Status {
			get { return status; }
			set { status = value; }
		}
		TextBox timeStarted;
		public TextBox TimeStarted {
			get { return timeStarted; }
			set { timeStarted = value; }
		}
		TextBox timeCompleted;
		public TextBox TimeCompleted {
			get { return timeCompleted; }
			set { timeCompleted = value; }
		}
		TextBox runningTime;
		public TextBox RunningTime {
			get { return runningTime; }
			set { runningTime = value; }
		}
		TextBox outcome;
		public TextBox Outcome {
			get { return outcome; }
			set { outcome = value; }
		}
		TextBox expectedDuration;
		public TextBox ExpectedDuration {
			get { return expectedDuration; }
			set { expectedDuration = value; }
		}
		HyperlinkButton subProcess;
		/// <summary>
		/// The setter detaches Click from the old button before attaching it to the new one, so
		/// reassigning the part leaves no handler on a replaced button.
		/// </summary>
		public HyperlinkButton SubProcess {
			get { return subProcess; }
			set {
				if (subProcess!=null)
					subProcess.Click -= subProcess_Click;
				subProcess = value;
				if (subProcess!=null) {
					subProcess.Click += new RoutedEventHandler(subProcess_Click);
				}
			}
		}
		Grid scroller;
		public Grid Scroller {
			get { return scroller; }
			set { scroller = value; }
		}
		TextBlock numberOf;
		public TextBlock NumberOf {
			get { return numberOf; }
			set { numberOf = value; }
		}
		Button leftScrollButton;
		/// <summary>
		/// The same detach-then-attach pattern keeps exactly one set of hover and click handlers on
		/// whichever button is current.
		/// </summary>
		public Button LeftScrollButton {
			get { return leftScrollButton; }
			set {
				if (leftScrollButton!= null) {
					leftScrollButton.MouseEnter -= leftScrollButton_MouseEnter;
					leftScrollButton.MouseLeave -= leftScrollButton_MouseLeave;
					leftScrollButton.Click -= leftScrollButton_Click;
				}
					leftScrollButton = value;
				if (leftScrollButton != null) {
					leftScrollButton.MouseEnter += new MouseEventHandler(leftScrollButton_MouseEnter);
					leftScrollButton.MouseLeave += new MouseEventHandler(leftScrollButton_MouseLeave);
					leftScrollButton.Click += new RoutedEventHandler(leftScrollButton_Click);
				}
			}
		}
		Button rightScrollButton;
		public Button RightScrollButton {
			get { return rightScrollButton; }
			set {
				if (rightScrollButton != null) {
					rightScrollButton.MouseEnter -= rightScrollButton_MouseEnter;
					rightScrollButton.MouseLeave -= rightScrollButton_MouseLeave;
					rightScrollButton.Click -= rightScrollButton_Click;
				}
				rightScrollButton = value;
				if (rightScrollButton != null) {
					rightScrollButton.MouseEnter += new MouseEventHandler(rightScrollButton_MouseEnter);
					rightScrollButton.MouseLeave += new MouseEventHandler(rightScrollButton_MouseLeave);
					rightScrollButton.Click += new RoutedEventHandler(rightScrollButton_Click);
				}
			}
		}
		RowDefinition expectedDurationRow;
		public RowDefinition ExpectedDurationRow {
			get { return expectedDurationRow; }
			set { expectedDurationRow = value; }
		}
		TextBlock expectedDurationText;
		public TextBlock ExpectedDurationText {
			get { return expectedDurationText; }
			set { expectedDurationText = value; }
		}
		TextBlock subProcessText;
		public TextBlock SubProcessText {
			get { return subProcessText; }
			set { subProcessText = value; }
		}
		RowDefinition iPCRow;
		/// <summary>
		/// Height is switched between 35 and 0 to show or hide the sub-process link row.
		/// </summary>
		public RowDefinition IPCRow {
			get { return iPCRow; }
			set { iPCRow = value; }
		}
		#endregion		

		/// <summary>
		/// DefaultStyleKey makes the control use the EventInfo style, which supplies the template
		/// parts read in OnApplyTemplate.
		/// </summary>
		public EventInfo(Event ev)
		{
			this.DefaultStyleKey = typeof(EventInfo);
			this.Event = ev;
		}
		public EventInfo()
		{
            this.DefaultStyleKey = typeof(EventInfo);
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			this.Loaded += new RoutedEventHandler(EventInfo_Loaded);	
			
			// GetTemplateChild with "as" yields null for a missing or differently typed part; both
			// tabs get their Header set a few lines below without a check, so the template must
			// provide them.
			Participants = GetTemplateChild("EventParticipantsTab") as TabItem;
			Overview = GetTemplateChild("EventOverViewTab") as TabItem;

			Scroller = GetTemplateChild("ScrollInstances") as Grid;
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

			ExpectedDurationRow = GetTemplateChild("ExpectedDurationRow") as RowDefinition;
			ExpectedDurationText = GetTemplateChild("ExpectedDurationText") as TextBlock;
			SubProcessText = GetTemplateChild("SubProcessText") as TextBlock;
            IPCRow = GetTemplateChild("IPCRow") as RowDefinition;

			Participants.Header = global::SourceCode.Viewflow.Controls.Resources.Resource.Participants;
			Overview.Header = global::SourceCode.Viewflow.Controls.Resources.Resource.Overview;
			// currentInstance starts at 0, so there is nothing to scroll back to.
			if (LeftScrollButton != null)
				LeftScrollButton.IsEnabled = false;
			if (SubProcess != null)
				SubProcess.IsEnabled = false;

            // Convert.ToUInt16 and Convert.ToInt32 throw FormatException on non-numeric values and
            // OverflowException on out-of-range ones, e.g. a port of 70000.
            _server = HtmlPage.Document.GetElementById("K2Server").GetAttribute("value");
            _hostServer = HtmlPage.Document.GetElementById("HostServer").GetAttribute("value");
            _hostServerPort = Convert.ToUInt16(HtmlPage.Document.GetElementById("HostServerPort").GetAttribute("value"));
            _procInstID = Convert.ToInt32(HtmlPage.Document.GetElementById("InstanceID").GetAttribute("value"));
            _webservice = HtmlPage.Document.GetElementById("WebServiceURL").GetAttribute("value");
            _webservice = Helpers.FormatUrl(_webservice);

            address = new System.ServiceModel.EndpointAddress(_webservice);
            binding = GetWebServiceBinding(address.Uri.Scheme.ToLower() == "https" ? System.ServiceModel.BasicHttpSecurityMode.Transport : System.ServiceModel.BasicHttpSecurityMode.None);

            // Unhooks the previous client so that re-applying the template does not leave a
            // handler on a replaced client.
            if (_webServiceSoapClient != null)
                _webServiceSoapClient.GetIPCDestinationProcInfoCompleted -= _webServiceSoapClient_GetIPCDestinationProcInfoCompleted;
            _webServiceSoapClient = new WSViewFlowSoapClient(binding, address);
            // The completed handler is added once here and stays subscribed for every later reply.
            _webServiceSoapClient.GetIPCDestinationProcInfoCompleted += _webServiceSoapClient_GetIPCDestinationProcInfoCompleted;
            
            // Only the IPC event template shows the sub-process row at 35 pixels and starts
            // loading IPC data; an empty or different template collapses the row to zero height.
            if (!string.IsNullOrEmpty(Event.Template))
            {
                if (Event.Template == "SourceCode.Workflow.Design.IPC.IPCEvent")
                {
                    SubProcess.Visibility = Visibility.Visible;
                    SubProcessText.Visibility = Visibility.Visible;
                    IPCRow.Height = new GridLength(35);
                    LoadIPCData();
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

			
			if (LeftScrollButton != null)
				LeftScrollButton.IsEnabled = false;

			// EventInfo_Loaded sets Participants visibility again from the event type once the
			// control is loaded.
			if (Event.Type == "ServerEvent")
			{
				Participants.Visibility = Visibility.Collapsed;
			}

			#region Event Scroller
			// One or zero instances hide the scroller; two or more show it.
			if (Event.EventInsts != null && Event.EventInsts.Count <= 1)
			{
				Scroller.Visibility = Visibility.Collapsed;
			}
			else if (Event != null && Event.EventInsts.Count > 1)
			{
				Scroller.Visibility = Visibility.Visible;
			}
			#endregion

			// TimeSpan.MinValue serves as the no-expected-duration marker and collapses the whole
			// row.
			if (Event.ExpectedDuration == TimeSpan.MinValue)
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
				// LoadInfo, run from Loaded, writes ExpectedDuration.Text again with a plain
				// ToString.
				ExpectedDuration.Text = TimeSpan.Parse(Event.ExpectedDuration.ToString(), Thread.CurrentThread.CurrentCulture).ToString();
			}
		}
		/// <summary>
		/// Reading e.Result rethrows the call's error if the request failed. A root named Error
		/// becomes an exception carrying its text. A missing attribute makes .Value throw, and
		/// int.Parse or uint.Parse throw on non-numeric text. The parsed IPC is cached on every
		/// instance whose ID matches EventInstID. Then one of three cases applies. If the shown
		/// instance now holds it, the link is enabled. If the shown instance still has nothing, for
		/// example because the user scrolled before the reply arrived, a new request is made. If it
		/// already has other cached data, LoadIPCData shows that.
		/// </summary>
		void _webServiceSoapClient_GetIPCDestinationProcInfoCompleted(object sender, GetIPCDestinationProcInfoCompletedEventArgs e)
		{
			try
			{
                _IPCXML = XDocument.Parse(e.Result);
				
				#region Handle Errors
				if (_IPCXML.Root.Name == "Error")
					throw new Exception(_IPCXML.Root.Value);
				#endregion

				XElement IPCElement = _IPCXML.Root;
				var temp = IPCElement.Attributes();

				currentIPC = new IPC();
				currentIPC.ID = int.Parse(IPCElement.Attribute("EventInstID").Value);
				currentIPC.Name = IPCElement.Attribute("Name").Value;
				currentIPC.K2Server = IPCElement.Attribute("Server").Value;
				currentIPC.K2ServerPort = uint.Parse(IPCElement.Attribute("Port").Value);
				currentIPC.ProcessID = int.Parse(IPCElement.Attribute("ID").Value);
				currentIPC.ViewTypeName = IPCElement.Attribute("ViewType").Value;
                currentIPC.Folio = IPCElement.Attribute("Folio").Value;

                foreach (EventInstance eInst in Event.EventInsts)
                {
                    if (eInst.ID == currentIPC.ID)
                    {
                        eInst.IPC = currentIPC;
                    }
                }

				// Label example: Name "Approve" with Folio "PO-17" gives "Approve (PO-17)"; an
				// empty Folio gives just "Approve".
				if (Event.EventInsts[currentInstance].IPC != null && currentIPC.ID == Event.EventInsts[currentInstance].IPC.ID)
				{
					SubProcess.IsEnabled = true;

                    //include folio, if available
                    if (!string.IsNullOrEmpty(currentIPC.Folio))
                    {
                        SubProcess.Content = currentIPC.Name + " (" + currentIPC.Folio + ")";
                    }
                    else
                    {
                        SubProcess.Content = currentIPC.Name;
                    }				    
				}
                else if (Event.EventInsts[currentInstance].IPC == null)
                {
                    // The shown instance has no cached data yet, so another call is made for it.
                    _webServiceSoapClient.GetIPCDestinationProcInfoAsync(_procInstID, Event.EventInsts[currentInstance].ID, "ProcessView", _server);
                }
                else
				{
					LoadIPCData();
				}
			}
			catch (Exception ex)
			{
			    throw ex;
			}
		}
        #region GUI Code
		/// <summary>
		/// LoadInfo fills the fields first; Participants is then visible only for ClientEvent and
		/// collapsed for every other type.
		/// </summary>
		private void EventInfo_Loaded(object sender, RoutedEventArgs e)
		{
			LoadInfo();

			if (Event.Type == "ServerEvent")
			{
				Participants.Visibility = Visibility.Collapsed;
			}
			else if (Event.Type == "ClientEvent")
			{
				Participants.Visibility = Visibility.Visible;
			}
			else
			{
				Participants.Visibility = Visibility.Collapsed;
			}

			#region Event Scroller
			if (Event.EventInsts != null && Event.EventInsts.Count <= 1)
			{
				Scroller.Visibility = Visibility.Collapsed;
			}
			else if (Event != null && Event.EventInsts.Count > 1)
			{
				Scroller.Visibility = Visibility.Visible;
			}
			#endregion
		}

		void leftScrollButton_MouseEnter(object sender, MouseEventArgs e)
		{
			
		}
		void leftScrollButton_MouseLeave(object sender, MouseEventArgs e)
		{
			
		}
		/// <summary>
		/// Example with 3 instances: index 1 becomes 0, Left is disabled and Right is enabled. At
		/// index 0 nothing moves, but the IPC block below still runs.
		/// </summary>
		void leftScrollButton_Click(object sender, RoutedEventArgs e)
		{
			if (currentInstance != 0)
			{
				currentInstance--;
				LoadInfo();
				if (currentInstance == 0)
				{
					leftScrollButton.IsEnabled = false;
				}
				else
				{
					leftScrollButton.IsEnabled = true;
				}
				if (currentInstance == Event.EventInsts.Count - 1)
				{
					rightScrollButton.IsEnabled = false;
				}
				else
				{
					rightScrollButton.IsEnabled = true;
				}
			}
			
			// The link stays disabled until LoadIPCData or the reply handler has IPC data for the
			// newly shown instance.
			if(Event.Template == "SourceCode.Workflow.Design.IPC.IPCEvent")
			{
				SubProcess.IsEnabled = false;
				LoadIPCData();
			}

			
		}
		void rightScrollButton_MouseEnter(object sender, MouseEventArgs e)
		{
		}
		void rightScrollButton_MouseLeave(object sender, MouseEventArgs e)
		{
		}
		/// <summary>
		/// Example with 3 instances: index 1 becomes 2, Right is disabled and Left is enabled. At
		/// the last index nothing moves, but the IPC reload still runs.
		/// </summary>
		void rightScrollButton_Click(object sender, RoutedEventArgs e)
		{
			if (currentInstance != Event.EventInsts.Count - 1)
			{
				currentInstance++;
				LoadInfo();
				if (currentInstance == Event.EventInsts.Count - 1)
				{
					rightScrollButton.IsEnabled = false;
				}
				else
				{
					rightScrollButton.IsEnabled = true;
				}
				if (currentInstance == 0)
				{
					leftScrollButton.IsEnabled = false;
				}
				else
				{
					leftScrollButton.IsEnabled = true;
				}
			}

			if (Event.Template == "SourceCode.Workflow.Design.IPC.IPCEvent")
			{
				SubProcess.IsEnabled = false;
				LoadIPCData();
			}
		}
		#endregion
		/// <summary>
		/// With no instances, the status and time boxes keep their previous text and the counter
		/// reads "1 of 0". Otherwise the counter is one-based, so index 0 of 3 reads "1 of 3".
		/// </summary>
		public void LoadInfo()
		{
			NameT.Text = Event.Name;
			Desc.Text = Event.Description;
			ExpectedDuration.Text = Event.ExpectedDuration.ToString();

			if (Event.EventInsts.Count > 0)
			{
				// The integer status is cast to EventStatus; a value with no matching member
				// prints as its number.
				Status.Text = ((EventStatus)Event.EventInsts[currentInstance].Status).ToString();
				// Dates are converted to local time and then round-tripped through ToString and
				// Parse under the current culture before display.
				TimeStarted.Text = DateTime.Parse(Event.EventInsts[currentInstance].StartDate.ToLocalTime().ToString(), Thread.CurrentThread.CurrentCulture).ToString();

				// DateTime.MinValue marks an instance with no end date, shown as an empty box.
				if (Event.EventInsts[currentInstance].EndDate == DateTime.MinValue)
				{
					TimeCompleted.Text = string.Empty;
				}
				else
				{
					TimeCompleted.Text = DateTime.Parse(Event.EventInsts[currentInstance].EndDate.ToLocalTime().ToString(), Thread.CurrentThread.CurrentCulture).ToString();
				}
				RunningTime.Text = TimeSpan.Parse(Event.EventInsts[currentInstance].RunningTime.ToString(), Thread.CurrentThread.CurrentCulture).ToString();
			}
			NumberOf.Text = (currentInstance + 1) + " of " + Event.EventInsts.Count;
		}

		/// <summary>
		/// Message and buffer limits are raised to int.MaxValue so that large replies are not
		/// rejected at the binding's default 65536-byte limit; the four timeouts are set to fixed
		/// minute values.
		/// </summary>
		internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
		{
			BasicHttpBinding binding = new BasicHttpBinding(securityMode);

			try
			{
				binding.MaxBufferSize = int.MaxValue;
				binding.MaxReceivedMessageSize = int.MaxValue;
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
		/// <summary>
		/// DialogResult = true closes the ChildWindow after subscribers receive currentIPC.
		/// </summary>
		public void subProcess_Click(object sender, RoutedEventArgs e)
		{
			if (SubProcessClicked != null)
				SubProcessClicked(currentIPC, new System.EventArgs());
			this.DialogResult = true;
		}
		/// <summary>
		/// With no cached IPC on the shown instance, this sends an async request for that instance
		/// ID, and the result arrives in the completed handler. Otherwise it copies the cached
		/// fields into a new currentIPC object and enables the link at once.
		/// </summary>
		private void LoadIPCData()
		{
            if (Event.EventInsts[currentInstance].IPC == null)
            {
                _webServiceSoapClient.GetIPCDestinationProcInfoAsync(_procInstID, Event.EventInsts[currentInstance].ID, "ProcessView", _server);                
            }
            else
            {
                currentIPC = new IPC();
                currentIPC.Name = Event.EventInsts[currentInstance].IPC.Name;
                currentIPC.K2Server = Event.EventInsts[currentInstance].IPC.K2Server;
                currentIPC.K2ServerPort = Event.EventInsts[currentInstance].IPC.K2ServerPort;
                currentIPC.ProcessID = Event.EventInsts[currentInstance].IPC.ProcessID;
                currentIPC.ViewTypeName = Event.EventInsts[currentInstance].IPC.ViewTypeName;
                currentIPC.Folio = Event.EventInsts[currentInstance].IPC.Folio;

                SubProcess.IsEnabled = true;

                //include folio, if available
                if (!string.IsNullOrEmpty(currentIPC.Folio))
                {
                    SubProcess.Content = currentIPC.Name + " (" + currentIPC.Folio + ")";
                }
                else
                {
                    SubProcess.Content = currentIPC.Name;
                }	
            }
		}
	}
}
