/*
 * Shows the participants of one activity instance in a tab, fetching them once from the web
 * service and caching them on the instance. Initialize must come first: it stores the instance,
 * view type and client and subscribes to the completion event. LoadData binds the cached list when
 * HasParticipants has a value. Otherwise it shows the loading animation and starts the
 * asynchronous request. The completion handler parses the reply, fills the instance's list and
 * sets HasParticipants so that later loads skip the request.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using System.Windows.Controls;
using SourceCode.Viewflow.Controls.Resources;

namespace SourceCode.Viewflow.Controls
{
    public partial class ParticipantsTab : TabItem
    {
        #region Declarations
        private Loader16 _loader;
        private ActivityInstance _activityInstance;
        private VFService.WSViewFlowSoapClient _soapClient;
        private string _viewType;
        #endregion

        #region Constructor
        public ParticipantsTab()
        {
            InitializeComponent();
            _loader = new Loader16();
            biParticipants.Child = _loader;
            txbParticipant.Text = Resource.Participants;

            dgParticipants.Columns[0].Header = Resource.UserTab;
            dgParticipants.Columns[1].Header = Resource.DateStartedTab;
            dgParticipants.Columns[2].Header = Resource.DateFinishedTab;
            dgParticipants.Columns[3].Header = Resource.StatusTab;
            dgParticipants.Columns[4].Header = Resource.ActionTab;
        }
        #endregion

        /// <summary>
        /// The loader is hidden and the tab enabled whatever the outcome. A failed, cancelled or
        /// empty reply, or one lacking the text "Participants", leaves HasParticipants unset, so
        /// the next LoadData asks again.
        /// </summary>
        private void _soapClient_GetActivityInstanceParticipantsCompleted(object sender, SourceCode.Viewflow.Controls.VFService.GetActivityInstanceParticipantsCompletedEventArgs e)
        {
            _loader.StopAnimation();
            biParticipants.Visibility = System.Windows.Visibility.Collapsed;
            IsEnabled = true;
            Header = Resource.Participants;

            if (e.Error == null && !e.Cancelled && !string.IsNullOrEmpty(e.Result) && e.Result.Contains("Participants"))
            {
                // Clearing first keeps a repeated reply from duplicating entries.
                _activityInstance.Participants.Clear();

                // Each child of the parsed root element becomes a Participant; Single throws when
                // any of the five attributes is missing or repeated.
                var v = XDocument.Parse(e.Result).Elements().ElementAt(0); 
                          
                foreach (var item in v.Elements())
                {
                    Participant p = new Participant();
                    p.Name = item.Attributes().Single( x=> x.Name == "User").Value;
                    p.Started = item.Attributes().Single(x => x.Name == "StartDate").Value;
                    p.Finished = item.Attributes().Single(x => x.Name == "FinishDate").Value;
                    p.Status = item.Attributes().Single(x => x.Name == "Status").Value;
                    p.FinalAction = item.Attributes().Single(x => x.Name == "Action").Value;
                    _activityInstance.Participants.Add(p);
                }

                if (_activityInstance.Participants.Count > 0)
                {
                    _activityInstance.HasParticipants = true;
                    dgParticipants.ItemsSource = _activityInstance.Participants;
                }
                else
                {
                    // False is cached as well, so a later LoadData on an instance with no
                    // participants skips the request and binds nothing.
                    _activityInstance.HasParticipants = false;
                }
            }
        }

        #region Methods
        public void Initialize(ActivityInstance activityInstance, string viewType, VFService.WSViewFlowSoapClient soapClient)
        {
            _activityInstance = activityInstance;
            _viewType = viewType;
            _soapClient = soapClient;
            _soapClient.GetActivityInstanceParticipantsCompleted += _soapClient_GetActivityInstanceParticipantsCompleted;
        }
        public void LoadData()
        {
            if (_activityInstance.HasParticipants.HasValue)
            {
                Header = Resource.Participants;
                IsEnabled = true;

                if (_activityInstance.HasParticipants == true)
                {
                    dgParticipants.ItemsSource = _activityInstance.Participants;
                }
            }
            else
            {
                _loader.StartAnimation();
                biParticipants.Visibility = System.Windows.Visibility.Visible;
                // The request carries the process ID, the instance ID, the view type and the
                // process's server value; the result arrives in the handler subscribed by
                // Initialize.
                _soapClient.GetActivityInstanceParticipantsAsync(_activityInstance.Activity.Proc.ID, _activityInstance.ID, _viewType, _activityInstance.Activity.Proc.K2Server);
            }
        }
        public void Close()
        {
            if (_soapClient != null)
            {
                _soapClient.GetActivityInstanceParticipantsCompleted -= _soapClient_GetActivityInstanceParticipantsCompleted;
            }

            _loader.StopAnimation();
            biParticipants.Visibility = System.Windows.Visibility.Collapsed;
            this.IsEnabled = false;
        }
        #endregion

        
    }
}
