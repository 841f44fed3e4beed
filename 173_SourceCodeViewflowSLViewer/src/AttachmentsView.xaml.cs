/*
 * Shows a process's workflow attachments inside the enclosing view and refreshes them on a timer.
 * When the layout root loads, GenerateView builds the attachments control and makes it this
 * control's content. A DispatcherTimer then calls GenerateView on each tick, and from then on it
 * only asks the existing control to update. The tick interval comes from a value on the hosting
 * HTML page, with 15 seconds as the floor. If a refresh throws, the timer is stopped and detached
 * before the exception propagates, so refreshing ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Viewflow.Controls;
using System.Windows.Browser;
using System.Windows.Media;
using System.Windows.Threading;

namespace SourceCode.Viewflow.SLViewer
{
	public partial class AttachmentsView : UserControl
	{
		/// <summary>
		/// Null until the first GenerateView call, which is how GenerateView tells a first build
		/// from a refresh.
		/// </summary>
		WorkflowAttachments _attachments;

        ViewContainer main = new ViewContainer();
        DispatcherTimer _myDispatcherTimer = new DispatcherTimer();

        int _refreshtime;
		public AttachmentsView()
		{
			// Required to initialize variables
			InitializeComponent();
		}

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            GenerateView();
            // Reads the value attribute of the page element with id ViewFlowRefreshTime; text that
            // is not a whole number makes Convert.ToInt32 throw before any timer starts.
            _refreshtime = Convert.ToInt32(HtmlPage.Document.GetElementById("ViewFlowRefreshTime").GetAttribute("value"));
            _myDispatcherTimer = new DispatcherTimer();
            _myDispatcherTimer.Tick += new EventHandler(Each_Tick);
            // Values of 15 or less fall back to 15 seconds: a page value of 30 gives a 30 second
            // interval, while 10 or 0 gives 15.
            if (_refreshtime > 15)
            {
                _myDispatcherTimer.Interval = new TimeSpan(0, 0, 0, _refreshtime, 0);
            }
            else
            {
               _myDispatcherTimer.Interval = new TimeSpan(0, 0, 0, 15, 0);
            }
            _myDispatcherTimer.Start();
        } 

        private void GenerateView()
        {
            // The header is filled from the nearest ViewContainer ancestor only when main is null;
            // if no ancestor is found, the header is left as it is.
            if (main == null)
            {
                main = GetParentContainer();
                if (main != null)
                {
                    this.AttachmentsHeader.Text = main.ProcName;
                }
            }

            if (_attachments == null)
            {
                _attachments = new WorkflowAttachments();
                // Setting Content replaces this control's whole visual content with the
                // attachments control.
                Content = _attachments;
            }
            else
            {
                _attachments.Update();
            }
        }

		private void LayoutRoot_Unloaded(object sender, RoutedEventArgs e)
		{

		}

        /// <summary>
        /// Climbs the visual tree from this control and returns the first ViewContainer it meets,
        /// or null once the root is passed without one.
        /// </summary>
        private ViewContainer GetParentContainer()
        {
            DependencyObject depObj = VisualTreeHelper.GetParent(this);
            while (depObj != null)
            {
                if (depObj is ViewContainer)
                {
                    return depObj as ViewContainer;
                }
                else
                {
                    depObj = VisualTreeHelper.GetParent(depObj);
                }
            }
            return null;
        }

        private void StopTimer()
        {
            if (this._myDispatcherTimer != null)
            {
                _myDispatcherTimer.Stop();
                this._myDispatcherTimer.Tick -= new EventHandler(Each_Tick);
                this._myDispatcherTimer = null;
            }
        }

        public void Each_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stopping and restarting around the update makes the next tick wait a full
                // interval from the end of this refresh.
                this._myDispatcherTimer.Stop();
                this.GenerateView();
                this._myDispatcherTimer.Start();
            }
            catch (Exception ee)
            {
                // A failed refresh unhooks and discards the timer so no further ticks run, then
                // rethrows.
                this.StopTimer();
                throw ee;
            }
        }
	}
}
