/*
 * Fills a user control with the overview of one event and one of its instances. Initialize stores
 * the event, the instance index and the view type, sets the localized labels, calls
 * UpdateInstanceData for the instance-specific fields, and then writes the event's name,
 * description and expected duration. UpdateInstanceData leaves the instance fields untouched when
 * the event has no instances.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Viewflow.Controls.VFService;

namespace SourceCode.Viewflow.Controls
{
    public partial class EventInfoForm : UserControl
    {
        /// <summary>
        /// Zero-based and set only by Initialize; when instances exist it must be below their
        /// count, or indexing throws ArgumentOutOfRangeException.
        /// </summary>
        int _instanceIndex = 0;
        Event _event;
        Loader16 _loaderIPC;
        WSViewFlowSoapClient _webServiceSoapClient;
        string _viewType;
        bool _participantsLoaded;
        
        public EventInfoForm()
        {
            InitializeComponent();
        }

        public string ViewType {get;set;}

        /// <summary>
        /// Must run before the control is shown; it is the only place that sets _event, which
        /// UpdateInstanceData reads.
        /// </summary>
        public void Initialize(Event evt, int intanceIndex, string viewType)
        {
            _event = evt;
            _viewType = viewType;
            _instanceIndex = intanceIndex;

            tabOverview.Header = global::SourceCode.Viewflow.Controls.Resources.Resource.Overview;

            textName.Text = global::SourceCode.Viewflow.Controls.Resources.Resource.Name2;
            textDesc.Text = global::SourceCode.Viewflow.Controls.Resources.Resource.Description;
            textStatus.Text = global::SourceCode.Viewflow.Controls.Resources.Resource.Status;
            textDateStarted.Text = global::SourceCode.Viewflow.Controls.Resources.Resource.StartDate;
            textDateEnded.Text = global::SourceCode.Viewflow.Controls.Resources.Resource.FinishDate;
            textRunningTime.Text = global::SourceCode.Viewflow.Controls.Resources.Resource.RunningDuration;
            textExpectedDuration.Text = global::SourceCode.Viewflow.Controls.Resources.Resource.ExpectedDuration;

            UpdateInstanceData();

            txtName.Text = evt.Name;
            txtDescription.Text = evt.Description;
            txtExpectedDuration.Text = _event.ExpectedDuration.FormatToCurrentCulture();
        }
        
        void UpdateInstanceData()
	    {
	        // A null or empty instance list skips every instance field and the running-time
	        // indicator.
	        if (_event.EventInsts != null && _event.EventInsts.Count > 0)
	        {
                EventInstance eventInst = _event.EventInsts[_instanceIndex];

	            EventStatus status = (EventStatus) eventInst.Status;
                txtStatus.Text = status.ToString();
                txtTimeStarted.Text = eventInst.StartDate.FormatToCurrentCulture();

                // DateTime.MinValue marks an unfinished instance, so the completed box is left
                // blank.
                if (eventInst.EndDate == DateTime.MinValue)
                {
                    txtTimeCompleted.Text = string.Empty;
                }
                else
                {
                    txtTimeCompleted.Text = eventInst.EndDate.FormatToCurrentCulture();
                }

                txtRunningTime.Text = eventInst.RunningTime.FormatToCurrentCulture();

                bool isCompleted;

                // Completion comes from the event's own Status, not the instance's; codes 2 and 3
                // count as completed for the indicator.
                if (_event.Status == 3 || _event.Status == 2)
                {
                    isCompleted = true;
                }
                else
                {
                    isCompleted = false;
                }

                // The indicator receives the shown instance's running time, the event's expected
                // duration and the completion flag.
                RunningTimeIndicator.Initialize(_event.EventInsts[_instanceIndex].RunningTime, _event.ExpectedDuration, isCompleted);
            }
	    }
	}
}
