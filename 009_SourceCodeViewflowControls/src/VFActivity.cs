/*
 * Shows one activity on the process view through a template that binds to the control itself.
 * Clicking an activity that is not the start opens a new ActivityInfo window titled with the
 * activity's display name. That window's SubProcessClicked is relayed through this control's own
 * event, with the sender and arguments passed on unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SourceCode.Viewflow.Controls
{
    /// <summary>
    /// An activity drawn on the web designer's view of a process. It carries the activity, its
    /// process and status for its template; a click opens the activity's details, and a sub-process
    /// chosen there is passed on through SubProcessClicked with the chosen sub-process as sender.
    /// </summary>
    public class VFActivity : ViewFlowBase
    {
        public static readonly DependencyProperty ActivityProperty =
            DependencyProperty.Register("Activity", typeof(Activity), typeof(VFActivity), null);

        public static readonly DependencyProperty ProcessProperty =
            DependencyProperty.Register("Process", typeof(Process), typeof(VFActivity), null);

        /// <summary>
        /// Status and EventInError have no change callbacks; they only feed the template's
        /// bindings.
        /// </summary>
        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register("Status", typeof(int), typeof(VFActivity), null);

        public static readonly DependencyProperty EventInErrorProperty =
            DependencyProperty.Register("EventInError", typeof(bool), typeof(VFActivity), null);

        public static readonly DependencyProperty WebsiteProperty =
            DependencyProperty.Register("Website", typeof(string), typeof(VFActivity), null);

        /// <summary>
        /// This is raised only when an ActivityInfo window opened by a click reports a sub-process
        /// click.
        /// </summary>
        public event EventHandler SubProcessClicked;

        public VFActivity()
        {
            // Template bindings without a source resolve against this control.
            this.DataContext = this;
        }

        #region Properties

        public Activity Activity
        {
            get { return (Activity)GetValue(ActivityProperty); }
            set { SetValue(ActivityProperty, value); }
        }

        public Process Process
        {
            get { return (Process)GetValue(ProcessProperty); }
            set { SetValue(ProcessProperty, value); }
        }

        public int Status
        {
            get { return (int)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        public bool EventInError
        {
            get { return (bool)GetValue(EventInErrorProperty); }
            set { SetValue(EventInErrorProperty, value); }
        }

        public string Website
        {
            get { return (string)GetValue(WebsiteProperty); }
            set { SetValue(WebsiteProperty, value); }
        }

        /// <summary>The template's count of the activity's instances.</summary>
        public TextBlock InstanceCount { get; private set; }

        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // This is null when the template has no TextBlock named InstanceCount, so users of the
            // property must check it.
            InstanceCount = GetTemplateChild("InstanceCount") as TextBlock;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // No details window opens for the start activity, or before Activity is set.
            if (this.Activity == null || this.Activity.IsStart)
                return;

            ActivityInfo info = new ActivityInfo(this.Activity);
            info.Title = this.Activity.DisplayName + " - Details";
            // Every click makes a new window with its own handler, so each open window relays
            // independently.
            info.SubProcessClicked += (sender, args) =>
            {
                // With no subscribers, the click is dropped.
                if (SubProcessClicked != null)
                    SubProcessClicked(sender, args);
            };
            info.Show();
        }
    }
}
